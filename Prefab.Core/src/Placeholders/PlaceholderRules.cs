using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Placeholders;

/// <summary>
/// The rules a placeholder's type and validation settings put on the text someone types into it.
/// </summary>
public static partial class PlaceholderRules
{
    /// <summary>The longest a template's pattern may take on an answer before it is set aside.</summary>
    private static readonly TimeSpan PatternTimeout = TimeSpan.FromSeconds(2);

    /// <summary>
    /// The commonest answer shapes, for the rule editor to offer as presets.
    /// </summary>
    public static IReadOnlyList<RulePreset> Presets { get; } =
    [
        new("digits", "Digits only", @"\d+", "digits only", null, "004217", "004217"),
    ];

    /// <summary>The rough shape of an email address: something, an @, and a host with a dot in it.</summary>
    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
    private static partial Regex EmailShape { get; }

    /// <summary>
    /// Readies one typed answer for the page, or explains why its shape is off.
    /// </summary>
    /// <param name="value">What was typed, exactly as it arrived.</param>
    /// <param name="variable">
    /// The placeholder the value is for - its type, its options, and its rules decide what is fine.
    /// </param>
    /// <returns>
    /// The answer to print where the token used to be, or the problem to send back beside the form.
    /// </returns>
    public static PlaceholderCheck Check(string value, TemplateVariable variable)
    {
        // Blanks around the answer are left out when it is checked. An empty answer is accepted
        // as it was sent: there is nothing to check.
        var typed = value.Trim();

        if (typed.Length == 0)
        {
            return Accept(value);
        }

        var label = Label(variable);

        // A checkbox list is judged by what was picked, and the options that were on offer: a
        // pick that is no longer one of them was rewritten since the picker went out, and nobody
        // typed it into the box - the picker did.
        var rules = variable.Validation;

        if (variable.IsMultiple)
        {
            var (picked, unknown) = PlaceholderOptions.PickedOptions(variable, typed);

            if (unknown.Count > 0)
            {
                var on = variable.Options ?? [];
                // Options ["S", "M", "L"] read "S, M or L". A single option reads as itself, and
                // no options read as nothing.
                var allowed = on.Count > 1
                    ? string.Join(", ", on.Take(on.Count - 1)) + " or " + on[on.Count - 1]
                    : string.Concat(on);
                var rejected = string.Join(", ", unknown.Select(p => $"“{p}”"));
                return Refuse(variable, $"{label} can only include {allowed} - {rejected} {(unknown.Count == 1 ? "isn't one" : "aren't")}.");
            }

            // The accepted answer is the picks rejoined, not the text as typed.
            return Accept(PlaceholderOptions.JoinedOptions(variable, picked));
        }

        // Multiple-choice, address and phone answers return before the length and pattern rules
        // below, so those rules never apply to them. Numbers, emails, web addresses and the other
        // types fall through to them.
        switch (variable.Type)
        {
            case VariableType.Number:
                // The current culture is tried first. For example, "1,234.5" reads as 1234.5 in an
                // English culture, and "1e3" reads as 1000 through the invariant fallback.
                if (Number(typed) is not { } number)
                {
                    return Refuse(variable, label + " needs to be a number.");
                }

                // When both limits are set and one is broken, the first case gives the "between"
                // message. The one-sided messages below are reached only when the other limit is
                // unset.
                switch (rules?.MinValue, rules?.MaxValue)
                {
                    case ({ } least, { } most) when number < least || number > most:
                        return Refuse(variable, $"{label} needs to be between {Plain(least)} and {Plain(most)}.");
                    case ({ } least, _) when number < least:
                        return Refuse(variable, label + " needs to be at least " + Plain(least) + ".");
                    case (_, { } most) when number > most:
                        return Refuse(variable, label + " needs to be no more than " + Plain(most) + ".");
                }

                break;

            case VariableType.Email:
                if (!EmailShape.IsMatch(typed))
                {
                    return Refuse(variable, label + " needs to be an email address, like name@example.com.");
                }

                break;

            case VariableType.Address:
                // The address line is read from the value as sent, untrimmed, with no parts.
                var (address, problem) = CheckAddress(value, null, variable);
                return problem is null ? Accept(address!.OneLine(AddressPlaceholders.WritesAddressCountry(variable))) : new PlaceholderCheck(null, problem);

            case VariableType.Phone:
                var region = variable.PhoneCountry ?? PhoneNumber.HomeRegion;
                // A missing or unrecognised style falls back to the enum's default member.
                var style = PhoneStyles.Parse(variable.PhoneStyle).GetValueOrDefault();

                if (PhoneNumber.Parse(typed, region) is not { } phone)
                {
                    // The fixed example is shown only when the region offers none of its own.
                    var example = PhoneNumber.Example(PhoneStyle.International, region) ?? "+1 201-555-0123";
                    return Refuse(variable, label + " needs to be a phone number, like " + example + ".");
                }

                // A phone number is printed in the placeholder's chosen style, not as it was
                // typed.
                return Accept(phone.Formatted(style));

            case VariableType.Url:
                if (!IsWebAddress(typed))
                {
                    return Refuse(variable, label + " needs to be a web address, like https://example.com.");
                }

                break;
        }

        // Lengths are counted on the trimmed answer, so surrounding blanks never count towards the
        // limits.
        var length = MacText.CharacterCount(typed);

        if (rules?.MinLength is { } minimum && length < minimum)
        {
            return Refuse(variable, $"{label} needs at least {minimum} character{(minimum == 1 ? "" : "s")}.");
        }

        // A maximum of zero or less counts as no maximum. The minimum has no such guard, but a
        // minimum of zero or less can never refuse anything.
        if (rules?.MaxLength is { } maximum && maximum > 0 && length > maximum)
        {
            return Refuse(variable, $"{label} can be no more than {maximum} character{(maximum == 1 ? "" : "s")}.");
        }

        if (rules?.Pattern is not { Length: > 0 } outputPattern)
        {
            // With no pattern, the answer is kept as sent, blanks included. Only the pattern path
            // hands back the trimmed text.
            return Accept(value);
        }

        // A pattern that does not compile is the template's mistake, not the writer's. Say so once,
        // rather than leaving the deploy page to work it out.
        var broken = new PlaceholderCheck(null, new PlaceholderProblem(variable.Key, label + " can't be checked: the template's pattern for it has a mistake in it."));

        // The broken-pattern report is built directly rather than through Refuse, so a
        // placeholder's custom message never hides a mistake in the template's own pattern.
        if (WholeValueRegex(outputPattern) is not { } regex)
        {
            return broken;
        }

        try
        {
            if (!regex.IsMatch(typed))
            {
                var description = rules.PatternDescription;
                return Refuse(variable, description is { Length: > 0 } ? label + " needs to be " + description + "." : label + " isn't in the form this template expects.");
            }

            var output = rules.OutputTemplate;
            // The pattern is anchored to the whole trimmed answer, which is never empty here, so
            // Replace makes exactly one substitution and the output template stands in for the
            // entire answer. With no output template, the trimmed answer is kept.
            return output is { Length: > 0 } ? Accept(regex.Replace(typed, match => Expand(output, match, regex))) : Accept(typed);
        }
        catch (RegexMatchTimeoutException)
        {
            // A pattern that takes that long over one line is as broken as one that does not compile.
            return broken;
        }
    }

