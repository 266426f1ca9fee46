using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

/// <summary>A named action with its trigger: one of a template's own, a global one, or a watched
/// folder's rule.</summary>
public sealed class ActionDefinition
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("isEnabled")]
    public required bool Enabled { get; set; }

    [JsonPropertyName("trigger")]
    public required ActionTrigger Trigger { get; set; }

    [JsonPropertyName("actionType")]
    public required ActionType ActionType { get; set; }

    /// <summary>Members of the action's JSON that no property holds, kept so they are written
    /// back.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = [];

    /// <summary>A copy under a new id and the given name; the trigger and type are the same
    /// immutable records.</summary>
    public ActionDefinition Duplicated(string newName) => new()
    {
        Id = Guid.NewGuid(),
        Name = newName,
        Enabled = Enabled,
        Trigger = Trigger,
        ActionType = ActionType,
        Extra = new Dictionary<string, JsonElement>(Extra, StringComparer.Ordinal),
    };
}
