namespace Prefab.Core.Placeholders;

/// <summary>
/// The variables Prefab fills in itself. Built-ins are never prompted for, so a
/// template never has to ask someone for something that was already known.
/// </summary>
public static class BuiltInVariables
{
    /// <summary>
    /// The engine key for each built-in - the lower-case name the engine's substitution
    /// gives it.
    /// </summary>
    public static string Key(this BuiltInVariable variable)
    {
        return variable switch
        {
            BuiltInVariable.Date => "date",
            BuiltInVariable.Year => "year",
            BuiltInVariable.Author => "author",
            BuiltInVariable.Folder => "folder",
            _ => throw new ArgumentOutOfRangeException(nameof(variable)),
        };
    }

    /// <summary>The token as it is written inside a template, e.g. {{date}}.</summary>
    public static string Placeholder(this BuiltInVariable variable)
    {
        // Each "{{" and "}}" in an interpolated string is one literal brace, so Date gives
        // "{{date}}".
        return $"{{{{{Key(variable)}}}}}";
    }

    /// <summary>Whether a key names a built-in, which is never prompted for.</summary>
    public static bool IsBuiltIn(string key)
    {
        // Ordinal, so only the exact lower-case keys count: "Date" is not a built-in.
        return Keys.Contains(key, StringComparer.Ordinal);
    }

    public static string Description(this BuiltInVariable variable)
    {
        return variable switch
        {
            BuiltInVariable.Date => "Current date",
            BuiltInVariable.Year => "Current year",
            BuiltInVariable.Author => "Author name (from settings)",
            BuiltInVariable.Folder => "Parent folder name",
            _ => throw new ArgumentOutOfRangeException(nameof(variable)),
        };
    }

    /// <summary>Shown rather than the identifier, so a prompt reads as a sentence.</summary>
    public static string DisplayName(this BuiltInVariable variable)
    {
        return variable switch
        {
            BuiltInVariable.Date => "Today's Date",
            BuiltInVariable.Year => "Current Year",
            BuiltInVariable.Author => "Author",
            BuiltInVariable.Folder => "Parent Folder",
            _ => throw new ArgumentOutOfRangeException(nameof(variable)),
        };
    }

    /// <summary>
    /// Built from Key, so the list and the per-variable keys cannot drift apart.
    /// </summary>
    public static IReadOnlyList<string> Keys { get; } = [
        Key(BuiltInVariable.Date),
        Key(BuiltInVariable.Year),
        Key(BuiltInVariable.Author),
        Key(BuiltInVariable.Folder),
    ];
}
