using System;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The arithmetic for sizing a detached panel: pure functions with no window
/// knowledge.
/// </summary>
public static class PanelFit
{
    /// <summary>The narrowest width a measured container sizes a panel to.</summary>
    public const double Minimum = 250;

    /// <summary>
    /// The panel's showing width: the preferred width when the container is
    /// unmeasured; otherwise the preferred width capped by the container's
    /// free room, but never below <see cref="Minimum"/>.
    /// </summary>
    public static double Width(double preferred, double container, double others) =>
        container <= 0 ? preferred : Math.Max(Minimum, Math.Min(preferred, container - others));
}
