using System.Collections.Concurrent;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Automation;

/// <summary>
/// Watches the registered folders through <see cref="FileSystemWatcher"/> and falls back to a sweep of
/// each folder on a timer, because the watcher drops events under load and misses changes made while
/// the application is closed.
/// </summary>
public sealed class FolderWatchService : IFolderWatchService, IDisposable
{
    /// <summary>What <c>@date</c> means when nothing more specific is known about a file.</summary>
    private const string ReferenceDateKey = "@date";

    private readonly WatchedFolderStore _store;
    private readonly IAssetStore? _assets;
    private readonly IActionRunner? _actions;
    private readonly Func<Guid, Template?>? _templates;
    private readonly Func<IReadOnlyList<ActionDefinition>>? _globalActions;
    private readonly Func<string>? _dateFormat;
    private readonly TimeSpan _sweepInterval;
    /// <summary>
    /// Each watcher is keyed by folder id, so removing a folder needs only its id to find and
    /// dispose its watcher.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, FileSystemWatcher> _watchers = new();
    /// <summary>
    /// Keyed case-insensitively, so the watcher and the sweep both reach one sighting for a file
    /// whose path they spell in different case.
    /// </summary>
    private readonly ConcurrentDictionary<string, Sighting> _sightings = new(StringComparer.OrdinalIgnoreCase);
    private readonly FileSettleChecker _settle = new();

    /// <summary>
    /// Files Prefab has just renamed, with when, so the echo the watcher reports of our own work is not
    /// taken for a new file to sort.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> _ourOwnWrites = new(StringComparer.OrdinalIgnoreCase);

    private CancellationTokenSource? _running;
    /// <summary>
    /// One sweep or undo at a time, so an undo never moves files that a sweep is renaming and two
    /// sweeps never rename the same file.
    /// </summary>
    private readonly SemaphoreSlim _oneAtATime = new(1, 1);

    /// <param name="templates">The template a folder is sorted to, by its id. Null for a folder follows no template.</param>
    /// <param name="globalActions">
    /// The global actions; <see cref="WatchedRuleOrder"/> sorts a folder's rules to its template's order
    /// with them.
    /// </param>
    /// <param name="dateFormat">How a file's date is spelled.</param>
    public FolderWatchService(WatchedFolderStore store,
                              IAssetStore? assets,
                              IActionRunner? actions = null,
                              TimeSpan? sweepInterval = null,
                              Func<Guid, Template?>? templates = null,
                              Func<IReadOnlyList<ActionDefinition>>? globalActions = null,
                              Func<string>? dateFormat = null)
    {
        _store = store;
        _assets = assets;
        _actions = actions;
        _templates = templates;
        _globalActions = globalActions;
        _dateFormat = dateFormat;
        // Without an interval given, every folder is swept once each 30 seconds.
        _sweepInterval = sweepInterval ?? TimeSpan.FromSeconds(30);
    }

    public IReadOnlyList<WatchedFolder> Folders => _store.Folders;

    /// <summary>Raised after a sweep has handled files and its run is recorded.</summary>
    public event EventHandler<RuleRun>? Ran;

    public void Start()
    {
        // Calling Start again while running neither attaches a second set of watchers nor starts a
        // second sweep loop.
        if (_running is not null)
            return;

        _running = new CancellationTokenSource();

        foreach (var folder in _store.Folders)
            Attach(folder);

        var token = _running.Token;
        // The sweep loop runs on the thread pool and is never awaited; it ends only through the
        // token, which Stop cancels.
        _ = Task.Run(() => SweepForeverAsync(token), token);

        PrefabLog.Write($"Watching {_watchers.Count} folder(s)");
    }

    public void Stop()
    {
        // Cancelling before disposing lets the sweep loop see the cancellation, and the loop
        // leaves at its next await.
        _running?.Cancel();
        _running?.Dispose();
        _running = null;

        foreach (var watcher in _watchers.Values)
            watcher.Dispose();

        _watchers.Clear();
    }

    public void Dispose()
    {
        Stop();
        GC.SuppressFinalize(this);
    }

    public Task RegisterAsync(WatchedFolder folder, CancellationToken cancellationToken = default)
    {
        // Ranks the folder's own rules to their template's order once, here, and stores the result.
        // Untouched if the folder follows no template, or that template is no longer among them.
        if (folder.TemplateId is { } templateId && _templates?.Invoke(templateId) is { } template)
            folder.Rules = WatchedRuleOrder.InTemplateOrder(folder.Rules, template,
                                                            _globalActions?.Invoke()
                                                            ?? Array.Empty<ActionDefinition>());

        // The stored folder never carries a value under the reference date key, whatever the
        // caller put there.
        folder.Values.Remove(ReferenceDateKey);

        _store.Register(folder);

        // A folder registered before Start is attached by Start itself, so it is attached here
        // only while running.
        if (_running is not null)
            Attach(folder);

        return Task.CompletedTask;
    }

