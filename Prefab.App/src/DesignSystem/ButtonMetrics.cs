/*
 * Sizing table for buttons: For maps each size to height, padding, icon size and frame, gap, font
 * size and weight. Any size other than Small or Large gets the middle row, with a height of 28.
 * Shared constants cover chevrons, icon-only menus and opacities.
 */
namespace Prefab.App.DesignSystem;

public readonly record struct ButtonMetrics(
    double Height,
    double HorizontalPadding,
    double IconSize,
    double IconFrame,
    double Gap,
    double FontSize,
    ushort FontWeight)
{
    public const double ChevronSize = 9;
    public const double IconOnlyMenuPadding = 6;
    public const double DisabledOpacity = 0.4;
    public const double LinkPressedOpacity = 0.7;

    public static ButtonMetrics For(PrefabButtonSize size) => size switch
    {
        PrefabButtonSize.Small => new ButtonMetrics(22, 8, 11, 13, 4, 11, 500),
        PrefabButtonSize.Large => new ButtonMetrics(32, 14, 14, 16, 6, 13, 600),
        _ => new ButtonMetrics(28, 10, 13, 16, 6, 12, 500),
    };
}
