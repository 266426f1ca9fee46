using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.Shell;

/// <summary>
/// A drag target standing above a pane's inner edge.
/// </summary>
public class ResizeHandle : UserControl
{
    /// <summary>
    /// Shows the horizontal-resize cursor while resizing, and the arrow otherwise.
    /// </summary>
    public void ShowResizeCursor(bool resizing) =>
        ProtectedCursor = InputSystemCursor.Create(resizing ? InputSystemCursorShape.SizeWestEast : InputSystemCursorShape.Arrow);
}
