using System.Text;
using Prefab.Core.Archive;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Core.Deploy;

/// <summary>
/// Turns a <see cref="Template"/> into folders, files and shortcuts inside a chosen directory.
/// </summary>
public sealed class TemplateDeployer : ITemplateDeployer
{
    private readonly IVariableResolver _resolver;
    private readonly IAssetStore _assets;
    private readonly IOfficeDocuments? _office;
    private readonly IActionRunner? _actions;
    private readonly IFolderWatchService? _watching;
    private readonly IShortcutWriter? _shortcuts;
    private readonly GlobalActionLibrary? _globalActions;
    private readonly Func<IReadOnlyList<TemplateVariable>>? _globalPlaceholders;

    /// <summary>The run order for a set of node actions, as (node, actions) pairs in tree order.</summary>
    /// <remarks>
    /// Nodes come in the order they appear in the tree, and a node that is not in the tree comes
    /// last. Each node's actions come in the order their definitions are listed, and an action with
    /// no listed definition comes after those.
    /// </remarks>
    public static IReadOnlyList<(Guid NodeId, IReadOnlyList<NodeAction> Actions)> ExecutionOrder(
        IReadOnlyList<NodeAction> nodeActions, IReadOnlyList<TemplateNode> rootNodes, IReadOnlyList<ActionDefinition> listed)
    {
        // First, the tree's own order: the node whose folder comes first gets its actions first.
        var treePosition = new Dictionary<Guid, int>();
        // TryAdd keeps a node's first position. A node reached twice keeps where it was first
        // seen, and Count still grows only on a real add, so positions stay 0, 1, 2… with no gaps.
        Walk(rootNodes);
        var listPosition = new Dictionary<Guid, int>(); // where the user put a definition
        foreach (var definition in listed) listPosition.TryAdd(definition.Id, listPosition.Count);

        var order = new List<Guid>();
        // Nodes are kept in the order they first appear in nodeActions. That order decides ties
        // below, because OrderBy is a stable sort.
        foreach (var action in nodeActions) if (!order.Contains(action.SourceNodeId)) order.Add(action.SourceNodeId);
        var runs = new List<(Guid, IReadOnlyList<NodeAction>)>();
        // A node missing from the tree sorts at int.MaxValue, after every tree node. Several
        // missing nodes keep their first-seen order. For example, with tree A(0), B(1) and actions
        // on X, B, A, the order is B, A, X.
        runs.AddRange(order.OrderBy(nodeId => treePosition.GetValueOrDefault(nodeId, int.MaxValue)).Select(nodeId =>
        {
            var actions = new List<NodeAction>();
            // An action with no definition id, or whose id is not listed, sorts at int.MaxValue.
            // It runs after the listed ones, and ties keep their order in nodeActions.
            actions.AddRange(nodeActions
                .Where(action => action.SourceNodeId == nodeId)
                .OrderBy(action => action.ActionDefinitionId is { } id && listPosition.TryGetValue(id, out var position) ? position : int.MaxValue));
            return (nodeId, (IReadOnlyList<NodeAction>)actions);
        }));
        return runs;

        void Walk(IReadOnlyList<TemplateNode> nodes)
        {
            foreach (var node in nodes)
            {
                treePosition.TryAdd(node.Id, treePosition.Count);
                Walk(node.Children);
            }
        }
    }

    /// <summary>The flat order a template's actions are run in, for callers with no folder tree to speak of, e.g. the global library.</summary>
    public static IReadOnlyList<NodeAction> RunOrder(IReadOnlyList<NodeAction> actions, IReadOnlyList<ActionDefinition> listed)
    {
        var runs = new List<NodeAction>();
        // With an empty tree, every node ties at int.MaxValue. Nodes keep their first-seen order,
        // and only the definition order sorts actions within each node.
        runs.AddRange(ExecutionOrder(actions, [], listed).SelectMany(run => run.Actions));
        return runs;
    }

    public TemplateDeployer(IVariableResolver resolver, IAssetStore assets, IOfficeDocuments? office = null,
        IActionRunner? actions = null, IFolderWatchService? watching = null, IShortcutWriter? shortcuts = null,
        GlobalActionLibrary? globalActions = null, Func<IReadOnlyList<TemplateVariable>>? globalPlaceholders = null)
    {
        _resolver = resolver;
        _assets = assets;
        _office = office;
        _actions = actions;
        _watching = watching;
        _shortcuts = shortcuts;
        _globalActions = globalActions;
        _globalPlaceholders = globalPlaceholders;
    }

