using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;

namespace Prefab.Office;

/// <summary>
/// Regex helpers shared by the Word, PowerPoint, and Excel template handlers. Every pattern is
/// compiled once and cached, a template batch applies the same few patterns to hundreds of parts.
/// </summary>
internal static class OfficeXml
{
    /// <summary>The <c>{{Name}}</c> pattern every template handler replaces.</summary>
    internal static Regex Placeholder => Prefab.Core.Placeholders.PlaceholderPattern.Matcher;

    /// <summary>Matches an element's inner content (the text between the start and end tags).</summary>
    internal static Regex Run(string element)
    {
        // The cache is keyed by element name, so each pattern is built once. The optional
        // attribute group must end in a character other than '/' or '>', which keeps a
        // self-closing tag such as <w:t/> from being taken as a start tag.
        return RunPatterns.GetOrAdd(element, static name => new Regex(
            $@"(<{Regex.Escape(name)}(?:\s[^>]*[^/>])?>)(.*?)(</{Regex.Escape(name)}>)",
            RegexOptions.Compiled | RegexOptions.Singleline));
    }

    /// <summary>Matches an element's whole start tag, end tag, and content: the unit the
    /// repetition passes work on. The space or <c>&gt;</c> after the name keeps <c>si</c> from also
    /// matching <c>sim</c> and the like.</summary>
    internal static Regex Container(string element)
    {
        return ContainerPatterns.GetOrAdd(element, static name => new Regex(
            $@"<{Regex.Escape(name)}(?:\s[^>]*)?(?<!/)>.*?</{Regex.Escape(name)}>",
            RegexOptions.Compiled | RegexOptions.Singleline));
    }

    /// <summary>Matches the quoted value of <paramref name="attribute"/> on a start or
    /// self-closing <paramref name="element"/> tag; the value is capture group two.</summary>
    internal static Regex Attribute(string element, string attribute)
    {
        return AttributePatterns.GetOrAdd($"{element}\u0001{attribute}", (string _) => new Regex(
            $@"(<{Regex.Escape(element)}[^>]*?\s{Regex.Escape(attribute)}="")([^""]*)""",
            RegexOptions.Compiled));
    }
    private static readonly ConcurrentDictionary<string, Regex> RunPatterns = new(StringComparer.Ordinal);
    private static readonly ConcurrentDictionary<string, Regex> ContainerPatterns = new(StringComparer.Ordinal);
    private static readonly ConcurrentDictionary<string, Regex> AttributePatterns = new(StringComparer.Ordinal);

    /// <summary>XML-escapes a value for insertion as element text.</summary>
    internal static string Escaped(string value) =>
        value.Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal);

    /// <summary>XML-escapes a value for insertion as an attribute value, which in SpreadsheetML is
    /// always double-quoted.</summary>
    internal static string EscapedAttribute(string value)
    {
        // Escaped has already replaced '&', so the &quot; entity added here is never escaped a
        // second time.
        return Escaped(value).Replace("\"", "&quot;", StringComparison.Ordinal);
    }

    /// <summary>Decodes the XML entities in a stored value to readable text.</summary>
    internal static string Unescaped(string value) =>
        value.Replace("&quot;", "\"", StringComparison.Ordinal).Replace("&apos;", "'", StringComparison.Ordinal)
            .Replace("&lt;", "<", StringComparison.Ordinal)
            .Replace("&gt;", ">", StringComparison.Ordinal)
            .Replace("&amp;", "&", StringComparison.Ordinal);

    /// <summary>
    /// Walks <paramref name="xml"/> once, container by container, replacing each
    /// <paramref name="element"/> with <paramref name="body"/>'s result. The body is handed the
    /// matched text; the rest is copied as is.
    /// </summary>
    internal static string ForEachContainer(string xml, string element, Func<string, string> body)
    {
        // Matches are lazy and do not overlap, so a container nested in another of the same name
        // is handed to the body only as part of the outer match.
        MatchCollection containers = Container(element).Matches(xml);
        // With no match, the input instance is returned unchanged and no copy is made.
        if (containers.Count == 0)
        {
            return xml;
        }
        StringBuilder output = new(xml.Length);
        int copiedThrough = 0;
        foreach (Match container in containers)
        {
            // Copies the text between the previous match and this one. On the first pass that is
            // everything before the first match.
            output.Append(xml, copiedThrough, container.Index - copiedThrough);
            // A null result from the body keeps the original container rather than dropping it.
            output.Append(body(container.Value) ?? container.Value);
            copiedThrough = container.Index + container.Length;
        }
        // Copies whatever follows the last match. For a 100-character string whose last match ends
        // at 80, that is 20 characters.
        output.Append(xml, copiedThrough, xml.Length - copiedThrough);
        return output.ToString();
    }
}
