using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

/// <summary>Evaluates which placeholders are hidden by values above them.</summary>
public static class PlaceholderConditions
{
    /// <summary>The placeholders currently hidden, reached through as many <see cref="Condition" /> links as the form needs.</summary>
    public static ISet<string> HiddenKeys(IReadOnlyDictionary<string, string> values, IEnumerable<TemplateVariable> variables)
    {
        // Keys are normalised on both sides so an answer typed under one spelling of a key finds
        // the placeholder written under another.
        var byKey = PlaceholderRules.ByKey(variables);

        var answers = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in values)
        {
            answers[PlaceholderPattern.NormalisedKey(key)] = value;
        }

        var result = new HashSet<string>(StringComparer.Ordinal);
        // Each pass can carry hiding one link further down a chain of conditions, so byKey.Count +
        // 1 passes reach the deepest chain; the loop stops early once a pass hides exactly what
        // the one before did.
        for (var pass = 0; pass <= byKey.Count; pass++)
        {
            // Each pass starts from nothing and reads the previous pass's result, so a placeholder
            // that was hidden can come back into view when its controller does.
            var hidden = new HashSet<string>(StringComparer.Ordinal);
            foreach (var (key, variable) in byKey)
            {
                var condition = variable.ShowWhen;
                if (condition is null)
                {
                    continue;
                }

                var controllerKey = PlaceholderPattern.NormalisedKey(condition.Key);
                // A condition naming a key no placeholder has is ignored, and the placeholder
                // stays shown.
                if (!byKey.TryGetValue(controllerKey, out var controller))
                {
                    continue;
                }

                if (result.Contains(controllerKey))
                {
                    // Whatever controls this placeholder is hidden, so this one is as well.
                    hidden.Add(key);
                    continue;
                }

                // A missing answer counts as empty, so a condition whose values include "" matches
                // an unanswered controller.
                var answer = answers.GetValueOrDefault(controllerKey, string.Empty);
                var allowed = condition.Values.Select(Normalised).ToHashSet(StringComparer.Ordinal);
                // A multiple-choice answer is split into its picked options, and matching any one
                // allowed value is enough; an empty answer stays one empty choice so it can match
                // "".
                var chosen = controller.IsMultiple && answer.Length > 0
                    ? controller.PickedOptions(answer).Item1.Select(Normalised)
                    : new[] { Normalised(answer) };

                if (!chosen.Any(allowed.Contains))
                {
                    hidden.Add(key);
                }
            }

            if (hidden.SetEquals(result))
            {
                break;
            }

            result = hidden;
        }

        return result;
    }

    /// <summary>The entered values with whatever is hidden cleared out.</summary>
    public static IReadOnlyDictionary<string, string> Apply(
        IReadOnlyDictionary<string, string> values,
        IEnumerable<TemplateVariable> variables)
    {
        // The variables are read twice, once here through HiddenKeys and once in the loop below,
        // so a one-shot sequence is copied first.
        var variableList = variables as IReadOnlyCollection<TemplateVariable> ?? [.. variables];
        var hidden = HiddenKeys(values, variableList);
        if (hidden.Count == 0)
        {
            // With nothing hidden the caller's own dictionary comes back, not a copy.
            return values;
        }

        var filtered = new Dictionary<string, string>(values, StringComparer.Ordinal);

        // Whatever is hidden is cleared out, a formatted value included.
        foreach (var key in values.Keys)
        {
            // A key written as "base:format" is cleared along with its base, so a formatted answer
            // cannot outlive a hidden placeholder.
            var (baseKey, _) = MacText.SplitKey(key);
            if (hidden.Contains(PlaceholderPattern.NormalisedKey(baseKey)))
            {
                filtered[key] = string.Empty;
            }
        }

        // A hidden placeholder with no entry of its own still gets an empty one.
        var entered = values.Keys.Select(PlaceholderPattern.NormalisedKey).ToHashSet(StringComparer.Ordinal);
        foreach (var variable in variableList)
        {
            var key = PlaceholderPattern.NormalisedKey(variable.Key);
            if (!hidden.Contains(key))
            {
                continue;
            }

            // The check is on the normalised key, so an entry typed under another spelling is not
            // duplicated here.
            if (!entered.Contains(key))
            {
                filtered[variable.Key] = string.Empty;
            }
        }

        return filtered;
    }

    /// <summary>Whether this one is currently hidden.</summary>
    public static bool IsHidden(TemplateVariable variable, ISet<string> hidden) =>
        hidden.Contains(PlaceholderPattern.NormalisedKey(variable.Key));

    /// <summary>
    /// Trimmed and lowered on both sides, so " Yes " and "yes" compare equal.
    /// </summary>
    private static string Normalised(string value) => MacText.Lower(value.Trim());

    /// <summary>A condition in the words the builder shows: "Audience is General public or Members" or "Extras includes Hosting".</summary>
    public static string Describe(Condition condition, string controllerLabel, bool multiple = false)
    {
        // Stored values "true", "false" and "" read as Yes, No and left empty; any other value is
        // shown as written.
        var answers = condition.Values.Select(value => MacText.Lower(value) switch
        {
            "true" => "Yes",
            "false" => "No",
            "" => "left empty",
            _ => value,
        }).ToList();

        if (answers.Count == 0)
        {
            return $"{controllerLabel} has a value nothing can match";
        }

        // Three answers read as "A, B or C"; one reads as itself.
        var spoken = answers.Count == 1
            ? answers[0]
            : string.Join(", ", answers.Take(answers.Count - 1)) + " or " + answers[^1];
        return (multiple ? $"{controllerLabel} includes {spoken}" : $"{controllerLabel} is {spoken}");
    }
}
