using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Prefab.Core.Json;

/// <summary>
/// Canonicalises JSON: object keys sorted by UTF-16 code unit, no whitespace,
/// and every other value printed as <see cref="JsonNode.ToJsonString"/>
/// prints it.
/// </summary>
public static class JsonCanonicaliser
{
    /// <summary>
    /// Canonicalises a JSON document held as text.
    /// </summary>
    public static string Canonicalise(string json)
    {
        // Parsing a document that is just null gives a null node, which is written as null.
        var node = JsonNode.Parse(json, documentOptions: new JsonDocumentOptions
        {
            // Comments and trailing commas are rejected.
            CommentHandling = JsonCommentHandling.Disallow,
            AllowTrailingCommas = false,
        });

        return Canonicalise(node);
    }

    /// <summary>
    /// Canonicalises a JSON document held as UTF-8.
    /// </summary>
    public static string Canonicalise(ReadOnlySpan<byte> utf8)
    {
        // Invalid UTF-8 is replaced rather than rejected by GetString before the parse sees it.
        return Canonicalise(Encoding.UTF8.GetString(utf8));
    }

    private static string Canonicalise(JsonNode node)
    {
        var builder = new StringBuilder();
        Write(builder, node);
        return builder.ToString();
    }

    private static void Write(StringBuilder builder, JsonNode node)
    {
        switch (node)
        {
            case null:
                builder.Append("null");
                break;

            case JsonObject obj:
                builder.Append('{');
                var first = true;
                // Ordinal order is UTF-16 code-unit order, so "B" comes before "a" and "Z" before
                // "_".
                foreach (var key in obj.Select(pair => pair.Key).OrderBy(key => key, StringComparer.Ordinal))
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }

                    first = false;

                    // The key is escaped as a string value is.
                    builder.Append(JsonSerializer.Serialize(key));
                    builder.Append(':');
                    // A JSON null value arrives as a null node and is written as null by the first
                    // case.
                    Write(builder, obj[key]);
                }

                builder.Append('}');
                break;

            case JsonArray array:
                builder.Append('[');
                for (var index = 0; index < array.Count; index++)
                {
                    if (index > 0)
                    {
                        builder.Append(',');
                    }

                    Write(builder, array[index]);
                }

                builder.Append(']');
                break;

            default:
                // Numbers keep the text they were parsed from or the value they were given, so 1.0
                // and 1 stay different.
                builder.Append(node.ToJsonString());
                break;
        }
    }
}
