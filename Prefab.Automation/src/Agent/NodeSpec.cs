using System.Text.Json.Nodes;

namespace Prefab.Automation.Agent;

/// <summary>
/// The node vocabulary of <see cref="AgentVerb.CreateTemplate"/> and <see cref="AgentVerb.UpdateTemplate"/> — a tree of folders and files
/// definable in-line, so one command describes a whole subtree.
/// </summary>
public abstract record NodeSpec
{
    /// <summary>Reads a node — a folder (kind <c>folder</c>, or has <c>children</c>), a file (otherwise), or a <c>{"template":"…"}</c> copy of a stored template.</summary>
    public static NodeSpec? Read(JsonNode? node)
    {
        if (node is not JsonObject json)
        {
            return null;
        }
        var kind = Text(json, "kind")?.ToLowerInvariant();
        // A template key takes precedence over name, kind and children. A node with kind
        // "template" but no string template reads as null.
        if (kind == "template" || json.ContainsKey("template"))
        {
            return Text(json, "template") is { } name ? new EmbeddedTemplate(name) : null;
        }
        // A name that is missing or not a JSON string rejects the node.
        if (Text(json, "name") is not { } fileName)
        {
            return null;
        }
        List<NodeSpec>? children = null;
        // "children": null is treated the same as having no children.
        if (json.TryGetPropertyValue("children", out JsonNode? childrenNode) && childrenNode != null)
        {
            if (childrenNode is not JsonArray array)
            {
                return null;
            }
            children = [];
            foreach (JsonNode? child in array)
            {
                if (Read(child) is { } spec)
                {
                    children.Add(spec);
                }
                else
                {
                    // One unreadable child rejects the whole node, so a partial tree is never
                    // returned.
                    return null;
                }
            }
        }
        // Children without a kind make a folder. Any other explicit kind, such as "file", yields a
        // File and drops the children that were validated.
        if (kind == "folder" || (kind == null && children != null))
        {
            // Null tag entries are skipped. A non-string entry makes GetValue throw rather than
            // being skipped.
            IReadOnlyList<string>? tags = json["tags"] is JsonArray tagArray
                ? [.. tagArray.Select(tag => tag?.GetValue<string>()).OfType<string>()]
                : null;
            return new Folder(fileName, tags, Text(json, "icon"), children ?? []);
        }
        return new File(fileName, Text(json, "contents"));
    }

    /// <summary>
    /// Returns null for any value that is not a JSON string, so "name": 5 counts as missing.
    /// </summary>
    private static string? Text(JsonObject json, string key) =>
        json.TryGetPropertyValue(key, out JsonNode? node) && node is { } value && value.GetValueKind() == System.Text.Json.JsonValueKind.String
            ? value.GetValue<string>()
            : null;

    /// <summary>A folder with its <see cref="Name"/>, optional tags and icon, and its children.</summary>
    public sealed record Folder(
        string Name,
        IReadOnlyList<string>? Tags,
        string? Icon,
        IReadOnlyList<NodeSpec> Children) : NodeSpec;

    /// <summary>A single file with its <see cref="Name"/> and <see cref="Contents"/>.</summary>
    /// <param name="Contents">The file's JSON document; <c>null</c> when none was given.</param>
    public sealed record File(string Name, string? Contents) : NodeSpec;

    /// <summary>A whole subtree named by a stored template.</summary>
    public sealed record EmbeddedTemplate(string Template) : NodeSpec;
}
