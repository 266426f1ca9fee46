using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Placeholders;

/// <summary>
/// The words around the editors, apart from the pop-ups themselves.
///
/// Everything is a decision somebody has to be able to read back and say no to, so each
/// one is written down here rather than constructed where it is used - where it would
/// read back differently to every help line already on the screen.
/// </summary>
public static class PlaceholderWording
{
    /// <summary>Allow Several's help line.</summary>
    public const string AllowSeveralHelp =
        "A checkbox for each option at the prompt, so more than one can be ticked.";

    /// <summary>The help line under Phone number's way of writing it.</summary>
    public const string PhoneStyleHelp =
        "However it is typed - with or without the country code, spaces or dashes - it is written this way. Digits only suits links and other systems.";

    /// <summary>
    /// Kept as a constant so every place that shows it uses the same words.
    /// </summary>
    public const string ChosenAtThePrompt = "Chosen at the prompt";

    /// <summary>The help line under which of Address's pieces get asked for.</summary>
    public const string AddressPartsHelp =
        "Only Postcode ticked asks for just a postcode or ZIP code. State, province or prefecture comes with Town where the country has one.";

    /// <summary>The help line under Address's country, what it decides.</summary>
    public const string AddressCountryHelp =
        "The country decides the labels at the prompt - ZIP code, Eircode, State - how the postcode is checked and written, and the order of the lines.";

    /// <summary>What Remember does, and what turning it off is for.</summary>
    public const string RememberHelp =
        "Starts with what was typed last time. Turn off for anything private or different every time - it then starts from the default and nothing typed is kept.";

    /// <summary>
    /// Rules' help line. One sentence, because the list underneath is the thing to read.
    /// It lists where checking happens rather than where else an answer is written: on a
    /// shortcut and in a spreadsheet it is checked too, which is the whole point.
    /// </summary>
    public const string RulesHelp =
        "Checked every time, however you create - the prompt, links, spreadsheets and File Explorer. A value that breaks one is refused with its message. An empty value is only Required's business.";

    /// <summary>The line under a replacement.</summary>
    public const string WriteItAsNote =
        "$1, $2 and so on are the pattern's groups in brackets: ($1) $2-$3 writes 8014045330 as (801) 404-5330.";

    /// <summary>How a placeholder is written between double braces.</summary>
    public static string Braced(string key) => "{{" + key + "}}";

    /// <summary>
    /// Whether a value names the same placeholder, by the same rule the core's
    /// <see cref="PlaceholderPattern.NormalisedKey"/> uses - so this can say what is about
    /// to vanish without comparing a spelling the core would treat as the same key.
    /// </summary>
    static bool SameKey(string one, string other) =>
        PlaceholderPattern.NormalisedKey(one) == PlaceholderPattern.NormalisedKey(other);

    /// <summary>
    /// The line under a key field: what renaming it will cost where it is already typed,
    /// what it overrides if it is a placeholder of this template and shares a name with a
    /// global one, and the usage count.
    /// </summary>
    public static string KeyHelp(
        TemplateVariable variable,
        string originalKey,
        IReadOnlyDictionary<string, IReadOnlyList<PlaceholderUsage>> usages,
        IEnumerable<TemplateVariable> globals)
    {
        var parts = new List<string>();
        var key = variable.Key;

        // Compared by the core's normalised key, so a change of spelling that still means the same
        // key warns of nothing.
        if (!SameKey(originalKey, key))
        {
            // The count is taken under the old key because those places still say the old name
            // after the rename.
            var written = PlaceholderUsage.For(originalKey, usages).Count;
            if (written > 0)
            {
                // The count, because "7 places" is what somebody has to go and check.
                var places = written == 1 ? "1 place" : $"{written} places";
                parts.Add($"{Braced(originalKey)} is still written in {places}, which won't be filled any more.");
            }
        }

        // A global counts as overridden when its key normalises to the same as this one, not only
        // when the spelling matches.
        if (globals.Any(global => SameKey(global.Key, key)))
        {
            parts.Add($"Overrides the global {Braced(key)} in this template.");
        }

        var uses = PlaceholderUsage.For(key, usages).Count;
        parts.Add(uses == 0
            ? $"Not used yet. Type {Braced(key)} in a name or inside a file."
            : $"{PlaceholderUsage.CountText(uses)}. Type {Braced(key)} in a name or inside a file.");

        // Sentences are joined with single spaces into one line, in the order rename warning,
        // override, then usage.
        return string.Join(' ', parts);
    }

