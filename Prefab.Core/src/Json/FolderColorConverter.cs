using Prefab.Core.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Json;

/// <summary>
/// Reads and writes <see cref="FolderColor"/> as an integer. A value that is
/// not a defined colour fails the read.
///
/// The number is written, never a name.
/// </summary>
public sealed class FolderColorConverter : JsonConverter<FolderColor>
{
    public override FolderColor Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // A string such as "3" fails here rather than being parsed as a number.
        if (reader.TokenType != JsonTokenType.Number)
        {
            throw new JsonException($"A folder colour is a number from 0 to 7, not {reader.TokenType}");
        }

        // GetInt32 throws for a fraction or a value outside int range, so 2.5 fails before the
        // defined-value check.
        var number = reader.GetInt32();
        // Only named members pass; a flags-style combination of two members fails unless it is
        // itself defined.
        if (!Enum.IsDefined(typeof(FolderColor), number))
        {
            throw new JsonException($"{number} is not a folder colour Prefab knows about");
        }

        return (FolderColor)number;
    }

    public override void Write(
        Utf8JsonWriter writer,
        FolderColor value,
        JsonSerializerOptions options)
    {
        writer.WriteNumberValue((int)value);
    }
}
