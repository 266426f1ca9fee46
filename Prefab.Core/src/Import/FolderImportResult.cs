using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Import;

/// <summary>
/// What a folder import produced: the imported nodes, the counts, and the
/// reports of what went wrong along the way.
/// </summary>
public sealed record FolderImportResult(
    IReadOnlyList<TemplateNode> Nodes,
    ImportStatistics Statistics,
    IReadOnlyList<PrefabReport> Reports);
