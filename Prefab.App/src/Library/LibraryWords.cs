/*
 * Holds the library's fixed UI text and icon code points, and builds its derived wording. Count
 * helpers switch to singular only at exactly 1. Section and sort names each fall back to a default
 * for any unlisted value. Row text is assembled from at most two tags. Day cuts the weekday from a
 * culture's long date pattern and shortens the month, and Ago turns a time difference into at most
 * two units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Prefab.App.Shell;

namespace Prefab.App.Library;

/// <summary>What the library shows when it has nothing to list.</summary>
public sealed record LibraryEmptyWords(string Glyph, string Title, string Message, string Link);

/// <summary>Everything the library says, in one place.</summary>
public static partial class LibraryWords
{
    public const string Title = "Template Library";
    public const string Tip = "Double-click a template to open it, or right-click it for more. Drop a folder on the window to import it.";
    public const string NoTags = "No tags yet. Add them from a template's ⋯ menu.";

    /// <summary>
    /// Icon font code points. Glyph(section) and Empty reuse several of them.
    /// </summary>
    public const string CardsGlyph = "\uE8A9";
    public const string ListGlyph = "\uE8FD";
    public const string SortGlyph = "\uE8CB";
    public const string TagGlyph = "\uE8EC";
    public const string StarGlyph = "\uE734";
    public const string StarFilledGlyph = "\uE735";
    public const string CloseGlyph = "\uE711";
    public const string ImportGlyph = "\uE8B5";
    public const string AddGlyph = "\uE710";
    public const string CreateGlyph = "\uE8F4";
    public const string ChevronGlyph = "\uE76C";
    public const string StartersGlyph = "\uE7B8";
    public const string TemplatesGlyph = "\uE81E";
    public const string FolderGlyph = "\uE8D5";
    public const string FileGlyph = "\uE8A5";
    public const string PlaceholderGlyph = "\uE943";
    public const string ActionGlyph = "\uE945";
    public const string SearchGlyph = "\uE721";
    public const string TemplateGlyph = "\uE8B7";

    /// <summary>
    /// Only 1 is singular, so 0 gives "0 templates".
    /// </summary>
    public static string TemplateCount(int count) => count == 1 ? "1 template" : $"{count} templates";

    public static string Items(int count) => count == 1 ? "1 item" : $"{count} items";

    /// <summary>
    /// Any section not listed, including All, falls to the default arm.
    /// </summary>
    public static string Name(LibrarySection section) => section switch
    {
        LibrarySection.Favourites => "Favourites",
        LibrarySection.Recent => "Recent",
        LibrarySection.Starters => "Starters",
        _ => "All",
    };

    /// <summary>
    /// Recent's code point is written inline; the other sections reuse named constants.
    /// </summary>
    public static string Glyph(LibrarySection section) => section switch
    {
        LibrarySection.Favourites => StarGlyph,
        LibrarySection.Recent => "\uE823",
        LibrarySection.Starters => StartersGlyph,
        _ => CardsGlyph,
    };

    /// <summary>
    /// The comma gives screen readers a pause between filter and count; InMenu uses two spaces
    /// instead.
    /// </summary>
    public static string Spoken(string filter, int count) => $"{filter}, {count}";

    public static string InMenu(string filter, int count) => $"{filter}  {count}";

    /// <summary>
    /// Any sort not listed reads as "Last Modified".
    /// </summary>
    public static string Name(LibrarySort sort) => sort switch
    {
        LibrarySort.Created => "Date Created",
        LibrarySort.Name => "Name",
        LibrarySort.Items => "Item Count",
        _ => "Last Modified",
    };

    public static string SortToolTip(LibrarySort sort) => "Sort by " + Name(sort);

    /// <summary>
    /// These return only the noun, with no number, for the caller to pair with a count.
    /// </summary>
    public static string Templates(int count) => count == 1 ? "Template" : "Templates";

    public static string Favourites(int count) => count == 1 ? "Favourite" : "Favourites";

    public static string Starters(int count) => count == 1 ? "Starter" : "Starters";

    public static string Tags(int count) => count == 1 ? "Tag" : "Tags";

    public static string Folders(int count) => count == 1 ? "Folder" : "Folders";

    public static string Files(int count) => count == 1 ? "File" : "Files";

    public static string Placeholders(int count) => count == 1 ? "Placeholder" : "Placeholders";

    public static string Actions(int count) => count == 1 ? "Action" : "Actions";

    /// <summary>
    /// At most the first two tags appear. 5 nodes with tags a, b, c gives "5 items · a, b".
    /// </summary>
    public static string CardFoot(TemplateRow row) =>
        row.Template.Tags.Count == 0
            ? Items(row.NodeCount)
            : Items(row.NodeCount) + " · " + string.Join(", ", row.Template.Tags.Take(2));

    /// <summary>
    /// The badge is suppressed while the Starters section is showing.
    /// </summary>
    public static bool ShowsStarterBadge(TemplateRow row, LibrarySection section) => row.IsStarter && section != LibrarySection.Starters;

    /// <summary>
    /// Parts keep a fixed order: name, favourite, description, items, tags, starter. A favourite
    /// named Docs with 3 items and tag web reads "Docs, Favourite, 3 items, web".
    /// </summary>
    public static string Spoken(TemplateRow row, LibrarySection section)
    {
        var parts = new List<string> { row.Name };
        if (row.IsFavourite)
            parts.Add("Favourite");
        if (row.HasDescription)
            parts.Add(row.Description);
        parts.Add(Items(row.NodeCount));
        if (row.Template.Tags.Count > 0)
            parts.Add(string.Join(", ", row.Template.Tags.Take(2)));
        if (ShowsStarterBadge(row, section))
            parts.Add("Starter");
        return string.Join(", ", parts);
    }

    /// <summary>
    /// Only Search and Tag carry link text; the other kinds pass an empty link. Search and tag text
    /// are inserted as given.
    /// </summary>
    public static LibraryEmptyWords Empty(LibraryEmptyKind kind, string search, string tag) => kind switch
    {
        LibraryEmptyKind.Search => new(SearchGlyph, "No templates match “" + search + "”", "Search looks at names, descriptions and tags.", "Clear Search"),
        LibraryEmptyKind.Tag => new(TagGlyph, "Nothing here is tagged “" + tag + "”", "Templates with this tag will appear here.", "Show All Tags"),
        LibraryEmptyKind.Favourites => new(StarGlyph, "No favourites yet", "Star a template to keep it at the top of the sidebar and here.", string.Empty),
        LibraryEmptyKind.Starters => new(StartersGlyph, "No starter templates", "Deleted starters can be restored in Settings ▸ Experience.", string.Empty),
        _ => new(TemplatesGlyph, "No templates yet", "Start from scratch, or turn a folder you already have into a template.", string.Empty),
    };

    /// <summary>“14 May”, in the region's own order.</summary>
    public static string Day(DateTimeOffset moment, CultureInfo culture)
    {
        // The regex removes "dddd" with its neighbouring comma or period and spaces. "dddd, MMMM
        // d, yyyy" becomes "MMMM d, yyyy".
        var pattern = Weekday().Replace(culture.DateTimeFormat.LongDatePattern, string.Empty);
        // Full month becomes abbreviated, giving "MMM d, yyyy", and the trim clears separators
        // left at either end.
        pattern = pattern.Replace("MMMM", "MMM", System.StringComparison.Ordinal).Trim([' ', ',', '.']);
        return moment.ToString(pattern, culture);
    }

    /// <summary>
    /// Appends the culture's short time pattern after a single space.
    /// </summary>
    public static string DayAndTime(DateTimeOffset moment, CultureInfo culture) => Day(moment, culture) + " " + moment.ToString(culture.DateTimeFormat.ShortTimePattern, culture);

    /// <summary>“Just now”, “3 min”, “1 hr, 6 min”, “1 yr, 4 mths”.</summary>
    public static string Ago(DateTimeOffset moment, DateTimeOffset now)
    {
        // A moment in the future gives a negative span, which is below one minute and so reads
        // "Just now".
        var span = now - moment;
        if (span < System.TimeSpan.FromMinutes(1))
            return "Just now";

        // Whole days are truncated. 500 days gives 1 year and 135 / 30 = 4 months: "1 yr, 4 mths".
        var days = (int)span.TotalDays;
        if (days >= 365)
            return Two(days / 365, "yr", "yr", days % 365 / 30, "mth", "mths");
        // Months are counted as 30 days, so 45 days gives "1 mth, 15 days".
        if (days >= 30)
            return Two(days / 30, "mth", "mths", days % 30, "day", "days");
        if (days >= 1)
            return Two(days, "day", "days", span.Hours, "hr", "hr");
        // Under a day, so hours and minutes come from the span's own components.
        if (span.Hours >= 1)
            return Two(span.Hours, "hr", "hr", span.Minutes, "min", "min");
        // Covers 1 to 59 minutes; "min" is used for both singular and plural.
        return $"{span.Minutes} min";
    }

    /// <summary>
    /// A zero second unit is dropped, so exactly 30 days reads "1 mth".
    /// </summary>
    private static string Two(int first, string one, string many, int second, string secondOne, string secondMany)
    {
        var text = first + " " + (first == 1 ? one : many);
        return second == 0 ? text : text + ", " + second + " " + (second == 1 ? secondOne : secondMany);
    }

    /// <summary>
    /// Matches the weekday token with a separator either after it or before it, so it works
    /// wherever the weekday sits in the pattern.
    /// </summary>
    [GeneratedRegex(@"dddd[,.]?\s*|[,.]?\s*dddd")]
    private static partial Regex Weekday();
}
