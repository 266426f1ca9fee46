using System.IO;
using System.Runtime.InteropServices;

namespace Prefab.Automation;

/// <summary>
/// One observation of a file, taken on each check: its size and the moment since which it has
/// been seen unchanged.
/// </summary>
public readonly record struct Sighting(long Size, DateTimeOffset UnchangedSince);

/// <summary>
/// Works out whether a file a folder watcher announced is ready to be handed to a rule yet.
///
/// A watcher announces what the operating system reported, not what is true now: a file a browser
/// is still writing, an archive a tool is building, a cloud-synced entry whose content has not
/// arrived. Handing one of those to a rule that moves or extracts it is the worst failure this
/// feature can have, so nothing is delivered until the file has gone quiet.
///
/// This answers for one file at one moment. The retry clock and the record of what has been
/// dispatched live with the watcher.
/// </summary>
public sealed class FileSettleChecker
{
    /// <summary>
    /// Attribute bits outside the named FileAttributes values, tested by value below.
    /// </summary>
    private const FileAttributes RecallOnOpen = (FileAttributes)0x00040000;
    private const FileAttributes RecallOnDataAccess = (FileAttributes)0x00400000;

    /// <summary>
    /// How long a file's size must hold still before it is judged done.
    /// </summary>
    public TimeSpan SettleInterval { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Download and temporary-file extensions left untouched even when the file can be opened and
    /// its size reads the same on two consecutive checks.
    ///
    /// A file with one of these extensions is normally renamed once it is complete, so the finished
    /// file arrives under its own name.
    /// </summary>
    public IReadOnlySet<string> IgnoredExtensions { get; init; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "crdownload", "part", "download", "partial", "opdownload",
        "tmp", "temp", "swp",
    };

    /// <summary>Name prefixes that mark a file as not yet, or never, for a rule.</summary>
    public IReadOnlyList<string> IgnoredPrefixes { get; init; } = ["~$", "."];

    public FileSettleChecker() { }

    /// <summary>
    /// Whether <paramref name="path"/> is ready now, waiting, or something a rule must not act on.
    ///
    /// <paramref name="previous"/> is what the last check of the same file recorded, and what the
    /// answer should be held against; null on a file's first appearance. <paramref name="now"/> is
    /// passed in rather than read here so the settling logic is testable without waiting for the
    /// clock.
    /// </summary>
    public (FileReadiness Readiness, Sighting? Observed) Readiness(
        string path, Sighting? previous, DateTimeOffset now, bool assumeSettled = false)
    {
        var name = Path.GetFileName(path);

        // Prefixes compare ordinally, so "~$report.docx" is skipped while "report~$.docx" is not.
        if (IgnoredPrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.Ordinal)))
        {
            return (new FileReadiness.Skip("hidden or lock file"), null);
        }

        // The set ignores case, so "FILE.PART" is skipped like "file.part". A name with no
        // extension gives an empty string, which is not in the default set.
        if (IgnoredExtensions.Contains(Path.GetExtension(name).TrimStart('.')))
        {
            return (new FileReadiness.Skip("still downloading - the finished file will arrive under its own name"), null);
        }

        FileInfo info;

        try
        {
            info = new FileInfo(path);

            // A file gone between the watcher's report and this check is skipped, not waited on,
            // so a deleted file is not retried.
            if (!info.Exists) return (new FileReadiness.Skip("cannot be read"), null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (new FileReadiness.Skip("cannot be read"), null);
        }

        if (info.Attributes.HasFlag(FileAttributes.Directory))
        {
            return (new FileReadiness.Skip("not a regular file"), null);
        }

        // A cloud placeholder whose content is not on this device. FileAttributes has no names for
        // RECALL_ON_DATA_ACCESS and RECALL_ON_OPEN, so they are checked by value, each on its own.
        if (info.Attributes.HasFlag(RecallOnDataAccess) || info.Attributes.HasFlag(RecallOnOpen) ||
            info.Attributes.HasFlag(FileAttributes.Offline))
        {
            return (new FileReadiness.Skip("stored in the cloud and not downloaded"), null);
        }

        // An open that shares nothing fails while any other handle has the file open, which is
        // taken to mean it is still being written.
        if (IsHeldOpen(path))
        {
            return (new FileReadiness.Wait("still being written"), null);
        }

        var size = info.Length;

        // Nothing written yet, so there is nothing to judge the file against, and nothing may be
        // dispatched until it grows.
        if (size == 0) return (new FileReadiness.Wait("empty so far"), new Sighting(0, now));

        // On a first sighting where the caller allows it, a file that has not been written for at
        // least LongSettled is done: the interval exists to bridge the gap while bytes are
        // arriving, and a file nothing has touched for that long is past it.
        if (previous is null && assumeSettled)
        {
            // The caller's "now" is measured against the file's own write time here; with the
            // default 10 s, a file last written 12 s ago is Ready at once.
            var written = new DateTimeOffset(info.LastWriteTimeUtc, TimeSpan.Zero);

            // The sighting records the write time, not now, as the moment the size stopped
            // changing.
            if (now - written >= LongSettled) return (new FileReadiness.Ready(), new Sighting(size, written));
        }

        // First sighting, or the size moved since the last one: the next check tells whether
        // arrival has finished.
        if (previous is not { } before || before.Size != size)
        {
            // The clock restarts at every size change, so with a 2 s interval a file growing each
            // second never settles until it stops.
            return (new FileReadiness.Wait("size still changing"), new Sighting(size, now));
        }

        if (now - before.UnchangedSince < SettleInterval)
        {
            // The previous sighting is returned unchanged so UnchangedSince keeps its first
            // timestamp and does not slide forward.
            return (new FileReadiness.Wait("settling"), before);
        }

        // Ready only after the same size has held for at least SettleInterval since it was first
        // seen.
        return (new FileReadiness.Ready(), before);
    }

    /// <summary>How long a file must have gone unwritten to count as settled on its first sighting.</summary>
    public static TimeSpan LongSettled { get; } = TimeSpan.FromSeconds(10);

    // A read open with FileShare.None fails whenever another handle holds the file, in any share
    // mode.
    private static bool IsHeldOpen(string path)
    {
        try
        {
            using var _ = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
            return false;
        }
        catch (IOException)
        {
            // Any IOException counts as held, including sharing violations caused by scanners or
            // indexers, so such files wait rather than skip.
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // Access denied is not "a writer holds it".
            return false;
        }
    }
}
