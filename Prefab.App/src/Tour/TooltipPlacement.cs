namespace Prefab.App.Tour;

/// <summary>The side or corner of the target the tour's card sits on; Centre holds the middle of the window.</summary>
public enum TooltipPlacement
{
    Top,
    Bottom,
    Left,
    Right,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    Centre,
}
