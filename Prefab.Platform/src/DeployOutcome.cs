using System.Collections.Generic;

namespace Prefab.Platform;

/// What a deploy found out.
/// <remarks>
/// This is how the platform reports back, to the person's app or, through `DeployResults`, to
/// whoever handed over the link. It carries the created folder and the values, but never a
/// secret; there is no secret field to include.
/// </remarks>
public abstract record DeployOutcome
{
    /// Made. `Problems` is for deployments that finished but warned.
    public sealed record Success(
        string CreatedPath,
        IReadOnlyDictionary<string, string> Values,
        IReadOnlyList<string>? Problems = null) : DeployOutcome;

    /// Not made.
    public sealed record Failure(string Message) : DeployOutcome;
}
