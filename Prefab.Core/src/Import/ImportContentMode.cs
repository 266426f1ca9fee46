namespace Prefab.Core.Import;

/// <summary>What a folder import carries over.</summary>
public enum ImportContentMode
{
    /// <summary>The folders and their files, contents included.</summary>
    FoldersAndFiles,
    /// <summary>The folders alone.</summary>
    FoldersOnly,
    /// <summary>The folders, and each file as an empty one.</summary>
    FoldersWithEmptyFiles,
}
