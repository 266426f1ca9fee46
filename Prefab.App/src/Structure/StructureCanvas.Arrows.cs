/*
 * Turns key presses on the canvas into tree actions: arrows, Home and End walk the visible rows,
 * Left and Right open, close or climb folders, and other keys rename, select, delete or use the
 * clipboard. Walking goes through Step, which clamps the target index, moves the current row and
 * the selection, then calls Reveal to pan the card into view before keyboard focus is queued onto
 * it. Reveal works in on-screen coordinates, adding the pan transform to the row's layout
 * position. It nudges the stored offsets just enough, then Place applies them.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Prefab.Core.Models;

#pragma warning disable 0109

namespace Prefab.App.Structure;

public sealed partial class StructureCanvas
{
    // Arrows move between what is visible; Right opens a closed folder, Left closes an open one or goes to its parent; shift adds to the selection instead.
    private void OnKeyDown(object sender, KeyRoutedEventArgs args)
    {
        if (_model is null) return;
        // Keys pressed while a rename box, or anything outside the tree, has focus are left alone.
        if (!KeyboardIsOnTheTree()) return;

        var shift = IsDown(Windows.System.VirtualKey.Shift);
        // Ctrl counts only when it is pressed without Shift or Alt, so Ctrl+Shift and Ctrl+Alt
        // chords fall through unhandled and reach other handlers.
        var ctrl = IsDown(Windows.System.VirtualKey.Control) && !shift && !IsDown(Windows.System.VirtualKey.Menu);
        // This is -1 when no row is current or the current row is no longer visible.
        var at = IndexOf(_current);

        switch (args.Key)
        {
            // With no current row, Down and Up both start at the first row. Step clamps, so Down
            // on the last row and Up on the first row stay put.
            case Windows.System.VirtualKey.Down: Step(at < 0 ? 0 : at + 1, shift); break;
            case Windows.System.VirtualKey.Up: Step(at < 0 ? 0 : at - 1, shift); break;
            case Windows.System.VirtualKey.Home: Step(0, shift); break;
            // On an empty tree Step returns without doing anything.
            case Windows.System.VirtualKey.End: Step(_rows.Count - 1, shift); break;
            case Windows.System.VirtualKey.Left:
                if (at < 0) return;
                // An open folder closes first. Only a second Left, on a closed row, moves to its
                // parent, and that move never extends the selection.
                if (_rows[at].HasDisclosure && _rows[at].IsExpanded) _model.Toggle(_rows[at].Id);
                else if (_rows[at].ParentId is { } owner) Step(IndexOf(owner), false);
                break;
            case Windows.System.VirtualKey.Right:
                if (at < 0) return;
                // A closed folder opens. On an already open folder, Right steps to the row just
                // below it.
                if (_rows[at].HasDisclosure && !_rows[at].IsExpanded) _model.Toggle(_rows[at].Id);
                else if (_rows[at].HasDisclosure) Step(at + 1, false);
                break;
            case Windows.System.VirtualKey.Multiply:
                // The asterisk key acts on a folder's whole branch; on a file it is left
                // unhandled.
                if (at >= 0 && _rows[at].IsFolder) _model.ToggleBranch(_rows[at].Id);
                else return;
                break;
            case Windows.System.VirtualKey.F2:
            case Windows.System.VirtualKey.Enter:
                if (at >= 0) BeginRename(_rows[at].Id);
                else return;
                break;
            case Windows.System.VirtualKey.Space:
                // This reads Control directly rather than ctrl, so Ctrl+Shift+Space also toggles
                // the row in or out of the selection.
                if (at >= 0) Choose(_rows[at].Id, IsDown(Windows.System.VirtualKey.Control));
                else return;
                break;
            case Windows.System.VirtualKey.Delete:
                if (_model.Selection.Count > 0) DeleteSelected();
                else return;
                break;
            case Windows.System.VirtualKey.Escape:
                // Escape is taken only when there is a node or action selection to clear.
                if (_model.Selection.Count > 0 || _model.SelectedAction is not null) _model.ClearSelection();
                else return;
                break;
            case Windows.System.VirtualKey.A:
                if (ctrl) _model.SelectAll();
                else return;
                break;
            case Windows.System.VirtualKey.C:
                if (ctrl) _model.Copy();
                else return;
                break;
            case Windows.System.VirtualKey.X:
                if (ctrl) CutNodes();
                else return;
                break;
            case Windows.System.VirtualKey.V:
                if (ctrl) _model.Paste();
                else return;
                break;
            default:
                return;
        }

        // This is reached only when a case acted; every early return leaves the key unhandled for
        // the rest of the page.
        args.Handled = true;
    }

    /// <summary>
    /// Moves the current row to index, clamped into range so callers can pass -1 or Count. It then
    /// selects the row (adding to the selection when extend is set), pans it into view and queues
    /// keyboard focus onto its card.
    /// </summary>
    private void Step(int index, bool extend)
    {
        if (_model is null || _rows.Count == 0) return;
        var row = _rows[Math.Clamp(index, 0, _rows.Count - 1)];
        _current = row.Id;
        _model.Select(row.Id, extend);
        Reveal(row.Id);
        FocusCard(row.Id, Microsoft.UI.Xaml.FocusState.Keyboard);
    }

    /// <summary>
    /// Pans just enough that the card for id sits inside the view margins. It does nothing for a
    /// row that is not shown, or before the control has a width.
    /// </summary>
    private void Reveal(Guid id)
    {
        var at = IndexOf(id);
        if (at < 0 || Root.ActualWidth <= 0) return;
        var place = _layout.Rows[at];
        // These are screen positions: the layout position plus the current pan, which already
        // includes the scaled padding.
        var top = _pan.Y + place.Top;
        var bottom = top + S(CanvasMetrics.CardHeight);
        var left = _pan.X + place.SlotLeft;
        const double margin = CanvasMetrics.ViewMargin;
        // The lowest point a card may reach leaves room for the bottom toolbar as well as the
        // margin.
        var floor = Root.ActualHeight - CanvasMetrics.ToolbarAllowance - margin;

        // If a card's top is 40 pixels above the margin, _offsetY grows by 40 and the top lands
        // exactly on the margin. A card whose bottom is below the floor is raised by its overshoot
        // in the same way.
        if (top < margin) _offsetY += margin - top;
        else if (bottom > floor) _offsetY -= bottom - floor;

        // Only the left edge is tested. A card whose left edge is past the point four margins in
        // from the right edge is pulled back until it sits there.
        if (left < margin) _offsetX += margin - left;
        else if (left > Root.ActualWidth - margin * 4) _offsetX -= left - (Root.ActualWidth - margin * 4);
        // The branches above change only the stored offsets; Place pushes them to the transform.
        Place();
    }
}