    /// <summary>The second line an undefined placeholder is shown with, so a count is said,
    /// not implied.</summary>
    public static string UndefinedSubtitle(int count) => $"{PlaceholderUsage.CountText(count)}, not defined";

    /// <summary>An undefined placeholder's type, read off its name, so the full definition
    /// starts one question in instead of back at the first. Only the unambiguous words -
    /// anything else is Text.</summary>
    public static VariableType GuessedType(string key)
    {
        // The match is ordinal and case-sensitive, so a key in capitals falls through to Text.
        bool Has(string word) => key.Contains(word, StringComparison.Ordinal);

        // Order decides ties: a key containing both date and email is a Date, and one containing
        // url and phone is a Url.
        if (Has("date")) return VariableType.Date;
        if (Has("email")) return VariableType.Email;
        if (Has("url") || Has("link")) return VariableType.Url;
        if (Has("address") || Has("postcode") || Has("zip")) return VariableType.Address;
        // tel must be a whole underscore-separated word, so keys that merely contain those letters
        // are not taken for phones.
        if (Has("phone") || Has("mobile") || key.Split('_').Contains("tel")) return VariableType.Phone;
        if (Has("number") || Has("count") || Has("amount")) return VariableType.Number;

        return VariableType.Text;
    }

    /// <summary>Required's line; an optional placeholder's value only earns a note.</summary>
    public static string RequiredHelp(bool required) => required
        ? "Create won't go ahead until this has a value. A default counts."
        : "Marked (optional) at the prompt, and can be left empty.";

    /// <summary>The options heading's count.</summary>
    public static string OptionsCount(int count) => count == 1 ? "1 option" : $"{count} options";

    /// <summary>The options heading's help line, which is what the star columns mean.</summary>
    public static string OptionsHelp(bool multiple) =>
        multiple ? "Tick the ones that start ticked." : "The one marked is where the pop-up starts.";

    /// <summary>The toggle on an option's row - naming what it does.</summary>
    public static string DefaultMarkName(bool multiple, bool isDefault) => multiple
        ? (isDefault ? "Ticked by Default" : "Tick by Default")
        : (isDefault ? "Default" : "Make Default");

    /// <summary>Joined with's help line, including what the first two options make it say today.</summary>
    public static string JoinedWithHelp(TemplateVariable variable)
    {
        // A missing options list counts as empty, and with fewer than two options the generic line
        // is used.
        var two = (variable.Options ?? new List<string>()).Take(2).ToList();
        return two.Count == 2
            ? $"Ticking {two[0]} and {two[1]} writes {PlaceholderOptions.JoinedOptions(variable, two)}"
            : "What goes between the ticked options in the value";
    }

    /// <summary>Date format's help line, worked out from today so a wrongly translated
    /// letter is visible rather than trusted. It has to say which of the two formats is in
    /// force, because an empty box inherits Settings.</summary>
    public static string DateFormatHelp(
        TemplateVariable variable, string settingsFormat, DateTimeOffset now, CultureInfo? culture = null)
    {
        // An empty date format counts as no format, so Settings' format applies.
        var custom = variable.DateFormat is { Length: > 0 } f ? f : null;
        var written = DateFormatTranslator.Format(now, custom ?? settingsFormat, culture, out var reported);

        var source = custom is null
            ? $"Empty, so it follows Settings: today is {written}"
            : $"Today is written as {written}";

        // It is checked against the same format used above, so the warning is about the pattern
        // that was actually written.
        var notReported = DateFormatTranslator.Reported(custom ?? settingsFormat, culture);
        return notReported.Count > 0
            ? $"{source}. Windows cannot write {List(notReported)} the way a Mac does, so it is left out."
            : source;
    }

    /// <summary>One example for the reference pop-up, as "pattern  -  today".</summary>
    public static string DateFormatExample(string format, DateTimeOffset now, CultureInfo? culture = null) =>
        $"{format}  -  {DateFormatTranslator.Format(now, format, culture, out _)}";

