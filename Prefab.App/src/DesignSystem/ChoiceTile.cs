using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// One of many tiles, in a grid. The Title is the accessible name, and the
/// Message surfaces as a tooltip rather than as on-screen text.
/// </summary>
public sealed class ChoiceTile : ChoiceButton
{
    public ChoiceTile() => DefaultStyleKey = typeof(ChoiceTile);

    /// <summary>
    /// With no Message the tooltip repeats the Title, so every tile has a tooltip.
    /// </summary>
    protected override void ShowNames() =>
        ToolTipService.SetToolTip(this, string.IsNullOrEmpty(Message) ? Title : Message);
}
