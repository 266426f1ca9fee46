using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

// One thing to tick off in a project: a folder, or a file with a body to write into
// it.
public sealed class QuickAddItem
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }
    [JsonPropertyName("title")]
    public required string Title { get; set; }
    [JsonPropertyName("subtitle")]
    public required string Subtitle { get; set; }
    [JsonPropertyName("icon")]
    public required string Icon { get; set; }
    [JsonPropertyName("isFolder")]
    public required bool IsFolder { get; set; }
    [JsonPropertyName("nodeName")]
    public required string NodeName { get; set; }
    [JsonPropertyName("content")]
    public required string Content { get; set; }

    // A copy, never the same value, made by writing the item out and reading it back.
    public QuickAddItem Copy() => PrefabJson.Read<QuickAddItem>(PrefabJson.Write(this, PrefabJson.AppGroup), PrefabJson.AppGroup);

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
