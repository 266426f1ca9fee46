using System.IO.Compression;
using System.Text.Json;
using Prefab.Core.Assets;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Core.Archive;

/// <summary>A file that is not a Prefab archive, or one that can't be read as one.</summary>
public sealed class ArchiveException(string message, Exception? inner = null) : Exception(message, inner);

/// <summary>What writing an archive had to say.</summary>
public sealed record ExportedArchive(IReadOnlyList<PrefabReport> Reports);

/// <summary>
/// A template shared as one .prefab file: a zip holding <see cref="ManifestEntry" /> (an
/// <see cref="ArchiveManifest" /> with the template, the templates it embeds and the global
/// placeholders and actions it uses) and the stored files its nodes point to under
/// <see cref="AssetsFolder" />.
/// </summary>
/// <param name="globals">The global placeholders; null means the library in Prefab's own folder.</param>
/// <param name="templates">Finds a template by id, for embedded templates and taken ids; null means
/// the library in Prefab's own folder.</param>
public sealed class TemplateArchive(IAssetStore assets, GlobalPlaceholderLibrary? globals = null, Func<Guid, Template?>? templates = null)
{
    public const int FormatVersion = 1;
    public const string ManifestEntry = "manifest.json";
    public const string AssetsFolder = "assets/";

    private readonly GlobalPlaceholderLibrary _globals = globals ?? new GlobalPlaceholderLibrary();
    private readonly GlobalActionLibrary _actions = new();
    private readonly Func<Guid, Template?> _templates = templates ?? new TemplateStore().Find;

    public async Task<ExportedArchive> WriteAsync(Template template, string path, CancellationToken cancellationToken = default)
    {
        var reports = new List<PrefabReport>();
        // The template first, then each template it embeds, at any depth, once.
        var included = new List<Template> { template };
        foreach (Guid id in TemplateTree.ReachableTemplateIds(template.Id, Provider).Where(id => id != template.Id))
        {
            if (_templates(id) is { } embedded) included.Add(embedded);
            else reports.Add(new PrefabReport(ReportKind.Warning, $"'{template.Name}' embeds a template that is no longer in the library; it was left out."));
        }

        var defined = included.SelectMany(each => each.Variables).Select(variable => variable.Key).ToHashSet(StringComparer.Ordinal);
        var used = TemplateTree.UsedPlaceholderKeys(included.SelectMany(each => each.RootNodes));
        var ownActions = included.SelectMany(each => each.ActionDefinitions).Select(action => action.Id).ToHashSet();
        var linked = included.SelectMany(each => each.NodeActions).Select(action => action.ActionDefinitionId).OfType<Guid>().ToHashSet();
        var manifest = new ArchiveManifest
        {
            FormatVersion = FormatVersion,
            ExportedAt = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow),
            Templates = included,
            RootTemplateIds = [template.Id],
            GlobalPlaceholders = [.. _globals.Placeholders.Where(global => used.Contains(global.Key) && !defined.Contains(global.Key))],
            GlobalActions = [.. _actions.Actions.Where(action => linked.Contains(action.Id) && !ownActions.Contains(action.Id))],
        };

        await using var file = File.Create(path);
        using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
        {
            await using (var entry = await zip.CreateEntry(ManifestEntry).OpenAsync(cancellationToken))
                await entry.WriteAsync(PrefabJson.Write(manifest, PrefabJson.Archive), cancellationToken);

            foreach (string id in assets.ReferencedAssetIds(included))
            {
                if (assets.PathFor(id) is not { } stored)
                {
                    reports.Add(new PrefabReport(ReportKind.Warning, $"A file of '{template.Name}' is missing from Prefab's store; it will be created empty."));
                    continue;
                }
                await zip.CreateEntryFromFileAsync(stored, AssetsFolder + id, CompressionLevel.Optimal, cancellationToken);
            }
        }
        PrefabLog.Write($"Exported '{template.Name}' with {included.Count - 1} embedded template(s) to {path}");
        return new ExportedArchive(reports);

