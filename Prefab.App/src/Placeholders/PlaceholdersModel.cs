using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Placeholders;

/// <summary>The model behind the Placeholders surface: a template's own placeholders, the built-ins
/// and the globals, filtered by one search box, with where each key is used and what is wrong with
/// it. <see cref="PlaceholdersModel.HasProblem"/> reports a key that fails its check, or a condition
/// that names no variable controlling it.</summary>
public sealed class PlaceholdersModel(
    Template template,
    IVariableResolver resolver,
    Func<Guid, Template?> provider,
    IReadOnlyList<TemplateVariable> globals)
{
    /// <summary>What is in the search box. What the pane calls Clear is <see cref="Search"/>'s
    /// empty string.</summary>
    private string _search = string.Empty;

    /// <summary>Every distinct placeholder the template uses, found once per model and reused
    /// rather than walked again on every keystroke.</summary>
    private IReadOnlyDictionary<string, IReadOnlyList<PlaceholderUsage>>? _usages;

    /// <summary>The template whose placeholders this model describes.</summary>
    public Template Template { get; } = template;

    /// <summary>The resolver, asked for usages when it can supply them.</summary>
    public IVariableResolver Resolver { get; } = resolver;

    /// <summary>The saved global placeholders.</summary>
    public IReadOnlyList<TemplateVariable> GlobalPlaceholders { get; } = globals;

    /// <summary>Finds another template by id.</summary>
    public Func<Guid, Template?> Provider { get; } = provider;

    /// <summary>Raised when what is selected or searched for changes. Raised on an edit too, since
    /// the wording view describes what it is showing and an edit to it is not invisible.</summary>
    public event EventHandler? Changed;
    /// <summary>What the wording view was pointed at. Unselected until someone says otherwise (see
    /// <see cref="Select"/>).</summary>
    public Guid? SelectedId { get; private set; }

    /// <summary>The variable the wording view describes, or <c>null</c> while nothing is selected.
    /// Looked up by id rather than held: it is the template's own object and rows are added and
    /// removed around it.</summary>
    public TemplateVariable? Selected =>
        SelectedId is { } id ? Template.Variables.FirstOrDefault(variable => variable.Id == id) : null;

    /// <summary>Points the pane at a variable, or at nothing. Raises <see cref="Changed"/> only when
    /// something actually moves.</summary>
    public void Select(Guid? id)
    {
        // Re-selecting the same id is silent, so listeners never refresh for a non-move.
        if (SelectedId == id) return;
        SelectedId = id;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Raised when the template is edited, as distinct from a new selection. A switch to
    /// another placeholder is not an edit, and must not cost someone their saved state.</summary>
    public event EventHandler? Edited;

    // ===================================================================================
    // The filter.
    // ===================================================================================

    /// <summary>The filter box. It searches every list at once, Own and Built-ins and Globals,
    /// and clearing it shows them all again.</summary>
    public string Search { get => _search; set
    {
        // Setting the same text again raises nothing.
        if (_search == value) return;
        _search = value;
        Changed?.Invoke(this, EventArgs.Empty);
    } }

    /// <summary>Where the template uses each key, found once across every part of the template
    /// and reused afterwards.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<PlaceholderUsage>> Usages =>
        _usages ??= Resolver is VariableResolver access
            ? access.PlaceholderUsages(Template.RootNodes)
            : PlaceholderUsage.Scan(Template.RootNodes, null);

    /// <summary>Forgets the usages found so far, so the next read walks the tree again.</summary>
    public void Rescan() => _usages = null;

    /// <summary>Where one key is used, in the order the document has them, empty when nothing
    /// uses it.</summary>
    public IReadOnlyList<PlaceholderUsage> UsagesOf(string key) =>
        PlaceholderUsage.For(key, Usages);

    // ===================================================================================
    // The lists, each filtered by the search.
    // ===================================================================================

    /// <summary>The built-ins that match the filter, in their declared order.</summary>
    public IReadOnlyList<Core.Placeholders.BuiltInVariable> BuiltIns =>
    [
        .. Enum.GetValues<Core.Placeholders.BuiltInVariable>().Where(builtIn =>
            Matches(BuiltInVariables.DisplayName(builtIn)) || Matches(BuiltInVariables.Placeholder(builtIn)))
    ];

    /// <summary>The template's own placeholders that match the filter, in <see cref="TemplateVariable.SortOrder"/>
    /// order.</summary>
    public IReadOnlyList<TemplateVariable> Own => [.. Sorted.Where(variable => Matches(variable.Label) || Matches(variable.Key))];

    /// <summary>The template's variables in the order the rows are shown, which the Move buttons and a
    /// row's own index both need.</summary>
    private IEnumerable<TemplateVariable> Sorted => Template.Variables.OrderBy(variable => variable.SortOrder);

    /// <summary>Whether the variable's key fails its check, or its condition names no variable
    /// that controls it.</summary>
    public bool HasProblem(TemplateVariable variable) =>
        PlaceholderKeyCheck.Problem(variable, Template.Variables)  is not null
        || (variable.ShowWhen is { } condition && PlaceholderWording.Controller(condition, Template.Variables) is null);

    /// <summary>The keys the template uses that no variable, global or built-in defines, matching
    /// the filter, in ordinal order.</summary>
    public IReadOnlyList<string> Suggestions
    {
        get
        {
            // Locals and globals are compared by normalised key, the same form the usage keys are
            // matched in, so a key written in other braces still counts as defined. Built-in keys
            // are added as they stand.
            var defined = (Template.Variables.Select(v => PlaceholderPattern.NormalisedKey(v.Key))
                .Concat(GlobalPlaceholders.Select(g => PlaceholderPattern.NormalisedKey(g.Key))))
                .Concat(Core.Placeholders.BuiltInVariables.Keys)
                .ToHashSet(StringComparer.Ordinal);

            // Ordinal order keeps the suggestions stable regardless of the current culture.
            return
            [
                .. Usages.Keys.Where(key => !defined.Contains(key)).Where(Matches)
                    .Order(StringComparer.Ordinal),
            ];
        }
    }

    /// <summary>The globals that match the filter, with their state: defined by this template too,
    /// in use without a definition, or not in use at all. Empty when there are no globals.</summary>
    public IReadOnlyList<GlobalEntry> Globals
    {
        get
        {
            // With no globals there is nothing to classify, so the usage walk is skipped.
            if (GlobalPlaceholders.Count == 0) return [];
            
            var defined = Template.Variables
                .Select(variable => PlaceholderPattern.NormalisedKey(variable.Key))
                .ToHashSet(StringComparer.Ordinal);
            
            return
            [
                .. GlobalPlaceholders.Where(global => Matches(global.Label) || Matches(global.Key)).Select(global =>
                {
                    var key = PlaceholderPattern.NormalisedKey(global.Key);
                    // The count uses the global's key as written; UsagesOf is left to match it
                    // against the usages.
                    var used = UsagesOf(global.Key).Count;

                    // A local definition takes precedence: a global the template also defines is
                    // Overridden however often it is used. Otherwise any use at all makes it
                    // InUse.
                    return new GlobalEntry(global, defined.Contains(key) ? GlobalStatus.Overridden
                        : used > 0 ? GlobalStatus.InUse : GlobalStatus.Unused, used);
                })
            ];
        }
    }

    // ===================================================================================
    // Editing the list.
    // ===================================================================================

    /// <summary>One past the greatest existing order, or 0 for a template with no variables.</summary>
    private int NextSortOrder => Template.Variables.Count == 0 ? 0 : Template.Variables.Max(variable => variable.SortOrder) + 1;

    /// <summary>Whether adding <paramref name="key"/> would land on one that is already there. Keys
    /// are matched without regard to which braces they are written in.</summary>
    private bool IsTaken(string key)
    {
        var normalised = PlaceholderPattern.NormalisedKey(key);
        return Template.Variables.Any(variable => PlaceholderPattern.NormalisedKey(variable.Key) == normalised);
    }

    /// <summary>The row that was added, at the end under the next free order, or <c>null</c> when
    /// the key is empty or would duplicate one already there. The key is trimmed and then used
    /// exactly as typed; only the label is made readable.</summary>
    public TemplateVariable? Add(string key, string? label = null)
    {
        var trimmed = key.Trim();
        // An empty or whitespace-only key is refused, as is one that matches an existing key once
        // normalised; either way nothing is added and no event is raised.
        if (trimmed.Length == 0 || IsTaken(trimmed)) return null;

        var variable = new TemplateVariable
        {
            Id = Guid.NewGuid(),
            Key = trimmed,
            Label = label ?? Titled(trimmed),
            DefaultValue = string.Empty,
            Type = VariableType.Text,
            SortOrder = NextSortOrder,
        };
        return Appended(variable);
    }

    /// <summary>Defines a key as a text placeholder, or as the type its name suggests. An Address
    /// guessed from a key that does not say "address" asks only for the postcode.</summary>
    public TemplateVariable? Define(string key)
    {
        // When Add refuses the key, Define gives up too, before any type is guessed.
        if (Add(key) is not { } variable) return null;

        if (PlaceholderWording.GuessedType(variable.Key) is { } guessed and not VariableType.Text)
        {
            variable.Type = guessed;

            // A guessed Address whose key never says "address" (in ordinal, case-sensitive terms)
            // is narrowed to the postcode part alone; a key that does say it keeps whatever parts
            // the new row already had.
            if (guessed == VariableType.Address && !variable.Key.Contains("address", StringComparison.Ordinal))
                variable.AddressParts = ["postcode"];

            // Add has already announced the new row; this second announcement reports the type
            // change made after it, so listeners see the row as it finally stands.
            Announce();
        }

        return variable;
    }

    /// <summary>Adds the next free <c>placeholder_N</c>, titled "New Placeholder". The number rises
    /// past any of that shape already there, so two adds do not collide.</summary>
    public TemplateVariable? AddNew()
    {
        var existing = Template.Variables.Select(variable => variable.Key)
            .ToHashSet(StringComparer.Ordinal);

        // Numbering starts at 1 and takes the first free number, so with placeholder_1 and
        // placeholder_3 present the next is placeholder_2. The check here is ordinal on the raw
        // key, while Add checks normalised keys and returns null if this name collides that way.
        var number = 1;
        while (existing.Contains($"placeholder_{number}")) number++;

        return Add($"placeholder_{number}", "New Placeholder");
    }

    /// <summary>How one preset should read in the list - "already added" when the template has it,
    /// "in Globals" when it is a global, no note otherwise.</summary>
    public string? PresetNote(PlaceholderPreset preset)
    {
        // A preset the template already has is reported that way first, even if it is also a
        // global.
        if (IsTaken(preset.Key)) return "already added";

        var normalised = PlaceholderPattern.NormalisedKey(preset.Key);

        return GlobalPlaceholders.Any(global => PlaceholderPattern.NormalisedKey(global.Key) == normalised)
            ? "in Globals" : null;
    }

    /// <summary>The row a preset became, or <c>null</c> when the template already has its key.</summary>
    public TemplateVariable? AddPreset(PlaceholderPreset preset) =>
        IsTaken(preset.Key) ? null : Appended(preset.CreateVariable(NextSortOrder));

    /// <summary>A copy of one variable, keyed with "_copy" and labelled " (Copy)", last in the
    /// order; <c>null</c> when there is no such variable.</summary>
    public TemplateVariable? Duplicate(Guid id)
    {
        if (Template.Variables.FirstOrDefault(variable => variable.Id == id) is not { } original) return null;
        // The copy's key is not checked for a clash, so duplicating the same row twice gives two
        // rows keyed with "_copy".
        return Appended(original.Duplicated(original.Key + "_copy", original.Label + " (Copy)", NextSortOrder));
    }

    /// <summary>Places a local copy of one global's settings, at the key the global had. The
    /// global itself is left as it is.</summary>
    public TemplateVariable? DefineLocally(TemplateVariable @global)
    {
        // The global's own object stays untouched; the template gets a copy under the global's key
        // and label, placed last.
        if (IsTaken(@global.Key)) return null;
        return Appended(@global.Duplicated(@global.Key, @global.Label, NextSortOrder));
    }

    /// <summary>Moves a row up or down by a number of places, stopping at the ends.</summary>
    public bool Move(Guid id, int by)
    {
        var ordered = Sorted.ToList();
        var from = ordered.FindIndex(variable => variable.Id == id);
        if (from < 0) return false;

        // The target is clamped to the ends, so a step past the top or bottom becomes a move to
        // the first or last row; when that is the row's own place, MoveTo reports no move.
        return MoveTo(id, Math.Clamp(from + by, 0, ordered.Count - 1));
    }

    /// <summary>Puts a row at a position in the order and renumbers every row. A position out of
    /// range, or the row's own, is a non-move and returns <c>false</c>.</summary>
    public bool MoveTo(Guid id, int index)
    {
        var ordered = Sorted.ToList();
        var from = ordered.FindIndex(variable => variable.Id == id);

        if (from < 0 || index < 0 || index >= ordered.Count || index == from) return false;

        var row = ordered[from];
        ordered.RemoveAt(from);
        ordered.Insert(index, row);

        // Every row is renumbered 0, 1, 2... from its new position, so gaps or ties left by
        // earlier adds disappear. Moving the third of four rows to index 0 gives the orders 0 to 3
        // with that row first.
        for (var i = 0; i < ordered.Count; i++) ordered[i].SortOrder = i;

        // The list itself is rebuilt in the new order as well, so the stored sequence and
        // SortOrder agree afterwards.
        Template.Variables.Clear();
        Template.Variables.AddRange(ordered);
        Announce();
        return true;
    }

    /// <summary>Put a row where another one is, which is what dragging over it means.</summary>
    public bool MoveOnto(Guid id, Guid ontoId)
    {
        // The index is taken from the order as it stands before the move, so dropping onto a row
        // below puts the dragged row where that row was and shifts it up by one.
        var index = Sorted.ToList().FindIndex(variable => variable.Id == ontoId);
        return index >= 0 && MoveTo(id, index);
    }

    /// <summary>Whether a row has somewhere to go.</summary>
    public bool CanMove(Guid id, int by)
    {
        var ordered = Sorted.ToList();
        var at = ordered.FindIndex(variable => variable.Id == id);
        // Unlike Move, this does not clamp: a step that would run past either end counts as
        // nowhere to go, so a button for it can be disabled.
        return at >= 0 && at + by >= 0 && at + by < ordered.Count;
    }

    /// <summary>A rename: the key changes and nothing else does. Returns whether anything changed.</summary>
    public bool Rename(Guid id, string key)
    {
        var trimmed = key.Trim();
        if (trimmed.Length == 0) return false;
        if (Template.Variables.FirstOrDefault(variable => variable.Id == id) is not { } found) return false;
        // Typing the same key again is not a change and raises nothing.
        if (string.Equals(found.Key, trimmed, StringComparison.Ordinal)) return false;

        // The same-name check is deliberately not raised to normalised keys here as it is on
        // Add: renaming a key in place is the repair for getting the underscores right, and
        // blocking it would leave that impossible except by deleting and typing again.
        if (Template.Variables.Any(other => other.Id != id && string.Equals(other.Key, trimmed, StringComparison.Ordinal)))
            return false;

        found.Key = trimmed;
        Announce();
        return true;
    }

    /// <summary>Changes one variable through a caller-supplied edit, looked up by id, raising
    /// <see cref="Edited"/> once - the wording view's one channel for editing a placeholder.</summary>
    public bool Update(Guid id, Action<TemplateVariable> change)
    {
        if (Template.Variables.FirstOrDefault(variable => variable.Id == id) is not { } found) return false;

        // The edit runs on the template's own object, and the change is announced even when the
        // edit altered nothing.
        change(found);
        Announce();
        return true;
    }

    /// <summary>Takes the row out of the template. The only command that actually removes one.</summary>
    public bool Remove(Guid id)
    {
        // Every row with this id goes; if none matched, nothing is announced.
        if (Template.Variables.RemoveAll(variable => variable.Id == id) == 0) return false;

        Announce();
        return true;
    }

    /// <summary>What the wording view describes first when a template arrives: the first of its
    /// own in order, or <c>null</c> when it has none.</summary>
    public Guid? FirstId => Sorted.FirstOrDefault()?.Id;

    // ===================================================================================
    // Turning a key into words, without altering what is stored.
    // ===================================================================================

    /// <summary>"housing_benefit" told as "Housing Benefit": split on underscores, each word
    /// capitalised and the rest lower-cased.</summary>
    public static string Titled(string key) => string.Join(' ',
        key.Split('_', StringSplitOptions.RemoveEmptyEntries)
            .Select(word => char.ToUpperInvariant(word[0]) + word[1..].ToLowerInvariant()));

    /// <summary>
    /// The search is trimmed on every test, so surrounding spaces never narrow it, and an empty or
    /// blank search matches every text. Matching ignores case under the current culture.
    /// </summary>
    private bool Matches(string text)
    {
        var needle = _search.Trim();

        return needle.Length == 0 || text.Contains(needle, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>Adds the row at the end of the template's variables and announces that the
    /// template changed.</summary>
    private TemplateVariable Appended(TemplateVariable added)
    {
        Template.Variables.Add(added);
        Announce();
        return added;
    }

    /// <summary>Reports an edit: raises <see cref="Edited"/> once and then <see cref="Changed"/>
    /// once.</summary>
    private void Announce()
    {
        // Edited goes first so a listener keeping saved state hears of the edit before the view
        // refreshes through Changed.
        Edited?.Invoke(this, EventArgs.Empty);
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