    /// <summary>
    /// Readies every filled placeholder's answer in a set of build values - template and globals.
    /// </summary>
    /// <param name="values">What the deploy page was typed, keyed by variable key.</param>
    /// <param name="variables">
    /// Every placeholder the build asks about. A value whose key names no placeholder is left
    /// alone: the copy carries other keys too.
    /// </param>
    /// <returns>
    /// The readied values, and the answers that could not be readied - gathered together rather
    /// than announced one at a time.
    /// </returns>
    public static CheckedValues Apply(
        IReadOnlyDictionary<string, string> values,
        IEnumerable<TemplateVariable> variables)
    {
        // Of two declarations with one normalised key, only the first is checked against.
        var byKey = ByKey(variables);

        // A copy, not the writer's dictionary: a finding is what the deploy page reports, not a
        // change made behind its back.
        var readied = new Dictionary<string, string>(values, StringComparer.Ordinal);
        var problems = new List<PlaceholderProblem>();

        // Keys are visited in scalar order, so problems are reported in the same order on every
        // build.
        foreach (var key in values.Keys.Order(MacText.ScalarOrder).ToList())
        {
            // An address is checked below, from its line and its parts together - a piece of the
            // shape is not something to check on its own.
            if (!byKey.TryGetValue(PlaceholderPattern.NormalisedKey(key), out var variable) ||
                variable.Type == VariableType.Address)
            {
                // Keys that name no placeholder stay in the copy unchecked.
                continue;
            }

            // Each spelling of a key is checked on its own, so two spellings of one out-of-shape
            // answer give two problems.
            var check = Check(values[key], variable);

            if (check.Problem is { } problem)
            {
                problems.Add(problem);
                continue;
            }

            readied[key] = check.Written!;
        }

        // Each address, in key order, read from the posted line and its parts.
        foreach (var (normalised, variable) in byKey.OrderBy(static pair => pair.Key, MacText.ScalarOrder).ToList())
        {
            if (variable.Type != VariableType.Address)
            {
                continue;
            }

            // The line's key as it was sent, or the placeholder's own when none was.
            var line = values.ContainsKey(normalised)
                ? normalised
                : values.Keys.Order(MacText.ScalarOrder).FirstOrDefault(sent => PlaceholderPattern.NormalisedKey(sent) == normalised) ?? variable.Key;

            var parts = new Dictionary<string, string>(StringComparer.Ordinal);

            foreach (var (key, value) in values.OrderBy(static pair => pair.Key, MacText.ScalarOrder))
            {
                if (MacText.SplitKey(key) is (var token, { } part) && PlaceholderPattern.NormalisedKey(token) == normalised)
                {
                    // When two spellings name the same part, the one later in scalar order wins.
                    parts[part] = value;
                }
            }

            // The line key is the exact normalised key when that was sent. Otherwise it is the
            // first matching spelling in scalar order, and failing that the declaration's own key,
            // which then reads as empty.
            var posted = values.GetValueOrDefault(line, string.Empty);

            // A part counts as typed unless it is truly empty, so a part of only spaces is
            // checked, while a line of only spaces is not.
            if (posted.Trim().Length == 0 && parts.Values.All(static value => value.Length == 0))
            {
                // Nothing was typed at all: the answer stays empty, and the page reports the
                // placeholder as left blank rather than as a malformed composed line.
                continue;
            }

            var (address, problem) = CheckAddress(posted, parts, variable);

            if (problem is not null)
            {
                problems.Add(problem);
                continue;
            }

            var writesCountry = AddressPlaceholders.WritesAddressCountry(variable);
            // The readied line and its parts are written under the line key as sent, replacing
            // what was posted there.
            readied[line] = address!.OneLine(writesCountry);

            foreach (var (key, value) in address.PartValues(line, writesCountry))
            {
                readied[key] = value;
            }
        }

        return new CheckedValues(readied, problems);
    }

