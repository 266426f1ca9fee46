/*
 * Turns free-typed phone text into a dialling code, an optional region and national digits, and
 * renders them back in several styles. Parse takes one of two paths. On the international path it
 * peels the code off the leading digits and looks the country up from it. On the national path the
 * caller's region supplies the code. Both paths then cut the remaining text into digit runs and
 * check the length against the country's limits. Formatted and its helper Grouped lay the digits
 * out with the country's prefix-matched grouping, falling back to the runs as typed, and Example
 * feeds a country's sample number through Parse and then Formatted.
 */
namespace Prefab.Core.Placeholders;

/// <summary>
/// A phone number split into a dialling code, an optional national region and the
/// national digits, with per-country length validation and region-aware grouping.
/// Parsing accepts <c>+CC</c>/<c>00</c> international form, a national trunk prefix and
/// common punctuation; <c>Formatted</c> renders digits, a national style or the
/// international <c>+CC national groups</c> layout.
/// </summary>
public sealed class PhoneNumber
{
    /// <summary>
    /// Characters tolerated besides digits; a plus is accepted anywhere, and each of these later
    /// acts only as a separator between digit runs.
    /// </summary>
    const string Punctuation = " -.()/+";

    /// <summary>
    /// Private, so instances come only from Parse and Example; the arguments are stored as given,
    /// without checks.
    /// </summary>
    PhoneNumber(string code, string region, string nationalNumber, IReadOnlyList<string> typedGroups)
    {
        Code = code;
        Region = region;
        NationalNumber = nationalNumber;
        TypedGroups = typedGroups;
    }

    /// <summary>The international dialling code, without the leading plus.</summary>
    public string Code { get; }

    /// <summary>The national region (ISO 3166), or <c>null</c> when the code matches no known country.</summary>
    public string? Region { get; }

    /// <summary>The national significant digits, without the code or trunk prefix.</summary>
    public string NationalNumber { get; }

    /// <summary>The digit runs as typed, for the typed-groups fallback.</summary>
    public IReadOnlyList<string> TypedGroups { get; }

    /// <summary>The country data for a region, case-insensitively.</summary>
    public static PhoneCountry? CountryFor(string? region)
    {
        if (region == null)
        {
            return null;
        }

        // The table stores upper-case regions, so "gb" and "GB" both find the GB entry; the first
        // entry with that region wins.
        var wanted = region.ToUpperInvariant();
        return Countries.FirstOrDefault(country => country.Region == wanted);
    }

    /// <summary>The home country's region when known, otherwise <c>US</c>.</summary>
    public static string HomeRegion
    {
        get
        {
            // A device region the table knows is returned in its own casing; an unknown or null
            // one falls back to US, the first table entry for code 1.
            var device = DeviceRegion.Code;
            return CountryFor(device) != null ? device! : "US";
        }
    }

