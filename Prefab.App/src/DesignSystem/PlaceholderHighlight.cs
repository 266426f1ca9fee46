using System.Text.RegularExpressions;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Prefab.Core.Placeholders;
using Windows.UI;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Paints placeholders inside a run of plain text: the {…} mark over the pill
/// fill, the braces dimmed so the name carries, and the spec's own bold so a
/// notice weighted for being read aloud mirrors faithfully. Braces cost nothing
/// to type, and a dim brace draws the eye to the one thing that must be supplied.
/// </summary>
public static class PlaceholderHighlight
{
    private const double BraceOpacity = 0.55;

    /// <summary>
    /// The code engine's two downstream tokens: the canonical {…} shape, and the
    /// {#…} date contract every Prefab date field produces.
    /// </summary>
    private static readonly Regex[] Matchers = [PlaceholderPattern.Matcher, DateToken.Matcher];

    /// <summary>Every downstream mark in a run of plain text, in order, with the
    /// brace offset and the brace-to-brace length (brace included).</summary>
    public static IReadOnlyList<(int Start, int Length)> Ranges(string text)
    {
        // Both null and empty text return the same shared empty list, and Apply treats either as
        // plain text.
        if (string.IsNullOrEmpty(text)) return Array.Empty<(int, int)>();
        List<(int Start, int Length)> marks = [];
        foreach (Regex matcher in Matchers)
        {
            foreach (Match match in matcher.Matches(text))
            {
                // A later matcher's hit is dropped when it overlaps any mark already kept, so the
                // {…} pattern wins over a date token on the same characters.
                if (!marks.Any(range => match.Index < range.Start + range.Length
                    && range.Start < match.Index + match.Length))
                    marks.Add((match.Index, match.Length));
            }
        }
        // Marks are grouped by matcher, so the list is sorted by start; Apply walks it left to
        // right and depends on that order.
        List<(int Start, int Length)> ordered = [];
        ordered.AddRange(marks.OrderBy(range => range.Start));
        return ordered;
    }

    /// <summary>The run in braille-ready speech form: each mark says its name, so
    /// a downstream notice is read aloud with its placeholders named (section 10).</summary>
    public static string Spoken(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        string result = text;
        // Replacing from the last mark backwards keeps the earlier offsets valid while the result
        // string changes length.
        foreach ((int start, int length) in Ranges(text).Reverse())
        {
            // This assumes two-character delimiters on both sides. The name keeps what comes
            // before the first ':' and before the first '+' or '-', with underscores read as
            // spaces.
            string name = text.Substring(start + 2, length - 4)
                .Split(':')[0].Replace('_', ' ').Split('+', '-')[0];
            result = result.Remove(start, length).Insert(start, $" {name} placeholder ");
        }
        // Collapsing the runs of spaces absorbs the padding added around each spoken name. A
        // spaced em dash is then read as "dash", and a space left before a comma is removed.
        return string.Join(' ', result.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Replace(" — ", ", dash, ", StringComparison.Ordinal).Replace(" ,", ",", StringComparison.Ordinal);
    }

    /// <summary>Replaces a read-only run's inlines with the plain runs, painting the
    /// marks in the mark colors (DomainPlaceholderFillBrush under
    /// DomainPlaceholderTextBrush). Read-only blocks only: TextHighlighters do not
    /// paint the IME composition and the ink caret in edit inputs.</summary>
    public static void Apply(TextBlock block, string? text, bool strong = false)
    {
        text ??= string.Empty;
        IReadOnlyList<(int Start, int Length)> ranges = Ranges(text);
        // Both collections are cleared first, so calling Apply again on the same block never
        // stacks highlighters.
        block.TextHighlighters.Clear();
        block.Inlines.Clear();
        if (ranges.Count == 0)
        {
            block.Text = text;
            return;
        }
        int position = 0;
        foreach ((int start, int length) in ranges)
        {
            // Plain text between marks gets its own run. Because of that, the inline text matches
            // the original string character for character and the highlighter offsets line up with
            // it.
            if (start > position)
                block.Inlines.Add(new Run { Text = text[position..start] });
            Run run = new() { Text = text.Substring(start, length) };
            if (strong) run.FontWeight = FontWeights.SemiBold;
            block.Inlines.Add(run);
            position = start + length;
        }
        if (position < text.Length)
            block.Inlines.Add(new Run { Text = text[position..] });
        Brush background = Themed.Brush(block, "PrefabDomainPlaceholderFillBrush");
        Brush foreground = Themed.Brush(block, "PrefabDomainPlaceholderTextBrush");
        TextHighlighter inner = new() { Background = Flat(background), Foreground = Flat(foreground) };
        TextHighlighter braces = new()
        { Background = Flat(background), Foreground = Flat(foreground, BraceOpacity) };
        foreach ((int start, int length) in ranges)
        {
            // Each mark gets three ranges: two delimiter characters on each end at the dimmer
            // paint, and the name between them at full paint.
            braces.Ranges.Add(new TextRange { StartIndex = start, Length = 2 });
            inner.Ranges.Add(new TextRange { StartIndex = start + 2, Length = length - 4 });
            braces.Ranges.Add(new TextRange { StartIndex = start + length - 2, Length = 2 });
        }
        // Inner is added before braces. The two never overlap, so the order only fixes the paint
        // order.
        block.TextHighlighters.Add(inner);
        block.TextHighlighters.Add(braces);
    }

    /// <summary>The mark, composited on its own surface at a paint's share, so the
    /// braces read a touch quieter without the solid mark inflating the share.</summary>
    private static Brush Flat(Brush brush, double share = 1)
    {
        // Only a solid brush can be flattened, so any other brush is returned unchanged and the
        // brace dimming is lost.
        if (brush is not SolidColorBrush solid) return brush;
        Color color = solid.Color;
        // Opacity and share are folded into alpha. For example, alpha 255 × opacity 1 × share 0.55
        // rounds to 140.
        byte alpha = (byte)Math.Round(color.A * solid.Opacity * share);
        return new SolidColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B));
    }
}
