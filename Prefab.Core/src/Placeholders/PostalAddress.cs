using System.Text.RegularExpressions;
using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

/// <summary>
/// A postal address written the way the country writes it.
///
/// It joins the parts as they arrive from a reply back into the lines, the single line and the placeholder values of the whole address, in the
/// postcode order and with the commas of the country it belongs to.
/// </summary>
public sealed class PostalAddress
{
    public string Street { get; set; } = string.Empty;

    public string Street2 { get; set; } = string.Empty;

    public string Town { get; set; } = string.Empty;

    public string Region { get; set; } = string.Empty;

    public string Postcode { get; set; } = string.Empty;

    public string Country { get; set; } = string.Empty;

    public bool IsEmpty =>
        MacText.IsBlank(Street)
        && MacText.IsBlank(Street2)
        && MacText.IsBlank(Town)
        && MacText.IsBlank(Region)
        && MacText.IsBlank(Postcode);

    /// <summary>The country a region code names, or a plain postcode-then-town country for a code that is not known.</summary>
    public static PostalCountry CountryFor(string region)
    {
        // An unknown code keeps its upper-cased form as the region of the fallback country, so it
        // still compares equal on a later lookup.
        var wanted = region.ToUpperInvariant();
        // The fallback has no postcode pattern, so any postcode typed for it is accepted as it
        // stands.
        return Countries.FirstOrDefault(country => country.Region == wanted)
            ?? new PostalCountry(wanted, "Postcode", null, string.Empty, string.Empty, null, null, "Town or city", PostalLayout.PostcodeTown);
    }

    /// <summary>
    /// The device's region when it is one of the known countries, otherwise US.
    /// </summary>
    public static string HomeRegion
    {
        get
        {
            var mine = DeviceRegion.Code;
            // Falling back to US keeps the home region one that CountryFor finds in the list.
            return Countries.Any(country => country.Region == mine) ? mine : "US";
        }
    }

