namespace Prefab.Core.Services;

/// <summary>Writes a date through an LDML pattern (ICU on Windows); null when it cannot.</summary>
public interface IDateWriter
{
    string? Write(DateTimeOffset value, string pattern, string language, string calendar, string zone);

    string? Write(DateTimeOffset value, string pattern, string language, string calendar, string zone, DayOfWeek firstDay, int daysInFirstWeek);
}
