using System;
using System.Collections.Generic;
using System.Linq;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Placeholders;

/// <summary>
/// The edits the placeholder pane's controls make, kept off the page so the rules each one has
/// to keep can be tested: clearing <c>Options</c> when a choice list stops being one, dropping a
/// Validation entry that asks nothing, storing an address's parts in one fixed order.
/// </summary>
public static class PlaceholderEdits
{
    /// <summary>The order address parts are stored in, so the same parts store the same list any way they were clicked.</summary>
    private static readonly (AddressPart Part, string Word)[] PartWords =
    [
        (AddressPart.Street, "street"),
        (AddressPart.Town, "town"),
        (AddressPart.Postcode, "postcode"),
        (AddressPart.Country, "country"),
    ];

    /// <summary>
    /// The value standing for "a format of my own" in the format picker, so no preset id or
    /// pattern ever passes for a choice it cannot name.
    /// </summary>
    public const string CustomFormat = "custom";

    /// <summary>
    /// Switch a value to another type — <paramref name="stashed"/> is where the options a choice
    /// list left behind wait until the value becomes a choice list again.
    /// </summary>
    public static void SetType(TemplateVariable variable, VariableType type, ref List<string>? stashed)
    {
        if (type == variable.Type) return;

        // The options are stashed before Options is replaced below, so leaving a choice list keeps
        // what it held; an empty list never overwrites an earlier stash.
        if (variable.Type == VariableType.Selection && variable.Options is { Count: > 0 } options)
            stashed = options.ToList();

        // Becoming a choice list again brings back the options it left behind, unless it already holds some.
        variable.Options = type == VariableType.Selection
            ? variable.Options is { Count: > 0 } || stashed is null ? variable.Options : stashed.ToList()
            : null;
        // Type is set last because the Options expression above still reads the old state through
        // variable.Options.
        variable.Type = type;
    }

    // --- one list's pages: the options and the default -----------------------------

    /// <summary>Whether <paramref name="option"/> is this list's default — on a list taking more than one, whether it is among those picked.</summary>
    public static bool IsDefault(TemplateVariable variable, string option) =>
        variable.IsMultiple
            ? PlaceholderOptions.PickedOptions(variable, variable.DefaultValue).Picked.Contains(option)
            : variable.DefaultValue == option;

    /// <summary>
    /// Name <paramref name="option"/> the list's default. On a list that takes more than one it is
    /// added to the picked defaults, or taken off them if it already is one, and the defaults are
    /// joined back in the list's own order.
    /// </summary>
    public static void ToggleDefault(TemplateVariable variable, string option)
    {
        if (!variable.IsMultiple)
        {
            variable.DefaultValue = option;
            return;
        }

        // The picked defaults are read before the toggle, so removing a name that is already
        // picked takes it off rather than adding it twice.
        var picked = PlaceholderOptions.PickedOptions(variable, variable.DefaultValue).Picked.ToList();
        if (!picked.Remove(option)) picked.Add(option);
        // Joining in the list's own order makes picking "b" then "a" store the same default as
        // picking "a" then "b"; a picked name no longer on the list is dropped here.
        variable.DefaultValue = PlaceholderOptions.JoinedOptions(variable, (variable.Options ?? []).Where(picked.Contains));
    }

    /// <summary>
    /// Add a typed name to a type's list, refusing an empty line or one already written there.
    /// </summary>
    public static bool AddOption(TemplateVariable variable, string typed)
    {
        var name = typed.Trim();
        // The check is against the trimmed name, so " red " is refused when "red" is already on
        // the list.
        if (name.Length == 0 || (variable.Options ?? []).Contains(name)) return false;
        // A new list is assigned rather than added to, so a null Options becomes a one-item list.
        variable.Options = variable.Options is { } options ? [.. options, name] : [name];
        return true;
    }

    /// <summary>
    /// Take the name off the list, and off the default naming it — on a list that takes more than
    /// one only that name leaves the default (<see cref="IsDefault"/>), otherwise the default is emptied.
    /// </summary>
    public static void RemoveOption(TemplateVariable variable, int index)
    {
        // An index off the list, or a list that is null, leaves everything untouched.
        if (variable.Options is not { } options || index < 0 || index >= options.Count) return;

        var name = options[index];
        // The default is cleared while the name is still on the list, because ToggleDefault
        // rejoins the defaults in the list's order and would otherwise lose it.
        if (IsDefault(variable, name))
            if (variable.IsMultiple) ToggleDefault(variable, name);
            else variable.DefaultValue = string.Empty;
        options.RemoveAt(index);
    }

    /// <summary>Move an option <paramref name="by"/> places along the list, where both places are on it.</summary>
    public static void MoveOption(TemplateVariable variable, int index, int by)
    {
        if (variable.Options is not { } options) return;
        var target = index + by;
        // Both ends must be on the list; moving the first option up by one, for example index 0 by
        // -1, does nothing.
        if (index < 0 || index >= options.Count || target < 0 || target >= options.Count) return;
        (options[index], options[target]) = (options[target], options[index]);
    }

