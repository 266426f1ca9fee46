using Prefab.Core.Models;

namespace Prefab.App.Automation;

/// <summary>Edits that return a new action rather than mutating the one shown.</summary>
public static class ActionEdits
{
    /// <summary>The action a change to <paramref name="current"/> ends in.</summary>
    /// <remarks>
    /// Edited on a copy, so the action being shown stays as it was.
    /// </remarks>
    public static TAction Change<TAction>(ActionType current, Func<TAction, TAction> change)
        where TAction : ActionType => change((TAction)(object)current.DeepCopy());

    /// <summary>The command action with its command text set to <paramref name="text"/>.</summary>
    public static ActionType.TerminalCommandAction CommandText(ActionType current, string text) =>
        Change(current, (ActionType.TerminalCommandAction edited) => { edited.Command.Command = text; return edited; });

    /// <summary>The command action with whether it continues on error set to <paramref name="continues"/>.</summary>
    public static ActionType.TerminalCommandAction CommandContinuesOnError(ActionType current, bool continues) =>
        Change(current, (ActionType.TerminalCommandAction edited) => { edited.Command.ContinueOnError = continues; return edited; });

    /// <summary>The command action with its timeout set to <paramref name="seconds"/>.</summary>
    public static ActionType.TerminalCommandAction CommandTimeout(ActionType current, double seconds) =>
        Change(current, (ActionType.TerminalCommandAction edited) => { edited.Command.Timeout = seconds; return edited; });
}
