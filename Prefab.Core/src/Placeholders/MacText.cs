using System.Globalization;
using System.Text;

namespace Prefab.Core.Placeholders;

// Small text helpers shared by the placeholder classes. Nothing outside
// Placeholders/ uses these.
internal static class MacText
{
	// Trims ASCII space and horizontal tab from both ends.
	internal static string TrimSpaces(string text)
	{
		int start = 0;
		int end = text.Length;
		while (start < end && IsSpace(text[start])) start++;
		while (end > start && IsSpace(text[end - 1])) end--;
		// Returns the same instance when nothing was trimmed, avoiding an allocation.
		return start == 0 && end == text.Length ? text : text.Substring(start, end - start);
	}

	// Whole-value absence: null, whitespace, or empty.
	internal static bool IsBlank(string? text) => text == null || TrimSpaces(text).Length == 0;

	/// <summary>
	/// Tab plus Unicode space separators; newlines and other control characters are not spaces, so
	/// Lines must split before trimming.
	/// </summary>
	private static bool IsSpace(char character) =>
		character == '\t' || CharUnicodeInfo.GetUnicodeCategory(character) == UnicodeCategory.SpaceSeparator;

	// The Unicode line terminators.
	internal static bool IsNewline(char character) => character switch
	{
		'\n' or '\u000B' or '\u000C' or '\r' or '\u0085' or '\u2028' or '\u2029' => true,
		_ => false,
	};

	// Splits a value on the newlines above; line terminators are dropped.
	internal static List<string> Lines(string text)
	{
		List<string> lines = new();
		int start = 0;
		for (int index = 0; index < text.Length; index++)
		{
			if (IsNewline(text[index]))
			{
				// "\r\n" counts as two terminators, leaving an empty line between them.
				lines.Add(text.Substring(start, index - start));
				start = index + 1;
			}
		}

		// The text after the last terminator is always added, so "a\n" gives ["a", ""] and an
		// empty string gives one empty line.
		lines.Add(text.Substring(start));
		return lines;
	}

	// Flattening: lines trimmed of spaces and
	// tabs, empty lines dropped, joined with ", ".
	internal static string OnOneLine(string text)
	{
		// Text without any newline is returned untouched, spaces included; only multi-line text is
		// trimmed per line.
		if (!text.Any(IsNewline))
		{
			return text;
		}

		// For example " a \n\n b" becomes "a, b".
		return string.Join(", ", Lines(text).Select(TrimSpaces).Where(line => line.Length > 0));
	}

	// Code point order on the normalised form of each key.
	internal static IComparer<string> ScalarOrder { get; } =
		Comparer<string>.Create(CompareScalars);

	private static int CompareScalars(string left, string right)
	{
		System.Text.StringRuneEnumerator leftScalars = PlaceholderPattern.NormalisedKey(left).EnumerateRunes().GetEnumerator();
		System.Text.StringRuneEnumerator rightScalars = PlaceholderPattern.NormalisedKey(right).EnumerateRunes().GetEnumerator();
		while (true)
		{
			bool leftHas = leftScalars.MoveNext();
			bool rightHas = rightScalars.MoveNext();
			if (!leftHas || !rightHas)
			{
				// When one side runs out, the shorter key sorts first; two exhausted sides compare
				// equal, so a key that is a prefix of another comes before it.
				return leftHas.CompareTo(rightHas);
			}

			// Runes compare by scalar value, so surrogate pairs order above U+FFFF rather than by
			// UTF-16 unit.
			int comparison = leftScalars.Current.Value.CompareTo(rightScalars.Current.Value);
			if (comparison != 0) return comparison;
		}
	}

	// Truncation counts grapheme clusters (C#'s default).
	internal static int CharacterCount(string text) => new StringInfo(text).LengthInTextElements;

	// Splits a placeholder key, after any leading colons, at its next colon into
	// the group key and the variant; an empty or missing variant is null.
	internal static (string GroupKey, string? Variant) SplitKey(string key)
	{
		int variantStart = 0;
		while (variantStart < key.Length && key[variantStart] == ':') variantStart++;
		if (variantStart == key.Length)
		{
			// A value that is all leading colons is returned whole.
			return (key, null);
		}

		int colon = key.IndexOf(':', variantStart);
		if (colon < 0)
		{
			return (key.Substring(variantStart), null);
		}
		string variant = key.Substring(colon + 1);
		// For "::a:b:c" the group is "a" and the variant "b:c"; later colons stay in the variant.
		return (key.Substring(variantStart, colon - variantStart), variant.Length == 0 ? null : variant);
	}

	// Unicode-aware lower-casing for the {T:key} operator.
	internal static string Lower(string text) => text.ToLowerInvariant();

	// The printable ASCII digits 0-9, the only ones a placeholder counts: a digit
	// of any other script is an ordinary letter to it.
	internal static bool IsAsciiDigit(char character) =>
		character is >= '0' and <= '9';

	// Only the ASCII digits of a value, as the phone and colour
	// placeholders count digits.
	internal static string Digits(string text)
	{
		StringBuilder result = new(text.Length);
		foreach (char character in text)
		{
			if (IsAsciiDigit(character)) result.Append(character);
		}

		return result.ToString();
	}
}
