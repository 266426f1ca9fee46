using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Automation;

/// <summary>When an action runs, and for a watched folder which files it takes; the sibling of
/// <see cref="ActionTypes.Tiles"/> for what it does.</summary>
public static class TriggerFields
{
    /// <summary>A rule for a watched folder that takes every file added to it.</summary>
    public static FileMatch Anything() => new() { Extensions = [], IgnoreHidden = false };

    /// <summary>The two cards, on deploy and watching the folder, the action's own one chosen.</summary>
    public static ChoicePanel Cards(ActionDefinition definition, Action<ActionTrigger> chosen)
    {
        var panel = new ChoicePanel { Columns = 2 };
        AutomationProperties.SetName(panel, "When it runs");
        foreach (var watching in new[] { false, true })
        {
            var card = new ChoiceCard
            {
                Title = watching ? "Watch the folder" : "On deploy",
                Message = watching ? "Runs on each file added to the folder later" : "Runs once, right after you create",
            };
            card.Show(definition.Trigger.IsWatching == watching);
            // Choosing the trigger it already has changes nothing, so a watched rule keeps its files.
            card.Chosen += (_, _) =>
            {
                if (definition.Trigger.IsWatching == watching) return;
                chosen(watching ? new ActionTrigger.WhenFileAddedTrigger { Match = Anything() } : ActionTrigger.AfterDeploy);
            };
            panel.Children.Add(card);
        }
        return panel;
    }

    /// <summary>The fields for which added files a watched rule takes.</summary>
    /// <returns>The fields, and a reader for the trigger as they currently read it.</returns>
    public static (FrameworkElement View, Func<ActionTrigger> Read) WhichFiles(
        ActionTrigger.WhenFileAddedTrigger trigger, Action changed)
    {
        var match = trigger.Match;
        var extensions = new TextBox
        {
            Text = string.Join(", ", match.Extensions),
            PlaceholderText = "jpg, png",
            IsSpellCheckEnabled = false,
        };
        var pattern = PaneFields.With(new TextBox
        {
            Text = match.NamePattern ?? string.Empty,
            IsSpellCheckEnabled = false,
        }, PrefabFont.Mono);
        var hidden = ActionFields.Switch(match.IgnoreHidden);
        var modified = ActionFields.Switch(match.IncludeModified);
        AutomationProperties.SetName(extensions, "File types");
        AutomationProperties.SetName(pattern, "Name matches");

        ActionTrigger Read() => trigger with
        {
            Match = new FileMatch
            {
                // Written as "jpg, .png": commas or spaces apart, the dot optional.
                Extensions = [.. extensions.Text.Split([',', ' '], StringSplitOptions.RemoveEmptyEntries)
                    .Select(extension => extension.TrimStart('.')).Where(extension => extension.Length > 0)],
                IgnoreHidden = hidden.IsOn,
                IncludeModified = modified.IsOn,
                NamePattern = pattern.Text.Length > 0 ? pattern.Text : null,
                Extra = match.Extra,
            },
        };
        PaneFields.WhenTyped(extensions, changed);
        PaneFields.WhenTyped(pattern, changed);
        hidden.Toggled += (_, _) => changed();
        modified.Toggled += (_, _) => changed();

        var view = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                new SectionHeader { Title = "Which Files", Kind = SectionHeaderKind.Heading },
                new FormRow { Title = "File types", Help = "Empty takes every type.", Content = extensions },
                new FormRow { Title = "Name matches", Help = "A regular expression; empty takes every name.", Content = pattern },
                new FormRow { Title = "Skip hidden files", Layout = FormRowLayout.Trailing, Content = hidden },
                new FormRow { Title = "Also when a file changes", Layout = FormRowLayout.Trailing, Content = modified },
            },
        };
        return (view, Read);
    }
}
