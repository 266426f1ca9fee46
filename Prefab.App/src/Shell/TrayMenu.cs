using Prefab.Core.Models;

namespace Prefab.App.Shell;

/// <summary>
/// The tray's menu, composed afresh each time it opens, so a template made a moment ago is
/// there without anything watching the library.
///
/// Pure data in, handlers out: no Tray, Window or WinForms type, so the part that decides
/// what the menu says is testable on its own.
/// </summary>
public sealed class TrayMenu
{
    const int MostTemplates = 10;

    /// <summary>Read every time the menu is built, so an edit to a template shows at once.</summary>
    public required Func<IReadOnlyList<Template>> Templates { get; init; }

    /// <summary>The folders listed in the Watching section.</summary>
    public required Func<IReadOnlyList<WatchedFolder>> Folders { get; init; }

    /// <summary>The newest RuleRun in a folder's journal, or null if nothing has run there.</summary>
    public required Func<Guid, RuleRun?> LastRun { get; init; }

    public required Action<Guid> Deploy { get; init; }
    public required Action NewTemplate { get; init; }
    public required Action ImportFolder { get; init; }
    public required Action ShowWindow { get; init; }
    public required Action Settings { get; init; }
    public required Action Quit { get; init; }

    public required Action<Guid> TogglePause { get; init; }
    public required Action<Guid> ApplyToExisting { get; init; }
    public required Action<Guid> Reveal { get; init; }
    public required Action<Guid> UndoLast { get; init; }
    public required Action<Guid> StopWatching { get; init; }

    public IReadOnlyList<MenuEntry> Build() =>
    [
        MenuEntry.Submenu("Create from Template", FromTemplate()),
        MenuEntry.Separator,
        MenuEntry.Command("New Template", NewTemplate),
        MenuEntry.Command("Import Folder...", ImportFolder),
        .. Watching(),
        MenuEntry.Separator,
        MenuEntry.Command("Show Prefab", ShowWindow),
        MenuEntry.Command("Settings...", Settings),
        MenuEntry.Separator,
        MenuEntry.Command("Quit Prefab", Quit),
    ];

    List<MenuEntry> FromTemplate()
    {
        var templates = Templates();
        if (templates.Count == 0)
            return [MenuEntry.Heading("No templates")];

        // Only the first ten are listed, in the order Templates returns them; the id is copied
        // into a local so every lambda deploys its own template.
        var entries = templates.Take(MostTemplates).Select(template =>
        {
            var id = template.Id;
            return MenuEntry.Command(template.Name, () => Deploy(id));
        }).ToList();

        // More than the submenu holds is not hidden: the rest are in the app.
        if (templates.Count > MostTemplates)
        {
            entries.Add(MenuEntry.Separator);
            entries.Add(MenuEntry.Command("More in app...", ShowWindow));
        }
        return entries;
    }

    /// <summary>
    /// "Watching N Folders", counting the folders that are not paused, with a submenu for each folder.
    /// </summary>
    List<MenuEntry> Watching()
    {
        var folders = Folders();
        if (folders.Count == 0)
            return [];

        // Paused folders are left out of the count but still listed, so "Watching 0 Folders" can
        // head a submenu that is not empty.
        var active = folders.Count(folder => !folder.IsPaused);
        var heading = active == 1 ? "Watching 1 Folder" : $"Watching {active} Folders";
        return [MenuEntry.Separator, MenuEntry.Submenu(heading, folders.Select(Folder).ToList())];
    }

    MenuEntry Folder(WatchedFolder folder)
    {
        var id = folder.Id;
        var rules = folder.ActiveRules.Count();
        var children = new List<MenuEntry>
        {
            // Greyed: it says what the folder is doing, not something to press.
            MenuEntry.Heading(folder.IsPaused ? "Paused" : rules == 1 ? "1 rule" : $"{rules} rules"),
            MenuEntry.Separator,
            MenuEntry.Command(folder.IsPaused ? "Resume Watching" : "Pause Watching", () => TogglePause(id)),
            MenuEntry.Command("Apply Rules to Existing Files...", () => ApplyToExisting(id)),
            MenuEntry.Command("Show in Explorer", () => Reveal(id)),
        };

        // Undo is offered only when the journal has a run for this folder.
        if (LastRun(id) is { } run)
        {
            children.Add(MenuEntry.Separator);
            children.Add(MenuEntry.Command($"Undo Last Change ({Summary(run)})", () => UndoLast(id)));
        }

        children.Add(MenuEntry.Separator);

        children.Add(MenuEntry.Command("Stop Watching This Folder", () => StopWatching(id)));
        return MenuEntry.Submenu(folder.DisplayName, children);
    }

    /// <summary>
    /// How much a run did, as a count of files.
    /// </summary>
    public static string Summary(RuleRun run) =>
        run.Entries.Count == 1 ? "1 file" : $"{run.Entries.Count} files";
}