    /// <summary>One entry in the way-of-writing-it pop-up, beside an example of its own so
    /// "International" does not have to say what it means.</summary>
    public static string PhoneStyleItem(PhoneStyle style, string? region) =>
        PhoneNumber.Example(style, region) is { } example
            ? $"{PhoneStyles.Name(style)}  -  {example}"
            : PhoneStyles.Name(style);

    /// <summary>
    /// The choice of country's help line - and what changes once one is chosen, which is
    /// the decision that needs to be said somewhere rather than discovered.
    /// </summary>
    public static string PhoneCountryHelp(TemplateVariable variable) => variable.PhoneCountry is null
        ? "The prompt has a country pop-up beside the number, starting on this PC's country. " +
          "A number typed with + and a country code is read as that country whatever is chosen."
        : "Every number is read as this country's unless it is typed with + and another country code - " +
          "for an office where nearly every number is local.";

    /// <summary>One country in the pop-up - code, not just name.</summary>
    public static string PhoneCountryItem(PhoneCountry country) => $"{country.Flag}  {country.Name}  +{country.Code}";

    /// <summary>One country in the pop-up, flag first.</summary>
    public static string AddressCountryItem(PostalCountry country) => $"{country.Flag}  {country.Name}";

    /// <summary>One piece's name on the page itself, and in its preview tile.</summary>
    public static string AddressPartName(AddressPart part) => part switch
    {
        AddressPart.Street => "Street",
        AddressPart.Town => "Town or city",
        AddressPart.Postcode => "Postcode or ZIP code",
        AddressPart.Country => "Country, written into the address",
        _ => throw new ArgumentOutOfRangeException(nameof(part)),
    };

    /// <summary>The worked shapes under Address's preview - whole, the postal block and
    /// a single part - because the one value is not always the whole of it, and a template
    /// that only wants a postcode has to be able to see that placeholder named.
    /// </summary>
    public static IReadOnlyList<(string Shape, string Meaning)> AddressUsing(string key) => new[]
    {
        ("{{" + (key.Length == 0 ? "address" : key) + "}}", "on one line, for names"),
        ("{{" + (key.Length == 0 ? "address" : key) + ":lines}}", "the postal block, a line each - for letters"),
        ("{{" + (key.Length == 0 ? "address" : key) + ":street}}  {{" + (key.Length == 0 ? "address" : key) + ":town}}  {{" + (key.Length == 0 ? "address" : key) + ":postcode}}", "one part"),
        ("{{" + (key.Length == 0 ? "address" : key) + ":region}}  {{" + (key.Length == 0 ? "address" : key) + ":country}}", "the state or county, and the country's name"),
    };

    /// <summary>
    /// The placeholder a condition points at, looked up by key - for speaking about it in
    /// the prompt's words rather than its key. Same key only.
    /// </summary>
    public static TemplateVariable? Controller(Condition condition, IEnumerable<TemplateVariable> siblings) =>
        siblings.FirstOrDefault(sibling => SameKey(sibling.Key, condition.Key));

    /// <summary>A condition's controller's name for a sentence - its question, or its key
    /// where it has none.</summary>
    static string ControllerName(TemplateVariable controller) =>
        controller.Label.Length == 0 ? controller.Key : controller.Label;

    /// <summary>A condition, put into words in the prompt's terms - Question, not key - so
    /// what it sends and what the row under it says cannot disagree.</summary>
    static string Described(Condition condition, TemplateVariable controller) =>
        PlaceholderConditions.Describe(condition, ControllerName(controller), controller.IsMultiple);

