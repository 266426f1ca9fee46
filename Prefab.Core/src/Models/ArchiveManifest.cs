/*
 * Describes an exported template archive as one JSON object: the required format version, export
 * time and templates, plus optional placeholders, root ids and actions that stay null when absent.
 * Keys with no matching property land in Extra, so they are written back unchanged.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

// The manifest of an exported template archive.

namespace Prefab.Core.Models;

public sealed class ArchiveManifest
{
    [JsonPropertyName("formatVersion")]
    public required int FormatVersion { get; set; }
    [JsonPropertyName("exportedAt")]
    public required PrefabDate ExportedAt { get; set; }
    [JsonPropertyName("appVersion")]
    public string? AppVersion { get; set; }
    [JsonPropertyName("templates")]
    public required List<Template> Templates { get; set; }
    [JsonPropertyName("globalPlaceholders")]
    public List<TemplateVariable>? GlobalPlaceholders { get; set; }
    [JsonPropertyName("rootTemplateIDs")]
    public List<Guid>? RootTemplateIds { get; set; }
    [JsonPropertyName("globalActions")]
    public List<ActionDefinition>? GlobalActions { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
