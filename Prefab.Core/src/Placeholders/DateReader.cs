using System.Globalization;
using System.Text;

namespace Prefab.Core.Placeholders;

/// <summary>Reads a date written in one of the given LDML formats.</summary>
public static class DateReader
{
    /// <summary>The day the text holds in the first format that reads it whole; null when none does.</summary>
    public static DateTime? Read(string text, IReadOnlyList<string> formats, CultureInfo? culture)
    {
        string trimmed = text.Trim();
        if (trimmed.Length == 0) return null;
        foreach (string format in formats)
        {
            if (DotNetFormat(string.IsNullOrEmpty(format) ? DateFormatTranslator.DefaultFormat : format) is not { } exact) continue;
            if (DateTime.TryParseExact(trimmed, exact, culture ?? CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime day))
                return day;
        }
        return null;
    }

    /// <summary>The .NET format string for an LDML pattern; null when it has a field .NET can't read.</summary>
    private static string? DotNetFormat(string pattern)
    {
        StringBuilder builder = new();
        foreach (LdmlToken token in LdmlPattern.Parse(pattern))
        {
            if (!token.IsField)
            {
                foreach (char c in token.Text) builder.Append('\\').Append(c);
                continue;
            }
            string? part = token.Letter switch
            {
                'y' or 'u' => token.Count == 2 ? "yy" : "yyyy",
                'M' or 'L' => new string('M', Math.Min(token.Count, 4)),
                'd' => token.Count == 1 ? "d" : "dd",
                'E' or 'e' or 'c' when token.Count >= 3 => token.Count == 3 ? "ddd" : "dddd",
                'H' or 'h' or 'm' or 's' => new string(token.Letter, Math.Min(token.Count, 2)),
                'a' => "tt",
                _ => null,
            };
            if (part is null) return null;
            builder.Append(part.Length == 1 ? "%" + part : part);
        }
        return builder.ToString();
    }
}