    /// <summary>
    /// An entry point's summary under the advanced disclosure: its sentences and how many,
    /// so a definition somebody has tucked away still says something - including why "Only
    /// when" still names a placeholder which has gone.
    ///
    /// Second half of the tuple is broken, and sets a colour rather than being one more
    /// sentence.
    /// </summary>
    public static (string Text, bool Broken)? AdvancedSummary(
        TemplateVariable variable, IEnumerable<TemplateVariable> siblings)
    {
        var bits = new List<string>();
        var broken = false;

        // A condition whose controller has gone is still mentioned, and it is the only thing that
        // sets broken.
        if (variable.ShowWhen is { } condition)
        {
            var named = Controller(condition, siblings);
            if (named is not null)
            {
                bits.Add($"Only when {Described(condition, named)}");
            }
            else
            {
                bits.Add($"Depends on {Braced(condition.Key)}, which has gone");
                broken = true;
            }
        }

        // Only off earns a mention; a placeholder told nothing is remembered.
        if (variable.RemembersValue == false)
        {
            bits.Add("Not remembered");
        }

        if (variable.Placeholder is { Length: > 0 } placeholder)
        {
            // Enough to be recognisable, cut on a text element so an emoji or a combining
            // character is never left standing on its own.
            var shown = new StringInfo(placeholder);
            // The limit is 24 text elements; a longer hint keeps 23 and an ellipsis, so the
            // clipped hint is still 24 long.
            var clipped = shown.LengthInTextElements > 24
                ? shown.SubstringByTextElements(0, 23) + "…" : placeholder;
            bits.Add($"Hint “{clipped}”");
        }

        var help = variable.HelpText;
        if (help is { Length: > 0 })
        {
            bits.Add("Help text");
        }

        if (variable.Validation is not null)
        {
            bits.Add("Rules");
        }

        // Null means there is nothing to summarise, not an empty line.
        return bits.Count == 0 ? null : (string.Join(" · ", bits), broken);
    }

    /// <summary>
    /// Which placeholders Show this one only when may depend on: every other placeholder of
    /// the template, minus this one itself and minus anything that would close a cycle -
    /// offering one would only specify a rule which can never run. <paramref name="siblings"/>
    /// is the template's placeholders.
    /// </summary>
    public static IReadOnlyList<TemplateVariable> ConditionCandidates(
        TemplateVariable variable, IReadOnlyList<TemplateVariable> siblings)
    {
        // Whether a candidate depends on this one, followed along the chain, because a
        // chain reaching it would close the cycle from there instead.
        bool IsDependantOn(TemplateVariable? candidate)
        {
            var visited = new HashSet<string>(StringComparer.Ordinal);
            TemplateVariable? at = candidate;

            // The visited set stops a loop that is already a cycle among other placeholders from
            // walking forever; a key seen twice ends the walk as not dependent.
            while (at?.ShowWhen is { } link && visited.Add(link.Key))
            {
                if (SameKey(link.Key, variable.Key))
                {
                    return true;
                }

                // Follows the link to the placeholder it names, by the core's key rule; a name
                // that no longer exists ends the chain.
                at = siblings.FirstOrDefault(sibling => SameKey(sibling.Key, link.Key));
            }

            return false;
        }

        bool Offered(TemplateVariable sibling)
        {
            // This excludes the placeholder itself, one with no key yet, and addresses, which are
            // never offered as a controller.
            if (sibling.Id == variable.Id || sibling.Key.Length == 0 || sibling.Type == VariableType.Address)
            {
                return false;
            }

            // A sibling whose own chain of conditions leads back here would make each wait on the
            // other.
            return !IsDependantOn(sibling);
        }

        var offered = new List<TemplateVariable>();
        offered.AddRange(siblings.Where(Offered));

        return offered;
    }

    /// <summary>A placeholder's name as a candidate reads everywhere else.</summary>
    public static string CandidateName(TemplateVariable candidate) => ControllerName(candidate);

    /// <summary>What a controlled placeholder is being asked about, as a list-picker's
    /// relation - "is any of" / "includes any of".</summary>
    public static string AnyOf(TemplateVariable controller) =>
        controller.IsMultiple ? "includes any of" : "is any of";

    /// <summary>
    /// The links' help line, under the controller picker and the values.
    /// The second half is <see langword="true"/> when the line reports something gone
    /// wrong - the caller sets its colour from it.
    /// </summary>
    public static (string Line, bool Broken) ConditionHelp(
        TemplateVariable variable, IEnumerable<TemplateVariable> siblings)
    {
        // Without a condition the line is plain guidance and never marked broken.
        if (variable.ShowWhen is not { } condition)
        {
            return ("Choose another placeholder to ask for this one only for some of its answers.", false);
        }

        var controller = Controller(condition, siblings);
        return controller is null
            ? ($"Depends on {Braced(condition.Key)}, which is no longer in this template, so it is asked for every time. Choose another placeholder or Always.", true)
            : ("Asked for only when " + Described(condition, controller) +
               ". Otherwise it is left out of the prompt, is not required, and is left empty.", false);
    }

