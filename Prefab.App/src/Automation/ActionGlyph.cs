using Prefab.Core.Models;

namespace Prefab.App.Automation;

/// <summary>The glyph that stands for an action.</summary>
public static class ActionGlyph
{
    /// <summary>The glyph that stands for an action of this <paramref name="type"/>.</summary>
    public static string For(ActionType type) =>
        type switch
        {
            ActionType.RenameFileAction _ => "\uE8AC",
            ActionType.TerminalCommandAction _ => "\uE756",
            ActionType.OpenInAppAction _ => "\uE7AC",
            ActionType.RevealInFinderAction _ => "\uE838",
            ActionType.ApplyFinderTagAction _ => "\uE8EC",
            ActionType.SortByKindAction _ => "\uE8A9",
            ActionType.ConvertImageAction _ => "\uE91B",
            ActionType.MoveToSubfolderAction _ => "\uE8DE",
            ActionType.ResizeImageAction _ => "\uE73F",
            ActionType.StripMetadataAction _ => "\uED1A",
            ActionType.SkipDuplicatesAction _ => "\uE8C8",
            _ => "\uE945",
        };
}
