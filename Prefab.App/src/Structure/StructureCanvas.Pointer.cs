/*
 * Handles pointer input on the ground behind the cards. A left or middle press captures the
 * pointer, a move of five pixels or more turns it into a pan of the stored offsets, and a release
 * either saves the panned position or, for a still click, clears the selection. The wheel pans, or
 * zooms when Ctrl is held. The ground also accepts node and pill drags that reach it. _pressed,
 * _panning and the recorded start offsets tie the three pointer handlers together.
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
    private bool OnACard(object? source)
    {
        // Walks up from the event source. A NodeRowView met before Ground means the press came
        // from a card.
        for (DependencyObject? at = source as DependencyObject; at is not null; at = VisualTreeHelper.GetParent(at))
        {
            if (at is NodeRowView) return true;
            if (ReferenceEquals(at, Ground)) return false;
        }
        return false;
    }

    // Pressing on ground starts a pan; a press that does not move clears the selection and takes the keyboard, so selections survive a pan.
    private void OnGroundPressed(object sender, PointerRoutedEventArgs args)
    {
        if (OnACard(args.OriginalSource)) return;
        var point = args.GetCurrentPoint(Ground);
        // Presses with only other buttons are ignored.
        if (!point.Properties.IsLeftButtonPressed && !point.Properties.IsMiddleButtonPressed) return;
        _pressed = true;
        _panning = false;
        _pressedAt = point.Position;
        // The offsets at the press are kept so that each move sets the offset from its start,
        // rather than adding up small deltas.
        _panFromX = _offsetX;
        _panFromY = _offsetY;
        // Capture keeps moves and the release coming to the ground even after the pointer leaves
        // it.
        Ground.CapturePointer(args.Pointer);
    }

    private void OnGroundMoved(object sender, PointerRoutedEventArgs args)
    {
        if (!_pressed) return;
        var at = args.GetCurrentPoint(Ground).Position;
        var deltaX = at.X - _pressedAt.X;
        var deltaY = at.Y - _pressedAt.Y;
        // Until a pan starts, the pointer must move at least five pixels from the press; for
        // example, 3 across and 4 down is exactly 5 and starts it. Once panning, every move
        // applies.
        if (!_panning && Math.Sqrt(deltaX * deltaX + deltaY * deltaY) < 5) return;
        _panning = true;
        _offsetX = _panFromX + deltaX;
        _offsetY = _panFromY + deltaY;
        Place();
    }

    private void OnGroundReleased(object sender, PointerRoutedEventArgs args)
    {
        if (!_pressed) return;
        _pressed = false;
        Ground.ReleasePointerCapture(args.Pointer);
        if (_panning)
        {
            _panning = false;
            // A finished pan is saved after the debounce and leaves the selection untouched.
            QueueSave();
            return;
        }

        KeepName();
        _model?.ClearSelection();
        // After the pointer settles, so the hand cannot lose it the moment it is won.
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, TakeKeyboard);
    }

    private void OnWheel(object sender, PointerRoutedEventArgs args)
    {
        if (_model is null) return;
        var properties = args.GetCurrentPoint(Ground).Properties;
        // One notch is reported as 120, so steps is 1 per notch and can be fractional for smaller
        // deltas.
        var steps = properties.MouseWheelDelta / 120.0;

        if (IsDown(Windows.System.VirtualKey.Control))
        {
            // Each notch scales by ten percent of the current scale: a delta of -240 gives steps
            // -2 and multiplies the scale by 0.8. SetZoom clamps the result.
            SetZoom(_scale * (1 + steps * .1));
        }
        else
        {
            // The wheel pans 60 pixels per notch. Shift turns the vertical wheel into horizontal
            // scrolling.
            if (properties.IsHorizontalMouseWheel) _offsetX -= steps * 60;
            else if (IsDown(Windows.System.VirtualKey.Shift)) _offsetX += steps * 60;
            else _offsetY += steps * 60;
            Place();
            QueueSave();
        }

        args.Handled = true;
    }

    // A card over the ground goes to the top level; a pill over it is taken, so its drag ends here.
    private void OnGroundDragOver(object sender, DragEventArgs args)
    {
        // Drags that did not start on a card or a pill are left for other targets.
        if (DraggedNode is null && DraggedPill is null) return;
        args.Handled = true;
        args.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
        args.DragUIOverride.IsCaptionVisible = DraggedNode is not null;
        if (DraggedNode is not null) args.DragUIOverride.Caption = "Move to the top level";
    }

    // The ground being the bottommost target, a card dropped anywhere lands here.
    private void OnGroundDrop(object sender, DragEventArgs args)
    {
        if (DraggedNode is null && DraggedPill is null) return;
        args.Handled = true;
        if (_model != null && DraggedNode is { } node) _model.Move(node, null);
        NodeDragEnded();
        // Both drag states are reset after any drop that reaches here.
        DraggedPill = null;
    }

    /// <summary>
    /// Reads the live key state for the calling thread, so the result reflects keys held at the
    /// time of the call.
    /// </summary>
    internal static bool IsDown(Windows.System.VirtualKey key) => Microsoft.UI.Input.InputKeyboardSource
        .GetKeyStateForCurrentThread(key).HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);
}
