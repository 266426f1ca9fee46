using System.Text.Json;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>
/// Where templates live, as one JSON file each. It exists before the first one is
/// saved, because the folder is part of being set up.
///
/// One file per template rather than a single list: a synced folder can then hold two
/// edits to different templates without one of them replacing the other, and a file
/// that will not read costs only itself.
/// </summary>
public sealed class TemplateStore
{
    private readonly IAssetStore? _assets;
    private readonly Func<ISet<string>>? _referencedElsewhere;
    private readonly string _directory;
    private readonly AppSettings _settings;

    /// <param name="assets">
    /// What a deleted template's images fall back to. Optional, because not every
    /// place that deletes a template knows about them; without it the file is still
    /// removed and <see cref="CollectGarbage"/> tidies nothing.
    /// </param>
    /// <param name="referencedElsewhere">
    /// Files something else still uses. The running application's documents, mostly -
    /// a modified image is recorded in the document it was set on, not the template,
    /// and that document may not be open.
    /// </param>
    /// <param name="settings">
    /// The settings object to keep the record of deleted starters in. Sharing the
    /// instance the rest of the app uses keeps its in-memory copy current; without one
    /// this writes through a private instance kept beside the templates directory.
    /// </param>
    public TemplateStore(
        string? directory = null,
        IAssetStore? assets = null,
        Func<ISet<string>>? referencedElsewhere = null,
        AppSettings? settings = null)
    {
        // The default folder is filled in here, and the settings file below is placed beside
        // whichever folder was actually used.
        _directory = directory ?? PrefabPaths.TemplatesDirectory;
        _assets = assets;
        _referencedElsewhere = referencedElsewhere;
        // A private AppSettings instance writes to the same file as the app's shared one but keeps
        // its own in-memory copy, so the app only sees its changes through what that class
        // reloads.
        _settings = settings ?? new AppSettings(SettingsBeside(directory ?? PrefabPaths.TemplatesDirectory));
    }

    /// <summary>
    /// The settings file beside the templates directory, whatever the directory is set
    /// to, so a caller that passes only a directory writes its settings next to it.
    /// </summary>
    private static string? SettingsBeside(string templatesDirectory)
    {
        // The trailing separator is trimmed first so GetDirectoryName returns the parent folder:
        // "/data/templates/" becomes "/data/templates", whose parent is "/data". A path with no
        // parent falls back to itself.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(templatesDirectory));
        return Path.Combine(Path.GetDirectoryName(root) ?? root, Path.GetFileName(PrefabPaths.SettingsFile));
    }

    public string Directory => _directory;

    /// <summary>
    /// Every template that reads, newest first.
    /// </summary>
    public IReadOnlyList<Template> All()
    {
        // A folder that has never been created means no templates yet, so this returns an empty
        // list rather than letting EnumerateFiles throw.
        if (!System.IO.Directory.Exists(_directory))
        {
            return [];
        }

        var templates = new List<Template>();
        // Only top-level files ending in ".json" are read, so a leftover "X.json.writing" from an
        // interrupted save never appears as a template.
        foreach (var path in System.IO.Directory.EnumerateFiles(_directory, "*.json"))
        {
            if (ReadFile(path) is { } template)
            {
                templates.Add(template);
            }
        }

        var list = new List<Template>();
        // Newest first by CreatedAt. OrderByDescending is stable, so templates with equal times
        // keep the folder's enumeration order.
        list.AddRange(templates.OrderByDescending((template) => template.CreatedAt.ReferenceSeconds));

        return list;
    }

    /// <summary>
    /// One template, by its id. Null when there is no such file or it will not read,
    /// which callers treat the same way: the template is not there to use.
    /// </summary>
    public Template? Find(Guid id)
    {
        return ReadFile(this.PathFor(id));
    }

