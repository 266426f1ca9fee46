using Prefab.Core.Models;

namespace Prefab.App.Automation;

/// <summary>The kinds of <see cref="ActionDefinition"/>, and what each is called.</summary>
public static class ActionKinds
{
    /// <summary>The kinds that run once a project has been made.</summary>
    public static IReadOnlyList<ActionKind> OnDeploy { get; } =
        [ActionKind.TerminalCommand, ActionKind.RevealInFinder, ActionKind.OpenInApp];

    /// <summary>The kinds that run each time a project changes.</summary>
    public static IReadOnlyList<ActionKind> Watching { get; } =
        [ActionKind.Rename, ActionKind.MoveInto, ActionKind.SortByKind, ActionKind.FinderTag,
         ActionKind.ConvertImage, ActionKind.Resize, ActionKind.StripMetadata, ActionKind.SkipDuplicates,
         ActionKind.RunCommand];

    /// <summary>Whether actions of this kind run when the project changes.</summary>
    public static bool IsWatching(ActionKind kind) => !OnDeploy.Contains(kind);

    /// <summary>The kinds that run a shell command, which needs the setting turned on.</summary>
    public static bool RunsCommands(ActionKind kind) => kind is ActionKind.TerminalCommand or ActionKind.RunCommand;

    /// <summary>The kinds there is no way to do on Windows.</summary>
    /// <remarks>
    /// A tag lives in the Mac file system's extended attributes, so the kind is offered
    /// when one is already there and not when one is to be made.
    /// </remarks>
    public static bool NotOnWindows(ActionKind kind) => kind == ActionKind.FinderTag;

    /// <summary>The name of this kind.</summary>
    public static string Title(ActionKind kind) => kind switch
    {
        ActionKind.TerminalCommand => "Terminal Command",
        ActionKind.RevealInFinder => "Show in Explorer",
        ActionKind.OpenInApp => "Open in App",
        ActionKind.Rename => "Rename",
        ActionKind.MoveInto => "Move Into",
        ActionKind.SortByKind => "Sort by Kind",
        ActionKind.FinderTag => "Finder Tag",
        ActionKind.ConvertImage => "Convert Image",
        ActionKind.Resize => "Resize",
        ActionKind.StripMetadata => "Strip Metadata",
        ActionKind.SkipDuplicates => "Skip Duplicates",
        _ => "Run Command",
    };

    /// <summary>What an action of this kind does, said once.</summary>
    public static string Message(ActionKind kind) => kind switch
    {
        ActionKind.TerminalCommand => "Runs a shell command in what was created",
        ActionKind.RevealInFinder => "Shows what was created in an Explorer window",
        ActionKind.OpenInApp => "Opens what was created in an app you choose",
        ActionKind.Rename => "Gives each file a new name from a pattern",
        ActionKind.MoveInto => "Files it into a subfolder",
        ActionKind.SortByKind => "Files it into Images, Video, Documents and so on",
        ActionKind.FinderTag => "Tags it the way Finder does, on a Mac",
        ActionKind.ConvertImage => "Re-encodes an image as JPEG, PNG or HEIC",
        ActionKind.Resize => "Shrinks an image to a longest edge",
        ActionKind.StripMetadata => "Removes EXIF, GPS and other metadata",
        ActionKind.SkipDuplicates => "Sets aside a file that is already here",
        _ => "Runs a shell command on each file",
    };

    /// <summary>The name an action carries until its author has named it.</summary>
    public static string DefaultName(ActionKind kind) => kind switch
    {
        ActionKind.TerminalCommand => "New Command",
        ActionKind.RevealInFinder => "Show in Explorer",
        ActionKind.OpenInApp => "Open in App",
        ActionKind.Rename => "Rename File",
        ActionKind.MoveInto => "Move Into Subfolder",
        ActionKind.SortByKind => "Sort by Kind",
        ActionKind.FinderTag => "Apply Finder Tag",
        ActionKind.ConvertImage => "Convert to JPEG",
        ActionKind.Resize => "Resize Image",
        ActionKind.StripMetadata => "Strip Metadata",
        ActionKind.SkipDuplicates => "Skip Duplicates",
        _ => "Run Command",
    };

    /// <summary>A fresh action of this kind, with its settings at their defaults.</summary>
    public static ActionType DefaultType(ActionKind kind) => kind switch
    {
        ActionKind.TerminalCommand or ActionKind.RunCommand => new ActionType.TerminalCommandAction
        {
            Command = new TerminalCommand { Command = string.Empty, Label = string.Empty, ContinueOnError = false, Timeout = 300d },
        },
        ActionKind.RevealInFinder => new ActionType.RevealInFinderAction(),
        ActionKind.OpenInApp => new ActionType.OpenInAppAction { BundleIdentifier = string.Empty, AppName = string.Empty },
        ActionKind.Rename => new ActionType.RenameFileAction { Pattern = "{{project_name}}-{{counter:3}}", OnCollision = default(CollisionPolicy) },
        ActionKind.MoveInto => new ActionType.MoveToSubfolderAction { Name = string.Empty },
        ActionKind.SortByKind => new ActionType.SortByKindAction(),
        ActionKind.FinderTag => new ActionType.ApplyFinderTagAction { Tag = new FolderTag { Name = string.Empty, Color = FolderColor.Red } },
        ActionKind.ConvertImage => new ActionType.ConvertImageAction { To = ImageFormat.Jpeg, Quality = 0.85, KeepOriginal = true },
        ActionKind.Resize => new ActionType.ResizeImageAction { MaxDimension = 2000, KeepOriginal = true },
        ActionKind.StripMetadata => new ActionType.StripMetadataAction { KeepOriginal = true },
        _ => new ActionType.SkipDuplicatesAction { Policy = DuplicatePolicy.MoveToDuplicatesFolder },
    };

