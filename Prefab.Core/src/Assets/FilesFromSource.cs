/*
 * Walks a template's nodes depth-first and, for each node that remembers a source, asks the asset
 * store to read the original again, collecting one outcome per such node. The outcomes are applied
 * to a deep copy, so the template passed in is not changed. A log line summarises the counts only
 * when at least one file was checked.
 */
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Assets;

/// <summary>
/// Checks the original of each file in a template and allows updating
/// any it finds newer.
/// </summary>
public sealed class FilesFromSource
{
    private readonly FileAssetStore _assets;

    public FilesFromSource(FileAssetStore assets)
    {
        _assets = assets;
    }

    /// <summary>
    /// The sources found for every file in <paramref name="template"/>,
    /// with <see cref="SourceRefresh.Template"/> carrying the updates and a
    /// diagnostic-log entry when any file was checked.
    /// </summary>
    public async Task<SourceRefresh> RefreshAsync(Template template, CancellationToken cancellationToken = default)
    {
        var check = new List<RefreshedFile>();

        // Visits each node before its children, and awaits each read before the next, so reads run
        // one at a time in tree order and cancellation is checked before every node.
        async Task WalkAsync(IEnumerable<TemplateNode> nodes)
        {
            foreach (var node in nodes)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (FileSources.RemembersSource(node))
                {
                    check.Add(await ReadAsync(node, cancellationToken));
                }

                await WalkAsync(node.Children);
            }
        }

        await WalkAsync(template.RootNodes);

        var refreshed = new SourceRefresh(template.DeepCopy(), check);
        refreshed.ApplyTo(refreshed.Template);

        if (check.Count > 0)
        {
            PrefabLog.Write($"Checked {refreshed.Checked} file(s) of '{template.Name}' against their originals: {refreshed.Updated} updated, {refreshed.Unavailable} could not be read, {refreshed.OnAMac} on a Mac");
        }

        return refreshed;
    }

    private async Task<RefreshedFile> ReadAsync(TemplateNode node, CancellationToken cancellationToken)
    {
        RefreshedFile Outcome(SourceRefreshOutcome outcome) => new(
            node.Id, node.Name, node.FileSourcePath,
            FileSources.SourceDisplayName(node) ?? node.Name, outcome);

        // A Mac source gets its outcome without any attempt to read it.
        if (FileSources.HasMacSource(node))
        {
            return Outcome(SourceRefreshOutcome.OnAMac);
        }

        if (node.HasFileAsset)
        {
            var stored = await _assets.RefreshFromSourceAsync(node, cancellationToken);
            // Null from the store means the original could not be read.
            if (stored is not { } copy)
            {
                return Outcome(SourceRefreshOutcome.Unavailable);
            }

            // Updated only when the store hands back a copy whose id differs from the node's
            // current asset id; that copy travels in Asset for ApplyTo.
            return copy.Id != node.FileAssetId ? Outcome(SourceRefreshOutcome.Updated) with { Asset = copy } : Outcome(SourceRefreshOutcome.Unchanged);
        }

        var text = await _assets.RefreshTextFromSourceAsync(node, cancellationToken);
        // Null content counts as empty, so an empty original for a node with no content is
        // Unchanged.
        return text is null ? Outcome(SourceRefreshOutcome.Unavailable) : text != (node.FileContent ?? string.Empty) ? Outcome(SourceRefreshOutcome.Updated) with { Text = text } : Outcome(SourceRefreshOutcome.Unchanged);
    }
}
