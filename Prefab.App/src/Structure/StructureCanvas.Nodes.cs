/*
 * Entry points that each card calls back into: choosing and focusing rows, folder and pill
 * toggles, actions, deletes, adding or importing inside a folder, node drags, and renaming. Most
 * of them forward to the model after a null check. The rest keep the canvas's own state (_current,
 * _renaming and _cannotTake) in step. Renaming runs BeginRename, then either CancelRename or
 * CommitRename. KeepName settles a rename left open when the user acts elsewhere: a non-blank
 * typed name is committed, and a blank one is dropped.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

#pragma warning disable 0109

namespace Prefab.App.Structure;

public sealed partial class StructureCanvas
{
    /// <summary>
    /// Any rename open on another row is settled first; the row being chosen keeps its open rename
    /// box. With toggle set, the row flips in or out of the selection; otherwise it is passed to
    /// Select.
    /// </summary>
    internal void Choose(Guid id, bool toggle)
    {
        if (_model is null) return;
        KeepName(id);
        _current = id;
        if (toggle) _model.ToggleSelection(id);
        else _model.Select(id);
    }

    // A click that only moves the keyboard.
    internal void CardTookFocus(Guid id)
    {
        if (_current == id) return;
        _current = id;
        Draw();
    }

    internal void ToggleFolder(Guid id, bool branch)
    {
        if (_model is null) return;
        if (branch) _model.ToggleBranch(id);
        else _model.Toggle(id);
    }

    internal void TogglePills(Guid id) => _model?.TogglePills(id);

    // Picking something else leaves the rename box keeping what was typed.
    internal void ChooseAction(Guid actionId)
    {
        KeepName();
        _model?.SelectAction(actionId);
    }

    internal void DeleteAction(Guid actionId) => _model?.Detach(actionId);

    internal void MovePill(Guid actionId, int offset) => _model?.MovePill(actionId, offset);

    internal bool CanDropPill(Guid dragged, Guid target) => _model?.CanDropPill(dragged, target) ?? false;

    internal void DropPill(Guid dragged, Guid target) => _model?.DropPill(dragged, target);

    internal void AddAction(Guid nodeId) => AddActionRequested?.Invoke(this, nodeId);

    internal void DeleteNode(Guid id)
    {
        if (_model is null) return;
        // The index is taken before the delete so focus can land on whichever row moves into that
        // spot.
        var spot = IndexOf(id);
        _model.Delete([id]);
        FocusNear(spot);
    }

    internal void AddInside(Guid folderId, NodeType type)
    {
        if (_model is null) return;
        // The folder is selected first, then the shared new-node path runs, which adds a node and
        // starts a rename.
        _model.Select(folderId);
        NewNode(type);
    }

    internal void ImportFilesInside(Guid folderId)
    {
        // The folder is selected before the picker opens, and the import is not awaited.
        _model?.Select(folderId);
        _ = ImportFilesAsync();
    }

    internal void ImportFolderInside(Guid folderId)
    {
        _model?.Select(folderId);
        _ = ImportFolderAsync();
    }

    internal void AddAliasInside(Guid folderId, bool folder)
    {
        _model?.Select(folderId);
        _ = AddAliasAsync(folder);
    }

    internal void NodeDragStarted(Guid id)
    {
        DraggedNode = id;
        // The ids TemplateTree.SubtreeIds returns for the dragged node become targets it may not
        // be dropped on. With no model the set is empty.
        _cannotTake = _model is null ? new() : TemplateTree.SubtreeIds(id, _model.Nodes).ToHashSet();
    }

    internal void NodeDragEnded()
    {
        DraggedNode = null;
        _cannotTake = new();
    }

    internal bool CanDropNodeOn(Guid target) => !_cannotTake.Contains(target);

    internal void DropNodeOn(Guid target)
    {
        // The drag state is cleared whether or not the drop was accepted.
        if (_model != null && DraggedNode is { } node && CanDropNodeOn(target)) _model.Drop(node, target);
        NodeDragEnded();
    }

    internal void BeginRename(Guid id)
    {
        if (_model is null) return;
        // Draw rebuilds this row's card with its rename box because _renaming now names it.
        _renaming = id;
        _current = id;
        Draw();
    }

    // Escape and an empty box both ask for this.
    internal void CancelRename(Guid id, bool returnKeyboard = true)
    {
        // A cancel for any row other than the one being renamed is ignored.
        if (_renaming != id) return;
        _renaming = null;
        Draw();
        if (returnKeyboard) FocusCard(id);
    }

    private void KeepName(Guid? except = null)
    {
        // A rename of except is left open, and with no rename in progress nothing happens.
        if (_renaming is not { } id || id == except) return;
        // Only a typed name containing non-whitespace text is committed, without moving the
        // keyboard; otherwise the rename is dropped.
        if (_views.TryGetValue(id, out var card) && card.PendingName is { } text && text.Trim().Length > 0) CommitRename(id, text, false);
        else CancelRename(id, false);
    }

    internal async void CommitRename(Guid id, string text, bool returnKeyboard = true)
    {
        // _renaming is cleared before the await, so a second commit or cancel for the same id
        // while the dialog is open returns early.
        if (_model is not { } model || _renaming != id) return;
        _renaming = null;

        var name = text.Trim();
        if (name.Length > 0)
        {
            // When the model has a warning for the new name, a dialog offers the new extension.
            // For example, renaming notes.txt to notes.md sets “.md” against “.txt”. If the old
            // name had no extension, the close button reads Cancel instead.
            var warning = model.ExtensionWarning(id, name);
            if (warning is not null)
            {
                var was = Path.GetExtension(TemplateTree.Find(id, model.Nodes)?.Name ?? string.Empty).TrimStart('.');
                var now = Path.GetExtension(name).TrimStart('.');
                var keeping = new ContentDialog
                {
                    XamlRoot = XamlRoot,
                    Title = $"Change the extension to “.{now}”?",
                    Content = new TextBlock { Text = warning, TextWrapping = TextWrapping.Wrap },
                    PrimaryButtonText = $"Use “.{now}”",
                    CloseButtonText = was.Length == 0 ? "Cancel" : $"Keep “.{was}”",
                    DefaultButton = ContentDialogButton.Primary,
                };
                // Any answer but the primary button empties the name, so no rename happens.
                if (await keeping.ShowAsync() != ContentDialogResult.Primary) name = string.Empty;
            }
        }

        // The rename goes to the model captured before the await.
        if (name.Length > 0) model.Rename(id, name);
        // If Show switched to another model while the dialog was open, this canvas is not redrawn
        // for the old row.
        if (ReferenceEquals(model, _model))
        {
            Draw();
            if (returnKeyboard) FocusCard(id);
        }
    }
}
