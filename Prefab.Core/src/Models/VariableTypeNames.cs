/*
 * Converts VariableType values to and from stored words through the single Known table, which
 * every method scans in order.
 */
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

public static class VariableTypeNames
{
    public const string Text = "text";

    // The back end treats "anything else" as Text, not as an error.
    public static VariableType Parse(string word)
    {
        // The comparison is ordinal and case-sensitive: "number" gives Number, while "Number"
        // falls through to Text.
        foreach (var (name, type) in Known)
        {
            if (name == word) return type;
        }
        return VariableType.Text;
    }

    public static string Name(VariableType type)
    {
        foreach (var (name, kind) in Known)
        {
            // The first matching pair wins, and a type missing from the table comes back as the
            // text word.
            if (kind == type) return name;
        }
        return Text;
    }

    public static bool IsKnown(string word) => Known.Any(entry => entry.Name == word);

    /// <summary>
    /// Adding a type means adding one pair here, since Parse, Name and IsKnown all read this array.
    /// </summary>
    private static readonly (string Name, VariableType Type)[] Known =
    [
        (Text, VariableType.Text),
        ("multilineText", VariableType.MultilineText),
        ("number", VariableType.Number),
        ("date", VariableType.Date),
        ("selection", VariableType.Selection),
        ("toggle", VariableType.Toggle),
        ("email", VariableType.Email),
        ("url", VariableType.Url),
        ("filePath", VariableType.FilePath),
        ("phone", VariableType.Phone),
        ("address", VariableType.Address),
    ];
}
