using Prefab.Core.Files;
using Prefab.Core.Models;

namespace Prefab.App.Structure;

/// <summary>How a tree is told apart from one with the same rows in a different order.</summary>
public static class TreeOrders
{
    /// <summary>The order's name in its menu and its real accessible name.</summary>
    public static string Title(this TreeOrder order) => order switch
    {
        TreeOrder.FoldersFirst => "Folders First",
        TreeOrder.FilesFirst => "Files First",
        TreeOrder.NameAscending => "Name A–Z",
        TreeOrder.NameDescending => "Name Z–A",
        _ => "Group by Kind",
    };

    /// <summary>Every order, in the order the menu shows them.</summary>
    public static IReadOnlyList<TreeOrder> All { get; } =
    [
        TreeOrder.FoldersFirst,
        TreeOrder.FilesFirst,
        TreeOrder.NameAscending,
        TreeOrder.NameDescending,
        TreeOrder.ByKind,
    ];
}

/// <summary>
/// What a node <em>is</em>, as words a sighted person can read and a screen reader can
/// speak, together with the glyph and tint that show its kind.
/// </summary>
public static class NodeKind
{
    /// <summary>The node's kind as a sentence: "Folder", "Word document", and so on.</summary>
    public static string Name(TemplateNode node) => node.NodeType switch
    {
        NodeType.Folder => "Folder",
        NodeType.Alias => "Alias",
        NodeType.TemplateReference => "Embedded template",
        _ => FileKindName(node.Name),
    };

    /// <summary>
    /// The kind <see cref="FileTypeRegistry.ForFileName"/> names <paramref name="fileName"/> as,
    /// spelled so a sentence can carry it.
    /// </summary>
    public static string FileKindName(string fileName)
    {
        // Only the DisplayName from the registry is used; the literal "Unknown" is the one name
        // replaced with the plain word "File".
        var display = FileTypeRegistry.ForFileName(fileName).DisplayName;

        if (display == "Unknown")
        {
            return "File";
        }

        // A kind whose name already ends in a noun stands as it is; any other gets "file" after it.
        string[] nouns =
        [
            "Document", "Image", "Spreadsheet", "Presentation", "Audio", "Video",
            "Archive", "File", "Config", "Database", "Font", "Icon", "Script", "List",
            "Readme", "License", "Makefile", "Dockerfile", "Executable", "Canvas", "Base",
        ];

        // The match is a case-sensitive suffix test, so "Word Document" stays as it is while
        // "Markdown" becomes "Markdown file". A name ending in lowercase "document" would still
        // get " file" added.
        return nouns.Any(noun => display.EndsWith(noun, StringComparison.Ordinal))
            ? display
            : display + " file";
    }

    /// <summary>The Segoe Fluent glyph for a node, by kind.</summary>
    public static string Glyph(TemplateNode node) => node.NodeType switch
    {
        NodeType.Folder => "\uE8D5",
        NodeType.Alias => "\uE72D",
        NodeType.TemplateReference => "\uE81E",
        _ => "\uE729",
    };

    /// <summary>The resource key of the decorative tint a node's glyph wears, by kind.</summary>
    public static string TintKey(TemplateNode node) => node.NodeType switch
    {
        NodeType.Folder => "PrefabDomainFolderBrush",
        NodeType.Alias => "PrefabCanvasAliasBrush",
        NodeType.TemplateReference => "PrefabCanvasEmbeddedBrush",
        _ => "PrefabDomainFileBrush",
    };
}
