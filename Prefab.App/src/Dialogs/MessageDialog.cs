using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Services;

namespace Prefab.App.Dialogs;

/// <summary>Prefab's own alert: same card and buttons as an input dialog, with no field - so one modal language instead of two.</summary>
internal static class MessageDialog {
    /// <summary>The same modal width the template groups dialog uses.</summary>
    private const double Width = 440;

    /// <summary>Returns <see langword="true"/> when the affirmative button was the one pressed. Only offered when <paramref name="affirmative"/> is given.</summary>
    public static async Task<bool> ShowAsync(XamlRoot? root, string title, string message,
        IReadOnlyList<PrefabReport>? notes = null,
        string? affirmative = null, string dismiss = "OK") {
        // Without a host nothing can be shown; that reads to the caller as a dismissal.
        if (root is null) return false;
        var dialog = new PrefabDialog(root, title, Width);
        var heading = PrefabDialog.Heading(title, subtitle: null, PrefabFont.Heading);
        heading.Margin = new(24, 24, 24, 0);
        dialog.Header = heading;

        var stack = new StackPanel {
            Spacing = 12,
            Margin = new(24, 8, 24, 4),
        };
        // Only a blank line starts a new text block. A single "\n" stays inside its paragraph.
        if (message is { Length: > 0 }) {
            foreach (var paragraph in message.Split("\n\n", StringSplitOptions.RemoveEmptyEntries)) {
                var line = PaneFields.Line(paragraph, PrefabFont.Callout, "PrefabTextSecondaryBrush");
                line.IsTextSelectionEnabled = true;
                stack.Children.Add(line);
            }
        }
        if (notes is { Count: > 0 }) {
            var list = new StackPanel { Spacing = 8 };
            foreach (var note in notes) {
                list.Children.Add(Note(note));
            }
            stack.Children.Add(list);
        }
        // With neither message nor notes there is no body at all, so no empty padded scroller
        // shows.
        if (stack.Children.Count > 0) {
            dialog.Body = new ScrollViewer {
                Content = stack,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                IsTabStop = false,
            };
        }
        dialog.FootPadding = new(24, 16, 24, 24);
        // An alert that has an affirmative gets two buttons with the affirmative as default.
        // Otherwise dismiss is the only button.
        if (affirmative is not null) {
            dialog.AddButton(affirmative, PrefabButtonRole.Primary, isDefault: true);
            dialog.AddButton(dismiss, PrefabButtonRole.Secondary);
        } else {
            dialog.AddButton(dismiss, PrefabButtonRole.Primary, isDefault: true);
        }
        // With no affirmative, a null result would equal null. The second check makes a one-button
        // alert always return false.
        return await dialog.ShowAsync() == affirmative && affirmative is not null;
    }

    /// <summary>One report, with a glyph saying at a glance whether it stopped anything - the same language the
    /// result banner speaks, scaled to sit inside an alert.</summary>
    private static Microsoft.UI.Xaml.Controls.Grid Note(PrefabReport note) {
        // Any kind other than Failure and NotOnWindows is shown as a warning, "Changed".
        var (glyph, tone, name) = note.Kind switch {
            ReportKind.Failure => ("\uEA39", "PrefabDestructiveBrush", "Could not"),
            ReportKind.NotOnWindows => ("\uE946", "PrefabTextTertiaryBrush", "Not on Windows"),
            _ => ("\uE7BA", "PrefabWarningBrush", "Changed"),
        };
        var icon = new FontIcon {
            Glyph = glyph, FontSize = 13, Width = 16,
            Margin = new(0, 2, 0, 0), VerticalAlignment = VerticalAlignment.Top,
        };
        Themed.Bind(icon, Microsoft.UI.Xaml.Controls.IconElement.ForegroundProperty, tone);
        // The icon is hidden from screen readers because the name below spells out the same kind
        // in words.
        AutomationProperties.SetAccessibilityView(icon, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        var line = PaneFields.Line(note.Message, PrefabFont.Callout, "PrefabTextPrimaryBrush");
        line.IsTextSelectionEnabled = true;
        AutomationProperties.SetName(line, $"{name}: {note.Message}");

        var row = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 8 };
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        row.Children.Add(icon);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(line, 1);
        row.Children.Add(line);
        return row;
    }
}
