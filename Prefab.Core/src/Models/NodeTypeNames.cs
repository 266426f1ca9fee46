/*
 * Maps NodeType values to and from their stored words, falling back to Folder in both directions
 * for anything unrecognised.
 */
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

public static class NodeTypeNames
{
    public const string Folder = "folder";
    public const string File = "file";
    public const string TemplateReference = "templateReference";
    public const string Alias = "alias";

    // The back end treats "anything else" as a plain folder, not as an error.
    public static NodeType Parse(string word) => word switch
    {
        File => NodeType.File,
        TemplateReference => NodeType.TemplateReference,
        Alias => NodeType.Alias,
        _ => NodeType.Folder,
    };

    /// <summary>
    /// An enum value outside the four named cases, for example one cast from an integer, comes out
    /// as the folder word.
    /// </summary>
    public static string Name(NodeType type) => type switch
    {
        NodeType.Folder => Folder,
        NodeType.File => File,
        NodeType.TemplateReference => TemplateReference,
        NodeType.Alias => Alias,
        _ => Folder,
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "Folder" is not known here even though Parse still
    /// maps it to Folder.
    /// </summary>
    public static bool IsKnown(string word) => word is Folder or File or TemplateReference or Alias;
}
