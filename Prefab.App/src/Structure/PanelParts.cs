using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Structure;

/// <summary>
/// The measures every pane on this screen shares, and one place each is decided.
///
/// Nothing here touches a model or a service: build a piece, hand it over, and let the caller
/// say what happens when it's touched.
/// </summary>
internal static class PanelParts
{
    /// <summary>
    /// Body text in a pane. Trimmed with an ellipsis unless it wraps.
    /// </summary>
    public static TextBlock Text(string text, TypeRole role, string brushKey, bool wraps = false)
    {
        // Trimming and wrapping are exclusive here: a wrapped block never ellipsizes, and a
        // single-line block always does.
        var block = new TextBlock
        {
            Text = text,
            TextWrapping = wraps ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = wraps ? TextTrimming.None : TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        }.With(role);

        // Bound by key rather than set once, so the text follows a theme switch without the caller
        // rebuilding it.
        Themed.Bind(block, TextBlock.ForegroundProperty, brushKey);

        return block;
    }

    /// <summary>One fixed font glyph, decorative — the names around it carry the meaning.</summary>
    public static FontIcon Glyph(string glyph, double size, string brushKey, double frame = 16)
    {
        var icon = new FontIcon
        {
            Glyph = glyph,
            FontSize = size,
            Width = frame,
            Height = frame,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Raw view keeps the glyph out of the automation tree; a screen reader reads the
        // neighbouring name instead of a private-use character.
        AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
        Themed.Bind(icon, IconElement.ForegroundProperty, brushKey);

        return icon;
    }

    /// <summary>
    /// One heading, and one gap above it — so a panel with five of them spaces the same way it
    /// does with two.
    /// </summary>
    public static SectionHeader Header(string title, object? accessory = null)
    {
        // The 20 px gap sits above the header, not below the section before it, so the last
        // section needs no trailing margin.
        return new SectionHeader { Title = title, Accessory = accessory, Margin = new Thickness(0, 20, 0, 8) };
    }

    /// <summary>
    /// A button with its note written as a method, so the panels' controls all come from here.
    /// </summary>
    public static PrefabButton Button(string label, string glyph = "", PrefabButtonRole role = PrefabButtonRole.Secondary,
        PrefabButtonSize size = PrefabButtonSize.Regular, string? help = null)
    {
        var button = new PrefabButton
        {
            Content = label,
            Glyph = glyph,
            Role = role,
            Size = size,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // A null help leaves no tooltip at all, where an empty one would still pop up a blank tip.
        if (help is not null) ToolTipService.SetToolTip(button, help);

        return button;
    }

    /// <summary>
    /// A square control that is exactly its glyph, so a toolbar's buttons finish on one rail.
    /// The name is mandatory: a control that is only shapes is a control without a purpose.
    /// </summary>
    public static PrefabButton IconButton(string name, string glyph, PrefabButtonSize size = PrefabButtonSize.Regular,
        bool destructive = false, string? help = null)
    {
        // Content carries the name even though only the glyph shows, so the button still has an
        // accessible name.
        var button = new PrefabButton
        {
            Content = name,
            Glyph = glyph,
            Role = PrefabButtonRole.Quiet,
            IconOnly = true,
            Size = size,
            IsDestructive = destructive
        };

        if (help is not null) ToolTipService.SetToolTip(button, help);

        return button;
    }

    /// <summary>
    /// The quiet pressable row the hierarchy is made of. The name feeds the peer so a row is a row
    /// in Narrator, and <paramref name="help"/> does double duty — tooltip and accessibility text.
    /// </summary>
    public static PanelRowButton Row(UIElement content, string name, string? help = null, bool filled = false,
        double height = 28)
    {
        var row = new PanelRowButton { Content = content, IsFilled = filled, Height = height };

        // The name is set on the row itself, because a row whose content is a panel of parts would
        // otherwise expose no single name.
        AutomationProperties.SetName(row, name);

        if (help is not null)
        {
            ToolTipService.SetToolTip(row, help);
            // The same help string serves as tooltip and help text, so a sighted user and a screen
            // reader get the same hint.
            AutomationProperties.SetHelpText(row, help);
        }

        return row;
    }

    /// <summary>A tip bar of the given kind.</summary>
    public static InlineTip Tip(InlineTipKind kind, string text)
    {
        return new InlineTip { Kind = kind, Text = text };
    }

    /// <summary>
    /// A 1 px line in the hairline stroke brush.
    /// </summary>
    public static Rectangle Hairline()
    {
        var line = new Rectangle { Height = 1 };
        Themed.Bind(line, Shape.FillProperty, "PrefabStrokeHairlineBrush");

        return line;
    }

    /// <summary>
    /// Label beside control, the label column at its own width. With <paramref name="top"/> the
    /// label sits at the top of a taller control.
    /// </summary>
    public static Grid LabelledRow(string label, double labelWidth, FrameworkElement content, bool top = false)
    {
        // A top-aligned label suits a taller control, so that row starts from a higher floor of 28
        // rather than 22.
        var grid = new Grid { ColumnSpacing = 8, MinHeight = top ? 28 : 22 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(labelWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var name = Text(label, PrefabFont.Callout, "PrefabTextSecondaryBrush");
        if (top)
        {
            name.VerticalAlignment = VerticalAlignment.Top;
            // The 3 px drop lines the label's baseline up with the first line of a control that
            // starts at the top edge.
            name.Margin = new Thickness(0, 3, 0, 0);
        }
        grid.Children.Add(name);

        // The label stays in column 0 by default; only the content needs moving to the star
        // column.
        Grid.SetColumn(content, 1);
        grid.Children.Add(content);

        return grid;
    }

    /// <summary>
    /// Paints a fixed light/dark colour pair rather than a theme brush.
    ///
    /// Repaints on load and on every <c>ActualThemeChanged</c>: the pair is a function of the theme.
    /// </summary>
    public static void Colour(FrameworkElement element, DependencyProperty property, Windows.UI.Color light,
        Windows.UI.Color dark, double opacity = 1)
    {
        // A fresh brush is made on each paint, so the opacity never lands on a brush shared
        // elsewhere.
        void Paint() => element.SetValue(property, new SolidColorBrush(element.ActualTheme == ElementTheme.Dark ? dark : light)
        {
            Opacity = opacity
        });

        Paint();
        // Loaded repaints in case the element reaches its real theme only once it's in the tree;
        // the first paint may see the default.
        element.Loaded += (_, _) => Paint();
        element.ActualThemeChanged += (_, _) => Paint();
    }

    /// <summary>
    /// A name, with the same marking <see cref="NameHighlight"/> gives a name in the tree.
    /// </summary>
    public static TextBlock Highlighted(string name, TypeRole role, string brushKey)
    {
        var header = Text(name, role, brushKey);
        Highlight(header, name);

        return header;
    }

    /// <summary>
    /// Marks the placeholder runs of <paramref name="written"/> in an already-built label.
    /// </summary>
    public static void Highlight(TextBlock text, string written)
    {
        var ranges = NameHighlight.Ranges(written);
        // A name with no placeholders keeps whatever highlighters the block already has, and no
        // handlers are attached.
        if (ranges.Count == 0)
        {
            return;
        }

        // Reapplied on load and theme change: a highlighter's brushes are copies taken when it's
        // built, and the pair is a function of the theme.
        void Apply()
        {
            var highlighter = new TextHighlighter
            {
                Foreground = Themed.Brush(text, "PrefabDomainPlaceholderTextBrush"),
                Background = Wash(Themed.Brush(text, "PrefabDomainPlaceholderFillBrush"))
            };
            foreach (var (start, length) in ranges)
            {
                highlighter.Ranges.Add(new TextRange { StartIndex = start, Length = length });
            }
            // Cleared first so repeated loads and theme changes replace the highlighter instead of
            // stacking washes.
            text.TextHighlighters.Clear();
            text.TextHighlighters.Add(highlighter);
        }

        Apply();
        text.Loaded += (_, _) => Apply();
        text.ActualThemeChanged += (_, _) => Apply();
    }

    // Folds a solid brush's opacity into its colour's alpha.
    private static Brush Wash(Brush brush) => brush is SolidColorBrush solid
        ? new SolidColorBrush(Windows.UI.Color.FromArgb(
            (byte)Math.Round(solid.Color.A * solid.Opacity),
            solid.Color.R, solid.Color.G, solid.Color.B))
        : brush;

    /// <summary>
    /// The tag as a glyph: a solid dot, or a ring when the tag is off.
    /// </summary>
    public static Ellipse TagDot(FolderColor colour, double size)
    {
        var dot = new Ellipse
        {
            Width = size,
            Height = size,
            VerticalAlignment = VerticalAlignment.Center
        };

        // A colour with no dot value draws as a ring: the stroke stays and the fill stays empty.
        if (FolderTagChoices.Dot(colour) is { } fill)
        {
            dot.Fill = new SolidColorBrush(fill);
        }
        else
        {
            // The ring thickens with size, one eighth of it, but never drops below 1 px; a 16 px
            // dot gets a 2 px ring.
            dot.StrokeThickness = Math.Max(1, size / 8);
            Themed.Bind(dot, Shape.StrokeProperty, "PrefabTextTertiaryBrush");
        }

        return dot;
    }
}