    /// <summary>The hint's help line, which is about what it looks like - because for a
    /// yes/no it is the checkbox's title.</summary>
    public static string HintHelp(VariableType type) =>
        type == VariableType.Toggle
            ? "The checkbox's title at the prompt. Yes when empty."
            : "Shown faintly in the empty field.";

    /// <summary>The hint's placeholder text, following <see cref="HintHelp"/>.</summary>
    public static string HintPrompt(VariableType type) =>
        type == VariableType.Toggle ? "Yes" : "e.g. Acme Ltd";

    /// <summary>Whether a type can have rules at all - offering Rules on the others would
    /// only show a row of no switches.</summary>
    public static bool TakesRules(VariableType type) =>
        type == VariableType.Text
        || type == VariableType.MultilineText
        || type == VariableType.Number
        || type == VariableType.Email
        || type == VariableType.Url;

    /// <summary>
    /// Whether the placeholder will be checked at all - a number, an email address and a
    /// link are, whatever switches are set, so those count even without one.
    /// </summary>
    public static bool HasRule(TemplateVariable variable) =>
        variable.Validation is not null || variable.Type is VariableType.Number or VariableType.Email or VariableType.Url;

    /// <summary>A rules row's subtitle.</summary>
    public static string RulesSummary(TemplateVariable variable)
    {
        if (variable.Validation is not null)
        {
            return "Checked whenever you create";
        }

        return variable.Type switch
        {
            VariableType.Number => "Has to be a number",
            VariableType.Email => "Has to be an email address",
            VariableType.Url => "Has to be a web address",
            _ => "None set, so any value is accepted",
        };
    }

    /// <summary>One extra fact a type's check implies regardless of the switches below,
    /// or <see langword="null"/> where there is none.</summary>
    public static string? TypeRuleNote(VariableType type) => type switch
    {
        VariableType.Number => "Has to be a number, whatever else is set.",
        VariableType.Email => "Has to be an email address.",
        VariableType.Url => "Has to be a web address, with its https:// or file://.",
        _ => null,
    };

    /// <summary>
    /// What the Matching pattern row's second line says - always said, not only for a
    /// broken pattern.
    /// </summary>
    public static (string Text, bool Broken) PatternNote(string? pattern) =>
        pattern is { Length: > 0 } && PlaceholderRules.WholeValueRegex(pattern) is null
            ? ("This pattern has a mistake in it. Until it is fixed, every value is refused.", true)
            : ("The whole value has to match. Case matters unless the pattern starts with (?i).", false);

    /// <summary>What a message is about - it is a sentence that waits for one
    /// ("… needs to be a tracking number").</summary>
    public static string DescribedAsNote(TemplateVariable variable) =>
        $"Finishes the message: “{(variable.Label.Length == 0 ? "It" : variable.Label)} needs to be …”";

    /// <summary>What a try value says, and whether the rules accepted it - how it will be
    /// written, or the refusal's own words, so the message the pattern or
    /// <c>describedAs</c> wrote is the one that gets read rather than a guess at it.
    /// The first half sets its colour.</summary>
    public static (TrialOutcome Outcome, string Text) Trial(string sample, TemplateVariable variable)
    {
        // An empty try value is not checked at all, so Required's rule is never shown here.
        if (sample.Length == 0)
        {
            return (TrialOutcome.None, string.Empty);
        }

        var check = PlaceholderRules.Check(sample, variable);
        return check.Problem is null
            ? (TrialOutcome.Accepted, $"Accepted, written as {check.Written}")
            : (TrialOutcome.Refused, check.Problem.Message);
    }

    /// <summary>How a try value ended, for choosing its colour.</summary>
    public enum TrialOutcome { None, Accepted, Refused }

