/*
 * Shows the structure panel's dialogs and pickers. They cover a prompt about unsaved text when
 * leaving a file, pickers for a program, any file or a folder, a save-and-open copy of an attached
 * file, a confirmation before a rename that changes the extension, and a plain message. Every
 * ContentDialog is given the panel's XamlRoot, and every WinRT picker is tied to App.Window's
 * handle before it is shown. When a dialog cannot be shown, the unsaved prompt treats that as
 * Save, the rename treats it as not confirmed, and the message is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Structure;

public sealed partial class StructurePanel : UserControl
{
    /// <summary>Before leaving a file for another, asks about text left unsaved in it: Save keeps it,
    /// Discard drops it, Cancel goes back to the file.</summary>
    private async Task AskUnsavedAsync(TemplateNode file, StructureModel model, string text)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Unsaved changes to " + file.Name,
            Content = "Save your changes before leaving this file?",
            PrimaryButtonText = "Save",
            SecondaryButtonText = "Discard",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };
        // _asking stays true for as long as the dialog is open; the finally block resets it even
        // when showing fails.
        _asking = true;
        ContentDialogResult answer;
        try
        {
            answer = await dialog.ShowAsync();
        }
        catch (Exception exception) when (exception is COMException or InvalidOperationException)
        {
            // A dialog that cannot be shown must not lose the text: keep it.
            answer = ContentDialogResult.Primary;
        }
        finally
        {
            _asking = false;
        }
        // The await can let the panel move to another model, and in that case the answer is
        // dropped without saving, discarding or reselecting anything.
        if (!ReferenceEquals(_model, model))
        {
            return;
        }
        switch (answer)
        {
            // Save and Discard both clear the pending text, but only Save writes it back through
            // SaveText.
            case ContentDialogResult.Primary:
                _unsaved = null;
                SaveText(model, file.Id, text);
                break;
            case ContentDialogResult.Secondary:
                _unsaved = null;
                break;
            // Cancel, or any other way of closing the dialog, selects the file again and leaves
            // _unsaved as it is, so the author returns to the held text.
            default:
                model.Select(file.Id, false);
                break;
        }
    }

    /// <summary>The program picker: a single .exe, starting from the computer folder.</summary>
    private async Task<string?> PickFileAsync()
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder,
            FileTypeFilter = { ".exe" },
        };
        // A WinRT picker in a desktop app must be given an owner window handle before it can be
        // shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.Window));
        // The result is null when the author cancels the picker.
        return (await picker.PickSingleFileAsync())?.Path;
    }

    /// <summary>Saves a copy of the attached file where the author chooses, opens it with the
    /// default app, then tells the author where it went.</summary>
    private async Task OpenFileAsync(TemplateNode node, Action<string> say)
    {
        // The copy in assets keeps the checks and the later copy on one store, even if _assets
        // changes during the awaits.
        var assets = _assets;
        var assetId = assets is null ? null : node.FileAssetId;
        if (assets is null || assetId is null || !assets.Exists(assetId))
        {
            say("There is no file attached to this entry yet.");
            return;
        }
        var extension = Path.GetExtension(node.Name);
        var picker = new Windows.Storage.Pickers.FileSavePicker
        {
            SuggestedFileName = Path.GetFileNameWithoutExtension(node.Name),
            CommitButtonText = "Save and Open",
        };
        // The save picker needs at least one type choice, so "report.docx" offers ".docx" under
        // its kind name, while "notes", which has no extension, offers ".".
        picker.FileTypeChoices.Add(NodeKind.FileKindName(node.Name), new List<string> { extension.Length > 0 ? extension : "." });
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.Window));
        var target = await picker.PickSaveFileAsync();
        if (target is null)
        {
            return;
        }
        try
        {
            // The default app opens this copy and not the stored asset, so edits reach the
            // template only when the file is replaced.
            await assets.CopyToAsync(assetId, target.Path, default);
            Launch(target.Path, null, say);
            say("Saved a copy. Use Replace File… to bring your changes back.");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only file-system and access failures become a message; any other exception
            // propagates.
            say("Could not save a copy: " + exception.Message);
        }
    }

    /// <summary>The file picker — one place, whether the file goes into a template or a storage folder.</summary>
    private async Task<string?> PickAnyFileAsync()
    {
        // "*" lets any file type be chosen, so one picker serves both template files and storage
        // folders.
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            CommitButtonText = "Choose",
            FileTypeFilter = { "*" },
        };
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.Window));
        return (await picker.PickSingleFileAsync())?.Path;
    }

    /// <summary>The folder picker.</summary>
    private async Task<string?> PickFolderAsync()
    {
        // A FolderPicker needs at least one filter entry, so "*" is given.
        var picker = new Windows.Storage.Pickers.FolderPicker
        {
            CommitButtonText = "Choose",
            FileTypeFilter = { "*" },
        };
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.Window));
        return (await picker.PickSingleFolderAsync())?.Path;
    }

    /// <summary>Renames an entry; a new name that changes the file's extension is confirmed first.</summary>
    private async void Rename(Guid nodeId, StructureModel model, string name)
    {
        // The node is looked up by id in the given model, and if none is found the rename ends
        // quietly.
        var node = TemplateTree.Find(nodeId, model.Nodes);
        if (node is null)
        {
            return;
        }
        // The author is asked only when FileWords returns a warning; otherwise the rename goes
        // straight through.
        var warning = FileWords.RenameWarning(node, name);
        if (warning is not null)
        {
            var oldExtension = FileWords.Extension(node.Name);
            var newExtension = FileWords.Extension(name);
            // Close is the default button, so Enter keeps the old name. Renaming "a.txt" to "a.md"
            // shows "Keep “.txt”", while a name that had no extension shows "Cancel".
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "Change the extension to “." + newExtension + "”?",
                Content = new TextBlock { Text = warning, TextWrapping = TextWrapping.Wrap },
                PrimaryButtonText = "Use “." + newExtension + "”",
                CloseButtonText = oldExtension.Length == 0 ? "Cancel" : "Keep “." + oldExtension + "”",
                DefaultButton = ContentDialogButton.Close,
            };
            try
            {
                // Any answer but the primary button, including Escape, leaves the name unchanged.
                if (await dialog.ShowAsync() != ContentDialogResult.Primary)
                {
                    return;
                }
            }
            catch (Exception exception) when (exception is COMException or InvalidOperationException)
            {
                // A dialog that cannot be shown cancels the rename instead of applying it.
                return;
            }
        }
        model.Rename(nodeId, name);
    }

    /// <summary>A plain message with an OK button; a dialog that cannot be shown is skipped.</summary>
    private async Task MessageAsync(string title, string message)
    {
        // The try block also covers building the dialog, so any COMException or
        // InvalidOperationException from building or showing it skips the message.
        try
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = title,
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
                CloseButtonText = "OK",
            };
            await dialog.ShowAsync();
        }
        catch (Exception exception) when (exception is COMException or InvalidOperationException)
        {
        }
    }
}
