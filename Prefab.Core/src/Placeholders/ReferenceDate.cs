using System.Globalization;

namespace Prefab.Core.Placeholders;

/// <summary>
/// The reference date of a row, kept under <see cref="Key"/> as a UTC instant to the second.
///
/// <para>
/// The value is written with the invariant culture, so it reads back the same whatever culture the machine uses. <see cref="In"/> reads it back,
/// either as written by <see cref="Set"/> or with an offset, in the zone asked for.
/// </para>
/// </summary>
public static class ReferenceDate
{
    public const string Key = "@date";

    public static DateTimeOffset? In(IReadOnlyDictionary<string, string> values, TimeZoneInfo? zone = null)
    {
        if (!values.TryGetValue(Key, out var text))
        {
            return null;
        }
        // The 'Z' form is the one Set writes; the offset form is also read. A missing key or an
        // unreadable value gives null rather than throwing.
        return DateTimeOffset.TryParseExact(text, Forms, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var instant)
            ? TimeZoneInfo.ConvertTime(instant, zone ?? TimeZoneInfo.Local)
            : null;
    }

    private static readonly string[] Forms = ["yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:sszzz"];

    /// <summary>Stores a day, read as a wall-clock time in the given zone, as its UTC instant.</summary>
    public static void Set(IDictionary<string, string> values, DateTime day, TimeZoneInfo? zone = null)
    {
        // The kind is cleared so the offset is taken from the zone given, not from a Utc or Local
        // kind the value may carry.
        var date = DateTime.SpecifyKind(day, DateTimeKind.Unspecified);
        // A wall-clock time that the zone skips or repeats takes whatever offset GetUtcOffset
        // reports for it.
        var instant = new DateTimeOffset(date, (zone ?? TimeZoneInfo.Local).GetUtcOffset(date));
        // Stored to the second in UTC, so anything under a second is lost.
        values[Key] = instant.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    }

    public static Dictionary<string, string> Without(IReadOnlyDictionary<string, string> values) => values
        .Where(pair => pair.Key != Key)
        .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal);
}
