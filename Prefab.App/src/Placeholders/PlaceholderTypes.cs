using Prefab.Core.Models;

namespace Prefab.App.Placeholders;

/// <summary>
/// What the type pickers show.
/// </summary>
public static class PlaceholderTypes
{
    /// <summary>
    /// What a type is called, for the menu and for a row that has nothing else to say.
    /// </summary>
    public static string Name(VariableType type) => type switch
    {
        VariableType.Text => "Text",
        VariableType.MultilineText => "Multi-line Text",
        VariableType.Number => "Number",
        VariableType.Date => "Date",
        VariableType.Selection => "Selection",
        VariableType.Toggle => "Yes/No",
        VariableType.Email => "Email",
        VariableType.Url => "URL",
        VariableType.FilePath => "File Path",
        VariableType.Phone => "Phone",
        VariableType.Address => "Address",
        _ => type.ToString(),
    };

    /// <summary>
    /// The same menu, beside the icon: what kind of answer each type asks for.
    /// A list somebody scans has to say the difference in words, not rest it on
    /// silhouettes they may never have seen in a list like this.
    /// </summary>
    public static string Describe(VariableType type) => type switch
    {
        VariableType.Text => "Single line of text",
        VariableType.MultilineText => "Multiple lines of text",
        VariableType.Number => "Numeric value",
        VariableType.Date => "Date picker",
        VariableType.Selection => "Choose from options",
        VariableType.Toggle => "Yes or No choice",
        VariableType.Email => "Email address",
        VariableType.Url => "Web address",
        VariableType.FilePath => "File or folder path",
        VariableType.Phone => "Phone number, any country",
        VariableType.Address => "Postal address, or just a postcode",
        _ => string.Empty,
    };

    /// <summary>
    /// The Segoe MDL2 glyph for each type.
    /// What tells one type from another at a glance is the shape, and the words beside it.
    /// </summary>
    public static string Glyph(VariableType type) => type switch
    {
        VariableType.Text => "\uE8D2",
        VariableType.MultilineText => "\uE8E4",
        VariableType.Number => "\uE8EF",
        VariableType.Date => "\uE787",          // Calendar
        VariableType.Selection => "\uE8FD",        // BulletedList
        VariableType.Toggle => "\uE73A",       // CheckboxComposite
        VariableType.Email => "\uE715",         // Mail
        VariableType.Url => "\uE71B",           // Link
        VariableType.FilePath => "\uE8B7",      // Folder
        VariableType.Phone => "\uE717",         // Phone
        VariableType.Address => "\uE80F",
        _ => "\uE8D2",
    };

    /// <summary>
    /// Any key other than these four gets one shared fallback glyph.
    /// </summary>
    public static string BuiltInGlyph(string key) => key switch
    {
        "date" => "\uE787",   // Calendar
        "year" => "\uE787",   // Calendar
        "author" => "\uE77B", // Contact
        "folder" => "\uE8B7", // Folder
        _ => "\uE945",
    };
}
