using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

/// <summary>An action a template runs once on the folder it created.</summary>
public sealed class PostCreationAction
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }

    [JsonPropertyName("isEnabled")]
    public required bool Enabled { get; set; }

    [JsonPropertyName("actionType")]
    public required ActionType ActionType { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = [];
}