    // --- The address ---------------------------------------------------------

    /// <summary>
    /// Reads one address as the writer asked for it, judges its shape, and readies its postcode.
    /// </summary>
    /// <param name="raw">
    /// The address as it was typed or pulled from an address book - one line, in the order the
    /// writer set, or nothing at all when the browser's own parts were read instead.
    /// </param>
    /// <param name="parts">The address's parts, by part name, when the browser sent them.</param>
    /// <param name="variable">
    /// The address placeholder - its wanted pieces, the country its defaults follow, and whether
    /// every wanted piece was called for.
    /// </param>
    /// <returns>
    /// The address, or the problem that should be reported beside the asking page - one reminder
    /// of what is expected rather than one report per field.
    /// </returns>
    public static (PostalAddress? Address, PlaceholderProblem? Problem) CheckAddress(string raw, IReadOnlyDictionary<string, string>? parts, TemplateVariable variable)
    {
        var label = Label(variable);
        var wanted = AddressPlaceholders.AskedAddressParts(variable);
        // The placeholder's country applies when set, and the home region otherwise.
        var address = PostalAddress.Read(raw, parts, wanted, variable.AddressCountry ?? PostalAddress.HomeRegion);
        var country = PostalAddress.CountryFor(address.Country);

        // Only the first missing piece is reported, in the order street, town, postcode, and only
        // among the pieces the placeholder asks for.
        if (variable.IsRequired)
        {
            if (wanted.Contains(AddressPart.Street) && address.Street.Length == 0)
            {
                return Missing("street");
            }

            if (wanted.Contains(AddressPart.Town) && address.Town.Length == 0)
            {
                return Missing(MacText.Lower(country.TownName));
            }

            if (wanted.Contains(AddressPart.Postcode) && address.Postcode.Length == 0)
            {
                return Missing(country.PostcodeName);
            }
        }

        // A postcode is judged even on an optional placeholder, and its written form replaces what
        // was typed.
        if (address.Postcode.Length > 0)
        {
            if (PostalAddress.WrittenPostcode(address.Postcode, address.Country) is not { } written)
            {
                var example = country.PostcodeExample;
                var shown = example is null ? string.Empty : " - they look like " + example;
                // Refuse swaps in the placeholder's custom message when one is set.
                return (null, Refuse(variable, $"{label}: “{address.Postcode}” isn't a {country.Name} {country.PostcodeName}{shown}.").Problem);
            }

            address.Postcode = written;
        }

        return (address, null);

        (PostalAddress?, PlaceholderProblem?) Missing(string what)
            => (null, Refuse(variable, label + " is missing its " + what + ".").Problem);
    }

