using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace Prefab.Platform;

/// A Prefab link such as `prefab://deploy?template=...`.
///
/// There is no server. Deploying is a link a website can hand the user, so a "deploy" button is a
/// hyperlink, and the platform does the rest.
/// <example>
/// <code language="text">prefab://deploy?template=8F1B2C4D-5E6A-475B-8C9D-0E1F2A3B4C5D&amp;path=%2FUsers%2Ffoo%2FDesktop%2FSite&amp;prompt=0&amp;values=eyJVUk0iOiJ4In0&amp;request=9c1e
/// </code>
/// </example>
public sealed record DeployLink
{
    /// Always "prefab".
    public const string Scheme = "prefab";

    /// Always "deploy".
    public const string Host = "deploy";

    /// Which template to use. A GUID, upper-cased; see `Template.Identifier`.
    public required Guid TemplateId { get; init; }

    /// Where to make it, e.g. `~/Sites` or `D:\WebSites`. Empty leaves the choice to the
    /// platform: prompt, or remember the last place used.
    public string? TargetPath { get; init; }

    /// Always ask, even when values are supplied. For links that want the user's eyes.
    public bool Prompt { get; init; }

    /// Values for the template's prompts, keyed by slot name. Who made the link decided these;
    /// the template still says which are secret and which are required.
    public IReadOnlyDictionary<string, string> Values { get; init; } = new Dictionary<string, string>(StringComparer.Ordinal);

    /// A request identifier the app echoes back, in the result; see `DeployResults`.
    public string? RequestId { get; init; }

    /// Whether the caller asked for a result. A website link has no process to hear one from.
    public bool WantsResult => RequestId != null;

    /// Reads a `prefab://deploy` URL.
    /// <remarks>
    /// Null where the text is no such link. That is not an error: the platform reads the command
    /// line, standard input and the pasteboard for URLs, and most of what it finds is not one.
    /// </remarks>
    public static DeployLink? Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        if (!Uri.TryCreate(text.Trim(), UriKind.Absolute, out var uri))
        {
            return null;
        }
        if (!string.Equals(uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(uri.Host, Host, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var query = ReadQuery(uri);
        // A link without a readable template GUID is not a deploy link, whatever else it carries.
        if (!query.TryGetValue("template", out var template) || !Guid.TryParse(template, out var identifier))
        {
            return null;
        }

        return new DeployLink
        {
            TemplateId = identifier,
            TargetPath = query.TryGetValue("path", out var path) && path.Length > 0 ? path : null,
            Prompt = query.TryGetValue("prompt", out var prompt) && prompt == "1",
            Values = DecodeValues(query.GetValueOrDefault("values")) ?? new Dictionary<string, string>(StringComparer.Ordinal),
            RequestId = query.TryGetValue("request", out var request) && request.Length > 0 ? request : null,
        };
    }

    /// The equivalent link. The inverse of `Parse`.
    public override string ToString()
    {
        // The "D" format with upper case gives the hyphenated form, e.g.
        // 8F1B2C4D-5E6A-475B-8C9D-0E1F2A3B4C5D.
        var builder = new StringBuilder($"{Scheme}://{Host}?template={TemplateId.ToString("D").ToUpperInvariant()}");
        if (TargetPath is { Length: > 0 } path)
        {
            builder.Append("&path=").Append(Uri.EscapeDataString(path));
        }
        // Prompt is written even when false, so every generated link states it.
        builder.Append("&prompt=").Append(Prompt ? '1' : '0');
        if (Values.Count > 0)
        {
            // The base64 is appended unescaped; '+', '/' and '=' pass through
            // Uri.UnescapeDataString unchanged when the link is read back.
            builder.Append("&values=").Append(EncodeValues(Values));
        }
        if (RequestId is { Length: > 0 } request)
        {
            builder.Append("&request=").Append(Uri.EscapeDataString(request));
        }
        return builder.ToString();
    }

    /// A link a person pastes into a website. No location: whoever receives it decides where
    /// the project goes.
    public static DeployLink Shareable(Guid templateId) => new() { TemplateId = templateId };

    /// The values as the base64-encoded JSON a link carries.
    public static string EncodeValues(IReadOnlyDictionary<string, string> values)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(values);
        return Convert.ToBase64String(bytes);
    }

    /// Null when the text is not such a payload. A damaged one is logged and ignored rather
    /// than fatal: the user still wants their site made.
    public static Dictionary<string, string>? DecodeValues(string? encoded)
    {
        if (string.IsNullOrEmpty(encoded))
        {
            return null;
        }
        // Accepts the URL-safe alphabet as well as the standard one, so a payload written either
        // way decodes the same.
        var standard = encoded.Replace('-', '+').Replace('_', '/');
        if (standard.Length % 4 != 0)
        {
            // Restores the padding a link may drop. Seven characters get one '=' to make eight; a
            // length already divisible by four is left as it is.
            standard = standard.PadRight(standard.Length + (4 - standard.Length % 4), '=');
        }
        try
        {
            // A JSON null decodes to null, which the caller treats the same as no values.
            var decoded = JsonSerializer.Deserialize<Dictionary<string, string>>(Convert.FromBase64String(standard));
            // Rebuilds the dictionary with ordinal keys, because the deserialized one uses the
            // default comparer and lookups by slot name must match exactly.
            return decoded == null ? null : new Dictionary<string, string>(decoded, StringComparer.Ordinal);
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            Prefab.Core.Diagnostics.PrefabLog.Write("Could not read the values in a deploy URL");
            return null;
        }
    }

    // `Uri.Query` already excludes the fragment, so a query without a `?` is simply absent.
    private static Dictionary<string, string> ReadQuery(Uri uri)
    {
        // Parameter names match regardless of case, so "Template=" is read as well as "template=".
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var text = uri.Query.TrimStart('?');
        if (text.Length == 0)
        {
            return map;
        }
        // Empty pieces, as in "a=1&&b=2", are skipped rather than read as a nameless parameter.
        foreach (var part in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            // Splits on the first '=' only, so a value may itself contain '='. A bare name maps to
            // an empty string.
            var equals = part.IndexOf('=');
            if (equals < 0)
            {
                map[Uri.UnescapeDataString(part)] = string.Empty;
                continue;
            }
            var name = Uri.UnescapeDataString(part[..equals]);
            var value = Uri.UnescapeDataString(part[(equals + 1)..]);
            // The first one wins; a repeated parameter does not replace it.
            if (!map.ContainsKey(name))
            {
                map[name] = value;
            }
        }
        return map;
    }
}
