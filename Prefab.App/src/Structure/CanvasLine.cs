namespace Prefab.App.Structure;

/// <summary>One straight run between two points in scene space -- the rule under a card's
///          children, a vertical joint hanging off it, the stub off the origin grip.</summary>
/// <remarks>
/// Carried as numbers rather than as a produced <c>Line</c>, so a layout can be computed and
/// read without a live visual tree; <see cref="Diagram"/>'s draw loop turns these into lines.
/// </remarks>
public readonly record struct CanvasLine(double X1, double Y1, double X2, double Y2);
