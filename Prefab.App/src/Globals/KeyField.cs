using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Prefab.App.DesignSystem;

namespace Prefab.App.Globals;

/// <summary>
/// A placeholder key, shown inside the double braces that is how it is written.
///
/// The stored key holds no braces.
///
/// The two braces are drawn rather than typed, so the border has to follow the
/// text box's keyboard focus - a token field is one control to the eye.
/// </summary>
public sealed class KeyField
{
    /// <summary>
    /// Kept as a field because IsRefused reads and writes its visibility; the focus outline is
    /// touched only by the focus handlers.
    /// </summary>
    readonly Border _refused;

    public KeyField(string key, string name = "Key")
    {
        Box = new TextBox
        {
            Text = key,
            PlaceholderText = "key",
            Style = PaneFields.BareTextBoxStyle,
            IsSpellCheckEnabled = false,
            MinWidth = 24,
        }.With(PrefabFont.Mono);
        AutomationProperties.SetName(Box, name);

        var field = new Grid
        {
            ColumnSpacing = 2,
            Padding = new Thickness(8, 0, 8, 0),
            MinHeight = 32,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
        };
        Themed.Bind(field, Panel.BackgroundProperty, "PrefabSurfaceRaisedBrush");
        Themed.Bind(field, Grid.BorderBrushProperty, "PrefabStrokeFieldBrush");
        field.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        field.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        field.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The trailing star column absorbs any spare width, so the braces stay pressed against the
        // text instead of the closing brace drifting to the far edge.
        field.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        field.Children.Add(Brace("{{"));
        Grid.SetColumn(Box, 1);
        field.Children.Add(Box);
        var close = Brace("}}");
        Grid.SetColumn(close, 2);
        field.Children.Add(close);

        var focus = Outline("PrefabStrokeSelectedBrush");
        _refused = Outline("PrefabDestructiveBrush");
        foreach (var outline in new[] { focus, _refused })
        {
            // The negative margin of 9 by 1 cancels the grid's padding of 8 plus its border of 1,
            // so the outline lies exactly on the field's own border.
            outline.Margin = new Thickness(-9, -1, -9, -1);
            // Spanning all four columns lets the outline enclose both braces as well as the text
            // box.
            Grid.SetColumnSpan(outline, 4);
            field.Children.Add(outline);
        }
        Box.GotFocus += (_, _) => focus.Visibility = Visibility.Visible;
        Box.LostFocus += (_, _) => focus.Visibility = Visibility.Collapsed;

        // Taps on a brace or the padding move focus to the box, so the whole field answers as one
        // control.
        field.Tapped += (_, _) => Box.Focus(FocusState.Pointer);

        View = field;
    }

    public Grid View { get; }
    public TextBox Box { get; }

    /// <summary>
    /// Marks the field as the one being refused. Red outline, both braces,
    /// and nothing else: the box keeps its typed text, so retyping needs no
    /// selecting.
    /// </summary>
    public bool IsRefused
    {
        get => _refused.Visibility == Visibility.Visible;
        set => _refused.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    static TextBlock Brace(string text)
    {
        var brace = PaneFields.Line(text, PrefabFont.Mono, "PrefabTextTertiaryBrush");
        brace.VerticalAlignment = VerticalAlignment.Center;
        brace.TextWrapping = TextWrapping.NoWrap;
        // The drawn braces are not part of the stored key, so they are hidden from the automation
        // tree and screen readers read only the key.
        AutomationProperties.SetAccessibilityView(brace, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        return brace;
    }

    static Border Outline(string brushKey)
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
        };
        Themed.Bind(border, Border.BorderBrushProperty, brushKey);
        return border;
    }
}
