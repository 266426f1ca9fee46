using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.System;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Children of equal width, laid out in columns, or in one row at their natural
/// widths. Tab reaches the panel once; the arrows move among the enabled choices,
/// and in a row that chooses also choose what they reach.
/// </summary>
public sealed class ChoicePanel : Panel
{
    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
        nameof(Columns), typeof(int), typeof(ChoicePanel),
        new PropertyMetadata(3, Relaid));

    public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(
        nameof(Spacing), typeof(double), typeof(ChoicePanel),
        new PropertyMetadata(8d, Relaid));

    public static readonly DependencyProperty StackBelowProperty = DependencyProperty.Register(
        nameof(StackBelow), typeof(double), typeof(ChoicePanel),
        new PropertyMetadata(0d, Relaid));

    public ChoicePanel()
    {
        PreviewKeyDown += OnKey;
        // Once means Tab enters and leaves the panel as one stop. OnKey handles movement inside.
        TabFocusNavigation = KeyboardNavigationMode.Once;
    }

    /// How many children sit side by side. Zero lays them out in a single row
    /// and lets them size themselves, which is what a segmented control wants.
    public int Columns
    {
        get => (int)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    /// Below this width the columns stack, one to a row. Zero is off.
    public double StackBelow
    {
        get => (double)GetValue(StackBelowProperty);
        set => SetValue(StackBelowProperty, value);
    }

    /// For one row of buttons rather than several cards: arrows move and
    /// choose, one gesture.
    public bool ArrowsChoose { get; set; }

    /// The child that is checked, or null.
    public ChoiceButton? Chosen => Children.OfType<ChoiceButton>()
        .FirstOrDefault(choice => choice.IsChecked is true);

    /// Builds a segmented control with one segment per title, the selected one
    /// shown as chosen. Arrows move and choose.
    public static Border Segments(string name, IReadOnlyList<string> titles, int selected,
        Action<int> chosen)
    {
        // Zero spacing lets the segments butt together inside the shared rounded frame.
        var panel = new ChoicePanel { Columns = 0, Spacing = 0, ArrowsChoose = true };
        AutomationProperties.SetName(panel, name);

        for (var segment = 0; segment < titles.Count; segment++)
        {
            var choice = new ChoiceSegment { Title = titles[segment] };
            // A copy per pass, so each handler reports its own index rather than the loop's final
            // value.
            var which = segment;
            // Show, not IsChecked, so building the control never calls back into the handler.
            choice.Show(segment == selected);
            choice.Chosen += (_, _) => chosen(which);
            panel.Children.Add(choice);
        }

        var frame = new Border { CornerRadius = new CornerRadius(6), HorizontalAlignment = HorizontalAlignment.Left, Child = panel };
        Themed.Bind(frame, Border.BackgroundProperty, "PrefabFillControlBrush");
        return frame;
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new Peer(this);

    protected override Size MeasureOverride(Size availableSize)
    {
        // Columns of zero or below mean a single row at natural widths.
        if (Columns <= 0) return MeasureRow(availableSize);

        var across = Across(availableSize.Width);
        var width = ColumnWidth(availableSize.Width, across);

        var height = 0d;
        var rowHeight = 0d;
        var inRow = 0;
        foreach (var child in Children)
        {
            child.Measure(new Size(width, double.PositiveInfinity));
            rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
            if (++inRow >= across)
            {
                // Spacing is added after every row and the last one is removed below. Two rows of
                // 40 with spacing 8 give 88.
                height += rowHeight + Spacing;
                rowHeight = 0;
                inRow = 0;
            }
        }
        if (inRow > 0) height += rowHeight + Spacing;

        return new Size(
            double.IsInfinity(availableSize.Width) ? width * across + Spacing * (across - 1)
                                                   : availableSize.Width,
            Math.Max(0, height - Spacing));
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (Columns <= 0) return ArrangeRow(finalSize);

        var across = Across(finalSize.Width);
        var width = ColumnWidth(finalSize.Width, across);
        var top = 0d;
        // Remembered for Up and Down, which step a whole row at a time.
        _across = across;

        for (var start = 0; start < Children.Count; start += across)
        {
            // Every cell in a row takes the height of its tallest child, so a
            // card with a caption under it does not leave the row ragged.
            var row = Children.Skip(start).Take(across).ToList();
            // Row is never empty, because start stays below Children.Count.
            var rowHeight = row.Max(child => child.DesiredSize.Height);

            for (var at = 0; at < row.Count; at++)
                row[at].Arrange(new Rect(at * (width + Spacing), top, width, rowHeight));
            top += rowHeight + Spacing;
        }
        return finalSize;
    }

    /// The row: children at their natural widths, side by side.
    private Size MeasureRow(Size availableSize)
    {
        var width = 0d;
        var height = 0d;
        foreach (var child in Children)
        {
            child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
            width += child.DesiredSize.Width;
            height = Math.Max(height, child.DesiredSize.Height);
        }
        // In a row, Up and Down step by the whole count and so always fall off the ends.
        _across = Math.Max(1, Children.Count);

        return new Size(width + Spacing * Math.Max(0, Children.Count - 1), height);
    }

    /// Each child of the row at its desired width, at the panel's full height.
    private Size ArrangeRow(Size finalSize)
    {
        var x = 0d;
        foreach (var child in Children)
        {
            child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
            x += child.DesiredSize.Width + Spacing;
        }
        return finalSize;
    }

    private int Across(double width)
    {
        // Stacking applies only to a known width. Unbounded measures keep all the columns.
        if (StackBelow > 0 && !double.IsInfinity(width) && width < StackBelow) return 1;
        return Math.Max(1, Columns);
    }

    /// What is left for each child once the gaps between them are taken out.
    private double ColumnWidth(double width, int across)
    {
        // Example: width 500, spacing 8 and 3 columns give (500 − 16) / 3 ≈ 161.3.
        return double.IsInfinity(width)
            ? 160d
            : Math.Max(0, (width - Spacing * (across - 1)) / across);
    }

    private int _across = 1;

    private void OnKey(object sender, KeyRoutedEventArgs args)
    {
        if (args.Key is not VirtualKey.Left and not VirtualKey.Right
            and not VirtualKey.Up and not VirtualKey.Down) return;

        var step = args.Key switch
        {
            VirtualKey.Left => -1,
            VirtualKey.Right => 1,
            VirtualKey.Up => -_across,
            _ => _across,
        };
        // Step is never zero, because _across is always at least 1. The check only guards against
        // a future change.
        if (step == 0) return;

        // Disabled choices are left out, so arrows skip them, though Up and Down then count rows
        // among enabled ones only.
        var choices = Children.OfType<ChoiceButton>()
            .Where(choice => choice.IsEnabled).ToList();
        var current = FocusManager.GetFocusedElement(XamlRoot) as ChoiceButton;
        var index = current is null ? -1 : choices.IndexOf(current);
        // Keys are left alone unless focus is on one of these choices, so nested controls keep
        // their arrows.
        if (index < 0) return;

        // Handled even at an edge, so the arrow does not go on to scroll the page.
        args.Handled = true;
        var reached = index + step;
        if (reached < 0 || reached >= choices.Count) return;

        choices[reached].Focus(FocusState.Programmatic);
        // Setting IsChecked raises Checked, so Chosen fires without any click.
        if (ArrowsChoose) choices[reached].IsChecked = true;
    }

    private static void Relaid(DependencyObject sender, DependencyPropertyChangedEventArgs change) =>
        ((ChoicePanel)sender).InvalidateMeasure();

    private sealed class Peer(ChoicePanel owner) : FrameworkElementAutomationPeer(owner)
    {
        protected override AutomationControlType GetAutomationControlTypeCore() =>
            AutomationControlType.Group;

        protected override string GetClassNameCore() => "ChoicePanel";

        protected override bool IsControlElementCore() => true;

        protected override bool IsContentElementCore() => true;
    }
}
