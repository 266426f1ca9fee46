using System.Globalization;
using System.Text;
using System.Threading;
using Prefab.Core.Services;

namespace Prefab.Core.Placeholders;

/// <summary>
/// Writes a date through an LDML (Unicode date format) pattern the way a Mac writes it. Where a <see cref="Writer"/> is set and the
/// culture's calendar is one ICU names, the pattern is handed to it; otherwise the fields are written from the culture's
/// <see cref="DateTimeFormatInfo"/>. Letters that neither can write are left out of the result and given back as
/// <see cref="PrefabReport"/>s rather than thrown.
/// </summary>
public static class DateFormatTranslator
{
    /// <summary>The format written when none is given.</summary>
    public const string DefaultFormat = "yyyy-MM-dd";

    /// <summary>The LDML letters the ICU writer is asked for.</summary>
    private const string IcuLetters = "GyYuUrQqMLwWdDFgEecabBhHKkmsSAzZOvVXxl";

    /// <summary>The zone-naming letters, asked of the ICU writer only when the zone has a named id.</summary>
    private const string ZoneNameLetters = "zvV";

    /// <summary>
    /// Separates the pattern asked of the ICU writer from the witness fields appended to it, so that the answer can be split and checked.
    /// </summary>
    private const char Mark = '\u001F';

    /// <summary>
    /// Appended when the pattern counts weeks, to check that the ICU writer counted the weekday from the culture's first day of the week.
    /// </summary>
    private const string WeekdayWitness = "e";

    private static IDateWriter? _writer;

    /// <summary>
    /// The fields appended after each run and split back off the answer: the offset, the zone, and the year, month and day.
    /// </summary>
    private static readonly string[] Witness = ["xxxxx", "VV", "y", "M", "d"];

    private static readonly AsyncLocal<Pin?> Pinned = new();

    /// <summary>
    /// The writer formats are handed to: the one pinned by <see cref="Use"/> on this flow, else the one set here.
    /// </summary>
    public static IDateWriter? Writer
    {
        // A pinned writer overrides the shared one, even where the pin holds a writer set to be
        // used only on this flow.
        get => Pinned.Value is { } pin ? pin.Writer : _writer;
        set => _writer = value;
    }

    /// <summary>
    /// Makes <paramref name="writer"/> the one this flow's formats are written with from here until the returned scope is disposed.
    /// Calls nest.
    /// </summary>
    public static IDisposable Use(IDateWriter writer)
    {
        // The scope keeps the pin found here, so disposing restores it and nested scopes unwind in
        // order.
        Pin? previous = Pinned.Value;
        Pinned.Value = new(writer);
        return new Restore(previous);
    }

    public static string Format(DateTimeOffset value, string? format, out IReadOnlyList<PrefabReport> reports) =>
        Format(value, format, null, out reports);

    public static string Format(DateTimeOffset value, string? format) =>
        Format(value, format, null, out _);

    public static string Format(DateTimeOffset value, string? format, CultureInfo? culture) =>
        Format(value, format, culture, out _);

    public static string Format(DateTimeOffset value, string? format, CultureInfo? culture, out IReadOnlyList<PrefabReport> reports) =>
        Format(value, format, culture, null, out reports);

    public static string Format(DateTimeOffset value, string? format, CultureInfo? culture, TimeZoneInfo? zone, out IReadOnlyList<PrefabReport> reports)
    {
        // A null or empty format writes the default pattern.
        string pattern = string.IsNullOrEmpty(format) ? DefaultFormat : format;
        string written = Written(value, pattern, culture ?? CultureInfo.CurrentCulture, zone, out List<string> leftOut);
        reports = leftOut.Count != 0 ? [.. leftOut.Select(letters => Report(pattern, letters))] : [];
        return written;
    }

    /// <summary>The letters of <paramref name="format"/> that would be left out of the result.</summary>
    public static IReadOnlyList<string> Reported(string? format, CultureInfo? culture = null)
    {
        string pattern = string.IsNullOrEmpty(format) ? DefaultFormat : format;
        // The current time serves only as a sample; which letters are left out can still vary with
        // it, with the zone and with the writer.
        Written(DateTimeOffset.Now, pattern, culture ?? CultureInfo.CurrentCulture, null, out List<string> leftOut);
        return leftOut;
    }

