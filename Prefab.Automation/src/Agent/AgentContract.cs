/*
 * Defines the JSON shapes of an agent command (id, verb name, optional payload) and of its reply.
 * Replies are built only through the factory methods: success with optional detail fields, or
 * failure with a message.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Prefab.Automation.Agent;

public sealed class AgentCommand
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("verb")]
    public string VerbName { get; set; } = string.Empty;

    [JsonPropertyName("payload")]
    public AgentPayload? Payload { get; set; }

    /// <summary>
    /// Not serialized; parses VerbName again on each read.
    /// </summary>
    [JsonIgnore]
    public AgentVerb Verb => AgentVerbs.Parse(VerbName);
}

public sealed class AgentResult
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("error")]
    public string? Error { get; set; }

    /// <summary>Reply fields; an empty set is stored as <c>null</c>.</summary>
    [JsonPropertyName("detail")]
    public JsonObject? Detail { get; set; }

    public static AgentResult Ok(JsonObject? detail = null) => new()
    {
        Success = true,
        Detail = detail is { Count: > 0 } ? detail : null,
    };

    /// <summary>
    /// Passing no pairs yields an empty object, which the other overload stores as null.
    /// </summary>
    public static AgentResult Ok(params (string Key, JsonNode? Value)[] detail)
    {
        JsonObject obj = [];
        foreach ((var key, JsonNode? value) in detail)
        {
            // Indexer assignment overwrites, so a repeated key keeps its last value:
            // ("a",1),("a",2) gives {"a":2}.
            obj[key] = value;
        }
        return Ok(obj);
    }

    public static AgentResult Failure(string message) => new() { Success = false, Error = message };

    /// <summary>Builds a <c>JsonArray</c> from strings.</summary>
    public static JsonArray Strings(IEnumerable<string> values) => [.. values.Select(value => (JsonNode?)value)];
}
