/*
 * Builds the General settings tab as four stacked sections: app behaviour, placeholder values,
 * remembered values and the File Explorer menu. Each control takes its starting value from the
 * current settings or from a registration check when the page is built. Its event handler writes
 * changes back, mostly through settings.Update with an edit callback. Controls whose wording
 * depends on state keep a local Refresh that recomputes help text after every change. Start at
 * sign-in and the Explorer menu talk to ShellRegistration rather than the settings store.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;
using Prefab.App.Automation;
using Prefab.App.DesignSystem;
using Prefab.App.Dialogs;
using Prefab.App.Shell;
using Prefab.Core.Services;
using Prefab.Platform;

namespace Prefab.App.Settings;

/// <summary>
/// The General tab; <see cref="SettingsWording"/> is the words beside it.
/// </summary>
internal static class GeneralPage
{
    /// <summary>
    /// Shared width for the name box, the date list and the custom date box, so the fields in the
    /// Placeholders card line up.
    /// </summary>
    private const double FieldWidth = 220;

    /// <summary>
    /// Sections appear top to bottom in this order, 24 apart; only Explorer takes no context
    /// because it reads registration state directly.
    /// </summary>
    public static UIElement Build(SettingsContext context) =>
        new StackPanel
        {
            Spacing = 24,
            Children =
            {
                App(context),
                Placeholders(context),
                Remembered(context),
                Explorer(),
            },
        };

    private static StackPanel App(SettingsContext context)
    {
        var settings = context.Settings;
        var current = settings.Current;
        var background = SettingsParts.Switch(current.RunInBackground);
        // Each flip stores the switch's new state in RunInBackground at once.
        background.Toggled += (_, _) => settings.Update(edited => edited.RunInBackground = background.IsOn);

        var appearance = ChoicePanel.Segments(
            "Appearance",
            SettingsWording.AppearanceChoices,
            SettingsWording.AppearanceIndex(current.ThemePreference),
            index =>
            {
                // The segment index is mapped back to a preference, saved, then applied straight
                // away through Themes.Apply.
                var chosen = SettingsWording.AppearancePreference(index);
                settings.Update(edited => edited.ThemePreference = chosen);
                Themes.Apply(chosen);
            });

        return SettingsParts.Section("App", null,
            SettingsParts.Card(
                SettingsParts.Trailing(
                    "Keep running in the notification area",
                    "Closing the window leaves Prefab in the notification area, ready to create from.",
                    background),
                SettingsParts.Trailing("Appearance", "System follows Windows.", appearance),
                StartAtSignInRow()));
    }

    /// <summary>
    /// The switch, its wording and its state the sign-in state gave it.
    /// </summary>
    private static FormRow StartAtSignInRow()
    {
        // The switch starts off and disabled because the real state is read asynchronously below;
        // Show replaces both once the answer arrives.
        var startup = SettingsParts.Switch(false);
        startup.IsEnabled = false; // Asking, until the state is known.

        var row = SettingsParts.Trailing("Start at sign-in", SettingsWording.StartAtSignInHelp(SignInState.Asking), startup);

        // Applying what the registration reports must not register or strike
        // it out; only the user's toggle does.
        var showing = false;
        // Show is the only place that pushes a reported state into the switch and the help text.
        // The showing flag is raised around it because setting IsOn raises Toggled.
        void Show(SignInState state)
        {
            showing = true;
            startup.IsOn = state == SignInState.On;
            // Only a state blocked by the user locks the switch; Asking and Off both leave it usable.
            startup.IsEnabled = state != SignInState.BlockedByUser;
            row.Help = SettingsWording.StartAtSignInHelp(state);
            showing = false;
        }

        // A user toggle asks the registration to turn on or off, then shows whatever state it
        // reports back, which may differ from what was asked. If it reports BlockedByUser, for
        // example, the switch goes off and is locked.
        startup.Toggled += async (_, _) =>
        {
            if (showing)
            {
                return;
            }
            Show(await StartAtSignInRegistration().SetAsync(startup.IsOn));
        };
        // The initial read is fire-and-forget, so the row is returned while it still shows the
        // Asking state.
        _ = Refresh();

        // Each call builds a fresh StartAtSignIn through StartAtSignInRegistration rather than
        // holding one.
        async System.Threading.Tasks.Task Refresh() => Show(await StartAtSignInRegistration().ReadAsync());
        return row;
    }

    private static StackPanel Placeholders(SettingsContext context)
    {
        var settings = context.Settings;
        var current = settings.Current;

        var author = PaneFields.With(new TextBox
        {
            Text = current.AuthorName,
            PlaceholderText = "Enter your name",
            Width = FieldWidth,
            HorizontalAlignment = HorizontalAlignment.Left,
        }, PrefabFont.Body);
        // The name is saved as it is typed, replacing AuthorName with the box's whole text each
        // time.
        PaneFields.WhenTyped(author, () => settings.Update(edited => edited.AuthorName = author.Text));

        return SettingsParts.Section("Placeholders", null,
            SettingsParts.Card(
                SettingsParts.Stacked("Your name", "Fills in {{author}}.", author),
                DateFormatRow(context)));
    }

    /// <summary>
    /// The instance default for {{date}}, with a link to the per-placeholder
    /// options in the docs.
    /// </summary>
    private static StackPanel DateFormatRow(SettingsContext context)
    {
        var settings = context.Settings;
        // Read once. saved decides the first selection and whether the custom box starts visible;
        // later handlers read settings.Current again.
        var saved = settings.Current.DateFormat;
        // One timestamp for the whole row, so the choice labels and every help preview show the
        // same moment.
        var now = DateTimeOffset.Now;
        var presets = SettingsWording.DateFormatPresets;

        var list = PaneFields.With(new ComboBox { Width = FieldWidth, HorizontalAlignment = HorizontalAlignment.Left }, PrefabFont.Body);
        foreach (var text in SettingsWording.DateFormatChoices(now))
        {
            list.Items.Add(text);
        }
        list.SelectedIndex = SettingsWording.DateFormatIndex(saved);
        AutomationProperties.SetName(list, "Date format");

        // The box holds text only when the saved format is custom; for a preset it starts empty
        // and collapsed.
        var custom = PaneFields.With(new TextBox
        {
            Text = SettingsWording.IsCustomDateFormat(saved) ? saved : string.Empty,
            PlaceholderText = "yyyy-MM-dd",
            Width = FieldWidth,
            HorizontalAlignment = HorizontalAlignment.Left,
            IsSpellCheckEnabled = false,
            Visibility = SettingsWording.IsCustomDateFormat(saved) ? Visibility.Visible : Visibility.Collapsed,
        }, PrefabFont.Mono);
        AutomationProperties.SetName(custom, "Custom date format");

        // Declared early because Refresh closes over row; the placeholder null is replaced before
        // Refresh first runs.
        FormRow row = null!;

        // Recomputes the preview help from the current choice and copies it to both fields'
        // automation help text, so assistive tools get the same preview that is shown.
        void Refresh()
        {
            var format = ChosenFormat();
            row.Help = SettingsWording.DateFormatHelp(format, now);
            AutomationProperties.SetHelpText(list, row.Help);
            AutomationProperties.SetHelpText(custom, row.Help);
        }

        // Any index at or beyond the preset count counts as custom: with three presets, index 3 is
        // custom.
        bool IsCustom() => list.SelectedIndex >= presets.Count;

        // An index of -1 (nothing selected) is clamped to 0, so the first preset is used instead
        // of indexing out of range.
        string ChosenFormat() =>
            IsCustom() ? custom.Text : presets[Math.Max(0, list.SelectedIndex)];

        row = new FormRow
        {
            Title = "Date format",
            Help = SettingsWording.DateFormatHelp(ChosenFormat(), now),
            Content = new StackPanel
            {
                Spacing = 6,
                Children = { list, custom },
            },
        };
        Refresh();

        list.SelectionChanged += (_, _) =>
        {
            // A cleared selection reports -1 and is ignored, so nothing is saved or hidden.
            if (list.SelectedIndex < 0)
            {
                return;
            }
            if (IsCustom())
            {
                // Picking Custom refills the box from the stored format, which may still be a
                // preset's text, or from yyyy-MM-dd when the stored format is empty.
                var stored = settings.Current.DateFormat;
                custom.Text = stored.Length > 0 ? stored : "yyyy-MM-dd";
                custom.Visibility = Visibility.Visible;
            }
            else
            {
                custom.Visibility = Visibility.Collapsed;
                // Picking a preset saves its format string at once and hides the custom box.
                settings.Update(edited => edited.DateFormat = presets[list.SelectedIndex]);
            }
            Refresh();
        };

        PaneFields.WhenTyped(custom, () =>
        {
            // Typing is ignored unless Custom is selected, so the hidden box never overwrites a
            // preset choice.
            if (!IsCustom())
            {
                return;
            }
            settings.Update(edited => edited.DateFormat = custom.Text);
            Refresh();
        });

        // A small link under the row that opens the date placeholder docs through Links.Open.
        var datesDocs = new PrefabButton
        {
            Role = PrefabButtonRole.Link,
            Size = PrefabButtonSize.Small,
            Content = "More Date Options",
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        ToolTipService.SetToolTip(datesDocs, "Formats and offsets for a single {{date}}, such as {{date+1y:yyyy}}");
        datesDocs.Click += (_, _) => Links.Open("https://www.docs-site.example/docs/placeholders/dates/");

        return new StackPanel { Spacing = 4, Margin = SettingsParts.RowPadding, Children = { row, datesDocs } };
    }

    private static StackPanel Remembered(SettingsContext context)
    {
        var values = context.Values;
        // Remembering is held by context.Values, not the settings store, and is read and written
        // through IsRemembering directly.
        var remember = SettingsParts.Switch(values.IsRemembering);
        var row = SettingsParts.Trailing("Remember what was typed", SettingsWording.RememberHelp(values.IsRemembering), remember);

        // Rows are collected in a list because the clear row is added only in one configuration.
        var rows = new System.Collections.Generic.List<UIElement> { row };

        var clear = new PrefabButton { Content = "Clear Remembered…", Size = PrefabButtonSize.Small };
        AutomationProperties.SetName(clear, "Clear Remembered…");
        var clearRow = SettingsParts.Trailing(
            "Remembered values",
            SettingsWording.ClearRememberedHelp(values.HasRememberedValues),
            clear);

        // The clear button is enabled only while something is remembered, and its help wording
        // follows the same flag.
        void Refresh()
        {
            var any = values.HasRememberedValues;
            clear.IsEnabled = any;
            clearRow.Help = SettingsWording.ClearRememberedHelp(any);
        }

        Refresh();

        clear.Click += async (_, _) =>
        {
            // With no XamlRoot there is nowhere to show the confirmation, so nothing is cleared.
            var root = context.Root();
            if (root is null || !await ConfirmClearAsync(root))
            {
                return;
            }
            values.ClearRemembered();
            // Refresh afterwards disables the button once the values are gone.
            Refresh();
        };

        // When GlobalsClearsRemembered is set, the clear row is left out; the footnote wording
        // below is chosen from the same flag.
        if (!SettingsJoin.GlobalsClearsRemembered)
        {
            rows.Add(clearRow);
        }

        remember.Toggled += (_, _) =>
        {
            // Refresh re-reads HasRememberedValues after the flip instead of assuming it is
            // unchanged.
            values.IsRemembering = remember.IsOn;
            row.Help = SettingsWording.RememberHelp(remember.IsOn);
            Refresh();
        };

        return SettingsParts.Section("Remembered Values", null,
            SettingsParts.Card(rows, SettingsParts.RowInset),
            SettingsParts.Footnote(SettingsWording.RememberFootnote(SettingsJoin.GlobalsClearsRemembered)));
    }

    private static async System.Threading.Tasks.Task<bool> ConfirmClearAsync(XamlRoot root)
    {
        var dialog = new PrefabDialog(root, "Clear remembered values?", 320);
        dialog.Body = new StackPanel
        {
            Spacing = 4,
            Margin = new Thickness(20, 20, 20, 0),
            Children =
            {
                PrefabDialog.Heading("Clear remembered values?"),
                PaneFields.Line(
                    "Templates go back to their own defaults next time you create from them. Saved presets are kept.",
                    PrefabFont.Callout,
                    "PrefabTextSecondaryBrush"),
            },
        };
        // Returns true only when the dialog reports Clear. Focus starts on Cancel, and Cancel or
        // any other result gives false.
        dialog.AddButton("Clear", PrefabButtonRole.Destructive);
        dialog.InitialFocus = dialog.AddButton("Cancel", PrefabButtonRole.Secondary);
        return await dialog.ShowAsync() == "Clear";
    }

    /// <summary>
    /// Under the MSIX the Explorer menu is a package command; the entry and its
    /// switch only mean something where Prefab registers it itself.
    /// </summary>
    private static StackPanel Explorer()
    {
        var identity = PackageIdentity.IsPackaged;
        FrameworkElement control;
        // Packaged builds get a fixed On line. Otherwise the switch shows whether the menu was
        // registered when the page was built.
        if (identity)
        {
            control = SettingsParts.LiveLine("On");
        }
        else
        {
            var toggle = SettingsParts.Switch(new ShellRegistration(ShellIntegration.ExecutablePath).MenuIsRegistered());
            toggle.Toggled += (_, _) =>
            {
                // Turning on goes through ShellIntegration.Register, while turning off unregisters
                // only the menu through ShellRegistration.
                if (toggle.IsOn)
                {
                    Shell.ShellIntegration.Register();
                }
                else
                {
                    new ShellRegistration(ShellIntegration.ExecutablePath).UnregisterMenu();
                }
            };
            control = toggle;
        }

        // ExplorerHelp picks its wording from the same packaged flag that chose the control.
        return SettingsParts.Section(
            "File Explorer",
            null,
            SettingsParts.Card(SettingsParts.Trailing("Right-click menu", SettingsWording.ExplorerHelp(identity), control)));
    }

    /// <summary>
    /// The one that runs and reports, wired to this process's paths.
    /// </summary>
    internal static StartAtSignIn StartAtSignInRegistration() =>
        new(new ShellRegistration(ShellIntegration.ExecutablePath));
}