    /// <summary>Parses a number, resolving the country from the code when it is written in international form.</summary>
    public static PhoneNumber? Parse(string text, string? region)
    {
        // Removing "(0)" first lets the "+44 (0)20 ..." form drop its optional trunk zero before
        // anything else; text that is only whitespace trims to empty and gives null.
        var cleaned = text.Trim().Replace("(0)", string.Empty, StringComparison.Ordinal);
        if (cleaned.Length == 0)
        {
            return null;
        }

        // A letter or any other symbol rejects the whole text with null rather than being skipped.
        foreach (char character in cleaned)
        {
            if (!MacText.IsAsciiDigit(character) && !Punctuation.Contains(character, StringComparison.Ordinal))
            {
                return null;
            }
        }

        string? code;
        string digits;
        PhoneCountry? country;
        // Both "+" and "00" select the international path, where the region argument plays no
        // part.
        if (cleaned.StartsWith('+') || cleaned.StartsWith("00", StringComparison.Ordinal))
        {
            // Strips the "+" or the two zeros, leaving the code and national part with their
            // separators.
            digits = cleaned.Substring(cleaned[0] == '+' ? 1 : 2);
            var all = MacText.Digits(digits);
            string? split = null;
            // Tries the code as one, two, then three digits: one digit only for 1 or 7, two only
            // when listed in ShortCodes, otherwise three. For "+353 85..." the prefixes "3" and
            // "35" are rejected, so the code is "353"; for "+44 20..." it is "44". When there are
            // fewer digits than the length being tried, the shorter prefix is taken as it is.
            for (int length = 1; length <= 3 && split == null; length++)
            {
                var prefix = all.Substring(0, Math.Min(length, all.Length));
                var known = prefix.Length switch
                {
                    1 => prefix == "1" || prefix == "7",
                    2 => ShortCodes.Contains(prefix),
                    _ => true,
                };
                if (known)
                {
                    split = prefix;
                }
            }
            if (split == null)
            {
                return null;
            }
            code = split;

            // Drop that many digits irrespective of any separators left between them.
            var toDrop = code.Length;
            // Separators are kept so the typed runs survive: "44 (20) 7946 0018" becomes " (20)
            // 7946 0018".
            var stripped = new System.Text.StringBuilder(digits.Length);
            foreach (char character in digits)
            {
                if (toDrop > 0 && MacText.IsAsciiDigit(character))
                {
                    toDrop--;
                }
                else
                {
                    stripped.Append(character);
                }
            }
            digits = stripped.ToString();

            // A code shared by several entries prefers the home region, then the first listed, so
            // code 1 resolves to CA only when the home region is CA. A code with no entry, such as
            // 7, leaves country null and Region null.
            var device = HomeRegion;
            country = Countries.FirstOrDefault(candidate => candidate.Code == code && candidate.Region == device)
                ?? Countries.FirstOrDefault(candidate => candidate.Code == code);

            // A trunk-prefixed international number, written with the country's own trunk.
            if (country?.Trunk is { } trunk)
            {
                // Leading separators are skipped before testing the trunk, so "+44 020 7946 0018"
                // loses its 0 and keeps "20 7946 0018". Without a trunk match the digits keep
                // their leading separators, which the run splitter below ignores.
                var afterFirst = FromFirstDigit(digits);
                if (afterFirst.StartsWith(trunk, StringComparison.Ordinal))
                {
                    digits = afterFirst.Substring(trunk.Length);
                }
            }
        }
        else
        {
            // The national path needs a known region; without one there is no code to attach, so
            // the text is rejected.
            var resolved = CountryFor(region);
            if (resolved == null)
            {
                return null;
            }
            country = resolved;
            code = resolved.Code;
            digits = FromFirstDigit(cleaned);
            var trunk = resolved.Trunk;
            if (trunk != null && digits.StartsWith(trunk, StringComparison.Ordinal))
            {
                digits = digits.Substring(trunk.Length);
            }
            else if (resolved.Code == "1" && MacText.Digits(digits).Length == 11 && digits.StartsWith('1'))
            {
                // For code 1, an eleven-digit entry starting with 1 carries a leading 1 before the
                // ten national digits: "1 (201) 555-0123" becomes " (201) 555-0123".
                digits = digits.Substring(1);
            }
        }

        // Splits at every non-digit, so " (201) 555-0123" gives 201, 555 and 0123; consecutive
        // separators never produce empty runs.
        var groups = new List<string>();
        var current = new System.Text.StringBuilder();
        foreach (char character in digits)
        {
            if (MacText.IsAsciiDigit(character))
            {
                current.Append(character);
            }
            else if (current.Length > 0)
            {
                groups.Add(current.ToString());
                current.Clear();
            }
        }
        if (current.Length > 0)
        {
            groups.Add(current.ToString());
        }

        var national = string.Concat(groups);
        int minLength, maxLength;
        // A number whose code has no table entry gets a 4 to 14 digit range.
        if (country != null)
        {
            minLength = country.MinLength;
            maxLength = country.MaxLength;
        }
        else
        {
            minLength = 4;
            maxLength = 14;
        }
        // Besides the country's range, the code and the national digits may total at most 15, the
        // E.164 limit. For example, GB 2079460018 has 10 digits, inside 9 to 10, and 2 + 10 = 12
        // passes.
        if (national.Length < minLength || national.Length > maxLength || code.Length + national.Length > 15)
        {
            return null;
        }
        // TypedGroups keeps the runs for formatting when no grouping applies.
        return new PhoneNumber(code, country?.Region, national, groups);
    }

    /// <summary>
    /// Returns the text from its first digit on, or an empty string when it has no digit.
    /// </summary>
    private static string FromFirstDigit(string text)
    {
        int index = 0;
        while (index < text.Length && !MacText.IsAsciiDigit(text[index]))
        {
            index++;
        }
        return text.Substring(index);
    }