    // --- Whether an answer counts --------------------------------------------

    /// <summary>
    /// Whether one answer counts as given: an address sent as parts does, and otherwise any
    /// spelling of the placeholder's key whose value is not blank.
    /// </summary>
    /// <param name="variable">The answer's placeholder.</param>
    /// <param name="values">What the page was built with, by placeholder key.</param>
    /// <returns>Whether the answer counts.</returns>
    public static bool IsAnswered(TemplateVariable variable, IReadOnlyDictionary<string, string> values)
    {
        // An address sent as parts counts as answered even when its line key is absent.
        if (PostalAddress.WasSentAsParts(variable, values))
        {
            return true;
        }

        // Keys are compared in their normalised form, so every spelling of one placeholder's key
        // is read.
        var wanted = PlaceholderPattern.NormalisedKey(variable.Key);

        return values.Any(pair => PlaceholderPattern.NormalisedKey(pair.Key) == wanted && !MacText.IsBlank(pair.Value));
    }

    /// <summary>
    /// Every placeholder a build asked about: the template's own put before the globals', in
    /// declaration order.
    /// </summary>
    /// <param name="template">The template built.</param>
    /// <param name="provider">Every snippet named on the page, by id - null for one with none.</param>
    /// <param name="globals">The globals' declarations, in declaration order.</param>
    /// <returns>The placeholders, the template's first.</returns>
    public static IReadOnlyList<TemplateVariable> VariablesFor(
        Template template,
        Func<Guid, Template?>? provider,
        IReadOnlyList<TemplateVariable> globals)
    {
        // With no provider, no snippet resolves, and only the template's own placeholders are
        // gathered.
        var templateOwn = TemplateTree.AllVariables(template, provider ?? (static _ => null));
        // Null globals are treated as none.
        var worded = globals ?? [];

        return [.. templateOwn, .. worded];
    }

    // --- The build's values --------------------------------------------------

