namespace Prefab.Core.Import;

/// <summary>
/// What an import produced: folders imported, files imported, files skipped,
/// folders skipped.
/// </summary>
public readonly record struct ImportStatistics(
    int FoldersImported,
    int FilesImported,
    int FilesSkipped,
    int FoldersSkipped);
