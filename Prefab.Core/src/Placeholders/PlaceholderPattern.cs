using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>Reads {{key}} placeholders out of text and fills them in from a set of values.</summary>
/// <remarks>
/// A placeholder's name may reach outside the ASCII letters and digits, a name written with
/// accented or non-Latin letters is the way most people will write one, so the match takes the
/// Unicode letter, mark and digit categories as well.
/// </remarks>
public static partial class PlaceholderPattern
{
    /// <summary>
    /// Group 1 is the key and group 2 the optional ASCII-letter format. A surrogate pair is
    /// accepted here as two units and checked afterwards by IsKey.
    /// </summary>
    [GeneratedRegex(@"\{\{((?:[\p{L}\p{M}_]|\p{Cs}{2})(?:[\p{L}\p{M}\p{Nd}_]|\p{Cs}{2})*)(?::([a-zA-Z]+))?\}\}")]
    public static partial Regex Matcher { get; }

    /// <summary>Fills every placeholder in the text that has a value, applying any format written after a colon.</summary>
    public static string ApplyValues(string text, IReadOnlyDictionary<string, string> values)
    {
        // Without "{{" no placeholder can match, so the text comes back unchanged without building
        // the lookup.
        if (!text.Contains("{{", StringComparison.Ordinal))
        {
            return text;
        }

        Dictionary<string, string>? lookup = null;
        return Matcher.Replace(text, match =>
        {
            var key = match.Groups[1].Value;
            if (!IsKey(key))
            {
                return match.Value;
            }

            // The lookup is built only on the first match that needs it.
            lookup ??= Lookup(values);
            var base_ = NormalisedKey(key);
            if (!lookup.TryGetValue(base_, out var value))
            {
                return match.Value;
            }

            // A value entered for this format comes first, then a known transform, and otherwise the plain value.
            var format = match.Groups[2];
            // A match with no format takes the plain value.
            if (!format.Success)
            {
                return value;
            }

            // Formats are compared lower-cased, so {{name:Upper}} and {{name:upper}} find the same
            // entry or transform; an unknown format falls back to the plain value.
            var written = format.Value.ToLowerInvariant();
            return lookup.TryGetValue(base_ + ":" + written, out var chosen)
                ? chosen
                : ValueTransforms.TryParse(written, out var transform)
                    ? ValueTransforms.Apply(transform, value)
                    : value;
        });
    }

    /// <summary>Keyed on the normalised key, an entry already written that way winning over one that normalises to it.</summary>
    static Dictionary<string, string> Lookup(IReadOnlyDictionary<string, string> values)
    {
        var lookup = new Dictionary<string, string>(values.Count, StringComparer.Ordinal);
        foreach (var (key, value) in values)
        {
            var normalised = NormalisedKey(key);
            // A key already in normal form always sets its entry, while a key that only normalises
            // to it is added only if nothing is there, so {{x}} prefers the entry typed exactly as
            // x.
            if (ReferenceEquals(normalised, key))
            {
                lookup[key] = value;
            }
            else
            {
                lookup.TryAdd(normalised, value);
            }
        }

        return lookup;
    }

    /// <summary>The key a placeholder finds an answer under, so {{Client_Name}} reaches <c>client_name</c>.</summary>
    /// <remarks>
    /// A placeholder is most often written with plain letters, and a key the user typed need not be
    /// normalised at all to compare. What comes back is reference-equal to the key in that case,
    /// which callers use as the signal not to normalise again.
    /// </remarks>
    public static string NormalisedKey(string key)
    {
        // ASCII text is unchanged by composition, so it comes back as the same instance.
        if (Ascii.IsValid(key.AsSpan()))
        {
            return key;
        }

        try
        {
            // FormC composes, so a letter followed by a combining accent and the single
            // precomposed letter become one key.
            return key.IsNormalized(NormalizationForm.FormC) ? key : key.Normalize(NormalizationForm.FormC);
        }
        catch (ArgumentException)
        {
            // Text that cannot be normalised, such as a lone surrogate, throws; the key is used as
            // written instead.
            return key;
        }
    }

    /// <summary>Every key written in the text, in the order it reads, each normalised so an answer found under one spelling reads under any.</summary>
    public static IEnumerable<string> KeysIn(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            yield break;
        }

        foreach (var match in Matcher.Matches(text).Cast<Match>())
        {
            var key = match.Groups[1].Value;
            if (IsKey(key))
            {
                yield return NormalisedKey(key);
            }
        }
    }

    /// <summary>Whether the text holds any placeholder.</summary>
    public static bool ContainsPlaceholder(string text) => KeysIn(text).Any();

    /// <summary>Whether this is a well-formed placeholder key.</summary>
    /// <remarks>
    /// A character match on its own accepts a key that cannot be typed or found again, a name
    /// beginning on a digit past the Unicode Basic Multilingual Plane, or a pair of surrogates that
    /// form no character, both would be a key nothing here can reach.
    /// </remarks>
    public static bool IsKey(string written)
    {
        // Characters in the Basic Multilingual Plane were already checked by the pattern; only
        // surrogate pairs need checking here.
        for (var index = 0; index < written.Length; index++)
        {
            if (!char.IsSurrogate(written[index]))
            {
                continue;
            }

            // A surrogate pair must form one character: a letter or mark, or a digit past the first position.
            if (!Rune.TryGetRuneAt(written, index, out var rune))
            {
                return false;
            }

            var category = Rune.GetUnicodeCategory(rune);
            if ((category is UnicodeCategory.DecimalDigitNumber && index == 0)
                || category is not (UnicodeCategory.UppercaseLetter
                    or UnicodeCategory.LowercaseLetter or UnicodeCategory.TitlecaseLetter or UnicodeCategory.ModifierLetter or UnicodeCategory.OtherLetter
                    or UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark
                    or UnicodeCategory.DecimalDigitNumber))
            {
                return false;
            }

            // Skips the low surrogate of the pair just read.
            index++;
        }

        return true;
    }
}