    /// <summary>
    /// Cleans a build's answers and reports the ones whose shape is off, judged against every
    /// placeholder the build asked about: the template's own and the globals'.
    /// </summary>
    /// <param name="values">What the deploy page was typed, keyed by variable key.</param>
    /// <param name="variables">
    /// Every placeholder the build asked about - <see cref="VariablesFor"/> - order mattering:
    /// of two declarations in one key's shape, the first wins.
    /// </param>
    /// <returns>The build's values readied, and the answers that could not be readied.</returns>
    public static CheckedValues ForDeploy(
        IReadOnlyDictionary<string, string> values,
        IReadOnlyList<TemplateVariable> variables)
        => Apply(PlaceholderConditions.Apply(values, variables), variables);

    /// <summary>
    /// The deploy service's place for out-of-shape answers: <c>null</c> when there are none,
    /// otherwise a failed result with one report for each of them.
    /// </summary>
    /// <param name="template">The template built.</param>
    /// <param name="values">What the deploy page was typed, keyed by variable key.</param>
    /// <param name="provider">Every snippet named on the page, by id - null for one with none.</param>
    /// <param name="globals">The globals' declarations, in declaration order.</param>
    /// <param name="held">The build's values as readied.</param>
    /// <returns>The refusal, or <c>null</c>.</returns>
    public static DeployResult? RefusalFor(
        Template template,
        IReadOnlyDictionary<string, string> values,
        Func<Guid, Template?>? provider,
        IReadOnlyList<TemplateVariable> globals,
        out IReadOnlyDictionary<string, string> held)
    {
        var checked_ = ForDeploy(values, VariablesFor(template, provider, globals));
        // The readied values are handed out before problems are counted, so the caller gets them
        // even when the build is refused.
        held = checked_.Values;

        if (checked_.Problems.Count == 0)
        {
            return null;
        }

        var reports = new List<PrefabReport>(
            checked_.Problems.Select(problem => new PrefabReport(ReportKind.Failure, problem.Message)));

        return new DeployResult(false, null, reports);
    }

    /// <summary>
    /// A template's pattern, made to match a whole answer and bounded in time; <c>null</c> when
    /// the pattern does not compile.
    /// </summary>
    public static Regex? WholeValueRegex(string pattern)
    {
        try
        {
            // The pattern is wrapped in a non-capturing group before it is anchored. That way an
            // alternation is anchored as a whole, and the group numbers an output template refers
            // to stay as the template wrote them. For example, "cat|dog" becomes ^(?:cat|dog)$,
            // which refuses "catfish"; a plain ^cat|dog$ would accept it.
            return new Regex("^(?:" + pattern + ")$", RegexOptions.CultureInvariant, PatternTimeout);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads a number in the given culture - the current one by default - with a sign, a decimal
    /// point and thousands separators allowed; failing that, in the invariant culture with an
    /// exponent allowed instead of thousands separators.
    /// </summary>
    public static double? Number(string text, CultureInfo? culture = null)
    {
        if (double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
            culture ?? CultureInfo.CurrentCulture, out var number))
        {
            return number;
        }

        return double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
            CultureInfo.InvariantCulture, out number) ? number : null;
    }

    /// <summary>
    /// One number as its shortest round-trip rendering, without the exponent a very large limit's
    /// round trip carries - a limit is read back by the writer, not a parser.
    /// </summary>
    private static string Plain(double number)
        => number == Math.Round(number) && Math.Abs(number) < 1e15
            ? ((long)number).ToString(CultureInfo.InvariantCulture)
            : number.ToString("R", CultureInfo.InvariantCulture).ToLowerInvariant();

    /// <summary>The label a message should name the answer by: the variable's label, its key otherwise.</summary>
    internal static string Label(TemplateVariable variable)
        => variable.Label.Length == 0 ? variable.Key : variable.Label;

    internal static PlaceholderCheck Accept(string written)
        => new(written, null);

    /// <summary>Refuses an answer, offering the writer's own message when one was set.</summary>
    internal static PlaceholderCheck Refuse(TemplateVariable variable, string message)
        => new(null, new PlaceholderProblem(variable.Key, variable.Validation?.CustomMessage is { Length: > 0 } custom ? custom : message));

