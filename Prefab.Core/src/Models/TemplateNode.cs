using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

/// <summary>A node in the template tree. <c>fileContent</c> and <c>children</c> are mutually
/// exclusive in practice: a node is one or the other, depending on the NodeType.</summary>
public sealed class TemplateNode
{
    /// <summary>
    /// The node's identity within the tree; required on read.
    /// </summary>
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>The node type as it is spelled on the wire. A string that isn't one of the
    /// known spellings reads as <see cref="NodeType.Folder" /> but is kept and written back
    /// exactly as it arrived.</summary>
    [JsonPropertyName("nodeType")]
    [JsonRequired]
    public string NodeTypeName { get; set; } = "folder";

    /// <summary>
    /// Derived from NodeTypeName and not written itself, so only the wire spelling is persisted.
    /// </summary>
    [JsonIgnore]
    public NodeType NodeType
    {
        // An unknown spelling parses as Folder, so type checks treat such a node as a folder while
        // its name still round-trips unchanged.
        get => NodeTypeNames.Parse(NodeTypeName);
        set
        {
            // Compares against the parsed current name, not the stored spelling, so assigning
            // Folder to a node with an unknown type name keeps that unknown spelling instead of
            // overwriting it with "folder".
            if (value != NodeTypeNames.Parse(NodeTypeName)) NodeTypeName = NodeTypeNames.Name(value);
        }
    }

    /// <summary>Always present in the JSON wire format, even for FILE nodes.</summary>
    [JsonPropertyName("children")]
    public required List<TemplateNode> Children { get; set; }

    /// <summary>UI state — whether the node's children are shown in the editor — but it's part of
    /// the JSON wire format like any other field (required there, despite its name).</summary>
    [JsonPropertyName("isExpanded")]
    public required bool IsExpanded { get; set; }

    /// <summary>A FILE node's <c>{{variable}}</c>-bearing content, used to create the file on
    /// deployment; absent for folder nodes and blank file nodes.</summary>
    [JsonPropertyName("fileContent")]
    public string? FileContent { get; set; }

    /// <summary>A FILE node's imported bytes, when it has any: the id of an asset in the same
    /// template's <see cref="Assets.AssetStore" />. A node has <see cref="FileContent" /> or
    /// this, never both — see <see cref="HasFileAsset" />.</summary>
    [JsonPropertyName("fileAssetID")]
    public string? FileAssetId { get; set; }

    /// <summary>The asset's size in bytes, kept next to the id so the tree can be drawn without
    /// the asset's bytes.</summary>
    [JsonPropertyName("fileAssetSize")]
    public int? FileAssetSize { get; set; }

    /// <summary>The security-scoped bookmark the imported file was opened by.</summary>
    [JsonPropertyName("fileSourceBookmark")]
    public byte[]? FileSourceBookmark { get; set; }

    /// <summary>Where the imported file was when it was imported — shown, never reopened.</summary>
    [JsonPropertyName("fileSourcePath")]
    public string? FileSourcePath { get; set; }

    /// <summary>A TEMPLATE_REFERENCE node's target, when it has one.</summary>
    [JsonPropertyName("referencedTemplateID")]
    public Guid? ReferencedTemplateId { get; set; }

    /// <summary>The security-scoped bookmark for the node's target.</summary>
    [JsonPropertyName("aliasBookmark")]
    public byte[]? AliasBookmark { get; set; }

    /// <summary>The path the bookmark resolved to, as last remembered.</summary>
    [JsonPropertyName("aliasTargetPath")]
    public string? AliasTargetPath { get; set; }

    /// <summary>A FOLDER node's single icon, a symbol name; absent means the deploying app's own
    /// folder icon.</summary>
    [JsonPropertyName("folderIcon")]
    public string? FolderIcon { get; set; }

    /// <summary>A FOLDER node's tags — Finder tag namesake, but persisted in the template.</summary>
    [JsonPropertyName("folderTags")]
    public List<FolderTag>? FolderTags { get; set; }

