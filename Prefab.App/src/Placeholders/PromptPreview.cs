using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.App.Placeholders;

/// <summary>
/// The placeholder pane's prompt preview, so a question is seen the way the form asks it while
/// it is being written.
/// </summary>
/// <remarks>
/// The field itself is built through <see cref="PromptPreview.Field"/>, registered from
/// elsewhere; where nothing is registered a stand-in is drawn instead.
/// </remarks>
public static class PromptPreview
{
    /// <summary>
    /// Builds the preview's field, where one is registered; otherwise the stand-in is what runs.
    /// </summary>
    public static Func<PromptPreviewRequest, FrameworkElement>? Field { get; set; }

    /// <summary>The preview for one request — the registered <see cref="Field"/>, or the stand-in.</summary>
    public static FrameworkElement For(PromptPreviewRequest request) =>
        Field?.Invoke(request) ?? StandIn(request);

    /// <summary>The line the stand-in shows.</summary>
    public static string StandInText(TemplateVariable variable) =>
        $"Stand-in. The prompt's own {PlaceholderTypes.Name(variable.Type)} field is drawn here.";

    /// <summary>The stand-in's surface — a dashed frame and a caption in the tertiary text colour.</summary>
    public static FrameworkElement StandIn(PromptPreviewRequest request)
    {
        var guard = new Microsoft.UI.Xaml.Shapes.Rectangle
        {
            StrokeThickness = 1,
            StrokeDashArray = [3, 3],
            RadiusX = 6,
            RadiusY = 6,
        };
        // The stroke is bound to a theme brush rather than set once, so it follows a change of
        // theme.
        Themed.Bind(guard, Microsoft.UI.Xaml.Shapes.Shape.StrokeProperty, "PrefabTextTertiaryBrush");

        var label = PaneFields.Line(StandInText(request.Variable), PrefabFont.Caption, "PrefabTextTertiaryBrush");
        label.Margin = new Thickness(8, 6, 8, 6);

        // The rectangle comes first in the grid so the caption is drawn on top of the dashed
        // frame.
        return new Grid { Children = { guard, label } };
    }
}

/// <param name="Variable">The question being written — the one the request came for.</param>
/// <param name="StartsWith">The field's starting answer.</param>
/// <param name="Resolver">Resolves references in the starting answer; null where there is none.</param>
public sealed record PromptPreviewRequest(TemplateVariable Variable, string StartsWith, IVariableResolver? Resolver);
