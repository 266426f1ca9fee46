using Prefab.Core.Deploy;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.App.Automation;

/// <summary>
/// The action list as the editor sees it — view state over <see cref="Template"/>.
///
/// It does not clone the template: the editor edits the live object.
/// </summary>
public sealed class AutomationModel
{
    private string _search = string.Empty;
    private Func<IReadOnlyList<ActionDefinition>>? _readGlobals;
    private IReadOnlyList<ActionDefinition>? _globals;

    public AutomationModel(Template template, Func<IReadOnlyList<ActionDefinition>>? globals = null)
    {
        _readGlobals = globals;
        Template = template;
    }

    public Template Template { get; }
    public event EventHandler? Changed;

    /// <summary>The selected action's id drives the inspector.</summary>
    public Guid? SelectedId { get; private set; }

    public ActionDefinition? Selected =>
        SelectedId is { } id ? Template.ActionDefinitions.FirstOrDefault(action => action.Id == id) : null;

    public ActionDefinition? SelectedGlobal =>
        SelectedId is { } id && IsGlobal(id) ? Ordered.FirstOrDefault(action => action.Id == id) : null;

    public void Select(Guid? id)
    {
        // Reselecting the current id raises nothing, so a redraw that reselects cannot loop back
        // into another Changed.
        if (SelectedId == id)
            return;
        SelectedId = id;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Fired only when the user changes something, not when it is just redrawn.</summary>
    public event EventHandler? Edited;

    public string Search
    {
        get => _search;
        set
        {
            if (_search == value)
                return;
            _search = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool HasGlobalLibrary => _readGlobals is not null;

    /// <summary>
    /// Swaps in the library reader and drops the cached copy: <see cref="Globals"/> reads the
    /// library again the next time it is asked.
    /// </summary>
    public void UseGlobalLibrary(Func<IReadOnlyList<ActionDefinition>> read)
    {
        _readGlobals = read;
        _globals = null;
    }

    /// <summary>The global library, for rows that need to tell a global action from an inline one.</summary>
    public IReadOnlyList<ActionDefinition> Globals => _globals ??= _readGlobals?.Invoke() ?? [];
    public void ReloadGlobals() => _globals = null;

    /// <summary>Template order, globals included, in <see cref="TemplateActionOrder"/>'s order.</summary>
    public IReadOnlyList<ActionDefinition> Ordered => TemplateActionOrder.OrderedActions(Template, Globals);

    /// <summary>
    /// True when the action lives in the global library rather than in this template.
    /// </summary>
    public bool IsGlobal(Guid id) => Template.ActionDefinitions.All(definition => definition.Id != id);

    /// <summary>The template's own actions that match the search.</summary>
    public IReadOnlyList<ActionRow> Actions
    {
        get
        {
            var rows = new List<ActionRow>();
            // Rows here never count as global, since only the template's own definitions are
            // listed; InOrder is the view that mixes in globals and ignores the search.
            rows.AddRange(Template.ActionDefinitions.Select(definition => new ActionRow(definition, UsageCount(definition.Id), false))
                .Where(IsFound));
            return [.. rows];
        }
    }

    /// <summary>The actions of one trigger, globals included, in running order.</summary>
    public IReadOnlyList<ActionRow> InOrder(bool watching)
    {
        var rows = new List<ActionRow>();
        rows.AddRange(Ordered.Where(definition => definition.Trigger.IsWatching == watching)
            .Select(definition => new ActionRow(definition, UsageCount(definition.Id), IsGlobal(definition.Id))));
        return [.. rows];
    }

    public bool IsFound(ActionRow row) => Matches(row.Name) || Matches(row.Kind);

    /// <summary>How many steps run the action.</summary>
    public int UsageCount(Guid definitionId) => Template.NodeActions.Count(action => action.ActionDefinitionId == definitionId);

    /// <summary>The steps that run an inline action of their own.</summary>
    public IReadOnlyList<NodeAction> Inline
    {
        get
        {
            var actions = new List<NodeAction>();
            actions.AddRange(Template.NodeActions.Where(action => action.ActionDefinitionId is null));
            return [.. actions];
        }
    }

    /// <summary>
    /// True when the action may move one place up or down. Only within its own trigger: a
    /// watcher action belongs to the preview, not to this screenshot, and would never be offered
    /// as one to shift around here.
    /// </summary>
    public bool CanMove(Guid id, int offset)
    {
        var ordered = Ordered;
        if (ordered.FirstOrDefault(action => action.Id == id) is not { } action)
            return false;
        var sameTrigger = ordered.Where(other => other.Trigger.IsWatching == action.Trigger.IsWatching).ToList();
        // FindIndex cannot miss here because the action was just found in the same list; with
        // offset -1 on the first entry this gives -1 and fails the range check.
        var index = sameTrigger.FindIndex(other => other.Id == id) + offset;
        return index >= 0 && index < sameTrigger.Count;
    }

    /// <summary>Swaps the action with its neighbour. A move that cannot happen does nothing.</summary>
    public bool Move(Guid id, int offset)
    {
        var ordered = Ordered;
        if (ordered.FirstOrDefault(action => action.Id == id) is not { } action)
            return false;
        var sameTrigger = ordered.Where(other => other.Trigger.IsWatching == action.Trigger.IsWatching).ToList();
        var index = sameTrigger.FindIndex(other => other.Id == id);
        if (index + offset < 0 || index + offset >= sameTrigger.Count)
            return false;

        // The whole order is one list, so swap the two entries in it rather than rearranging
        // the filtered view and losing everything that is not shown.
        var all = ordered.Select(other => other.Id).ToList();
        // Swapping by position in the full list keeps every action of the other trigger exactly
        // where it was; only the two neighbours of the same trigger trade places.
        var from = all.IndexOf(id);
        var to = all.IndexOf(sameTrigger[index + offset].Id);
        (all[from], all[to]) = (all[to], all[from]);
        TemplateActionOrder.SetActionOrder(Template, all);
        Announce();
        return true;
    }

    /// <summary>Puts the dragged action where it was dropped.</summary>
    public bool MoveOnto(Guid draggedId, Guid targetId)
    {
        if (draggedId == targetId)
            return false;
        var ordered = Ordered;
        var all = ordered.Select(action => action.Id).ToList();
        var from = all.IndexOf(draggedId);
        var to = all.IndexOf(targetId);
        if (from < 0 || to < 0)
            return false;

        // A preview action does not run as part of the screenshot, so it cannot be dropped into
        // the middle of the screenshot's actions.
        if (ordered[from].Trigger.IsWatching != ordered[to].Trigger.IsWatching)
            return false;

        // Removing first shifts later entries down by one, so inserting at the target's old index
        // puts a dragged action that came from above just after the target, and one that came from
        // below just before it.
        all.RemoveAt(from);
        all.Insert(to, draggedId);
        TemplateActionOrder.SetActionOrder(Template, all);
        Announce();
        return true;
    }

    public void SetRevealInFinder(bool reveal)
    {
        if (Template.RevealInFinder == reveal)
            return;
        Template.RevealInFinder = reveal;
        Announce();
    }

    public void SetUseExistingFolders(bool use)
    {
        if (Template.UseExistingFolders == use)
            return;
        Template.UseExistingFolders = use;
        Announce();
    }

    /// <summary>
    /// True when the template keeps values between deploys.
    /// The null/false distinction exists so a file that never said is not silently switched off.
    /// </summary>
    public bool RemembersValues => Template.RemembersValues != false;

    public void SetRemembersValues(bool remembers, VariableValueStore store)
    {
        if (RemembersValues == remembers)
            return;
        // Turning it on stores null rather than true, so a template that never said and one
        // switched back on read the same, and only an explicit false means off.
        Template.RemembersValues = remembers ? null : false;

        // Turning it off forgets what was remembered, so the template goes back to its default
        // rather than to whatever those names happened to hold.
        if (!remembers)
            store.Forget(Template.Id);
        Announce();
    }

    public void SetDestination(string path)
    {
        if (Template.DestinationPath == path)
            return;
        Template.DestinationPath = path;
        Announce();
    }

    /// <summary>Back to choosing the folder each time.</summary>
    public void ClearDestination()
    {
        // Both fields are checked so that clearing a path-less but fixed destination still resets
        // and announces.
        if (Template.DestinationPath is null && Template.DestinationIsFixed is null)
            return;
        Template.DestinationPath = null;
        Template.DestinationIsFixed = null;
        Announce();
    }

    /// <summary>A fixed folder the deploy does not surface, so it lands there silently.</summary>
    public void SetDestinationIsFixed(bool isFixed)
    {
        if ((Template.DestinationIsFixed ?? false) == isFixed)
            return;
        // Unfixed is stored as null, not false, matching the state ClearDestination leaves behind.
        Template.DestinationIsFixed = isFixed ? true : null;
        Announce();
    }

    public ActionDefinition Add(ActionType type, string name, ActionTrigger? trigger = null) =>
        Add(new ActionDefinition
        {
            Id = Guid.NewGuid(),
            Name = name,
            ActionType = type,
            Enabled = true,
            Trigger = trigger ?? ActionTrigger.AfterDeploy,
        });

    public ActionDefinition Add(ActionDefinition added)
    {
        Template.ActionDefinitions.Add(added);
        Announce();
        return added;
    }

    public bool Update(Guid id, Action<ActionDefinition> change)
    {
        if (Template.ActionDefinitions.FirstOrDefault(definition => definition.Id == id) is not { } action)
            return false;
        // The change runs on the live definition, and Announce fires even when the callback
        // altered nothing.
        change(action);
        Announce();
        return true;
    }

    public ActionDefinition? Duplicate(Guid id)
    {
        var index = Template.ActionDefinitions.FindIndex(definition => definition.Id == id);
        if (index < 0)
            return null;
        var original = Template.ActionDefinitions[index];
        // The copy goes right after its original in the definition list, keeping a new-order
        // template's list order beside its source.
        var copy = original.Duplicated(original.Name + " Copy");
        Template.ActionDefinitions.Insert(index + 1, copy);

        // Nowhere to put it in the order until the action has been moved; after that it sits next
        // to the one it was copied from rather than further down the list.
        var order = Template.ActionOrder;
        // With no stored order yet, the order comes from the definition list, where the copy was
        // already inserted right after its original.
        if (order is not null)
        {
            var placed = order.IndexOf(id);
            if (placed >= 0)
                order.Insert(placed + 1, copy.Id);
        }
        Announce();
        return copy;
    }

    public bool Remove(Guid id)
    {
        // Returns false and announces nothing when no definition had that id, including a global
        // one, which this template does not own.
        if (Template.ActionDefinitions.RemoveAll(definition => definition.Id == id) == 0)
            return false;
        // Steps pointing at the removed action go with it, and its id leaves the stored order, so
        // neither refers to a definition that is gone.
        Template.NodeActions.RemoveAll(action => action.ActionDefinitionId == id);
        Template.ActionOrder?.RemoveAll(listed => listed == id);
        Announce();
        return true;
    }

    private bool Matches(string text)
    {
        var query = _search.Trim();
        // The query is trimmed, so a search of only spaces matches everything.
        return query is null || query.Length == 0 || text.Contains(query, StringComparison.CurrentCultureIgnoreCase);
    }

    private void Announce()
    {
        // Edited fires before Changed, so a listener to both sees the edit before the redraw it
        // causes.
        Edited?.Invoke(this, EventArgs.Empty);
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
