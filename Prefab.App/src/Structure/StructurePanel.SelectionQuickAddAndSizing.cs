/*
 * Builds the parts of the structure panel for a multi-item selection and the Quick Add list,
 * deletes a selection after confirmation, and lets the user drag a handle to resize the panel.
 * ShowSeveral and AddQuickAdd create controls whose click handlers call straight into
 * StructureModel, while EditQuickAddItems redraws after the item dialog closes. The drag handlers
 * share _dragging, _dragFromX and _dragFromWidth between press, move and release, and Fit turns
 * the requested _width into the actual Width. The signature helpers append node data to a
 * SignatureBuilder as separated text parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Prefab.App.DesignSystem;
using Prefab.App.Dialogs;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Office;
using Windows.System;
using Thickness = Microsoft.UI.Xaml.Thickness;

namespace Prefab.App.Structure;

/// <summary>
/// The blueprint editor's context panel. It fills the space the canvas leaves, up to a maximum,
/// and its handle can be dragged to widen it.
/// </summary>
public sealed partial class StructurePanel : UserControl
{
    /// <summary>
    /// Counts every node under each target so the confirmation can state how much will go, and
    /// deletes only after the user confirms.
    /// </summary>
    private async Task DeleteSelected(StructureModel model)
    {
        // Copies the selection to an array first, so the count, the dialog and the delete all work
        // on the same set of targets.
        var targets = model.Selection.ToArray();
        if (targets.Length == 0) { return; }
        var descendants = targets.Sum(target => TemplateTree.SubtreeIds(target, model.Nodes).Count);
        try
        {
            if (!await DeleteConfirmation.AskAsync(XamlRoot, $"{targets.Length} items",
                descendants)) { return; }
        }
        catch (Exception error) when (error is COMException or InvalidOperationException) { return; }
        model.Delete(targets);
    }

    /// <summary>
    /// Waits for the dialog to close before clearing the stored signature and redrawing, so the
    /// panel picks up the edited items.
    /// </summary>
    private async Task EditQuickAddItems()
    {
        await QuickAddItemsDialog.ShowAsync(XamlRoot, _quickAdd);
        _signature = string.Empty;
        Draw();
    }


    private void AddQuickAdd(StackPanel sections, StructureModel model)
    {
        var folderName = QuickAddLanding.FolderName(model);
        sections.Children.Add(PanelParts.Header("Quick Add",
            QuickAddLanding.Caption(folderName)));
        var items = _quickAdd.Items;
        // The empty message does not end the method, so the edit button is still added and the
        // user can create the first item.
        if (items.Count == 0)
        {
            sections.Children.Add(PanelParts.Text("No Quick Add items.",
                PrefabFont.Callout, "PrefabTextSecondaryBrush", false));
        }
        var list = new StackPanel { Spacing = 2 };
        foreach (var item in items)
        {
            var content = new Grid { ColumnSpacing = 8 };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.Children.Add(PanelParts.Glyph(item.IsFolder ? "\uE8B7" : "\uE7C3",
                13, "PrefabTextTertiaryBrush", 16));
            var name = PanelParts.Text(item.Title, PrefabFont.Body, "PrefabTextPrimaryBrush", false);
            Grid.SetColumn(name, 1);
            content.Children.Add(name);
            var plus = PanelParts.Glyph("\uECC8", 13, "PrefabTextSecondaryBrush", 16);
            // The plus glyph stays hidden until the row is hovered or has keyboard focus.
            plus.Opacity = 0;
            Grid.SetColumn(plus, 2);
            content.Children.Add(plus);
            var add = PanelParts.Row(content, item.Title,
                QuickAddLanding.Help(item.NodeName, folderName), false, 28);
            add.PointerEntered += (_, _) => plus.Opacity = 1;
            // When the pointer leaves, the glyph stays visible if the row still has focus.
            add.PointerExited += (_, _) => plus.Opacity = add.FocusState == FocusState.Unfocused ? 0 : 1;
            // Only keyboard focus reveals the glyph, and pointer or programmatic focus keeps
            // whatever opacity it already has.
            add.GotFocus += (_, _) => plus.Opacity = add.FocusState == FocusState.Keyboard ? 1 : plus.Opacity;
            add.LostFocus += (_, _) => plus.Opacity = 0;
            // Folders are always added with empty content, and files carry the item's stored
            // content.
            add.Click += (_, _) => model.Add(item.IsFolder ? NodeType.Folder : NodeType.File,
                item.NodeName, item.IsFolder ? string.Empty : item.Content);
            list.Children.Add(add);
        }
        sections.Children.Add(list);
        var edit = PanelParts.Button("Edit Quick Add Items…", "\uE70F", PrefabButtonRole.Link);
        edit.Margin = new Thickness(0, 6, 0, 0);
        edit.Click += async (_, _) => await EditQuickAddItems();
        sections.Children.Add(edit);
    }

    /// <summary>Several selected items, with the actions that apply to all of them at once.</summary>
    private void ShowSeveral(StructureModel model, IReadOnlyList<TemplateNode> selected)
    {
        var stack = Present(Header("\uEC61", "PrefabAccentBrush",
            SelectionWords.Title(selected.Count), "Selection",
            SelectionWords.Summary(selected)));
        stack.Children.Add(PanelParts.Header("Selected"));
        var rows = new StackPanel { Spacing = 2 };
        // Rows are listed in the order given by SelectionWords.Sorted, not in the order of
        // selection.
        foreach (var node in SelectionWords.Sorted(selected))
        {
            var row = new Grid
            {
                ColumnSpacing = 8,
                MinHeight = 28,
                Padding = new Thickness(8, 0, 2, 0)
            };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(PanelParts.Glyph(NodeKind.Glyph(node), 13, NodeKind.TintKey(node), 16));
            var label = PanelParts.Highlighted(node.Name, PrefabFont.Body,
                "PrefabTextPrimaryBrush");
            // The label is a highlighted rendering of the name, so screen readers are given the
            // spoken form instead.
            AutomationProperties.SetName(label, NameHighlight.Spoken(node.Name));
            Grid.SetColumn(label, 1);
            row.Children.Add(label);
            var remove = PanelParts.IconButton("Remove from Selection", "\uE711",
                PrefabButtonSize.Small);
            AutomationProperties.SetName(remove, $"Remove {NameHighlight.Spoken(node.Name)} from Selection");
            // Copies the id into a local so each remove handler deselects its own node.
            var id = node.Id;
            remove.Click += (_, _) => model.Deselect(id);
            Grid.SetColumn(remove, 2);
            row.Children.Add(remove);
            var tile = new Border { Child = row, CornerRadius = new CornerRadius(6) };
            Prefab.App.DesignSystem.Themed.Bind(tile,
                Border.BackgroundProperty, "PrefabFillSubtleBrush");
            rows.Children.Add(tile);
        }
        stack.Children.Add(rows);
        var delete = PanelParts.Button("Delete Selected", "\uE74D", PrefabButtonRole.Secondary,
            PrefabButtonSize.Regular, "Delete (Del)");
        delete.IsDestructive = true;
        delete.Click += async (_, _) => await DeleteSelected(model);
        var clear = PanelParts.Button("Clear Selection", string.Empty, PrefabButtonRole.Secondary,
            PrefabButtonSize.Regular, "Clear Selection (Esc)");
        clear.Click += (_, _) => model.ClearSelection();
        // Escape clears the selection through a hidden accelerator on the Clear button, and
        // Handled stops the key from reaching other handlers.
        var cancel = new KeyboardAccelerator { Key = VirtualKey.Escape };
        cancel.Invoked += (_, args) => { model.ClearSelection(); args.Handled = true; };
        clear.KeyboardAccelerators.Add(cancel);
        clear.KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
        stack.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 20, 0, 0),
            Children = { delete, clear }
        });
    }

    // --- Widening -------------------------------------------------------------------------

    private void OnContainerSized(object sender, SizeChangedEventArgs args) => Fit();

    /// <summary>
    /// The handle grows the panel as the pointer moves left. For example, with a start width of 320
    /// at x 500, a pointer at 460 gives 320 − (460 − 500) = 360, which is then clamped between
    /// PanelFit.Minimum and MaximumWidth.
    /// </summary>
    private void OnHandleMoved(object sender, PointerRoutedEventArgs args)
    {
        if (!_dragging || _container is null) { return; }
        var x = args.GetCurrentPoint(_container).Position.X;
        // _width holds the requested width, and Fit may still make the actual Width narrower.
        _width = Math.Clamp(_dragFromWidth - (x - _dragFromX), PanelFit.Minimum, MaximumWidth);
        Fit();
        args.Handled = true;
    }

    private void OnHandlePressed(object sender, PointerRoutedEventArgs args)
    {
        // The drag starts only if pointer capture succeeds, so later moves are tracked even
        // outside the handle.
        if (_container is null || !Handle.CapturePointer(args.Pointer)) { return; }
        _dragging = true;
        _dragFromX = args.GetCurrentPoint(_container).Position.X;
        // The drag starts from the fitted Width shown on screen, not from the stored request.
        _dragFromWidth = Width;
        args.Handled = true;
    }

    private void OnHandleReleased(object sender, PointerRoutedEventArgs args)
    {
        if (!_dragging) { return; }
        _dragging = false;
        // Releases capture and resets the cursor, and saves the width only at the end of the drag,
        // not on each move.
        Handle.ReleasePointerCapture(args.Pointer);
        ShowResizeCursor(false);
        _settings.SetPanelWidth(WidthKey, _width);
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        // Fitting is measured against the parent element, and its size changes trigger a refit.
        _container = Parent as FrameworkElement;
        if (_container is not null) { _container.SizeChanged += OnContainerSized; }
        Fit();
    }

    private void OnUnloaded(object sender, RoutedEventArgs args)
    {
        // Detaches from the parent, and the null container turns later press and move events into
        // no-ops.
        if (_container is not null) { _container.SizeChanged -= OnContainerSized; }
        _container = null;
    }

    private void ShowResizeCursor(bool resizing)
        => ProtectedCursor = InputSystemCursor.Create(resizing
            ? InputSystemCursorShape.SizeWestEast : InputSystemCursorShape.Arrow);

    /// <summary>
    /// Without a container, zero is passed as the available width.
    /// </summary>
    private void Fit() => Width = PanelFit.Width(_width, _container?.ActualWidth ?? 0, CanvasNeeds);

    private static readonly OfficeDocument Office = new OfficeDocument(string.Empty, null, null, null);

    /// <summary>
    /// Each part is followed by the U+001F separator, so the parts "ab","c" and "a","bc" give
    /// different text.
    /// </summary>
    private static void AddSignaturePart(object value, ref StructurePanel.SignatureBuilder signature)
    {
        signature.text.Append(value).Append('\u001F');
    }

    /// <summary>
    /// Serializes the value with PrefabJson's AppGroup settings and adds the UTF-8 text as a single
    /// part.
    /// </summary>
    private static void AddSignatureJson<T>(T value, ref StructurePanel.SignatureBuilder signature)
    {
        AddSignaturePart(Encoding.UTF8.GetString(PrefabJson.Write(value, PrefabJson.AppGroup)), ref signature);
    }

    private static void AddSignatureActions(Guid nodeId, ref StructurePanel.SignatureBuilder signature)
    {
        // Adds six fields for each action resolved for the node, in a fixed order, using the
        // template and global actions held by the builder.
        foreach (ResolvedAttachment action in NodeActions.For(nodeId, signature.template, signature.globalActions))
        {
            AddSignaturePart(action.Action.Id, ref signature);
            AddSignaturePart(action.Link, ref signature);
            AddSignaturePart(action.Name, ref signature);
            AddSignaturePart(action.IsEnabled, ref signature);
            AddSignaturePart(action.Trigger, ref signature);
            AddSignaturePart(action.Type.CaseName, ref signature);
        }
    }
}