    /// <summary>The number rendered in a given style.</summary>
    public string Formatted(PhoneStyle style)
    {
        // A null Region gives a null country, so grouping falls back to the typed runs and no
        // trunk is printed.
        var country = CountryFor(Region);
        switch (style)
        {
            case PhoneStyle.Digits:
                // Digits style has no separators, e.g. +442079460018.
                return "+" + Code + NationalNumber;
            case PhoneStyle.International:
                // North American numbers join their groups with hyphens, e.g. +1 201-555-0123.
                if (Code == "1")
                {
                    return "+1 " + string.Join('-', Grouped(country));
                }
                return "+" + Code + " " + string.Join(' ', Grouped(country));
            case PhoneStyle.National:
                if (Code == "1")
                {
                    var groups = Grouped(country);
                    // The bracketed area form needs exactly three groups; any other count of
                    // groups is joined with spaces.
                    return groups.Count == 3
                        ? $"({groups[0]}) {groups[1]}-{groups[2]}"
                        : string.Join(' ', groups);
                }
                // National style for any other code falls through to the shared trunk rendering
                // below, as does any other style value.
                break;
        }
        var trunk = country?.Trunk ?? string.Empty;
        // A single-character trunk is prefixed directly, giving 020 7946 0018, while a longer one
        // such as HU's 06 is set off by a space; with no trunk only the groups are printed.
        return (trunk.Length > 1 ? trunk + " " : trunk) + string.Join(' ', Grouped(country));
    }

    IReadOnlyList<string> Grouped(PhoneCountry? country)
    {
        // The first grouping whose prefix starts the national number wins. An empty prefix matches
        // anything, so it acts as the catch-all and has to come last in a country's list.
        var grouping = country?.Groups?.FirstOrDefault(
            candidate => NationalNumber.StartsWith(candidate.Prefix, StringComparison.Ordinal));
        if (grouping == null)
        {
            // With no grouping, the typed runs are reused only if they spell exactly the stored
            // digits; otherwise the number stays one block.
            return TypedGroups.Count > 0 && string.Concat(TypedGroups) == NationalNumber
                ? TypedGroups
                : new[] { NationalNumber };
        }
        var result = new List<string>();
        var remaining = NationalNumber;
        // Stops early once the digits run out, so a short number yields fewer groups. GB
        // 7700900123 with sizes 4 and 6 gives 7700 and 900123; IE 123456789 with sizes 1, 3 and 4
        // gives 1, 234 and 56789, because the last width grows.
        for (int index = 0; index < grouping.Sizes.Count && remaining.Length > 0; index++)
        {
            // A pinned shape takes its widths, the last one open to every remaining digit.
            var width = index == grouping.Sizes.Count - 1
                ? remaining.Length
                : Math.Min(grouping.Sizes[index], remaining.Length);
            result.Add(remaining.Substring(0, width));
            remaining = remaining.Substring(width);
        }
        return result;
    }

    /// <summary>An example number for a region, in a given style.</summary>
    public static string? Example(PhoneStyle style, string? region)
    {
        var country = CountryFor(region);
        // Unknown regions and regions without a sample number give null.
        if (country is not { Example: { } example })
        {
            return null;
        }
        // The sample is parsed in international form, which resolves the country from the code and
        // may pick another region sharing it, such as US for CA.
        var parsed = Parse("+" + country.Code + example, region);
        if (parsed == null)
        {
            return null;
        }
        // Rebuilding with the requested region makes the formatting use that country's trunk and
        // groupings even when Parse resolved a different one.
        return new PhoneNumber(parsed.Code, country.Region, parsed.NationalNumber, parsed.TypedGroups)
            .Formatted(style);
    }

    /// <summary>
    /// Two-digit codes that Parse recognises; a leading digit pair not listed here is read as the
    /// start of a three-digit code.
    /// </summary>
    static readonly HashSet<string> ShortCodes = new(StringComparer.Ordinal)
    {
        "1", "7",
        "20", "27", "30", "31", "32", "33", "34", "36", "39",
        "40", "41", "43", "44", "45", "46", "47", "48", "49",
        "51", "52", "53", "54", "55", "56", "57", "58",
        "60", "61", "62", "63", "64", "65", "66",
        "81", "82", "84", "86", "90", "91", "92", "93", "94", "95", "98",
    };

