namespace Prefab.Automation;

/// <summary>
/// Where a watched folder is right now.
/// </summary>
public abstract record FolderWhereabouts
{
    /// <summary>The folder is there.</summary>
    public sealed record Here(string Path) : FolderWhereabouts;

    /// <summary>
    /// The folder's drive is not there — an unplugged drive, say. Kept on the list.
    /// </summary>
    public sealed record Away(string Path) : FolderWhereabouts;

    /// <summary>Neither the folder nor its drive exists any longer.</summary>
    public sealed record Gone : FolderWhereabouts;
}
