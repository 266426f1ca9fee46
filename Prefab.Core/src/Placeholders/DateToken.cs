using System.Globalization;
using System.Text.RegularExpressions;
using Prefab.Core.Services;

namespace Prefab.Core.Placeholders;

/// <summary>
/// Today's date in a text: {{date}} in the given format, or {{date:FORMAT}} in a format of its own,
/// an LDML pattern. A format that is a value transform ({{date:upper}}) is a placeholder, not a date.
/// </summary>
public static partial class DateToken
{
    [GeneratedRegex(@"\{\{date(?::([^}]+))?\}\}")]
    public static partial Regex Matcher { get; }

    public static string Apply(string text, Func<DateTimeOffset> now, string? format) =>
        Apply(text, now, null, format, null, null);

    public static string Apply(string text, Func<DateTimeOffset> now, string? format, CultureInfo? culture, List<PrefabReport>? reports) =>
        Apply(text, now, null, format, culture, reports);

    /// <summary>Writes every date token of the text; the moment is read once, and only when a token is there.</summary>
    public static string Apply(string text, Func<DateTimeOffset> now, TimeZoneInfo? zone, string? format, CultureInfo? culture, List<PrefabReport>? reports)
    {
        if (!text.Contains("{{date", StringComparison.Ordinal)) return text;
        DateTimeOffset? moment = null;
        return Matcher.Replace(text, match =>
        {
            string? own = match.Groups[1].Success ? match.Groups[1].Value : null;
            if (own is not null && ValueTransforms.TryParse(own, out _)) return match.Value;
            moment ??= zone is null ? now() : TimeZoneInfo.ConvertTime(now(), zone);
            string written = DateFormatTranslator.Format(moment.Value, own ?? format, culture, zone, out var notes);
            reports?.AddRange(notes);
            return written;
        });
    }
}