    /// <summary>The countries whose numbers are recognised.</summary>
    public static IReadOnlyList<PhoneCountry> Countries { get; } = new[]
    {
        new PhoneCountry("US", "1", null, 10, 10, new[] { new PhoneGrouping(string.Empty, new[] { 3, 3, 4 }) }, "2015550123"),
        new PhoneCountry("CA", "1", null, 10, 10, new[] { new PhoneGrouping(string.Empty, new[] { 3, 3, 4 }) }, "6135550123"),
        new PhoneCountry(
            "GB", "44", "0", 9, 10,
            new[]
            {
                new PhoneGrouping("7", new[] { 4, 6 }),
                new PhoneGrouping("20", new[] { 2, 4, 4 }),
                new PhoneGrouping("23", new[] { 2, 4, 4 }),
                new PhoneGrouping("24", new[] { 2, 4, 4 }),
                new PhoneGrouping("28", new[] { 2, 4, 4 }),
                new PhoneGrouping("29", new[] { 2, 4, 4 }),
                new PhoneGrouping("11", new[] { 3, 3, 4 }),
                new PhoneGrouping("121", new[] { 3, 3, 4 }),
                new PhoneGrouping("131", new[] { 3, 3, 4 }),
                new PhoneGrouping("141", new[] { 3, 3, 4 }),
                new PhoneGrouping("151", new[] { 3, 3, 4 }),
                new PhoneGrouping("161", new[] { 3, 3, 4 }),
                new PhoneGrouping("171", new[] { 3, 3, 4 }),
                new PhoneGrouping("181", new[] { 3, 3, 4 }),
                new PhoneGrouping("191", new[] { 3, 3, 4 }),
                new PhoneGrouping("3", new[] { 3, 3, 4 }),
                new PhoneGrouping("8", new[] { 3, 3, 4 }),
                new PhoneGrouping("9", new[] { 3, 3, 4 }),
                new PhoneGrouping(string.Empty, new[] { 4, 6 }),
            },
            "7700900123"),
        new PhoneCountry(
            "IE", "353", "0", 7, 9,
            new[]
            {
                new PhoneGrouping("8", new[] { 2, 3, 4 }),
                new PhoneGrouping("1", new[] { 1, 3, 4 }),
                new PhoneGrouping(string.Empty, new[] { 2, 3, 4 }),
            },
            "851234567"),
        new PhoneCountry(
            "AU", "61", "0", 9, 9,
            new[]
            {
                new PhoneGrouping("4", new[] { 3, 3, 3 }),
                new PhoneGrouping(string.Empty, new[] { 1, 4, 4 }),
            },
            "491570006"),
        new PhoneCountry(
            "NZ", "64", "0", 8, 10,
            new[]
            {
                new PhoneGrouping("2", new[] { 2, 3, 4 }),
                new PhoneGrouping(string.Empty, new[] { 1, 3, 4 }),
            },
            "211234567"),
        new PhoneCountry("FR", "33", "0", 9, 9, new[] { new PhoneGrouping(string.Empty, new[] { 1, 2, 2, 2, 2 }) }, "612345678"),
        new PhoneCountry("ES", "34", null, 9, 9, new[] { new PhoneGrouping(string.Empty, new[] { 3, 3, 3 }) }, "612345678"),
        new PhoneCountry("PT", "351", null, 9, 9, new[] { new PhoneGrouping(string.Empty, new[] { 3, 3, 3 }) }, "912345678"),
        new PhoneCountry("CH", "41", "0", 9, 9, new[] { new PhoneGrouping(string.Empty, new[] { 2, 3, 2, 2 }) }, "791234567"),
        new PhoneCountry("NL", "31", "0", 9, 9, new[] { new PhoneGrouping("6", new[] { 1, 8 }) }, "612345678"),
        new PhoneCountry("BE", "32", "0", 8, 9, new[] { new PhoneGrouping("4", new[] { 3, 2, 2, 2 }) }, "470123456"),
        new PhoneCountry(
            "NO", "47", null, 8, 8,
            new[]
            {
                new PhoneGrouping("4", new[] { 3, 2, 3 }),
                new PhoneGrouping("9", new[] { 3, 2, 3 }),
                new PhoneGrouping(string.Empty, new[] { 2, 2, 2, 2 }),
            },
            "41234567"),
        new PhoneCountry("DK", "45", null, 8, 8, new[] { new PhoneGrouping(string.Empty, new[] { 2, 2, 2, 2 }) }, "20123456"),
        new PhoneCountry("PL", "48", null, 9, 9, new[] { new PhoneGrouping(string.Empty, new[] { 3, 3, 3 }) }, "512345678"),
        new PhoneCountry("ZA", "27", "0", 9, 9, new[] { new PhoneGrouping(string.Empty, new[] { 2, 3, 4 }) }, "821234567"),
        new PhoneCountry(
            "IN", "91", "0", 10, 10,
            new[]
            {
                new PhoneGrouping("6", new[] { 5, 5 }),
                new PhoneGrouping("7", new[] { 5, 5 }),
                new PhoneGrouping("8", new[] { 5, 5 }),
                new PhoneGrouping("9", new[] { 5, 5 }),
            },
            "9876543210"),
        new PhoneCountry("SG", "65", null, 8, 8, new[] { new PhoneGrouping(string.Empty, new[] { 4, 4 }) }, "81234567"),
        new PhoneCountry("HK", "852", null, 8, 8, new[] { new PhoneGrouping(string.Empty, new[] { 4, 4 }) }, "51234567"),
        new PhoneCountry("AE", "971", "0", 8, 9, new[] { new PhoneGrouping("5", new[] { 2, 3, 4 }) }, "501234567"),
        new PhoneCountry("CN", "86", "0", 9, 11, new[] { new PhoneGrouping("1", new[] { 3, 4, 4 }) }, "13800138000"),
        new PhoneCountry("DE", "49", "0", 6, 11),
        new PhoneCountry("AT", "43", "0", 4, 13),
        new PhoneCountry("IT", "39", null, 6, 11),
        new PhoneCountry("SE", "46", "0", 6, 10),
        new PhoneCountry("FI", "358", "0", 5, 12),
        new PhoneCountry("IS", "354", null, 7, 9),
        new PhoneCountry("LU", "352", null, 4, 11),
        new PhoneCountry("GR", "30", null, 10, 10),
        new PhoneCountry("CZ", "420", null, 9, 9),
        new PhoneCountry("SK", "421", "0", 9, 9),
        new PhoneCountry("HU", "36", "06", 8, 9),
        new PhoneCountry("RO", "40", "0", 9, 9),
        new PhoneCountry("HR", "385", "0", 8, 9),
        new PhoneCountry("SI", "386", "0", 8, 8),
        new PhoneCountry("BG", "359", "0", 8, 9),
        new PhoneCountry("UA", "380", "0", 9, 9),
        new PhoneCountry("EE", "372", null, 7, 8),
        new PhoneCountry("LV", "371", null, 8, 8),
        new PhoneCountry("CY", "357", null, 8, 8),
        new PhoneCountry("MT", "356", null, 8, 8),
        new PhoneCountry("TR", "90", "0", 10, 10),
        new PhoneCountry("SA", "966", "0", 8, 9),
        new PhoneCountry("QA", "974", null, 7, 8),
        new PhoneCountry("KW", "965", null, 7, 8),
        new PhoneCountry("EG", "20", "0", 8, 10),
        new PhoneCountry("MA", "212", "0", 9, 9),
        new PhoneCountry("NG", "234", "0", 8, 10),
        new PhoneCountry("KE", "254", "0", 9, 9),
        new PhoneCountry("JP", "81", "0", 9, 10),
        new PhoneCountry("KR", "82", "0", 8, 10),
        new PhoneCountry("TW", "886", "0", 8, 9),
        new PhoneCountry("TH", "66", "0", 8, 9),
        new PhoneCountry("MY", "60", "0", 8, 10),
        new PhoneCountry("PH", "63", "0", 8, 10),
        new PhoneCountry("ID", "62", "0", 8, 12),
        new PhoneCountry("VN", "84", "0", 8, 10),
        new PhoneCountry("PK", "92", "0", 9, 10),
        new PhoneCountry("BD", "880", "0", 8, 10),
        new PhoneCountry("MX", "52", null, 10, 10),
        new PhoneCountry("BR", "55", "0", 10, 11),
        new PhoneCountry("AR", "54", "0", 10, 11),
        new PhoneCountry("CL", "56", null, 9, 9),
        new PhoneCountry("CO", "57", null, 8, 10),
        new PhoneCountry("PE", "51", "0", 8, 9),
    };
}
