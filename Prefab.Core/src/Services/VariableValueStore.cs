using System.Text.Json;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.Core.Services;

/// <summary>
/// The values a person filled a template's prompt with last time, and the combinations
/// they have given a name - both kept in one file on this machine.
///
/// In this application rather than in the engine, for the same reason Settings is
/// there too: which fields count as remembered is a wish of the person using it, and
/// choosing defaults is what a <em>headless</em> engine must never do.
/// </summary>
public sealed class VariableValueStore
{
    /// <summary>Written rather than saved, because it means today whatever day the template runs - saving a date would be exactly the staleness forever.</summary>
    private const string TodaySentinel = "today";

    private readonly string _path;
    private readonly AppSettings _settings;
    private readonly Lock _gate = new();

    /// <summary>Whether the last Load could not read an existing file, so a save would overwrite it with an empty store.</summary>
    private bool _loadFailed;

    public VariableValueStore(string? path = null, AppSettings? settings = null)
    {
        _path = path ?? PrefabPaths.VariableValuesFile;
        // A store given its own path keeps its settings in a file beside that path; otherwise it
        // uses the default settings file.
        _settings = settings ?? (path is null
            ? new AppSettings()
            : new AppSettings(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)) ?? string.Empty, Path.GetFileName(PrefabPaths.SettingsFile))));
    }

    /// <summary>Oldest first, which is also the order they appear in.</summary>
    public IReadOnlyList<ValuePreset> Presets
    {
        get
        {
            lock (_gate)
            {
                // Copied, so the caller walking the list is not walking it while another save
                // rewrites the object underneath them.
                return Load().Presets.ToArray();
            }
        }
    }

    /// <summary>
    /// Whether remembering is on at all - the one switch. Turning it off also forgets
    /// every template's remembered values.
    /// </summary>
    public bool IsRemembering
    {
        get => _settings.Current.RemembersPromptValues;
        set
        {
            // The switch is saved before the values are cleared, so a failure while clearing still
            // leaves remembering turned off.
            _settings.Update((current) => current.RemembersPromptValues = value);

            // Nothing recorded while this is off, because it plainly is not wanted - and
            // remembering again later should not resurface choices made in a long-ago
            // session.
            if (!value)
            {
                this.ClearRemembered();
            }
        }
    }

    /// <summary>
    /// Whether one prompt answer would be recorded at all. Both the machine-wide switch
    /// and the template's and variable's own choices count, and built-ins never are.
    /// </summary>
    public bool Remembers(TemplateVariable variable, Template template)
    {
        return this.IsRemembering && Allows(variable, template);
    }

    private static bool Allows(TemplateVariable variable, Template template)
    {
        // Compared with false, so null means "not decided" and allows remembering; only an
        // explicit false opts out.
        if (template.RemembersValues == false)
        {
            return false;
        }

        if (variable.RemembersValue == false)
        {
            return false;
        }

        return !BuiltInVariables.IsBuiltIn(variable.Key);
    }

    /// <summary>
    /// What each of a template's variables ended up holding last time it ran, keyed by
    /// variable key. Empty when nothing is remembered.
    /// </summary>
    public IReadOnlyDictionary<string, string> LastValues(Guid templateId)
    {
        lock (_gate)
        {
            // An empty dictionary rather than null, so callers can look a key up without checking
            // first.
            return Load().Remembered.GetValueOrDefault(Key(templateId)) ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// What this field should be filled with when its prompt opens.
    ///
    /// Remembering and defaults are deliberately separate worlds: what was typed last
    /// time is a wish, and a default is the template author's answer to a question they
    /// cannot ask. The memory wins because a person who filled a ticket number in by
    /// hand is telling us something the author could not have known.
    /// </summary>
    public string SuggestedValue(TemplateVariable variable, Template template)
    {
        if (this.Remembers(variable, template))
        {
            var remembered = this.LastValues(template.Id).GetValueOrDefault(variable.Key);

            // "today" stands for today, not for the day it was typed - remembering
            // 2025-03-01 would show a stale date forever after.
            if (!string.IsNullOrEmpty(remembered) &&
                !(variable.Type == VariableType.Date && string.Equals(remembered, TodaySentinel, StringComparison.OrdinalIgnoreCase)))
            {
                return remembered;
            }
        }

        // Reached when remembering is off, nothing was stored, or a stored date is the sentinel.
        return variable.DefaultValue;
    }

    /// <summary>
    /// Records the values a person actually ran a template with, keeping only non-empty
    /// answers to the template's own variables that may be remembered. Everything else
    /// handed over when the run started (built-ins, the person's name) is ignored.
    ///
    /// Nothing recorded at all clears what was remembered: a prompt that ended up with
    /// nothing usable in it leaves nothing behind.
    /// </summary>
    public void Remember(
        IReadOnlyDictionary<string, string> values,
        Template template,
        IEnumerable<TemplateVariable> variables)
    {
        var isRemembering = this.IsRemembering;
        // The machine-wide switch is read once, so the whole run is filtered against one value.
        var rememberableKeys = variables.Where((variable) => isRemembering && Allows(variable, template)).Select((variable) => variable.Key).ToHashSet(StringComparer.Ordinal);

        // Keys that are not this template's rememberable variables are dropped, and so are empty
        // answers.
        var sanitized = values
            .Where((pair) => rememberableKeys.Contains(pair.Key) && pair.Value.Length > 0)
            .ToDictionary((pair) => pair.Key, (pair) => pair.Value, StringComparer.Ordinal);

        lock (_gate)
        {
            var current = Load();
            if (sanitized.Count == 0)
            {
                // When nothing was stored for the template, there is nothing to forget and no file
                // write happens.
                if (!current.Remembered.Remove(Key(template.Id)))
                {
                    return;
                }
            }
            else
            {
                // The template's entry is replaced as a whole, so a variable left empty this time
                // loses its old value.
                current.Remembered[Key(template.Id)] = sanitized;
            }

            Save(current);
        }
    }

    /// <summary>
    /// Whether there is anything remembered for one template - what gates the "forget
    /// these values" command, which would otherwise be offered where it does nothing.
    /// </summary>
    public bool HasRemembered(Guid templateId)
    {
        lock (_gate)
        {
            var values = Load().Remembered.GetValueOrDefault(Key(templateId));
            return values is not null && values.Count > 0;
        }
    }

    /// <summary>Forgets one template's remembered values without touching any other template's.</summary>
    public void Forget(Guid templateId)
    {
        lock (_gate)
        {
            var current = Load();
            if (!current.Remembered.Remove(Key(templateId)))
            {
                return;
            }

            Save(current);
        }
    }

    /// <summary>Whether there is anything at all to forget.</summary>
    public bool HasRememberedValues
    {
        get
        {
            lock (_gate)
            {
                return Load().Remembered.Count > 0;
            }
        }
    }

    /// <summary>
    /// Forgets every template's remembered values but <b>no</b> named combination: presets
    /// are the machine's own collection of answers, not something any template offered, and
    /// clearing it away as well is the kind of surprise this command exists to avoid.
    /// </summary>
    public void ClearRemembered()
    {
        lock (_gate)
        {
            var current = Load();
            current.Remembered.Clear();
            Save(current);
        }
    }

    /// <summary>
    /// The same upper-case "D" form as the template file names, so keys match whichever way a Guid
    /// is formatted.
    /// </summary>
    private static string Key(Guid templateId) => templateId.ToString("D").ToUpperInvariant();

    public ValuePreset? Named(string name)
    {
        lock (_gate)
        {
            // An exact, case-sensitive match, while AddPreset matches names ignoring case.
            return Load().Presets.FirstOrDefault((preset) => preset.Name == name);
        }
    }

    /// <summary>
    /// Keeps a named combination <b>as given</b>, less any built-in values: rendering a
    /// "today" would file tomorrow's letters under yesterday's date the next time the preset
    /// is used. Returns the preset it stored, or <see langword="null"/> for an empty name.
    /// </summary>
    public ValuePreset? AddPreset(string name, IReadOnlyDictionary<string, string> values)
    {
        var trimmed = name.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }

        // Built-ins are dropped from the saved values.
        var kept = values
            .Where((pair) => !BuiltInVariables.IsBuiltIn(pair.Key))
            .ToDictionary((pair) => pair.Key, (pair) => pair.Value, StringComparer.Ordinal);

        lock (_gate)
        {
            var current = Load();

            // Saving under an existing name replaces it rather than appending a second one:
            // a person who gives two combinations the same name is asking for one of them,
            // and what it holds is whatever they typed this time.
            if (current.Presets.FirstOrDefault((preset) => string.Equals(preset.Name, trimmed, StringComparison.OrdinalIgnoreCase)) is { } existing)
            {
                // A replaced preset keeps its id, position and the casing of its first name; only
                // its values change.
                existing.Values = kept;
                this.Save(current);
                return existing;
            }

            var preset = new ValuePreset
            {
                Id = Guid.NewGuid(),
                Name = trimmed,
                Values = kept,
            };

            current.Presets.Add(preset);
            this.Save(current);
            return preset;
        }
    }

    /// <summary>
    /// Replaces a saved combination's name and values. Returns false when there is no such
    /// preset, which a caller reports rather than recreating one the person deleted.
    /// </summary>
    public bool Update(Guid id, string name, IReadOnlyDictionary<string, string> values)
    {
        var trimmed = name.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return false;
        }

        lock (_gate)
        {
            var current = this.Load();
            if (current.Presets.FirstOrDefault((preset) => preset.Id == id) is not { } preset)
            {
                return false;
            }

            preset.Name = trimmed;
            // Built-ins are stripped here as they are in AddPreset, so no preset ever stores one.
            preset.Values = values
                .Where((pair) => !BuiltInVariables.IsBuiltIn(pair.Key))
                .ToDictionary((pair) => pair.Key, (pair) => pair.Value, StringComparer.Ordinal);
            this.Save(current);
            return true;
        }
    }

    /// <summary>Whether there was anything stored under that id.</summary>
    public bool Remove(Guid id)
    {
        lock (_gate)
        {
            var current = this.Load();
            // RemoveAll reports how many presets had that id; zero means nothing changed and
            // nothing is written.
            if (current.Presets.RemoveAll((preset) => preset.Id == id) == 0)
            {
                return false;
            }

            this.Save(current);
            return true;
        }
    }

    /// <summary>
    /// Nothing yet, or not readable - an empty answer, not an error: the store is only
    /// an aid, and people can still type everything by hand.
    /// </summary>
    private VariableValuesFile Load()
    {
        _loadFailed = false;
        try
        {
            if (File.Exists(_path))
            {
                return PrefabJson.Read<VariableValuesFile>(File.ReadAllBytes(_path), PrefabJson.AppGroup);
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            _loadFailed = true;
            PrefabLog.Write($"Could not read the remembered values: {error.Message}");
        }

        // Both collections are created empty, so callers can add to them without null checks.
        // Remembered uses ordinal keys to match Key.
        return new VariableValuesFile { Remembered = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal), Presets = [] };
    }

    private void Save(VariableValuesFile file)
    {
        if (_loadFailed)
        {
            PrefabLog.Write("Not saving the remembered values, because the existing file could not be read.");
            return;
        }

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

            var scratch = _path + ".writing";
            File.WriteAllBytes(scratch, PrefabJson.Write(file, PrefabJson.AppGroup));
            // The scratch file is moved over the real one, so an interrupted write never replaces
            // the last good file.
            File.Move(scratch, _path, overwrite: true);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not save the remembered values: {error.Message}");
        }
    }
}
