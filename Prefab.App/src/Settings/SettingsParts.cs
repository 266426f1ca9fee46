using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Prefab.App.DesignSystem;

namespace Prefab.App.Settings;

/// <summary>
/// Building blocks shared by the Settings pages. Every page is a
/// stack of sections, each one a small heading, a short caption and
/// one or more cards of rows. Nothing here is page specific.
/// </summary>
internal static class SettingsParts
{
    /// <summary>
    /// Every row takes this inset, so a switch, a value and the
    /// divider above a row all start on the same edge.
    /// </summary>
    public const double RowInset = 14;

    /// <summary>
    /// Built fresh on each read, so each row gets its own value; 14 on both sides and 12 above and
    /// below.
    /// </summary>
    public static Thickness RowPadding => new(RowInset, 12, RowInset, 12);

    public static StackPanel Section(string title, string? caption, params UIElement[] content)
    {
        var panel = new StackPanel();

        panel.Children.Add(new SectionHeader
        {
            Title = title,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // Both null and empty skip the caption, so no blank line or its 12-unit gap is left under
        // the heading.
        if (!string.IsNullOrEmpty(caption))
        {
            var hint = PaneFields.Line(
                caption, PrefabFont.Callout, "PrefabTextSecondaryBrush");
            hint.Margin = new Thickness(0, 0, 0, 12);
            panel.Children.Add(hint);
        }

        // Content is added in the given order after the header and caption; an empty params list
        // leaves a section with only its heading.
        foreach (var element in content)
        {
            panel.Children.Add(element);
        }

        return panel;
    }

    /// <summary>
    /// A rounded card holding its rows, each set off from the one
    /// above by a hairline. The divider belongs to the row group,
    /// not to FormRow, so a row stays the same wherever it is used;
    /// the app menu's rows, which share this inset, have never drawn
    /// one.
    /// </summary>
    /// <param name="dividerInset">
    /// How far the hairline starts from the card's left edge.
    /// <see cref="RowInset"/> is the default, which keeps it under
    /// the row's own padding. A row whose control sits on that
    /// padding, such as the Settings Menu's, wants a longer inset,
    /// so the line stops where the control begins rather than
    /// joining it up.
    /// </param>
    public static Border Card(
        IEnumerable<UIElement> rows, double dividerInset = RowInset)
    {
        var stack = new StackPanel();

        foreach (var row in rows)
        {
            // A divider goes in only once a row is already present, so the card never starts with
            // a hairline and N rows get N−1 dividers; an empty list gives an empty card.
            if (stack.Children.Count > 0)
            {
                stack.Children.Add(Divider(dividerInset));
            }

            stack.Children.Add(row);
        }

        var card = new Border
        {
            Child = stack,
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1)
        };

        // Bound through Themed rather than set once so the fill and border follow a theme change
        // after the card is built.
        Themed.Bind(card, Border.BackgroundProperty, "PrefabFillSubtleBrush");
        Themed.Bind(card, Border.BorderBrushProperty, "PrefabStrokeHairlineBrush");

        return card;
    }

    /// <summary>
    /// This overload takes the rows as arguments and always uses the default inset; a longer inset
    /// needs the IEnumerable form.
    /// </summary>
    public static Border Card(params UIElement[] rows) =>
        Card(rows, RowInset);

    /// <summary>
    /// A hairline between the rows of a card, not a structural rule,
    /// so assistive technology is told to skip it.
    /// </summary>
    private static Rectangle Divider(double inset)
    {
        var line = new Rectangle
        {
            Height = 1,
            Margin = new Thickness(inset, 0, 0, 0)
        };

        Themed.Bind(line, Shape.FillProperty, "PrefabStrokeHairlineBrush");
        AutomationProperties.SetAccessibilityView(line, AccessibilityView.Raw);

        return line;
    }

    /// <summary>
    /// A labelled setting: title and help at the leading edge, its
    /// control at the trailing edge.
    /// </summary>
    public static FormRow Trailing(string title, string? help, FrameworkElement control) =>
        new()
        {
            Title = title,
            Help = help,
            Layout = FormRowLayout.Trailing,
            Content = control,
            Margin = RowPadding
        };

    /// <summary>
    /// A labelled setting whose value is several controls: title and
    /// help above, the controls below, all starting at the row edge.
    /// </summary>
    public static FormRow Stacked(string title, string? help, FrameworkElement control) =>
        new()
        {
            Title = title,
            Help = help,
            Content = control,
            Margin = RowPadding
        };

    /// <summary>
    /// A trailing toggle at its control size. The default
    /// ToggleSwitchStyle is MediumLeftToggleSwitchStyle, which
    /// draws the knob at the leading edge with the words between;
    /// that layout belongs in forms that need it, not on a compact
    /// pane. Every Settings row wants the small, trailing form.
    /// </summary>
    public static ToggleSwitch Switch(bool on) =>
        new()
        {
            Style = PaneFields.TrailingSwitchStyle,
            IsOn = on
        };

    /// <summary>
    /// A live value. Prefab's own record is the green glyph,
    /// never a coloured word; the tint is bound so it follows the
    /// theme.
    /// </summary>
    public static StackPanel LiveLine(string text)
    {
        var dot = new Ellipse
        {
            Width = 6,
            Height = 6,
            VerticalAlignment = VerticalAlignment.Center
        };

        // The success brush is bound, not copied, so the dot changes colour with the theme.
        Themed.Bind(dot, Shape.FillProperty, "SystemFillColorSuccessBrush");
        AutomationProperties.SetAccessibilityView(dot, AccessibilityView.Raw);

        var line = PaneFields.Line(
            text, PrefabFont.Caption, "PrefabTextSecondaryBrush");

        // The dot is sized to this line, not to the width of the
        // pane, or it tracks the right edge across the page.
        line.VerticalAlignment = VerticalAlignment.Center;

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { dot, line }
        };
    }

    /// <summary>
    /// A line under a card that explains it. It sits apart from the
    /// group above by a little more space than its own lines do.
    /// </summary>
    public static TextBlock Footnote(string text)
    {
        var line = PaneFields.Line(
            text, PrefabFont.Caption, "PrefabTextTertiaryBrush");

        // The top margin of 8 sets it off from the card above by more than the gap between its own
        // wrapped lines.
        line.Margin = new Thickness(0, 8, 0, 0);

        return line;
    }

    /// <summary>
    /// The frame fixes the icon's box apart from its font size, so a 13-point glyph in a 20 frame
    /// lines up with others of different sizes.
    /// </summary>
    public static FontIcon Glyph(
        string glyph, double size, string brushKey, double frame = 20)
    {
        var icon = new FontIcon
        {
            Glyph = glyph,
            FontSize = size,
            Width = frame,
            Height = frame,
            VerticalAlignment = VerticalAlignment.Center
        };

        Themed.Bind(icon, IconElement.ForegroundProperty, brushKey);
        // Every glyph from here is decorative and hidden from assistive technology; a glyph that
        // carries meaning needs its own label elsewhere.
        AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);

        return icon;
    }
}