    /// <summary>
    /// Turn more than one answer on or off. Turning it off keeps only the first picked default,
    /// so several joined defaults are never stored for a list that takes one.
    /// </summary>
    public static void SetAllowsMultiple(TemplateVariable variable, bool on)
    {
        // The first pick is read while the list still counts as multiple, so a joined default such
        // as "a, b" is split before the setting changes.
        var first = PlaceholderOptions.PickedOptions(variable, variable.DefaultValue).Picked.FirstOrDefault();
        // Off is stored as null rather than false, so an unset list and a switched-off one store
        // the same.
        variable.AllowsMultiple = on ? true : null;
        // With nothing picked the default is left as it was.
        if (!on && first is not null) variable.DefaultValue = first;
    }

    /// <summary>What two answers are joined with — an emptied line stores none.</summary>
    public static void SetSeparator(TemplateVariable variable, string typed) =>
        variable.MultipleSeparator = typed.Length == 0 ? null : typed;

    // --- what the answers mean: type, format, rules --------------------------------

    /// <summary>An answer's date format, kept to no line at all when the line is emptied.</summary>
    public static void SetDateFormat(TemplateVariable variable, string typed) =>
        variable.DateFormat = typed.Length == 0 ? null : typed;

    /// <summary>The phone placeholder's style — what <see cref="PhoneStyles.Parse"/> reads back; none
    /// stored is the international style, as the rules read it.</summary>
    public static PhoneStyle PhoneStyleOf(TemplateVariable variable) =>
        PhoneStyles.Parse(variable.PhoneStyle ?? string.Empty) ?? PhoneStyle.International;

    /// <summary>Write a phone placeholder's style — asking for the international style, the one none
    /// stands for, stores no line at all.</summary>
    public static void SetPhoneStyle(TemplateVariable variable, PhoneStyle style) =>
        variable.PhoneStyle = style == PhoneStyle.International ? null : PhoneStyles.Word(style);

    /// <summary>The region a phone example is shown for — the home region, when the placeholder names none.</summary>
    public static string PhoneExampleRegion(TemplateVariable variable) =>
        variable.PhoneCountry ?? PhoneNumber.HomeRegion;

    // --- one type's pages: the parts, the when, the remembering ---------------------

    /// <summary>The four address parts, in the order they are stored.</summary>
    public static IReadOnlyList<AddressPart> AddressParts { get; } = [.. PartWords.Select(part => part.Part)];

    /// <summary>
    /// Ask one address part, or stop asking it — <c>false</c> when that would leave nothing but
    /// the country asked, which counts the same as asking nothing. What is stored follows the
    /// fixed part order, and the default parts store no list at all.
    /// </summary>
    public static bool SetAddressPart(TemplateVariable variable, AddressPart part, bool on)
    {
        // The asked parts are read as a set, so turning on a part already asked, or off one not
        // asked, changes nothing but the stored form.
        var asked = AddressPlaceholders.AskedAddressParts(variable).ToHashSet();
        if (on) asked.Add(part); else asked.Remove(part);
        // The change is refused before anything is written, so a refused click leaves the stored
        // parts as they were.
        if (!asked.Any(one => one != AddressPart.Country)) return false;

        var stored = PartWords.Where(word => asked.Contains(word.Part)).Select(word => word.Word).ToList();
        // The default parts are put in the same fixed order as the stored list, so SequenceEqual
        // compares like with like.
        var init = PartWords.Where(word => PostalAddress.DefaultParts.Contains(word.Part)).Select(word => word.Word);
        // Asking exactly the default parts is the same as having none chosen, and is not written.
        variable.AddressParts = stored.SequenceEqual(init) ? null : stored;
        return true;
    }

    /// <summary>
    /// Tie this field to the answer another field is given. An empty or unknown key clears the
    /// condition; otherwise it starts with the controller's first option, or "true" for a yes/no
    /// controller, and nothing for any other type.
    /// </summary>
    public static void SetConditionController(TemplateVariable variable, string key, IEnumerable<TemplateVariable> siblings)
    {
        // With two siblings of the same key, the first one in the given order is the controller.
        var controlling = key.Length == 0 ? null : siblings.FirstOrDefault(sibling => sibling.Key == key);
        if (controlling is null)
        {
            variable.ShowWhen = null;
            return;
        }

        // The field shows when its controller is answered with one of these values.
        var values = controlling.Type switch
        {
            VariableType.Selection => (controlling.Options ?? []).Take(1).ToList(),
            VariableType.Toggle => ["true"],
            _ => [],
        };
        variable.ShowWhen = new Condition { Key = key, Values = values };
    }

    /// <summary>Tick or clear one value of the controller's answer.</summary>
    public static void SetConditionValue(TemplateVariable variable, string value, bool on)
    {
        if (variable.ShowWhen is not { } condition) return;
        // Every copy of the value is removed first, so ticking it twice still leaves it in the
        // list once.
        condition.Values.RemoveAll(existing => existing == value);
        if (on) condition.Values.Add(value);
    }

    /// <summary>
    /// Set the controller's one answer the condition waits for.
    /// </summary>
    public static void SetConditionAnswer(TemplateVariable variable, string value)
    {
        // With no condition set, the answer is ignored rather than starting one.
        if (variable.ShowWhen is { } condition) condition.Values = [value];
    }

