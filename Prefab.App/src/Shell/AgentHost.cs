using Prefab.Automation.Agent;
using Prefab.Core.Diagnostics;

namespace Prefab.App.Shell;

/// <summary>
/// Wires the <see cref="AgentChannel"/> into the running app.
///
/// The channel already has its own ordering, so this only has to thread it through the two
/// things it needs from the app: a runner, and a way to run commands back on the window thread.
/// </summary>
public sealed class AgentHost : IDisposable
{
    private readonly AgentChannel _channel;

    public AgentHost(
        AgentCommandRunner runner,
        Func<bool> isEnabled,
        Func<Func<Task<AgentResult>>, Task<AgentResult>> onWindowThread,
        Action libraryChanged,
        string? commandsDirectory = null,
        string? resultsDirectory = null)
    {
        // Each command runs entirely on the window thread through onWindowThread, including
        // libraryChanged, so the refresh can touch UI.
        _channel = new AgentChannel(
            (command, cancellationToken) => onWindowThread(async () =>
            {
                var result = await runner.RunAsync(command, cancellationToken);
                // A failed write leaves the store unchanged, so only a success triggers the
                // re-render.
                if (result.Success && ChangesTheLibrary(command.Verb))
                {
                    libraryChanged();
                }
                return result;
            }),
            isEnabled, commandsDirectory, resultsDirectory);
    }

    /// <summary>
    /// Only the verbs that write to the store say the library changed; the others must not make
    /// the open window re-render.
    /// </summary>
    public static bool ChangesTheLibrary(AgentVerb verb) => verb is
        AgentVerb.CreateTemplate or AgentVerb.UpdateTemplate or AgentVerb.DuplicateTemplate
        or AgentVerb.DeleteTemplate or AgentVerb.ImportFolder or AgentVerb.ImportArchive;

    public void Start() => _channel.Start();

    public void Reload() => _channel.Reload();

    /// <summary>
    /// Passes through the channel's count from draining pending commands.
    /// </summary>
    public Task<int> DrainAsync(CancellationToken cancellationToken = default) =>
        _channel.DrainAsync(cancellationToken);

    public void Dispose() => _channel.Dispose();
}