    public Task StopWatchingAsync(Guid folderId, CancellationToken cancellationToken = default)
    {
        if (_watchers.TryRemove(folderId, out var watcher))
            watcher.Dispose();

        // The folder is forgotten even if it had no watcher, as when it was away when attached.
        _store.Forget(folderId);
        return Task.CompletedTask;
    }

    public FolderWhereabouts Whereabouts(WatchedFolder folder)
    {
        var path = folder.LastKnownPath;

        if (Directory.Exists(path))
            return new FolderWhereabouts.Here(path);

        // The drive of a removable device simply does not exist until it is plugged in. Asking about the
        // root needs no listing permission, so it cannot come back untrue where listing the folder would.
        try
        {
            var root = Path.GetPathRoot(Path.GetFullPath(path));

            // The root is missing, so the drive is unplugged, not the folder deleted; such a
            // folder is kept on the list.
            if (!string.IsNullOrEmpty(root) && !Directory.Exists(root))
                return new FolderWhereabouts.Away(path);
        }
        catch (Exception ex) when (ex is ArgumentException or IOException)
        {
            // A path that cannot be resolved is treated as gone, and RetireGoneFolders will then
            // drop it.
            return new FolderWhereabouts.Gone();
        }

        return new FolderWhereabouts.Gone();
    }

    public async Task<int> SweepAsync(WatchedFolder folder, CancellationToken cancellationToken = default)
    {
        await _oneAtATime.WaitAsync(cancellationToken);

        try
        {
            return await SweepInTurnAsync(folder, cancellationToken);
        }
        finally
        {
            _oneAtATime.Release();
        }
    }

    private async Task<int> SweepInTurnAsync(WatchedFolder folder, CancellationToken cancellationToken)
    {
        var whereabouts = Whereabouts(folder);

        if (whereabouts is not FolderWhereabouts.Here present)
            return 0;

        var handled = 0;
        var entries = new List<RuleRunEntry>();

        var processor = new WatchedFileProcessor(folder, _store, _assets, _actions,
                                                 isDryRun: false, _dateFormat?.Invoke() ?? string.Empty);

        foreach (var file in Files(present.Path))
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!FileMatching.Matches(folder, file))
                continue;

            Sighting? previous = _sightings.TryGetValue(file, out var seen) ? seen : null;
            // A file is handled only when the settle checker judges it ready against the previous
            // sighting, so one still being written waits for a later sweep.
            var judged = _settle.Readiness(file, previous, DateTimeOffset.Now, assumeSettled: true);
            // The sighting is stored even for a file that is not ready yet, so the next sweep
            // compares against it.
            Remember(file, judged.Readiness, judged.Observed);

            if (judged.Readiness is not FileReadiness.Ready)
                continue;

            var renamed = await processor.ProcessAsync(file, present.Path, cancellationToken);

