using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.App.Shell;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.System;

namespace Prefab.App.Library;

/// <summary>The counts the library shows: templates, favourites, starters and tags.</summary>
public readonly record struct LibraryCounts(int Templates, int Favourites, int Starters, int Tags);

/// <summary>A row of the library's right-click menu; a row without a command is a rule.</summary>
public sealed record LibraryMenuEntry(string Text, SidebarRowCommand? Command, string Shortcut = "")
{
    /// <summary>
    /// A rule carries no command; its text and shortcut stay empty.
    /// </summary>
    public bool IsRule => Command is null;
}

/// <summary>
/// The library's right-click menu for one template: seven commands in four groups split by rules.
/// Create comes first and carries Ctrl+D.
/// </summary>
public static class LibraryMenu
{
    /// <summary>
    /// One shared instance serves every separator, since a rule has no state of its own.
    /// </summary>
    private static readonly LibraryMenuEntry Rule = new(string.Empty, null);

    public static IReadOnlyList<LibraryMenuEntry> For(TemplateRow row) =>
    [
        new("Create…", SidebarRowCommand.Create, "Ctrl+D"),
        Rule,
        new(row.IsFavourite ? "Remove from Favourites" : "Add to Favourites", SidebarRowCommand.ToggleFavourite),
        new("Rename…", SidebarRowCommand.Rename),
        new("Duplicate", SidebarRowCommand.Duplicate),
        Rule,
        new("Copy Deploy Link", SidebarRowCommand.CopyDeployLink),
        new("Export as File…", SidebarRowCommand.Export),
        Rule,
        new("Delete…", SidebarRowCommand.Delete),
    ];
}
