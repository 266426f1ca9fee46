using Prefab.Core.Models;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Json;

/// <summary>
/// Reads and writes <see cref="PrefabDate"/> as the JSON number of seconds
/// since 2001-01-01.
/// </summary>
public sealed class PrefabDateReferenceSecondsConverter : JsonConverter<PrefabDate>
{
    public override PrefabDate Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // Only a number is accepted; an ISO string in an app group file fails here.
        if (reader.TokenType != JsonTokenType.Number)
        {
            throw new JsonException(
                $"A date in an app group file is a number of seconds since 2001-01-01, not {reader.TokenType}");
        }

        // Fractions are kept, so 1.5 reads as one and a half seconds past the reference date.
        return new PrefabDate(reader.GetDouble());
    }

    public override void Write(
        Utf8JsonWriter writer,
        PrefabDate value,
        JsonSerializerOptions options)
    {
        writer.WriteNumberValue(value.ReferenceSeconds);
    }
}

/// <summary>
/// Reads and writes <see cref="PrefabDate"/> as an ISO 8601 string: universal
/// time, whole seconds, capital Z.
/// </summary>
public sealed class PrefabDateIso8601Converter : JsonConverter<PrefabDate>
{
    private const string Format = "yyyy-MM-dd'T'HH:mm:ss'Z'";

    public override PrefabDate Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // GetString throws on a number token, so only strings reach the parse.
        var text = reader.GetString();

        // A text without a zone is taken as universal time.
        if (text is null
            || !DateTimeOffset.TryParse(
                text,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out var parsed))
        {
            // A null token reaches here too, giving the message an empty quoted value.
            throw new JsonException($"'{text}' is not an ISO 8601 date");
        }

        return PrefabDate.FromDateTimeOffset(parsed);
    }

    public override void Write(
        Utf8JsonWriter writer,
        PrefabDate value,
        JsonSerializerOptions options)
    {
        // Whole seconds, universal.
        var universal = value.TruncatedToSecond().ToDateTimeOffset().ToUniversalTime();
        // Truncation drops fractions, so 12.9 seconds past the reference is written as
        // 2001-01-01T00:00:12Z, and a read after a write loses the fraction.
        writer.WriteStringValue(universal.ToString(Format, CultureInfo.InvariantCulture));
    }
}
