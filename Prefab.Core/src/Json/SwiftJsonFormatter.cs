using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Prefab.Core.Json;

/// <summary>
/// Prints a <see cref="JsonNode"/> in the pretty-printed, key-sorted layout of
/// Swift's <c>JSONSerialization</c>.
///
/// <list type="bullet">
///   <item>two spaces per depth level and <c>" : "</c> after a key;</item>
///   <item>keys ordered by UTF-16 code unit;</item>
///   <item>a string escaped with <c>\"</c>, <c>\\</c>, <c>\/</c>,
///     <c>\b</c>, <c>\f</c>, <c>\n</c>, <c>\r</c> and <c>\t</c>, any other
///     control below 0x20 as a <c>\u</c> escape with lowercase hex digits,
///     and every other character as it is;</item>
///   <item>empty containers as <c>[\n\n]</c> / <c>{\n\n}</c>, with the
///     closing bracket indented to the enclosing depth.</item>
/// </list>
/// </summary>
public static class SwiftJsonFormatter
{
    private const string IndentUnit = "  ";

    /// <summary>
    /// The document as text.
    /// </summary>
    public static string Format(JsonNode node)
    {
        var builder = new StringBuilder();
        WriteValue(builder, node, depth: 0);

        return builder.ToString();
    }

    /// <summary>
    /// The document as UTF-8 bytes, with no byte-order mark.
    /// </summary>
    public static byte[] FormatToUtf8(JsonNode node)
    {
        // UTF8Encoding(false) keeps GetBytes free of a byte-order mark.
        return new UTF8Encoding(false).GetBytes(Format(node));
    }

    private static void WriteValue(StringBuilder builder, JsonNode? node, int depth)
    {
        switch (node)
        {
            case null:
                builder.Append("null");
                break;

            case JsonObject obj:
                WriteObject(builder, obj, depth);
                break;

            case JsonArray array:
                WriteArray(builder, array, depth);
                break;

            case JsonValue:
                // A string is escaped by this emitter, not by ToJsonString.
                if (node.GetValueKind() == JsonValueKind.String)
                {
                    // Going through WriteString makes / come out as \/ and leaves non-ASCII
                    // verbatim, unlike ToJsonString.
                    WriteString(builder, node.GetValue<string>());
                }
                else
                {
                    // Numbers, booleans and null keep ToJsonString's text.
                    builder.Append(node.ToJsonString());
                }
                break;

            default:
                builder.Append(node.ToJsonString());
                break;
        }
    }

    private static void WriteObject(StringBuilder builder, JsonObject obj, int depth)
    {
        var innerIndent = Indent(depth + 1);

        if (obj.Count == 0)
        {
            // At depth 1 an empty object prints as "{", a blank line, two spaces, then "}".
            builder.Append("{\n\n").Append(Indent(depth)).Append('}');
            return;
        }

        builder.Append("{\n");

        var first = true;

        // Ordinal is UTF-16 code-unit order.
        foreach (var key in obj.Select(pair => pair.Key).OrderBy(key => key, StringComparer.Ordinal))
        {
            if (!first)
            {
                // The comma goes straight after the previous value, before the newline, with no
                // trailing comma after the last.
                builder.Append(",\n");
            }

            first = false;

            // Indentation, the key quoted as a string, ` : `, and the value
            // one level deeper.
            builder.Append(innerIndent);
            // Keys go through the same escaping as string values, so a / in a key also prints as
            // \/.
            WriteString(builder, key);
            builder.Append(" : ");
            WriteValue(builder, obj[key], depth + 1);
        }

        builder.Append('\n').Append(Indent(depth)).Append('}');
    }

    private static void WriteArray(StringBuilder builder, JsonArray array, int depth)
    {
        // `[\n` + `\n` + indentation of the enclosing depth + `]`.
        if (array.Count == 0)
        {
            // At depth 0 an empty array prints as "[", a blank line, then "]".
            builder.Append("[\n\n").Append(Indent(depth)).Append(']');
            return;
        }

        var innerIndent = Indent(depth + 1);
        builder.Append("[\n");

        for (var index = 0; index < array.Count; index++)
        {
            if (index > 0)
            {
                builder.Append(",\n");
            }

            builder.Append(innerIndent);
            // Elements keep their order; only object keys are sorted.
            WriteValue(builder, array[index], depth + 1);
        }

        builder.Append('\n').Append(Indent(depth)).Append(']');
    }

    // The short escapes, a \u escape for any other control below 0x20, and
    // every other character verbatim.
    private static void WriteString(StringBuilder builder, string value)
    {
        builder.Append('"');

        foreach (var character in value)
        {
            switch (character)
            {
                case '"':
                    builder.Append("\\\"");
                    break;

                case '\\':
                    builder.Append("\\\\");
                    break;

                case '/':
                    builder.Append("\\/");
                    break;

                case '\b':
                    builder.Append("\\b");
                    break;

                case '\f':
                    builder.Append("\\f");
                    break;

                case '\n':
                    builder.Append("\\n");
                    break;

                case '\r':
                    builder.Append("\\r");
                    break;

                case '\t':
                    builder.Append("\\t");
                    break;

                default:
                    if (character < 0x20)
                    {
                        builder.Append(@"\u").Append(((int)character).ToString("x4"));
                    }
                    else
                    {
                        // Surrogate pairs are appended one code unit at a time, so characters
                        // beyond the basic plane print unchanged.
                        builder.Append(character);
                    }
                    break;
            }
        }

        builder.Append('"');
    }

    private static string Indent(int depth)
    {
        // Depth 3 gives six spaces.
        return string.Concat(Enumerable.Repeat(IndentUnit, depth));
    }
}
