/*
 * Holds one key with the list of values it is tested against, keeping unrecognised JSON keys in
 * Extra.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

public sealed class Condition
{
    [JsonPropertyName("key")]
    public required string Key { get; set; }
    [JsonPropertyName("values")]
    public required List<string> Values { get; set; }
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
