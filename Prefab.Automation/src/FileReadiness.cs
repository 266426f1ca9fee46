namespace Prefab.Automation;

/// <summary>
/// Whether a file can be handed to a rule now.
/// </summary>
public abstract record FileReadiness
{
    /// <summary>Never for a rule: a lock file, a download in progress, a file gone.</summary>
    public sealed record Skip(string Reason) : FileReadiness;

    /// <summary>Not yet: asked again at a later check.</summary>
    public sealed record Wait(string Reason) : FileReadiness;

    /// <summary>Finished and quiet.</summary>
    public sealed record Ready : FileReadiness;
}
