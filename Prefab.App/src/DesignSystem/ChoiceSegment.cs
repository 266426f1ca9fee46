using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// One segment of a segmented control.
/// </summary>
public sealed class ChoiceSegment : ChoiceButton
{
    /// <summary>
    /// Its look comes from the ChoiceSegment default style. Segments normally sit in a zero-column
    /// ChoicePanel.
    /// </summary>
    public ChoiceSegment() => DefaultStyleKey = typeof(ChoiceSegment);
}
