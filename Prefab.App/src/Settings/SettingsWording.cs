/*
 * Static text, glyphs and small mappings for Settings, read by SettingsView and its pages. The
 * sidebar order comes from Pages, and page names are the enum names. The date-format helpers map
 * between a stored format string and a picker row: presets first, then Custom as the final row.
 * Appearance helpers map between a picker row and the stored preference string. The persona and
 * starter messages are assembled from flags and counts, so they mention only what would change and
 * agree in number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prefab.App.Placeholders;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Platform;

namespace Prefab.App.Settings;

/// <summary>
/// The words and the choices in Settings, kept apart from the page that shows them so they can
/// be tested without a window.
/// </summary>
public static class SettingsWording
{
    // ---- The sidebar --------------------------------------------------------------------------

    public static IReadOnlyList<SettingsPage> Pages { get; } = [SettingsPage.General, SettingsPage.Experience, SettingsPage.Permissions, SettingsPage.About];

    /// <summary>
    /// The enum member's name, for example SettingsPage.General gives "General". The view uses it
    /// as the row title, the automation name and the page title.
    /// </summary>
    public static string Name(SettingsPage page) => page.ToString();

    /// <summary>
    /// Any page not listed, including General, gets the final glyph.
    /// </summary>
    public static string Glyph(SettingsPage page) => page switch
    {
        SettingsPage.Experience => "\uE77B",
        SettingsPage.Permissions => "\uE8F4",
        SettingsPage.About => "\uE946",
        _ => "\uE713"
    };

    // ---- Close --------------------------------------------------------------------------------

    public const string Close = "Close Settings";
    /// <summary>
    /// The Esc it mentions is the key that SettingsView's window handler turns into Closed.
    /// </summary>
    public const string CloseToolTip = "Close Settings (Esc)";

    // ---- General ------------------------------------------------------------------------------

    public const string KeepRunningTitle = "Keep running in the notification area";
    public const string KeepRunningHelp = "Closing the window leaves Prefab in the notification area, ready to create from.";

    public const string AppearanceTitle = "Appearance";
    public const string AppearanceHelp = "System follows Windows.";

    public const string StartAtSignInTitle = "Start at sign-in";

    /// <summary>
    /// Only BlockedByUser gets its own text; every other state uses the default help.
    /// </summary>
    public static string StartAtSignInHelp(SignInState state) => state switch
    {
        SignInState.BlockedByUser => "Turned off for Prefab in Task Manager's Startup apps. That is the only place it can be turned back on: Windows does not let an app overrule you here.",
        _ => "Starts Prefab in the background at sign-in, so watched folders are watched."
    };

    public const string AuthorTitle = "Your name";
    public const string AuthorPrompt = "Enter your name";
    public const string AuthorHelp = "Fills in {{author}}.";

    public const string DateFormatTitle = "Date format";

    /// <summary>
    /// The label of the row after the presets, whose index DateFormatIndex returns for a format
    /// that matches no preset.
    /// </summary>
    public const string CustomDateFormat = "Custom…";

    /// <summary>
    /// Also the format that an empty stored value stands for: DateFormatIndex substitutes it, and
    /// DateFormatHelp names it in its text.
    /// </summary>
    public const string DateFormatPrompt = "yyyy-MM-dd";

    public const string MoreDateOptions = "More Date Options";
    public const string MoreDateOptionsAddress = "https://www.product.example/docs/placeholders/dates/";
    public const string MoreDateOptionsToolTip = "Formats and offsets for a single {{date}}, such as {{date+1y:yyyy}}";

    public static IReadOnlyList<string> DateFormatPresets { get; } = ["yyyy-MM-dd", "dd/MM/yyyy", "MM/dd/yyyy", "MMMM d, yyyy", "d MMM yyyy"];

    /// <summary>Whether a stored format is one of the presets' or the user's own.</summary>
    public static bool IsCustomDateFormat(string stored) =>
        stored.Length > 0 && !DateFormatPresets.Contains(stored);

    /// <summary>The preset's row, an empty format counting as the default; past the presets, Custom.</summary>
    public static int DateFormatIndex(string stored)
    {
        // An empty stored format counts as the prompt format, so "" gives row 0. The match is
        // exact string equality, so "dd/MM/yyyy" gives 1 and "DD/MM/YYYY" matches nothing.
        string format = stored.Length > 0 ? stored : DateFormatPrompt;
        for (int i = 0; i < DateFormatPresets.Count; i++)
        {
            if (DateFormatPresets[i] == format)
            {
                return i;
            }
        }

        // Count is 5, the Custom row's index, because DateFormatChoices puts Custom straight after
        // the five presets. For example, "yy" returns 5.
        return DateFormatPresets.Count;
    }

    /// <summary>Each preset written out for <paramref name="now"/>, then Custom.</summary>
    public static IReadOnlyList<string> DateFormatChoices(DateTimeOffset now, CultureInfo? culture = null) =>
        [.. DateFormatPresets.Select(format => DateFormatTranslator.Format(now, format, culture, out _)), CustomDateFormat];

    /// <summary>
    /// Describes the stored format. An empty format gets fixed text naming the fallback format.
    /// Otherwise the text shows today's date written with the format and, when the translator
    /// reports parts it cannot write, names them.
    /// </summary>
    public static string DateFormatHelp(string format, DateTimeOffset now, CultureInfo? culture = null)
    {
        if (format.Length == 0)
        {
            return "Used wherever a template writes {{date}}. Empty, so it will use yyyy-MM-dd.";
        }

        // The translator's out value is discarded here; only the formatted text is used.
        string help = "Used wherever a template writes {{date}}. Today: " + DateFormatTranslator.Format(now, format, culture, out _) + ".";
        IReadOnlyList<string> reported = DateFormatTranslator.Reported(format, culture);
        // When nothing is reported the sentence stops after the sample date. When parts are
        // reported, PlaceholderWording.List names them in a second sentence.
        return reported.Count == 0
            ? help
            : help + " Windows cannot write " + PlaceholderWording.List(reported) + " the way a Mac does, so it is left out.";
    }

    /// <summary>
    /// Row order matches AppearanceIndex and AppearancePreference: 0 System, 1 Light, 2 Dark.
    /// </summary>
    public static IReadOnlyList<string> AppearanceChoices { get; } = ["System", "Light", "Dark"];

    /// <summary>
    /// Only the exact lowercase strings map to Light or Dark. Anything else, such as "" or "Light",
    /// gives System (row 0).
    /// </summary>
    public static int AppearanceIndex(string preference) => preference switch
    {
        "light" => 1,
        "dark" => 2,
        _ => 0
    };

    /// <summary>
    /// System and any out-of-range index are stored as "". Themes treats that, like any value other
    /// than "light" or "dark", as following Windows.
    /// </summary>
    public static string AppearancePreference(int index) => index switch
    {
        1 => "light",
        2 => "dark",
        _ => ""
    };

    public const string RememberTitle = "Remember what was typed";

    /// <summary>
    /// The text describes the switch in its current state, on or off.
    /// </summary>
    public static string RememberHelp(bool remembering) => remembering
        ? "Each template's prompt starts with what you last typed for it. A template or a single placeholder can be switched off on its own."
        : "Every prompt starts from the template's defaults, and nothing typed is kept.";

    /// <summary>
    /// The second sentence, pointing to Globals ▸ Values, appears only when globalsClears is true.
    /// </summary>
    public static string RememberFootnote(bool globalsClears) => globalsClears
        ? "Switching this off forgets what was already remembered. Globals ▸ Values can clear it without switching off."
        : "Switching this off forgets what was already remembered.";

    public const string ClearRememberedTitle = "Remembered values";
    public const string ClearRememberedButton = "Clear Remembered…";
    public const string ClearRememberedQuestion = "Clear remembered values?";
    public const string ClearRememberedExplanation = "Templates go back to their own defaults next time you create from them. Saved presets are kept.";

    /// <summary>
    /// The false text is for when nothing has been remembered yet.
    /// </summary>
    public static string ClearRememberedHelp(bool anything) => anything
        ? "Forget what was typed for every template, without switching off."
        : "Nothing is remembered yet.";

    public const string ExplorerSection = "File Explorer";
    public const string ExplorerTitle = "Right-click menu";

    /// <summary>
    /// Only the unpackaged text points to Show more options; the packaged text says the menu is
    /// always there.
    /// </summary>
    public static string ExplorerHelp(bool packaged) => packaged
        ? "Create from your templates by right-clicking a folder in File Explorer. The menu is part of the installed app and is always there."
        : "Create from your templates by right-clicking a folder in File Explorer. On Windows 11 it is under Show more options.";

    public const string On = "On";

    // ---- Experience ---------------------------------------------------------------------------

    public const string ExperienceSection = "Choose Your Experience";
    public const string ExperienceCaption = "This changes which starter templates and Quick Add shortcuts Prefab offers and whether terminal commands are on. Terminal commands can be switched on or off at any time in Permissions.";

    /// <summary>A persona, named and described in one spoken phrase.</summary>
    public static string Spoken(Persona persona) => Personas.Name(persona) + ", " + Describe(persona);

    /// <summary>What a persona is for, in one line.</summary>
    public static string Describe(Persona persona) => persona switch
    {
        Persona.Developer => "Code projects, git repos, terminal commands",
        Persona.Creative => "Design assets, media projects, deliverables",
        Persona.Writer => "Documents, manuscripts, research papers",
        Persona.Professional => "Client folders, case files, contracts",
        _ => "A bit of everything"
    };

    /// <summary>
    /// Any persona not listed gets the final glyph.
    /// </summary>
    public static string Glyph(Persona persona) => persona switch
    {
        Persona.Developer => "\uE943",
        Persona.Creative => "\uE771",
        Persona.Writer => "\uE82D",
        Persona.Professional => "\uE821",
        _ => "\uE8B7"
    };

    public static string SwitchQuestion(Persona option) => "Switch to " + Personas.Name(option) + "?";

    public static string SwitchButton(Persona option) => "Switch to " + Personas.Name(option);

    /// <summary>
    /// Says what switching will do: offer the starters, and turn terminal commands on or off,
    /// each mentioned only when it would actually change something.
    /// </summary>
    public static string SwitchMessage(Persona option, bool offersStarters, bool terminalCommandsOn)
    {
        // Builds up to two change clauses, joined with "and". Text about the user's own templates
        // is appended every time.
        string name = Personas.Name(option);

        List<string> changes = [];
        if (offersStarters)
        {
            changes.Add("offer the " + name + " starter templates");
        }

        // Developer is the only persona that wants terminal commands on. The clause appears only
        // when that differs from the current state. For example, a non-Developer option with
        // starters offered while commands are on gives "Prefab will offer the … starter templates
        // and turn terminal commands off."
        bool wantsTerminal = option is Persona.Developer;
        if (wantsTerminal != terminalCommandsOn)
        {
            changes.Add("turn terminal commands " + (wantsTerminal ? "on" : "off"));
        }

        // With no change to mention, the message instead says suggestions will follow the persona,
        // using its name in lowercase.
        string changed = changes.Count == 0
            ? "Prefab will suggest placeholders and shortcuts for " + name.ToLowerInvariant() + " work."
            : "Prefab will " + string.Join(" and ", changes) + ".";

        return changed + " Your own templates are not changed.";
    }

    // ---- Experience: Starter Templates --------------------------------------------------------

    public const string StartersSection = "Starter Templates";

    /// <summary>
    /// Only a count of exactly 1 takes the singular. Zero and every larger count use the plural
    /// form.
    /// </summary>
    public static string AddStartersHelp(int count) =>
        count == 1
            ? "1 starter template that comes with this experience is not in the Library."
            : $"{count} starter templates that come with this experience are not in the Library.";

    /// <summary>
    /// A count of 1 gives "1 starter template has been deleted. Restoring puts it back in the
    /// Library as it came." Every other count, including 0, uses "templates have" and "them … as
    /// they".
    /// </summary>
    public static string DeletedStartersHelp(int count) =>
        $"{count} starter {(count == 1 ? "template has" : "templates have")} been deleted. Restoring puts {(count == 1 ? "it back in the Library as it" : "them back in the Library as they")} came.";

    public const string AddStartersTitle = "Add starter templates";
    public const string AddStartersButton = "Add…";
    public const string DeletedStartersTitle = "Deleted starters";
    public const string Restore = "Restore";

    // ---- Experience: Quick Add Shortcuts ------------------------------------------------------

    public const string QuickAddSection = "Quick Add Shortcuts";
    public const string QuickAddCaption = "One-click shortcuts in the template editor. They go into the selected folder, or the top level when nothing is selected.";

    public const string NoShortcuts = "No shortcuts yet";

    public const string AddShortcut = "Add Shortcut…";

    /// <summary>
    /// For example, a folder item whose NodeName is Assets gives "Folder · Assets".
    /// </summary>
    public static string QuickAddSubtitle(QuickAddItem item) => (item.IsFolder ? "Folder" : "File") + " · " + item.NodeName;

    public static string EditShortcut(QuickAddItem item) => $"Edit {item.Title}";

    /// <summary>
    /// The title is wrapped in typographic quotes, unlike in EditShortcut.
    /// </summary>
    public static string RemoveShortcut(QuickAddItem item) => $"Remove “{item.Title}”";

    public static string ResetShortcuts(Persona persona) => "Reset to " + Personas.Name(persona) + " Defaults";

    // ---- The shortcut editor -------------------------------------------------------------------

    /// <summary>"New Shortcut" for an add, "Edit Shortcut" for an edit.</summary>
    public static string EditorTitle(QuickAddItem item) => item.Title.Length == 0 ? "New Shortcut" : "Edit Shortcut";

    public const string EditorCreates = "Creates";

    /// <summary>
    /// The folder text mentions placeholders, and the file text asks for a name that includes the
    /// extension.
    /// </summary>
    public static string EditorNameHelp(bool isFolder) => isFolder
        ? "Folder name - placeholders like {{client}} work here"
        : "File name including extension, e.g. Notes.md";

    public const string EditorLabelHelp = "Shown on the button";
    public const string EditorDescriptionHelp = "Optional second line";

    public const string EditorContentsTitle = "Starting contents";
    public const string EditorContentsHelp = "Placeholders are filled in when the template is created.";

    /// <summary>Save is off while either is blank.</summary>
    public static bool EditorCanSave(string label, string name) =>
        label.Trim([' ', '\t']).Length > 0 && name.Trim([' ', '\t']).Length > 0;

    // ---- Experience: Folders ------------------------------------------------------------------

    public const string FoldersSection = "Folders";

    public const string FoldersCaption = "Prefab can create folders and files anywhere your Windows account can. Windows has nothing to grant an app folder by folder, so there is no list to keep here.";

    // ---- Experience: Terminal Commands --------------------------------------------------------

    public const string TerminalSection = "Terminal Commands";
    public const string TerminalTitle = "Run terminal commands";

    public const string TerminalHelp = "Lets a template run commands such as git init or npm install after it creates a folder.";

    public const string TerminalFootnote = "Commands run through cmd.exe as you, in the folder that was created.";

    // ---- Permissions: Other Apps --------------------------------------------------------------

    public const string OtherAppsSection = "Other Apps";

    public const string AgentTitle = "Let other apps control Prefab";

    public const string AgentHelp = "An AI assistant or a script on this PC can list, edit and create from your templates. It can reach any folder your Windows account can.";

    public const string AgentLive = "On - Prefab is accepting requests. Turning this off stops them at once.";

    // ---- About --------------------------------------------------------------------------------

    public const string Tagline = "Prefab builds the folders and files you set up again and again, with the details filled in.";

    /// <summary>
    /// Each entry is a label, the shorter text shown for it, and the URL it opens.
    /// </summary>
    public static IReadOnlyList<(string Label, string Address, string Url)> Links { get; } =
    [
        ("Website", "product.example", "https://product.example"),
        ("Documentation", "product.example/docs", "https://www.product.example/docs/"),
        ("Support", "product.example/support", "https://www.product.example/support/"),
        ("Contact", "contact@studio.example", "mailto:contact@studio.example"),
        ("Made by", "Jordan Example · Example Studio", "https://studio.example"),
    ];

    public const string CreditsCaption = "Testers whose feedback shaped what Prefab does:";

    /// <summary>
    /// The URL is nullable, so an entry may have a name and no link.
    /// </summary>
    public static IReadOnlyList<(string Name, string? Url)> Credits { get; } =
    [
        ("Sam Rivers", null),
        ("u/example-tester", "https://www.reddit.com/user/example-tester/"),
    ];

    public const string Legal = "© 2026 Jordan Example. All rights reserved.";

    // ---- Version ------------------------------------------------------------------------------

    public static string VersionText(string version) => "Version " + version;
}
