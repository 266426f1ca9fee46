using System.Globalization;

namespace Prefab.Core.Placeholders;

/// <summary>The machine's own region, and the names and flags of regions, from .NET's region data.</summary>
public static class DeviceRegion
{
    /// <summary>The two-letter code of the region the machine is set to; null when it is set to none.</summary>
    public static string? Code
    {
        get
        {
            string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            // The invariant culture's region reads "IV", which names no country.
            return code.Length == 2 && code != "IV" && code.All(char.IsAsciiLetterUpper) ? code : null;
        }
    }

    /// <summary>The region's name as the machine shows it; the code itself when it names none.</summary>
    public static string Name(string region) => Find(region)?.DisplayName ?? region;

    /// <summary>The region's flag, its two letters as regional indicator symbols.</summary>
    public static string Flag(string region) =>
        region.Length == 2 && region.All(char.IsAsciiLetter)
            ? string.Concat(region.ToUpperInvariant().Select(letter => char.ConvertFromUtf32(0x1F1E6 + letter - 'A')))
            : string.Empty;

    /// <summary>Whether a two-letter code names a region .NET knows.</summary>
    public static bool IsKnown(string code) => code.Length == 2 && Find(code) is not null;

    /// <summary>The code of the region with this name, in English, the machine's language or its own; null when none has it.</summary>
    public static string? CodeForName(string name) =>
        Regions.Value.FirstOrDefault(region =>
            string.Equals(region.EnglishName, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(region.DisplayName, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(region.NativeName, name, StringComparison.OrdinalIgnoreCase))?.TwoLetterISORegionName;

    private static RegionInfo? Find(string code)
    {
        try
        {
            return new RegionInfo(code);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    private static readonly Lazy<IReadOnlyList<RegionInfo>> Regions = new(() =>
        CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(culture => { try { return new RegionInfo(culture.Name); } catch (ArgumentException) { return null; } })
            .OfType<RegionInfo>()
            .Where(region => region.TwoLetterISORegionName.Length == 2)
            .DistinctBy(region => region.TwoLetterISORegionName)
            .ToList());
}
