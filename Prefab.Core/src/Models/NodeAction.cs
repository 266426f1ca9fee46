using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

/// <summary>An action attached to one node of the tree: either a link to an
/// <see cref="ActionDefinition" /> by id, or an inline body of its own.</summary>
public sealed class NodeAction
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }

    [JsonPropertyName("sourceNodeID")]
    public required Guid SourceNodeId { get; set; }

    /// <summary>The definition this action runs; null when the action carries its own body.</summary>
    [JsonPropertyName("actionDefinitionID")]
    public Guid? ActionDefinitionId { get; set; }

    [JsonPropertyName("label")]
    public required string Label { get; set; }

    [JsonPropertyName("actionType")]
    public required ActionType ActionType { get; set; }

    [JsonPropertyName("isEnabled")]
    public required bool Enabled { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = [];
}
