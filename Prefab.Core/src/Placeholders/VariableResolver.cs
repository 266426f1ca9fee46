using System.Globalization;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Placeholders;

/// <summary>
/// The one implementation of <see cref="IVariableResolver"/>, and the one thing that decides which variables have a value
/// and what that value is: <c>Resolve</c> replaces every placeholder in a name or a file, <c>AddBuiltInVariables</c>
/// fills in the ones Prefab computes itself, and <c>SanitiseForWindows</c> makes a created name safe to save. The UI never
/// duplicates any of this.
/// </summary>
public sealed class VariableResolver : IVariableResolver
{
    /// <summary>The word that, as a date variable's default, means today's date.</summary>
    public const string TodaySentinel = "today";

    /// <summary>The culture a date is read and written in.</summary>
    public CultureInfo? Culture { get; init; }

    /// <summary>The device's time zone, so "today" is the day the writer is in rather than an hour earlier in UTC; none by default.</summary>
    public TimeZoneInfo? TimeZone { get; init; }

    private readonly string _format;
    private readonly Func<DateTimeOffset> _clock;
    /// <summary>
    /// Holds the keys read from each linked document, so every later scan of the same asset skips
    /// reopening the file; an asset with no path, or one Office cannot read, is held as empty.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<string>> _keysByAsset = new(StringComparer.Ordinal);
    /// <summary>
    /// Also used as the lock object, because Resolve and the date methods can add reports from more
    /// than one thread.
    /// </summary>
    private readonly List<PrefabReport> _dateReports = new();

    // The user's name, for the {author} built-in. Empty, not null, when the writer has not given one.
    private readonly string _authorName;
    private readonly IAssetStore? _assets;
    private readonly IOfficeDocuments? _office;