    /// <summary>The default's warning where the default breaks the rules, otherwise
    /// <see langword="null"/>.</summary>
    public static string? DefaultBreaksRules(TemplateVariable variable)
    {
        // An empty default is never reported as breaking a rule.
        if (variable.DefaultValue.Length == 0)
        {
            return null;
        }

        var problem = PlaceholderRules.Check(variable.DefaultValue, variable).Problem;
        return problem is null
            ? null
            : $"The default value breaks these rules, so it is refused unless it is changed: {problem.Message}";
    }

    /// <summary>The line for a placeholder nothing uses yet.</summary>
    public static string NotUsedYet(string key) =>
        $"Not used yet. Type {Braced(key)} in a folder or file name, or inside a file.";

    /// <summary>
    /// How a yes/no value is read back as a boolean - not <c>bool.TryParse</c>: the
    /// checkbox starts ticked for <c>"true"</c>, <c>"yes"</c> and <c>"1"</c> - every
    /// way of writing yes - and unticked for anything else.
    /// </summary>
    internal static bool IsYes(string value) =>
        value.ToLowerInvariant() is "true" or "yes" or "1";

    /// <summary>
    /// A placeholder's starting point as one line - what its pop-up opens on and when the
    /// question is asked.
    /// </summary>
    public static string StartsLine(TemplateVariable variable, IEnumerable<TemplateVariable> siblings)
    {
        var value = variable.DefaultValue;
        var line = variable.IsMultiple
            ? (PlaceholderOptions.PickedOptions(variable, value).Picked is { Count: > 0 } picked
                ? "Starts with " + List(picked) + " ticked."
                : "Starts with nothing ticked.")
            : variable.Type switch
            {
                VariableType.Selection => StartOf(variable.Options ?? new(), value) is { } shown
                    ? $"Starts on {shown}."
                    : "No options yet, so there is nothing to choose.",
                VariableType.Toggle => IsYes(value) ? "Starts ticked." : "Starts unticked.",
                VariableType.Date => "Starts on today's date.",
                // An address opens empty whatever its default says.
                VariableType.Address => "Starts empty.",
                _ => value.Length == 0 ? "No default, so it starts empty." : $"Starts as {value}.",
            };

        // The ask-when clause is added only when the controller still exists; a missing one is
        // left to ConditionHelp to report.
        if (variable.ShowWhen is { } condition && Controller(condition, siblings) is { } named)
        {
            line += $" Asked only when {Described(condition, named)}.";
        }

        return line;
    }

    /// <summary>Which option a toggle group actually has ticked for a default - the first
    /// when the default matches none, which is the pop-up's own rule.</summary>
    public static string? StartOf(IReadOnlyList<string> options, string value) =>
        options.Contains(value) ? value : options.Count > 0 ? options[0] : null;

    /// <summary>Options read as prose - "A", "A and B", "A, B and C".</summary>
    public static string List(IReadOnlyList<string> items) => items.Count <= 1
        ? string.Concat(items)
        : $"{string.Join(", ", items.Take(items.Count - 1))} and {items[items.Count - 1]}";

    /// <summary>The preview's text for a built-in - the value itself where one is set, a
    /// stand-in for the author's name otherwise; the folder is always a stand-in.</summary>
    public static string BuiltInPreview(BuiltInVariable builtIn, IReadOnlyDictionary<string, string> values)
    {
        var value = values.TryGetValue(BuiltInVariables.Key(builtIn), out var v) ? v : string.Empty;
        return builtIn switch
        {
            BuiltInVariable.Author => value.Length == 0 ? "Your Name" : value,
            BuiltInVariable.Folder => "Documents",
            _ => value,
        };
    }

    /// <summary>What one says about a built-in: what it is, and that picking it copies it.</summary>
    public static string BuiltInHelp(BuiltInVariable builtIn) =>
        $"{BuiltInVariables.Description(builtIn)}, filled in when you create. " +
        $"Click to copy {BuiltInVariables.Placeholder(builtIn)}.";

    /// <summary>Date Format's examples for the reference pop-up, as the patterns themselves.</summary>
    public static IReadOnlyList<string> DateFormatExamples { get; } =
        ["yyyy-MM-dd", "yyMMdd", "dd/MM/yyyy", "d MMMM yyyy", "MMMM yyyy", "EEEE d MMMM"];
}
