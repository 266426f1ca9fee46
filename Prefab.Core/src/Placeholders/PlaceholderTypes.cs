using Prefab.Core.Services;

namespace Prefab.Core.Placeholders;

/// <summary>How a phone number is written; International comes first, as the default.</summary>
public enum PhoneStyle { International, National, Digits }

/// <summary>The values Prefab fills in itself; keys in <see cref="BuiltInVariables" />.</summary>
public enum BuiltInVariable { Date, Year, Author, Folder }

/// <summary>The parts an address placeholder can ask for.</summary>
public enum AddressPart { Street, Town, Postcode, Country }

/// <summary>The formats written after a placeholder's colon, e.g. {{name:upper}}.</summary>
public enum ValueTransform { Lower, Upper, Kebab, Snake, Title, Slug }

/// <summary>Where a country puts its town, region and postcode.</summary>
public enum PostalLayout { TownThenPostcode, PostcodeTown, TownPostcode, TownCommaRegionPostcode, TownRegionPostcode }

/// <summary>Where in a node a placeholder is used.</summary>
public enum PlaceholderPlace { Name, Inside, Tag }

/// <summary>One answer checked: the text to write, or the problem with it.</summary>
public sealed record PlaceholderCheck(string? Written, PlaceholderProblem? Problem);

/// <summary>What is wrong with the answer for one placeholder.</summary>
public sealed record PlaceholderProblem(string Key, string Message);

/// <summary>A set of answers readied for use, and the problems of those that could not be.</summary>
public sealed record CheckedValues(IReadOnlyDictionary<string, string> Values, IReadOnlyList<PlaceholderProblem> Problems);

/// <summary>A validation pattern the rule editor offers ready-made.</summary>
public sealed record RulePreset(string Id, string Name, string Pattern, string Description, string? OutputTemplate, string Example, string ExampleOutput);

/// <summary>One piece of an LDML date pattern: a run of one field letter, or literal text.</summary>
/// <param name="Text">The letters of a field as written (e.g. "yyyy"), or the literal text unquoted.</param>
public readonly record struct LdmlToken(bool IsField, char Letter, int Count, string Text);
