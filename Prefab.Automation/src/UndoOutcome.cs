using Prefab.Core.Services;

namespace Prefab.Automation;

/// <summary>
/// What undoing a rule run came to: the entries that could not be put back.
/// </summary>
public sealed class UndoOutcome(List<PrefabReport> problems)
{
    public IReadOnlyList<PrefabReport> Problems { get; } = problems;

    public string Summary => Problems.Count == 0
        ? "Undid a rule run"
        : $"Undid a rule run; {Problems.Count} change(s) could not be put back";
}
