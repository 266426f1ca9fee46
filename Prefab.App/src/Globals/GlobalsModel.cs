using Prefab.App.Automation;
using Prefab.Core.Archive;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Globals;

/// <summary>
/// Values, placeholders and Commands shared by every template. Any of the three may
/// be opened from a table displaying the others, so the selection belongs to the model.
/// </summary>
public sealed class GlobalsModel
{
    private readonly TemplateStore _templates;
    private readonly GlobalPlaceholderLibrary _placeholders;
    private readonly GlobalActionLibrary _actions;
    private readonly VariableValueStore _values;
    private readonly IVariableResolver _resolver;

    private IReadOnlyList<Template>? _library;
    private Dictionary<Guid, ISet<string>>? _written;
    private string _search = string.Empty;

    public GlobalsModel(
        TemplateStore templates,
        GlobalPlaceholderLibrary placeholders,
        GlobalActionLibrary actions,
        VariableValueStore values,
        IVariableResolver resolver)
    {
        _templates = templates;
        _placeholders = placeholders;
        _actions = actions;
        _values = values;
        _resolver = resolver;
    }

    public GlobalsTab Tab { get; private set; }

    public event EventHandler? Changed;

    public Guid? SelectedPresetId { get; private set; }

    public Guid? SelectedPlaceholderId { get; private set; }

    public Guid? SelectedActionId { get; private set; }

