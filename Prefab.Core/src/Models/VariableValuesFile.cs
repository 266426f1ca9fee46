using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

// The container file's shape - { "remembered": { templateID: {name: value} },
// "presets": [...] }.
//
// The remembered keys are template ids as strings, kept exactly as they were written.
public sealed class VariableValuesFile
{
    [JsonPropertyName("remembered")]
    public required Dictionary<string, Dictionary<string, string>> Remembered { get; set; }
    [JsonPropertyName("presets")]
    public required List<ValuePreset> Presets { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
