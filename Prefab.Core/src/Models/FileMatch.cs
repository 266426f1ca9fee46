/*
 * Describes which files a watching trigger matches, by an extension list, a hidden-file flag and
 * an optional name pattern, keeping unknown JSON keys in Extra.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

public sealed class FileMatch
{
    [JsonPropertyName("extensions")]
    public required List<string> Extensions { get; set; }
    [JsonPropertyName("ignoreHidden")]
    public required bool IgnoreHidden { get; set; }
    // A file from templates saved before this option existed never wrote it.
    [JsonPropertyName("includeModified")]
    [AbsentMeansDefault]
    public bool IncludeModified { get; set; }
    /// <summary>
    /// Null when the key is absent from the JSON.
    /// </summary>
    [JsonPropertyName("namePattern")]
    public string? NamePattern { get; set; }
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
