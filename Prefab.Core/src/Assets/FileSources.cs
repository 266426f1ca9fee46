using Prefab.Core.Models;

namespace Prefab.Core.Assets;

/// <summary>
/// The original each file was brought in from, if one was read, and how it can
/// be read again.
/// </summary>
public static class FileSources
{
    public static bool RemembersSource(this TemplateNode node)
        => !string.IsNullOrEmpty(node.FileSourcePath) || node.FileSourceBookmark is not null;

    /// <summary>
    /// A source a Mac chose. Another platform's file lives on another drive,
    /// so the path is recorded and not followed; the old bookmark points at
    /// the Mac's own disk, which means nothing here.
    /// </summary>
    public static bool HasMacSource(this TemplateNode node)
    {
        var path = node.FileSourcePath;
        // With no path, a bookmark alone can only have come from a Mac. With a path, a leading
        // slash marks it as POSIX.
        return string.IsNullOrEmpty(path) ? node.FileSourceBookmark is not null : path.StartsWith('/');
    }

    /// <summary>
    /// The path, where there is one this PC can read. POSIX paths never are:
    /// on Windows they are not fully qualified.
    /// </summary>
    public static string? SourceOnThisMachine(this TemplateNode node)
    {
        if (node.HasMacSource()) return null;

        var path = node.FileSourcePath;
        if (string.IsNullOrEmpty(path)) return null;

        // A relative path would resolve against the working directory, not against where the file
        // came from.
        return Path.IsPathFullyQualified(path) ? path : null;
    }

    public static string? SourceDisplayName(this TemplateNode node)
    {
        var path = node.FileSourcePath;
        if (string.IsNullOrEmpty(path)) return null;

        // Both separators are searched, so a Mac path shown on Windows still gives its last
        // segment.
        var slash = path.LastIndexOfAny(['/', Path.DirectorySeparatorChar]);
        var name = path[(slash + 1)..];
        // A path ending in a separator gives an empty name, so the whole path is shown instead.
        return name.Length == 0 ? path : name;
    }
}
