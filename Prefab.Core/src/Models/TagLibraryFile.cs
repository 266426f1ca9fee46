/*
 * Holds the tag library container as one value: a required tag list and colour-name map, plus two
 * optional name lists that read as null when absent.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

// The container file's shape as one value: { "colorNames": {...}, "tags": [...],
// "userColoredNames": [...], "finderOwnedNames": [...] }.

namespace Prefab.Core.Models;

public sealed class TagLibraryFile
{
    [JsonPropertyName("tags")]
    public required List<FolderTag> Tags { get; set; }
    [JsonPropertyName("colorNames")]
    public required Dictionary<string, string> ColorNames { get; set; }
    [JsonPropertyName("userColoredNames")]
    public List<string>? UserColoredNames { get; set; }
    [JsonPropertyName("finderOwnedNames")]
    public List<string>? FinderOwnedNames { get; set; }

    /// <summary>
    /// Keys other than the four listed are kept here and written back.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