    /// <summary>Whether an action is of this kind.</summary>
    public static bool Matches(ActionKind kind, ActionType type) => (kind, type) switch
    {
        (ActionKind.TerminalCommand, ActionType.TerminalCommandAction) => true,
        (ActionKind.RunCommand, ActionType.TerminalCommandAction) => true,
        (ActionKind.RevealInFinder, ActionType.RevealInFinderAction) => true,
        (ActionKind.OpenInApp, ActionType.OpenInAppAction) => true,
        (ActionKind.Rename, ActionType.RenameFileAction) => true,
        (ActionKind.MoveInto, ActionType.MoveToSubfolderAction) => true,
        (ActionKind.SortByKind, ActionType.SortByKindAction) => true,
        (ActionKind.FinderTag, ActionType.ApplyFinderTagAction) => true,
        (ActionKind.ConvertImage, ActionType.ConvertImageAction) => true,
        (ActionKind.Resize, ActionType.ResizeImageAction) => true,
        (ActionKind.StripMetadata, ActionType.StripMetadataAction) => true,
        (ActionKind.SkipDuplicates, ActionType.SkipDuplicatesAction) => true,
        _ => false,
    };

    /// <summary>The kind an action is of, on the trigger it runs when.</summary>
    public static ActionKind? Of(ActionType type, bool watching) =>
        (watching ? Watching : OnDeploy).Where(kind => Matches(kind, type)).Cast<ActionKind?>().FirstOrDefault()
            ?? Enum.GetValues<ActionKind>().Where(kind => Matches(kind, type)).Cast<ActionKind?>().FirstOrDefault();

    /// <inheritdoc cref="Of(ActionType,bool)"/>
    public static ActionKind? Of(ActionDefinition action) => Of(action.ActionType, action.Trigger.IsWatching);

    /// <summary>The kinds offered for an action that is now <paramref name="current"/>.</summary>
    public static IReadOnlyList<ActionKind> Offered(ActionType current, bool watching, bool commands) =>
        [.. (watching ? Watching : OnDeploy)
            .Where(kind =>
                (!RunsCommands(kind) || commands || current is ActionType.TerminalCommandAction) &&
                (!NotOnWindows(kind) || current is ActionType.ApplyFinderTagAction))];

    /// <summary>The kinds a new action of this trigger can be.</summary>
    /// <remarks>
    /// Unlike <see cref="Offered"/> this knows of no current action, so a kind that
    /// cannot run on Windows is not offered.
    /// </remarks>
    public static IReadOnlyList<ActionKind> ToAdd(bool watching, bool commands) =>
        (watching ? Watching : OnDeploy).Where(kind => commands || !RunsCommands(kind)).Where(kind => !NotOnWindows(kind)).ToList();

    /// <summary>The names an action carries until someone renames it.</summary>
    public static IReadOnlySet<string> AssignedNames { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        "New Action", "New Command", "Run Command", "Reveal in Finder", "Show in Explorer",
        "Rename File", "Convert to JPEG", "Move Into Subfolder", "Apply Finder Tag",
        "Skip Duplicates", "Resize Image", "Strip Metadata", "Sort by Kind",
        "Run a command", "Open in an app", "Rename", "Convert image", "Move to a subfolder",
        "Apply a Finder tag", "Skip duplicates", "Resize image", "Strip metadata", "Sort by kind",
    };

    /// <summary>Whether a name is one nobody has set, so that a choice of types may set one.</summary>
    public static bool NameIsUntouched(string name) =>
        AssignedNames.Contains(name) || name.StartsWith("Open in ", StringComparison.Ordinal);

    /// <summary>A fresh action of this kind, with the trigger it runs on.</summary>
    public static ActionDefinition NewAction(ActionKind kind) => new()
    {
        Id = Guid.NewGuid(),
        Name = DefaultName(kind),
        ActionType = DefaultType(kind),
        Trigger = IsWatching(kind) ? new ActionTrigger.WhenFileAddedTrigger { Match = TriggerFields.Anything() } : ActionTrigger.AfterDeploy,
        Enabled = true,
    };
}

/// <summary>What an action does, as the editor offers it: one per tile, in the order of
/// <see cref="ActionKinds.OnDeploy"/> then <see cref="ActionKinds.Watching"/>.</summary>
public enum ActionKind
{
    TerminalCommand, RevealInFinder, OpenInApp,
    Rename, MoveInto, SortByKind, FinderTag, ConvertImage, Resize, StripMetadata, SkipDuplicates, RunCommand,
}
