using System;

namespace Prefab.App.Tour;

/// <summary>
/// One stop on the guided tour.
///
/// A step either spotlights a part of the window (<see cref="TargetId"/> resolves to a
/// <see cref="TourTargets"/> element) or, when no target is found or the placement is centred, holds
/// centre stage for the whole app. Placement is named by the side of the *target* the card sits on:
/// Bottom places it below the element, Top above it, and the corners pin it to one of the element's corners.
/// </summary>
/// <param name="OnEnter">An optional action tied to entering the step.</param>
public sealed record TourStep(
    string Id,
    string Title,
    string Message,
    string? TargetId,
    TooltipPlacement Placement = TooltipPlacement.Bottom,
    double Padding = 8,
    double CornerRadius = 12,
    Action? OnEnter = null);
