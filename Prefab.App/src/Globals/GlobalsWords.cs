/*
 * Holds every piece of text the Globals pane shows, either as a constant or as a small function
 * that picks its wording from a GlobalsTab, a count, or a typed key or name. Each tab switch names
 * Values and Placeholders and sends any other tab value to the automation wording through its
 * discard arm. Functions that take a count choose a singular or plural form. Functions that take a
 * key or name trim it first and fall back to a general phrase when nothing is left.
 */
namespace Prefab.App.Globals;

/// <summary>
/// The sentences and vocabulary of the Globals pane.
/// </summary>
public static class GlobalsWords
{
    public const string Title = "Globals";

    public const string Subtitle =
        "Presets, placeholders and actions shared across every template";

    public const string AddKindTitle = "Add a Kind of Action";

    public const string Untitled = "Untitled";

    public const string NoValuesYet = "No values yet";

    public const string RememberedTitle = "Remembered values";
    public const string ClearRemembered = "Clear Remembered…";
    public const string ClearRememberedQuestion = "Clear remembered values?";
    public const string ClearRememberedExplanation =
        "Templates go back to their own defaults next time you create from them. Saved presets are kept.";

    public const string NewPreset = "New Preset";
    public const string PresetNameHelp = "Shown in the pop-up when you create from a template.";
    public const string ValuesHelp =
        "Placeholder names are matched across every template, so one preset can fill several.";
    public const string DeletePresetQuestion = "Delete preset?";

    public const string NewGlobalPlaceholder = "New Global Placeholder";
    public const string AvailableEverywhere = "Available in every template";
    public const string LabelHelp = "The question asked when you create.";
    public const string KeyHelp = "Write it in folder names, file names and file contents of any template.";
    public const string KeyRejected =
        "That key is taken by another global, or is a built-in. The last accepted key is still in use.";
    public const string DefaultHelp = "A preset with the same name still wins when one is chosen at the prompt.";
    public const string DeletePlaceholderQuestion = "Delete global placeholder?";

    public const string DeleteActionQuestion = "Delete global action?";
    public const string DeleteActionExplanation =
        "Templates using it will report the action as missing when you create from them.";

    /// <summary>
    /// Only Values and Placeholders are matched by name, so any other GlobalsTab value, not just
    /// Automation, gets "Automation".
    /// </summary>
    public static string TabTitle(GlobalsTab tab) => tab switch
    {
        GlobalsTab.Values => "Values",
        GlobalsTab.Placeholders => "Placeholders",
        _ => "Automation",
    };

    /// <summary>
    /// The add verb for the active section. Every kind of action on
    /// Automation shares "Add Action".
    /// </summary>
    public static string AddTitle(GlobalsTab tab) => tab switch
    {
        GlobalsTab.Values => "Add Preset",
        GlobalsTab.Placeholders => "Add Placeholder",
        _ => "Add Action",
    };

    /// <summary>
    /// Uses the same three-way split as TabTitle, but the wording names the list's contents rather
    /// than the tab.
    /// </summary>
    public static string SectionTitle(GlobalsTab tab) => tab switch
    {
        GlobalsTab.Values => "Presets",
        GlobalsTab.Placeholders => "Global placeholders",
        _ => "Global actions",
    };

    /// <summary>
    /// Returns a title and a subtitle together, so the caller gets the heading and its explanation
    /// from one switch.
    /// </summary>
    public static (string Title, string Subtitle) EmptyList(GlobalsTab tab) => tab switch
    {
        GlobalsTab.Values => ("No presets yet",
            "Save the values you type most, and apply them in one click when creating."),
        GlobalsTab.Placeholders => ("No global placeholders",
            "Add one to stop defining the same placeholder in every template."),
        _ => ("No global actions",
            "Add one to reuse the same command or app across templates."),
    };

    /// <summary>
    /// Zero and one get their own wording and every other count takes the plural arm: 0 gives "Not
    /// used yet", 1 gives "In 1 template" and 3 gives "In 3 templates".
    /// </summary>
    public static string Usage(int count) => count switch
    {
        0 => "Not used yet",
        1 => "In 1 template",
        _ => $"In {count} templates",
    };

    /// <summary>
    /// When remembering is off, that message wins whatever the value of any; any only chooses
    /// between the two messages while remembering is on.
    /// </summary>
    public static string RememberedNote(bool remembering, bool any)
    {
        if (!remembering)
            return "Remembering is off in Settings, so every prompt starts from the template's defaults.";
        return any
            ? "Each prompt starts with what was last typed for that template."
            : "Nothing typed is remembered yet.";
    }