    /// <summary>
    /// The template a reference points at: its id, which is what another template's
    /// post-creation action stores, or its name, which is what a person types in the
    /// script action's dialog.
    ///
    /// The id is tried first because it is what linked templates record; the name is a
    /// convenience - an exact match before a partial one, and where two templates match
    /// the newest one wins.
    ///
    /// Null when nothing matches or there is nothing to search for - the caller has to
    /// cope with that anyway, because a script action copes with a template that has been
    /// deleted since it was written.
    /// </summary>
    public Template? Resolve(string? reference)
    {
        var wanted = reference?.Trim();
        if (string.IsNullOrEmpty(wanted))
        {
            return null;
        }

        // An id with no readable file is not the end of the search; the same text is then tried as
        // a name.
        if (Guid.TryParse(wanted, out var id) && this.Find(id) is { } template)
        {
            return template;
        }

        var templates = this.All();
        // "Newest wins" comes from All already being sorted newest first. FirstOrDefault then
        // takes the first exact match, and only when there is none the first partial one.
        return templates.FirstOrDefault((candidate) => string.Equals(candidate.Name, wanted, StringComparison.OrdinalIgnoreCase)) ??
            templates.FirstOrDefault((candidate) => candidate.Name.Contains(wanted, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Saves a template, or - when the edit is an edit the person made of a template Prefab
    /// shipped - saves it as a copy, under a name of its own, and leaves the original as it
    /// was.
    ///
    /// A starter is recognised by its starter id, both on the template being saved and in
    /// the file already on disk, and only an edit that changes what the template makes is
    /// kept apart.
    /// </summary>
    /// <returns>False when the file could not be written.</returns>
    public bool Save(Template template)
    {
        // Deciding by what the file says as well as by the template in hand, so a template
        // whose file is no longer a starter is simply saved.
        if (template.StarterTemplateId is not null && ReadFile(this.PathFor(template.Id)) is { StarterTemplateId: not null } original)
        {
            // Both sides go through the same serializer, so a difference means a difference in
            // saved JSON and not merely in the in-memory object.
            if (ChangesWhatItMakes(Snapshot(original), template))
            {
                // The copy is named after the name on disk, not the edited name, so renaming a
                // starter yields "Original Copy".
                return Fork(edited: template, origin: original.Name);
            }
        }

        return this.Write(template);
    }

    private bool Write(Template template)
    {
        // The time is stamped on every write, including a fork's. updatedAt is not among the
        // compared properties, so this alone never makes a later save count as a change.
        template.UpdatedAt = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow);

        try
        {
            System.IO.Directory.CreateDirectory(this._directory);

            // Written to a file of its own name first, then swapped in. A writer that dies
            // mid-write leaves a half file, and every listing reads the whole folder - which
            // would hide that one template until someone found the file and removed it.
            var final = this.PathFor(template.Id);
            // The scratch name ends in ".writing", not ".json", so All skips it while it is being
            // written.
            var scratch = final + ".writing";
            File.WriteAllBytes(scratch, PrefabJson.Write(template, PrefabJson.AppGroup));
            // overwrite replaces the existing file in a single move, so a reader sees either the
            // old file or the new one.
            File.Move(scratch, final, overwrite: true);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // A failed save is logged and the caller is answered false; the template keeps its new
            // UpdatedAt in memory.
            PrefabLog.Write($"Could not save '{template.Name}': {error.Message}");
            return false;
        }
    }

    /// <summary>
    /// Whether an edit to a template Prefab shipped is an edit worth keeping apart, or
    /// just the record being kept.
    ///
    /// Compared as the saved files rather than as the open record, because that is the
    /// comparison the question is about: the same starters sit in every copy of the
    /// application, so "what distinguishes this one" is "what did they change about it",
    /// and the file is where that answer lives.
    /// </summary>
    private static bool ChangesWhatItMakes(JsonElement before, Template edited)
    {
        var after = Snapshot(edited);
        // Only these properties decide whether a starter edit is kept apart. A favourite toggle,
        // timestamps or anything else is written straight into the starter's file.
        string[] made = ["name", "description", "icon", "rootNodes", "variables", "postCreationActions", "nodeActions", "tags"];
        // Raw JSON text is compared, so formatting and property order count too. A property
        // missing on both sides compares equal as an empty string.
        return made.Any((property) => Text(before, property) != Text(after, property));
    }

    private static JsonElement Snapshot(Template template)
    {
        return JsonDocument.Parse(PrefabJson.Write(template, PrefabJson.AppGroup)).RootElement.Clone();
    }

    private static string Text(JsonElement template, string property)
    {
        return template.TryGetProperty(property, out var value) ? value.GetRawText() : string.Empty;
    }

    /// <summary>
    /// Announced when an edit to a starter is kept apart, so whatever holds a copy of the
    /// template can hand it the new one - and hand it the new one as what it is, a
    /// template to copy rather than one to edit in place.
    ///
    /// Nothing else about the change is announced, because it is not one: the editor picks
    /// up a different template the way it picks up a different selection.
    /// </summary>
    public event EventHandler<Template>? Forked;

    /// <summary>
    /// The rest of making an edit - a node's name or icon being changed, which the editor
    /// makes directly rather than replacing the whole template - has to go through here
    /// too, or it is the one kind of change a starter would still absorb.
    ///
    /// Fetches its own copy rather than taking the editor's, so the two never share an
    /// object.
    /// </summary>
    public bool Update(Guid id, Action<Template> change)
    {
        if (this.Find(id) is not { } template)
        {
            return false;
        }

        change(template);
        return this.Save(template);
    }

    /// <summary>
    /// Saves an edited starter as a new template under a name of its own, with the shipped
    /// file left exactly as it was.
    /// </summary>
    private bool Fork(Template edited, string origin)
    {
        // The fork takes the edited content under a fresh identity and a unique name; the
        // favourite flag is carried over separately.
        var copy = edited.AsNewTemplate(name: UniqueName(origin + " Copy"));
        copy.IsFavorite = edited.IsFavorite;
        // A genuine copy now - fresh identity, so this cannot recurse.
        if (!Save(copy))
        {
            return false;
        }

        PrefabLog.Write($"Editing the starter '{origin}' made a copy of it: '{copy.Name}'");
        this.Forked?.Invoke(this, copy);
        return true;
    }

    private string UniqueName(string wanted)
    {
        // Names are compared ignoring case, so "Notes Copy" and "notes copy" count as taken by
        // each other.
        var names = new HashSet<string>(All().Select((template) => template.Name), StringComparer.OrdinalIgnoreCase);
        if (!names.Contains(wanted))
        {
            return wanted;
        }

        // Tries "X Copy", then "X Copy 2" up to "X Copy 999". Past that it gives back the plain
        // name even though it is already taken.
        for (var number = 2; number < 1000; number++)
        {
            var candidate = $"{wanted} {number}";
            if (!names.Contains(candidate))
            {
                return candidate;
            }
        }

        return wanted;
    }

    public bool Delete(Template template)
    {
        try
        {
            // File.Delete does not throw for a missing file, so deleting a template that is
            // already gone still succeeds and still records a deleted starter.
            File.Delete(this.PathFor(template.Id));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not delete '{template.Name}': {error.Message}");
            return false;
        }

        // Remembered, because the file it came from is gone and the starter's identity is
        // all that is left to recognise it by.
        if (template.StarterTemplateId is { } starterId)
        {
            MarkStarterDeleted(starterId);
        }

        // Runs after the file is gone, so the deleted template's assets no longer count as
        // referenced.
        this.CollectGarbage();
        return true;
    }

    /// <summary>
    /// The starters the person has deleted, by identity - which is what survives the
    /// person renaming one.
    /// </summary>
    public IReadOnlySet<string> DeletedStarterIds
    {
        // A fresh set on each read, so the caller cannot change what the settings hold.
        get => new HashSet<string>(_settings.Current.DeletedStarterTemplateIds, StringComparer.Ordinal);
    }

    /// <summary>
    /// Forgets that any starter was deleted.
    /// </summary>
    public void ForgetDeletedStarters()
    {
        // Returns early when nothing is recorded, so a settings write happens only when something
        // changes.
        if (_settings.Current.DeletedStarterTemplateIds.Count == 0)
        {
            return;
        }

        _settings.Update((edited) => edited.DeletedStarterTemplateIds = []);
    }

    private void MarkStarterDeleted(string starterId)
    {
        _settings.Update((edited) =>
        {
            // SortedSet drops duplicates and keeps the ids ordered, so deleting the same starter
            // twice leaves one entry.
            var ids = new SortedSet<string>(edited.DeletedStarterTemplateIds, StringComparer.Ordinal) { starterId };
            edited.DeletedStarterTemplateIds = ids.ToList();
        });

        PrefabLog.Write($"Remembered that the starter '{starterId}' was deleted");
    }

    /// <summary>
    /// A copy of a template with a new identity, named after the original with " Copy" added.
    /// Null when the copy could not be saved.
    /// </summary>
    public Template? Duplicate(Template template)
    {
        // Unlike a fork, the name is not made unique, so duplicating twice gives two templates
        // with the same name.
        var copy = template.AsNewTemplate(name: template.Name + " Copy");

        // Saved here rather than left to the caller, so the new file exists before anyone
        // reacts to its change - reacting by loading a template that is not on disk yet.
        return this.Save(copy) ? copy : null;
    }

    /// <summary>
    /// Deletes whatever nothing uses, and says how much - what the settings page reports.
    /// </summary>
    public int CollectGarbage()
    {
        if (_assets is null)
        {
            return 0;
        }

        // References come from every readable template plus whatever the callback reports. A
        // template whose file will not read contributes none.
        var referenced = _assets.ReferencedAssetIds(this.All());
        if (_referencedElsewhere is not null)
        {
            referenced.UnionWith(_referencedElsewhere());
        }

        return _assets.CollectGarbage(referenced);
    }

    private string PathFor(Guid id)
    {
        // The id is formatted as upper-case "D", the form every write uses, so Find and Save agree
        // on the file name.
        return Path.Combine(_directory, id.ToString("D").ToUpperInvariant() + ".json");
    }

    /// <summary>
    /// Null rather than throwing: a folder somebody sorted things into must still show
    /// the templates it can read.
    /// </summary>
    private static Template? ReadFile(string path)
    {
        try
        {
            // A missing file returns null without a log entry; only failed reads are logged.
            return File.Exists(path) ? PrefabJson.Read<Template>(File.ReadAllBytes(path), PrefabJson.AppGroup) : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            PrefabLog.Write($"Could not read {Path.GetFileName(path)}: {error.Message}");
            return null;
        }
    }
}