    /// <summary>A FOLDER node's colour preset, of the colours a Finder tag can be; superseded,
    /// kept for the record, by <see cref="FolderTags" /> — see <see cref="SetTags" />.</summary>
    [JsonPropertyName("folderColor")]
    public FolderColor? FolderColor { get; set; }

    /// <summary>Whether the node's file carries its bytes as an asset (<see cref="FileAssetId" />)
    /// rather than as <see cref="FileContent" />.</summary>
    [JsonIgnore]
    public bool HasFileAsset => FileAssetId is not null;

    /// <summary>A node whose type name is not one this build knows: it reads as a folder, and
    /// only its spelling is kept.</summary>
    [JsonIgnore]
    public bool IsUnknownKind => !NodeTypeNames.IsKnown(NodeTypeName);

    /// <summary>
    /// Reads through NodeType, so an unknown spelling is never a template reference.
    /// </summary>
    [JsonIgnore]
    public bool IsTemplateReference => NodeType == NodeType.TemplateReference;

    /// <summary>A file node with no bytes of either kind deploys as an empty file.</summary>
    [JsonIgnore]
    public bool WillDeployEmpty => string.IsNullOrEmpty(FileAssetId) && string.IsNullOrEmpty(FileContent);

    /// <summary>A copy of this node with its own extension data and its own child list; the
    /// children themselves and the other reference members are shared with the original.</summary>
    public TemplateNode ShallowCopy()
    {
        // MemberwiseClone shares every reference member, so Extra and Children are replaced below;
        // without that, adding a child or an unknown key to the copy would change the original
        // too.
        TemplateNode copy = (TemplateNode)MemberwiseClone();
        copy.Extra = new Dictionary<string, JsonElement>(Extra, StringComparer.Ordinal);
        // Only the list is new: the child nodes are the same objects, so editing a child through
        // the copy edits it in the original.
        copy.Children = [.. Children];
        return copy;
    }

    /// <summary>Replaces the node's tags with the given ones, normalised as
    /// <see cref="FolderTag.Normalise" /> says, and sets <see cref="FolderColor" /> to the first
    /// tag's colour that isn't None, or to no colour at all when there is none. Does nothing on
    /// anything but a folder node.</summary>
    public void SetTags(IEnumerable<FolderTag> tags)
    {
        // Non-folder nodes, including unknown kinds only if they parse as something else, keep
        // their tags and colour untouched.
        if (NodeType != NodeType.Folder) return;
        List<FolderTag> normalised = FolderTag.Normalise(tags);
        FolderTags = normalised;
        // The colour follows the first coloured tag; for tags Red, Blue it becomes Red, and with
        // only None-coloured tags or no tags it becomes null.
        FolderColor = normalised.FirstOrDefault(tag => tag.Color != Models.FolderColor.None)?.Color;
    }

    /// <summary>The tags the node carries as such: its own, else one tag as a colour's tag would
    /// be, for a node that still says what it is with its colour alone — none, for a node that
    /// says neither.</summary>
    [JsonIgnore]
    public IReadOnlyList<FolderTag> EffectiveTags
    {
        get
        {
            // An empty tag list counts as no tags, so a colour set alone still yields a tag.
            if (FolderTags is { Count: > 0 }) return FolderTags;
            // A colour of None or null gives no name, so FolderColor is known to hold a value
            // whenever the first tag is built.
            if (ColourTagName(FolderColor ?? Models.FolderColor.None) is string name) return [new FolderTag { Name = name, Color = FolderColor!.Value }];
            return [];
        }
    }

    /// <summary>
    /// Only the named presets map to a tag name; None and any value outside them map to null and
    /// produce no tag.
    /// </summary>
    private static string? ColourTagName(FolderColor colour) => colour switch
    {
        Models.FolderColor.None => null,
        Models.FolderColor.Gray => "Gray",
        Models.FolderColor.Green => "Green",
        Models.FolderColor.Purple => "Purple",
        Models.FolderColor.Blue => "Blue",
        Models.FolderColor.Yellow => "Yellow",
        Models.FolderColor.Red => "Red",
        Models.FolderColor.Orange => "Orange",
        _ => null,
    };

    /// <summary>Members of the node's JSON that no property holds, kept so they are written
    /// back.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = [];
}
