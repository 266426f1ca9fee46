using Prefab.Core.Deploy;
using Prefab.Core.Models;

namespace Prefab.App.Structure;

/// <summary>
/// The words and judgements the aliases pane is built from.
///
/// Kept apart from the view for the reason the rest of the structure page's words are: a string
/// makes nothing GUI-dependent.
/// </summary>
public static class AliasWords
{
	/// <summary>What the switch against this is telling you.</summary>
	public const string OnDeploy = "A shortcut with this name, opening what is chosen above. The name can use placeholders - {{client}} Shared, say. A shortcut already there is left alone.";

	/// <summary>Where the alias stands, read from what is recorded about it and what the machine looking at it can see.</summary>
	public static AliasState State(TemplateNode node, Func<string, bool> exists)
	{
		// The order matters: an unchosen target is reported before any Mac check, and a Mac target
		// before the disk is asked.
		if (AliasItems.HasNoAliasTarget(node))
		{
			return AliasState.NothingChosen;
		}
		if (AliasItems.IsMacAlias(node))
		{
			return AliasState.ChosenOnAMac;
		}

		var path = node.AliasTargetPath;
		// The existence test is passed in, so this can be worked out without touching the disk.
		return path is not null && exists(path) ? AliasState.Reachable : AliasState.NotThere;
	}

	/// <summary>The line above the box, or <c>null</c> for where there is nothing to say.</summary>
	/// <remarks>
	/// A nonexistent target is not named as a problem: the shortcut is still made, and Windows
	/// looks for its target again when it is opened.
	///
	/// A Mac target is named even when it happens to exist, because there is no shortcut to make
	/// from it on this platform whatever is on the disk.
	/// </remarks>
	public static string? Warning(AliasState state) => state switch
	{
		AliasState.NothingChosen => "Nothing chosen yet - this alias would stop the template being created.",
		AliasState.ChosenOnAMac =>
			"Chosen on a Mac. No shortcut can be made for it on Windows, so it is skipped when you create here and named in the result. Choose a folder or file on this PC to make one.",
		AliasState.NotThere => "Not there right now. The shortcut is still made - Windows looks for it again when it is opened.",
		_ => null
	};

	/// <summary>What the button reads.</summary>
	public static string ChooseLabel(AliasState state) => state == AliasState.NothingChosen ? "Choose…" : "Change…";

	/// <summary>A path with the home folder folded back to a tilde, so a chosen alias is recognisable at a glance.</summary>
	public static string Shown(string path, string? home = null)
	{
		home ??= Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		// The match ignores case and does not check for a separator boundary, so "C:\Users\Ann2"
		// under home "C:\Users\Ann" shows as "~2". An empty home never folds.
		return home.Length > 0 && path.StartsWith(home, StringComparison.OrdinalIgnoreCase)
			? "~" + path[home.Length..]
			: path;
	}
}