    /// <summary>
    /// The placeholder usages per key within the nodes. A placeholder in a linked document is found by
    /// reading the document, with the same assets and Office documents that write values into it, so a count can never
    /// disagree with a generate.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyList<PlaceholderUsage>> PlaceholderUsages(
        IEnumerable<TemplateNode> nodes) =>
        PlaceholderUsage.Scan(nodes, KeysInAsset);

    public VariableResolver(
        string authorName = "",
        string dateFormat = "",
        Func<DateTimeOffset>? clock = null,
        IAssetStore? assets = null,
        IOfficeDocuments? office = null)
    {
        _authorName = authorName;
        _format = dateFormat;
        _assets = assets;
        _office = office;
        // A clock can be passed in so that "today" is fixed in tests; without one the device's
        // current time is used.
        _clock = clock ?? (() => DateTimeOffset.Now);
    }

    /// <summary>
    /// The keys a linked document takes, read through the asset store and Office documents. Only wired up when both are given,
    /// so elsewhere a file is found by its name and content alone.
    /// </summary>
    private Func<string, IEnumerable<string>>? KeysInAsset =>
        _assets is not null && _office is not null ? KeysIn : null;

    private IEnumerable<string> KeysIn(string assetId)
    {
        if (_keysByAsset.TryGetValue(assetId, out var keys)) return keys;

        // Only reached through KeysInAsset, which returns null unless both the asset store and
        // Office documents were given, so neither is null here.
        var path = _assets!.PathFor(assetId);
        return _keysByAsset[assetId] = path is not null && _office!.Handles(path)
            ? _office.PlaceholderKeys(path).ToArray()
            : Array.Empty<string>();
    }

    /// <summary>
    /// Adds {date}, {year}, {author} and {folder} to the values given, without overwriting any the caller
    /// already supplied: a user's own "year" wins over the built-in one. <paramref name="parentFolder"/> is
    /// {folder} — the name of the folder the generated item goes into, which only the caller knows.
    /// </summary>
    public IReadOnlyDictionary<string, string> AddBuiltInVariables(IReadOnlyDictionary<string, string> values, string parentFolder)
    {
        // Copies the caller's values with ordinal keys, so a key given in another case does not
        // block the built-in one.
        var result = new Dictionary<string, string>(values, StringComparer.Ordinal);

        // The moment the word is read at: the date given for this generate when there is one, else the clock.
        var moment = Moment(values);

        // TryAdd leaves any value already given, so a user's own "date" or "year" is kept as is.
        result.TryAdd(BuiltInVariables.Key(BuiltInVariable.Date), FormatDate(moment, _format));
        // The year is read at the same moment as the date, so both always describe the same day.
        result.TryAdd(BuiltInVariables.Key(BuiltInVariable.Year), FormatDate(moment, "yyyy"));
        result.TryAdd(BuiltInVariables.Key(BuiltInVariable.Author), _authorName);
        result.TryAdd(BuiltInVariables.Key(BuiltInVariable.Folder), parentFolder);

        return result;
    }

    /// <summary>Replaces every placeholder in the text with its value; a name with no value stays exactly as written.</summary>
    public string Resolve(string text, IReadOnlyDictionary<string, string> values)
    {
        // Text without a double brace is returned as it is, so the common case - a plain word - never reads the clock.
        if (!text.Contains("{{", StringComparison.Ordinal)) return text;

        var fromTokens = new List<PrefabReport>();
        // The moment is passed as a function, so the clock and reference date are read only when
        // the text holds a date token.
        var applied = DateToken.Apply(text, () => Moment(values), TimeZone, _format, Culture, fromTokens);
        Keep(fromTokens);

        // Date tokens are replaced first, then the remaining placeholders are filled from the
        // values.
        return PlaceholderPattern.ApplyValues(applied, values);
    }

    /// <summary>The placeholder keys used anywhere within the template, including in children.</summary>
    public ISet<string> UsedPlaceholderKeys(Template template, Func<Guid, Template> provider) =>
        TemplateTree.UsedPlaceholderKeys(template, provider, KeysInAsset);

    /// <summary>The variables that user is asked for: used, and not one Prefab fills in itself.</summary>
    public IReadOnlyList<TemplateVariable> PromptVariables(
        Template template, Func<Guid, Template> provider, IReadOnlyList<TemplateVariable> globals) =>
        TemplateTree.PromptVariables(template, provider, globals, KeysInAsset);

    /// <summary>The name made safe to create in Windows, with a report for each change.</summary>
    public string SanitiseForWindows(string name, out IReadOnlyList<PrefabReport> reports) => WindowsName.Sanitise(name, out reports);

    /// <summary>The reports collected while reading and writing dates, each held once.</summary>
    public IReadOnlyList<PrefabReport> DateReports
    {
        // A copy is returned under the lock, so a caller can enumerate it while other threads keep
        // adding reports.
        get { lock (_dateReports) return _dateReports.ToArray(); }
    }

    /// <summary>Whether a variable's default value is the word reserved to mean today, whatever its case.</summary>
    public static bool IsToday(string? value) => string.Equals(value, TodaySentinel, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The format a date is read and written in: the variable's own, else the app's, else ISO.
    /// </summary>
    public string DateFormatFor(TemplateVariable? variable = null) =>
        string.IsNullOrEmpty(variable?.DateFormat) ? (_format is { Length: > 0 } format ? format : "yyyy-MM-dd") : variable.DateFormat!;

    /// <summary>The value a date variable takes when nobody says otherwise: today's date, in the variable's format, or the stored default unchanged.</summary>
    public string? ResolvedDefault(TemplateVariable variable) =>
        variable.Type == VariableType.Date && IsToday(variable.DefaultValue)
            ? FormatDate(_clock(), DateFormatFor(variable))
            : variable.DefaultValue;

    /// <summary>A copy of the values with every date variable left as "today" filled in with that day, in the format it will meet again.</summary>
    public IReadOnlyDictionary<string, string> ResolvingDateDefaults(
        IReadOnlyDictionary<string, string> values, IEnumerable<TemplateVariable> variables)
    {
        var result = new Dictionary<string, string>(values, StringComparer.Ordinal);
        // One moment is read for the whole call, so every "today" in the same set of values gets
        // the same day even if midnight passes during the loop.
        var moment = Moment(values);

        foreach (var variable in variables)
            if (variable.Type == VariableType.Date && result.TryGetValue(variable.Key, out var value) && IsToday(value))
                result[variable.Key] = FormatDate(moment, DateFormatFor(variable));

        return result;
    }

    /// <summary>One date, read in the format it will meet again, or "today" as the clock's current date.</summary>
    public DateTime? ReadDate(string text, TemplateVariable? variable = null)
    {
        // The one reading of the word that the stored default, the variables screen and the calendar all share.
        if (IsToday(text)) return _clock().DateTime;

        // The variable's own format is tried first, then the app's; for a variable with no format
        // of its own, both entries are the same format.
        return DateReader.Read(text, new[] { DateFormatFor(variable), DateFormatFor() }, Culture);
    }

    /// <summary>The day a picker chose, in the format it will meet again: midnight read as the zone the writer is in.</summary>
    public string WriteDate(DateTime day, TemplateVariable? variable = null)
    {
        // Unspecified kind keeps the picked day's wall-clock time, so the offset below is that
        // zone's offset on that date, including daylight saving. Midnight on 1 July in a UTC+2
        // zone stays 1 July rather than becoming 30 June at 22:00 UTC.
        var date = DateTime.SpecifyKind(day, DateTimeKind.Unspecified);
        var zone = TimeZone ?? TimeZoneInfo.Local;
        return FormatDate(new DateTimeOffset(date, zone.GetUtcOffset(date)), DateFormatFor(variable));
    }

    /// <summary>
    /// The moment a date variable is read at: the date given for this generate, so a contract
    /// is dated by the day it was made rather than by the day it will first be read; the clock without one.
    /// </summary>
    private DateTimeOffset Moment(IReadOnlyDictionary<string, string> values) =>
        ReferenceDate.In(values, TimeZone) ?? _clock();

    /// <summary>Formats a moment, keeping any reports the formatting gives.</summary>
    private string FormatDate(DateTimeOffset moment, string format)
    {
        var applied = DateFormatTranslator.Format(moment, format, Culture, TimeZone, out var reports);
        Keep(reports);
        return applied;
    }

    private void Keep(IEnumerable<PrefabReport> reports)
    {
        foreach (var report in reports)
        {
            lock (_dateReports)
            {
                // Reports are compared with Contains, so the same report met again is neither
                // stored nor logged twice.
                if (_dateReports.Contains(report)) continue; // the same one, met again, is held once

                _dateReports.Add(report);
            }

            // Logging happens outside the lock, so a slow log write does not hold up other threads
            // adding reports.
            PrefabLog.Write(report.Message);
        }
    }
}
