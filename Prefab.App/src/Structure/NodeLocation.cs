using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Structure;

/// <summary>
/// Where a node sits, for the lead above its name in the inspector: "Folder in Photography",
/// "Action at the top level". Pulled out of the pane because a sentence with grammar and two
/// branches is logic, and logic is what tests are for.
/// </summary>
public sealed record NodeLocation(string Lead, TemplateNode? Parent)
{
    public static NodeLocation For(TemplateNode node, IReadOnlyList<TemplateNode> roots)
    {
        var noun = NodeKind.Name(node);

        // Both lookups must succeed; a parent id that Find can't resolve falls through to the
        // top-level wording.
        if (TemplateTree.ParentId(node.Id, roots) is { } parentId
            && TemplateTree.Find(parentId, roots) is { } parent)
        {
            return new NodeLocation($"{noun} in", parent);
        }

        // A folder reads "Top-level folder" because "Folder at the top level" is clumsier; every
        // other kind takes the general phrase.
        return new NodeLocation(
            node.NodeType == NodeType.Folder ? "Top-level folder" : $"{noun} at the top level",
            null);
    }
}
