/*
 * Declares a delegate type for deploying a template, by its Guid, to a target path with key-value
 * strings, returning an awaitable AgentResult.
 */
namespace Prefab.Automation.Agent;

public delegate Task<AgentResult> AgentDeploy(
    Guid templateId,
    string targetPath,
    IReadOnlyDictionary<string, string> values,
    CancellationToken cancellationToken);
