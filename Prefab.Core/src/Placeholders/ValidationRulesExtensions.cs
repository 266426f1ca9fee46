using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

/// <summary>
/// Convenience helpers for <see cref="ValidationRules"/>.
/// </summary>
public static class ValidationRulesExtensions
{
    /// <summary>True when the rule set imposes no constraints at all.</summary>
    public static bool IsEmpty(this ValidationRules rules)
        => rules.MinLength is null && rules.MaxLength is null &&
           rules.MinValue is null && rules.MaxValue is null &&
           string.IsNullOrEmpty(rules.Pattern) &&
           string.IsNullOrEmpty(rules.OutputTemplate);
}
