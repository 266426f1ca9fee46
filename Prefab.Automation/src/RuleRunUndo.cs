using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Automation;

/// <summary>
/// Reversing the files a rule run wrote, newest first so a tag change on a file
/// this run also renamed is found under its changed name.
/// </summary>
public sealed class RuleRunUndo
{
    private readonly WatchedFolderStore _store;
    private readonly IAssetStore _assets;

    public RuleRunUndo(WatchedFolderStore store, IAssetStore assets) =>
        (_store, _assets) = (store, assets);

    /// <summary>
    /// A file that has since been moved or deleted, whose original is no longer stored, or that
    /// the run could not make reversible, or whose tags the run changed, is reported as a warning
    /// and left alone; the rest of the run is still undone.
    /// </summary>
    public async Task<UndoOutcome> UndoAsync(RuleRun run, CancellationToken cancellationToken = default)
    {
        var failed = new List<PrefabReport>();
        var folder = _store.Find(run.FolderId);
        // A run the store never confirms is not ours to change: a folder no longer watched, or
        // no longer there, is not settled by this one.
        var settlingFolder = folder is null || !Path.Exists(folder.LastKnownPath) ? null : folder;

        // Entries are replayed in reverse, so each file is restored from the name and place the
        // later entries left it at.
        foreach (var entry in Enumerable.Reverse(run.Entries))
        {
            try
            {
                await RestoreAsync(entry, settlingFolder, cancellationToken);
            }
            catch (Exception ex)
            {
                // One entry's failure is recorded under the path the run left it at, and the loop
                // goes on with the rest.
                failed.Add(new PrefabReport(ReportKind.Warning, entry.ToPath + ": " + ex.Message));
            }
        }

        return new UndoOutcome(failed);
    }

    private async Task RestoreAsync(
        RuleRunEntry entry, WatchedFolder? folder, CancellationToken cancellationToken)
    {
        var from = entry.FromPath;
        var to = entry.ToPath;

        // What the run could not make reversible (a command ran on the file, or its original was
        // not kept) is left as it is, and why is reported.
        if (entry.IsReversible == false)
        {
            throw new UndoException(entry.IrreversibleReason ?? "it cannot be undone");
        }

        // A tag change was made in place, so the file is its own original. Windows has no file
        // tags to write back, so the change stays and is reported.
        if (entry.TagsBefore is not null)
        {
            if (!File.Exists(to))
            {
                throw new UndoException(Path.GetFileName(to) + " has been moved or deleted since");
            }

            Settle(to, folder);
            throw new UndoException("its tags were not put back: Windows has no file tags");
        }

        // A change rewrote the file in place, with the original parked in the store: put the
        // bytes back, under their old name when that name is free and where they lived when it
        // is not.
        else if (entry.OriginalAssetId is { Length: > 0 } id)
        {
            if (!_assets.Exists(id))
            {
                throw new UndoException(
                    "the original of " + Path.GetFileName(from) + " is no longer stored");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(from)!);
            // Paths are compared after full resolution and without case, so "A\b.txt" and
            // "a\B.TXT" count as the same place.
            var inPlace = string.Equals(
                Path.GetFullPath(from), Path.GetFullPath(to), StringComparison.OrdinalIgnoreCase);
            var target = inPlace ? from : UniqueDestination(from);
            // The rewritten file still sits on the original's path, so it is removed first and the
            // stored bytes are copied onto a free path.
            if (inPlace && File.Exists(target))
            {
                File.Delete(target);
            }

            await _assets.CopyToAsync(id, target, cancellationToken);
            // When the restored copy landed elsewhere, the rewritten file at the run's path is
            // removed. It is kept if it is the very file just written.
            if (!inPlace
                && !string.Equals(
                    Path.GetFullPath(to), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase)
                && File.Exists(to))
            {
                File.Delete(to);
            }

            // The marker goes on the file that now holds the restored bytes, whatever name it
            // ended up with.
            Settle(target, folder);
        }
        else
        {
            if (!File.Exists(to))
            {
                throw new UndoException(Path.GetFileName(to) + " has been moved or deleted since");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(from)!);
            // The file may go under a numbered name if something now occupies its old one, so the
            // marker is written on the actual destination.
            var destination = UniqueDestination(from);
            File.Move(to, destination);
            Settle(destination, folder);
        }
    }

    /// <summary>
    /// Without a confirmed folder the marker is only cleared. With one, it is rewritten for that
    /// folder.
    /// </summary>
    private static void Settle(string path, WatchedFolder? folder)
    {
        if (folder is null)
        {
            ProcessedMarker.Clear(path);
        }
        else
        {
            ProcessedMarker.Write(path, folder);
        }
    }

    /// <summary>
    /// A name that does not collide: the original when it is free, a numbered variant
    /// when a file has been put there since.
    /// </summary>
    private static string UniqueDestination(string preferred)
    {
        if (!Path.Exists(preferred))
        {
            return preferred;
        }

        var directory = Path.GetDirectoryName(preferred)!;
        var stem = Path.GetFileNameWithoutExtension(preferred);
        var extension = Path.GetExtension(preferred);
        // Numbering starts at 2: "notes.txt" taken gives "notes-2.txt", then "notes-3.txt".
        for (var counter = 2; counter <= 999; counter++)
        {
            var candidate = Path.Combine(directory, $"{stem}-{counter}{extension}");
            if (!Path.Exists(candidate))
            {
                return candidate;
            }
        }

        return preferred;
    }
}

public sealed class UndoException(string message) : Exception(message);
