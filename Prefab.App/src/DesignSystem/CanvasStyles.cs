using Microsoft.UI.Xaml;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Two starting points only. Nothing in this type names a colour or a number of pixels: those
/// arrive with the theme, in the application's resources.
/// </summary>
public static class CanvasStyles
{
    /// <summary>
    /// A missing resource key throws when the property is read, not at startup. Both keys must
    /// exist in the theme.
    /// </summary>
    public static Style Button =>
        (Style)Application.Current.Resources["PrefabCanvasButtonStyle"];

    public static Style Card =>
        (Style)Application.Current.Resources["PrefabCanvasCardStyle"];
}
