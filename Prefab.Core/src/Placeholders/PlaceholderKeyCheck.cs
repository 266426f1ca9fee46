using System.Text.RegularExpressions;
using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

/// <summary>Validation for a placeholder's key.</summary>
public static class PlaceholderKeyCheck
{
    /// <summary>Why this key cannot be used yet, or null when it can be.</summary>
    public static string? Problem(TemplateVariable variable, IEnumerable<TemplateVariable> siblings) =>
        Problem(variable.Key, variable.Id, siblings);

    /// <summary>Why this key cannot be used yet, or null when it can be.</summary>
    public static string? Problem(string key, Guid id, IEnumerable<TemplateVariable> siblings)
    {
        // Checks run in order and only the first problem is reported.
        if (key.Length == 0)
        {
            return "Give it a key, such as client_name";
        }

        if (!IsWholeKey(key))
        {
            return "Use letters, numbers and underscores, starting with a letter - e.g. client_name";
        }

        if (BuiltInVariables.IsBuiltIn(key))
        {
            return "{{" + key + "}} is built in - choose another key";
        }

        var normalised = PlaceholderPattern.NormalisedKey(key);
        // A placeholder is not compared with itself by Id, and keys that differ only in Unicode
        // normalisation count as the same.
        if (siblings.Any(other => other.Id != id && PlaceholderPattern.NormalisedKey(other.Key) == normalised))
        {
            return "Another placeholder here already uses {{" + key + "}}";
        }

        return null;
    }

    private static bool IsWholeKey(string key)
    {
        // The key is tested by wrapping it as a placeholder, so it is accepted only if the matcher
        // takes the whole of it as the key with no format part left over.
        var write = "{{" + key + "}}";
        var match = PlaceholderPattern.Matcher.Match(write);
        return match.Success
            && match.Length == write.Length
            && match.Groups[1].Value == key
            && PlaceholderPattern.IsKey(key);
    }
}
