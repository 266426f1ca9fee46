using Prefab.Core.Archive;
using Prefab.Core.Models;

namespace Prefab.App.DesignSystem;

/// What the app does when a template finishes, once the template has said something of its own.
public static class CreateReveal
{
    /// The created root whose Finder window should open, whether or not the Create dialog was shown,
    /// or null when the template already reveals it through an action - doing both opens the same
    /// folder twice - or did not ask to be revealed.
    public static string? After(Template template, string? created, IReadOnlyList<ActionDefinition>? globals)
    {
        // With no created root there is nothing to open.
        if (created is null)
        {
            return null;
        }
        return template.RevealInFinder && !HasRevealAction(template, globals) ? created : null;
    }

    /// Whether an enabled node or post-creation action already reveals the result in Finder, whether it
    /// is a local action or one the template borrows from the global library.
    public static bool HasRevealAction(Template template, IReadOnlyList<ActionDefinition>? globals)
    {
        if (template.PostCreationActions.Any(action => action.Enabled && action.ActionType is ActionType.RevealInFinderAction))
        {
            return true;
        }
        // Node actions that point at a definition id are judged by the merged definition's own
        // Enabled and type, not by the node's fields; no globals count as none.
        var definitions = GlobalActionLibrary.Merged(globals ?? [], template.ActionDefinitions);
        // A node whose id is not found in the merged definitions counts as no reveal.
        return template.NodeActions.Any(action =>
            action.ActionDefinitionId is { } id
                ? definitions.TryGetValue(id, out var definition) && definition.Enabled && definition.ActionType is ActionType.RevealInFinderAction
                : action.Enabled && action.ActionType is ActionType.RevealInFinderAction);
    }
}
