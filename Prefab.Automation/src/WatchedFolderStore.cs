using System.Text.Json;
using Prefab.Core;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;

namespace Prefab.Automation;

/// <summary>
/// The list of watched folders and their recent runs, kept in one file. Every change is a
/// read-modify-write under the <see cref="System.Threading.Lock"/>.
/// </summary>
public sealed class WatchedFolderStore
{
    private readonly string _path;
    private readonly System.Threading.Lock _gate = new();
    /// <summary>
    /// Read once and then kept; every later read and write goes through this copy, so edits made to
    /// the file by another process are not seen while this instance lives.
    /// </summary>
    private WatchedFoldersFile? _cached;

    /// <summary>Where the file lives. Defaults to <see cref="PrefabPaths.WatchedFoldersFile"/>.</summary>
    public WatchedFolderStore(string? path = null)
    {
        _path = path ?? PrefabPaths.WatchedFoldersFile;
    }

    /// <summary>Every folder Prefab is watching.</summary>
    public IReadOnlyList<WatchedFolder> Folders
    {
        // A copy is handed out so a caller can iterate it while another thread changes the list
        // under the lock.
        get { lock (_gate) { return [.. Load().Folders]; } }
    }

    /// <summary>The recorded runs, newest last.</summary>
    public IReadOnlyList<RuleRun> Runs
    {
        get { lock (_gate) { return [.. Load().Runs]; } }
    }

    /// <summary>The watched folder with this id, or null once it has been stopped.</summary>
    public WatchedFolder? Find(Guid id) => Folders.FirstOrDefault(folder => folder.Id == id);

    /// <summary>Adds a watched folder, replacing an earlier one at the same path.</summary>
    public void Register(WatchedFolder folder)
    {
        lock (_gate)
        {
            WatchedFoldersFile file = Load();
            // Paths match without regard to case, so "C:\Photos" and "c:\photos" count as one
            // folder and the older entry is replaced.
            file.Folders.RemoveAll(existing => string.Equals(
                existing.LastKnownPath, folder.LastKnownPath, StringComparison.OrdinalIgnoreCase));
            file.Folders.Add(folder);
            Save(file);
        }
        PrefabLog.Write($"Watching {folder.LastKnownPath} with {folder.Rules.Count} rule(s)");
    }

    /// <summary>Stops watching a folder and forgets its runs.</summary>
    public void Forget(Guid folderId)
    {
        lock (_gate)
        {
            WatchedFoldersFile file = Load();
            file.Folders.RemoveAll(folder => folder.Id == folderId);
            file.Runs.RemoveAll(run => run.FolderId == folderId);
            Save(file);
        }
    }

    /// <summary>Edits one watched folder in place under the lock, writing the file straight away.</summary>
    public void Update(Guid folderId, Action<WatchedFolder> change)
    {
        lock (_gate)
        {
            WatchedFoldersFile file = Load();
            WatchedFolder? folder = file.Folders.FirstOrDefault(folder => folder.Id == folderId);
            // An id that is no longer registered is ignored and nothing is written.
            if (folder is null) { return; }
            change(folder);
            Save(file);
        }
    }

    /// <summary>The count a run through a pattern is about to reach, without reserving it — so
    /// a dry run numbers the files just as the real run that follows it will.</summary>
    public int PeekCounter(Guid folderId, string pattern)
    {
        lock (_gate)
        {
            WatchedFolder? folder = Load().Folders.FirstOrDefault(candidate => candidate.Id == folderId);
            // A folder or pattern never seen before peeks as 1, matching what NextCounter would
            // hand out first.
            return (folder is null ? 0 : folder.Counters.GetValueOrDefault(pattern)) + 1;
        }
    }

    /// <summary>Reserves the next counter value for a pattern and returns it.</summary>
    public int NextCounter(Guid folderId, string pattern)
    {
        lock (_gate)
        {
            WatchedFoldersFile file = Load();
            WatchedFolder? folder = file.Folders.FirstOrDefault(folder => folder.Id == folderId);
            // An unknown folder gets 1 every time and nothing is stored, so its numbers are never
            // reserved.
            if (folder is null) { return 1; }
            int value = folder.Counters.GetValueOrDefault(pattern) + 1;
            // Saved before returning, so a crash after this cannot hand the same number out twice.
            folder.Counters[pattern] = value;
            Save(file);
            return value;
        }
    }

    /// <summary>Records a run and writes what it did.</summary>
    public void Record(RuleRun run)
    {
        // A run that changed nothing is not kept, so it never becomes the last run to undo.
        if (run.Entries.Count == 0) { return; }
        lock (_gate)
        {
            WatchedFoldersFile file = Load();
            file.Runs.Add(run);
            Save(file);
        }
    }

    /// <summary>Forgets a run whose originals had to be put back, so a later run cannot be
    /// undone over a file that is no longer there.</summary>
    public void Forget(RuleRun run)
    {
        lock (_gate)
        {
            WatchedFoldersFile file = Load();
            file.Runs.RemoveAll(existing => existing.Id == run.Id);
            Save(file);
        }
    }

    /// <summary>The most recent run of a watched folder.</summary>
    public RuleRun? LastRun(Guid folderId)
    {
        // Sorted by time rather than taken from the end, so runs recorded out of order still give
        // the newest.
        return Runs.Where(run => run.FolderId == folderId)
            .OrderByDescending(run => run.At.ReferenceSeconds)
            .FirstOrDefault();
    }

    /// <summary>The asset ids some recorded run still refers to.</summary>
    public ISet<string> ReferencedOriginalIds()
    {
        return Runs.SelectMany(run => run.Entries)
            .Select(entry => entry.OriginalAssetId)
            .Where(id => id is not null && id.Length > 0)
            .Select(id => id!)
            .ToHashSet(StringComparer.Ordinal);
    }

    private WatchedFoldersFile Load()
    {
        if (_cached is not null) { return _cached; }
        if (!File.Exists(_path))
        {
            // A missing file means a fresh start with empty lists, cached so later calls reuse it.
            return _cached = new WatchedFoldersFile { Folders = [], Runs = [] };
        }
        try
        {
            _cached = PrefabJson.Read<WatchedFoldersFile>(File.ReadAllBytes(_path), PrefabJson.AppGroup);
        }
        catch (Exception exception) when (exception is IOException or JsonException)
        {
            PrefabLog.Write("Could not read the watched folders: " + exception.Message);
            // An unreadable file is treated as empty for this call only and is not cached, so the
            // next call reads it again; nothing is saved over it meanwhile.
            return new WatchedFoldersFile { Folders = [], Runs = [] };
        }
        return _cached;
    }

    private void Save(WatchedFoldersFile file)
    {
        // Every save follows a load under the lock; no cache there means the file could not be
        // read, and writing now would replace what it holds.
        if (_cached is null)
        {
            PrefabLog.Write("Not saving the watched folders: the file could not be read");
            return;
        }
        // The cache takes the new state even when the write below fails, so memory and disk can
        // differ until the next successful save.
        _cached = file;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllBytes(_path, PrefabJson.Write(file, PrefabJson.AppGroup));
        }
        catch (IOException error)
        {
            PrefabLog.Write("Could not save the watched folders: " + error.Message);
        }
    }
}