    /// <summary>Whether an answer is remembered — a missing setting counts as remembered.</summary>
    public static bool Remembers(TemplateVariable variable) => variable.RemembersValue != false;

    /// <summary>Whether an answer is remembered — off, the question is asked afresh every run.</summary>
    public static void SetRemembers(TemplateVariable variable, bool on) =>
        variable.RemembersValue = on ? null : false;

    // --- what the user reads off the pane: the hint, the help, the rules ------------

    /// <summary>What the field says before anything is typed — none, where emptied.</summary>
    public static void SetHint(TemplateVariable variable, string typed) =>
        variable.Placeholder = typed.Length == 0 ? null : typed;

    /// <summary>One answer's help — none, where emptied.</summary>
    public static void SetHelp(TemplateVariable variable, string typed) =>
        variable.HelpText = typed.Length == 0 ? null : typed;

    /// <summary>
    /// Change one answer's validation rules, dropping the whole of Validation where nothing is
    /// left in it.
    /// </summary>
    public static void SetRules(TemplateVariable variable, Action<ValidationRules> change)
    {
        // The rules are changed on a fresh object when there are none, and are only stored if
        // something is left in them.
        var rules = variable.Validation ?? new ValidationRules();
        change(rules);
        // IsEmpty alone is not the test; a custom message, a pattern description or an extra entry
        // still keeps the rules.
        variable.Validation = rules.IsEmpty()
            && string.IsNullOrEmpty(rules.CustomMessage)
            && string.IsNullOrEmpty(rules.PatternDescription)
            && rules.Extra.Count == 0
                ? null
                : rules;
    }

    /// <summary>Text off one rule line — none, where emptied.</summary>
    public static string? Text(string typed) => typed.Length == 0 ? null : typed;

    /// <summary>
    /// One whole number off a rule line — none where it is not one.
    /// </summary>
    public static int? Whole(string typed) =>
        int.TryParse(typed.Trim([' ', '\t']), System.Globalization.NumberStyles.AllowLeadingSign,
            System.Globalization.CultureInfo.InvariantCulture, out var number)
            ? number
            : null;

    /// <summary>
    /// One decimal number off a rule line — none where it is not one, or where it is not finite.
    /// </summary>
    public static double? Decimal(string typed) =>
        double.TryParse(typed.Trim([' ', '\t']), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var number) && double.IsFinite(number)
            ? number
            : null;

    /// <summary>
    /// What a number is shown as on its line, so the displayed value never disagrees with
    /// <see cref="Whole"/> or <see cref="Decimal"/> about what it holds ("R" round-trips it).
    /// </summary>
    public static string Shown(double? number) => number?.ToString("R", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// What a whole number is shown as on its line.
    /// </summary>
    public static string Shown(int? number) => number?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// The preset ruling <paramref name="variable"/>'s format among <see cref="PlaceholderRules.Presets"/>,
    /// <see cref="CustomFormat"/> where no preset asks for the same thing, or empty where there is no pattern.
    /// </summary>
    /// <remarks>
    /// Reads the rules' own lines — a custom format written word for word with a preset's own
    /// pattern and output template still reads as that preset.
    /// </remarks>
    public static string FormatChoice(TemplateVariable variable)
    {
        var pattern = variable.Validation?.Pattern;
        // Without a pattern, a leftover output template alone does not make a format choice.
        if (pattern is not { Length: > 0 }) return string.Empty;

        // A missing output template counts the same as an empty one on both sides of the match.
        var written = variable.Validation!.OutputTemplate ?? string.Empty;
        return PlaceholderRules.Presets.FirstOrDefault(preset =>
            preset.Pattern == pattern && (preset.OutputTemplate ?? string.Empty) == written)?.Id
            ?? CustomFormat;
    }

    /// <summary>
    /// Set the format picker's choice: a preset writes its pattern, description and output
    /// template, an empty choice clears them, and a custom choice keeps a hand-written pattern or
    /// writes a catch-all one where there is none.
    /// </summary>
    public static void SetFormatChoice(TemplateVariable variable, string choice) =>
        SetRules(variable, rules =>
        {
            // A preset id is looked up first, so a preset whose id is the word "custom" would win
            // over the custom choice.
            var preset = PlaceholderRules.Presets.FirstOrDefault(preset => preset.Id == choice);
            if (preset is not null)
            {
                rules.Pattern = preset.Pattern;
                rules.PatternDescription = preset.Description;
                rules.OutputTemplate = preset.OutputTemplate;
            }
            else if (choice.Length == 0)
            {
                // Clearing also drops the description and template, so SetRules can drop
                // Validation entirely when nothing else is set.
                rules.Pattern = null;
                rules.PatternDescription = null;
                rules.OutputTemplate = null;
            }
            else if (string.IsNullOrEmpty(rules.Pattern))
            {
                // A custom choice with no pattern gets one matching any non-empty answer, so
                // FormatChoice reads it back as custom and not as empty.
                rules.Pattern = ".+";
            }
        });
}
