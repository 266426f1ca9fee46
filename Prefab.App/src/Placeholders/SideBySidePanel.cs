using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Prefab.App.Placeholders;

/// <summary>
/// Two children side by side when there is room for them, otherwise stacked - so a window narrower than the
/// minimum width wraps instead of being cut off by a fixed <c>MinWidth</c>.
/// </summary>
public sealed class SideBySidePanel : Panel
{
    /// <summary>
    /// The narrowest the space can be while the two children still read as two.
    /// </summary>
    public double MinimumWidth { get; set; } = 560;

    /// <summary>Space between the two columns when they sit side by side, and between them when stacked.</summary>
    public double Spacing { get; set; } = 16;

    /// <summary>Whether the pair fits side by side at the width given. Static, so it can be tested.</summary>
    public static bool IsSideBySide(double width, int children, double minimumWidth) =>
        children == 2 && double.IsFinite(width) && width >= minimumWidth;

    /// <summary>
    /// Collapsed children are left out of both passes, so a pair with one hidden is treated as a
    /// single child and stacks.
    /// </summary>
    System.Collections.Generic.List<UIElement> Showing() =>
        [.. Children.Where(child => child.Visibility == Visibility.Visible)];

    protected override Size MeasureOverride(Size availableSize)
    {
        var visible = Showing();
        var width = availableSize.Width;

        if (IsSideBySide(width, visible.Count, MinimumWidth))
        {
            // Each column gets half of what is left after the gap, so 560 wide with a spacing of
            // 16 makes two columns of 272.
            var column = (width - Spacing) / 2;
            var height = 0d;

            foreach (var child in visible)
            {
                // Height is left unbounded so each column reports its natural height; the taller
                // of the two becomes the panel's height.
                child.Measure(new Size(column, double.PositiveInfinity));
                height = Math.Max(height, child.DesiredSize.Height);
            }

            return new Size(width, height);
        }

        // Stacked, and asking only for the width there is - the case that turns a fixed MinWidth from a
        // layout rule into a clipped window.
        var stacked = 0d;
        var widest = 0d;

        foreach (var child in visible)
        {
            // Children are measured against exactly the width on offer, never a minimum, so a
            // narrow window wraps them instead of clipping.
            child.Measure(new Size(width, double.PositiveInfinity));
            stacked += child.DesiredSize.Height;
            widest = Math.Max(widest, child.DesiredSize.Width);
        }

        // Gaps go only between children: none for zero or one child, two for three.
        stacked += Spacing * Math.Max(0, visible.Count - 1);
        // An infinite width, as inside a horizontal ScrollViewer, cannot be returned as a desired
        // size, so the widest child stands in for it.
        return new Size(double.IsFinite(width) ? width : widest, stacked);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var visible = Showing();

        // This has to match the decision made in MeasureOverride, or children are arranged into
        // columns they were not measured for.
        if (IsSideBySide(finalSize.Width, visible.Count, MinimumWidth))
        {
            var column = (finalSize.Width - Spacing) / 2;

            for (var i = 0; i < visible.Count; i++)
            {
                // The second column starts one column plus the spacing in, at 288 for the 560-wide
                // example.
                visible[i].Arrange(new Rect(i * (column + Spacing), 0, column, finalSize.Height));
            }

            return finalSize;
        }

        var offset = 0d;

        foreach (var child in visible)
        {
            // Each child gets its measured height, not the final height, so extra height given to
            // the panel is left empty at the bottom.
            child.Arrange(new Rect(0, offset, finalSize.Width, child.DesiredSize.Height));
            // Spacing is also added after the last child; it only moves an offset nothing reads.
            offset += child.DesiredSize.Height + Spacing;
        }

        return finalSize;
    }
}
