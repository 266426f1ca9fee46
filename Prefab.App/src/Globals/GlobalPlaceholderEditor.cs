/*
 * Builds the detail pane for one global Placeholder: a header that shows its label and trimmed
 * key, and a body with text boxes for label, key and default value. Every box writes straight to
 * the model on each typed change through UpdatePlaceholder, using the placeholder's Id. Only the
 * key edit reads the result: a refusal sets a flag, and ShowKey then swaps the key row's help text
 * for an error. Show changes only the header, from whatever placeholder it is given. Typing in the
 * boxes does not call it.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Globals;

/// <summary>
/// Edits one global Placeholder - its question, its key, its default
/// value.
/// </summary>
internal sealed class GlobalPlaceholderEditor
{
    /// <summary>
    /// Caption that sits beside the key chip and wraps or trims to fit the width that is left.
    /// </summary>
    private readonly TextBlock _headerNote;
    /// <summary>
    /// Chip that shows the trimmed key. Show hides it when that key is empty.
    /// </summary>
    private readonly TokenChip _headerKey = new();
    private readonly KeyField _key;
    private readonly FormRow _keyRow;
    /// <summary>
    /// True when the model refused the most recent key edit. ShowKey reads it.
    /// </summary>
    private bool _rejected;

    public GlobalPlaceholderEditor(GlobalsModel model, TemplateVariable placeholder,
        Action duplicate, Action delete)
    {
        _headerNote = PaneFields.Line(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush");
        _headerNote.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center;
        _headerNote.TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap;
        _headerNote.TextTrimming = Microsoft.UI.Xaml.TextTrimming.CharacterEllipsis;
        // The chip's Auto column takes its natural width and the Star column gives the note the
        // rest, so only the note wraps.
        var subtitle = new Grid { ColumnSpacing = 4 };
        subtitle.ColumnDefinitions.Add(new ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
        subtitle.ColumnDefinitions.Add(new ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
        subtitle.Children.Add(_headerKey);
        Grid.SetColumn(_headerNote, 1);
        subtitle.Children.Add(_headerNote);

        Header = new PaneDetailHeader
        {
            Glyph = "\uE943",
            TintKey = "PrefabDomainPlaceholderBrush",
            TileFillKey = "PrefabDomainPlaceholderFillBrush",
            SubtitleContent = subtitle,
            Trailing = new StackPanel
            {
                Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    PresetEditor.IconButton("Duplicate Placeholder", "\uE8C8", duplicate),
                    PresetEditor.IconButton("Delete Placeholder", "\uE74D", delete, destructive: true),
                },
            },
        };

        var label = new TextBox { Text = placeholder.Label, PlaceholderText = "Client" };
        // The bool returned here is ignored, so label edits never produce an error state.
        PaneFields.WhenTyped(label, () => model.UpdatePlaceholder(placeholder.Id, edited => edited.Label = label.Text));

        _key = new KeyField(placeholder.Key, "Key");
        _keyRow = new FormRow { Title = "Key", Content = _key.View };
        PaneFields.WhenTyped(_key.Box, () =>
        {
            // A false result means the model refused the key. The box keeps the typed text and the
            // row switches to the error message.
            _rejected = !model.UpdatePlaceholder(placeholder.Id, edited => edited.Key = _key.Box.Text);
            ShowKey();
        });

        var fallback = new TextBox { Text = placeholder.DefaultValue, PlaceholderText = "None" };
        PaneFields.WhenTyped(fallback, () => model.UpdatePlaceholder(placeholder.Id, edited => edited.DefaultValue = fallback.Text));

        // Two equal Star columns put Label and Key side by side at half width each.
        var row = new Grid { ColumnSpacing = 16 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
        var questionRow = new FormRow
        {
            Title = "Label",
            Help = "The question asked when you create.",
            Content = label,
        };
        row.Children.Add(questionRow);
        Grid.SetColumn(_keyRow, 1);
        row.Children.Add(_keyRow);

        Body = new StackPanel
        {
            Spacing = 16,
            Children = { row, new FormRow { Title = "Default value", Help = "A preset with the same name still wins when one is chosen at the prompt.", Content = fallback } },
        };

        // _rejected starts false, so this first call shows the help text rather than the error.
        ShowKey();
        Show(placeholder);
    }

    /// <summary>The header above the fields.</summary>
    public PaneDetailHeader Header { get; }

    /// <summary>The fields under that header.</summary>
    public StackPanel Body { get; }

    /// <summary>Just the header summary - the question, its key.</summary>
    public void Show(TemplateVariable placeholder)
    {
        // A key made only of spaces trims to empty, which hides the chip and drops the leading dot
        // from the note.
        var key = placeholder.Key.Trim();
        // The label is not trimmed, so only a truly empty label gets the "New Global Placeholder"
        // title.
        Header.Title = placeholder.Label.Length == 0 ? "New Global Placeholder" : placeholder.Label;
        _headerKey.Key = key;
        _headerKey.Visibility = key.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        // The dot only separates the chip from the note. With key "client" the subtitle reads chip
        // then "· Available in every template"; with no key it is the bare phrase.
        _headerNote.Text = key.Length == 0 ? "Available in every template" : "· Available in every template";
    }

    private void ShowKey()
    {
        // Error and help are exclusive: exactly one of them is non-empty at any time.
        _keyRow.Error = _rejected ? "That key is taken by another global, or is a built-in. The last accepted key is still in use." : string.Empty;
        _keyRow.Help = _rejected ? string.Empty : "Write it in folder names, file names and file contents of any template.";
        _key.IsRefused = _rejected;
        // The automation help text repeats whichever message is visible, so screen readers hear
        // the same state.
        AutomationProperties.SetHelpText(_key.Box, _rejected
            ? "That key is taken by another global, or is a built-in. The last accepted key is still in use."
            : "Write it in folder names, file names and file contents of any template.");
    }
}
