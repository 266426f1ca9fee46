using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>Runs the actions a template attaches to what it creates, and the terminal commands of
/// watched-folder rules.</summary>
public interface IActionRunner
{
    /// <summary>The global and the template's definitions by id, the template's winning.</summary>
    IReadOnlyDictionary<Guid, ActionDefinition> Merge(IReadOnlyList<ActionDefinition> globals, IReadOnlyList<ActionDefinition> template);

    /// <summary>Runs one action on a created path; throws when it fails.</summary>
    Task RunAsync(NodeAction action, IReadOnlyDictionary<Guid, ActionDefinition> definitions, string path,
        IReadOnlyDictionary<string, string> values, CancellationToken cancellationToken = default);

    /// <summary>Runs a terminal command in a folder, with its tokens filled in.</summary>
    Task<CommandResult> RunCommandAsync(TerminalCommand command, string workingDirectory,
        Dictionary<string, string> tokens, CancellationToken cancellationToken = default);
}
