using System.IO;
using System.Text.RegularExpressions;
using Prefab.Core.Services;

namespace Prefab.Core.Placeholders;

/// <summary>
/// Names a file or a folder from a pattern of placeholders, dates and a counter.
/// </summary>
public static partial class RenamePattern
{
    [GeneratedRegex(@"\{\{counter(?::(\d+))?\}\}")]
    private static partial Regex CounterMatcher { get; }

    [GeneratedRegex(@"\{\{captured(?::([^}]+))?\}\}")]
    private static partial Regex CapturedMatcher { get; }

    [GeneratedRegex(@"\{\{file_date(?::([^}]+))?\}\}")]
    private static partial Regex FileDateMatcher { get; }

    public static bool UsesCounter(string pattern) => CounterMatcher.IsMatch(pattern);

    /// <summary>A file's name from a pattern, its values and a counter spun on demand.</summary>
    /// <remarks>
    /// <paramref name="pattern"/> gives the name without its extension; the extension of <paramref name="fileName"/> is kept.
    /// </remarks>
    public static string Resolve(string pattern, string fileName, IReadOnlyDictionary<string, string> values, Func<int> nextNumber, Func<DateTimeOffset> captured, Func<DateTimeOffset> fileDate, string dateFormat = "", Func<DateTimeOffset>? now = null)
    {
        // The capture date and the file date first:
        var name = ApplyDateToken(CapturedMatcher, pattern, captured);
        // The file date is read only when its token is present, since each delegate is called only
        // on a match.
        name = ApplyDateToken(FileDateMatcher, name, fileDate);
        // Then today's date:
        name = DateToken.Apply(name, now ?? (() => DateTimeOffset.Now), dateFormat);

        var withName = new Dictionary<string, string>(values, StringComparer.Ordinal) { ["original_name"] = Path.GetFileNameWithoutExtension(fileName) };
        // Dates go in before values, so a date token inside a value is left as text.
        var resolved = PlaceholderPattern.ApplyValues(name, withName);
        if (UsesCounter(resolved))
        {
            // The counter is applied after the values, so a value can carry a counter token, and a
            // number is taken only when one is used.
            resolved = ApplyCounter(resolved, nextNumber());
        }
        var sanitised = WindowsName.SanitiseAllowingEmpty(resolved.Trim(), out _);
        if (sanitised.Length == 0)
        {
            // An empty result keeps the original name, extension and all.
            return fileName; // Nothing usable is left, so the file keeps its name.
        }
        var extension = Path.GetExtension(fileName);
        return extension.Length == 0 ? sanitised : sanitised + extension;
    }

    private static string ApplyDateToken(Regex matcher, string text, Func<DateTimeOffset> date)
    {
        if (!matcher.IsMatch(text))
        {
            return text;
        }
        var moment = date();
        return matcher.Replace(text, match => DateFormatTranslator.Format(moment, match.Groups[1].Success ? match.Groups[1].Value : string.Empty));
    }

    private static string ApplyCounter(string text, int number) => CounterMatcher.Replace(text, match =>
    {
        var digits = 1;
        // A missing or unreadable width gives one digit; a number longer than the width is never
        // cut.
        if (match.Groups[1].Success && int.TryParse(match.Groups[1].Value, out var wanted))
        {
            digits = wanted;
        }
        return number.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(digits, '0');
    });

    /// <summary>
    /// A folder path from a pattern and the values of a run, sanitised one component at a time so a slash in a value can never make extra folders.
    /// </summary>
    public static string ResolveFolder(string pattern, IReadOnlyDictionary<string, string> values, string dateFormat = "", Func<DateTimeOffset>? now = null)
    {
        var dated = DateToken.Apply(pattern, now ?? (() => DateTimeOffset.Now), dateFormat);
        // Splitting before the values go in keeps a slash in a value from becoming an extra folder.
        var components = dated.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries)
            .Select(component => WindowsName.SanitiseAllowingEmpty(PlaceholderPattern.ApplyValues(component, values).Trim(), out _))
            .Where(component => component.Length > 0 && component != "." && component != "..") // A file could answer anything.
            .ToList();
        return string.Join(Path.DirectorySeparatorChar, components);
    }
}
