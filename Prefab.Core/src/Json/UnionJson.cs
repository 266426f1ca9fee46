using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Prefab.Core.Json;

/// <summary>
/// The shared shape of a Prefab union.
///
/// A union is an object holding one key, and the key is the case. The key
/// decides what the payload is; a case that needs no payload still owns its
/// key, with an empty object as its payload.
///
/// Keys in the payload that the case does not know are kept and written back
/// after the case's own keys, instead of raising an error.
/// </summary>
internal static class UnionJson
{
    /// <summary>
    /// Reads the case and its payload off a union written as an object, with
    /// the payload cloned off its container before the caller starts on it.
    /// </summary>
    internal static (string Name, JsonObject Payload) ReadCase(
        ref Utf8JsonReader reader,
        JsonSerializerOptions options,
        string what)
    {
        // A JSON null comes back as null and fails here, as does any non-object, which fails
        // inside the deserialiser.
        var container = JsonSerializer.Deserialize<JsonObject>(ref reader, options)
            ?? throw new JsonException($"Expected an object holding {what}");

        // Zero keys and two or more keys both fail, so an empty object is never read as a case.
        if (container.Count != 1)
        {
            // One key or it is not one of these at all.
            throw new JsonException(
                $"Expected {what} to be an object with one key naming the case, found {container.Count}");
        }

        var only = container.First();
        
        // A case with no payload must still hold an empty object; null, an array or a scalar fails
        // here.
        if (only.Value is not JsonObject payload)
        {
            throw new JsonException($"The payload of '{only.Key}' is not an object");
        }

        // A detached copy, free of the container, that the caller may edit.
        return (only.Key, (JsonObject)payload.DeepClone());
    }

    /// <summary>
    /// Takes a key the case exists for off the payload, and reads it — a
    /// missing key or one that will not parse fails the read by name.
    /// </summary>
    internal static T Required<T>(
        JsonObject payload, string key, string caseName, JsonSerializerOptions options)
    {
        if (!payload.TryGetPropertyValue(key, out var node))
        {
            throw new JsonException($"'{caseName}' is missing its '{key}'");
        }

        // Removed before parsing, so a key that fails to parse is not left behind in the leftovers
        // either way.
        payload.Remove(key);

        return JsonSerializer.Deserialize<T>(node, options)
            ?? throw new JsonException($"'{caseName}' has a '{key}' that could not be read");
    }

    /// <summary>
    /// The payload left once the keys a case exists for have been taken off.
    ///
    /// <c>null</c> when there is none, rather than an empty object that means
    /// the same thing.
    /// </summary>
    internal static JsonObject Leftovers(JsonObject payload)
    {
        // An empty payload maps to null so a trigger with nothing extra compares and writes as one
        // with no leftovers.
        return payload.Count > 0 ? payload : null;
    }

    /// <summary>
    /// Writes the case with the keys the case exists for first and the
    /// leftovers after them.
    /// </summary>
    internal static void WriteCase(
        Utf8JsonWriter writer,
        string caseName,
        JsonObject payload,
        JsonObject extra)
    {
        // Leftover keys are added after the case's own keys; a leftover with the same name as an
        // own key replaces it.
        if (extra is not null)
        {
            foreach (var key in extra)
            {
                // A JSON null has no node to clone.
                payload[key.Key] = key.Value?.DeepClone();
            }
        }

        writer.WriteStartObject();
        writer.WritePropertyName(caseName);
        // The payload is written in insertion order here; sorting is left to the formatter or
        // canonicaliser.
        payload.WriteTo(writer);
        writer.WriteEndObject();
    }
}
