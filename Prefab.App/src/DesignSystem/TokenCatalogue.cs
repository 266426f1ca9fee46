/*
 * Holds the design tokens as plain data: brush resource keys grouped with the palette names they
 * mirror, named spacing, radius and icon size values, and PrefabFont's roles by name. Nothing here
 * resolves a brush. A key passed to Themed.Brush throws KeyNotFoundException when no theme
 * dictionary for the current variant holds it, so each key listed must exist in the application's
 * theme resources.
 */
using System.Collections.Generic;

namespace Prefab.App.DesignSystem;

/// <summary>The sheet reads its swatches from these, so it is tokens not markup.</summary>
public static class TokenCatalogue
{
    /// <summary>
    /// Seven groups, each with its resource keys in display order. The second argument is free
    /// text: sometimes a comma-separated list of palette entries, sometimes a note instead of a
    /// name.
    /// </summary>
    public static readonly IReadOnlyList<BrushGroup> Brushes = new[]
    {
        new BrushGroup("Surface", "Palette.Surface",
            new[] { "PrefabSurfaceWindowBrush", "PrefabSurfacePanelBrush", "PrefabSurfaceRaisedBrush", "PrefabSurfaceCanvasBrush" }),
        new BrushGroup("Text", "Palette.Text",
            new[] { "PrefabTextPrimaryBrush", "PrefabTextSecondaryBrush", "PrefabTextTertiaryBrush", "PrefabTextPlaceholderBrush" }),
        new BrushGroup("Fill", "Palette.Fill", new[]
        {
            "PrefabFillSubtleBrush", "PrefabFillControlBrush", "PrefabFillControlHoverBrush", "PrefabFillControlPressedBrush",
            "PrefabFillQuietHoverBrush", "PrefabFillQuietPressedBrush", "PrefabFillSelectedBrush", "PrefabFillSelectedHoverBrush",
            "PrefabFillDestructiveHoverBrush", "PrefabFillDestructivePressedBrush",
        }),
        new BrushGroup("Stroke", "Palette.Stroke", new[] { "PrefabStrokeSelectedBrush", "PrefabStrokeHairlineBrush", "PrefabStrokeFieldBrush" }),
        new BrushGroup("Destructive", "Palette.destructive, Palette.destructiveText", new[] { "PrefabDestructiveBrush", "PrefabDestructiveTextBrush" }),
        new BrushGroup("Domain", "Palette.Domain", new[]
        {
            "PrefabDomainPlaceholderBrush", "PrefabDomainPlaceholderTextBrush", "PrefabDomainPlaceholderFillBrush",
            "PrefabDomainActionBrush", "PrefabDomainActionFillBrush",
            "PrefabDomainFolderBrush", "PrefabDomainFileBrush", "PrefabDomainPresetBrush",
        }),
        new BrushGroup("Windows only", "named in the Swift, not numbered", new[]
        {
            "PrefabAccentBrush", "PrefabAccentTextBrush", "PrefabPrimaryFillBrush", "PrefabOnFillBrush", "PrefabTintHoverBrush", "PrefabTintPressedBrush",
            "PrefabLinkBrush", "PrefabWarningBrush", "PrefabStrokeContrastBrush",
        }),
    };

    /// <summary>
    /// One named group of brush keys, with the palette names it mirrors.
    /// </summary>
    public sealed record BrushGroup(string Title, string Mac, IReadOnlyList<string> Keys);

    /// <summary>
    /// Nine steps that rise from 2 to 32. For example, "Base" is 8 and "Page" is 32.
    /// </summary>
    public static readonly IReadOnlyList<(string Name, double Value)> Spacings = new[]
    {
        ("Hair", 2d), ("Tight", 4d), ("Compact", 6d), ("Base", 8d), ("Comfy", 12d),
        ("Pane", 16d), ("Section", 20d), ("Group", 24d), ("Page", 32d),
    };

    /// <summary>
    /// Rising corner radii, from "Small" at 4 to "Container" at 12.
    /// </summary>
    public static readonly IReadOnlyList<(string Name, double Value)> Radii =
        new[] { ("Small", 4d), ("Control", 6d), ("Card", 8d), ("Container", 12d) };

    /// <summary>
    /// Rising icon sizes, from 11 to 28. "Regular" at 13 matches the size of the Body type role.
    /// </summary>
    public static readonly IReadOnlyList<(string Name, double Value)> IconSizes = new[]
    {
        ("Small", 11d), ("Regular", 13d), ("Large", 16d), ("Hero", 28d),
    };

    /// <summary>
    /// The type roles of PrefabFont, by name.
    /// </summary>
    public static readonly IReadOnlyList<(string Name, TypeRole Role)> TypeRoles = new[]
    {
        ("Display", PrefabFont.Display), ("Title", PrefabFont.Title), ("Heading", PrefabFont.Heading),
        ("Body", PrefabFont.Body), ("BodyStrong", PrefabFont.BodyStrong),
        ("Callout", PrefabFont.Callout), ("CalloutStrong", PrefabFont.CalloutStrong),
        ("Caption", PrefabFont.Caption), ("Overline", PrefabFont.Overline), ("Badge", PrefabFont.Badge),
        ("Mono", PrefabFont.Mono), ("MonoSmall", PrefabFont.MonoSmall),
    };
}
