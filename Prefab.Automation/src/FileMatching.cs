using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Prefab.Core.Json;
using Prefab.Core.Models;

namespace Prefab.Automation;

/// <summary>
/// Deciding whether a finished file is one a rule acts on.
///
/// Deliberately cheap - an extension comparison and a compiled regex - because it runs once per
/// candidate, and "On new Zips" against a Downloads folder sees every file the user ever
/// downloads, not just the ones he is about to get. The expensive question (is it finished yet)
/// comes after this one answers yes, in <see cref="FileSettleChecker"/>.
/// </summary>
public static class FileMatching
{
    /// <summary>
    /// A path passes when it survives every filter that is set: hidden-name check, extension list,
    /// then name pattern. An empty extension list accepts any extension, and a blank pattern
    /// accepts any name.
    /// </summary>
    public static bool Matches(this FileMatch match, string path)
    {
        var name = Path.GetFileName(path);

        if (match.IgnoreHidden && name.StartsWith('.')) return false;

        if (match.Extensions.Count > 0)
        {
            // Extensions are compared without the dot, so a name with no extension yields an empty
            // string and passes only if the list holds one.
            var extension = Path.GetExtension(name).TrimStart('.').ToLowerInvariant();

            if (!match.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase)) return false;
        }

        var pattern = match.ActiveNamePattern();

        if (pattern is null) return true;

        var regex = NameRegex(pattern);

        // A pattern that failed to compile matches nothing rather than everything, so a broken
        // rule acts on no files.
        if (regex is null) return false;

        try
        {
            // The match timeout bounds a pathological pattern against a long name; a timed-out
            // match counts as no match.
            return regex.IsMatch(name);
        }
        catch (RegexMatchTimeoutException)
        {
            return false;
        }
    }

    /// <summary>
    /// The pattern, or null when there is nothing to test.
    ///
    /// A pattern made only of tabs and spaces is treated as nothing rather than as a pattern that
    /// matches no name: a match filter that filters out everything is a complaint, while one that
    /// filters nothing is invisible.
    /// </summary>
    public static string? ActiveNamePattern(this FileMatch match)
    {
        var raw = match.NamePattern;

        return raw is null || raw.All(IsBlank) ? null : raw;
    }

    /// <summary>
    /// Only tabs and space separators count as blank, so a pattern of newlines is still tested as a
    /// pattern.
    /// </summary>
    private static bool IsBlank(char character) =>
        character is '\t' || char.GetUnicodeCategory(character) is System.Globalization.UnicodeCategory.SpaceSeparator;

    private static readonly TimeSpan MatchTimeout = TimeSpan.FromMilliseconds(500);

    // Patterns are matched against the bare filename, without anchors.
    private static readonly ConcurrentDictionary<string, Regex?> Compiled = new(StringComparer.Ordinal);

    /// <summary>
    /// The compiled form of a user-written pattern, kept for the life of the process.
    ///
    /// Compiled once rather than per file, because <see cref="Regex"/> construction is the
    /// expensive part. The cache is keyed on the text. An invalid pattern is cached as null, so
    /// a broken rule does not retry its compile on every file it is considered against.
    ///
    /// CultureInvariant as well as IgnoreCase, so case folding does not depend on the user's culture.
    /// </summary>
    public static Regex? NameRegex(string pattern) =>
        Compiled.GetOrAdd(pattern, static p =>
        {
            try
            {
                // The timeout is fixed into the Regex here, so every cached instance carries the
                // 500 ms limit.
                return new Regex(p,
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
                    MatchTimeout);
            }
            catch (ArgumentException)
            {
                // GetOrAdd stores this null, so later calls for the same text return null without
                // compiling again.
                return null;
            }
        });

    /// <summary>
    /// True when any active rule triggered by a new file matches; rules with other triggers never
    /// count.
    /// </summary>
    public static bool Matches(this WatchedFolder folder, string path) =>
        folder.ActiveRules.Any(rule => rule.Trigger is ActionTrigger.WhenFileAddedTrigger added && added.Match.Matches(path));

    /// <summary>
    /// A match detached from whatever produced it, made by a round trip through the app's JSON
    /// serialiser, so later changes to the original do not reach the copy.
    /// </summary>
    public static FileMatch Copy(this FileMatch match) =>
        PrefabJson.Read<FileMatch>(PrefabJson.Write(match, PrefabJson.AppGroup), PrefabJson.AppGroup);
}
