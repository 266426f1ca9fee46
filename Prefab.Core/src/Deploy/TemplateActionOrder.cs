/*
 * Works out the order a template's actions run in and lets the user rearrange it. OrderedActions
 * merges the template's stored order, its own definitions and the catalogue actions its items
 * attach. ReorderActions permutes only the slots the user touched, then SetActionOrder stores the
 * result and sorts the template's own definitions to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prefab.Core.Models;

namespace Prefab.Core.Deploy;

public static class TemplateActionOrder
{
    public static IReadOnlyList<ActionDefinition> OrderedActions(this Template template, IReadOnlyList<ActionDefinition> globals)
    {
        // Catalogue actions the template has its own definition for are left out, so the
        // template's copy is the one used.
        var own = template.ActionDefinitions.Select(definition => definition.Id).ToHashSet();
        var attached = template.NodeActions.Where(action => action.ActionDefinitionId.HasValue).Select(action => action.ActionDefinitionId!.Value).ToHashSet();
        var relevantGlobals = globals
            .Where(global => attached.Contains(global.Id) && !own.Contains(global.Id))
            .ToList();
        var byId = new Dictionary<Guid, ActionDefinition>();
        foreach (var definition in relevantGlobals.Concat(template.ActionDefinitions))
        {
            byId[definition.Id] = definition;
        }

        var ordered = new List<ActionDefinition>();
        var seen = new HashSet<Guid>();
        // Stored order comes first, then own definitions, then attached globals. Ids with no
        // definition are skipped, and a repeated id keeps its first place. For example, order [B],
        // own [A, B] and global G give [B, A, G].
        foreach (var id in (template.ActionOrder ?? new List<Guid>())
                     .Concat(template.ActionDefinitions.Select(definition => definition.Id))
                     .Concat(relevantGlobals.Select(global => global.Id)))
        {
            if (byId.TryGetValue(id, out var definition) && seen.Add(id))
            {
                ordered.Add(definition);
            }
        }

        return ordered;
    }

    /// <summary>
    /// Applies the user's manual order. <paramref name="newOrder"/> names the actions the
    /// user dealt with; attached catalogue actions they never showed are left where they are.
    /// </summary>
    public static void ReorderActions(this Template template, IReadOnlyList<Guid> newOrder, IReadOnlyList<ActionDefinition> globals)
    {
        var attached = newOrder.Select(id => template.NodeActions.FirstOrDefault(action => action.Id == id)).Where(action => action != null).Select(action => action!).ToList();
        var order = OrderedActions(template, globals).Select(definition => definition.Id).ToList();
        var slots = new List<Guid>();
        foreach (var action in attached)
        {
            if (action.ActionDefinitionId is not { } id || !order.Contains(id) || slots.Contains(id))
            {
                continue;
            }

            slots.Add(id);
        }

        // The touched actions swap among the places they already hold. With order [A, B, C] and
        // the user putting C before A, slots are [C, A] and positions [0, 2], giving [C, B, A].
        var positions = slots.Select(id => order.IndexOf(id)).Order().ToList();
        if (positions.Count > 1)
        {
            for (var index = 0; index < positions.Count; index++)
            {
                order[positions[index]] = slots[index];
            }

            template.SetActionOrder(order);
        }

        // Actions with no definition are permuted the same way within the template's NodeActions
        // list.
        var tweaks = attached.Where(action => !action.ActionDefinitionId.HasValue).ToList();
        var positionsInList = tweaks.Select(action => template.NodeActions.FindIndex(candidate => candidate.Id == action.Id)).Order().ToList();
        for (var index = 0; index < positionsInList.Count; index++)
        {
            template.NodeActions[positionsInList[index]] = tweaks[index];
        }
    }

    public static void SetActionOrder(this Template template, IReadOnlyList<Guid> order)
    {
        template.ActionOrder = order.ToList();
        var position = new Dictionary<Guid, int>();
        for (var index = 0; index < order.Count; index++)
        {
            // TryAdd keeps the first place of an id listed twice. Definitions missing from order
            // sort last and, because OrderBy is stable, keep their relative order.
            position.TryAdd(order[index], index);
        }

        template.ActionDefinitions = template.ActionDefinitions
            .OrderBy(definition => position.GetValueOrDefault(definition.Id, int.MaxValue))
            .ToList();
    }
}
