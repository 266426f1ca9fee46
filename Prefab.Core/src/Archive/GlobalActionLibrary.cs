using Prefab.Core.Deploy;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;

namespace Prefab.Core.Archive;

/// <summary>
/// The actions that every template can use, kept in one file for the whole
/// app.
/// </summary>
/// <remarks>
/// <para>
/// These are the same <see cref="ActionDefinition"/>s a template carries.
/// </para>
/// <para>
/// Where the same id is in both, the template's own wins.
/// </para>
/// </remarks>
public sealed class GlobalActionLibrary
{
    private readonly string _path;

    public GlobalActionLibrary(string? path = null)
    {
        _path = path ?? PrefabPaths.GlobalActionsFile;
    }

    public IReadOnlyList<ActionDefinition> Actions => Load();

    public ActionDefinition? ById(Guid id) => Load().FirstOrDefault(action => action.Id == id);

    /// <returns>False when that id is already taken, or the file cannot be read.</returns>
    public bool Add(ActionDefinition action)
    {
        if (LoadForChange() is not { } all)
        {
            return false;
        }

        if (all.Any(existing => existing.Id == action.Id))
        {
            return false;
        }

        all.Add(action);
        Save(all);
        return true;
    }

    /// <summary>
    /// Replaces the action with the same id.
    /// </summary>
    /// <returns>False when there is no such action, or the file cannot be read.</returns>
    public bool Update(ActionDefinition action)
    {
        if (LoadForChange() is not { } all)
        {
            return false;
        }

        var index = all.FindIndex(existing => existing.Id == action.Id);
        if (index < 0)
        {
            return false;
        }

        all[index] = action;
        Save(all);
        return true;
    }

    public bool Remove(Guid id)
    {
        if (LoadForChange() is not { } all)
        {
            return false;
        }

        if (all.RemoveAll(existing => existing.Id == id) == 0)
        {
            return false;
        }

        Save(all);
        return true;
    }

    public string AvailableName(string startingFrom)
    {
        var all = Load();
        var candidate = startingFrom;
        // Numbering starts at 2, so "Copy" is followed by "Copy 2", "Copy 3".
        var number = 2;
        // Names compare without case, unlike placeholder keys, so "Copy" and "copy" count as the
        // same.
        while (all.Any(existing => string.Equals(existing.Name, candidate, StringComparison.OrdinalIgnoreCase)))
        {
            candidate = $"{startingFrom} {number}";
            number++;
        }

        return candidate;
    }

    /// <summary>
    /// The actions in force for a template: the globals, overridden by any
    /// the template defines itself under the same id.
    /// </summary>
    public static IReadOnlyDictionary<Guid, ActionDefinition> Merged(IReadOnlyList<ActionDefinition> globals, IReadOnlyList<ActionDefinition> template)
    {
        var merged = new Dictionary<Guid, ActionDefinition>();
        foreach (var action in globals)
        {
            // A later duplicate id within the globals replaces an earlier one.
            merged[action.Id] = action;
        }

        foreach (var action in template)
        {
            // Added after the globals so that a template action with the same id overwrites the
            // global one.
            merged[action.Id] = action;
        }

        return merged;
    }

    /// <summary>The actions for reading; an unreadable or malformed file reads as empty.</summary>
    private List<ActionDefinition> Load() => LoadForChange() ?? [];

    /// <summary>
    /// The actions as a fresh list to change, or null when the file is there but cannot be read, so
    /// a change never overwrites what it could not read.
    /// </summary>
    private List<ActionDefinition>? LoadForChange()
    {
        if (!File.Exists(_path))
        {
            return [];
        }

        try
        {
            // Read in full on every call; nothing is cached between calls, so each call sees the
            // file as it is now.
            return PrefabJson.Read<List<ActionDefinition>>(File.ReadAllBytes(_path), PrefabJson.AppGroup);
        }
        catch (Exception exception) when (exception is IOException or System.Text.Json.JsonException)
        {
            PrefabLog.Write($"Could not read the global actions: {exception.Message}");
            return null;
        }
    }

    private void Save(List<ActionDefinition> actions)
    {
        // The folder may not exist yet on a first save.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllBytes(_path, PrefabJson.Write(actions, PrefabJson.AppGroup));
    }
}
