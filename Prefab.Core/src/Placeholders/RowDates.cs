using Prefab.Core.Services;
using System.Globalization;
using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

/// <summary>
/// Reads the date cell of a row and writes the date placeholders from it, the same way every time a row is filed.
/// </summary>
public static class RowDates
{
    public static DateTime? Read(string cell, string settingsFormat, CultureInfo? culture = null) => DateReader.Read(cell, [settingsFormat], culture);

    public static bool Apply(IDictionary<string, string> values, string cell, bool yearAnswered, string settingsFormat, CultureInfo? culture = null, TimeZoneInfo? zone = null)
    {
        if (string.IsNullOrEmpty(cell))
        {
            // An empty cell counts as success and leaves the values untouched.
            return true; // There is no date to give.
        }
        if (Read(cell, settingsFormat, culture) is not { } day)
        {
            return false;
        }
        var moment = OnTheClock(day, zone);
        // The date is written in the settings format and the reference date is stored, so every
        // filing of a row gives the same values.
        values[BuiltInVariables.Key(BuiltInVariable.Date)] = DateFormatTranslator.Format(moment, settingsFormat, culture, zone, out _);
        if (!yearAnswered) // Only when no answer gave the year already.
        {
            values[BuiltInVariables.Key(BuiltInVariable.Year)] = DateFormatTranslator.Format(moment, "yyyy", culture, zone, out _);
        }
        ReferenceDate.Set(values, day, zone);
        return true;
    }

    /// <summary>The date placeholders' values written in their own format, or the user's, over the values an answer or a cell turned up.</summary>
    /// <remarks>
    /// A value that cannot be read as a date is left as it is.
    /// </remarks>
    public static void WritePlaceholders(IDictionary<string, string> values, IEnumerable<TemplateVariable> variables, string settingsFormat, CultureInfo? culture = null, TimeZoneInfo? zone = null)
    {
        foreach (var variable in variables)
        {
            // Blank values and today markers are skipped.
            if (variable.Type != VariableType.Date || !values.TryGetValue(variable.Key, out var text) || text.Length == 0 || VariableResolver.IsToday(text))
            {
                continue; // Nothing to normalise: a blank answer must stay so, and {today} stays symbolic to be resolved against today at compose time.
            }

            // The variable's own format wins over the settings format, with yyyy-MM-dd used when
            // both are empty.
            var wanted = variable.DateFormat is { Length: > 0 } own ? own : settingsFormat.Length > 0 ? settingsFormat : "yyyy-MM-dd";
            // The wanted format is tried first, then the settings one, so a value already in
            // either reads back.
            if (DateReader.Read(text, [wanted, settingsFormat], culture) is { } day)
            {
                values[variable.Key] = DateFormatTranslator.Format(OnTheClock(day, zone), wanted, culture, zone, out _);
            }
        }
    }

    /// <summary>
    /// The day at its wall-clock time in the given zone, or in the local zone, as <see cref="ReferenceDate.Set"/> reads it.
    /// </summary>
    private static DateTimeOffset OnTheClock(DateTime day, TimeZoneInfo? zone)
    {
        // Kept in step with ReferenceDate.Set so the placeholders and the stored instant agree.
        var date = DateTime.SpecifyKind(day, DateTimeKind.Unspecified);
        return new DateTimeOffset(date, (zone ?? TimeZoneInfo.Local).GetUtcOffset(date));
    }
}