    /// <summary>
    /// The help text changes with any, so the clear command can explain that nothing is stored yet.
    /// </summary>
    public static string ClearRememberedHelp(bool any) =>
        any ? "Forget what was typed for every template" : "Nothing is remembered yet";

    /// <summary>
    /// These strings are not interpolated, so "{{its key}}" reaches the screen with both double
    /// braces, just as a template writes it.
    /// </summary>
    public static (string Title, string Subtitle) EmptyEditor(GlobalsTab tab) => tab switch
    {
        GlobalsTab.Values => ("Save the values you type over and over",
            "A preset is a named set of placeholder values - a client, a company, a season. Pick one when you create from a template and every matching placeholder is filled in."),
        GlobalsTab.Placeholders => ("Define a placeholder once",
            "A global placeholder fills {{its key}} in any template that writes it, without that template having to define it."),
        _ => ("Reuse an action everywhere",
            "Define a command, an app to open, or a reveal in Explorer once, then attach it to any template's folders and files."),
    };

    /// <summary>
    /// Only exactly 1 is singular: 0 gives "0 values" and 2 gives "2 values".
    /// </summary>
    public static string ValueCount(int count) => count == 1 ? "1 value" : $"{count} values";

    /// <summary>
    /// The key is trimmed before both the test and the text. A key of "  client " gives "Value for
    /// client", and a key of only spaces gives "Value". The key must not be null, because Trim is
    /// called on it directly.
    /// </summary>
    public static string ValueName(string key) =>
        key.Trim().Length == 0 ? "Value" : "Value for " + key.Trim();

    /// <summary>
    /// The name goes into the quotes untrimmed, unlike in PresetUsage.
    /// </summary>
    public static string DeletePresetExplanation(string name) =>
        $"\"{name}\" will be removed. Templates keep their own default values.";

    /// <summary>
    /// In an interpolated string each "{{" or "}}" is one literal brace, so "{{{{{key}}}}}" writes
    /// two braces, the key, then two more: the key client gives {{client}}.
    /// </summary>
    public static string DeletePlaceholderExplanation(string key) =>
        $"Templates that write {{{{{key}}}}} stop having it filled in. It will be written out as it is until you define it again, here or in the template.";

    public static string TileLabel(GlobalsTab tab) => tab switch
    {
        GlobalsTab.Values => "Presets",
        GlobalsTab.Placeholders => "Placeholders",
        _ => "Actions",
    };

    /// <summary>
    /// Private plural helper shared by the usage sentences below: 1 gives "1 template" and 4 gives
    /// "4 templates".
    /// </summary>
    static string Templates(int count) => count == 1 ? "1 template" : $"{count} templates";

    /// <summary>
    /// A blank name falls back to "This preset", and any other name is trimmed and quoted. For
    /// example, " Acme " with count 2 gives "Acme" in quotes followed by " fills placeholders in 2
    /// templates.".
    /// </summary>
    public static string PresetUsage(string name, int count) =>
        (name.Trim().Length == 0 ? "This preset" : "\"" + name.Trim() + "\"")
        + (count == 0 ? " doesn't match any template's placeholders yet."
                      : $" fills placeholders in {Templates(count)}.");

    /// <summary>
    /// The property pattern binds the trimmed key to name only when it is not empty. A blank key
    /// skips the count and asks for a key instead. Otherwise a count of 0 gives "No template writes
    /// {{name}} yet.".
    /// </summary>
    public static string PlaceholderUsage(string key, int count) =>
        key.Trim() is { Length: > 0 } name
            ? count == 0
                ? $"No template writes {{{{{name}}}}} yet."
                : $"{{{{{name}}}}} is written in {Templates(count)}."
            : "Give this placeholder a key to see where it applies.";

    /// <summary>
    /// A count of zero also tells the user where to attach the action; any other count goes through
    /// Templates for the plural.
    /// </summary>
    public static string ActionUsage(int count) =>
        count == 0
            ? "Not attached to anything yet. Add it from a folder or file's Add Action menu."
            : "Attached in " + Templates(count) + ".";

    /// <summary>
    /// Plain strings again, so "{{its key}}" is shown with its braces doubled.
    /// </summary>
    public static string HowItWorks(GlobalsTab tab) => tab switch
    {
        GlobalsTab.Values =>
            "A preset fills placeholders by name, in every template that asks for them. Choose one from the pop-up when you create.",
        GlobalsTab.Placeholders =>
            "Asked for only where a template writes {{its key}} without defining it, so a template's own placeholder always wins.",
        _ =>
            "Attach it from a folder or file's Add Action menu, where it appears under Globals. Editing it here changes it everywhere.",
    };
}
