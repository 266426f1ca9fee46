using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Prefab.App.Structure;

/// <summary>
/// Children in rows, left to right, top down, with one gap between children on a row and
/// another between rows.
/// </summary>
internal sealed class FlowPanel : Panel
{
    /// <summary>Between children on a row.</summary>
    public double Spacing { get; set; } = 6;

    /// <summary>Between rows.</summary>
    public double LineSpacing { get; set; } = 6;

    protected override Size MeasureOverride(Size availableSize)
    {
        var line = 0.0;
        var height = 0.0;
        var lineHeight = 0.0;
        var width = 0.0;

        foreach (var child in Children)
        {
            // Each child is measured against the full width, so a child wider than the panel still
            // gets a row of its own.
            child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
            var size = child.DesiredSize;

            // Breaking only when the row already holds something means an oversized child never
            // leaves an empty row behind it.
            if (line > 0 && line + size.Width > availableSize.Width)
            {
                line = 0;
                height += lineHeight + LineSpacing;
                lineHeight = 0;
            }

            line += size.Width + Spacing;
            // The trailing spacing is taken back off, so the width counts gaps only between
            // children. Two 40 px children with spacing 6 measure 86.
            width = Math.Max(width, line - Spacing);
            lineHeight = Math.Max(lineHeight, size.Height);
        }

        // An infinite width means the parent hasn't constrained us, so the widest row is the answer.
        return new Size(
            double.IsInfinity(availableSize.Width) ? width : Math.Min(width, availableSize.Width),
            height + lineHeight);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var x = 0.0;
        var y = 0.0;
        var lineHeight = 0.0;

        foreach (var child in Children)
        {
            var size = child.DesiredSize;

            // Arrange repeats the measure's break rule; if the two drifted apart, children would
            // land outside the height that was reported.
            if (x > 0 && x + size.Width > finalSize.Width)
            {
                x = 0;
                y += lineHeight + LineSpacing;
                lineHeight = 0;
            }

            // A child wider than the panel is clipped to the panel width rather than overflowing
            // it.
            child.Arrange(new Rect(x, y, Math.Min(size.Width, finalSize.Width), size.Height));
            x += size.Width + Spacing;
            lineHeight = Math.Max(lineHeight, size.Height);
        }

        return finalSize;
    }
}
