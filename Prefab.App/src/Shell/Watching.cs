using Prefab.Automation;
using Prefab.Core;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.App.Shell;

/// <summary>
/// The shell's hold on folder watching: it opens the watched-folder store and the watch
/// service, and ties the service's life to the app's.
/// </summary>
public sealed class Watching : IDisposable
{
    readonly FolderWatchService _service;
    readonly WatchedFolderStore _store;
    bool _started;
    public event EventHandler<RuleRun>? Ran;

    /// <summary>
    /// The inputs the engine applies to its templates' rules, taken from the library.
    /// Optional, so a caller that has no library does not have to provide them.
    /// </summary>
    public Watching(
        IAssetStore assets, IActionRunner actions,
        Func<Guid, Template>? templates = null,
        Func<IReadOnlyList<ActionDefinition>>? globalActions = null,
        Func<string>? dateFormat = null)
    {
        _store = new WatchedFolderStore(PrefabPaths.WatchedFoldersFile);
        _service = new FolderWatchService(_store, assets, actions, templates: templates, globalActions: globalActions, dateFormat: dateFormat);
        // LastRun is set before Ran fires, so handlers see the run that has just finished.
        _service.Ran += (_, run) =>
        {
            LastRun = run;
            Ran?.Invoke(this, run);
        };
    }

    public IFolderWatchService Service => _service;
    public WatchedFolderStore Store => _store;

    /// <summary>
    /// The concrete service, for what reaches past the interface.
    /// </summary>
    public FolderWatchService Engine => _service;
    public IReadOnlyList<WatchedFolder> Folders => _service.Folders;
    public RuleRun? LastRun { get; private set; }

    public void Start()
    {
        // Start can be called again after a failure, because _started only becomes true once the
        // service has started.
        if (_started)
            return;
        try
        {
            _service.Start();
            _started = true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A watched folder that no longer exists, or that cannot be read, must not stop
            // the shell: a tray that half-starts is still useful for Create.
            PrefabLog.Write($"Prefab: could not start watching: {ex.Message}");
        }
    }

    public void Stop()
    {
        // Stop does nothing unless Start succeeded.
        if (!_started)
            return;
        _service.Stop();
        _started = false;
    }

    /// <summary>
    /// The newest run in a folder's journal, for the tray's Undo.
    /// </summary>
    public RuleRun? LastRunFor(Guid folderId) =>
        _store.Runs.Where(run => run.FolderId == folderId)
            .OrderByDescending(run => run.At.ReferenceSeconds).FirstOrDefault();

    public void Pause(Guid folderId, bool paused) =>
        _store.Update(folderId, folder => folder.IsPaused = paused);

    public WatchedFolder? Find(Guid folderId) => _store.Find(folderId);

    /// <summary>Runs a watched folder's rules over the files already in it.</summary>
    public Task<int> SweepAsync(WatchedFolder folder) => _service.SweepAsync(folder);

    /// <summary>What applying the rules to the existing files would do (FolderWatchService.PreviewAsync).</summary>
    public Task<IReadOnlyList<RuleRunEntry>> PreviewAsync(WatchedFolder folder) => _service.PreviewAsync(folder);

    /// <summary>Undo a run this service made (FolderWatchService.UndoAsync).</summary>
    public Task<IReadOnlyList<PrefabReport>> UndoAsync(Guid runId) => _service.UndoAsync(runId);

    public Task StopWatchingAsync(Guid folderId) => _service.StopWatchingAsync(folderId);

    public void Dispose()
    {
        // Dispose does not call Stop first; the service is disposed whether or not it was started.
        _service.Dispose();
        GC.SuppressFinalize(this);
    }
}
