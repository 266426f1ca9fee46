using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.Shell;

/// <summary>
/// A drag target standing above a pane's inner edge.
/// </summary>
public class ResizeHandle : UserControl
{
    /// <summary>
    /// A UserControl draws no Background of its own, so a transparent panel is what takes the pointer.
    /// </summary>
    public ResizeHandle() => Content = new Grid { Background = new SolidColorBrush(Colors.Transparent) };

    /// <summary>
    /// Shows the horizontal-resize cursor while resizing, and the arrow otherwise.
    /// </summary>
    public void ShowResizeCursor(bool resizing) =>
        ProtectedCursor = InputSystemCursor.Create(resizing ? InputSystemCursorShape.SizeWestEast : InputSystemCursorShape.Arrow);
}
