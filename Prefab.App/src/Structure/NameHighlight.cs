using System.Text.RegularExpressions;
using Prefab.Core.Placeholders;

namespace Prefab.App.Structure;

/// <summary>
/// Where a name's placeholders and date tokens sit: one marking rule for a name wherever it is
/// shown.
/// </summary>
public static class NameHighlight
{
    /// <summary>Where to wash, as (start, length) pairs. Placeholders first so a date inside one
    /// never washes twice; overlaps dropped rather than trimmed, because a trimmed run could cut
    /// a keyword in half and wash "${counter:2" alone.</summary>
    public static IReadOnlyList<(int Start, int Length)> Ranges(string text)
    {
        var found = new List<(int, int)>();
        // Placeholders run before dates, so a date token that overlaps a placeholder already found
        // is rejected.
        foreach (var matcher in new[] { PlaceholderPattern.Matcher, DateToken.Matcher })
        {
            foreach (Match match in matcher.Matches(text))
            {
                // Standard half-open overlap test: [a, a+m) and [b, b+n) overlap when a < b+n and
                // b < a+m.
                if (!found.Any(known => match.Index < known.Item1 + known.Item2
                    && known.Item1 < match.Index + match.Length))
                {
                    found.Add((match.Index, match.Length));
                }
            }
        }

        var ranges = new List<(int, int)>();
        // Re-sorted by start because the two passes each add in their own order.
        ranges.AddRange(found.OrderBy(range => range.Item1));

        return ranges.AsReadOnly();
    }

    /// <summary>The name as speech, each marked run read as its key followed by "placeholder".</summary>
    public static string Spoken(string text)
    {
        var speech = text;
        // Runs are replaced from last to first so earlier start indexes stay valid while the
        // string changes length.
        foreach (var (start, length) in Ranges(text).Reverse())
        {
            // ${year} → "year"; padding and shift are dropped.
            var key = text.Substring(start + 2, length - 4).Split(':')[0].Replace('_', ' ')
                .Split('+', '-')[0];
            // Padded with spaces on both sides so the word never fuses with its neighbours; the
            // extra spaces are collapsed afterwards.
            speech = speech.Remove(start, length).Insert(start, $" {key} placeholder ");
        }

        // Doubled spaces collapsed, and an em dash read as a word.
        return string.Join(' ', speech.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Replace(" — ", ", dash, ");
    }
}
