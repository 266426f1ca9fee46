/*
 * Turns an action's type into the words the editor shows: a title, a one-line description, whether
 * it runs on Windows, and the prefilled actions offered for adding. Both Name overloads check for
 * an action this version cannot run first, then ask ActionKinds for a kind and its title.
 */
using Prefab.Core.Models;

namespace Prefab.App.Automation;

/// <summary>What an action is called and what it does, in the one place the editor asks.</summary>
public static class ActionSummary
{
    /// <summary>
    /// An UnknownAction answers with its CaseName before ActionKinds is asked, and a type that
    /// ActionKinds.Of(type, false) finds no kind for reads "Action".
    /// </summary>
    public static string Name(ActionType type) =>
        type is ActionType.UnknownAction unknown ? unknown.CaseName : ActionKinds.Of(type, false) is { } kind ? ActionKinds.Title(kind) : "Action";

    /// <summary>
    /// Like <see cref="Name(ActionType)"/>, answers with the case name for an action this version
    /// cannot run — the name it came in with, not the generic word.
    /// </summary>
    public static string Name(ActionDefinition definition) =>
        definition.ActionType is ActionType.UnknownAction unknown ? unknown.CaseName : ActionKinds.Of(definition) is { } kind ? ActionKinds.Title(kind) : "Action";

    /// <summary>
    /// Cases with an optional text fall back to a generic phrase when it is null or empty, so a
    /// RenameFileAction with Pattern "" reads "Renames the file". Only the Delete policy reads as
    /// deleting; every other policy reads as moving aside. A type not listed gives an empty string.
    /// </summary>
    public static string Describe(ActionType type) => type switch
    {
        ActionType.TerminalCommandAction => "Runs a shell command",
        ActionType.OpenInAppAction open => open.AppName?.Length > 0 ? $"Opens in {open.AppName}" : "No app chosen yet",
        ActionType.RevealInFinderAction => "Shows in Explorer",
        ActionType.RenameFileAction rename => rename.Pattern?.Length > 0 ? $"Renames to {rename.Pattern}" : "Renames the file",
        ActionType.ConvertImageAction convert => $"Re-encodes as {convert.To.DisplayName()}",
        ActionType.MoveToSubfolderAction move => move.Name?.Length > 0 ? $"Moves it into {move.Name}" : "Moves it into a subfolder",
        ActionType.ApplyFinderTagAction => "Windows has no file tags, so this does nothing here.",
        ActionType.SkipDuplicatesAction skip => skip.Policy == DuplicatePolicy.Delete ? "Deletes files it already has" : "Moves duplicates aside",
        ActionType.ResizeImageAction resize => $"Caps the longest edge at {resize.MaxDimension}px",
        ActionType.StripMetadataAction => "Removes EXIF, GPS and other metadata",
        ActionType.SortByKindAction => "Files it by what kind of file it is",
        ActionType.UnknownAction => "This version does not know how to run it",
        _ => string.Empty,
    };

    /// <summary>
    /// Only ApplyFinderTagAction is flagged, the same case whose description says it does nothing
    /// here.
    /// </summary>
    public static bool NotOnWindows(ActionType type) => type is ActionType.ApplyFinderTagAction;

    /// <summary>
    /// OpenInAppAction starts with an empty AppName, so Describe shows "No app chosen yet" until
    /// one is picked.
    /// </summary>
    public static IReadOnlyList<ActionType> Offered { get; } =
    [
        new ActionType.TerminalCommandAction { Command = new TerminalCommand { Command = "echo hello", Label = "Say hello", ContinueOnError = false, Timeout = 300 } },
        new ActionType.RevealInFinderAction(),
        new ActionType.OpenInAppAction { BundleIdentifier = string.Empty, AppName = string.Empty },
        new ActionType.RenameFileAction { Pattern = "{{date}}-{{counter:3}}", OnCollision = CollisionPolicy.RenameWithCounter },
        new ActionType.MoveToSubfolderAction { Name = "{{date}}" },
        new ActionType.SortByKindAction(),
        new ActionType.SkipDuplicatesAction { Policy = DuplicatePolicy.MoveToDuplicatesFolder },
        new ActionType.ConvertImageAction { To = ImageFormat.Jpeg, Quality = 0.9, KeepOriginal = true },
        new ActionType.ResizeImageAction { MaxDimension = 1600, KeepOriginal = true },
        new ActionType.StripMetadataAction { KeepOriginal = true },
    ];
}
