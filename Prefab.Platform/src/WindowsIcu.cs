using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using Prefab.Core.Diagnostics;

// how a date reads, through the copy of ICU that Windows already has rather than one shipped with this program
namespace Prefab.Platform;

/// <summary>
/// Writes dates through the ICU that Windows already carries; an instance exists only when the
/// needed functions were found, and each write opens and closes its own formatter.
/// </summary>
public sealed class WindowsIcu : Prefab.Core.Services.IDateWriter
{
    // the library version, which comes back through a buffer
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GetVersion([Out] byte[] version);

    // opens a formatter for a locale, a zone and a pattern
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate nint OpenFormat(
        int timeStyle,
        int dateStyle,
        [In] byte[] locale,
        [In] char[] zone,
        int zoneLength,
        [In] char[] pattern,
        int patternLength,
        ref int status
    );

    // writes one date, and reports the length it needed when the result did not fit
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate int FormatDate(
        nint format,
        double date,
        [Out] char[] result,
        int capacity,
        nint position,
        ref int status
    );

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseFormat(nint format);

    // the ICU locale name for a language tag
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int LocaleForTag(
        [In] byte[] tag,
        [Out] byte[] locale,
        int capacity,
        out int parsed,
        ref int status
    );

    // the calendar that a format carries, which is how the week rules are changed
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate nint FormatCalendar(nint format);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate nint CloneCalendar(nint calendar, ref int status);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetAttribute(nint calendar, int attribute, int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetAttribute(nint calendar, int attribute);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetCalendar(nint format, nint calendar);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseCalendar(nint calendar);

    // the style that takes the pattern as given, and the status ICU reports when a result did not fit
    private const int PatternStyle = -2;
    /// <summary>
    /// ICU reports failures as positive statuses and warnings as negative ones, so only a status
    /// above zero counts as failure here.
    /// </summary>
    private const int BufferOverflow = 15;

    // the calendar attributes for the first day of the week and the days in the first week
    private const int FirstDayOfWeek = 1;
    private const int MinimalDaysInFirstWeek = 2;

    private readonly OpenFormat _open;
    private readonly FormatDate _format;
    private readonly CloseFormat _close;
    private readonly LocaleForTag _localeForTag;
    private readonly Weeks? _weeks;

    // the locale of a language and calendar is kept once it has been worked out,
    // while a pairing that did not work is not kept
    private readonly ConcurrentDictionary<(string Language, string Calendar), byte[]> _locales = new();

    /// <summary>
    /// Built only by OpenFrom, once every required function has been found.
    /// </summary>
    private WindowsIcu(OpenFormat open, FormatDate format, CloseFormat close, LocaleForTag localeForTag, Weeks? weeks, string version, string library)
    {
        _open = open;
        _format = format;
        _close = close;
        _localeForTag = localeForTag;
        _weeks = weeks;
        Version = version;
        Library = library;
    }

    // which ICU answered, for the record
    public string Version { get; }
    public string Library { get; }

    // the one copy, found once, or null when Windows holds no ICU
    private static readonly Lazy<WindowsIcu?> Shared = new(Find);

    public static WindowsIcu? Open()
    {
        return Shared.Value;
    }

    // icu.dll first, then the older pair of libraries
    private static WindowsIcu? Find()
    {
        // The order matters: the first library that loads and has every required function wins.
        WindowsIcu? found = OpenFrom("icu.dll", "icu.dll") ?? OpenFrom("icuin.dll", "icuuc.dll");
        PrefabLog.Write(found == null
            ? "This Windows has no ICU to call. Dates are worked out without it"
            : $"Dates are written by ICU {found.Version} in {found.Library}"
        );

        return found;
    }

    // the formatting functions come from the first library and the locale and version from the second, which may be the same one
    public static WindowsIcu? OpenFrom(string international, string common)
    {
        if (!TryLoad(international, out nint formatting)) return null;
        // When both names point to one library it is loaded once, so it must be freed only once.
        bool shared = string.Equals(international, common, StringComparison.OrdinalIgnoreCase);
        nint other = formatting;
        if (!shared && !TryLoad(common, out other))
        {
            NativeLibrary.Free(formatting);
            return null;
        }

        if (Entry<OpenFormat>(formatting, "udat_open") is not { } open) return Fail(formatting, other, shared);
        if (Entry<FormatDate>(formatting, "udat_format") is not { } format) return Fail(formatting, other, shared);
        if (Entry<CloseFormat>(formatting, "udat_close") is not { } close) return Fail(formatting, other, shared);
        if (Entry<LocaleForTag>(other, "uloc_forLanguageTag") is not { } localeForTag) return Fail(formatting, other, shared);
        if (Entry<GetVersion>(other, "u_getVersion") is not { } version) return Fail(formatting, other, shared);
        byte[] buffer = new byte[4];
        // ICU fills four bytes; only the first two become the recorded version, such as "72.1".
        version(buffer);

        // the week rules are their own question, so dates are still written when they are missing
        Weeks? weeks = Entry<FormatCalendar>(formatting, "udat_getCalendar") is { } calendar
            && Entry<CloneCalendar>(formatting, "ucal_clone") is { } copy
            && Entry<SetAttribute>(formatting, "ucal_setAttribute") is { } set
            && Entry<GetAttribute>(formatting, "ucal_getAttribute") is { } get
            && Entry<SetCalendar>(formatting, "udat_setCalendar") is { } replace
            && Entry<CloseCalendar>(formatting, "ucal_close") is { } closeCalendar
            ? new Weeks(calendar, copy, set, get, replace, closeCalendar)
            : null;

        return new WindowsIcu(
            open, format, close, localeForTag, weeks,
            $"{buffer[0]}.{buffer[1]}",
            shared ? international : international + " and " + common
        );
    }

    // only the system folder, never the application directory
    private static bool TryLoad(string name, out nint library)
    {
        return NativeLibrary.TryLoad(name, typeof(WindowsIcu).Assembly, DllImportSearchPath.System32, out library);
    }

    private static WindowsIcu? Fail(nint first, nint second, bool shared)
    {
        NativeLibrary.Free(first);
        if (!shared) NativeLibrary.Free(second);

        return null;
    }

    // one function by name, or null when the library does not have it
    private static T? Entry<T>(nint library, string name) where T : Delegate
    {
        if (!NativeLibrary.TryGetExport(library, name, out nint address))
        {
            return null;
        }

        return Marshal.GetDelegateForFunctionPointer<T>(address);
    }

    // how one instant is written, handed over as milliseconds since 1 January 1970 UTC and written in the named zone
    public string? Write(DateTimeOffset moment, string pattern, string language, string calendar, string zone)
    {
        return Write(moment, pattern, language, calendar, zone, null);
    }

    // the same write told which day a week begins on and how many days fall in the first week of the year, or null when those cannot be set
    public string? Write(DateTimeOffset moment, string pattern, string language, string calendar, string zone, DayOfWeek firstDay, int daysInFirstWeek)
    {
        // DayOfWeek counts from Sunday as 0 while ICU counts from Sunday as 1, so Monday (1) is
        // handed over as 2.
        if (_weeks == null || firstDay < DayOfWeek.Sunday || firstDay > DayOfWeek.Saturday || daysInFirstWeek is < 1 or > 7) return null;

        return Write(moment, pattern, language, calendar, zone, ((int)firstDay + 1, daysInFirstWeek));
    }

    private string? Write(DateTimeOffset moment, string pattern, string language, string calendar, string zone, (int FirstDay, int DaysInFirstWeek)? week)
    {
        if (Locale(language, calendar) is not { } locale) return null;

        // The lengths are passed alongside, so neither array needs a closing nul.
        char[] chars = pattern.ToCharArray();
        char[] name = zone.ToCharArray();
        int status = 0;
        nint format = _open(PatternStyle, PatternStyle, locale, name, name.Length, chars, chars.Length, ref status);
        // A zero handle means nothing was opened and there is nothing to close.
        if (format == 0) return null;
        try
        {
            // The handle is open at this point, so an early return still reaches the close in the
            // finally block.
            if (status > 0) return null;

            // the week rules are set before anything is written
            if (week is { } toUse && !Tell(_weeks, format, toUse.FirstDay, toUse.DaysInFirstWeek))
            {
                return null;
            }

            // a result that did not fit is written again at the size it asked for rather than cut short
            char[] result = new char[256];
            // The instant goes over as milliseconds since 1970 UTC, so one second after midnight
            // on 1 January 1970 UTC is 1000.
            int length = _format(format, moment.ToUnixTimeMilliseconds(), result, result.Length, 0, ref status);
            // A retry happens only when ICU both reported overflow and asked for more room than
            // the buffer had, and then with the status cleared.
            if (status == BufferOverflow && length > result.Length)
            {
                result = new char[length];
                status = 0;
                length = _format(format, moment.ToUnixTimeMilliseconds(), result, result.Length, 0, ref status);
            }

            // A length that is negative or past the buffer never becomes a string.
            return status > 0 || length < 0 || length > result.Length ? null : new string(result, 0, length);
        }
        finally
        {
            _close(format);
        }
    }

    // the week rules set on a copy of the calendar the format carries, and the copy put back
    //
    // read back rather than assumed, so that a calendar that refused them is reported as such
    private static bool Tell(Weeks weeks, nint format, int firstDay, int days)
    {
        // Every path out of this method leaves the format open; closing it is the caller's job.
        nint calendar = weeks.Calendar(format);
        if (calendar == 0) return false;
        int status = 0;
        // The copy is closed in every case once it exists, including when the status shows a
        // failure.
        nint copy = weeks.Copy(calendar, ref status);
        if (copy == 0) return false;
        try
        {
            if (status > 0) return false;
            weeks.Set(copy, FirstDayOfWeek, firstDay);
            weeks.Set(copy, MinimalDaysInFirstWeek, days);
            weeks.Replace(format, copy);
        }
        finally
        {
            weeks.Close(copy);
        }

        // Reads the calendar back from the format, so the check sees whatever calendar the format
        // now carries.
        return weeks.Calendar(format) is { } answer
            && answer != 0
            && weeks.Get(answer, FirstDayOfWeek) == firstDay
            && weeks.Get(answer, MinimalDaysInFirstWeek) == days;
    }

    // the ICU locale for a language tag with the calendar added, handed over as nul ended ASCII
    //
    // a pairing that cannot be worked out is not kept, so that it is worked out again next time
    private byte[]? Locale(string language, string calendar)
    {
        if (_locales.TryGetValue((language, calendar), out byte[]? kept))
        {
            return kept;
        }

        // A tag is checked before it reaches ICU, and a refused tag is never kept.
        if (!IsPlain(language) || !IsPlain(calendar)) return null;
        byte[] tag = Encoding.ASCII.GetBytes(language + "\0");
        byte[] name = new byte[160];
        int status = 0;
        int length = _localeForTag(tag, name, name.Length, out int parsed, ref status);
        // ICU must have read the whole tag and left room in the buffer, so a partly understood tag
        // such as one with trailing text is refused.
        if (status > 0 || length <= 0 || length >= name.Length || parsed != language.Length)
        {
            return null;
        }

        string answer = Encoding.ASCII.GetString(name, 0, length);
        // A locale with no keywords gains "@calendar=...", and one that already has keywords gains
        // ";calendar=...", as in "de@collation=phonebook;calendar=buddhist".
        answer += (answer.Contains('@') ? ";" : "@") + "calendar=" + calendar;

        // When two threads work out the same pairing at once, both get back the one value that was
        // stored.
        return _locales.GetOrAdd((language, calendar), Encoding.ASCII.GetBytes(answer + "\0"));
    }

    // only ASCII letters, digits and hyphens, so that nothing can end or change the locale name
    private static bool IsPlain(string text)
    {
        int length = text.Length;

        // The empty string and anything of 100 characters or more are refused.
        return length > 0 && length < 100 && text.All(character => char.IsAsciiLetterOrDigit(character) || character == '-');
    }

    /// <summary>
    /// The calendar functions needed for week rules, present only when every one of them was found.
    /// </summary>
    private sealed record Weeks(
        FormatCalendar Calendar,
        CloneCalendar Copy,
        SetAttribute Set,
        GetAttribute Get,
        SetCalendar Replace,
        CloseCalendar Close
    );
}
