using Prefab.Core.Models;
using Prefab.App.DesignSystem;

namespace Prefab.App.Structure;

/// <summary>
/// One row's worth of data, flattened out of the template so the whole tree can be
/// a single <c>ItemsRepeater</c> over a flat list.
/// </summary>
public sealed record FlatNode(TemplateNode Node, int Depth, bool IsExpanded, bool HasChildren)
{
	/// <summary>The node's identity; also the automation ID.</summary>
	public Guid Id => Node.Id;

	/// <summary>Whether this row is a folder (and so can disclose)</summary>
	public bool IsFolder => Node.NodeType == NodeType.Folder;

	/// <summary>Whether to draw a disclosure chevron for this row</summary>
	public bool HasDisclosure => IsFolder && HasChildren;

	/// <summary>The row's parent.</summary>
	public Guid? ParentId { get; init; }

	/// <summary>Position in the set; contributes to <see cref="Signature"/>.</summary>
	public int PositionInSet { get; init; } = 1;

	/// <summary>Total set size; contributes to <see cref="Signature"/>.</summary>
	public int SizeOfSet { get; init; } = 1;

	/// <summary>The actions to run, in order</summary>
	public IReadOnlyList<ActionPill> Pills { get; init; } = [];

	/// <summary>How many actions there are</summary>
	public int ActionCount => Pills.Count;

	/// <summary>Whether the pills are showing</summary>
	public bool PillsShown { get; init; }

	/// <summary>Design points; contributes to <see cref="Signature"/>.</summary>
	public double CardWidth { get; init; } = 240;

	/// <summary>The muted second line; empty for a plain action.</summary>
	public string? Detail { get; init; }

	/// <summary>A note about a broken action; spoken, and carried.</summary>
	public string? Warning { get; init; }

	/// <summary>
	/// The second line: the detail when there is one; for an empty folder "Empty";
	/// for a collapsed folder its count; otherwise <c>null</c>.
	/// </summary>
	public string? Caption
	{
		// Order matters: a detail outranks every folder caption, so a folder with a detail never
		// shows "Empty" or its count.
		get
		{
			if (Detail is not null)
				return Detail;

			if (!IsFolder)
				return null;

			if (!HasChildren)
				return "Empty";

			// An expanded folder needs no count, because its children are visible beneath it.
			// Three children collapsed read "3 items".
			return IsExpanded ? null : Items(Node.Children.Count);
		}
	}

	/// <summary>A folder's effective tags; none for an action.</summary>
	public IReadOnlyList<FolderTag> Tags => IsFolder ? Node.EffectiveTags : [];

	/// <summary>
	/// The row's announcement: what it is, then what it is called.
	/// </summary>
	public string Spoken =>
		$"{NodeKind.Name(Node)}, {PlaceholderHighlight.Spoken(Node.Name)}";

	/// <summary>
	/// The row's automation value: disclosure state, emptiness, detail, action count
	/// and warning.
	/// </summary>
	public string SpokenValue
	{
		get
		{
			var value = new List<string>();

			// Collapsed appends the caption, so a collapsed folder of two reads "collapsed, 2
			// items"; an expanded one says only "expanded".
			if (HasDisclosure)
				value.Add(IsExpanded ? "expanded" : "collapsed, " + Caption);

			// An empty folder has no disclosure, so emptiness is said here instead of through the
			// chevron state.
			if (IsFolder && !HasChildren)
				value.Add("empty");

			if (Detail is not null)
				value.Add(Detail);

			if (ActionCount > 0)
				value.Add(ActionCount == 1 ? "1 action" : $"{ActionCount} actions");

			if (Warning is not null)
				value.Add(Warning);

			// With nothing to report the value is an empty string, not null.
			return string.Join(", ", value);
		}
	}

	/// <summary>
	/// Everything that makes one row read differently from another, for the repeater
	/// to decide whether a pooled container can keep what is in it.
	/// </summary>
	public string Signature
	{
		get
		{
			// Any field that changes what the row draws or speaks must be listed here, or a
			// recycled container keeps stale content.
			Span<object?> part =
			[
				Node.NodeType,
				Node.Name,
				Depth,
				IsExpanded,
				HasChildren,
				Caption,
				Warning,
				CardWidth,
				PillsShown,
				PositionInSet,
				SizeOfSet,
				string.Join("+", Tags.Take(3).Select(tag => (int)tag.Color)),
				string.Join("+", Tags.Select(tag => tag.Name)),
				string.Join("+", Pills.Select(pill => $"{pill.Id}{pill.Name}{pill.Glyph}{pill.IsLinked}{pill.IsEnabled}{pill.IsWatching}{pill.Step}/{pill.StepCount}")),
			];

			// The unit separator keeps neighbouring parts from running together, so "ab"+"c" and
			// "a"+"bc" give different signatures.
			return string.Join("\u001F", part);
		}
	}

	/// <summary>The count of items, in words.</summary>
	public static string Items(int count) => count == 1 ? "1 item" : $"{count} items";
}
