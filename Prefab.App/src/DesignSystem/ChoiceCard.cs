using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// One of a small number of alternatives, at a size that invites a click.
/// </summary>
public sealed class ChoiceCard : ChoiceButton
{
    /// <summary>
    /// Its look comes from the ChoiceCard default style in the theme resources.
    /// </summary>
    public ChoiceCard() => DefaultStyleKey = typeof(ChoiceCard);
}
