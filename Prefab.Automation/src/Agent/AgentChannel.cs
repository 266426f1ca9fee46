using Prefab.Core;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;

namespace Prefab.Automation.Agent;

/// <summary>
/// Lets an outside agent control the app by writing a small JSON command file into a directory.
/// This watches there, does what each command asks, and writes the answer to a results directory.
///
/// A result is written under its command's id, so the two do not have to be matched by arrival
/// order and several commands from one agent are safe to have in flight.
/// </summary>
public sealed class AgentChannel : IDisposable
{
    /// <summary>
    /// How long an answer is kept before a sweep removes it. Without it every answer ever
    /// written would stay on disk forever.
    /// </summary>
    public static TimeSpan ResultLifetime { get; } = TimeSpan.FromDays(1);

    /// <summary>
    /// How old a command may be before it is treated as abandoned and dropped unanswered, so
    /// stale work is not done long after it was asked for.
    /// </summary>
    public static TimeSpan CommandExpiry { get; } = TimeSpan.FromMinutes(5);

    private readonly string _commands;
    private readonly string _results;
    /// <summary>
    /// Receives the cancellation of the current Start, so Stop cancels commands being answered.
    /// </summary>
    private readonly Func<AgentCommand, CancellationToken, Task<AgentResult>> _handler;
    private FileSystemWatcher? _watcher;
    private CancellationTokenSource? _running;
    /// <summary>
    /// Only one drain runs at a time; watcher events and the sweep can fire together and would
    /// otherwise read the same file twice.
    /// </summary>
    private readonly SemaphoreSlim _draining = new(1, 1);

    /// <summary>
    /// Creates a channel that passes every command to <paramref name="handler"/> while
    /// <paramref name="isEnabled"/> says so.
    /// </summary>
    public AgentChannel(Func<AgentCommand, CancellationToken, Task<AgentResult>> handler, Func<bool> isEnabled,
        string? commandsDirectory = null, string? resultsDirectory = null)
    {
        _handler = handler;
        IsEnabled = isEnabled;
        _commands = commandsDirectory ?? PrefabPaths.CommandsDirectory;
        _results = resultsDirectory ?? PrefabPaths.ResultsDirectory;
    }

    /// <summary>The setting, asked again on every start and drain so it can be turned off without a restart.</summary>
    public Func<bool> IsEnabled { get; }

    /// <summary>Where commands are watched for.</summary>
    public string CommandsDirectory => _commands;

    /// <summary>Where answers are written.</summary>
    public string ResultsDirectory => _results;

    /// <summary>
    /// Starts watching. Anything already waiting is answered too, by the periodic sweep.
    /// </summary>
    public void Start()
    {
        // Stop first, so a second Start never leaves an old watcher or sweep loop running
        // alongside the new one.
        Stop();
        if (!IsEnabled()) { return; }
        try
        {
            Directory.CreateDirectory(_commands);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Not worth failing over; the channel simply stays off.
            PrefabLog.Write("Could not make the agent command directory: " + error.Message);
            return;
        }
        _running = new CancellationTokenSource();
        // The token is captured once, so handlers wired below keep the cancellation of this start
        // even after Stop replaces _running.
        CancellationToken token = _running.Token;
        try
        {
            _watcher = new FileSystemWatcher(_commands, "*.json")
            {
                // A command landing changes a file's name, size or write time; nothing else is of interest.
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
            };
            // Each event drains the whole directory rather than just the named file, so one event
            // can answer several commands.
            _watcher.Created += (_, _) => { _ = DrainAsync(token); };
            _watcher.Changed += (_, _) => { _ = DrainAsync(token); };
            _watcher.Renamed += (_, _) => { _ = DrainAsync(token); };
            _watcher.Error += (_, error) =>
                PrefabLog.Write("Lost agent command events (" + error.GetException().Message +
                    "); the next sweep will catch up.");
            _watcher.EnableRaisingEvents = true;
        }
        catch (Exception error) when (error is IOException or ArgumentException)
        {
            PrefabLog.Write("Could not watch the agent command directory: " + error.Message);
            return;
        }
        PrefabLog.Write("Agent control is on, watching " + _commands);
        // The watcher covers commands written from now on; the periodic sweep covers ones written
        // before it was running and events the watcher lost.
        _ = Task.Run(() => SweepForeverAsync(token), token);
    }

