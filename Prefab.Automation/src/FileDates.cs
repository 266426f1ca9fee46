using System;
using System.IO;
using System.Threading.Tasks;

namespace Prefab.Automation;

/// <summary>
/// The date to show for one file: the moment its picture was taken when it has one, otherwise
/// the moment the file was created.
/// </summary>
public static class FileDates
{
    /// <summary>
    /// Blocks until the capture date has been read, so run it off the interactive thread.
    /// </summary>
    public static DateTimeOffset Captured(string path)
    {
        // Task.Run moves the await onto the thread pool, so blocking on it here cannot deadlock
        // against a synchronization context the caller holds.
        DateTimeOffset? fromPicture = Task.Run(() => ImageFile.CaptureDateAsync(path)).GetAwaiter().GetResult();
        // A file with no capture date in its picture falls back to its creation time, so every
        // path yields a date.
        return fromPicture ?? Created(path);
    }

    /// <summary>
    /// When the file was created, falling back to its last edit for a file system that does not
    /// record a real creation time.
    /// </summary>
    public static DateTimeOffset Created(string path)
    {
        FileInfo file = new(path);
        if (!file.Exists)
        {
            // Nothing on disk: the date is then unimportant.
            return DateTimeOffset.Now;
        }
        // The stored time is UTC, so the offset is zero; a local offset would shift the shown date
        // by the machine's time zone.
        DateTimeOffset created = new(file.CreationTimeUtc, TimeSpan.Zero);
        // Some file systems report no real creation time, and the Windows file time epoch (1601)
        // stands for "unknown" rather than 1601 itself.
        if (created.Year <= 1601)
        {
            return new DateTimeOffset(file.LastWriteTimeUtc, TimeSpan.Zero);
        }
        return created;
    }
}
