/*
 * Shared focus helpers for the canvas: finding a row's index, queuing keyboard focus onto a card,
 * choosing where focus goes after rows vanish, and deciding whether a key belongs to the tree.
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
    private int IndexOf(Guid? id)
    {
        // Linear search over the visible rows; returns -1 for null or for an id that is not shown.
        if (id is not { } value) return -1;
        for (var index = 0; index < _rows.Count; index++)
            if (_rows[index].Id == value) return index;
        return -1;
    }

    private void FocusCard(Guid id, Microsoft.UI.Xaml.FocusState state = Microsoft.UI.Xaml.FocusState.Programmatic)
    {
        // Queued at low priority on the dispatcher. If no card exists for id when it runs, focus
        // falls back to TakeKeyboard.
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
        {
            if (_views.TryGetValue(id, out var view)) view.Card.Focus(state);
            else TakeKeyboard();
        });
    }

    /// <summary>
    /// After a delete or cut, focuses the row now at index, or the last row when index is past the
    /// end. An index of -1, or an empty tree, hands focus to TakeKeyboard.
    /// </summary>
    private void FocusNear(int index)
    {
        if (_rows.Count == 0 || index < 0) { TakeKeyboard(); return; }
        var id = _rows[Math.Min(index, _rows.Count - 1)].Id;
        _current = id;
        // Redraws so the card marked focusable matches the new current row before focus is queued.
        Draw();
        FocusCard(id);
    }

    // The first card that takes tabs, or the ground itself when there is none.
    private void TakeKeyboard()
    {
        var view = _views.Values.FirstOrDefault(candidate => candidate.Card.IsTabStop);
        if (view != null)
        {
            view.Card.Focus(Microsoft.UI.Xaml.FocusState.Pointer);
            return;
        }

        // The ground is made a tab stop only in this fallback; Draw sets it again on its next
        // pass.
        Ground.IsTabStop = true;
        Ground.Focus(Microsoft.UI.Xaml.FocusState.Pointer);
    }

    // A text box inside the tree keeps its own keys.
    private bool KeyboardIsOnTheTree()
    {
        // Walks up from the focused element. A text box met first means the key belongs to that
        // box, reaching Ground means the tree, and running out of parents means focus is
        // elsewhere.
        for (var at = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(XamlRoot) as DependencyObject; at is not null; at = VisualTreeHelper.GetParent(at))
        {
            if (at is TextBox) return false;
            if (ReferenceEquals(at, Ground)) return true;
        }
        return false;
    }
}
