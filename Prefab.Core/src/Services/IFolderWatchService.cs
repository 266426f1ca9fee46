using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>Runs watched-folder rules: registers watchers, sweeps existing files, and undoes runs.</summary>
public interface IFolderWatchService
{
    /// <summary>The watched folders currently configured.</summary>
    IReadOnlyList<WatchedFolder> Folders { get; }

    /// <summary>Starts watching every enabled folder.</summary>
    void Start();

    /// <summary>Stops all watchers. Call at shutdown.</summary>
    void Stop();

    /// <summary>Sweeps existing files in a folder. Returns the number of rule runs.</summary>
    Task<int> SweepAsync(WatchedFolder folder, CancellationToken cancellationToken = default);

    /// <summary>What a sweep of <paramref name="folder"/> would do, without doing it. Report-only.</summary>
    Task<IReadOnlyList<RuleRunEntry>> PreviewAsync(WatchedFolder folder, CancellationToken cancellationToken = default);

    /// <summary>Registers a folder the user has just added, starting a watcher for it if it is enabled.</summary>
    Task RegisterAsync(WatchedFolder folder, CancellationToken cancellationToken = default);

    /// <summary>Stops watching the folder with the given id.</summary>
    Task StopWatchingAsync(Guid folderId, CancellationToken cancellationToken = default);

    /// <summary>Undoes a rule run. Returns the report, empty if there is nothing to undo.</summary>
    Task<IReadOnlyList<PrefabReport>> UndoAsync(Guid runId, CancellationToken cancellationToken = default);
}