    /// <summary>Checks a typed postcode and puts the usual space back into one that lost it, or returns <c>null</c> when the reply does not fit the shape the country asked for.</summary>
    public static string? WrittenPostcode(string text, string region)
    {
        // One pass of the replace only halves runs of spaces: three spaces become two, not one.
        var compact = MacText.TrimSpaces(text).Replace("  ", " ", StringComparison.Ordinal);
        var country = CountryFor(region);
        // A country with no pattern takes the reply as typed, after trimming.
        if (country.PostcodePattern is not { } pattern)
        {
            return compact;
        }
        // The pattern is anchored whole so a postcode with extra text around it fails instead of
        // matching a part; the two-second timeout bounds a slow match.
        var match = Regex.Match(compact, "^(?:" + pattern + ")$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(2));
        if (!match.Success)
        {
            return null;
        }
        // Optional blocks that did not match are dropped, so a US ZIP of "84058" gives "84058" and
        // not "84058-".
        var groups = Enumerable.Range(1, match.Groups.Count - 1)
            .Select(index => match.Groups[index].Success ? match.Groups[index].Value.ToUpperInvariant() : string.Empty)
            .Where(group => group.Length > 0);
        // For GB, "sw1a1aa" matches as "SW1A" and "1AA" and comes back as "SW1A 1AA"; for LU,
        // "1009" and "L-1009" both come back as "L-1009".
        return country.PostcodePrefix + string.Join(country.PostcodeJoin, groups);
    }

    /// <summary>
    /// Every part that has a value, one labelled line each, in the form <see cref="Read"/> takes back.
    /// </summary>
    public string Encoded()
    {
        // An address with only a country counts as empty and encodes to nothing.
        if (IsEmpty)
        {
            return string.Empty;
        }

        IEnumerable<(string Name, string Value)> parts =
        [
            ("street", Street),
            ("street2", Street2),
            ("town", Town),
            ("region", Region),
            ("postcode", Postcode),
            ("country", Country),
        ];
        // Blank parts are left out, so Read sees only labels it knows and takes the reply back as
        // labelled lines.
        return string.Join("\n", parts.Where(pair => pair.Value.Length > 0).Select(pair => pair.Name + ": " + pair.Value));
    }

    /// <summary>
    /// Reads an address off a reply, which is a list of labelled parts, or free text.
    ///
    /// <para>
    /// Free text becomes the postcode when only the postcode was asked, and the street otherwise. The named parts of the reply are applied after it,
    /// and the default country is used when none was given.
    /// </para>
    /// </summary>
    public static PostalAddress Read(string raw, IReadOnlyDictionary<string, string>? parts, IReadOnlyList<AddressPart> asked, string defaultCountry)
    {
        var address = new PostalAddress();
        var lines = MacText.Lines(raw).Select(MacText.TrimSpaces).Where(line => line.Length > 0).ToList();
        // Labelled form is used only when every non-blank line has a known label, so free text
        // with one colon in it stays free text.
        if (lines.Count > 0 && lines.All(line => line.IndexOf(':') is var at && at >= 0 && Labelled.Contains(MacText.Lower(line[..at]))))
        {
            foreach (var line in lines)
            {
                var at = line.IndexOf(':');
                // Splitting at the first colon keeps any later colons inside the value.
                Set(MacText.Lower(line[..at]), line[(at + 1)..]);
            }
        }
        else if (raw.Trim().Length > 0)
        {
            // Free text on several lines is folded onto one, comma-separated.
            var everything = string.Join(", ", lines);
            if (asked.Count == 1 && asked[0] == AddressPart.Postcode)
            {
                address.Postcode = everything;
            }
            else
            {
                address.Street = everything;
            }
        }

        void Set(string part, string value)
        {
            value = MacText.TrimSpaces(value);
            switch (part)
            {
                case "street":
                    address.Street = value;
                    break;
                case "street2":
                    address.Street2 = value;
                    break;
                case "town":
                    address.Town = value;
                    break;
                case "region":
                    address.Region = value;
                    break;
                case "postcode":
                    address.Postcode = value;
                    break;
                case "country":
                    // A country name or code is stored as its region code when one is found,
                    // otherwise as typed.
                    address.Country = CountryCode(value) ?? value;
                    break;
            }
        }

        // The reply's named parts, in key order, over whatever the text gave.
        foreach (var part in (parts ?? new Dictionary<string, string>()).OrderBy(pair => pair.Key, MacText.ScalarOrder))
        {
            // Blank values are skipped so they never wipe a part the text gave; unknown keys are
            // ignored.
            if (!MacText.IsBlank(part.Value) && Aliases.TryGetValue(MacText.Lower(part.Key), out var canonicalPart))
            {
                Set(canonicalPart, part.Value);
            }
        }

        // The default fills in only when neither the text nor the parts named a country.
        if (address.Country.Length == 0)
        {
            address.Country = defaultCountry;
        }

        return address;
    }

    /// <summary>
    /// The region code a typed country names: UK as GB, a known two-letter code as itself, anything else looked up by its name.
    /// </summary>
    public static string? CountryCode(string text)
    {
        var trimmed = MacText.TrimSpaces(text);
        var upper = trimmed.ToUpperInvariant();
        // UK is mapped by hand before the code lookup, since GB is the region code it goes by.
        if (upper == "UK")
        {
            return "GB";
        }
        // Only a two-letter text is tried as a code, so a longer name goes to the name lookup.
        if (trimmed.Length == 2 && DeviceRegion.IsKnown(upper))
        {
            return upper;
        }
        return DeviceRegion.CodeForName(trimmed);
    }

    /// <summary>The address as the person would write it, line by line, in the layout of its country.</summary>
    public IReadOnlyList<string> Lines(bool includingCountry)
    {
        // An unknown or blank country falls back to the postcode-then-town layout.
        var country = CountryFor(Country);
        var lines = new List<string>
        {
            Street,
            Street2,
        };
        switch (country.Layout)
        {
            case PostalLayout.TownThenPostcode:
                lines.AddRange([Town, Region, Postcode]);
                break;
            case PostalLayout.PostcodeTown:
                lines.Add(Joined(" ", Postcode, Town));
                lines.Add(Region);
                break;
            case PostalLayout.TownPostcode:
                if (Region.Length > 0)
                {
                    // With a region, town and region share a line and the postcode goes on its own
                    // line after them.
                    lines.Add(Town.Length == 0 ? Region : Town + ", " + Region);
                    lines.Add(Postcode);
                }
                else
                {
                    lines.Add(Joined(" ", Town, Postcode));
                }
                break;
            case PostalLayout.TownCommaRegionPostcode:
                // For US, "Provo", "UT" and "84058" give "Provo, UT 84058"; an empty town leaves
                // no leading comma.
                lines.Add(Joined(", ", Town, Joined(" ", Region, Postcode)));
                break;
            case PostalLayout.TownRegionPostcode:
                lines.Add(Joined(" ", Town, Region, Postcode));
                break;
        }
        if (includingCountry)
        {
            lines.Add(country.Name);
        }
        // Empty parts and empty joined lines are dropped, so no blank lines reach the letter.
        return [.. lines.Where(line => line.Length > 0)];
    }

    /// <summary>
    /// Empty pieces are skipped so no separator doubles up or hangs at either end.
    /// </summary>
    private static string Joined(string separator, params string[] pieces) => string.Join(separator, pieces.Where(piece => piece.Length > 0));

    /// <summary>The address lines joined by commas.</summary>
    public string OneLine(bool includingCountry) => string.Join(", ", Lines(includingCountry));

    /// <summary>Every part under <c>key:name</c> for each name a reply may use, the whole address under <c>key:lines</c> and the street under <c>key:line1</c>.</summary>
    public IReadOnlyDictionary<string, string> PartValues(string key, bool includingCountry)
    {
        var parts = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["street"] = Joined(", ", Street, Street2),
            ["street2"] = Street2,
            ["town"] = Town,
            ["region"] = Region,
            ["postcode"] = Postcode,
            ["country"] = CountryFor(Country).Name,
        };
        var values = new Dictionary<string, string>(StringComparer.Ordinal) { [key + ":lines"] = string.Join("\n", Lines(includingCountry)) };
        foreach (var (alias, part) in Aliases)
        {
            // "address" is skipped so it does not overwrite the whole-address value with the
            // street.
            if (alias != "address")
            {
                values[key + ":" + alias] = parts[part];
            }
        }
        // Written last, line1 holds the street alone, not the joined street value it would get
        // from its alias.
        values[key + ":line1"] = Street;
        return values;
    }

