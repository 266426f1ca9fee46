/*
 * Builds the Experience settings pane as a vertical stack of sections that are rebuilt from the
 * current settings on every draw. Build parses the saved persona once and passes it to the persona
 * chooser, the starter-templates section and the shortcuts editor, so all three agree. Each click
 * handler writes through the shared SettingsContext and then calls context.Redraw with a label, so
 * the pane is rebuilt rather than patched in place. Handlers that change templates or the persona
 * also call LibraryChanged before redrawing; the shortcut handlers only redraw.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.App.Dialogs;
using Prefab.App.Onboarding;
using Prefab.Core.Archive;
using Prefab.Core.Models;

namespace Prefab.App.Settings;

/// <summary>The Experience pane: the expert/everyday choice, the starter templates action, and the shortcuts editor.</summary>
internal static class ExperiencePage
{
    /// <summary>
    /// Used as the horizontal padding of chooser rows, the column spacing of shortcut rows and the
    /// gap above the shortcut footer buttons.
    /// </summary>
    private const double RowGap = 10;

    // Rows start just after the glyph: leading(14) + glyph(20) + gap(10).
    private const double ShortcutDividerInset = 44;

    /// <summary>
    /// Starters can return null, and then its section is left out, so the pane holds two sections
    /// instead of three.
    /// </summary>
    public static UIElement Build(SettingsContext context)
    {
        var current = Personas.Parse(context.Settings.Current.SelectedPersona);

        var root = new StackPanel { Spacing = 24 };
        root.Children.Add(Experiences(context, current));
        if (Starters(context, current) is { } starters) root.Children.Add(starters);
        root.Children.Add(QuickAdd(context, current));

        return root;
    }

    /// <summary>
    /// One row per entry in Personas.All; a row counts as chosen only when it equals the parsed
    /// current persona.
    /// </summary>
    private static StackPanel Experiences(SettingsContext context, Persona current)
    {
        var stack = new StackPanel { Spacing = 2, Margin = new Thickness(4) };
        foreach (var option in Personas.All)
            stack.Children.Add(ExperienceRow(context, option, chosen: option == current));
        return SettingsParts.Section("Choose Your Experience",
            "This changes which starter templates and Quick Add shortcuts Prefab offers and whether terminal commands are on. Terminal commands can be switched on or off at any time in Permissions.",
            SettingsParts.Card(new UIElement[] { stack }));
    }

    /// <summary>One chooser row: the persona glyph and two texts on the left, and a check on the right for the chosen one. The whole row is the button; clicking a row that is not chosen asks before switching.</summary>
    private static PanelRowButton ExperienceRow(SettingsContext context, Persona option, bool chosen)
    {
        // Only the chosen row's glyph takes the accent brush; the others use the secondary text
        // brush.
        var glyphColor = chosen ? "PrefabAccentBrush" : "PrefabTextSecondaryBrush";

        var texts = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                PaneFields.Line(Personas.Name(option), PrefabFont.Body, "PrefabTextPrimaryBrush"),
                PaneFields.Line(SettingsWording.Describe(option), PrefabFont.Caption, "PrefabTextTertiaryBrush"),
            },
        };
        // Columns are glyph (auto), texts (star, taking the remaining width) and check (auto); the
        // check column stays empty on rows that are not chosen.
        var content = new Grid { ColumnSpacing = 12 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.Children.Add(SettingsParts.Glyph(SettingsWording.Glyph(option), 13, glyphColor, frame: 20));
        Grid.SetColumn(texts, 1);
        content.Children.Add(texts);
        if (chosen)
        {
            var check = SettingsParts.Glyph("\uE73E", 13, "PrefabAccentBrush", frame: 20);
            Grid.SetColumn(check, 2);
            content.Children.Add(check);
        }

        // IsChosen and IsOn both follow the chosen flag.
        var row = new PanelRowButton
        {
            Content = content,
            IsChosen = chosen,
            IsOn = chosen,
            Padding = new Thickness(RowGap, 8, RowGap, 8),
        };
        // The content is a grid rather than a string, so the accessible name is set from the
        // spoken wording.
        AutomationProperties.SetName(row, SettingsWording.Spoken(option));
        row.Click += async (_, _) =>
        {
            // Clicking the chosen row does nothing, and so does any click when the context has no
            // root to host the dialog.
            if (chosen || context.Root() is not { } root) return;
            var settings = context.Settings;

            // The message is worded from whether the new persona has starters and from the current
            // terminal setting, so it can describe what the switch will change.
            var hadStarters = context.Starters.For(option).Count > 0;
            var asked = SettingsWording.SwitchMessage(option, hadStarters, settings.Current.TerminalCommandsEnabled);
            var confirmed = await MessageDialog.ShowAsync(root, SettingsWording.SwitchQuestion(option), asked, null, SettingsWording.SwitchButton(option), "Cancel");
            // Cancel leaves settings, shortcuts and the pane untouched.
            if (!confirmed) return;

            // The persona and terminal commands, then the shortcut set for the new level.
            settings.Update(edited =>
            {
                edited.SelectedPersona = Personas.Key(option);
                // Terminal commands are switched on only for Developer; choosing any other persona
                // turns them off whatever their earlier value.
                edited.TerminalCommandsEnabled = option == Persona.Developer;
            });
            // A fresh QuickAddLibrary over the same settings is told of the change only after the
            // persona update has been written.
            new QuickAddLibrary(settings: settings).PersonaChanged(option);

            // The redraw rebuilds this pane from the updated settings, so the newly picked row is
            // the one shown as chosen.
            context.LibraryChanged();
            context.Redraw(SettingsWording.Spoken(option));
        };
        return row;
    }

    /// <summary>The starter templates section: an action to add the starters offered for the current persona, and one to restore deleted starters. Shown only when either applies.</summary>
    private static StackPanel? Starters(SettingsContext context, Persona persona)
    {
        // These two counts decide which rows exist: for example, offerable 0 and deleted 2 gives
        // only the Restore row, and 0 and 0 gives no section.
        var offerable = context.Starters.Offerable(persona, context.Templates).Count;
        var deleted = context.Starters.DeletedCount(context.Templates);
        if (offerable == 0 && deleted == 0) return null;

        var rows = new List<UIElement>();
        if (offerable > 0)
        {
            var add = Button("Add…");
            add.Click += async (_, _) =>
            {
                // When the offer returns false nothing is refreshed.
                if (!await Welcome.OfferStartersAsync(context.Root(), context.Settings, context.Templates, context.Starters)) return;
                context.LibraryChanged();
                context.Redraw(SettingsWording.Spoken(persona));
            };
            rows.Add(SettingsParts.Trailing("Add starter templates", SettingsWording.AddStartersHelp(offerable), add));
        }
        if (deleted > 0)
        {
            var restore = Button("Restore");
            restore.Click += (_, _) =>
            {
                // Restoring runs at once, with no confirmation dialog.
                context.Starters.RestoreDeleted(context.Templates);
                context.LibraryChanged();
                context.Redraw(SettingsWording.Spoken(persona));
            };
            rows.Add(SettingsParts.Trailing("Deleted starters", SettingsWording.DeletedStartersHelp(deleted), restore));
        }
        // The section has no description text, and its rows use the standard inset.
        return SettingsParts.Section("Starter Templates", null, SettingsParts.Card(rows, SettingsParts.RowInset));
    }

    private static StackPanel QuickAdd(SettingsContext context, Persona persona)
    {
        // One library instance over the current settings is shared by every handler built in this
        // draw.
        var library = new QuickAddLibrary(settings: context.Settings);
        var items = library.Items;

        var cardRows = new List<UIElement>();
        foreach (var item in items) cardRows.Add(ShortcutRow(context, library, item));
        // With no shortcuts, a placeholder line keeps the card from being empty.
        if (items.Count == 0)
        {
            var empty = PaneFields.Line("No shortcuts yet", PrefabFont.Callout, "PrefabTextTertiaryBrush");
            empty.Margin = SettingsParts.RowPadding;
            cardRows.Add(empty);
        }

        var add = Button("Add Shortcut…");
        add.Glyph = "\uE710";
        add.Click += async (_, _) =>
        {
            // A blank folder shortcut with a new Id is the starting point; the editor returns the
            // values that are actually added.
            var draft = new QuickAddItem { Id = Guid.NewGuid(), Title = string.Empty, Subtitle = string.Empty, Icon = "folder", IsFolder = true, NodeName = string.Empty, Content = string.Empty };
            // A null result means the editor was cancelled; with no redraw, focus is returned to
            // the Add button by hand.
            if (await QuickAddEditor.EditAsync(context.Root(), draft) is not { } created) { add.Focus(FocusState.Programmatic); return; }
            library.Add(created);
            context.Redraw(SettingsWording.EditShortcut(created));
        };

        // The button text and the redraw label both come from the persona's reset wording; the
        // reset itself asks for no confirmation.
        var reset = Button(SettingsWording.ResetShortcuts(persona));
        reset.Click += (_, _) =>
        {
            library.ResetToDefaults(persona);
            context.Redraw(SettingsWording.ResetShortcuts(persona));
        };

        var footerRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, RowGap, 0, 0),
            Children = { add, reset },
        };

        // The divider inset makes the card's dividers start where the row text starts rather than
        // at the card edge.
        return SettingsParts.Section(
            "Quick Add Shortcuts",
            "One-click shortcuts in the template editor. They go into the selected folder, or the top level when nothing is selected.",
            SettingsParts.Card(cardRows, ShortcutDividerInset),
            footerRow);
    }

    /// <summary>One shortcut: a glyph for folder or text, the title and its worded subtitle, an Edit button, and a remove button that carries the shortcut's name.</summary>
    private static Grid ShortcutRow(SettingsContext context, QuickAddLibrary library, QuickAddItem item)
    {
        // Left padding 14, the 20-wide glyph frame and ColumnSpacing of RowGap (10) place the
        // texts at 44, which is why ShortcutDividerInset is 44.
        var row = new Grid { ColumnSpacing = RowGap, Padding = new Thickness(14, 8, 14, 8) };
        // Four columns: glyph, texts (star), Edit and remove.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(SettingsParts.Glyph(item.IsFolder ? "\uE8B7" : "\uE7C3", 13, "PrefabTextSecondaryBrush", frame: 20));

        var title = PaneFields.Line(item.Title, PrefabFont.Body, "PrefabTextPrimaryBrush");
        // Title and subtitle stay on one line and trim with an ellipsis, so long text cannot push
        // the buttons out of the row.
        title.TextWrapping = TextWrapping.NoWrap;
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        var subtitle = PaneFields.Line(SettingsWording.QuickAddSubtitle(item), PrefabFont.Caption, "PrefabTextTertiaryBrush");
        subtitle.TextWrapping = TextWrapping.NoWrap;
        subtitle.TextTrimming = TextTrimming.CharacterEllipsis;

        var texts = new StackPanel
        {
            Spacing = 1,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { title, subtitle },
        };
        Grid.SetColumn(texts, 1);
        row.Children.Add(texts);

        var edit = new PrefabButton { Content = "Edit", Role = PrefabButtonRole.Quiet, Size = PrefabButtonSize.Small, VerticalAlignment = VerticalAlignment.Center };
        AutomationProperties.SetName(edit, SettingsWording.EditShortcut(item));
        edit.Click += async (_, _) =>
        {
            // The editor works on a copy, so cancelling leaves the stored item as it was; on save,
            // Update receives the edited copy.
            if (await QuickAddEditor.EditAsync(context.Root(), item.Copy()) is not { } updated) { edit.Focus(FocusState.Programmatic); return; }
            library.Update(updated);
            context.Redraw(SettingsWording.EditShortcut(updated));
        };
        Grid.SetColumn(edit, 2);
        row.Children.Add(edit);

        // Named for its consequence.
        var remove = new PrefabButton
        {
            Content = SettingsWording.RemoveShortcut(item),
            Role = PrefabButtonRole.Quiet,
            Size = PrefabButtonSize.Small,
            IconOnly = true,
            IsDestructive = true,
            Glyph = "\uE74D",
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Removal is by Id and has no confirmation; the label passed to Redraw is the Add Shortcut
        // button's text, since this row no longer exists afterwards.
        remove.Click += (_, _) =>
        {
            library.Remove(item.Id);
            context.Redraw("Add Shortcut…");
        };
        Grid.SetColumn(remove, 3);
        row.Children.Add(remove);

        return row;
    }

    /// <summary>
    /// Every button made here is vertically centred and gets an accessible name equal to its text;
    /// callers set extra properties such as Glyph afterwards.
    /// </summary>
    private static PrefabButton Button(string text)
    {
        var button = new PrefabButton { Content = text, VerticalAlignment = VerticalAlignment.Center };
        AutomationProperties.SetName(button, text);
        return button;
    }
}
