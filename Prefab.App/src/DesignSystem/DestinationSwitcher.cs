using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The destination switcher's segmented control: its <see cref="DestinationSegment"/>
/// parts in a grid with an equal share of the width each.
/// </summary>
/// <remarks>
/// Markup children are collected in <see cref="Segments"/>, and
/// <see cref="OnApplyTemplate"/> moves them into the grid the template supplies.
/// </remarks>
[ContentProperty(Name = nameof(Segments))]
public sealed class DestinationSwitcher : Control
{
    private Grid? _track;

    public DestinationSwitcher() { }

    /// <summary>The segments, in order; set in markup as children of the control.</summary>
    public IList<DestinationSegment> Segments { get; } = new List<DestinationSegment>();

    /// <inheritdoc />
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The template must supply a Grid named Track; without it the segments stay unplaced and
        // nothing shows.
        _track = GetTemplateChild("Track") as Grid;
        if (_track is null)
        {
            return;
        }

        // Cleared first because OnApplyTemplate can run again on a new template; without this
        // columns and children would pile up.
        _track.Children.Clear();
        _track.ColumnDefinitions.Clear();
        for (int column = 0; column < Segments.Count; column++)
        {
            // Each column takes one star, so two segments split the width 50/50 and three into
            // thirds.
            _track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // A segment already in a panel, such as the previous template's grid, must leave it
            // first, since an element can have only one parent.
            if (Segments[column].Parent is Panel oldParent)
            {
                oldParent.Children.Remove(Segments[column]);
            }
            Grid.SetColumn(Segments[column], column);
            _track.Children.Add(Segments[column]);
        }
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer() => new GroupPeer(this);

    /// <summary>A plain group peer.</summary>
    private sealed class GroupPeer : FrameworkElementAutomationPeer
    {
        public GroupPeer(FrameworkElement owner) : base(owner) { }

        /// <inheritdoc />
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;
    }
}