    /// <summary>Distinct-ordinal index of placeholders by normalised key - first declaration wins.</summary>
    internal static Dictionary<string, TemplateVariable> ByKey(IEnumerable<TemplateVariable> variables)
    {
        var index = new Dictionary<string, TemplateVariable>(StringComparer.Ordinal);

        foreach (var variable in variables)
        {
            // TryAdd keeps the first declaration and ignores later ones with the same normalised
            // key.
            index.TryAdd(PlaceholderPattern.NormalisedKey(variable.Key), variable);
        }

        return index;
    }

    /// <summary>
    /// Whether text is shaped like a web address: a scheme that opens with a letter and holds
    /// only letters, digits, <c>+</c>, <c>-</c> and <c>.</c>; then either the <c>file</c> scheme,
    /// or <c>//</c> and an authority whose host is not empty. What a scheme means beyond its name
    /// is not judged.
    /// </summary>
    private static bool IsWebAddress(string text)
    {
        // A colon at the very start means an empty scheme, and no colon means no scheme; both are
        // refused.
        var colon = text.IndexOf(':');

        if (colon <= 0 || !char.IsAsciiLetter(text[0]))
        {
            return false;
        }

        var scheme = text[..colon];

        if (!scheme.All(static character => char.IsAsciiLetterOrDigit(character) || character is '+' or '-' or '.'))
        {
            return false;
        }

        // Anything after "file:" is accepted unchecked.
        if (scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var rest = text.AsSpan(colon + 1);

        if (!rest.StartsWith("//", StringComparison.Ordinal))
        {
            return false;
        }

        var authority = rest[2..];

        // The authority ends at the first '/', '?' or '#'.
        if (authority.IndexOfAny('/', '?', '#') is >= 0 and var end)
        {
            authority = authority[..end];
        }

        // Userinfo ends at the last @: the host's own name contains none.
        var last = authority.LastIndexOf('@');
        var host = last < 0 ? authority : authority[(last + 1)..];

        // A bracketed IPv6 host keeps its own colons; past the bracket comes a port.
        if (host is ['[', ..])
        {
            return host.IndexOf(']') > 1;
        }

        // For example, "user@host:8080" leaves "host".
        if (host.LastIndexOf(':') is >= 0 and var port)
        {
            host = host[..port];
        }

        return host.Length > 0;
    }

    /// <summary>Expands a template's substitution syntax against one match.</summary>
    private static string Expand(string template, Match match, Regex regex)
    {
        // A template with no escapes and no group references is returned untouched.
        if (template.AsSpan().IndexOfAny('\\', '$') < 0)
        {
            return template;
        }

        // This is the count of numbered groups besides the whole match, which is group zero.
        var groups = regex.GetGroupNumbers().Length - 1;
        var result = new StringBuilder(template.Length + match.Length);

        for (var index = 0; index < template.Length; index++)
        {
            var character = template[index];

            // A backslash copies the next character literally, and a backslash at the very end is
            // dropped.
            if (character == '\\')
            {
                if (index + 1 < template.Length)
                {
                    result.Append(template[++index]);
                }

                continue;
            }

            // A '$' not followed by a digit is copied as it stands, so "$$1" gives "$" and then
            // group one. A literal '$' before a digit is written "\$".
            if (character != '$' || index + 1 >= template.Length || !MacText.IsAsciiDigit(template[index + 1]))
            {
                result.Append(character);
                continue;
            }

            // $1 to $9, taking a tenth digit when one is there and the group exists: "$10" is
            // group one then zero when the pattern has nine groups, and group ten otherwise.
            var group = template[++index] - '0';

            while (index + 1 < template.Length && MacText.IsAsciiDigit(template[index + 1]) &&
                   group * 10 + (template[index + 1] - '0') <= groups)
            {
                group = group * 10 + (template[++index] - '0');
            }

            // "$0" inserts the whole match. A group that does not exist, or did not take part in
            // the match, inserts nothing. With one group, "$12" gives group one and then a literal
            // "2".
            if (group <= groups && match.Groups[group].Success)
            {
                result.Append(match.Groups[group].Value);
            }
        }

        return result.ToString();
    }
}
