namespace Prefab.Core.Placeholders;

// The bare word every spelling of a phone_ key accepts, in the order
// PhoneStyle declares them. A word outside this
// list is an error.
public static class PhoneStyles
{
	// Every recognised word.
	public static IReadOnlyList<PhoneStyle> All { get; } =
		[PhoneStyle.International, PhoneStyle.National, PhoneStyle.Digits];

	// The word for a phone_ key, or null for one that is not recognised.
	public static PhoneStyle? Parse(string word) => word switch
	{
		"international" => PhoneStyle.International,
		"national" => PhoneStyle.National,
		"digits" => PhoneStyle.Digits,
		_ => null,
	};

	// The bare word, lower case with no underscores.
	public static string Word(PhoneStyle style) => style switch
	{
		PhoneStyle.International => "international",
		PhoneStyle.National => "national",
		PhoneStyle.Digits => "digits",
		_ => throw new ArgumentOutOfRangeException(nameof(style)),
	};

	// The name the Device area shows for a style.
	public static string Name(PhoneStyle style) => style switch
	{
		PhoneStyle.International => "International",
		PhoneStyle.National => "National",
		PhoneStyle.Digits => "Digits only",
		_ => throw new ArgumentOutOfRangeException(nameof(style)),
	};
}
