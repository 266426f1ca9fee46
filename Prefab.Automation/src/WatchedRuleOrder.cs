using Prefab.Core.Deploy;
using Prefab.Core.Models;

namespace Prefab.Automation;

/// <summary>
/// The rules of a watched folder, in the order the deploy gives them to a file: the template's
/// order first, then every other rule.
/// </summary>
public static class WatchedRuleOrder
{
    /// <summary>The rule ids a deploy applies to a file, in the order
    /// <see cref="TemplateActionOrder.OrderedActions"/> gives them.</summary>
    public static IReadOnlyList<Guid> Of(Template template, IReadOnlyList<ActionDefinition> globals)
    {
        return [.. TemplateActionOrder.OrderedActions(template, globals).Select(definition => definition.Id)];
    }

    /// <summary>Rules of a watched folder, re-sequenced in template order. A rule the template
    /// does not know about goes after them, in the order it was given.</summary>
    public static List<ActionDefinition> InTemplateOrder(
        IEnumerable<ActionDefinition> rules,
        Template template,
        IReadOnlyList<ActionDefinition> globals)
    {
        Dictionary<Guid, int> position = [];
        // Each id gets its place in template order; a repeated id keeps its last position since
        // the count only grows.
        foreach (Guid id in Of(template, globals)) { position[id] = position.Count; }
        // OrderBy is stable, so rules missing from the template all share int.MaxValue and keep
        // their given order after the known ones.
        return rules.OrderBy(rule => position.TryGetValue(rule.Id, out int index) ? index : int.MaxValue).ToList();
    }
}
