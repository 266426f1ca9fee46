/*
 * Each preset carries a required id, a name and a map from variable name to value, with undeclared
 * JSON keys kept in Extra for rewriting.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

// A named set of variable values.
public sealed class ValuePreset
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }
    [JsonPropertyName("name")]
    public required string Name { get; set; }
    [JsonPropertyName("values")]
    public required Dictionary<string, string> Values { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
