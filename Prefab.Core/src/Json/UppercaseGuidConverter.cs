using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Json;

/// <summary>
/// Reads and writes a <see cref="Guid"/> as an uppercase, hyphenated string —
/// .NET's <c>"D"</c> format, uppercased.
///
/// Reading accepts whatever <see cref="Guid.TryParse(string, out Guid)"/>
/// accepts, but writing produces one shape.
/// </summary>
public sealed class UppercaseGuidConverter : JsonConverter<Guid>
{
    public override Guid Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var text = reader.GetString();
        // TryParse also accepts braces, parentheses, no hyphens and lowercase, so "{...}" reads
        // like the hyphenated form.
        if (text is null || !Guid.TryParse(text, out var guid))
        {
            throw new JsonException($"'{text}' is not a UUID");
        }

        return guid;
    }

    public override void Write(
        Utf8JsonWriter writer,
        Guid value,
        JsonSerializerOptions options)
    {
        // Lowercase or braced input is written back as uppercase hyphenated text, so a read then a
        // write can change the text.
        writer.WriteStringValue(value.ToString("D").ToUpperInvariant());
    }
}
