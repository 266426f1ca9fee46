namespace Prefab.Platform;

/// <summary>
/// What one template looks like to the shell menu: its id, its name, and where its picture is.
///
/// A record, so that two sets of menu entries can be compared by value.
/// </summary>
public sealed record ShellTemplate(Guid Id, string Name, string? Icon);