    /// <summary>Stops watching. Commands still being answered are cancelled as well.</summary>
    public void Stop()
    {
        _running?.Cancel();
        _running?.Dispose();
        _running = null;
        _watcher?.Dispose();
        _watcher = null;
    }

    /// <summary>Stops and starts again, for when the setting changes.</summary>
    public void Reload() => Start();

    /// <inheritdoc />
    public void Dispose()
    {
        Stop();
        _draining.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Answers every command waiting now, in file name order, one drain at a time.
    /// </summary>
    /// <returns>How many commands were answered.</returns>
    public async Task<int> DrainAsync(CancellationToken cancellationToken = default)
    {
        if (!IsEnabled()) { return 0; }
        // Waits for any drain in progress; cancellation while waiting throws rather than returning
        // 0.
        await _draining.WaitAsync(cancellationToken);
        try
        {
            int handled = 0;
            // One clock reading for the whole pass, so every file is judged against the same
            // moment.
            DateTimeOffset now = DateTimeOffset.UtcNow;
            foreach (string file in Waiting())
            {
                // Stops between commands; a command already handed to the handler is cancelled
                // through its token instead.
                if (cancellationToken.IsCancellationRequested) { break; }
                if (Abandoned(file, now)) { continue; }
                // Only commands that reached an answer count; an unreadable file is left for a
                // later pass.
                if (await HandleAsync(file, cancellationToken)) { handled++; }
            }
            return handled;
        }
        catch (OperationCanceledException)
        {
            return 0;
        }
        finally
        {
            _draining.Release();
        }
    }

    /// <summary>
    /// Removes a command whose moment has passed, without answering it. A command whose date
    /// cannot be read is run rather than guessed at.
    /// </summary>
    private bool Abandoned(string file, DateTimeOffset now)
    {
        try
        {
            // The write time stands for when the command was given; an agent that touches the file
            // resets its age.
            DateTimeOffset written = new(File.GetLastWriteTimeUtc(file), TimeSpan.Zero);
            TimeSpan age = now - written;
            // Exactly five minutes old still counts as live.
            if (age <= CommandExpiry) { return false; }
            PrefabLog.Write(
                $"Ignoring agent command {Path.GetFileName(file)}, abandoned {age.TotalSeconds:F0} seconds ago");
            Remove(file);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>The command files waiting, in ordinal order of their file names.</summary>
    private IReadOnlyList<string> Waiting()
    {
        try
        {
            if (!Directory.Exists(_commands)) { return []; }
            // Ordinal name order lets an agent set the running order with sortable file names.
            return [.. Directory.EnumerateFiles(_commands, "*.json").OrderBy(Path.GetFileName, StringComparer.Ordinal)];
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write("Could not read the agent command directory: " + error.Message);
            return [];
        }
    }

    private async Task<bool> HandleAsync(string file, CancellationToken cancellationToken)
    {
        byte[] bytes;
        string id;
        AgentResult result;
        try
        {
            bytes = await File.ReadAllBytesAsync(file, cancellationToken);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Still being written, or already handled and removed by an earlier wake-up; the sweep
            // and any later event will come back to it once it is whole.
            return false;
        }
        // The file name is the id used until the body is read, so even an unreadable command gets
        // an answer the agent can find.
        id = Path.GetFileNameWithoutExtension(file);
        // Removed straight away, so the same command is never handled twice.
        Remove(file);
        AgentCommand? command;
        try
        {
            command = PrefabJson.Read<AgentCommand>(bytes, PrefabJson.AppGroup);
        }
        catch (System.Text.Json.JsonException)
        {
            PrefabLog.Write("Could not read agent command " + Path.GetFileName(file));
            Write(AgentResult.Failure("That command could not be read as JSON Prefab understands"), id);
            return true;
        }
        if (command is null || command.Id.Length == 0)
        {
            Write(AgentResult.Failure("A command needs an 'id' and a 'verb'"), id);
            return true;
        }
        if (!IsWellFormedId(command.Id))
        {
            // The answer is written under this id, so an id that cannot be a file name is refused.
            PrefabLog.Write("Refusing agent command with an unusable id: " + command.Id);
            Write(AgentResult.Failure(
                "The id in that command is not one Prefab can use as a file name. Use letters, digits, dashes and underscores."), id);
            return true;
        }
        PrefabLog.Write($"Agent command {command.VerbName} ({command.Id})");
        try
        {
            result = await _handler(command, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation passes through unanswered, ending the drain; any other failure becomes
            // a failure answer.
            throw;
        }
        catch (Exception error)
        {
            PrefabLog.Write($"Agent command {command.VerbName} failed: {error}");
            result = AgentResult.Failure(command.VerbName + " failed: " + error.Message);
        }
        // The answer goes under the id inside the command, which can differ from the file name it
        // arrived as.
        Write(result, command.Id);
        return true;
    }

    private void Write(AgentResult result, string id)
    {
        // Checked again here because the fallback id comes from the file name, which nothing else
        // has vetted.
        if (!IsWellFormedId(id))
        {
            PrefabLog.Write($"Refusing to write an agent result under '{id}'");
            return;
        }
        try
        {
            Directory.CreateDirectory(_results);
            string path = Path.Combine(_results, id + ".json");
            string scratch = path + ".writing";
            File.WriteAllBytes(scratch, PrefabJson.Write(result, PrefabJson.AppGroup));
            // Written aside and then moved into place, so an agent polling for the answer never
            // reads a half-written file.
            File.Move(scratch, path, overwrite: true);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write("Could not write the result for " + id + ": " + error.Message);
        }
    }

    /// <summary>
    /// What an id may be made of: letters, digits, dashes and underscores, and nothing else.
    /// The answer is written under it as a file name, so an id taken from a command is checked
    /// here rather than assumed to be safe.
    /// </summary>
    public static bool IsWellFormedId(string id) =>
        // Bounded as well, since the id names the answer's file.
        id.Length is > 0 and <= 128 &&
        id.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_');

    /// <summary>Removes answers nobody collected. Returns how many there were.</summary>
    public int SweepOldResults(DateTimeOffset now)
    {
        if (!Directory.Exists(_results)) { return 0; }
        DateTimeOffset cutoff = now - ResultLifetime;
        int removed = 0;
        // The scratch files end in ".writing" and so are not matched here; only finished answers
        // are swept.
        foreach (string file in Directory.EnumerateFiles(_results, "*.json"))
        {
            try
            {
                // Answers newer than one day are kept; the cutoff itself counts as new.
                if (new DateTimeOffset(File.GetLastWriteTimeUtc(file), TimeSpan.Zero) >= cutoff) { continue; }
                File.Delete(file);
                removed++;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                PrefabLog.Write("Could not remove the old result " + Path.GetFileName(file) + ": " + error.Message);
            }
        }
        return removed;
    }

    private static void Remove(string file)
    {
        try { File.Delete(file); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write("Could not remove " + Path.GetFileName(file) + ": " + error.Message);
        }
    }

    private async Task SweepForeverAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // A pass every ten seconds covers commands from before the watcher and events it
            // dropped, so a missed one waits at most that long.
            await DrainAsync(cancellationToken);
            SweepOldResults(DateTimeOffset.UtcNow);
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }
}
