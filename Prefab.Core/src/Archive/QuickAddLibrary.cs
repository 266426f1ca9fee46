using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Archive;

/// <summary>
/// The starter items offered by Quick Add, shown per persona.
///
/// Defaults track the selected persona until the user customises the list — once
/// they edit the shortcuts, persona changes leave them alone. An empty saved list
/// is a deliberate choice and is respected.
/// </summary>
public sealed class QuickAddLibrary
{
    private readonly string _path;
    private readonly AppSettings _settings;
    private List<QuickAddItem>? _seeded;

    public QuickAddLibrary(string? path = null, AppSettings? settings = null)
    {
        _path = path ?? PrefabPaths.QuickAddFile;
        _settings = settings ?? new AppSettings(null);
    }

    /// <summary>The items as currently saved, re-read from disk each time.</summary>
    public IReadOnlyList<QuickAddItem> Items =>
        Load() ?? _seeded ?? (_seeded = Defaults(Personas.Parse(_settings.Current.SelectedPersona)));

    /// <summary>Whether the user has customised the shortcuts.</summary>
    public bool HasBeenEdited => _settings.Current.QuickAddEdited;

    public void Add(QuickAddItem item)
    {
        // Each edit starts from the list as saved, so an edit made on top of the defaults writes
        // the whole default list plus the change.
        if (Editable() is not { } list)
        {
            return;
        }

        list.Add(item);
        Save(list, edited: true);
    }

    public bool Update(QuickAddItem item)
    {
        if (Editable() is not { } list)
        {
            return false;
        }

        // Only the first item with a matching Id is replaced.
        var index = list.FindIndex(existing => existing.Id == item.Id);
        if (index < 0)
        {
            return false;
        }

        list[index] = item;
        Save(list, edited: true);
        return true;
    }

    public bool Remove(Guid itemId)
    {
        if (Editable() is not { } list)
        {
            return false;
        }

        // Every item with the Id is removed, and nothing is saved when none matched.
        if (list.RemoveAll(existing => existing.Id == itemId) == 0)
        {
            return false;
        }

        Save(list, edited: true);
        return true;
    }

    /// <summary>The destination index is clamped to the list.</summary>
    public bool Move(Guid itemId, int destination)
    {
        if (Editable() is not { } list)
        {
            return false;
        }

        var index = list.FindIndex(existing => existing.Id == itemId);
        if (index < 0)
        {
            return false;
        }

        var moving = list[index];
        // The item is removed before inserting, so the destination counts positions in the
        // shortened list; with four items, moving index 0 to 10 clamps to 3, the end.
        list.RemoveAt(index);
        list.Insert(Math.Clamp(destination, 0, list.Count), moving);
        Save(list, edited: true);
        return true;
    }

    /// <summary>Reverts to the persona defaults and clears the edited mark, so they track the persona again.</summary>
    public void ResetToDefaults(Persona? persona = null)
    {
        var effective = persona ?? Personas.Parse(_settings.Current.SelectedPersona);
        Save(Defaults(effective), edited: false);
    }

    /// <summary>Switching persona re-points the defaults until the user takes control.</summary>
    public void PersonaChanged(Persona persona)
    {
        // Once the user has edited, their saved list is left untouched whatever the persona.
        if (HasBeenEdited)
        {
            return;
        }

        Save(Defaults(persona), edited: false);
    }

    /// <summary>Null when there is nothing to read; undecodable content falls back to the defaults.</summary>
    private List<QuickAddItem>? Load()
    {
        if (!File.Exists(_path))
        {
            return null;
        }

        try
        {
            // An empty saved list deserialises to an empty list, not null, so it stays empty
            // rather than falling back to the defaults.
            return Json.PrefabJson.Read<List<QuickAddItem>>(File.ReadAllBytes(_path), Json.PrefabJson.AppGroup);
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException)
        {
            PrefabLog.Write($"Could not read the Quick Add shortcuts: {ex.Message}");
            // Returning null makes Items show the defaults; an edit leaves the unreadable file as
            // it is.
            return null;
        }
    }

    /// <summary>The list to edit, or null when the saved file is there but cannot be read, so an edit never overwrites it.</summary>
    private List<QuickAddItem>? Editable() => File.Exists(_path) ? Load() : Items.ToList();

    private void Save(IReadOnlyList<QuickAddItem> items, bool edited)
    {
        // The directory is created first because WriteAllBytes fails when the folder is missing.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllBytes(_path, Json.PrefabJson.Write(items, Json.PrefabJson.AppGroup));
        // Settings are written only when the edited mark actually changes.
        if (_settings.Current.QuickAddEdited != edited)
        {
            _settings.Update(changed => changed.QuickAddEdited = edited);
        }
    }

    private static QuickAddItem Folder(string name, string subtitle, string icon = "folder") =>
        new()
        {
            Id = Guid.NewGuid(),
            Title = name,
            Subtitle = subtitle,
            Icon = icon,
            IsFolder = true,
            NodeName = name,
            Content = string.Empty
        };

    private static QuickAddItem TextFile(string name, string subtitle, string icon = "doc.text", string content = "") =>
        new()
        {
            Id = Guid.NewGuid(),
            Title = name,
            Subtitle = subtitle,
            Icon = icon,
            IsFolder = false,
            NodeName = name,
            Content = content
        };

    /// <summary>The shortcuts a persona starts with.</summary>
    public static List<QuickAddItem> Defaults(Persona persona) => persona switch
    {
        Persona.Developer => [
            TextFile("README.md", "Add a readme file", "doc.text", "# Project\n\n"),
            TextFile(".gitignore", "Add Git ignore file", "eye.slash", "# Dependencies\nnode_modules/\n\n# Build\ndist/\nbuild/\n\n# IDE\n.vscode/\n.idea/\n\n# OS\n.DS_Store\n"),
            Folder("src", "Add source folder", "folder.badge.gearshape"),
            Folder("tests", "Add tests folder", "testtube.2")
        ],
        Persona.Creative => [
            Folder("Assets", "Add assets folder", "folder"),
            Folder("Exports", "Add exports folder", "folder"),
            Folder("References", "Add references folder", "folder"),
            TextFile("Project Brief.md", "Add project brief document", "doc.text", "# Project Brief\n\n## Overview\n\n## Deliverables\n\n## Timeline\n")
        ],
        Persona.Writer => [
            Folder("Drafts", "Add drafts folder", "folder"),
            Folder("Research", "Add research folder", "folder"),
            Folder("Final", "Add final versions folder", "folder"),
            TextFile("Notes.md", "Add notes file", "doc.text", "# Notes\n\n")
        ],
        Persona.Professional => [
            Folder("Documents", "Add documents folder", "folder"),
            Folder("Correspondence", "Add correspondence folder", "folder"),
            Folder("Billing", "Add billing folder", "folder"),
            TextFile("Matter Info.md", "Add matter info file", "doc.text", "# Matter Information\n\n## Client\n\n## Matter Number\n\n## Key Dates\n")
        ],
        _ => [
            Folder("Documents", "Add documents folder", "folder"),
            Folder("Resources", "Add resources folder", "folder"),
            Folder("Archive", "Add archive folder", "folder"),
            TextFile("Notes.md", "Add notes file", "doc.text", "# Notes\n\n")
        ]
    };
}