            if (renamed.Count > 0)
            {
                entries.AddRange(renamed);

                foreach (var entry in renamed)
                    _ourOwnWrites[entry.ToPath] = DateTimeOffset.Now;

                // The count is of source files renamed, not of rename entries, since one file can
                // yield several entries.
                handled++;
            }
        }

        // Reports are logged even when nothing was renamed; an empty run is not recorded and
        // raises no event.
        Record(folder, entries, processor.Reports);
        return handled;
    }

    public async Task<IReadOnlyList<RuleRunEntry>> PreviewAsync(WatchedFolder folder, CancellationToken cancellationToken = default)
    {
        var whereabouts = Whereabouts(folder);

        if (whereabouts is not FolderWhereabouts.Here present)
            return Array.Empty<RuleRunEntry>();

        var processor = new WatchedFileProcessor(folder, _store, _assets, _actions, isDryRun: true,
                                                 _dateFormat?.Invoke() ?? string.Empty);
        var planned = new List<RuleRunEntry>();

        foreach (var file in Files(present.Path))
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!FileMatching.Matches(folder, file))
                continue;

            // Judged without an earlier sighting, as quiet enough now.
            var judged = _settle.Readiness(file, previous: null, DateTimeOffset.Now, assumeSettled: true);

            if (judged.Readiness is not FileReadiness.Ready)
                continue;

            var wouldRun = await processor.ProcessAsync(file, present.Path, cancellationToken);
            planned.AddRange(wouldRun);

            // Every renamed file is counted, or the rest of the folder is planned as if the ones before
            // it had never moved.
            if (wouldRun.Any(entry => entry.FromPath != entry.ToPath))
                processor.PreviewCounterOffset++;
        }

        return planned;
    }

    public async Task<IReadOnlyList<PrefabReport>> UndoAsync(Guid runId, CancellationToken cancellationToken = default)
    {
        var run = _store.Runs.FirstOrDefault(candidate => candidate.Id == runId);

        // The run is looked up before waiting for the lock, so an unknown id returns at once
        // without waiting.
        if (run is null)
            return new[] { new PrefabReport(ReportKind.Failure, "That run is no longer recorded.") };

        await _oneAtATime.WaitAsync(cancellationToken);

        try
        {
            var outcome = await new RuleRunUndo(_store, _assets).UndoAsync(run, cancellationToken);
            PrefabLog.Write(outcome.Summary);
            // An undone run is no longer the folder's last, so Undo is not offered for it again.
            _store.Forget(run);
            return outcome.Problems;
        }
        finally
        {
            _oneAtATime.Release();
        }
    }

    private void Attach(WatchedFolder folder)
    {
        var whereabouts = Whereabouts(folder);

        // A folder away or gone is not watched now; it is watched again only when registered, or
        // when Start runs while it is there.
        if (whereabouts is not FolderWhereabouts.Here present)
            return;

        try
        {
            var watcher = new FileSystemWatcher(present.Path)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                InternalBufferSize = 64 * 1024, // the default overflows under a burst of saves
            };

            watcher.Created += (_, e) => Notice(folder, present.Path, e.FullPath);
            watcher.Renamed += (_, e) => Notice(folder, present.Path, e.FullPath);
            watcher.Changed += (_, e) => Notice(folder, present.Path, e.FullPath);
            // Lost events need no repair here, since the next sweep reads the whole folder anyway.
            watcher.Error += (_, e) => PrefabLog.Write($"Lost events for {present.Path} ({e.GetException().Message}). The next sweep will catch up.");

            watcher.EnableRaisingEvents = true;
            _watchers[folder.Id] = watcher;
        }
        catch (Exception ex) when (ex is IOException or ArgumentException)
        {
            PrefabLog.Write($"Could not watch {present.Path}: {ex.Message}");
        }
    }

    /// <summary>
    /// The watcher only says that something changed, so its sighting of the file is forgotten and the
    /// sweep judges the file afresh. The whole folder is read at the next sweep, so a file whose event
    /// the watcher drops (it does, under load) is still seen.
    /// </summary>
    private void Notice(WatchedFolder folder, string root, string path)
    {
        if (WeWroteThat(path))
            return;

        // Only the cached sighting is dropped; the sweep reads the file afresh and nothing is
        // processed on the event's thread.
        _sightings.TryRemove(path, out _);
    }

    /// <summary>Whether the event is the watcher reporting a rename Prefab itself made.</summary>
    private bool WeWroteThat(string path)
    {
        if (!_ourOwnWrites.TryGetValue(path, out var when))
            return false;

        // A note of our own write holds for 30 seconds; after that a change at that path counts as
        // a real one and the note is removed.
        if (DateTimeOffset.Now - when > TimeSpan.FromSeconds(30))
        {
            _ourOwnWrites.TryRemove(path, out _);
            return false;
        }

        return true;
    }

    private void Remember(string file, FileReadiness readiness, Sighting? sighting)
    {
        // A file to skip, or one with no sighting, keeps no entry, so the dictionary does not keep
        // paths that need no tracking.
        if (readiness is FileReadiness.Skip || sighting is null)
            _sightings.TryRemove(file, out _);
        else
            _sightings[file] = sighting.Value;
    }

    /// <summary>
    /// Every file in the folder and its subfolders.
    /// </summary>
    private static IEnumerable<string> Files(string root)
    {
        try
        {
            // The listing is read at once with ToList, so an I/O error is caught here and not
            // thrown later while the caller iterates.
            return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not read {root}: {ex.Message}");
            return Array.Empty<string>();
        }
    }

    private void Record(WatchedFolder folder, List<RuleRunEntry> entries, List<PrefabReport> reports)
    {
        foreach (var report in reports)
            PrefabLog.Write(report.Message);

        if (entries.Count == 0)
            return;

        var run = new RuleRun
        {
            Id = Guid.NewGuid(),
            FolderId = folder.Id,
            At = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow),
            Entries = entries,
        };

        _store.Record(run);
        Ran?.Invoke(this, run);
    }

    private async Task SweepForeverAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            foreach (var folder in _store.Folders)
            {
                // A paused folder is neither swept nor renamed, but it can still be retired if it
                // is gone.
                if (folder.IsPaused)
                    continue;

                try
                {
                    await SweepAsync(folder, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the loop at once; any other error skips only that
                    // folder for this pass.
                    return;
                }
                catch (Exception ex)
                {
                    PrefabLog.Write($"Sweep of {folder.LastKnownPath} failed: {ex.Message}");
                }
            }

            // Gone folders are retired after every pass, and a folder sweeps to nothing while
            // away.
            RetireGoneFolders();

            try
            {
                await Task.Delay(_sweepInterval, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Stops watching folders that have been gone for good, so the list does not grow without bound.
    /// An unplugged drive is <see cref="FolderWhereabouts.Away"/> and keeps its place.
    /// </summary>
    private void RetireGoneFolders()
    {
        foreach (var folder in _store.Folders)
        {
            if (Whereabouts(folder) is FolderWhereabouts.Gone)
            {
                PrefabLog.Write($"{folder.LastKnownPath} is gone, so it is no longer watched");

                if (_watchers.TryRemove(folder.Id, out var watcher))
                    watcher.Dispose();

                // Forgotten in the store as well, so the folder is not swept or attached again.
                _store.Forget(folder.Id);
            }
        }
    }
}