    /// <summary>
    /// What is in the search box: the three lists hold only what matches it.
    /// </summary>
    public string Search
    {
        get => _search;
        set
        {
            if (_search == value)
            {
                return;
            }

            _search = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    // A blank search, or one of spaces only, matches everything; case is ignored.
    private bool Matches(string text) =>
        _search.Trim() is var query && (query.Length == 0 || text.Contains(query, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// The chosen preset, placeholder or Command — whichever tab is showing. One
    /// selection, because the window shows one list and one editor.
    /// </summary>
    public Guid? SelectedId => Tab switch
    {
        GlobalsTab.Values => SelectedPresetId,
        GlobalsTab.Placeholders => SelectedPlaceholderId,
        _ => SelectedActionId,
    };

    public void Select(Guid? id)
    {
        // Selecting what is already selected returns early and raises no Changed.
        if (SelectedId == id)
        {
            return;
        }

        Choose(Tab, id);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Choose(GlobalsTab kind, Guid? id)
    {
        // Exactly one of the three ids is set after this; choosing on one tab clears the selection
        // on the other two. Show changes only the tab, so the tab just shown may have no
        // selection.
        SelectedPresetId = kind == GlobalsTab.Values ? id : null;
        SelectedPlaceholderId = kind == GlobalsTab.Placeholders ? id : null;
        SelectedActionId = kind == GlobalsTab.Automation ? id : null;
    }

    public void Show(GlobalsTab tab)
    {
        if (Tab == tab)
        {
            return;
        }

        Tab = tab;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Opens on the Values tab with its first preset — or on the Automation tab with
    /// <paramref name="actionId"/>'s Command, when one is given.
    /// </summary>
    public void Open(Guid? actionId = null)
    {
        // Fresh from the store, not a cached copy from an earlier open.
        Reload();

        // The first preset is chosen even when a Command is given. The Automation branch then
        // replaces that choice, because Choose clears the preset id.
        Tab = GlobalsTab.Values;
        Choose(GlobalsTab.Values, Presets.FirstOrDefault()?.Id);

        if (actionId is { } id)
        {
            Tab = GlobalsTab.Automation;
            Choose(GlobalsTab.Automation, id);
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Drops the cached templates and the keys they use, so the next read comes
    /// from the store.
    /// </summary>
    public void Reload()
    {
        _library = null;
        _written = null;
    }

    // GLOBAL VALUES

    /// <summary>
    /// How many value presets are stored.
    /// </summary>
    public int PresetCount => _values.Presets.Count;

    /// <summary>
    /// How many global placeholders are stored.
    /// </summary>
    public int PlaceholderCount => _placeholders.Placeholders.Count;

    /// <summary>
    /// Counted from the library directly, without reading templates.
    /// </summary>
    public int ActionCount => _actions.Actions.Count;

    public IReadOnlyList<ValuePreset> Presets => [.. _values.Presets.Where(preset => Matches(preset.Name))];

    public ValuePreset? SelectedPreset
    {
        get
        {
            if (SelectedPresetId is not { } id)
            {
                return null;
            }

            return _values.Presets.FirstOrDefault(preset => preset.Id == id);
        }
    }

    public ValuePreset AddPreset()
    {
        // Templates may declare no keys. A new preset then starts with one empty "client" row, so
        // it is never created empty.
        var key = KnownPlaceholderKeys.FirstOrDefault() ?? "client";
        var preset = _values.AddPreset(
            UniquePresetName("New Preset"),
            new Dictionary<string, string>(StringComparer.Ordinal) { [key] = string.Empty });
        return Selected(preset)!;
    }

    public ValuePreset? DuplicatePreset(Guid id)
    {
        var source = _values.Presets.FirstOrDefault(preset => preset.Id == id);
        if (source is null)
        {
            return null;
        }

        return Selected(_values.AddPreset(
            UniquePresetName(source.Name + " Copy"),
            new Dictionary<string, string>(source.Values, StringComparer.Ordinal)));
    }
    
    private ValuePreset? Selected (ValuePreset? created)
    {
        // A null result selects nothing but still raises Changed.
        if (created is not null)
        {
            Choose(GlobalsTab.Values, created.Id);
        }

        Changed?.Invoke(this, EventArgs.Empty);
        return created;
    }

    /// <summary>
    /// Takes the rows as written; keys are trimmed and empty ones dropped. An empty
    /// name keeps the preset's current name.
    /// </summary>
    public bool UpdatePreset(
        Guid id,
        string name,
        IEnumerable<KeyValuePair<string, string>> rows)
    {
        var preset = _values.Presets.FirstOrDefault(preset => preset.Id == id);
        if (preset is null)
        {
            return false;
        }

        var trimmed = name.Trim();
        // An all-blank name keeps the stored name, but the rows always replace the stored values.
        var updated = _values.Update(id, trimmed.Length == 0 ? preset.Name : trimmed, PresetValues(rows));
        Changed?.Invoke(this, EventArgs.Empty);
        return updated;
    }

    public static Dictionary<string, string> PresetValues(IEnumerable<KeyValuePair<string, string>> rows)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in rows)
        {
            var trimmed = key.Trim();
            if (trimmed.Length > 0)
            {
                // Rows whose keys trim to the same text collapse, and the later one wins. With " a
                // "=1 then "a"=2, the result is a=2.
                values[trimmed] = value;
            }
        }

        return values;
    }

    public bool RemovePreset(Guid id)
    {
        // Clearing the id first is what makes the next step pick a neighbour. Removing the
        // selected preset moves the selection to the first remaining one, or to null when none
        // remain.
        if (SelectedPresetId == id)
        {
            SelectedPresetId = null;
        }

        var removed = _values.Remove(id);
        // This also runs when the selection is on another tab. The preset id is then null, so the
        // first preset is chosen and the placeholder and Command selections are cleared.
        if (SelectedPresetId is null)
        {
            Choose(GlobalsTab.Values, _values.Presets.FirstOrDefault()?.Id);
        }

        Changed?.Invoke(this, EventArgs.Empty);
        return removed;
    }

    private string UniquePresetName(string startingFrom)
    {
        var presets = _values.Presets;
        var candidate = startingFrom;
        // Copies are numbered from 2: "New Preset", then "New Preset 2", then "New Preset 3".
        // Names are compared case-insensitively, so "new preset" also counts as taken.
        var number = 2;
        while (presets.Any(preset => string.Equals(preset.Name, candidate, StringComparison.OrdinalIgnoreCase)))
        {
            candidate = $"{startingFrom} {number}";
            number++;
        }

        return candidate;
    }

    /// <summary>
    /// The non-empty values of a preset in key order, joined.
    /// </summary>
    public static string ValueSummary(ValuePreset preset) =>
        string.Join(" · ", preset.Values.Keys
            .Order(StringComparer.Ordinal)
            .Select(key => preset.Values[key])
            .Where(value => value.Length > 0));

    /// <summary>
    /// Every placeholder key the templates declare, built-ins left out, sorted.
    /// </summary>
    public IReadOnlyList<string> KnownPlaceholderKeys =>
        Library
            .SelectMany(template => template.Variables)
            .Select(variable => variable.Key)
            .Where(key => !BuiltInVariables.IsBuiltIn(key))
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// The known keys not already among the given rows.
    /// </summary>
    public IReadOnlyList<string> UnusedKnownKeys(IEnumerable<string> rowKeys)
    {
        // Row keys are trimmed here as PresetValues trims them, so " client " counts as using
        // "client".
        var used = rowKeys.Select(key => key.Trim()).ToHashSet(StringComparer.Ordinal);
        return KnownPlaceholderKeys.Where(key => !used.Contains(key)).ToList();
    }

    /// <summary>
    /// Every template whose tree uses any of <paramref name="keys"/>. An empty set
    /// names no template at all.
    /// </summary>
    public IReadOnlyList<Template> TemplatesFilledBy(IEnumerable<string> keys)
    {
        var wanted = keys.ToHashSet(StringComparer.Ordinal);
        // With no keys, no template can match, so the library is not read.
        if (wanted.Count == 0)
        {
            return [];
        }

        return Library
            .Where(template => TemplateTree.AllVariables(template, Find)
                .Any(variable => wanted.Contains(variable.Key)))
            .ToList();
    }

    /// <summary>
    /// Passed through from the value store; this model keeps no state for it.
    /// </summary>
    public bool IsRemembering => _values.IsRemembering;

    public bool HasRememberedValues => _values.HasRememberedValues;

    public void ClearRemembered()
    {
        // Changed is raised so views can refresh HasRememberedValues.
        _values.ClearRemembered();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    // GLOBAL PLACEHOLDERS

    /// <summary>
    /// The library's placeholders, each with how many templates use its key.
    /// </summary>
    public IReadOnlyList<GlobalPlaceholderRow> Placeholders =>
        _placeholders.Placeholders
            .Where(placeholder => Matches(placeholder.Label) || Matches(placeholder.Key))
            .Select(placeholder => new GlobalPlaceholderRow(placeholder, TemplatesWriting(placeholder.Key).Count))
            .ToList();

    public TemplateVariable? SelectedPlaceholder
    {
        get
        {
            if (SelectedPlaceholderId is not { } id)
            {
                return null;
            }

            return _placeholders.Placeholders.FirstOrDefault(placeholder => placeholder.Id == id);
        }
    }

    public TemplateVariable? AddPlaceholder() =>
        Selected(new TemplateVariable
        {
            Id = Guid.NewGuid(),
            Key = _placeholders.AvailableKey("global"),
            Label = "New Placeholder",
            DefaultValue = string.Empty,
            Type = VariableType.Text,
            SortOrder = _placeholders.Placeholders.Count,
        });

    public TemplateVariable? DuplicatePlaceholder(Guid id)
    {
        var library = _placeholders.Placeholders;
        var source = library.FirstOrDefault(placeholder => placeholder.Id == id);
        if (source is null)
        {
            return null;
        }

        var copy = source.Duplicated(
            _placeholders.AvailableKey(source.Key + "_copy"),
            source.Label.Length == 0 ? string.Empty : source.Label + " Copy",
            library.Count);
        return Selected(copy);
    }
    
    private TemplateVariable? Selected(TemplateVariable added)
    {
        // The key is checked before Add, so a taken key adds nothing. The caller then gets null,
        // and Changed is still raised.
        var addable = _placeholders.IsKeyAvailable(added.Key)
                      && _placeholders.Add(added);
        
        if (addable)
        {
            Choose(GlobalsTab.Placeholders, added.Id);
        }

        Changed?.Invoke(this, EventArgs.Empty);
        return addable ? added : null;
    }
    

    public bool UpdatePlaceholder(Guid id, Action<TemplateVariable> change)
    {
        var placeholder = _placeholders.Placeholders.FirstOrDefault(placeholder => placeholder.Id == id);
        if (placeholder is null)
        {
            return false;
        }

        // The callback edits the stored object in place. The key is trimmed afterwards, so
        // whatever the callback sets is normalized before UpdateById.
        change(placeholder);
        placeholder.Key = placeholder.Key.Trim();

        var stored = _placeholders.UpdateById(placeholder);
        Changed?.Invoke(this, EventArgs.Empty);
        return stored;
    }

    public bool RemovePlaceholder(Guid id)
    {
        var placeholder = _placeholders.Placeholders.FirstOrDefault(placeholder => placeholder.Id == id);
        if (placeholder is null)
        {
            return false;
        }

        if (SelectedPlaceholderId == id)
        {
            SelectedPlaceholderId = null;
        }

        // Removal goes by key, so the placeholder is looked up by id first to get it. Unlike
        // presets, no other placeholder is selected afterwards.
        var removed = _placeholders.Remove(placeholder.Key);
        Changed?.Invoke(this, EventArgs.Empty);
        return removed;
    }

    private Template? Find(Guid id) => Library.FirstOrDefault(template => template.Id == id);

    /// <summary>
    /// Read from the store on first use after Reload and kept until the next Reload.
    /// </summary>
    private IReadOnlyList<Template> Library => _library ??= _templates.All();
  
    /// <summary>
    /// Templates that use <paramref name="key"/> as a placeholder, as the resolver
    /// reports it.
    /// </summary>
    public IReadOnlyList<Template> TemplatesWriting(string key)
    {
        // An empty key matches nothing and returns before the usage cache is built.
        if (key.Length == 0)
        {
            return [];
        }

        // Built once per cached library and dropped by Reload, so the resolver walks each template
        // only once between reloads. Find lets the resolver follow references to other templates
        // in the same cached list.
        _written ??= Library.ToDictionary(
            template => template.Id,
            template => _resolver.UsedPlaceholderKeys(template, Find));

        return Library.Where(template => _written[template.Id].Contains(key)).ToList();
    }

    // GLOBAL ACTIONS

    /// <summary>
    /// The library joined with how many templates use each Command, so the list can
    /// show the blast radius of a rename or a delete before it happens.
    /// </summary>
    public IReadOnlyList<GlobalActionRow> Actions =>
        _actions.Actions
            .Where(action => Matches(action.Name))
            .Select(action => new GlobalActionRow(action, TemplatesAttaching(action.Id).Count))
            .ToList();

    public ActionDefinition? SelectedAction
    {
        get
        {
            if (SelectedActionId is not { } id)
            {
                return null;
            }

            return _actions.ById(id);
        }
    }

    /// <summary>
    /// Adds an enabled action that runs after a deploy — a terminal command when
    /// <paramref name="commands"/> is set.
    /// </summary>
    public ActionDefinition AddAction(bool commands)
    {
        var type = ActionKinds.DefaultType(commands ? ActionKind.TerminalCommand : ActionKind.RevealInFinder);
        // Only a terminal command has a label to set; other action types keep their defaults.
        if (type is ActionType.TerminalCommandAction command)
        {
            command.Command.Label = "New Command";
        }

        return Selected(new ActionDefinition
        {
            Id = Guid.NewGuid(),
            Name = _actions.AvailableName("New Action"),
            ActionType = type,
            Enabled = true,
            Trigger = ActionTrigger.AfterDeploy,
        });
    }

    public ActionDefinition AddAction(ActionKind kind)
    {
        var action = ActionKinds.NewAction(kind);
        // The kind's default name is made unique, in the same way as names for the other add
        // paths.
        action.Name = _actions.AvailableName(action.Name);
        return Selected(action);
    }

    public ActionDefinition? DuplicateAction(Guid id)
    {
        var source = _actions.ById(id);
        if (source is null)
        {
            return null;
        }

        return Selected(source.Duplicated(_actions.AvailableName(source.Name + " Copy")));
    }

    /// <summary>
    /// The action is always selected and returned; nothing here checks what Add did.
    /// </summary>
    private ActionDefinition Selected(ActionDefinition added)
    {
        _actions.Add(added);
        Choose(GlobalsTab.Automation, added.Id);
        Changed?.Invoke(this, EventArgs.Empty);
        return added;
    }

    public bool UpdateAction(Guid id, Action<ActionDefinition> change)
    {
        var action = _actions.ById(id);
        if (action is null)
        {
            return false;
        }

        // The callback edits the stored definition in place before Update is called.
        change(action);

        var stored = _actions.Update(action);
        Changed?.Invoke(this, EventArgs.Empty);
        return stored;
    }

    public bool RemoveAction(Guid id)
    {
        // Unlike presets, removing the selected Command leaves nothing selected.
        if (SelectedActionId == id)
        {
            SelectedActionId = null;
        }

        var removed = _actions.Remove(id);
        Changed?.Invoke(this, EventArgs.Empty);
        return removed;
    }

    /// <summary>
    /// Every template whose nodes run this Command, not counting a template that
    /// holds it in its own list.
    /// </summary>
    public IReadOnlyList<Template> TemplatesAttaching(Guid id)
    {
        return Library
            .Where(template =>
                !template.ActionDefinitions.Any(own => own.Id == id)
                && template.NodeActions.Any(node => node.ActionDefinitionId == id))
            .ToList();
    }
    
    /// <summary>
    /// The names of the templates a selection reaches. Empty when nothing is
    /// selected.
    /// </summary>
    public IReadOnlyList<string> SelectionTemplates => Tab switch
    {
        GlobalsTab.Values => SelectedPreset is { } preset
            ? TemplatesFilledBy(preset.Values.Keys).Select(template => template.Name).ToList()
            : [],
        GlobalsTab.Placeholders => SelectedPlaceholder is { } placeholder
            ? TemplatesWriting(placeholder.Key).Select(template => template.Name).ToList()
            : [],
        _ => SelectedAction is { } action
            ? TemplatesAttaching(action.Id).Select(template => template.Name).ToList()
            : [],
    };
    
    /// <summary>
    /// The usage line for the selection — null when nothing is selected.
    /// </summary>
    public string? SelectionUsage => Tab switch
    {
        GlobalsTab.Values => SelectedPreset is { } preset
            ? GlobalsWords.PresetUsage(preset.Name, TemplatesFilledBy(preset.Values.Keys).Count)
            : null,
        GlobalsTab.Placeholders => SelectedPlaceholder is { } placeholder
            ? GlobalsWords.PlaceholderUsage(placeholder.Key, TemplatesWriting(placeholder.Key).Count)
            : null,
        _ => SelectedAction is { } action
            ? GlobalsWords.ActionUsage(TemplatesAttaching(action.Id).Count)
            : null,
    };
}

/// <summary>The three families Globals shows, in the tab bar's order: a tab's index is its value.</summary>
public enum GlobalsTab
{
    Values,
    Placeholders,
    Automation
}
