using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Prefab's modal dialog: one card of the given width holding a header, a body and a foot of
/// PrefabButtons (with an optional note at its start and a hairline above it). ShowAsync answers
/// with the label of the button pressed, or null when the dialog was dismissed.
/// </summary>
public sealed class PrefabDialog
{
    private readonly ContentDialog _dialog;
    private readonly double _width;
    private readonly StackPanel _buttons = new() { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
    private PrefabButton? _default;
    private string? _pressed;

    /// <param name="title">The dialog's spoken name; the visible title is the caller's Heading.</param>
    public PrefabDialog(XamlRoot root, string title, double width)
    {
        _width = width;
        _dialog = new ContentDialog { XamlRoot = root };
        // The card's parts bring their own margins, so the dialog adds none.
        _dialog.Resources["ContentDialogPadding"] = new Thickness(0);
        AutomationProperties.SetName(_dialog, title);
        _dialog.KeyDown += (_, args) =>
        {
            // Enter presses the default button, unless something inside (a multi-line box) took it.
            if (args.Key == VirtualKey.Enter && _default is { IsEnabled: true } button)
            {
                args.Handled = true;
                Press(button);
            }
        };
        _dialog.Opened += (_, _) =>
        {
            InitialFocus?.Focus(FocusState.Programmatic);
            if (SelectsInitialText && InitialFocus is TextBox box) box.SelectAll();
        };
    }

    public UIElement? Header { get; set; }
    public UIElement? Body { get; set; }
    /// <summary>A hairline between the body and the foot.</summary>
    public bool FootLine { get; set; }
    /// <summary>Shown at the start of the foot, before the buttons.</summary>
    public UIElement? FootNote { get; set; }
    public Thickness FootPadding { get; set; } = new(20, 16, 20, 20);
    /// <summary>What takes focus when the dialog opens.</summary>
    public Control? InitialFocus { get; set; }
    /// <summary>Selects the text of an InitialFocus text box, so typing replaces it.</summary>
    public bool SelectsInitialText { get; set; }
    /// <summary>Asked with the pressed button's label before the dialog closes; true keeps it open,
    /// for a form whose answers were refused.</summary>
    public Func<string, bool>? Refuses { get; set; }

    /// <summary>Adds a button to the foot, after those added before. Pressing it runs
    /// <paramref name="onClick"/> and closes the dialog with its label; the default one is also
    /// pressed by Enter.</summary>
    public PrefabButton AddButton(string label, PrefabButtonRole role, Action? onClick = null, bool isDefault = false)
    {
        var button = new PrefabButton { Content = label, Role = role, MinWidth = 80 };
        button.Click += (_, _) =>
        {
            onClick?.Invoke();
            Press(button);
        };
        _buttons.Children.Add(button);
        if (isDefault) _default = button;
        return button;
    }

    public async Task<string?> ShowAsync()
    {
        var foot = new Grid { Padding = FootPadding, ColumnSpacing = 12 };
        foot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        foot.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        if (FootNote is FrameworkElement note)
        {
            note.VerticalAlignment = VerticalAlignment.Center;
            foot.Children.Add(note);
        }
        Grid.SetColumn(_buttons, 1);
        foot.Children.Add(_buttons);

        var card = new StackPanel { Width = _width };
        if (Header is not null) card.Children.Add(Header);
        if (Body is not null) card.Children.Add(Body);
        if (FootLine) card.Children.Add(Hairline());
        card.Children.Add(foot);
        _dialog.Content = card;

        _pressed = null;
        await _dialog.ShowAsync();
        return _pressed;
    }

    /// <summary>A dialog's title, and under it an optional subtitle on one line.</summary>
    public static StackPanel Heading(string title, string? subtitle = null, TypeRole? role = null)
    {
        var heading = new StackPanel { Spacing = 4 };
        heading.Children.Add(PaneFields.Line(title, role ?? PrefabFont.Heading, "PrefabTextPrimaryBrush"));
        if (!string.IsNullOrEmpty(subtitle))
        {
            var line = PaneFields.Line(subtitle, PrefabFont.Callout, "PrefabTextSecondaryBrush");
            line.TextWrapping = TextWrapping.NoWrap;
            line.TextTrimming = TextTrimming.CharacterEllipsis;
            heading.Children.Add(line);
        }
        return heading;
    }

    /// <summary>A 1 px rule in the hairline stroke, between a dialog's parts.</summary>
    public static Rectangle Hairline() => Structure.PanelParts.Hairline();

    private void Press(Button button)
    {
        var label = (string)button.Content;
        if (Refuses?.Invoke(label) == true) return;
        _pressed = label;
        _dialog.Hide();
    }
}
