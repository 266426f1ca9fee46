using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Prefab.Core.Models;

namespace Prefab.App.Shell;

/// <summary>
/// Dialogs that confirm and report what happens to a watched folder.
/// </summary>
public static class WatchingCommands
{
    /// <summary>
    /// Shortens an entry to one line: the file name, then either the rule that kept it in place or
    /// where it goes.
    /// </summary>
    public static string Describe(RuleRunEntry entry)
    {
        var file = Path.GetFileName(entry.FromPath);
        var target = Path.GetFileName(entry.ToPath);

        // The file stays where it is; only the rule is named.
        if (string.Equals(entry.FromPath, entry.ToPath, StringComparison.Ordinal))
            return $"{file}  ·  {entry.RuleName}";

        // The target folder is shown only when it differs from the source.
        var fromDir = Path.GetDirectoryName(entry.FromPath);
        var toDir = Path.GetDirectoryName(entry.ToPath);
        // Folders compare case-insensitively, so a move that only recases the folder shows as a
        // rename in place; only the immediate parent of the target is named.
        return !string.Equals(fromDir, toDir, StringComparison.OrdinalIgnoreCase)
            ? $"{file}  →  {Path.GetFileName(toDir)}\\{target}"
            : $"{file}  →  {target}";
    }

    /// <summary>
    /// What a dry run was about to do, as a list. Returns true only when the
    /// user chooses to carry it out for real.
    /// </summary>
    public static async Task<bool> ConfirmAsync(
        XamlRoot? root,
        WatchedFolder folder,
        IReadOnlyList<RuleRunEntry> planned)
    {
        // With no XamlRoot a ContentDialog cannot be shown, so this counts as declined and nothing
        // is applied.
        if (root is null)
            return false;

        // Monospace with no wrapping keeps one entry per line; long names scroll sideways instead
        // of breaking.
        var list = new TextBlock
        {
            Text = string.Join("\n", planned.Select(Describe)),
            FontFamily = new FontFamily("Consolas"),
            FontSize = 12,
            TextWrapping = TextWrapping.NoWrap,
        };

        var body = new StackPanel
        {
            Spacing = 12,
            Width = 420,
        };
        body.Children.Add(new TextBlock
        {
            Text = "Nothing has happened yet. This is what applying the rules would do.",
            TextWrapping = TextWrapping.Wrap,
        });
        // A fixed height keeps a long plan from growing the dialog past the window; the list
        // scrolls instead.
        body.Children.Add(new ScrollViewer
        {
            Content = list,
            Height = 220,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollMode = ScrollMode.Auto,
        });

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = planned.Count == 1
                ? $"One change to \"{folder.DisplayName}\""
                : $"{planned.Count} changes to \"{folder.DisplayName}\"",
            Content = body,
            PrimaryButtonText = "Apply",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };

        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Asks before a folder stops being watched. Returns true only when the
    /// user confirms.
    /// </summary>
    public static async Task<bool> ConfirmStopAsync(
        XamlRoot? root,
        WatchedFolder folder)
    {
        if (root is null)
            return false;

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = $"Stop watching \"{folder.DisplayName}\"?",
            Content = "Files already in it are left as they are. The folder itself isn't touched.",
            PrimaryButtonText = "Stop Watching",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };

        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// What a manual sweep did, as a title and a detail line. Singular
    /// because "Handled 1 files" reads wrong.
    /// </summary>
    public static (string Title, string Detail) Swept(int handled) => handled switch
    {
        1 => ("Handled 1 file", "Anything still arriving will be handled as it settles."),
        0 => ("Nothing to do", "Every file here has already been handled, or none of them match the rules."),
        _ => ($"Handled {handled} files", "Anything still arriving will be handled as it settles."),
    };

    /// <summary>
    /// Shows a message with only an OK button; does nothing without a XamlRoot.
    /// </summary>
    public static async Task SayAsync(XamlRoot? root, string title, string detail)
    {
        if (root is null)
            return;

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = new TextBlock { Text = detail, TextWrapping = TextWrapping.Wrap },
            CloseButtonText = "OK",
        };

        await dialog.ShowAsync();
    }
}
