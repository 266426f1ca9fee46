namespace Prefab.App.Structure;

/// <summary>
/// Counts that stick under the editor for a file entry's contents, plus converting between
/// the line endings a box reports and the ones a file records.
/// </summary>
public static class FileText
{
	/// <summary>
	/// Which line ending a file's text records: CR LF when it holds one anywhere, LF otherwise.
	/// </summary>
	public static string NewlineOf(string text) =>
		text.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";

	/// <summary>
	/// What a box's text amounts to as a file's content: every CR LF, lone CR and lone LF
	/// becomes the given line ending.
	/// </summary>
	public static string Read(string boxText, string newline) =>
		boxText.Replace("\r\n", "\n", StringComparison.Ordinal)
			.Replace('\r', '\n')
			.Replace("\n", newline, StringComparison.Ordinal);

	/// <summary>
	/// What a file's box shows when its sheet is built again: the text typed into the last box
	/// while the node still holds what it held when that box was filled, and the node's own text
	/// once something else has changed it.
	/// </summary>
	public static string Kept(string typed, string filled, string current) =>
		current == filled ? typed : current;

	public static string Lines(string text)
	{
		// Splitting on '\n' counts an empty string as 1 line and a trailing newline as an extra
		// line, so "a\n" counts as 2.
		var count = text.Split('\n').Length;
		return $"{count} {(count == 1 ? "line" : "lines")}";
	}

	public static string Characters(string text) =>
		$"{text.Length} {(text.Length == 1 ? "character" : "characters")}";
}
