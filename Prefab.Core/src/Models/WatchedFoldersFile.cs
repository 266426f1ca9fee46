using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

// The container file's shape as one value: { "folders": [...], "runs": [...] }.
public sealed class WatchedFoldersFile
{
    [JsonPropertyName("folders")]
    public required List<WatchedFolder> Folders { get; set; }
    [JsonPropertyName("runs")]
    public required List<RuleRun> Runs { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
