/*
 * Builds the Permissions tab: a caption-only Folders section, a switch for letting templates run
 * terminal commands, and one for letting other apps control Prefab. Each switch starts from
 * settings and writes its flag back through settings.Update when toggled. It also shows or hides a
 * line explaining what being on means. The agent switch then awaits context.AgentChanged after
 * saving.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;
using Prefab.App.Automation;
using Prefab.App.DesignSystem;
using Prefab.Core.Services;
using Prefab.Platform;

namespace Prefab.App.Settings;

/// <summary>
/// The Permissions tab. <see cref="SettingsWording"/> speaks for it.
/// </summary>
internal static class PermissionsPage
{
    public static UIElement Build(SettingsContext context) =>
        new StackPanel
        {
            Spacing = 24,
            Children =
            {
                // No control: the caption is the whole of this section.
                SettingsParts.Section(
                    "Folders",
                    "Prefab can create folders and files anywhere your Windows account can. Windows has nothing to grant an app folder by folder, so there is no list to keep here."),
                Terminal(context),
                OtherApps(context),
            },
        };

    private static StackPanel Terminal(SettingsContext context)
    {
        var settings = context.Settings;
        var commands = SettingsParts.Switch(settings.Current.TerminalCommandsEnabled);

        var permission = new FormRow
        {
            Title = "Run terminal commands",
            Help = "Lets a template run commands such as git init or npm install after it creates a folder.",
            Layout = FormRowLayout.Trailing,
            Content = commands,
        };

        var rows = new StackPanel
        {
            Spacing = 8,
            Margin = SettingsParts.RowPadding,
            Children = { permission },
        };

        // The caution is decided once, when the tab is built; toggling the switch afterwards
        // neither adds nor removes it.
        if (TerminalCommandCaution.IsShown(settings))
        {
            rows.Children.Add(ActionFields.Caution());
        }

        var footnote = SettingsParts.Footnote("Commands run through cmd.exe as you, in the folder that was created.");
        // The cmd.exe footnote shows only while commands are enabled, here at build time and again
        // after every toggle.
        footnote.Visibility = commands.IsOn ? Visibility.Visible : Visibility.Collapsed;

        commands.Toggled += (_, _) =>
        {
            settings.Update(edited => edited.TerminalCommandsEnabled = commands.IsOn);
            footnote.Visibility = commands.IsOn ? Visibility.Visible : Visibility.Collapsed;
        };

        return SettingsParts.Section("Terminal Commands", null, SettingsParts.Card(rows), footnote);
    }

    private static StackPanel OtherApps(SettingsContext context)
    {
        var settings = context.Settings;
        var agent = SettingsParts.Switch(settings.Current.AgentControlEnabled);

        var permission = new FormRow
        {
            Title = "Let other apps control Prefab",
            Help = "An AI assistant or a script on this PC can list, edit and create from your templates. It can reach any folder your Windows account can.",
            Layout = FormRowLayout.Trailing,
            Content = agent,
        };

        var live = SettingsParts.LiveLine("On - Prefab is accepting requests. Turning this off stops them at once.");
        live.Visibility = agent.IsOn ? Visibility.Visible : Visibility.Collapsed;

        // The flag is saved and the live line updated before awaiting AgentChanged, so the page
        // reflects the choice while that call is still running.
        agent.Toggled += async (_, _) =>
        {
            settings.Update(edited => edited.AgentControlEnabled = agent.IsOn);
            live.Visibility = agent.IsOn ? Visibility.Visible : Visibility.Collapsed;

            await context.AgentChanged();
        };

        // The live line sits inside the card under the switch, unlike the terminal footnote, which
        // is placed outside the card.
        var rows = new StackPanel
        {
            Spacing = 4,
            Margin = SettingsParts.RowPadding,
            Children = { permission, live },
        };

        return SettingsParts.Section("Other Apps", null, SettingsParts.Card(rows));
    }
}
