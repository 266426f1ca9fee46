/*
 * Builds what a create dialog asks for a template, checks the answers and, on finish, stores them
 * and returns the values the template is created with. The constructor drops built-in variables
 * and lays out starting values, which are resolved defaults overlaid by sent values with address
 * "key:part" entries removed. It then makes one question per variable, whose first value comes
 * from folded address parts, a sent value, a remembered suggestion or the resolved default, in
 * that order. Check and Finish both rebuild the full value set through Deploying, so they agree on
 * what would be created. Only Finish writes to the value store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Dialogs;

/// <summary>
/// What the create dialog asks for a template: its questions, the presets that fill any of
/// them, and the check and finish that turn the answers into the values it is created with.
/// </summary>
public sealed class DeployPromptModel
{
    private readonly VariableValueStore _store;
    private readonly IVariableResolver _resolver;
    private readonly IReadOnlyDictionary<string, string> _starting;

    public DeployPromptModel(
        Template template,
        IReadOnlyList<TemplateVariable> asking,
        VariableValueStore values,
        IVariableResolver? resolver = null,
        IReadOnlyDictionary<string, string>? sent = null,
        IReadOnlyDictionary<string, string>? starting = null,
        IReadOnlyList<ValuePreset>? presets = null)
    {
        Template = template;
        _store = values;
        // When no resolver is given, a fallback built from empty strings and nulls supplies
        // resolved defaults.
        _resolver = resolver ?? new VariableResolver("", "", null, null, null);
        // Built-in variables never become questions, but Started still lays resolved defaults for
        // them because it reads the unfiltered list.
        Variables = [.. asking.Where(variable => !BuiltInVariables.IsBuiltIn(variable.Key))];
        sent ??= new Dictionary<string, string>(StringComparer.Ordinal);
        // A caller-supplied starting set is used as given, except that parts folded into asked
        // address variables are still stripped.
        _starting = WithoutFoldedParts(starting ?? Started(asking, sent), Variables);
        // Keys are compared after NormalisedKey, so a sent key spelled differently from a variable
        // key can still mark it as sent.
        var sentKeys = sent.Keys.Select(PlaceholderPattern.NormalisedKey).ToHashSet(StringComparer.Ordinal);
        Questions = [.. Variables.Select(variable => Question(variable, sent, sentKeys))];
        // A preset is kept only if it has a non-empty value under the exact key of at least one
        // asked variable.
        Presets = [.. (presets ?? values.Presets).Where(preset =>
            Variables.Any(variable => preset.Values.GetValueOrDefault(variable.Key) is { Length: > 0 }))];
    }

    public Template Template { get; }

    public IReadOnlyList<TemplateVariable> Variables { get; }

    public IReadOnlyList<PromptQuestion> Questions { get; }

    /// <summary>The presets that fill at least one of the questions.</summary>
    public IReadOnlyList<ValuePreset> Presets { get; }

    public bool HasAnythingToAsk => Questions.Count > 0;

    public bool OffersPresets => Presets.Count > 0;

    /// <summary>Whether any answer was brought back from an earlier run, so clearing them means something.</summary>
    public bool OffersClear => Questions.Any(question => question.WasRemembered);

    public string Title => "Create from " + Template.Name;

    /// <summary>Where the result goes, in words, naming the home folder as such.</summary>
    public static string DestinationText(string path, string? home = null)
    {
        // With no home given, the user profile folder stands in as home.
        home ??= Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Trailing slashes are trimmed on both sides and case is ignored. For example,
        // "C:\Users\Ann\" against home "C:\Users\ann" gives the home-folder wording. An empty home
        // never matches, and the other wording shows the path untrimmed.
        var trimmed = path.TrimEnd('\\', '/');
        if (home.Length > 0 && string.Equals(trimmed, home.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
        {
            return "In your home folder";
        }
        return "In " + path;
    }

    /// <summary>
    /// Which keys are hidden depends on the current answers, so callers recompute it whenever
    /// answers change.
    /// </summary>
    public ISet<string> Hidden(IReadOnlyDictionary<string, string> answers)
        => PlaceholderConditions.HiddenKeys(answers, Variables);

    public static bool IsHidden(TemplateVariable variable, ISet<string> hidden)
        => PlaceholderConditions.IsHidden(variable, hidden);

    /// <summary>The answers a preset gives, only for the questions asked and only where it has a value.</summary>
    public IReadOnlyDictionary<string, string> Filling(ValuePreset preset)
    {
        // Empty preset values are skipped, so the filling holds only what the preset actually
        // provides.
        var filling = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var question in Questions)
        {
            var value = preset.Values.GetValueOrDefault(question.Key);
            if (value is { Length: > 0 })
            {
                filling[question.Key] = value;
            }
        }
        return filling;
    }

    /// <summary>Why the answers can't be used yet, or null when they can.</summary>
    public PromptRefusal? Check(IReadOnlyDictionary<string, string> answers)
    {
        var hidden = Hidden(answers);
        // Checks run on the full value set, so a blank answer is judged as its question's default.
        var deploying = Deploying(answers, hidden);

        // A question is missing only when it is required, visible and not answered according to
        // PlaceholderRules.IsAnswered.
        var missing = Questions
            .Where(question => question.Variable.IsRequired
                && !IsHidden(question.Variable, hidden)
                && !PlaceholderRules.IsAnswered(question.Variable, deploying))
            .ToList();
        // Missing answers are reported first. While any remain, rule problems are not looked at.
        if (missing.Count > 0)
        {
            var message = missing.Count == 1
                ? missing[0].Label + " is needed before this can be created."
                : "These are needed before this can be created: " + string.Join(", ", missing.Select(question => question.Label)) + ".";
            return new PromptRefusal(message,
                [.. missing.Select(question => KeyValuePair.Create(question.Key, "Needed before this can be created."))]);
        }

        // Problems are matched to questions by normalised key, taking the first per question.
        // Problems whose key matches no question are dropped, so if only those exist, Check
        // returns null.
        var found = PlaceholderRules.ForDeploy(deploying, Variables).Problems;
        var wrong = Questions
            .Select(question => (Question: question, Problem: found.FirstOrDefault(problem =>
                PlaceholderPattern.NormalisedKey(problem.Key) == PlaceholderPattern.NormalisedKey(question.Key))))
            .Where(pair => pair.Problem is not null)
            .ToList();
        if (wrong.Count == 0)
        {
            return null;
        }

        var text = NeedsFixing([.. wrong.Select(pair => pair.Question.Label)]);
        return new PromptRefusal(text,
            [.. wrong.Select(pair => KeyValuePair.Create(pair.Question.Key, pair.Problem!.Message))]);
    }

    /// <summary>
    /// Wording follows the count. For example, ["A", "B"] gives "A and B need fixing…", and three
    /// names give "These need fixing before this can be created: A, B, C."
    /// </summary>
    public static string NeedsFixing(IReadOnlyList<string> names) => names.Count switch
    {
        0 => "Some values need fixing before this can be created.",
        1 => names[0] + " needs fixing before this can be created.",
        2 => names[0] + " and " + names[1] + " need fixing before this can be created.",
        _ => "These need fixing before this can be created: " + string.Join(", ", names) + ".",
    };

    /// <summary>
    /// Remembers the answers for next time, hidden ones as typed, and gives back the values the
    /// template is created with.
    /// </summary>
    public IReadOnlyDictionary<string, string> Finish(IReadOnlyDictionary<string, string> answers)
    {
        var hidden = Hidden(answers);
        var deploying = Deploying(answers, hidden);
        var remembered = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var question in Questions)
        {
            // Hidden questions are remembered as typed, or empty. Visible ones are remembered as
            // the value Deploying chose, which may be the default.
            remembered[question.Key] = IsHidden(question.Variable, hidden)
                ? answers.GetValueOrDefault(question.Key, string.Empty)
                : deploying[question.Key];
        }
        _store.Remember(remembered, Template, Variables);
        // The result also carries starting values for keys that are not questions, such as
        // built-ins and extra sent keys.
        return deploying;
    }

    private Dictionary<string, string> Deploying(IReadOnlyDictionary<string, string> answers, ISet<string> hidden)
    {
        // Started lays variable keys first, so a sent value sits under the question's own spelling
        // and the overwrite below replaces it.
        var deploying = new Dictionary<string, string>(_starting, StringComparer.Ordinal);
        foreach (var question in Questions)
        {
            var answer = answers.GetValueOrDefault(question.Key, string.Empty);
            // Hidden questions give an empty value. An empty answer falls back to
            // question.Default; for example, answer "" with default "x" gives "x".
            deploying[question.Key] = IsHidden(question.Variable, hidden)
                ? string.Empty
                : answer.Length > 0 ? answer : question.Default;
        }
        return deploying;
    }

    private PromptQuestion Question(TemplateVariable variable, IReadOnlyDictionary<string, string> sent, HashSet<string> sentKeys)
    {
        // The resolved default is passed to every question as its default, whichever branch sets
        // the starting value.
        var resolved = _resolver.ResolvedDefault(variable);

        // An address whose non-blank "key:part" entries were sent starts from those parts read
        // together with the whole sent value. The country falls back to PostalAddress.HomeRegion.
        // Such a question is never marked as remembered.
        if (variable.Type == VariableType.Address && Parts(variable, sent) is { Count: > 0 } parts)
        {
            var address = PostalAddress.Read(
                Sent(variable.Key, sent) ?? string.Empty,
                parts,
                AddressPlaceholders.AskedAddressParts(variable),
                variable.AddressCountry ?? PostalAddress.HomeRegion);
            return new PromptQuestion(variable, address.Encoded(), resolved, false);
        }

        // A sent value beats a remembered one. It is read from _starting by the variable's exact
        // key, falling back to the resolved default.
        if (sentKeys.Contains(PlaceholderPattern.NormalisedKey(variable.Key)))
        {
            return new PromptQuestion(variable, _starting.GetValueOrDefault(variable.Key, resolved), resolved, false);
        }

        var suggested = _store.SuggestedValue(variable, Template);
        // A suggestion counts as remembered only when it differs from both the raw default and the
        // resolved default. A suggestion equal to either shows the resolved default, unmarked.
        var remembered = suggested != variable.DefaultValue && suggested != resolved;
        return new PromptQuestion(variable, remembered ? suggested : resolved, resolved, remembered);
    }

    private Dictionary<string, string> Started(IReadOnlyList<TemplateVariable> asking, IReadOnlyDictionary<string, string> sent)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        var spelled = new Dictionary<string, string>(StringComparer.Ordinal);

        // The first spelling seen for a normalised key is kept, and later values for that key
        // overwrite under it.
        void Lay(string key, string value)
        {
            var id = PlaceholderPattern.NormalisedKey(key);
            if (!spelled.TryGetValue(id, out var spelling))
            {
                spelled[id] = spelling = key;
            }
            values[spelling] = value;
        }

        foreach (var variable in asking)
        {
            Lay(variable.Key, _resolver.ResolvedDefault(variable));
        }
        // Sent values are laid after defaults, so they win.
        foreach (var (key, value) in sent)
        {
            Lay(key, value);
        }
        return values;
    }

    private static string? Sent(string key, IReadOnlyDictionary<string, string> sent)
    {
        var wanted = PlaceholderPattern.NormalisedKey(key);
        // With several sent keys normalising alike, the first one enumerated decides.
        foreach (var (sentKey, value) in sent)
        {
            if (PlaceholderPattern.NormalisedKey(sentKey) == wanted)
            {
                return value;
            }
        }
        return null;
    }

    private static Dictionary<string, string> Parts(TemplateVariable variable, IReadOnlyDictionary<string, string> values)
    {
        var parts = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in values)
        {
            var part = PartOf(key, variable);
            // Whitespace-only parts are skipped. Kept values are not trimmed.
            if (part != null && value.Trim().Length > 0)
            {
                parts[part] = value;
            }
        }
        return parts;
    }

    /// <summary>The part name in a "key:part" entry that belongs to the variable, or null.</summary>
    private static string? PartOf(string key, TemplateVariable variable)
    {
        var colon = key.IndexOf(':');
        // The key is split at its first colon, so "addr:a:b" yields part "a:b". A colon at the
        // start or end, as in ":city" or "addr:", yields null.
        if (colon <= 0 || colon == key.Length - 1)
        {
            return null;
        }
        if (PlaceholderPattern.NormalisedKey(key[..colon]) != PlaceholderPattern.NormalisedKey(variable.Key))
        {
            return null;
        }
        return key[(colon + 1)..];
    }

    private static IReadOnlyDictionary<string, string> WithoutFoldedParts(IReadOnlyDictionary<string, string> starting, IReadOnlyList<TemplateVariable> asked)
    {
        // With no address variables, the same dictionary is returned unchanged. Otherwise every
        // part entry of an asked address is dropped, because Question has folded it into the
        // address's own value.
        var addresses = asked.Where(variable => variable.Type == VariableType.Address).ToList();
        if (addresses.Count == 0)
        {
            return starting;
        }

        var kept = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in starting)
        {
            if (!addresses.Any(address => PartOf(key, address) != null))
            {
                kept[key] = value;
            }
        }
        return kept;
    }
}
