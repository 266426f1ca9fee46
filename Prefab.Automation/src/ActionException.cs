namespace Prefab.Automation;

/// <summary>
/// Thrown when an action cannot be run.
/// </summary>
public sealed class ActionException(string message) : Exception(message);
