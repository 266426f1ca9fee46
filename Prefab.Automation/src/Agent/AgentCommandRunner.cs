/*
 * Carries out agent commands on the template, asset, placeholder, preset and watched-folder
 * stores. RunAsync picks one private handler by verb, and each handler checks its payload fields
 * first, answering with Needs or NoTemplate before it touches a store. A payload's node tree is
 * read through Tree, Nodes and Node, which give null as soon as any node fails to read, so a
 * create or update with one bad node saves nothing. Handlers that gather reports pass them to
 * Answer, which turns any failure report into a failed result and the rest into a "problems" list.
 */
using System.Text.Json.Nodes;
using Prefab.Core.Archive;
using Prefab.Core.Import;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Automation.Agent;

/// <summary>
/// Does what an agent's command asks, on the same stores the window works on. The payload each verb
/// reads is described on <see cref="AgentPayload"/>; an exception is left to <see cref="AgentChannel"/>,
/// which answers it as a failure.
/// </summary>
/// <param name="resolver">Asked for a resolver each time one is needed, so it follows the current settings.</param>
public sealed class AgentCommandRunner(
    TemplateStore templates,
    IAssetStore assets,
    WatchedFolderStore watchedFolders,
    FolderWatchService watching,
    GlobalPlaceholderLibrary globals,
    VariableValueStore values,
    AgentDeploy deploy,
    Func<VariableResolver> resolver)
{
    public async Task<AgentResult> RunAsync(AgentCommand command, CancellationToken cancellationToken)
    {
        // A missing payload becomes an empty one, so every verb still reaches its own field checks
        // and names the field it lacks.
        AgentPayload payload = command.Payload ?? new();
        // Update, delete and duplicate share one template lookup before Edit; a verb matching no
        // arm is answered with the name it arrived under.
        return command.Verb switch
        {
            AgentVerb.Deploy or AgentVerb.PreviewDeploy => await DeployAsync(command.Verb == AgentVerb.PreviewDeploy, payload, cancellationToken),
            AgentVerb.CreateTemplate => Create(payload),
            AgentVerb.ImportFolder => await ImportFolderAsync(payload, cancellationToken),
            AgentVerb.ExportTemplates => await ExportAsync(payload, cancellationToken),
            AgentVerb.ImportArchive => await ImportArchiveAsync(payload, cancellationToken),
            AgentVerb.UpdateTemplate or AgentVerb.DeleteTemplate or AgentVerb.DuplicateTemplate =>
                templates.Resolve(payload.Template) is { } template ? Edit(command.Verb, template, payload) : NoTemplate(payload.Template),
            AgentVerb.SetGlobalPlaceholder => SetGlobal(payload),
            AgentVerb.DeleteGlobalPlaceholder => globals.Remove(payload.Key ?? string.Empty)
                ? AgentResult.Ok() : AgentResult.Failure($"There is no global placeholder with the key '{payload.Key}'"),
            AgentVerb.SetValuePreset => values.AddPreset(payload.Name ?? string.Empty, payload.Values ?? []) is { } preset
                ? AgentResult.Ok(("id", Text(preset.Id))) : Needs("name"),
            AgentVerb.DeleteValuePreset => values.Named(payload.Name ?? string.Empty) is { } named && values.Remove(named.Id)
                ? AgentResult.Ok() : AgentResult.Failure($"There is no value preset named '{payload.Name}'"),
            AgentVerb.PauseWatchedFolder or AgentVerb.StopWatchingFolder or AgentVerb.ApplyRulesToFolder or AgentVerb.UndoWatchedFolderRun =>
                Folder(payload.Folder) is { } folder
                    ? await WatchAsync(command.Verb, folder, payload, cancellationToken)
                    : AgentResult.Failure($"No watched folder matches '{payload.Folder}'"),
            // Folder access is a sandbox's grant; on Windows Prefab reaches any folder its account can.
            AgentVerb.RequestFolderAccess => Answer([new PrefabReport(ReportKind.NotOnWindows,
                "Windows has no folder access to grant: Prefab can reach any folder your Windows account can, so nothing was asked.")]),
            _ => AgentResult.Failure($"'{command.VerbName}' is not a verb Prefab knows"),
        };
    }

    /// <summary>
    /// Deploys through the app's own deploy; a preview answers what would be made at the top of the
    /// folder, and with which values, and creates nothing.
    /// </summary>
    private async Task<AgentResult> DeployAsync(bool preview, AgentPayload payload, CancellationToken cancellationToken)
    {
        // The template is checked before the path, so a command lacking both is told about the
        // template first.
        if (templates.Resolve(payload.Template) is not { } template) return NoTemplate(payload.Template);
        if (payload.Path is not { } path) return Needs("path");
        // A real deploy is handed whole to the deploy delegate; the rest of this method runs only
        // for a preview.
        if (!preview) return await deploy(template.Id, path, payload.Values ?? [], cancellationToken);
        // One resolver, fetched now so it follows the current settings, serves the starting
        // values, the built-ins and the names alike.
        VariableResolver names = resolver();
        DeployStart start = TemplateTree.StartingValues(template, payload.Values ?? [], templates.Find, globals.Placeholders, names);
        // A refusal from the starting values ends the preview as a failure before the path is
        // used.
        if (start.Refusal is string refusal) return AgentResult.Failure(refusal);
        // The built-ins are named after the path's last folder: for C:\Work\Acme that is "Acme".
        // They only resolve the names below; valuesUsed lists the starting values without them.
        var resolved = names.AddBuiltInVariables(start.Values, new DirectoryInfo(path).Name);
        var used = new JsonObject();
        foreach (var (key, value) in start.Values) used[key] = value;
        // Only top-level nodes are listed, each name resolved, made fit for Windows and joined to
        // the path; what the sanitiser changed is not reported.
        return AgentResult.Ok(
            ("wouldCreate", AgentResult.Strings(template.RootNodes.Select(node =>
                System.IO.Path.Combine(path, names.SanitiseForWindows(names.Resolve(node.Name, resolved), out _))))),
            ("valuesUsed", used));
    }

    private AgentResult Create(AgentPayload payload)
    {
        // An empty name counts as missing.
        if (payload.Name is not { Length: > 0 } name) return Needs("name");
        // With no "nodes" at all, Tree gives an empty list, so the template is created with no
        // nodes.
        if (Tree(payload.Nodes) is not { } nodes) return UnreadableNodes;
        Template template = NewTemplate(name, payload.Description ?? string.Empty, nodes);
        // The id is answered only once the save has succeeded.
        if (!templates.Save(template)) return AgentResult.Failure($"'{name}' could not be saved");
        return AgentResult.Ok(("id", Text(template.Id)));
    }

    private AgentResult Edit(AgentVerb verb, Template template, AgentPayload payload)
    {
        // Delete and duplicate return from this switch; only an update goes on past it.
        switch (verb)
        {
            case AgentVerb.DeleteTemplate:
                return templates.Delete(template) ? AgentResult.Ok() : AgentResult.Failure($"'{template.Name}' could not be deleted");
            case AgentVerb.DuplicateTemplate:
                return templates.Duplicate(template) is { } copy ? AgentResult.Ok(("id", Text(copy.Id))) : AgentResult.Failure($"'{template.Name}' could not be copied");
        }
        // The tree is read before Update is called, so an unreadable node fails the command with
        // the template untouched.
        if (Tree(payload.Nodes) is not { } nodes) return UnreadableNodes;
        bool saved = templates.Update(template.Id, edited =>
        {
            // An empty name leaves the name as it was, but an empty description does replace the
            // old one.
            if (payload.Name is { Length: > 0 } name) edited.Name = name;
            if (payload.Description is { } description) edited.Description = description;
            // Left out, the tree stays as it is; given, it replaces the whole tree.
            if (payload.Nodes is not null) edited.RootNodes = nodes;
        });
        if (!saved) return AgentResult.Failure($"'{template.Name}' could not be saved");
        return AgentResult.Ok(("id", Text(template.Id)));
    }

    private async Task<AgentResult> ImportFolderAsync(AgentPayload payload, CancellationToken cancellationToken)
    {
        if (payload.Path is not { } path) return Needs("path");
        // Default import options; the importer's reports are kept for the answer.
        FolderImportResult imported = await new FolderImporter(assets).ImportAsync(path, new FolderImportOptions(), cancellationToken);
        // Without a name, the template takes the folder's own name, and its description records
        // where it came from.
        Template template = NewTemplate(payload.Name ?? new DirectoryInfo(path).Name, "Imported from " + path, [.. imported.Nodes]);
        if (!templates.Save(template)) return AgentResult.Failure($"'{template.Name}' could not be saved");
        // The template is already saved here, yet a failure report among the import's reports
        // still makes the answer a failure.
        return Answer(imported.Reports, ("id", Text(template.Id)));
    }

    private async Task<AgentResult> ExportAsync(AgentPayload payload, CancellationToken cancellationToken)
    {
        // A template list and a destination folder are both required, and an empty list counts as
        // missing.
        if (payload.Templates is not { Count: > 0 } wanted) return Needs("templates");
        if (payload.Path is not { } folder) return Needs("path");
        // All are found before any is written, so a wrong name leaves nothing half done.
        List<Template?> chosen = [.. wanted.Select(templates.Resolve)];
        // The first unresolved entry is the one reported: for ["A", "B", "Zed"] with no Zed
        // stored, the index is 2 and the answer names 'Zed' as the agent wrote it.
        if (chosen.IndexOf(null) is int missing and >= 0) return NoTemplate(wanted[missing]);
        // The destination is created, parents included, when it does not exist yet.
        Directory.CreateDirectory(folder);
        var archive = new TemplateArchive(assets, globals, templates.Find);
        var written = new List<string>();
        var reports = new List<PrefabReport>();
        foreach (Template template in chosen.OfType<Template>())
        {
            // Each archive is named after its template, made fit for Windows, with the .prefab
            // extension.
            string file = System.IO.Path.Combine(folder, WindowsName.Sanitise(template.Name, out _) + ".prefab");
            // Reports from every archive are gathered and judged together by Answer once all have
            // been written.
            reports.AddRange((await archive.WriteAsync(template, file, cancellationToken)).Reports);
            written.Add(file);
        }
        return Answer(reports, ("exported", AgentResult.Strings(written)));
    }

    private async Task<AgentResult> ImportArchiveAsync(AgentPayload payload, CancellationToken cancellationToken)
    {
        if (payload.Path is not { } path) return Needs("path");
        // An ArchiveException carries the message the agent is answered with.
        ImportedArchive archive = await new TemplateArchive(assets, globals, templates.Find).ReadAsync(path, cancellationToken);
        // The answer lists the archive's template ids in the upper-case form Prefab writes.
        foreach (Template template in archive.Templates) templates.Save(template);
        return Answer(archive.Reports, ("imported", AgentResult.Strings(archive.Templates.Select(template => Text(template.Id)))));
    }

    /// <summary>Adds the placeholder, or changes the label and value of the one with that key.</summary>
    private AgentResult SetGlobal(AgentPayload payload)
    {
        if (payload.Key is not { Length: > 0 } key) return Needs("key");
        // An existing key is looked up first, so the availability check applies only to a key
        // being added.
        TemplateVariable? existing = globals.ForKey(key);
        if (existing is null && !globals.IsKeyAvailable(key)) return AgentResult.Failure($"'{key}' cannot be a global placeholder's key");
        // A new placeholder starts as text, labelled with its key, with an empty default, and
        // sorted last: with three placeholders stored its order is 3.
        TemplateVariable placeholder = existing ?? new TemplateVariable
        {
            Id = Guid.NewGuid(),
            Key = key,
            Label = key,
            DefaultValue = string.Empty,
            Type = VariableType.Text,
            SortOrder = globals.Placeholders.Count,
        };
        // Only the fields the payload gives change; a label or value left out keeps its current
        // text.
        placeholder.Label = payload.Label ?? placeholder.Label;
        placeholder.DefaultValue = payload.Value ?? placeholder.DefaultValue;
        if (existing is null) globals.Add(placeholder);
        else globals.Update(placeholder);
        return AgentResult.Ok(("id", Text(placeholder.Id)));
    }

    private async Task<AgentResult> WatchAsync(AgentVerb verb, WatchedFolder folder, AgentPayload payload, CancellationToken cancellationToken)
    {
        switch (verb)
        {
            case AgentVerb.PauseWatchedFolder:
                // With no "paused" the folder is paused; sending false resumes it.
                watchedFolders.Update(folder.Id, edited => edited.IsPaused = payload.Paused ?? true);
                return AgentResult.Ok();
            case AgentVerb.StopWatchingFolder:
                await watching.StopWatchingAsync(folder.Id, cancellationToken);
                return AgentResult.Ok();
            case AgentVerb.ApplyRulesToFolder:
                // Whatever the sweep returns is answered under "handled".
                return AgentResult.Ok(("handled", await watching.SweepAsync(folder, cancellationToken)));
        }
        // Undoing is the one verb left; only the folder's last run can be undone.
        if (watchedFolders.LastRun(folder.Id) is not { } run) return AgentResult.Failure($"'{folder.DisplayName}' has no run to undo");
        return Answer(await watching.UndoAsync(run.Id, cancellationToken));
    }

    /// <summary>The watched folder with that id, or else at that path.</summary>
    private WatchedFolder? Folder(string? reference) => Guid.TryParse(reference, out Guid id)
        ? watchedFolders.Find(id)
        : watchedFolders.Folders.FirstOrDefault(folder => string.Equals(folder.LastKnownPath, reference, StringComparison.OrdinalIgnoreCase));

    /// <summary>The tree a payload describes, or null when any node in it does not read.</summary>
    private List<TemplateNode>? Tree(JsonArray? specs) => Nodes([.. (specs ?? []).Select(NodeSpec.Read)]);

    private List<TemplateNode>? Nodes(IReadOnlyList<NodeSpec?> specs)
    {
        // Null specs and nodes that fail are dropped, then the counts are compared: three specs
        // with one unreadable give two nodes, so the whole list is refused.
        List<TemplateNode> nodes = [.. specs.Select(spec => spec is null ? null : Node(spec)).OfType<TemplateNode>()];
        return nodes.Count == specs.Count ? nodes : null;
    }

    private TemplateNode? Node(NodeSpec spec)
    {
        // Every node gets a fresh id and starts expanded with no children; each case below fills
        // in its name and kind.
        var node = new TemplateNode { Id = Guid.NewGuid(), Name = string.Empty, Children = [], IsExpanded = true };
        switch (spec)
        {
            case NodeSpec.Folder folder:
                // The children are read recursively, so an unreadable node at any depth makes its
                // folder, and so the whole tree, unreadable.
                if (Nodes(folder.Children) is not { } children) return null;
                node.Name = folder.Name;
                node.Children = children;
                node.FolderIcon = folder.Icon;
                // Tags from a payload carry no colour.
                if (folder.Tags is { } tags) node.SetTags(tags.Select(tag => new FolderTag { Name = tag, Color = FolderColor.None }));
                return node;
            case NodeSpec.File file:
                node.Name = file.Name;
                node.NodeType = NodeType.File;
                node.FileContent = file.Contents;
                return node;
            // An embedded template that resolves to no stored one falls to the default case and
            // fails; a match takes the stored template's name.
            case NodeSpec.EmbeddedTemplate embedded when templates.Resolve(embedded.Template) is { } referenced:
                node.Name = referenced.Name;
                node.NodeType = NodeType.TemplateReference;
                node.ReferencedTemplateId = referenced.Id;
                return node;
            default:
                return null;
        }
    }

    private static Template NewTemplate(string name, string description, List<TemplateNode> nodes)
    {
        // One timestamp serves as both the creation and the update time.
        PrefabDate now = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow);
        return new Template
        {
            Id = Guid.NewGuid(),
            Name = name,
            Description = description,
            Icon = "folder.fill",
            RootNodes = nodes,
            Variables = [],
            PostCreationActions = [],
            CreatedAt = now,
            UpdatedAt = now,
        };
    }

    /// <summary>
    /// Fails on a failure report; otherwise succeeds, with every report's message under "problems" as a
    /// deploy lists them, and no "problems" when there are none.
    /// </summary>
    private static AgentResult Answer(IReadOnlyList<PrefabReport> reports, params (string Key, JsonNode? Value)[] detail)
    {
        // A single failure fails the whole answer, and its message joins every report's message
        // with spaces, failures and others alike.
        if (reports.Any(report => report.Kind == ReportKind.Failure))
            return AgentResult.Failure(string.Join(" ", reports.Select(report => report.Message)));
        AgentResult result = AgentResult.Ok(detail);
        // The detail dictionary is created when the success carried none, so "problems" can still
        // be added.
        if (reports.Count > 0) (result.Detail ??= [])["problems"] = AgentResult.Strings(reports.Select(report => report.Message));
        return result;
    }

    /// <summary>An id as Prefab writes it in its files.</summary>
    private static string Text(Guid id) => id.ToString("D").ToUpperInvariant();

    private static AgentResult Needs(string field) => AgentResult.Failure($"That command needs a '{field}' in its payload");

    /// <summary>
    /// A null reference means the payload gave no template; any other unresolved reference is named
    /// in the failure.
    /// </summary>
    private static AgentResult NoTemplate(string? reference) => reference is null
        ? Needs("template")
        : AgentResult.Failure($"No template matches '{reference}'");

    /// <summary>
    /// A new failure is built each time this is read.
    /// </summary>
    private static AgentResult UnreadableNodes =>
        AgentResult.Failure("A node in 'nodes' could not be read: each needs a 'name', or a 'template' naming a stored one");
}
