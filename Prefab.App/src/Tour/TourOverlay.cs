using System;
using System.Linq;
using System.Numerics;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace Prefab.App.Tour;

/// <summary>
/// A full-window overlay that dims the interface, spotlights one element, and shows a tooltip card.
///
/// It sits above the rest of the app and hit-tests everywhere, so the rest of the app stays inert until
/// the tour ends. The shade is one path punctured over the spotlighted rectangle so the hole reveals the
/// element beneath it, which is what makes "spotlight" read as a real cutout.
/// </summary>
public sealed class TourOverlay : Grid
{
    private const double CardWidth = 320;
    private const double Slack = 8;     // the cutout pads its target past its own bounds
    private const double Gap = 16;      // between the cutout and the tooltip card
    private const double Edge = 20;     // the card never crowds an edge of the window

    private readonly Microsoft.UI.Xaml.Shapes.Path _shade;
    private readonly Rectangle _glow;
    private readonly Border _card = new();
    private readonly TextBlock _counter = new();
    private readonly TextBlock _title = new();
    private readonly TextBlock _message = new();
    private readonly Rectangle _progress = new();
    private readonly Grid _track = new();
    private readonly Button _back = new();
    private readonly Button _next = new();
    private readonly Button _skip = new();

    private TourManager? _tour;

    public TourOverlay()
    {
        Visibility = Visibility.Collapsed;
        // A transparent brush, unlike no brush, makes the grid hit-testable across its whole area.
        // This is what keeps clicks from reaching the app underneath.
        Background = new SolidColorBrush(Colors.Transparent);
        // The high ZIndex keeps the overlay above sibling content in the same panel.
        Canvas.SetZIndex(this, 100);

        _shade = new Microsoft.UI.Xaml.Shapes.Path { Fill = new SolidColorBrush(Colors.Black), Opacity = 0.6 };
        Children.Add(_shade);

        _glow = new Rectangle
        {
            RadiusX = 12,
            RadiusY = 12,
            StrokeThickness = 2,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            IsHitTestVisible = false,
        };
        Children.Add(_glow);

        BuildCard();
        Children.Add(_card);

        SizeChanged += (_, _) => Redraw();
    }

    public void Use(TourManager tour)
    {
        _tour = tour;
        tour.Changed += (_, _) => Redraw();
        Redraw();
    }

    // MARK: - Rendering

    private void Redraw()
    {
        var tour = _tour;
        if (tour is null || !tour.IsActive || tour.Current is not { } step)
        {
            Visibility = Visibility.Collapsed;
            return;
        }
        Visibility = Visibility.Visible;
        // Before the first layout pass the size is still zero. Visibility is set first so layout
        // can run, and the SizeChanged handler calls Redraw again once a size exists.
        if (ActualWidth <= 0 || ActualHeight <= 0) return;

        var spotlight = Spotlight(step);
        _shade.Data = Shade(spotlight, step.CornerRadius);

        if (spotlight is { } s)
        {
            _glow.Visibility = Visibility.Visible;
            // The glow traces the same rectangle and radius as the cutout, so it outlines the hole
            // exactly.
            _glow.Width = s.Width;
            _glow.Height = s.Height;
            _glow.RadiusX = step.CornerRadius;
            _glow.RadiusY = step.CornerRadius;
            // With left/top alignment, the margin acts as an absolute offset within the overlay.
            // The card uses the same approach.
            _glow.Margin = new Thickness(s.X, s.Y, 0, 0);
            _glow.Stroke = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"];
        }
        else
        {
            _glow.Visibility = Visibility.Collapsed;
        }

        // Index is zero-based, so the first step reads "Step 1 of n".
        _counter.Text = $"Step {tour.Index + 1} of {tour.Steps.Count}";
        _title.Text = step.Title;
        _message.Text = step.Message;
        // Opacity 0, rather than Collapsed, keeps the Back column's width, so Next does not shift
        // between the first step and later ones.
        _back.Opacity = tour.HasPrevious ? 1 : 0;
        _back.IsEnabled = tour.HasPrevious;
        ((TextBlock)_next.Content).Text = tour.HasNext ? "Next" : "Finish";

        // This matches the content stack's width set in BuildCard.
        _track.Width = 272;
        // The fill width follows the 272 track width. For example, a Progress of 0.5 gives 136.
        // Math.Max keeps a negative progress from producing a negative width.
        _progress.Width = Math.Max(0, 272 * tour.Progress);

        Place(spotlight, step.Placement);
    }