    /// <summary>Whether a reply carries an address by its parts as well as a whole.</summary>
    public static bool WasSentAsParts(TemplateVariable variable, IReadOnlyDictionary<string, string> values)
    {
        if (variable.Type != VariableType.Address)
        {
            return false;
        }
        var owner = PlaceholderPattern.NormalisedKey(variable.Key);
        return values.Any(pair =>
        {
            var split = MacText.SplitKey(pair.Key);
            // Only a key with a filter part whose base key normalises to the owner's, and which
            // holds a value, counts.
            return split.Variant is not null && PlaceholderPattern.NormalisedKey(split.GroupKey) == owner && !MacText.IsBlank(pair.Value);
        });
    }

    /// <summary>The parts asked by an address question that names none.</summary>
    public static IReadOnlyList<AddressPart> DefaultParts { get; } = [AddressPart.Street, AddressPart.Town, AddressPart.Postcode];

    internal static IReadOnlyList<(AddressPart Part, string Word)> PartWords { get; } =
    [
        (AddressPart.Street, "street"),
        (AddressPart.Town, "town"),
        (AddressPart.Postcode, "postcode"),
        (AddressPart.Country, "country"),
    ];

    /// <summary>The postcode each country is written with, which is the one place a country differs on its own.</summary>
    /// <remarks>
    /// The pattern has a capture for each block of the code, and is <see langword="null"/> for a country with no postcode.
    /// </remarks>
    public static IReadOnlyList<PostalCountry> Countries { get; } =
    [
        new PostalCountry("GB", "Postcode", @"([A-Z]{1,2}\d[A-Z\d]?) ?(\d[A-Z]{2})", " ", string.Empty, "SW1A 1AA", null, "Town or city", PostalLayout.TownThenPostcode),
        new PostalCountry("IE", "Eircode", @"([AC-FHKNPRTV-Y]\d{2}|D6W) ?([0-9AC-FHKNPRTV-Y]{4})", " ", string.Empty, "D02 X285", null, "Town or city", PostalLayout.TownThenPostcode),
        new PostalCountry("US", "ZIP code", @"(\d{5})(?:-? ?(\d{4}))?", "-", string.Empty, "84058", "State", "City", PostalLayout.TownCommaRegionPostcode),
        new PostalCountry("CA", "Postal code", @"([A-Z]\d[A-Z]) ?(\d[A-Z]\d)", " ", string.Empty, "K1A 0B1", "Province", "City", PostalLayout.TownCommaRegionPostcode),
        new PostalCountry("AU", "Postcode", @"(\d{4})", string.Empty, string.Empty, "2000", "State", "Suburb or town", PostalLayout.TownRegionPostcode),
        new PostalCountry("NZ", "Postcode", @"(\d{4})", string.Empty, string.Empty, "6011", null, "Town or city", PostalLayout.TownPostcode),
        new PostalCountry("ZA", "Postal code", @"(\d{4})", string.Empty, string.Empty, "8001", null, "Town or city", PostalLayout.TownPostcode),
        new PostalCountry("IN", "PIN code", @"(\d{3}) ?(\d{3})", string.Empty, string.Empty, "110001", "State", "City", PostalLayout.TownPostcode),
        new PostalCountry("SG", "Postal code", @"(\d{6})", string.Empty, string.Empty, "018956", null, "Town", PostalLayout.TownPostcode),
        new PostalCountry("CN", "Postal code", @"(\d{6})", string.Empty, string.Empty, "100000", "Province", "City", PostalLayout.TownPostcode),
        new PostalCountry("JP", "Postal code", @"(\d{3})-?(\d{4})", "-", string.Empty, "100-0001", "Prefecture", "City", PostalLayout.PostcodeTown),
        new PostalCountry("DE", "Postleitzahl", @"(\d{5})", string.Empty, string.Empty, "10115", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("FR", "Code postal", @"(\d{5})", string.Empty, string.Empty, "75001", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("ES", "Código postal", @"(\d{5})", string.Empty, string.Empty, "28001", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("IT", "CAP", @"(\d{5})", string.Empty, string.Empty, "00118", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("FI", "Postal code", @"(\d{5})", string.Empty, string.Empty, "00100", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("NL", "Postcode", @"(\d{4}) ?([A-Z]{2})", " ", string.Empty, "1012 AB", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("BE", "Postal code", @"(\d{4})", string.Empty, string.Empty, "1000", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("LU", "Postal code", @"(?:L-)?(\d{4})", string.Empty, "L-", "L-1009", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("CH", "Postal code", @"(\d{4})", string.Empty, string.Empty, "8001", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("AT", "Postal code", @"(\d{4})", string.Empty, string.Empty, "1010", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("DK", "Postal code", @"(\d{4})", string.Empty, string.Empty, "1050", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("NO", "Postnummer", @"(\d{4})", string.Empty, string.Empty, "0150", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("SE", "Postnummer", @"(\d{3}) ?(\d{2})", " ", string.Empty, "111 22", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("PT", "Código postal", @"(\d{4})-?(\d{3})", "-", string.Empty, "1100-148", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("PL", "Kod pocztowy", @"(\d{2})-?(\d{3})", "-", string.Empty, "00-001", null, "Town or city", PostalLayout.PostcodeTown),
        new PostalCountry("BR", "CEP", @"(\d{5})-?(\d{3})", "-", string.Empty, "01310-100", "State", "City", PostalLayout.PostcodeTown),
        new PostalCountry("MX", "Código postal", @"(\d{5})", string.Empty, string.Empty, "06000", "State", "City", PostalLayout.PostcodeTown),
    ];

    // The labels Encoded writes and Read takes back:
    private static readonly string[] Labelled = ["street", "street2", "town", "region", "postcode", "country"];

    /// <summary>What a reply may call the parts of an address, each mapped to the part it names.</summary>
    public static IReadOnlyDictionary<string, string> Aliases { get; } = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["street"] = "street",
        ["address"] = "street",
        ["line1"] = "street",
        ["street2"] = "street2",
        ["line2"] = "street2",
        ["town"] = "town",
        ["city"] = "town",
        ["suburb"] = "town",
        ["region"] = "region",
        ["state"] = "region",
        ["province"] = "region",
        ["county"] = "region",
        ["prefecture"] = "region",
        ["postcode"] = "postcode",
        ["zip"] = "postcode",
        ["zipcode"] = "postcode",
        ["postalcode"] = "postcode",
        ["eircode"] = "postcode",
        ["pincode"] = "postcode",
        ["country"] = "country",
    };
}
