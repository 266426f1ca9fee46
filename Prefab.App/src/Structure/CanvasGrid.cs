using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Prefab.App.DesignSystem;

namespace Prefab.App.Structure;

/// <summary>The canvas's backdrop rule. A faint tone on the canvas surface, so it reads as a
///          plane to work on and an address, without competing with the cards for attention.
///          It only describes; it never snaps.</summary>
/// <remarks>
/// Drawn as <see cref="Line"/>s rather than a brush over the whole background, because a tiled
/// brush would have to repeat infinitely as the canvas pans. The grid instead keeps a fixed
/// extent and shifts under the surface, so panning alone never redraws it.
/// </remarks>
public sealed class CanvasGrid : Canvas
{
    readonly Canvas _sheet = new();
    readonly TranslateTransform _shift = new();
    /// <summary>
    /// The scale the lines were last drawn at. Show compares against it to choose between a full
    /// redraw and a plain shift.
    /// </summary>
    double _scale = 1;
    double _offsetX;
    double _offsetY;

    /// <summary>Invisible to hit testing, so it never intercepts the pointer it is sitting under.</summary>
    public CanvasGrid()
    {
        IsHitTestVisible = false;
        _sheet.RenderTransform = _shift;
        Children.Add(_sheet);

        SizeChanged += (_, _) => Rule();
        // Swapping between Light and Dark must repaint the rule, because its lines are
        // static brushes read once at draw time.
        ActualThemeChanged += (_, _) => Rule();
        Loaded += (_, _) => Rule();
    }

    /// <summary>Keeps the rule in step with the diagram's pan and zoom, so it reads as the
    ///          canvas's own and not a fixed wallpaper behind a moving diagram.</summary>
    public void Show(double scale, double offsetX, double offsetY)
    {
        // A change below 1e-4 counts as the same zoom, so float noise from pan gestures never
        // rebuilds every line.
        bool changed = Math.Abs(scale - _scale) > 1e-4;
        _scale = scale;
        _offsetX = offsetX;
        _offsetY = offsetY;
        if (changed)
        {
            Rule();
        }
        else
        {
            // A pan at unchanged scale only moves the transform, because the drawn sheet already
            // reaches one major period beyond each edge.
            Shift();
        }
    }

    /// <summary>The space between major rules at the current scale. Widens as the diagram
    ///          grows and narrows as it shrinks.</summary>
    double Major => CanvasMetrics.GridStep * _scale * CanvasMetrics.GridMajorEvery;

    /// <summary>Slides the drawn lines by the pan offset, wrapped to one major period, so
    ///          panning moves the rule without redrawing it.</summary>
    void Shift()
    {
        // Wrapping to a whole major period keeps majors on majors. For example, at scale 1 the
        // period is 25 × 5 = 125, so an offset of 300 shifts the sheet by 50.
        double period = Major;
        _shift.X = _offsetX % period;
        _shift.Y = _offsetY % period;
    }

    void Rule()
    {
        _sheet.Children.Clear();
        // Before layout, or when collapsed, there is no size to fill; the sheet stays cleared
        // until SizeChanged or Loaded calls Rule again.
        if (ActualWidth <= 0 || ActualHeight <= 0)
        {
            return;
        }

        Brush minor = Themed.Brush(this, "PrefabCanvasGridMinorBrush");
        Brush major = Themed.Brush(this, "PrefabCanvasGridMajorBrush");

        double step = CanvasMetrics.GridStep * _scale;
        // Two extra major periods, one at each side, cover the ±period range the wrapped shift can
        // move the sheet by.
        double reach = ActualWidth + Major * 2;
        double drop = ActualHeight + Major * 2;

        for (int index = 0; index * step <= reach; index++)
        {
            // Lines start one major period left of zero. Since that is a whole multiple of the
            // step, index 0, every fifth line, lands on a major rule.
            double x = index * step - Major;
            _sheet.Children.Add(new Line
            {
                X1 = x,
                X2 = x,
                Y1 = -Major,
                Y2 = drop - Major,
                StrokeThickness = 0.5,
                Stroke = index % CanvasMetrics.GridMajorEvery == 0 ? major : minor
            });
        }

        for (int index = 0; index * step <= drop; index++)
        {
            double y = index * step - Major;
            _sheet.Children.Add(new Line
            {
                X1 = -Major,
                X2 = reach - Major,
                Y1 = y,
                Y2 = y,
                StrokeThickness = 0.5,
                Stroke = index % CanvasMetrics.GridMajorEvery == 0 ? major : minor
            });
        }

        Shift();
    }
}
