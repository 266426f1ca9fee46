using Prefab.Core.Deploy;

namespace Prefab.App.Automation;

/// <summary>What one <see cref="CreateInFolder"/> says on the “Create in” row: its name, where it
/// lives (or <see cref="Gone"/> when it no longer exists – Create falls back to asking, so say
/// so), and the full path for the tooltip.</summary>
public sealed record CreateInSummary(string Name, string Detail, bool IsThere, string FullPath)
{
    public static CreateInSummary For(CreateInFolder folder)
    {
        // Trailing separators go first so "C:\Work\" names "Work"; a bare root like "\" trims to
        // empty and takes the whole-path branch below.
        var trimmed = folder.Path.TrimEnd('/', '\\');
        var separator = trimmed.LastIndexOfAny(['/', '\\']);
        var name = trimmed[(separator + 1)..];
        if (name.Length == 0 || separator < 0)
        {
            return new(folder.Path, folder.IsReachable ? string.Empty : Gone,
                folder.IsReachable, folder.Path);
        }
        // A separator at index 0 leaves the root itself as parent, so "/Work" shows "/" rather
        // than an empty string.
        var parent = separator == 0 ? trimmed[..1] : trimmed[..separator];
        // "C:" alone reads as a drive-relative path, so a parent of "C:\Work" is shown as "C:\".
        if (parent.EndsWith(':')) parent += '\\';
        return new(name, folder.IsReachable ? parent : Gone, folder.IsReachable, folder.Path);
    }

    public const string Gone = "Not there any more - Create will ask";
}