    public async Task<DeployResult> DeployAsync(Template template, string targetDirectory,
        IReadOnlyDictionary<string, string> values, Func<Guid, Template?>? provider = null,
        CancellationToken cancellationToken = default)
    {
        var reports = new List<PrefabReport>();
        var globals = _globalPlaceholders?.Invoke();
        // A date the user left empty gets its default before the check.
        values = _resolver.ResolvingDateDefaults(values, PlaceholderRules.VariablesFor(template, provider, globals));
        // Stops here, before anything is made, when the values don't allow deploying.
        var refusal = PlaceholderRules.RefusalFor(template, values, provider, globals, out values);
        if (refusal is not null) return refusal;
        // Built-in values are worked out from the target directory's own name, not from anything
        // the template creates.
        var resolved = _resolver.AddBuiltInVariables(values, new DirectoryInfo(targetDirectory).Name);
        var createdNodes = new Dictionary<Guid, string>();
        // Names handed out so far, kept per parent directory and compared ordinally. Siblings made
        // in one run never collide, even before they exist on disk.
        var usedNames = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

        try
        {
            // With existing folders in use, an item already on disk is taken over rather than made again.
            var useExisting = template.UseExistingFolders;
            foreach (var node in template.RootNodes)
                await CreateNodeAsync(node, targetDirectory, resolved, createdNodes, usedNames, provider,
                    new HashSet<Guid> { template.Id }, useExisting, reports, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so it reaches the caller, rather than being turned into a
            // failure report below.
            throw;
        }
        catch (Exception ex)
        {
            reports.Add(new PrefabReport(ReportKind.Failure, "Failed to create structure: " + ex.Message));
            // A structure failure ends the deploy with no path, and no node or post-creation
            // action is run against a half-made tree.
            return new DeployResult(false, null, reports);
        }

        await RunNodeActionsAsync(template, createdNodes, resolved, reports, cancellationToken);

        // The template's post-creation actions run against the first root folder, which is the
        // normal "make this folder" case.
        var createdPath = targetDirectory;
        if (template.RootNodes.FirstOrDefault(node => node.NodeType == NodeType.Folder) is { } rootFolder)
            createdPath = createdNodes.TryGetValue(rootFolder.Id, out var path) ? path : Path.Combine(targetDirectory, SafeName(rootFolder.Name, resolved, null));
        await RunPostCreationActionsAsync(template, createdPath, resolved, reports, cancellationToken);

        // The resolver's reports on the dates it filled in are passed on, once each.
        foreach (var report in _resolver.DateReports) if (!reports.Contains(report)) reports.Add(report);
        // Only Failure reports make the deploy unsuccessful. NotOnWindows reports leave it
        // successful.
        return new DeployResult(reports.All(report => report.Kind != ReportKind.Failure), createdPath, reports);
    }

    /// <summary>
    /// Builds one node and, for a folder, everything under it. The path is recorded in createdNodes
    /// before anything is written, so node actions can find the item even when it was taken over
    /// rather than made.
    /// </summary>
    private async Task CreateNodeAsync(TemplateNode node, string directory, IReadOnlyDictionary<string, string> values,
        Dictionary<Guid, string> createdNodes, Dictionary<string, HashSet<string>> usedNames,
        Func<Guid, Template?>? provider, IReadOnlySet<Guid> visited, bool useExisting, List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (node.NodeType == NodeType.TemplateReference)
        {
            await ExpandReferenceAsync(node, directory, values, createdNodes, usedNames, provider, visited, useExisting, reports, cancellationToken);
            return;
        }

        // A Mac's alias cannot be made on Windows, so it is reported and skipped.
        if (node.NodeType == NodeType.Alias && AliasItems.IsMacAlias(node))
        {
            // Passing null reports means a skipped alias adds no sanitising notes, only the skip
            // report.
            ReportMacAlias(node, SafeName(node.Name, values, null), reports);
            return;
        }

        string safeName = SafeName(node.Name, values, reports);
        // ".lnk" is added after the name is sanitised, and the result is sanitised again, since
        // the extension can change what is legal.
        if (node.NodeType == NodeType.Alias) safeName = ShortcutName(safeName, reports);
        // With existing folders in use, an item already there under its name is claimed rather
        // than given a numbered name of its own.
        var reuse = useExisting && !Taken(directory, usedNames).Contains(safeName)
            && IsAlreadyThere(safeName, directory, node.NodeType == NodeType.Folder);
        // Claim keeps the exact name. Unique may return a numbered one.
        string name = reuse ? Claim(safeName, directory, usedNames) : Unique(safeName, directory, usedNames);
        string path = Path.Combine(directory, name);
        createdNodes[node.Id] = path;

        switch (node.NodeType)
        {
            case NodeType.Folder:
                if (!reuse)
                {
                    Directory.CreateDirectory(path);
                    ReportMacOnlyDecoration(node, name, reports);
                }
                foreach (var child in node.Children)
                    await CreateNodeAsync(child, path, values, createdNodes, usedNames, provider, visited, useExisting, reports, cancellationToken);
                break;
            case NodeType.File:
                // An existing file that is taken over is left as it is, and its content is never
                // written over.
                if (reuse) return;
                await WriteFileAsync(node, path, values, reports, cancellationToken);
                break;
            case NodeType.Alias:
                if (reuse) return;
                await WriteShortcutAsync(node, path, reports, cancellationToken);
                break;
            default:
                throw new InvalidOperationException("'" + node.Name + "' has a node type Prefab cannot build");
        }
    }

    private async Task WriteShortcutAsync(TemplateNode node, string path, List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        if (AliasItems.HasNoAliasTarget(node) || node.AliasTargetPath is not { } target)
            throw new DeployException("'" + node.Name + "' is an alias with nothing chosen for it to point at");

        string name = Path.GetFileNameWithoutExtension(path);
        if (!Path.IsPathFullyQualified(target))
        {
            reports.Add(new PrefabReport(ReportKind.Failure,
                $"'{name}' is an alias pointing at '{target}', which is not a full path, so no shortcut " +
                "was made for it. Choose what it points at again."));
            return;
        }
        if (_shortcuts is null)
        {
            // A shortcut was asked for and could not be made, so the checkout is not complete.
            reports.Add(new PrefabReport(ReportKind.Failure,
                "'" + name + "' is an alias, and this build has nothing to write a shortcut with. It was not made."));
            return;
        }
        await _shortcuts.WriteAsync(path, target, cancellationToken);
    }

    /// <summary>The name a shortcut gets: the alias's, made legal for Windows, with the extension a shortcut needs.</summary>
    private static string ShortcutName(string safeName, List<PrefabReport> reports)
    {
        var name = WindowsName.Sanitise(safeName + ".lnk", out var notes);
        reports.AddRange(notes);
        return name;
    }

    /// <summary>Reports an alias that was skipped because it came from a Mac.</summary>
    private static void ReportMacAlias(TemplateNode node, string name, List<PrefabReport> reports)
    {
        string target = node.AliasTargetPath is { Length: > 0 } path ? ", pointing at " + path : string.Empty;
        reports.Add(new PrefabReport(ReportKind.NotOnWindows,
            $"'{name}' is an alias chosen on a Mac{target}. A Mac's alias cannot be made on Windows, " +
            "so it was skipped. It stays in the template, and is made when the template is deployed on a Mac."));
    }

    private async Task ExpandReferenceAsync(TemplateNode node, string directory, IReadOnlyDictionary<string, string> values,
        Dictionary<Guid, string> createdNodes, Dictionary<string, HashSet<string>> usedNames,
        Func<Guid, Template?>? provider, IReadOnlySet<Guid> visited, bool useExisting, List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        // The three checks run before the provider is called, so a missing id, a loop or a missing
        // provider fails without a lookup.
        if (node.ReferencedTemplateId is not { } referencedId)
            throw new DeployException("'" + node.Name + "' points at a template that no longer exists");
        if (visited.Contains(referencedId))
            throw new DeployException("'" + node.Name + "' would embed a template inside itself");
        if (provider is null)
            throw new DeployException("'" + node.Name + "' points at another template, but templates weren't available to look it up");

        var referenced = provider(referencedId)
            ?? throw new DeployException("'" + node.Name + "' points at a template that no longer exists");

        // A fresh set for each branch: two separate references to the same template are allowed,
        // and only nesting inside itself is refused.
        var nested = new HashSet<Guid>(visited) { referencedId };
        // The referenced template's root items go straight into this directory, with no folder of
        // their own for the reference.
        foreach (var child in referenced.RootNodes)
            await CreateNodeAsync(child, directory, values, createdNodes, usedNames, provider, nested, useExisting, reports, cancellationToken);
    }

    private async Task WriteFileAsync(TemplateNode node, string path, IReadOnlyDictionary<string, string> values,
        List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        if (node.FileAssetId is { Length: > 0 } assetId && _assets.Exists(assetId))
        {
            // A stored Office document keeps its own placeholders inside it, and those are still
            // Prefab's: the same ones folder and file names use.
            if (await SubstituteOfficeAsync(assetId, node, path, values, reports, cancellationToken)) return;
            // Reached when the document could not be substituted. The stored bytes are copied
            // unchanged.
            await _assets.CopyToAsync(assetId, path, cancellationToken);
            return;
        }

        string content = _resolver.Resolve(node.FileContent ?? string.Empty, values);
        string fileName = Path.GetFileName(path);
        if (_office is not null)
        {
            // When the builder declines the file, it falls through and is written as plain text.
            if (await _office.TryBuildAsync(fileName, content, path, cancellationToken)) return;
        }
        else if (LooksBuildable(fileName))
        {
            // With nothing to build it with, the document is written as plain text that Word and
            // Excel will refuse to open.
            reports.Add(new PrefabReport(ReportKind.Failure,
                "'" + fileName + "' should have been built as a real document, and this build cannot yet. It was written as plain text, which Word and Excel will refuse to open."));
        }
        // UTF-8 without a byte order mark.
        await File.WriteAllTextAsync(path, content, new UTF8Encoding(false), cancellationToken);
    }

    /// <summary>
    /// Writes a stored Office document with Prefab's placeholders inside it put back in. Returns
    /// false when the caller should copy it unchanged instead.
    /// </summary>
    private async Task<bool> SubstituteOfficeAsync(string assetId, TemplateNode node, string path,
        IReadOnlyDictionary<string, string> values, List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        // With no local path for the asset, the caller copies it unchanged.
        if (_assets.PathFor(assetId) is not { } archivePath) return false;
        if (_office is not null) return await _office.SubstituteAsync(archivePath, path, values, cancellationToken);
        if (LooksLikeOfficeDocument(node.Name))
        {
            reports.Add(new PrefabReport(ReportKind.Failure,
                "'" + node.Name + "' is an Office document whose placeholders this build cannot resolve. " +
                "It was copied unchanged, so any placeholder inside it is still written out literally."));
        }
        return false;
    }

    private string SafeName(string name, IReadOnlyDictionary<string, string> values, List<PrefabReport>? reports)
    {
        string resolved = _resolver.Resolve(name, values);
        // A resolved value can hold characters Windows rejects in a name.
        string safe = WindowsName.Sanitise(resolved, out var notes);
        if (reports is not null && notes.Count > 0)
        {
            reports.AddRange(notes);
            PrefabLog.Write($"'{resolved}' became '{safe}' to be a legal Windows name");
        }
        return safe;
    }

    /// <summary>
    /// The name stays as it is when it is free. Otherwise a two-digit index goes before the
    /// extension: "Notes.txt" becomes "Notes 01.txt", then "Notes 02.txt". From 100 the index
    /// simply widens.
    /// </summary>
    private static string Unique(string name, string directory, Dictionary<string, HashSet<string>> usedNames)
    {
        var taken = Taken(directory, usedNames);
        string result = name;
        int index = 1;
        // A name counts as taken if it was handed out earlier in this run or already exists on
        // disk as either a file or a folder.
        while (taken.Contains(result) || Path.Exists(Path.Combine(directory, result)))
        {
            string extension = Path.GetExtension(name);
            // The base and extension come from the original name each time, so indices never pile
            // up, as in "Notes 01 02.txt".
            string baseName = extension.Length == 0 ? name : Path.GetFileNameWithoutExtension(name);
            result = $"{baseName} {index:00}{extension}";
            index++;
        }

        // Recorded so later siblings in the same directory move on to the next free name.
        taken.Add(result);
        return result;
    }

    private static bool IsAlreadyThere(string name, string directory, bool isFolder)
    {
        string path = Path.Combine(directory, name);
        return isFolder ? Directory.Exists(path) : File.Exists(path);
    }

    private static string Claim(string name, string directory, Dictionary<string, HashSet<string>> usedNames)
    {
        // A claimed name is marked as taken, so a later sibling with the same name gets a numbered
        // one.
        Taken(directory, usedNames).Add(name);
        return name;
    }

    private static HashSet<string> Taken(string directory, Dictionary<string, HashSet<string>> usedNames)
    {
        if (!usedNames.TryGetValue(directory, out var taken))
        {
            taken = new HashSet<string>(StringComparer.Ordinal);
            usedNames[directory] = taken;
        }
        return taken;
    }

    /// <summary>
    /// Reports the folder decorations this build has no way of making: a tag (Finder only) and an
    /// SF Symbol icon by name (no Windows equivalent). Both are kept in the template.
    /// </summary>
    private static void ReportMacOnlyDecoration(TemplateNode node, string name, List<PrefabReport> reports)
    {
        var tags = node.EffectiveTags;
        if (tags.Count > 0)
        {
            reports.Add(new PrefabReport(ReportKind.NotOnWindows,
                string.Concat(
                    $"'{name}' carries the Finder tag{(tags.Count == 1 ? "" : "s")} ",
                    string.Join(", ", tags.Select(tag => "'" + tag.Name + "'")),
                    ". Explorer has no tag or colour for a folder, so they were not applied. They stay in the template and come back if it goes to a Mac.")));
        }
        if (node.FolderIcon is { Length: > 0 } icon)
        {
            reports.Add(new PrefabReport(ReportKind.NotOnWindows,
                $"'{name}' asks for the SF Symbol '{icon}' as its folder icon, which Windows has no " +
                "equivalent for. It was not applied, and stays in the template."));
        }
    }

    private async Task RunNodeActionsAsync(Template template, Dictionary<Guid, string> createdNodes,
        IReadOnlyDictionary<string, string> values, List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        if (template.NodeActions.Count == 0) return;

        // With no global library, only the template's own definitions are merged.
        var listed = _globalActions?.Actions ?? [];
        var definitions = _actions?.Merge(listed, template.ActionDefinitions)
            ?? GlobalActionLibrary.Merged(listed, template.ActionDefinitions);

        // Nodes run in tree order, and each node's actions in the order their definitions are listed.
        var listedOrder = TemplateActionOrder.OrderedActions(template, listed);
        foreach (var (nodeId, actions) in ExecutionOrder(template.NodeActions, template.RootNodes, listedOrder))
        {
            if (!createdNodes.TryGetValue(nodeId, out var nodePath))
            {
                // Actions whose item was not created are reported and skipped.
                reports.Add(new PrefabReport(ReportKind.Failure,
                    "Skipped action(s) '" + string.Join(", ", actions.Select(action => Label(action, definitions))) +
                    "' - the item they were attached to is no longer in this template"));
                continue;
            }

            // Watched folders are registered, not run.
            RegisterWatchIfNeeded(template, nodeId, nodePath, actions, definitions, values, reports);

            foreach (var action in actions)
            {
                // A definition's Enabled setting overrides the action's own.
                if (!IsEnabled(action, definitions)) continue;

                var definition = Definition(action, definitions);
                if (definition is { Trigger.IsWatching: true }) continue;
                if (_actions is null)
                {
                    reports.Add(new PrefabReport(ReportKind.Failure, "'" + Label(action, definitions) + "' was not run: this build cannot run actions yet."));
                    continue;
                }

                try
                {
                    await _actions.RunAsync(action, definitions, nodePath, values, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    reports.Add(new PrefabReport(ReportKind.Failure,
                        "Node action '" + Label(action, definitions) + "' failed: " + ex.Message));
                    // On a stop, only this node's remaining actions are dropped. Later nodes still
                    // run.
                    if (!ContinuesOnError(action, definitions)) break;
                }
            }
        }
    }

    /// <summary>
    /// Runs the template's own actions once, against the folder the template created.
    /// </summary>
    private async Task RunPostCreationActionsAsync(Template template, string createdPath,
        IReadOnlyDictionary<string, string> values, List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        foreach (var action in template.PostCreationActions.Where(action => action.Enabled))
        {
            if (_actions is null)
            {
                reports.Add(new PrefabReport(ReportKind.Failure, "'" + action.ActionType.CaseName + "' was not run: this build cannot run actions yet."));
                continue;
            }
            // The wrapped action carries no node (Guid.Empty) and is run with an empty definition
            // map, so its own action type is always the one run.
            var wrapped = new NodeAction
            {
                Id = action.Id,
                SourceNodeId = Guid.Empty,
                Label = action.ActionType.CaseName,
                ActionType = action.ActionType,
                Enabled = action.Enabled,
            };
            try
            {
                await _actions.RunAsync(wrapped, new Dictionary<Guid, ActionDefinition>(), createdPath, values, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                reports.Add(new PrefabReport(ReportKind.Failure, "Action '" + action.ActionType.CaseName + "' failed: " + ex.Message));
                // Only a terminal command set to stop on error ends the loop. Every other failure
                // moves on to the next action.
                if (action.ActionType is ActionType.TerminalCommandAction { Command: { ContinueOnError: false } }) return;
            }
        }
    }

    /// <summary>
    /// A node with a Watching trigger means the folder gets watched for new files from now on:
    /// its watching rules are registered with the watch service for this folder.
    /// </summary>
    private void RegisterWatchIfNeeded(Template template, Guid nodeId, string nodePath,
        IEnumerable<NodeAction> nodeActions, IReadOnlyDictionary<Guid, ActionDefinition> definitions,
        IReadOnlyDictionary<string, string> values, List<PrefabReport> reports)
    {
        // Only actions whose listed definition has a watching trigger count. Actions without a
        // definition are never watched.
        var watching = nodeActions
            .Select(action => action.ActionDefinitionId)
            .Where(id => id is not null)
            .Select(id => definitions.GetValueOrDefault(id!.Value))
            .Where(definition => definition is not null && definition.Trigger.IsWatching)
            .Select(definition => definition!)
            .ToList();
        if (watching.Count == 0) return;

        // A node's path can be a file or a shortcut, and only a directory can be watched.
        if (!Directory.Exists(nodePath))
        {
            reports.Add(new PrefabReport(ReportKind.Failure, $"'{Path.GetFileName(nodePath)}' can't be watched because it isn't a folder"));
            return;
        }
        if (_watching is null)
        {
            reports.Add(new PrefabReport(ReportKind.Failure,
                $"'{Path.GetFileName(nodePath)}' asks to be watched, and this build cannot watch folders yet. {watching.Count} rule(s) will not run."));
            return;
        }

        // A watched folder's rules are handed the values without the checkout's reference date.
        var watched = new WatchedFolder
        {
            Id = Guid.NewGuid(),
            Bookmark = [],
            LastKnownPath = nodePath,
            TemplateId = template.Id,
            TemplateName = template.Name,
            NodeId = nodeId,
            Rules = watching,
            Values = ReferenceDate.Without(values),
            Counters = new Dictionary<string, int>(StringComparer.Ordinal),
            IsPaused = false,
            CreatedAt = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow),
        };
        // Waits for registration to finish before the log line and the return.
        _watching.RegisterAsync(watched).GetAwaiter().GetResult();
        PrefabLog.Write($"Watching {nodePath} with {watching.Count} rule(s)");
    }

    private static bool IsEnabled(NodeAction action, IReadOnlyDictionary<Guid, ActionDefinition> definitions)
        => Definition(action, definitions)?.Enabled ?? action.Enabled;

    private static string Label(NodeAction action, IReadOnlyDictionary<Guid, ActionDefinition> definitions)
        => Definition(action, definitions)?.Name ?? action.Label;

    private static bool ContinuesOnError(NodeAction action, IReadOnlyDictionary<Guid, ActionDefinition> definitions)
        => (Definition(action, definitions)?.ActionType ?? action.ActionType) is ActionType.TerminalCommandAction { Command: { ContinueOnError: false } } ? false : true;

    private static ActionDefinition? Definition(NodeAction action, IReadOnlyDictionary<Guid, ActionDefinition> definitions)
        => action.ActionDefinitionId is { } id ? definitions.GetValueOrDefault(id) : null;

    /// <summary>Whether a file name is a Word, Excel or PowerPoint document.</summary>
    private static bool LooksLikeOfficeDocument(string fileName)
    {
        string extension = Path.GetExtension(fileName).ToLowerInvariant();
        return extension is ".docx" or ".xlsx" or ".pptx";
    }

    /// <summary>Whether a file name is a document type that should be built rather than written as text.</summary>
    private static bool LooksBuildable(string fileName)
    {
        string extension = Path.GetExtension(fileName).ToLowerInvariant();
        // PowerPoint is left out here, so a ".pptx" written as text gets no report, unlike in
        // LooksLikeOfficeDocument.
        return extension is ".docx" or ".xlsx";
    }
}
