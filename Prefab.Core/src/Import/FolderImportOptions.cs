namespace Prefab.Core.Import;

/// <summary>
/// The settings a folder import runs with: the content mode, whether hidden
/// files are included, and whether folder tags and icons are kept. Tags and
/// icons default on.
/// </summary>
public sealed class FolderImportOptions
{
    /// <summary>
    /// What the import carries over.
    /// </summary>
    public ImportContentMode ContentMode { get; init; }

    /// <summary>
    /// Whether hidden files are imported.
    /// </summary>
    public bool IncludeHiddenFiles { get; init; }

    /// <summary>
    /// Whether folder tags are kept.
    /// </summary>
    public bool PreserveFolderTags { get; init; } = true;

    /// <summary>
    /// Whether folder icons are kept.
    /// </summary>
    public bool PreserveFolderIcons { get; init; } = true;
}
