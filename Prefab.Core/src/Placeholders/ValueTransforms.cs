using System.Globalization;
using System.Text;

namespace Prefab.Core.Placeholders;

/// <summary>
/// Parses, applies and names the <see cref="ValueTransform"/> spellings of
/// a placeholder value.
/// </summary>
public static class ValueTransforms
{
    /// <summary>
    /// The transform a declared name selects, ignoring case; false when the name
    /// selects none.
    /// </summary>
    public static bool TryParse(string name, out ValueTransform transform)
        => Enum.TryParse(name, ignoreCase: true, out transform)
           && Enum.IsDefined(transform);

    /// <summary>Applies the transform to a typed value.</summary>
    public static string Apply(this ValueTransform transform, string text) => transform switch
    {
        ValueTransform.Lower => text.ToLowerInvariant(),
        ValueTransform.Upper => text.ToUpperInvariant(),
        ValueTransform.Kebab => string.Join('-', Words(text)).ToLowerInvariant(),
        ValueTransform.Snake => string.Join('_', Words(text)).ToLowerInvariant(),
        ValueTransform.Title => string.Join(' ', Words(text).Select(Capitalise)),
        ValueTransform.Slug => string.Join('-', Words(FoldDiacritics(text))).ToLowerInvariant(),
        _ => throw new ArgumentOutOfRangeException(nameof(transform)),
    };

    /// <summary>
    /// "lowercase", "kebab-case" and so on — the display name of each transform.
    /// </summary>
    public static string DisplayName(this ValueTransform transform) => transform switch
    {
        ValueTransform.Lower => "lowercase",
        ValueTransform.Upper => "UPPERCASE",
        ValueTransform.Kebab => "kebab-case",
        ValueTransform.Snake => "snake_case",
        ValueTransform.Title => "Title Case",
        ValueTransform.Slug => "slug",
        _ => throw new ArgumentOutOfRangeException(nameof(transform)),
    };

    /// <summary>
    /// The words of a value: maximal runs of letters and digits, split on
    /// everything else (whitespace, punctuation, separators) — "Blue
    /// Design-Hub 2" is Blue, Design, `Hub`, `2`. Letter and digit here
    /// mean the Unicode categories, so "Café" keeps its accent and "3T"
    /// its digit.
    /// </summary>
    internal static List<string> Words(string text)
    {
        // Rune-wise so categories are decided per code point, never per
        // surrogate half (UTF-16 units are not scalar values).
        List<string> words = [];
        StringBuilder current = new();
        foreach (Rune rune in text.EnumerateRunes())
        {
            // Anything else, spaces and punctuation included, ends the current word; a run of
            // separators adds no empty words.
            if (Rune.IsLetter(rune) || Rune.IsNumber(rune))
                current.Append(rune.ToString());
            else if (current.Length > 0)
            {
                words.Add(current.ToString());
                current.Clear();
            }
        }
        // The trailing word has no separator after it to flush it.
        if (current.Length > 0) words.Add(current.ToString());
        return words;
    }

    // The first letter uppercased, the rest lowercased: "dEsIgN" titles
    // as "Design".
    private static string Capitalise(string word)
        => word.Length == 0
            ? word
            : char.ToUpperInvariant(word[0]) + word[1..].ToLowerInvariant();

    private static string FoldDiacritics(string text)
    {
        // Canonical decomposition, then every nonspacing mark out, then
        // back to combined form: "Café" folds to "Cafe".
        string decomposed = text.Normalize(NormalizationForm.FormD);
        StringBuilder folded = new(decomposed.Length);
        foreach (char character in decomposed)
        {
            // Checked per UTF-16 unit: only marks split out by FormD are dropped, and a
            // precomposed letter that has no decomposition stays as it is.
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
                folded.Append(character);
        }
        return folded.ToString().Normalize(NormalizationForm.FormC);
    }
}