        Template? Provider(Guid id) => id == template.Id ? template : _templates(id);
    }

    /// <summary>Reads an archive: its files go into the store, globals missing here are added, and a
    /// template whose id is taken gets a new one. The templates are given back, not saved.</summary>
    public async Task<ImportedArchive> ReadAsync(string path, CancellationToken cancellationToken = default)
    {
        ZipArchive zip;
        try
        {
            zip = await ZipArchive.CreateAsync(File.OpenRead(path), ZipArchiveMode.Read, leaveOpen: false, entryNameEncoding: null, cancellationToken);
        }
        catch (InvalidDataException failure)
        {
            throw new ArchiveException($"'{Path.GetFileName(path)}' is not a Prefab archive.", failure);
        }

        using (zip)
        {
            ArchiveManifest manifest = await ReadManifestAsync(zip, path, cancellationToken);
            var reports = new List<PrefabReport>();

            // New ids first, so a template embedding one that was renumbered follows it.
            var renumbered = new Dictionary<Guid, Guid>();
            foreach (Template template in manifest.Templates)
                if (_templates(template.Id) is not null)
                    renumbered[template.Id] = Guid.NewGuid();
            foreach (Template template in manifest.Templates)
            {
                if (renumbered.TryGetValue(template.Id, out Guid id)) template.Id = id;
                Renumber(template.RootNodes, renumbered);
            }

            int installed = 0;
            string scratch = Directory.CreateTempSubdirectory("prefab-archive").FullName;
            try
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(entry => entry.FullName.StartsWith(AssetsFolder, StringComparison.Ordinal)))
                {
                    string id = entry.FullName[AssetsFolder.Length..];
                    // Only an asset id is taken, so no entry's name can lead out of the scratch folder.
                    if (!FileAssetStore.IsWellFormedId(id) || assets.Exists(id)) continue;
                    // Named by its id, so the store names it the same again.
                    string copy = Path.Combine(scratch, id);
                    await entry.ExtractToFileAsync(copy, overwrite: true, cancellationToken);
                    StoredAsset stored = await assets.StoreAsync(copy, cancellationToken);
                    if (stored.Id == id) installed++;
                    else reports.Add(new PrefabReport(ReportKind.Warning, $"A file in the archive was not what its name says; it was left out."));
                }
            }
            finally
            {
                Directory.Delete(scratch, recursive: true);
            }
            var missing = assets.ReferencedAssetIds(manifest.Templates).Where(id => !assets.Exists(id)).ToList();

            int placeholders = (manifest.GlobalPlaceholders ?? []).Count(_globals.Add);
            int actions = (manifest.GlobalActions ?? []).Count(_actions.Add);

            int roots = manifest.RootTemplateIds?.Count ?? manifest.Templates.Count;
            PrefabLog.Write($"Read {manifest.Templates.Count} template(s) from {path}");
            return new ImportedArchive(manifest.Templates, installed, missing, placeholders, actions, Math.Max(0, manifest.Templates.Count - roots), reports);
        }
    }

    private static async Task<ArchiveManifest> ReadManifestAsync(ZipArchive zip, string path, CancellationToken cancellationToken)
    {
        string name = Path.GetFileName(path);
        if (zip.GetEntry(ManifestEntry) is not { } entry) throw new ArchiveException($"'{name}' is not a Prefab archive: it has no manifest.");
        try
        {
            await using var stream = await entry.OpenAsync(cancellationToken);
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer, cancellationToken);
            var manifest = PrefabJson.Read<ArchiveManifest>(buffer.ToArray(), PrefabJson.Archive);
            if (manifest.FormatVersion > FormatVersion)
                throw new ArchiveException($"'{name}' was written by a newer Prefab (format {manifest.FormatVersion}).");
            return manifest;
        }
        catch (JsonException failure)
        {
            throw new ArchiveException($"'{name}' is not a Prefab archive: its manifest can't be read.", failure);
        }
    }

    private static void Renumber(IEnumerable<TemplateNode> nodes, IReadOnlyDictionary<Guid, Guid> renumbered)
    {
        foreach (TemplateNode node in nodes)
        {
            if (node.ReferencedTemplateId is { } id && renumbered.TryGetValue(id, out Guid changed)) node.ReferencedTemplateId = changed;
            Renumber(node.Children, renumbered);
        }
    }
}
