using Prefab.Core.Models;

namespace Prefab.App.Structure;

/// <summary>
/// What a selection is called and described, pulled out of the pane so a test could reach it.
/// </summary>
public static class SelectionWords
{
    /// <summary>
    /// Always plural, even at a count of 1.
    /// </summary>
    public static string Title(int count) => $"{count} Items Selected";

    /// <summary>"2 folders, 1 file, 1 alias" — the counts a person scans for when asked.</summary>
    public static string Summary(IReadOnlyCollection<TemplateNode> nodes)
    {
        var parts = new[]
        {
            Counted(NodeType.Folder, "folder", "folders"),
            Counted(NodeType.File, "file", "files"),
            Counted(NodeType.Alias, "alias", "aliases"),
            Counted(NodeType.TemplateReference, "embedded template", "embedded templates")
        };

        // Kinds with a count of zero come back null and are dropped here, so an empty selection
        // gives an empty string.
        return string.Join(", ", parts.OfType<string>());

        string? Counted(NodeType type, string one, string many)
        {
            var count = nodes.Count(node => node.NodeType == type);

            return count == 0 ? null : $"{count} {(count == 1 ? one : many)}";
        }
    }

    /// <summary>
    /// Alphabetical, numerically — so "Folder 10" doesn't fall between "Folder 1" and "Folder 2".
    /// </summary>
    public static IReadOnlyList<TemplateNode> Sorted(IEnumerable<TemplateNode> nodes)
    {
        var sorted = new List<TemplateNode>();
        // Copied into a list so callers get a fixed snapshot instead of a query that is re-run on
        // each enumeration.
        sorted.AddRange(nodes.OrderBy(node => node.Name, NaturalOrder.Comparer));

        return sorted.AsReadOnly();
    }
}
