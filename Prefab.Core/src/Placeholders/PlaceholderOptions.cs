using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

/// <summary>Reading the answer to a multiple-choice placeholder.</summary>
public static class PlaceholderOptions
{
    /// <summary>The options picked out of an answer, and any it holds that the placeholder does not offer.</summary>
    /// <remarks>
    /// The answer is first split on the placeholder's separator; when a piece matches no option,
    /// commas, semicolons and line breaks split it as well.
    /// </remarks>
    public static (IReadOnlyList<string> Picked, IReadOnlyList<string> Unmatched) PickedOptions(
        this TemplateVariable variable,
        string value)
    {
        var options = variable.Options ?? new List<string>();

        // A piece is trimmed and compared case-insensitively against each option with its spaces
        // trimmed.
        var names = Pieces(value, variable.Separator);
        // The wider split is only tried when the separator alone leaves a piece matching no
        // option, so an option holding a comma still matches whole when the separator finds it.
        if (names.Any(name => OptionNamed(options, name) is null))
        {
            names = Pieces(value, variable.Separator, ",", ";", "\n");
        }

        var matched = names.Select(name => OptionNamed(options, name)).OfType<string>().ToHashSet(StringComparer.Ordinal);
        // Picked follows the placeholder's own option order and holds each option once however
        // often it was named; Unmatched keeps the answer's order and repeats.
        return (
            Picked: options.Where(matched.Contains).ToList(),
            Unmatched: names.Where(name => OptionNamed(options, name) is null).ToList());
    }

    /// <summary>The picked options joined with the placeholder's separator, as <see cref="PickedOptions" /> reads them back.</summary>
    public static string JoinedOptions(this TemplateVariable variable, IEnumerable<string> picked) =>
        string.Join(variable.Separator, picked);

    /// <summary>
    /// Each separator splits every piece the previous one made; empty pieces are dropped, so "a,,b"
    /// gives two names.
    /// </summary>
    private static List<string> Pieces(string value, params string[] separators) =>
        separators
            .Aggregate(new List<string> { value }, (parts, separator) => parts
                .SelectMany(part => part.Split(separator))
                .ToList())
            .Select(part => part.Trim())
            .Where(part => part.Length > 0)
            .ToList();

    private static string? OptionNamed(IEnumerable<string> options, string piece) =>
        options.FirstOrDefault(option => MacText.Lower(MacText.TrimSpaces(option)) == MacText.Lower(piece));
}
