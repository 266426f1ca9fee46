using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.Automation;

/// <summary>The tiles a new action is chosen from.</summary>
public static class ActionTypes
{
    /// <summary>The number of tiles on a line.</summary>
    public const int Across = 3;

    /// <summary>The tiles a new action can be.</summary>
    public static IReadOnlyList<ActionType> For(bool watching) =>
        [.. ActionKinds.ToAdd(watching, true)
            .Select(ActionKinds.DefaultType)];

    /// <summary>The tiles to build the picker with, one per kind.</summary>
    public static ChoicePanel Tiles(ActionType current, bool watching, Action<ActionKind> chosen)
    {
        // Read once per build, so a change to the setting shows only when the picker is built
        // again.
        var commands = new AppSettings(null).Current.TerminalCommandsEnabled;
        var panel = new ChoicePanel { Columns = Across };
        AutomationProperties.SetName(panel, "What it does");

        // A command kind stays offered when the current action already runs a command, even with
        // commands turned off, so the action shown is never missing from its own picker.
        foreach (var kind in ActionKinds.Offered(current, watching, commands))
        {
            var tile = new ChoiceTile
            {
                Title = ActionKinds.Title(kind),
                Glyph = ActionGlyph.For(ActionKinds.DefaultType(kind)),
                Message = ActionKinds.Message(kind),
                Tag = kind,
            };
            // Marks the tile for the action's present kind.
            tile.Show(ActionKinds.Matches(kind, current));
            tile.Chosen += (_, _) => chosen(kind);
            panel.Children.Add(tile);
        }
        return panel;
    }

    /// <summary>Adds the tiles to a panel, each an action to open.</summary>
    public static void Build(ActionDefinition definition, Panel into, Action<ActionType> chosen)
    {
        into.Children.Add(Tiles(definition.ActionType, definition.Trigger.IsWatching, kind =>
        {
            // Choosing the kind already shown does nothing, so its settings are not reset to
            // defaults.
            if (ActionKinds.Matches(kind, definition.ActionType)) return;
            chosen(ActionKinds.DefaultType(kind));
        }));
    }
}
