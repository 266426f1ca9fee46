using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.Core.Archive;

/// <summary>
/// The placeholders that every template can use, kept in one file for the
/// whole app.
/// </summary>
/// <remarks>
/// Only their definitions live here. What she typed for one in a particular
/// template is still that template's own business, in
/// <see cref="TemplateVariable.Default"/>.
/// </remarks>
public sealed class GlobalPlaceholderLibrary
{
    private readonly string _path;

    public GlobalPlaceholderLibrary(string? path = null)
    {
        _path = path ?? PrefabPaths.GlobalPlaceholdersFile;
    }

    public IReadOnlyList<TemplateVariable> Placeholders => Load();

    /// <summary>
    /// Keys match by exact spelling, so "Year" does not find "year".
    /// </summary>
    public TemplateVariable? ForKey(string key) => Load().FirstOrDefault(placeholder => string.Equals(placeholder.Key, key, StringComparison.Ordinal));

    /// <returns>False when that key is already taken, or the file cannot be read.</returns>
    public bool Add(TemplateVariable placeholder)
    {
        if (LoadForChange() is not { } all)
        {
            return false;
        }

        if (all.Any(existing => string.Equals(existing.Key, placeholder.Key, StringComparison.Ordinal)))
        {
            return false;
        }

        all.Add(placeholder);
        Save(all);
        return true;
    }

    /// <summary>
    /// Replaces the placeholder with the same key.
    /// </summary>
    /// <returns>False when there is no such placeholder, or the file cannot be read.</returns>
    public bool Update(TemplateVariable placeholder)
    {
        // LoadForChange returns a fresh list from disk each call, so changing it in place touches
        // nothing until Save.
        if (LoadForChange() is not { } all)
        {
            return false;
        }

        var index = all.FindIndex(existing => string.Equals(existing.Key, placeholder.Key, StringComparison.Ordinal));
        if (index < 0)
        {
            return false;
        }

        all[index] = placeholder;
        Save(all);
        return true;
    }

    /// <summary>
    /// Replaces the placeholder with the same id, which is how a changed
    /// key is to be told.
    /// </summary>
    /// <returns>
    /// False when there is no such placeholder, the new key is taken, or the file cannot be read.
    /// </returns>
    public bool UpdateById(TemplateVariable placeholder)
    {
        if (LoadForChange() is not { } all)
        {
            return false;
        }

        var index = all.FindIndex(existing => existing.Id == placeholder.Id);
        // The placeholder's own id is excluded, so keeping the same key while changing other
        // fields is allowed.
        if (index < 0 || !IsKeyAvailable(all, placeholder.Key, placeholder.Id))
        {
            return false;
        }

        all[index] = placeholder;
        Save(all);
        return true;
    }

    /// <summary>
    /// Whether `key` is free to use: not built in, not blank, and with no
    /// other placeholder of the same exact spelling. Keys are
    /// case-sensitive, so `Year` and `year` can both exist.
    /// </summary>
    public bool IsKeyAvailable(string key, Guid? excluding = null) => IsKeyAvailable(Load(), key, excluding);

    private static bool IsKeyAvailable(List<TemplateVariable> all, string key, Guid? excluding)
    {
        // Only spaces are trimmed, not tabs or other whitespace; "  Year " is checked as "Year".
        var trimmed = key.Trim(' ');
        if (trimmed.Length == 0 || BuiltInVariables.IsBuiltIn(trimmed))
        {
            return false;
        }

        // Compares existing keys against the trimmed key, so a stored key with surrounding spaces
        // is not seen as taken.
        return !all.Any(existing => string.Equals(existing.Key, trimmed, StringComparison.Ordinal) && existing.Id != excluding);
    }

    /// <summary>
    /// The first key <paramref name="startingFrom"/> leaves free, which is
    /// what 'new placeholder' pre-fills rather than colliding.
    /// </summary>
    public string AvailableKey(string startingFrom = "global")
    {
        var all = Load();
        var candidate = startingFrom;
        // The first collision jumps straight to "_2", so "global" is followed by "global_2",
        // "global_3", and so on, never "global_1".
        var number = 1;
        while (!IsKeyAvailable(all, candidate, null))
        {
            number++;
            candidate = startingFrom + "_" + number;
        }
        return candidate;
    }

    public bool Remove(string key)
    {
        if (LoadForChange() is not { } all)
        {
            return false;
        }

        // RemoveAll drops every entry with that key, and the file is only rewritten when at least
        // one went.
        if (all.RemoveAll(existing => string.Equals(existing.Key, key, StringComparison.Ordinal)) == 0)
        {
            return false;
        }

        Save(all);
        return true;
    }

    /// <summary>The placeholders for reading; an unreadable or malformed file reads as empty.</summary>
    private List<TemplateVariable> Load() => LoadForChange() ?? [];

    /// <summary>
    /// The placeholders as a fresh list to change, or null when the file is there but cannot be
    /// read, so a change never overwrites what it could not read.
    /// </summary>
    private List<TemplateVariable>? LoadForChange()
    {
        if (!File.Exists(_path))
        {
            // A missing file is an empty library, not an error; the first Save creates it.
            return [];
        }

        try
        {
            return PrefabJson.Read<List<TemplateVariable>>(File.ReadAllBytes(_path), PrefabJson.AppGroup);
        }
        catch (Exception exception) when (exception is IOException or System.Text.Json.JsonException)
        {
            PrefabLog.Write($"Could not read the global placeholders: {exception.Message}");
            return null;
        }
    }

    private void Save(List<TemplateVariable> placeholders)
    {
        // The folder may not exist yet on a first save.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllBytes(_path, PrefabJson.Write(placeholders, PrefabJson.AppGroup));
    }
}