    /// <summary>The spotlight rectangle in this overlay's coordinates, clamped to the window, or null.</summary>
    private global::Windows.Foundation.Rect? Spotlight(TourStep step)
    {
        // Centre steps never spotlight anything. A null result leaves the shade unbroken and hides
        // the glow, and it also makes Place centre the card.
        if (step.Placement == TooltipPlacement.Centre) return null;
        // An unresolved target is treated the same as Centre: the shade is full and the card is
        // centred.
        if (TourTargets.Locate(step.TargetId, this) is not { } target) return null;

        var padded = new global::Windows.Foundation.Rect(
            target.X - step.Padding, target.Y - step.Padding,
            target.Width + step.Padding * 2, target.Height + step.Padding * 2);
        // The cutout is kept inside the window. The origin is moved to 0 when it is negative, and
        // the far edge is capped at the right or bottom edge, never giving a negative size. For
        // example, a target at X = 900 and 100 wide, with padding 8 in a 960-wide window, gives
        // x = 892 and w = min(1008, 960) − 892 = 68.
        var x = Math.Max(0, padded.X);
        var y = Math.Max(0, padded.Y);
        var w = Math.Max(0, Math.Min(padded.X + padded.Width, ActualWidth) - x);
        var h = Math.Max(0, Math.Min(padded.Y + padded.Height, ActualHeight) - y);
        return new global::Windows.Foundation.Rect(x, y, w, h);
    }

    /// <summary>Dims the whole window through an evenodd fill that is punctured over the cutout.</summary>
    private Geometry Shade(global::Windows.Foundation.Rect? spotlight, double radius)
    {
        // Under EvenOdd the window rectangle and the cutout overlap, so the cutout area is filled
        // twice and left empty. That is the hole that shows the element through the shade.
        var group = new GeometryGroup { FillRule = FillRule.EvenOdd };
        group.Children.Add(new RectangleGeometry
        {
            Rect = new global::Windows.Foundation.Rect(0, 0, ActualWidth, ActualHeight),
        });
        if (spotlight is { } s) group.Children.Add(RoundedRect(s, radius));
        return group;
    }

    /// <summary>The rounded-rect outline of a cutout, or the plain rectangle when the radius is zero.</summary>
    private static Geometry RoundedRect(global::Windows.Foundation.Rect rect, double radius)
    {
        // The radius is capped at half the shorter side so opposite arcs cannot overlap. For
        // example, a 40×20 cutout with radius 12 gets r = 10. A negative radius becomes 0, which
        // falls back to a plain rectangle.
        var r = Math.Max(0, Math.Min(radius, Math.Min(rect.Width, rect.Height) / 2));
        if (r <= 0) return new RectangleGeometry { Rect = rect };

        var corner = new global::Windows.Foundation.Size(r, r);
        var figure = new PathFigure
        {
            StartPoint = new global::Windows.Foundation.Point(rect.X + r, rect.Y),
            IsClosed = true,
            IsFilled = true,
        };
        void Line(double x, double y) => figure.Segments.Add(new LineSegment
        {
            Point = new global::Windows.Foundation.Point(x, y),
        });
        void Corner(double x, double y) => figure.Segments.Add(new ArcSegment
        {
            Point = new global::Windows.Foundation.Point(x, y),
            Size = corner,
            SweepDirection = SweepDirection.Clockwise,
        });

        // The segments run clockwise from the top edge, and each arc ends where the next line
        // starts. The clockwise sweep makes every corner bulge outward. Reordering these calls or
        // flipping the sweep direction would twist the outline.
        Line(rect.X + rect.Width - r, rect.Y);
        Corner(rect.X + rect.Width, rect.Y + r);
        Line(rect.X + rect.Width, rect.Y + rect.Height - r);
        Corner(rect.X + rect.Width - r, rect.Y + rect.Height);
        Line(rect.X + r, rect.Y + rect.Height);
        Corner(rect.X, rect.Y + rect.Height - r);
        Line(rect.X, rect.Y + r);
        Corner(rect.X + r, rect.Y);

        var path = new PathGeometry();
        path.Figures.Add(figure);
        return path;
    }

    /// <summary>
    /// Positions the card beside the spotlight, clamped inside the window. <see cref="TooltipPlacement"/>
    /// names the side of the *target* the card sits on, so Bottom-Right puts it below the target.
    /// </summary>
    private void Place(global::Windows.Foundation.Rect? spotlight, TooltipPlacement placement)
    {
        // The card is measured at its fixed width with unbounded height, so the wrapped title and
        // message give its real height before it is positioned.
        _card.Measure(new global::Windows.Foundation.Size(CardWidth, double.PositiveInfinity));
        double w = CardWidth;
        double h = _card.DesiredSize.Height;
        double x, y;

        // The card is centred when there is no spotlight, even if the step names a side.
        if (spotlight is not { } s || placement == TooltipPlacement.Centre)
        {
            x = (ActualWidth - w) / 2;
            y = (ActualHeight - h) / 2;
        }
        else
        {
            (x, y) = placement switch
            {
                TooltipPlacement.Top => (s.X + (s.Width - w) / 2, s.Y - Gap - h),
                TooltipPlacement.Bottom => (s.X + (s.Width - w) / 2, s.Y + s.Height + Gap),
                TooltipPlacement.Left => (s.X - Gap - w, s.Y + (s.Height - h) / 2),
                TooltipPlacement.Right => (s.X + s.Width + Gap, s.Y + (s.Height - h) / 2),
                TooltipPlacement.TopLeft => (s.X, s.Y - Gap - h),
                TooltipPlacement.TopRight => (s.X + s.Width - w, s.Y - Gap - h),
                TooltipPlacement.BottomLeft => (s.X, s.Y + s.Height + Gap),
                TooltipPlacement.BottomRight => (s.X + s.Width - w, s.Y + s.Height + Gap),
                _ => ((ActualWidth - w) / 2, (ActualHeight - h) / 2),
            };
        }

        // Math.Clamp throws when min exceeds max, so the upper bound is never allowed below Edge.
        // In a 300-wide window, 300 − 20 − 320 = −40, which becomes 20, so the card is pinned 20
        // from the left edge.
        x = Math.Clamp(x, Edge, Math.Max(Edge, ActualWidth - Edge - w));
        y = Math.Clamp(y, Edge, Math.Max(Edge, ActualHeight - Edge - h));
        _card.Margin = new Thickness(x, y, 0, 0);
    }

