namespace Prefab.Core.Placeholders;

// One number group: the leading digits it applies to
// and the sizes of its digit groups.
public sealed record PhoneGrouping(string Prefix, IReadOnlyList<int> Sizes);

// One country's phone numbering: its region, calling
// code, trunk prefix, allowed number lengths, number groupings and an example
// number.
public sealed record PhoneCountry(string Region, string Code, string? Trunk, int MinLength,
	int MaxLength, IReadOnlyList<PhoneGrouping>? Groups = null, string? Example = null)
{
	// The country name the Device area lists by, read through DeviceRegion.
	public string Name => DeviceRegion.Name(Region);

	// The country's flag for the Device area.
	public string Flag => DeviceRegion.Flag(Region);
}