    /// <summary>Whether <paramref name="format"/> writes hours or minutes.</summary>
    public static bool WritesTime(string format) =>
        LdmlPattern.Parse(format).Any(token => token.IsField && token.Letter is 'H' or 'K' or 'h' or 'k' or 'm');

    private static PrefabReport Report(string format, string letters) =>
        new(ReportKind.NotOnWindows,
            $"The date format '{format}' uses '{letters}', which Windows cannot write the way a Mac does. " +
            "It was left out of the result.");

    private static string Written(DateTimeOffset value, string pattern, CultureInfo culture, TimeZoneInfo? zone, out List<string> leftOut)
    {
        // Writer is read once, so a pin or set made during the call does not change the writer
        // partway.
        IDateWriter? writer = Writer;
        if (writer is not null)
        {
            string? written = ThroughIcu(writer, value, pattern, culture, zone, out leftOut);
            if (written is not null)
            {
                return written;
            }
        }

        // Letters left out by a failed ICU attempt are dropped; the culture's own writing decides
        // them afresh.
        leftOut = [];
        return Write(value, pattern, culture, leftOut);
    }

    private static string Write(DateTimeOffset value, string pattern, CultureInfo culture, List<string> leftOut)
    {
        Fields fields = new(value, culture);
        StringBuilder builder = new(pattern.Length + 8);

        foreach (LdmlToken token in LdmlPattern.Parse(pattern))
        {
            if (!token.IsField)
            {
                builder.Append(token.Text);
                continue;
            }

            string? written = fields.Written(token.Letter, token.Count);
            if (written is not null)
            {
                builder.Append(written);
            }
            else if (!leftOut.Contains(token.Text))
            {
                leftOut.Add(token.Text);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// For example, Wednesday (3) counted from Monday (1) is (3 - 1 + 7) % 7 = 2.
    /// </summary>
    private static int WeekdayCountedFrom(DayOfWeek first, DayOfWeek day) => ((int)day - (int)first + 7) % 7;

    /// <summary>
    /// The minimum days of a year's first week: 1 for FirstDay, 7 for FirstFullWeek and 4 for
    /// FirstFourDayWeek.
    /// </summary>
    private static int DaysInFirstWeek(CalendarWeekRule rule) => rule switch
    {
        CalendarWeekRule.FirstDay => 1,
        CalendarWeekRule.FirstFullWeek => 7,
        _ => 4,
    };

    /// <summary>
    /// Hands the pattern to <paramref name="writer"/> in the culture's calendar, under the zone's named id first and its offset after;
    /// <c>null</c> where the calendar or the date is not one it can be asked for, or its answer does not check out.
    /// </summary>
    private static string? ThroughIcu(IDateWriter writer, DateTimeOffset value, string pattern, CultureInfo culture, TimeZoneInfo? zone, out List<string> leftOut)
    {
        leftOut = [];
        // The invariant culture has an empty name and no language to hand the writer.
        if (culture.Name.Length == 0)
        {
            return null;
        }

        Calendar calendar = culture.DateTimeFormat.Calendar;
        DateTime clock = value.DateTime;
        string? calendarName = IcuCalendar(calendar);
        if (calendarName is null)
        {
            return null;
        }

        // Asking outside the calendar's range would give year, month and day that cannot be
        // checked, so the culture's own writing is used instead.
        if (clock < calendar.MinSupportedDateTime || clock > calendar.MaxSupportedDateTime)
        {
            return null;
        }

        List<LdmlToken> tokens = LdmlPattern.Parse(pattern);
        // A pattern of literal text alone needs no writer and gets no witnesses to check.
        if (!tokens.Any(token => token.IsField))
        {
            return null;
        }

        DayOfWeek firstDay = culture.DateTimeFormat.FirstDayOfWeek;
        Asking asked = new(
            writer,
            value,
            culture.Name,
            calendarName,
            OffsetText(value.Offset),
            calendar.GetYear(clock),
            calendar.GetMonth(clock),
            calendar.GetDayOfMonth(clock),
            firstDay,
            DaysInFirstWeek(culture.DateTimeFormat.CalendarWeekRule),
            WeekdayCountedFrom(firstDay, clock.DayOfWeek) + 1);

        // The named zone is tried first so zone-name letters can be written; if any run fails
        // under it, everything is asked again under the GMT offset, with those letters left out.
        string? zoneName = ZoneName(zone, value);
        if (zoneName is not null)
        {
            string? named = Attempt(asked, tokens, zoneName, isNamed: true, out leftOut);
            if (named is not null)
            {
                return named;
            }
        }

        return Attempt(asked, tokens, OffsetZone(value.Offset), isNamed: false, out leftOut);
    }

    /// <summary>Whether the field counts weeks or weekdays from the week's first day.</summary>
    private static bool CountsWeeks(char letter, int count) => letter switch
    {
        'W' or 'Y' or 'w' => true,
        'c' or 'e' => count <= 2,
        _ => false,
    };

    /// <summary>
    /// Asks for each run of letters the ICU writer takes, leaving out the letters between them; <c>null</c> when any run fails.
    /// </summary>
    private static string? Attempt(Asking asked, List<LdmlToken> tokens, string zone, bool isNamed, out List<string> leftOut)
    {
        leftOut = [];
        StringBuilder builder = new();
        List<LdmlToken> run = [];

        foreach (LdmlToken token in tokens)
        {
            // Literal text stays in the run so it is quoted within the pattern asked.
            if (!token.IsField || IcuCanWrite(token.Letter, token.Count, isNamed))
            {
                run.Add(token);
                continue;
            }

            // A letter the writer cannot take ends the run: what came before is asked for on its
            // own and the letter itself is left out.
            if (!Flush(asked, run, zone, builder))
            {
                return null;
            }

            if (!leftOut.Contains(token.Text))
            {
                leftOut.Add(token.Text);
            }
        }

        return Flush(asked, run, zone, builder) ? builder.ToString() : null;
    }

    private static bool IcuCanWrite(char letter, int count, bool isNamed)
    {
        if (!IcuLetters.Contains(letter))
        {
            return false;
        }

        // Without a named id the zone is only a GMT offset, whose zone names would not read as a
        // Mac's.
        if (!isNamed && ZoneNameLetters.Contains(letter))
        {
            return false;
        }

        // Only the letter counts LDML defines for these zone letters are asked; other counts are
        // left out.
        return letter switch
        {
            'O' or 'v' => count is 1 or 4,
            'V' => count <= 4,
            'X' or 'x' => count <= 5,
            _ => true,
        };
    }

    private static bool Flush(Asking asked, List<LdmlToken> run, string zone, StringBuilder builder)
    {
        if (run.Any(token => token.IsField))
        {
            string? written = Ask(asked, run, zone);
            if (written is null)
            {
                return false;
            }

            builder.Append(written);
        }
        else
        {
            foreach (LdmlToken token in run)
            {
                builder.Append(token.Text);
            }
        }

        run.Clear();
        return true;
    }

    /// <summary>
    /// Asks the writer for one run with the witness fields appended, and gives back the run's text only when the witnesses read the
    /// offset, zone, date and, where weeks are counted, weekday that were asked.
    /// </summary>
    private static string? Ask(Asking asked, List<LdmlToken> run, string zone)
    {
        StringBuilder pattern = new();
        StringBuilder text = new();

        // Literal text is quoted, except text of quotes alone, which is written doubled.
        void Letters(string letters)
        {
            if (text.Length > 0)
            {
                bool quotesOnly = true;
                for (int i = 0; i < text.Length && quotesOnly; i++)
                {
                    quotesOnly = text[i] == '\'';
                }

                // Quotes inside literal text are doubled before quoting, so "o'clock" goes out as
                // 'o''clock' and a lone quote as ''.
                text.Replace("'", "''");
                if (quotesOnly)
                {
                    pattern.Append(text);
                }
                else
                {
                    pattern.Append('\'').Append(text).Append('\'');
                }

                text.Clear();
            }

            pattern.Append(letters);
        }

        foreach (LdmlToken token in run)
        {
            if (token.IsField)
            {
                Letters(token.Text);
            }
            else
            {
                text.Append(token.Text);
            }
        }

        foreach (string witness in Witness)
        {
            // The mark is appended as literal text, so each witness is quoted apart from the run
            // and from the others.
            text.Append(Mark);
            Letters(witness);
        }

        // Only runs that count weeks are asked with the first day and minimum days; the weekday
        // witness then checks that the writer took them.
        bool weeks = run.Any(token => token.IsField && CountsWeeks(token.Letter, token.Count));
        if (weeks)
        {
            text.Append(Mark);
            Letters(WeekdayWitness);
        }

        string? written;
        try
        {
            written = weeks
                ? asked.Writer.Write(asked.Value, pattern.ToString(), asked.Language, asked.Calendar, zone, asked.FirstDay, asked.DaysInFirstWeek)
                : asked.Writer.Write(asked.Value, pattern.ToString(), asked.Language, asked.Calendar, zone);
        }
        catch (Exception)
        {
            return null;
        }

        if (written is null)
        {
            return null;
        }

        string[] parts = written.Split(Mark);

        if (weeks)
        {
            // The weekday witness is appended last, so it is checked and cut off first; a run
            // asked with it splits into at least seven parts (the run, five witnesses, the
            // weekday).
            if (parts.Length < 7 || Number(parts[^1]) != asked.Weekday)
            {
                return null;
            }

            parts = parts[..^1];
        }

        // Five witnesses follow the run, so a good answer has at least six parts; reading from the
        // end lets the run's own text hold the mark without shifting the witnesses.
        if (parts.Length < 6
            || Number(parts[^1]) != asked.Day
            || Number(parts[^2]) != asked.Month
            || Number(parts[^3]) != asked.Year)
        {
            return null;
        }

        // The zone witness must echo the zone asked under and the offset witness the "+hh:mm" text
        // of the value's offset; a writer that fell back to another zone fails here, and the run
        // is asked again or written from the culture.
        if (parts[^4] != zone || parts[^5] != asked.Offset)
        {
            return null;
        }

        // The run's text may itself have been split on the mark, so its parts are joined back with
        // it rather than taken as one part.
        return string.Join(Mark, parts[..^5]);
    }

    /// <summary>The value of <paramref name="text"/> read as decimal digits of any script, or <c>null</c>.</summary>
    private static int? Number(string text)
    {
        // At most twelve digits keeps the value within a long before it is compared with
        // int.MaxValue.
        if (text.Length is > 12 or 0)
        {
            return null;
        }

        long value = 0;
        foreach (Rune rune in text.EnumerateRunes())
        {
            if (Rune.GetUnicodeCategory(rune) != UnicodeCategory.DecimalDigitNumber)
            {
                return null;
            }

            // Digits of any script add their values, so an answer in native digits still matches
            // the numbers asked.
            value = value * 10 + (long)Rune.GetNumericValue(rune);
        }

        return value <= int.MaxValue ? (int)value : null;
    }

    /// <summary>The ICU name of <paramref name="calendar"/>, or <c>null</c> where it has none.</summary>
    private static string? IcuCalendar(Calendar calendar) => calendar switch
    {
        GregorianCalendar { CalendarType: GregorianCalendarTypes.Localized } => "gregorian",
        ThaiBuddhistCalendar => "buddhist",
        JapaneseCalendar => "japanese",
        TaiwanCalendar => "roc",
        PersianCalendar => "persian",
        UmAlQuraCalendar => "islamic-umalqura",
        HijriCalendar => "islamic-tbla",
        HebrewCalendar => "hebrew",
        _ => null,
    };

    /// <summary>The zone's IANA id, where the zone is at the value's offset and has one.</summary>
    private static string? ZoneName(TimeZoneInfo? zone, DateTimeOffset value)
    {
        TimeZoneInfo timeZone = zone ?? TimeZoneInfo.Local;
        // The zone's name is given only when the zone sits at the value's offset; otherwise the
        // value was not made in that zone.
        if (timeZone.GetUtcOffset(value) != value.Offset)
        {
            return null;
        }

        if (timeZone.HasIanaId)
        {
            return timeZone.Id;
        }

        // A Windows id is mapped to IANA with the device's region, since the same Windows id can
        // map to different zones by region.
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZone.Id, DeviceRegion.Code, out string? ianaId) ? ianaId : null;
    }

    private static string OffsetZone(TimeSpan offset) => offset == TimeSpan.Zero ? "GMT" : "GMT" + OffsetText(offset);

    private static string OffsetText(TimeSpan offset)
    {
        // Seconds of the offset are dropped. For example, -5:30 becomes 330 minutes and is written
        // "-05:30".
        long minutes = (long)Math.Abs(offset.TotalMinutes);
        char sign = offset < TimeSpan.Zero ? '-' : '+';
        return string.Create(CultureInfo.InvariantCulture, $"{sign}{minutes / 60:00}:{minutes % 60:00}");
    }

    /// <summary>
    /// Languages whose dated weekday names the culture's tables do not write the way ICU does, so those are left out.
    /// </summary>
    private static class DatedWeekdayDiffers
    {
        /// <summary>The languages whose abbreviated dated weekday names differ.</summary>
        public static readonly HashSet<string> Shortened = new(StringComparer.Ordinal)
        {
            "az",  // Azerbaijani
            "cy",  // Welsh
            "de",  // German
            "fo",  // Faroese
            "gl",  // Galician
            "lb",  // Luxembourgish
            "lv",  // Latvian
            "mn",  // Mongolian
            "nn",  // Norwegian Nynorsk
            "nqo", // N'Ko
            "os",  // Ossetian
            "sd",  // Sindhi
            "sq",  // Albanian
            "syr", // Syriac
            "tk",  // Turkmen
            "xh",  // Xhosa
        };

        /// <summary>The languages whose full dated weekday names differ.</summary>
        public static readonly HashSet<string> InFull = new(StringComparer.Ordinal)
        {
            "brx", // Bodo
            "fi",  // Finnish
            "gl",  // Galician
            "km",  // Khmer
            "lv",  // Latvian
            "ml",  // Malayalam
            "mn",  // Mongolian
            "os",  // Ossetian
            "sd",  // Sindhi
            "smn", // Inari Sami
            "tk",  // Turkmen
            "yo",  // Yoruba
        };
    }

    /// <summary>
    /// Writes one date's fields from the culture's own calendar, names and digits; a field it cannot write is <c>null</c>.
    /// </summary>
    private sealed class Fields
    {
        private readonly DateTimeFormatInfo _format;
        private readonly Calendar _calendar;
        private readonly DateTime _clock;
        private readonly TimeSpan _offset;
        private readonly bool _english;
        private readonly bool _australian;
        private readonly bool _gregorian;
        private readonly string _language;
        private readonly string[]? _digits;
        private readonly int _year;
        private readonly int _month;
        private readonly int _day;

        public Fields(DateTimeOffset value, CultureInfo culture)
        {
            _format = culture.DateTimeFormat;
            _clock = value.DateTime;
            _offset = value.Offset;

            _calendar = _format.Calendar;

            // Dates the culture's calendar cannot hold are written in the invariant Gregorian
            // calendar.
            if (_clock < _calendar.MinSupportedDateTime || _clock > _calendar.MaxSupportedDateTime)
            {
                _calendar = CultureInfo.InvariantCulture.Calendar;
            }

            _gregorian = _calendar is GregorianCalendar;

            _language = culture.TwoLetterISOLanguageName;
            _english = _language == "en";
            _australian = culture.Name == "en-AU";

            string[]? digits = culture.NumberFormat.NativeDigits;
            // Native digits are used only when there are ten of them and they are not plain ASCII
            // 0 to 9.
            _digits = digits is not null && digits.Length == 10 && (digits[0] != "0" || digits[9] != "9") ? digits : null;

            _year = _calendar.GetYear(_clock);
            _month = _calendar.GetMonth(_clock);
            _day = _calendar.GetDayOfMonth(_clock);
        }

        /// <param name="letter">The field's LDML letter.</param>
        /// <param name="count">How many times <paramref name="letter"/> was written.</param>
        public string? Written(char letter, int count)
        {
            switch (letter)
            {
                case 'G': return Era(count);

                case 'y': return Year(_year, count);
                // The year the week belongs to.
                case 'Y': return Year(WeekOfYear().Year - (_calendar is ThaiBuddhistCalendar ? _year - _clock.Year : 0), count);
                case 'U': return Year(_year, count);
                // Extended year, written only in the Gregorian calendar.
                case 'u': return _gregorian ? Padded(_year, count) : null;
                // Related Gregorian year.
                case 'r': return _gregorian || _calendar is ThaiBuddhistCalendar ? Padded(_clock.Year, count) : null;

                case 'Q':
                case 'q': return Quarter(count);

                case 'M': return Month(count, alone: false);
                case 'L': return Month(count, alone: true);

                case 'w': return Padded(WeekOfYear().Week, count);
                case 'W': return Padded(WeekNumber(_day, _day, RelativeWeekday(), MinimumDaysInFirstWeek), count);

                case 'd': return Padded(_day, count);
                case 'D': return Padded(_calendar.GetDayOfYear(_clock), count);
                // Day of Week in Month (of a month of simply seven-day weeks).
                case 'F': return Padded((_day - 1) / 7 + 1, count);
                case 'g': return Padded(JulianDay(), count);

                case 'E': return Weekday(count);
                case 'e': return count <= 2 ? Padded(RelativeWeekday() + 1, count) : Weekday(count);
                case 'c': return count <= 2 ? Padded(RelativeWeekday() + 1, width: 1) : Weekday(count, alone: true);

                case 'a': return count <= 4 ? _clock.Hour < 12 ? _format.AMDesignator : _format.PMDesignator : null;

                // Twelve-hour clock counted 1 to 12: hour 0 writes 12 and hour 13 writes 1.
                case 'h': return Padded(_clock.Hour % 12 is 0 ? 12 : _clock.Hour % 12, count);
                case 'H': return Padded(_clock.Hour, count);
                case 'K': return Padded(_clock.Hour % 12, count);
                // Hours counted 1 to 24: midnight writes 24.
                case 'k': return Padded(_clock.Hour is 0 ? 24 : _clock.Hour, count);

                case 'm': return Padded(_clock.Minute, count);
                case 's': return Padded(_clock.Second, count);

                // Fraction of a second: milliseconds, cut or zero-filled to the width.
                case 'S': return Fraction(count);
                // Milliseconds in the day.
                case 'A': return Padded((long)_clock.TimeOfDay.TotalMilliseconds, count);

                case 'Z':
                    return count switch
                    {
                        5 => Offset(colon: true, zulu: true),
                        4 => _english ? Greenwich(padded: true) : null,
                        _ => count <= 3 ? Offset(colon: false, zulu: false) : null,
                    };
                case 'O':
                    return count switch
                    {
                        1 => _english ? Greenwich(padded: false) : null,
                        4 => _english ? Greenwich(padded: true) : null,
                        _ => null,
                    };
                case 'X': return Iso(count, zulu: true);
                case 'x': return Iso(count, zulu: false);
                // Written as nothing.
                case 'l': return string.Empty;

                default: return null;
            }
        }

        private static string Ascii(long value, int width) =>
            value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');

        private string Padded(long value, int width) => Native(Ascii(value, width));

        /// <summary>Rewrites <paramref name="ascii"/>'s digits in the culture's native digits.</summary>
        private string Native(string ascii) =>
            _digits is null ? ascii : string.Concat(ascii.Select(digit => char.IsAsciiDigit(digit) ? _digits[digit - '0'] : digit.ToString()));

        /// <summary>Two letters write the last two digits of <paramref name="year"/>; any other count pads it to that width.</summary>
        private string Year(int year, int count) => count is 2 ? Padded(year % 100, 2) : Padded(year, count);

        /// <summary>
        /// Up to three letters, the calendar's era name (none for the Hijri calendars); four and five, the English Gregorian era in full
        /// and narrow.
        /// </summary>
        private string? Era(int count)
        {
            if (count <= 3)
            {
                // The era of the Hijri calendars is left out, since the culture's era name is not
                // written as ICU writes it.
                return _calendar is UmAlQuraCalendar or HijriCalendar ? null : _format.GetEraName(_calendar.GetEra(_clock));
            }

            if (!_english || !_gregorian)
            {
                return null;
            }

            return count switch
            {
                4 => "Anno Domini",
                5 => "A",
                _ => null,
            };
        }

        private string? Quarter(int count)
        {
            // Quarters are written only in years of twelve months.
            if (_calendar.GetMonthsInYear(_year) is not 12)
            {
                return null;
            }

            int quarter = ((_month - 1) / 3) + 1;

            return count switch
            {
                1 or 2 => Padded(quarter, count),
                3 => _english ? $"Q{quarter}" : null,
                4 => _english
                    ? quarter switch { 1 => "1st quarter", 2 => "2nd quarter", 3 => "3rd quarter", _ => "4th quarter" }
                    : null,
                5 => _english ? Padded(quarter, 1) : null,
                _ => null,
            };
        }

        /// <summary>
        /// One or two letters, the month's number; three, its name abbreviated and four, its full one - in the form a month takes
        /// inside a date, or standing alone; and five, the English Gregorian name's first letter.
        /// </summary>
        private string? Month(int count, bool alone) => count switch
        {
            1 or 2 => Padded(_month, count),
            3 => (alone ? _format.AbbreviatedMonthNames : _format.AbbreviatedMonthGenitiveNames)[_month - 1],
            4 => (alone ? _format.MonthNames : _format.MonthGenitiveNames)[_month - 1],
            5 => _english && _gregorian ? _format.MonthNames[_month - 1][..1] : null,
            _ => null,
        };

        /// <summary>The weekday's name; <paramref name="alone"/> for the stand-alone form.</summary>
        private string? Weekday(int count, bool alone = false)
        {
            int day = (int)_clock.DayOfWeek;

            // Dated abbreviated names these languages write differently are left out.
            if (!alone && count <= 3 && DatedWeekdayDiffers.Shortened.Contains(_language))
            {
                return null;
            }

            // Likewise dated full names.
            if (!alone && count is 4 && DatedWeekdayDiffers.InFull.Contains(_language))
            {
                return null;
            }

            return count switch
            {
                1 or 2 or 3 => _format.AbbreviatedDayNames[day],
                4 => _format.DayNames[day],
                5 => _english && !_australian ? _format.DayNames[day][..1] : null,
                6 => _english && !_australian ? _format.DayNames[day][..2] : null,
                _ => null,
            };
        }

        /// <summary>The milliseconds, cut to the first digits or zero-filled to the width.</summary>
        private string? Fraction(int count)
        {
            string digits = Ascii(_clock.Millisecond, 3);
            // Milliseconds are the finest part kept: "SSSSS" at 123 ms writes 12300.
            return Native(count <= 3 ? digits[..count] : digits.PadRight(count, '0'));
        }

        /// <returns>The sign and the whole hours and whole minutes written past it.</returns>
        private (char Sign, int Hours, int Minutes) OffsetParts()
        {
            int minutes = (int)Math.Abs(_offset.TotalMinutes);
            return (_offset < TimeSpan.Zero ? '-' : '+', minutes / 60, minutes % 60);
        }

        /// <param name="colon">Whether the minutes are separated from the hours by a colon, the way <c>ZZZZZ</c> spells the time zone.</param>
        /// <param name="zulu">Whether the zero offset is written as <c>Z</c>, as on an ISO time.</param>
        private string Offset(bool colon, bool zulu)
        {
            if (zulu && _offset == TimeSpan.Zero)
            {
                return "Z";
            }

            (char sign, int hours, int minutes) = OffsetParts();
            return $"{sign}{Ascii(hours, 2)}{(colon ? ":" : "")}{Ascii(minutes, 2)}";
        }

        /// <remarks>
        /// One letter writes the hours alone when the minutes are zero; two and four, hours and minutes; three and five, with a colon.
        /// </remarks>
        private string? Iso(int count, bool zulu)
        {
            if (count is < 1 or > 5)
            {
                return null;
            }

            if (zulu && _offset == TimeSpan.Zero)
            {
                return "Z";
            }

            (char sign, int hours, int minutes) = OffsetParts();

            return count switch
            {
                1 => minutes == 0 ? $"{sign}{Ascii(hours, 2)}" : $"{sign}{Ascii(hours, 2)}{Ascii(minutes, 2)}",
                2 or 4 => $"{sign}{Ascii(hours, 2)}{Ascii(minutes, 2)}",
                _ => $"{sign}{Ascii(hours, 2)}:{Ascii(minutes, 2)}",
            };
        }

        /// <summary><c>GMT</c> for the zero offset, else <c>GMT</c> with the signed offset, written as <c>hh:mm</c> when <paramref name="padded"/>.</summary>
        private string? Greenwich(bool padded)
        {
            if (_offset == TimeSpan.Zero)
            {
                return "GMT";
            }

            (char sign, int hours, int minutes) = OffsetParts();
            return padded
                ? $"GMT{sign}{Ascii(hours, 2)}:{Ascii(minutes, 2)}"
                : minutes == 0 ? $"GMT{sign}{hours}" : $"GMT{sign}{hours}:{Ascii(minutes, 2)}";
        }

        /// <summary>The day of the week counted from the culture's first, from zero.</summary>
        private int RelativeWeekday() => WeekdayCountedFrom(_format.FirstDayOfWeek, _clock.DayOfWeek);

        /// <summary>The days the culture's week rule needs in a year's first week.</summary>
        private int MinimumDaysInFirstWeek => DaysInFirstWeek(_format.CalendarWeekRule);

        /// <summary>
        /// The week of the year and the year it belongs to, with weeks beginning on the culture's first day of the week.
        /// </summary>
        private (int Week, int Year) WeekOfYear()
        {
            int dayOfYear = _calendar.GetDayOfYear(_clock);
            int daysInYear = _calendar.GetDaysInYear(_year);
            int weekday = RelativeWeekday();
            int minimum = MinimumDaysInFirstWeek;

            // How many days the year's first day lies after the week's first day, kept in 0..6 for
            // any sign. For example, day 10 falling on weekday 2 gives ((2 - 10 + 1) % 7 + 7) % 7
            // = 0.
            int backward = ((weekday - dayOfYear + 1) % 7 + 7) % 7;
            int week = (dayOfYear - 1 + backward) / 7;

            // A partial first week counts as week 1 only when it holds at least the days the week
            // rule needs; otherwise the first days fall in week 0.
            if (7 - backward >= minimum)
            {
                week++;
            }

            // Days before the first week belong to the last week of the year before.
            if (week is 0)
            {
                // Counts the date as a day of the year before, so its week is numbered in that
                // year.
                int desired = dayOfYear + DaysInYearBefore();
                return (WeekNumber(desired, desired, weekday, minimum), _year - 1);
            }

            // Only the last six days of a year can belong to the next year's week 1.
            if (dayOfYear >= daysInYear - 5)
            {
                // Weekday of the year's last day, counted from the culture's first day of the
                // week.
                int forward = (weekday + daysInYear - dayOfYear) % 7;

                // The week runs past the year's end and the days it has in the new year meet the
                // minimum, so the date is week 1 of the next year.
                if (6 - forward >= minimum && dayOfYear + 7 - weekday > daysInYear)
                {
                    return (1, _year + 1);
                }
            }

            return (week, _year);
        }

        /// <remarks>365 where the year before is out of the calendar's range.</remarks>
        private int DaysInYearBefore()
        {
            try
            {
                return _calendar.GetDaysInYear(_year - 1);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Past the calendar's first year a common year is assumed, so week numbering still
                // gives an answer.
                return 365;
            }
        }

        private static int WeekNumber(int desiredDay, int dayOfPeriod, int weekday, int minimum)
        {
            int backward = ((weekday - dayOfPeriod + 1) % 7 + 7) % 7;
            int week = (desiredDay + backward - 1) / 7;

            if (7 - backward >= minimum)
            {
                week++;
            }

            return week;
        }

        /// <remarks>The Julian day number of the date.</remarks>
        private long JulianDay() => (long)(_clock.Date - new DateTime(2000, 1, 1)).TotalDays + 2451545;
    }

    private sealed class Restore(Pin? previous) : IDisposable
    {
        public void Dispose() => Pinned.Value = previous;
    }

    /// <remarks>The writer pinned to one flow.</remarks>
    private sealed record Pin(IDateWriter Writer);

    /// <summary>One date as asked of the writer, with the numbers its answer is checked against.</summary>
    private sealed record Asking(
        IDateWriter Writer,
        DateTimeOffset Value,
        string Language,
        string Calendar,
        string Offset,
        int Year,
        int Month,
        int Day,
        DayOfWeek FirstDay,
        int DaysInFirstWeek,
        int Weekday);
}
