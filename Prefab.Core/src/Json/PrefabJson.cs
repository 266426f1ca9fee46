using Prefab.Core.Models;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Prefab.Core.Json;

/// <summary>
/// The serializer options Prefab's files are read and written with, and the
/// read and write helpers that use them.
///
/// <list type="bullet">
///   <item>Output is laid out by <see cref="SwiftJsonFormatter"/>.</item>
///   <item><see cref="AppGroup"/> writes a date as seconds since 2001-01-01
///     (<see cref="PrefabDateReferenceSecondsConverter"/>).</item>
///   <item><see cref="Archive"/> writes a date as an ISO 8601 string —
///     universal time, whole seconds, capital Z
///     (<see cref="PrefabDateIso8601Converter"/>).</item>
/// </list>
/// </summary>
public static class PrefabJson
{
    /// <summary>
    /// Options with dates as seconds since 2001-01-01.
    /// </summary>
    public static JsonSerializerOptions AppGroup { get; } =
        Build(new PrefabDateReferenceSecondsConverter());

    /// <summary>
    /// Options with dates as ISO 8601 strings.
    /// </summary>
    public static JsonSerializerOptions Archive { get; } =
        Build(new PrefabDateIso8601Converter());

    private static JsonSerializerOptions Build(JsonConverter dateConverter)
    {
        // A new options object per call, so AppGroup and Archive share nothing and differ only in
        // the date converter.
        return new JsonSerializerOptions
        {
            // A null property is left out of the output.
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,

            // Keys are written and read exactly as declared, so no naming
            // policy and no case folding.
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = false,

            // A number is a number; a number written as a string is rejected.
            NumberHandling = JsonNumberHandling.Strict,

            // No comments and no trailing commas.
            ReadCommentHandling = JsonCommentHandling.Disallow,
            AllowTrailingCommas = false,

            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,

            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers = { AbsenceTracking.Modifier },
            },

            Converters =
            {
                dateConverter,
                new UppercaseGuidConverter(),
            },
        };
    }

    /// <summary>
    /// Reads a Prefab JSON document held as UTF-8.
    /// </summary>
    public static T Read<T>(ReadOnlySpan<byte> utf8, JsonSerializerOptions options)
    {
        // A document that is just null reads as null and fails here rather than giving the caller
        // null.
        return JsonSerializer.Deserialize<T>(utf8, options)
            ?? throw new JsonException($"The JSON held null where a {typeof(T).Name} was expected");
    }

    /// <summary>
    /// Reads a Prefab JSON document held as text.
    /// </summary>
    public static T Read<T>(string json, JsonSerializerOptions options)
    {
        return JsonSerializer.Deserialize<T>(json, options)
            ?? throw new JsonException($"The JSON held null where a {typeof(T).Name} was expected");
    }

    /// <summary>
    /// Writes a Prefab JSON document as UTF-8, laid out by
    /// <see cref="SwiftJsonFormatter"/>.
    /// </summary>
    public static byte[] Write<T>(T value, JsonSerializerOptions options)
    {
        // The value goes to a node first so the formatter, not the serializer, decides layout and
        // key order.
        return SwiftJsonFormatter.FormatToUtf8(ToNode(value, options));
    }

    /// <summary>
    /// <see cref="Write{T}(T,JsonSerializerOptions)"/>, as text.
    /// </summary>
    public static string WriteToString<T>(T value, JsonSerializerOptions options)
    {
        return SwiftJsonFormatter.Format(ToNode(value, options));
    }

    private static System.Text.Json.Nodes.JsonNode? ToNode<T>(T value, JsonSerializerOptions options)
    {
        // A value that serializes to null gives a null node, which the formatter writes as null.
        return JsonSerializer.SerializeToNode(value, options);
    }
}
