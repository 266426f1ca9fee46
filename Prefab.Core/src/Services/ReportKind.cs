namespace Prefab.Core.Services;

/// <summary>The bucket a PrefabReport falls into.</summary>
public enum ReportKind
{
    /// <summary>
    /// Something was changed or skipped, but the operation went ahead.
    /// </summary>
    Warning,
    /// <summary>
    /// The operation could not be done.
    /// </summary>
    Failure,
    /// <summary>
    /// Applies to something unavailable outside Windows.
    /// </summary>
    NotOnWindows,
}
