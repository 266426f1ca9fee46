using Prefab.Core.Models;

namespace Prefab.App.Structure;

/// <summary>
/// What an attachment actually refers to, resolved: a <see cref="NodeAction"/> is a link or an
/// inline body, so every place that wants an action's <em>name</em> resolves here.
///
/// Template-local by id first, then the global actions: one resolution rule shared by every
/// consumer, so a global link can't read as broken in one place and fine in another.
/// </summary>
public sealed record ResolvedAttachment(NodeAction Action, ActionDefinition? Definition, AttachmentLink Link)
{
    public static ResolvedAttachment For(NodeAction action, Template template,
        IReadOnlyList<ActionDefinition> globals)
    {
        if (action.ActionDefinitionId is not { } id)
        {
            // No definition id means the body is stored inline, and the name comes from the
            // action's own type.
            return new ResolvedAttachment(action, null, AttachmentLink.Inline);
        }

        // A template-local definition wins over a global one that has the same id.
        if (template.ActionDefinitions.FirstOrDefault(candidate => candidate.Id == id) is { } shared)
        {
            return new ResolvedAttachment(action, shared, AttachmentLink.Shared);
        }

        // An id that matches neither list is reported as Missing rather than treated as inline.
        return globals.FirstOrDefault(candidate => candidate.Id == id) is { } global
            ? new ResolvedAttachment(action, global, AttachmentLink.Global)
            : new ResolvedAttachment(action, null, AttachmentLink.Missing);
    }

    /// <summary>
    /// Definition values win whenever one was found; a Missing link falls back to the action's own
    /// fields.
    /// </summary>
    public ActionType Type => Definition?.ActionType ?? Action.ActionType;
    public string Name => Definition?.Name ?? NodeActions.DisplayName(Action.ActionType);
    public bool IsEnabled => Definition?.Enabled ?? Action.Enabled;
    /// <summary>
    /// With no definition, the trigger always reads "After creating".
    /// </summary>
    public string Trigger => Definition?.Trigger.IsWatching == true ? "When a file arrives" : "After creating";
    public string Kind => Link is AttachmentLink.Inline ? "Inline action" : "Linked action";

    /// <summary>The row as speech: "Set tags and colour, After creating, off", so the glyph and the dim read as words.</summary>
    public string Spoken => Name + ", " + Trigger + (IsEnabled ? string.Empty : ", off");
}
