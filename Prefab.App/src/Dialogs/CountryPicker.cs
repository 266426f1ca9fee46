using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Prefab.App.DesignSystem;

namespace Prefab.App.Dialogs;

/// One country as the closed field reads it: the value shown in the closed box and the rest, which
/// fills in when the box opens.
internal sealed record CountryChoice(string Region, string Closed, string Rest, string Spoken);

/// The country box: a read-only combo box drawn by the design system, each option showing its short
/// text and the rest of the name filling in once the list opens.
internal sealed class CountryPicker
{
    /// <summary>
    /// One row per choice; the divider is held only in Box.Items, so choice indexes and item
    /// indexes differ after the first.
    /// </summary>
    private readonly List<(CountryChoice Choice, ComboBoxItem Item, TextBlock RestText)> _rows = new();

    public CountryPicker(IReadOnlyList<CountryChoice> choices, bool hasHome, string name)
    {
        Box = new ComboBox { CornerRadius = new CornerRadius(6), VerticalAlignment = VerticalAlignment.Center }
            .With(PrefabFont.Body);
        AutomationProperties.SetName(Box, name);
        for (var index = 0; index < choices.Count; index++)
        {
            var choice = choices[index];
            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            content.Children.Add(new TextBlock { Text = choice.Closed }.With(PrefabFont.Body));
            TextBlock? rest = null;
            if (choice.Rest.Length > 0)
            {
                // Collapsed until the list opens, so the closed box shows only the short text.
                rest = new TextBlock { Text = choice.Rest, Visibility = Visibility.Collapsed }.With(PrefabFont.Body);
                content.Children.Add(rest);
            }
            // The region is kept in Tag; Region reads it back from the selected item, so the
            // divider, which has no Tag, reads as null.
            var item = new ComboBoxItem { Content = content, Tag = choice.Region };
            AutomationProperties.SetName(item, choice.Spoken);
            Box.Items.Add(item);
            // Rest stays null for a choice with no extra text; ShowRest skips those rows.
            _rows.Add((choice, item, rest!));
            // The divider sits below the reader's own country, ahead of the rest. Only where there is a
            // rest to separate it from; with nothing else to offer there is no line to draw.
            if (index == 0 && hasHome && choices.Count > 1)
            {
                Box.Items.Add(Line());
            }
        }
        // The first choice is selected from the start, so Region has a value before the reader
        // picks one; with no choices it stays null.
        Box.SelectedIndex = choices.Count > 0 ? 0 : -1;
        Box.DropDownOpened += (_, _) => ShowRest(true);
        Box.DropDownClosed += (_, _) => ShowRest(false);
        // Fires on selections made in code too, including the Region setter.
        Box.SelectionChanged += (_, _) => Changed?.Invoke();
    }

    public ComboBox Box { get; }

    public event Action? Changed;

    public string? Region
    {
        get => (Box.SelectedItem as ComboBoxItem)?.Tag as string;
        set
        {
            foreach (var (choice, item, _) in _rows)
            {
                // Matched without regard to case; the first matching row wins and a null or
                // unknown value changes nothing.
                if (string.Equals(choice.Region, value, StringComparison.OrdinalIgnoreCase))
                {
                    Box.SelectedItem = item;
                    return;
                }
            }
        }
    }

    private void ShowRest(bool open)
    {
        foreach (var (_, _, rest) in _rows)
        {
            if (rest is not null)
            {
                rest.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// The divider between the country set out already and the ones offered. Disabled so the selection
    /// cannot land on it and it is not announced as a choice.
    private static ComboBoxItem Line()
    {
        var line = new Rectangle { Height = 1, HorizontalAlignment = HorizontalAlignment.Stretch };
        Themed.Bind(line, Shape.FillProperty, "PrefabStrokeHairlineBrush");
        var item = new ComboBoxItem
        {
            Content = line,
            IsEnabled = false,
            IsHitTestVisible = false,
            IsTabStop = false,
            MinHeight = 8,
            Padding = new Thickness(8, 0, 8, 0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        // Raw view keeps the divider out of the list a screen reader counts and announces.
        AutomationProperties.SetAccessibilityView(item, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        return item;
    }
}
