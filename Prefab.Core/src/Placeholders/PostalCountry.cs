namespace Prefab.Core.Placeholders;

/// <summary>
/// How a country's postal code relates to its town and region: the order things come in, whether the postcode
/// stands on its own, and what they are called.
/// </summary>
/// <param name="Region">The two-letter region, the same one the place picker offers.</param>
/// <param name="PostcodeName">What the country calls its postcode.</param>
/// <param name="PostcodePattern">The shape a postcode is held to.</param>
/// <param name="PostcodeJoin">What the country writes between a town and its postcode.</param>
/// <param name="PostcodePrefix">The letters set in front of the postcode on an envelope, if any.</param>
/// <param name="PostcodeExample">An example postcode for the country.</param>
/// <param name="RegionName">What the country calls its regions.</param>
/// <param name="TownName">What it calls its towns.</param>
/// <param name="Layout">Whether the postcode follows the town on the same line or stands on one of its own.</param>
public sealed record PostalCountry(
    string Region,
    string PostcodeName,
    string? PostcodePattern,
    string PostcodeJoin,
    string PostcodePrefix,
    string? PostcodeExample,
    string? RegionName,
    string TownName,
    PostalLayout Layout)
{
    /// <summary>Its place's display name, the same one the place picker shows.</summary>
    public string Name => DeviceRegion.Name(Region);

    /// <summary>The country's own flag.</summary>
    public string? Flag => DeviceRegion.Flag(Region);
}