    // MARK: - Card

    private void BuildCard()
    {
        var stack = new StackPanel { Spacing = 16, Width = 272 };

        // Step counter on the left, skip action on the right — they share a row.
        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        _counter.FontSize = 11;
        _counter.FontWeight = FontWeights.Medium;
        _counter.VerticalAlignment = VerticalAlignment.Center;
        _counter.Foreground = (Brush)Application.Current.Resources["TextFillColorTertiaryBrush"];

        _skip.Content = new TextBlock { Text = "Skip Tour", FontSize = 11, FontWeight = FontWeights.Medium };
        _skip.Padding = new Thickness(10, 4, 10, 4);
        _skip.CornerRadius = new CornerRadius(10);
        // Each button handler calls into the manager. The resulting Changed event triggers the
        // redraw, and the handlers do nothing before Use is called.
        _skip.Click += (_, _) => _tour?.Skip();

        Grid.SetColumn(_counter, 0);
        Grid.SetColumn(_skip, 1);
        header.Children.Add(_counter);
        header.Children.Add(_skip);

        _title.FontSize = 15;
        _title.FontWeight = FontWeights.SemiBold;
        _title.TextWrapping = TextWrapping.Wrap;

        _message.FontSize = 13;
        _message.TextWrapping = TextWrapping.Wrap;
        _message.LineHeight = 19;
        _message.Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];

        var copy = new StackPanel { Spacing = 8 };
        copy.Children.Add(_title);
        copy.Children.Add(_message);

        // A track with a fill over it shows how far through the tour the user is.
        _track.Height = 4;
        _track.CornerRadius = new CornerRadius(2);
        _track.HorizontalAlignment = HorizontalAlignment.Left;
        _track.Background = (Brush)Application.Current.Resources["ControlFillColorDefaultBrush"];
        _progress.Height = 4;
        _progress.RadiusX = 2;
        _progress.RadiusY = 2;
        _progress.HorizontalAlignment = HorizontalAlignment.Left;
        _progress.Fill = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"];
        _track.Children.Add(_progress);

        var navigation = new Grid();
        navigation.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        navigation.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        navigation.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        _back.Content = new TextBlock { Text = "Back", FontSize = 13, FontWeight = FontWeights.Medium };
        _back.Padding = new Thickness(14, 8, 14, 8);
        _back.CornerRadius = new CornerRadius(6);
        _back.Click += (_, _) => _tour?.Previous();

        _next.Content = new TextBlock { Text = "Next", FontSize = 13, FontWeight = FontWeights.SemiBold };
        _next.Padding = new Thickness(18, 8, 18, 8);
        _next.CornerRadius = new CornerRadius(6);
        _next.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
        _next.Click += (_, _) => _tour?.Next();

        Grid.SetColumn(_back, 0);
        Grid.SetColumn(_next, 2);
        navigation.Children.Add(_back);
        navigation.Children.Add(_next);

        stack.Children.Add(header);
        stack.Children.Add(copy);
        stack.Children.Add(_track);
        stack.Children.Add(navigation);

        _card.Width = CardWidth;
        // The card's inner padding reuses the Edge constant.
        _card.Padding = new Thickness(Edge);
        _card.CornerRadius = new CornerRadius(14);
        _card.HorizontalAlignment = HorizontalAlignment.Left;
        _card.VerticalAlignment = VerticalAlignment.Top;
        _card.BorderThickness = new Thickness(1);
        _card.BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"];
        _card.Background = (Brush)Application.Current.Resources["SolidBackgroundFillColorSecondaryBrush"];
        _card.Child = stack;

        var shadow = new ThemeShadow();
        _card.Shadow = shadow;
        // ThemeShadow casts only from an elevated element. The Z offset of 32 is what gives the
        // card a visible shadow.
        _card.Translation = new Vector3(0, 0, 32);
    }
}
