using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.Dialogs;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Windows.UI;

namespace Prefab.App.Settings;

/// <summary>
/// Quick Add is a small launcher, not a template library, so its
/// editor stays small too: a template either creates a folder or
/// creates a file. The starting contents of a file keep their
/// placeholders and are filled in when the button is pressed.
/// </summary>
public static class QuickAddEditor
{
    private const double Width = 420;

    /// <summary>
    /// Shown up front so the chosen height never changes once the
    /// dialog has opened. A file's contents can grow past this and
    /// scroll; the space before a dialog measures itself is the
    /// wrong place to grow, because nothing measures again.
    /// </summary>
    private const double ContentsHeight = 120;

    public static async Task<QuickAddItem?> EditAsync(XamlRoot host, QuickAddItem draft)
    {
        // Without a host the dialog cannot be shown; returning null reads to the caller the same
        // as Cancel.
        if (host is null)
        {
            return null;
        }

        var title = SettingsWording.EditorTitle(draft);
        var dialog = new PrefabDialog(host, title, Width) { FootLine = true };
        var heading = PrefabDialog.Heading(title, null, PrefabFont.Heading);
        heading.Margin = new Thickness(20, 20, 20, 12);
        dialog.Header = new StackPanel
        {
            Children = { heading, PrefabDialog.Hairline() }
        };

        // Held apart from the draft so switching kinds changes nothing until Save is pressed.
        var isFolder = draft.IsFolder;

        // What the item names differs from where it appears: a Quick
        // Add button is labelled by Title alone (see Settings where
        // the launcher is completed), so an unnamed item takes
        // whatever was typed there.
        var name = PaneFields.With(new TextBox
        {
            Text = draft.NodeName,
            IsSpellCheckEnabled = false
        }, PrefabFont.Body);

        var label = PaneFields.With(new TextBox { Text = draft.Title }, PrefabFont.Body);
        var subtitle = PaneFields.With(new TextBox { Text = draft.Subtitle }, PrefabFont.Body);

        var content = PaneFields.With(new TextBox
        {
            AcceptsReturn = true,
            Text = draft.Content,
            TextWrapping = TextWrapping.Wrap,
            Height = ContentsHeight,
            IsSpellCheckEnabled = false
        }, PrefabFont.Mono);
        // The box has a fixed height, so longer contents scroll inside it instead of growing the
        // dialog.
        ScrollViewer.SetVerticalScrollBarVisibility(
            content, ScrollBarVisibility.Auto);

        var nameRow = new FormRow
        {
            Title = "Name",
            Help = SettingsWording.EditorNameHelp(isFolder),
            Content = name
        };

        var contentsRow = new FormRow
        {
            Title = "Starting contents",
            Help = "Placeholders are filled in when the template is created.",
            Content = content,
            Visibility = isFolder ? Visibility.Collapsed : Visibility.Visible
        };

        // What the template now is, in the same form a button takes
        // on the launcher. Without it the choice above happens
        // somewhere else entirely.
        var previewIcon = SettingsParts.Glyph(
            KindGlyph(isFolder), 13, "PrefabTextSecondaryBrush",
            frame: 20);
        var previewText = PaneFields.Line(
            string.Empty, PrefabFont.CalloutStrong, "PrefabTextPrimaryBrush");
        previewText.VerticalAlignment = VerticalAlignment.Center;
        previewText.TextWrapping = TextWrapping.NoWrap;
        previewText.TextTrimming = TextTrimming.CharacterEllipsis;

        var previewBorder = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children = { previewIcon, previewText }
            }
        };
        Themed.Bind(previewBorder, Border.BackgroundProperty, "PrefabFillSubtleBrush");
        // The preview repeats what the fields already hold, so assistive technology is told to
        // skip it.
        AutomationProperties.SetAccessibilityView(previewBorder, AccessibilityView.Raw);

        // Declared before SyncPreview so the closure can reach it, but assigned only after the
        // buttons exist; the null check inside covers the calls made before that.
        PrefabButton? saveButton = null;

        void SyncPreview()
        {
            nameRow.Help = SettingsWording.EditorNameHelp(isFolder);
            contentsRow.Visibility = isFolder
                ? Visibility.Collapsed
                : Visibility.Visible;
            previewIcon.Glyph = KindGlyph(isFolder);
            // An empty label shows "Preview" in its place so the preview row never collapses to an
            // icon alone.
            previewText.Text = label.Text.Length == 0 ? "Preview" : label.Text;

            if (saveButton is not null)
            {
                saveButton.IsEnabled = SettingsWording.EditorCanSave(
                    label.Text, name.Text);
            }
        }

        var segments = ChoicePanel.Segments(
            "Creates", new[] { "Folder", "File" },
            isFolder ? 0 : 1, index =>
            {
                // Index 0 is Folder and 1 is File, matching the order of the segment labels and
                // the initial index chosen from the draft.
                isFolder = index == 0;
                SyncPreview();
            });

        // Only the label and name are watched, because only they feed the preview and the Save
        // check; the description and contents are read at save time.
        PaneFields.WhenTyped(label, SyncPreview);
        PaneFields.WhenTyped(name, SyncPreview);

        var form = new StackPanel
        {
            Spacing = 16,
            Margin = new Thickness(20, 16, 20, 16),
            Children =
            {
                new FormRow { Title = "Creates", Content = segments },
                nameRow,
                new FormRow { Title = "Label", Help = "Shown on the button", Content = label },
                new FormRow
                {
                    Title = "Description",
                    Help = "Optional second line",
                    Content = subtitle
                },
                contentsRow,
                previewBorder
            }
        };

        dialog.Body = new ScrollViewer
        {
            Content = form,
            IsTabStop = false,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };

        saveButton = dialog.AddButton("Save", PrefabButtonRole.Primary, null, isDefault: true);
        dialog.AddButton("Cancel", PrefabButtonRole.Secondary);
        dialog.InitialFocus = name;
        // Runs once after the Save button exists so its enabled state and the preview match the
        // draft before the first keystroke; without it an invalid draft could open with Save
        // enabled.
        SyncPreview();

        var outcome = await dialog.ShowAsync();
        // Any outcome other than the exact ordinal "Save", including a dismissal, returns null and
        // leaves the draft untouched.
        if (!string.Equals(outcome, "Save", StringComparison.Ordinal))
        {
            return null;
        }

        draft.IsFolder = isFolder;
        // Only spaces and tabs are trimmed from the name and label, so other leading or trailing
        // whitespace is kept as typed. The subtitle is stored untrimmed.
        draft.NodeName = name.Text.Trim(' ', '\t');
        draft.Title = label.Text.Trim(' ', '\t');
        draft.Subtitle = subtitle.Text;
        // A folder template keeps no contents, so text typed before switching to Folder is dropped
        // rather than saved with it.
        draft.Content = isFolder ? string.Empty : content.Text;
        return draft;
    }

    /// <summary>What a Quick Add button wears: a folder for a folder, a page for a file.</summary>
    private static string KindGlyph(bool isFolder) =>
        isFolder ? "\uE8B7" : "\uE7C3";
}
