using System.ComponentModel;
using System.Diagnostics;
using Prefab.Core.Archive;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Automation;

/// <summary>
/// Runs the actions a template attaches to what it creates, and the terminal commands of
/// watched-folder rules. Terminal commands run only while they are allowed:
/// <paramref name="terminalCommandsAllowed"/> is asked each time when given, so a change in
/// Settings applies at once; otherwise <paramref name="terminalCommandsEnabled"/> holds.
/// </summary>
/// <param name="shellProgram">The shell a command runs in on Windows; cmd.exe when null.</param>
public sealed class ActionRunner(IVariableResolver resolver, bool terminalCommandsEnabled, IShellIntegration shell,
    string? shellProgram = null, Func<bool>? terminalCommandsAllowed = null) : IActionRunner
{
    public IReadOnlyDictionary<Guid, ActionDefinition> Merge(IReadOnlyList<ActionDefinition> globals, IReadOnlyList<ActionDefinition> template) =>
        GlobalActionLibrary.Merged(globals, template);

    public async Task RunAsync(NodeAction action, IReadOnlyDictionary<Guid, ActionDefinition> definitions, string path,
        IReadOnlyDictionary<string, string> values, CancellationToken cancellationToken = default)
    {
        // A linked definition is the action: its type and its switch win over the node's copy.
        var definition = action.ActionDefinitionId is { } id ? definitions.GetValueOrDefault(id) : null;
        if (!(definition?.Enabled ?? action.Enabled)) return;

        switch (definition?.ActionType ?? action.ActionType)
        {
            case ActionType.TerminalCommandAction terminal:
                var folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path)!;
                var result = await RunCommandAsync(terminal.Command, folder, new Dictionary<string, string>(values, StringComparer.Ordinal), cancellationToken);
                if (result.TimedOut || result.ExitCode != 0)
                    throw new ActionException(result.TimedOut ? "it timed out" : $"exit code {result.ExitCode}. {result.StandardError.Trim()}".Trim());
                break;

            case ActionType.OpenInAppAction open:
                if (open.BundleIdentifier.Length == 0) throw new ActionException("no app was chosen to open it in");
                try { using var _ = Process.Start(resolver.Resolve(open.BundleIdentifier, values), [path]); }
                catch (Win32Exception ex) { throw new ActionException($"{open.AppName} could not be started: {ex.Message}"); }
                break;

            case ActionType.RevealInFinderAction:
                shell.RevealInExplorer(path);
                break;

            case ActionType.ApplyFinderTagAction tag:
                PrefabLog.Write($"'{Path.GetFileName(path)}' was not tagged '{tag.Tag.Name}': Windows has no file tags.");
                break;

            case { ActsOnFiles: true } type:
                // An action on files runs from a watched folder's rules, on the files that arrive there.
                PrefabLog.Write($"'{type.Fingerprint}' acts on files that arrive in a watched folder, so creating '{Path.GetFileName(path)}' did not run it.");
                break;

            case ActionType.UnknownAction unknown:
                throw new ActionException($"this version does not know how to run '{unknown.CaseName}'");
        }
    }

    public async Task<CommandResult> RunCommandAsync(TerminalCommand command, string workingDirectory,
        Dictionary<string, string> tokens, CancellationToken cancellationToken = default)
    {
        if (!(terminalCommandsAllowed?.Invoke() ?? terminalCommandsEnabled))
            throw new ActionException("terminal commands are turned off in Settings");

        var text = resolver.Resolve(command.Command, tokens);
        var start = new ProcessStartInfo
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        if (OperatingSystem.IsWindows())
        {
            // /s keeps cmd from second-guessing the quotes inside the command: it drops only the outer pair.
            start.FileName = shellProgram ?? "cmd.exe";
            start.Arguments = "/s /c \"" + text + "\"";
        }
        else
        {
            start.FileName = "/bin/sh";
            start.ArgumentList.Add("-c");
            start.ArgumentList.Add(text);
        }

        Process process;
        try { process = Process.Start(start)!; }
        catch (Win32Exception ex) { throw new ActionException($"the command could not be started: {ex.Message}"); }

        using (process)
        {
            var output = process.StandardOutput.ReadToEndAsync(CancellationToken.None);
            var error = process.StandardError.ReadToEndAsync(CancellationToken.None);
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            limit.CancelAfter(TimeSpan.FromSeconds(command.Timeout));
            var timedOut = false;
            try
            {
                await process.WaitForExitAsync(limit.Token);
            }
            catch (OperationCanceledException)
            {
                process.Kill(entireProcessTree: true);
                await process.WaitForExitAsync(CancellationToken.None);
                cancellationToken.ThrowIfCancellationRequested();
                timedOut = true;
            }
            return new CommandResult(process.ExitCode, await output, await error, timedOut);
        }
    }
}
