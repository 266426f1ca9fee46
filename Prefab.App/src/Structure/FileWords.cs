using Prefab.Core.Deploy;
using Prefab.Core.Files;
using Prefab.Core.Models;
using Prefab.Office;

namespace Prefab.App.Structure;

/// <summary>
/// Reads a file entry's contents pane, which is mostly about honesty: a file is either
/// taken as it is, or used as text to have its placeholders filled in, and the two are
/// not interchangeable. Everything here is a string or a bool.
/// </summary>
public static class FileWords
{
	/// <summary>The outline glyph words its category the same way the part that builds a template does.</summary>
	public static string CategoryName(FileTypeCategory category) => category switch
	{
		FileTypeCategory.Code => "Code",
		FileTypeCategory.Markup => "Markup",
		FileTypeCategory.Data => "Data",
		FileTypeCategory.Config => "Configuration",
		FileTypeCategory.Document => "Document",
		FileTypeCategory.Image => "Image",
		FileTypeCategory.Media => "Media",
		FileTypeCategory.Archive => "Archive",
		_ => "Other"
	};

	/// <summary>Whether this file has placeholders that get resolved when it is created.</summary>
	/// <remarks>
	/// The check is deliberately on the extension alone; what a document contains is not
	/// looked at.
	/// </remarks>
	public static bool ResolvesPlaceholders(TemplateNode node) =>
		OfficeDocument.HandledExtensions.Contains(Path.GetExtension(node.Name).TrimStart('.'));

	/// <summary>Which Office program a placeholder-resolved file belongs to, from the names those programs are listed under.</summary>
	public static string OfficeApp(FileTypeDefinition type) =>
		type.DisplayName.Split(' ').FirstOrDefault() is { Length: > 0 } app ? app : "an Office";

	/// <summary>The line at the top of the pane.</summary>
	public static string Headline(TemplateNode node, FileTypeDefinition type)
	{
		// Only types whose extension is in the Office handled list get the document headline;
		// everything else is worded by whether its type is editable.
		if (!ResolvesPlaceholders(node))
		{
			return type.IsEditable ? "Editable File" : "Binary File";
		}

		return OfficeApp(type) + " Document";
	}

	/// <summary>What an entry is copied as, for the types here that are never interpreted as text.</summary>
	/// <remarks>
	/// The model's own description of these is too long for a status line, and the status
	/// line is all the title carries.
	/// </remarks>
	public static string CopiedAsItIs(FileTypeDefinition type) => type.ContentMode switch
	{
		FileContentMode.Binary => "Binary file - copied exactly as it is",
		FileContentMode.Structured => "Structured document - copied exactly as it is",
		_ => null
	};

	/// <summary>
	/// One sentence saying what a deployed file will be, the way the notes on the other
	/// entries say what theirs will.
	/// </summary>
	public static string Summary(TemplateNode node, FileTypeDefinition type)
	{
		// Both values are computed up front because every branch below words its sentence from the
		// same app name and placeholder check.
		var app = OfficeApp(type);
		var replaced = ResolvesPlaceholders(node);

		// An attached file always wins over typed content, so this check has to come before the
		// builder and editable checks.
		if (node.HasFileAsset)
		{
			return replaced
				? $"Edited in {app}. Placeholders inside it are filled in when the file is created, and the copy kept here is left as it is."
				: CopiedAsItIs(type) ?? "This file is copied exactly as it is.";
		}

		if (OfficeDocumentBuilder.Builds(node.Name))
		{
			// Only the "excel" identifier gets the row and cell note, because that is the one type
			// whose typed lines are split into cells.
			var per = type.Identifier == "excel" ? " One row per line, one cell per tab." : string.Empty;
			return $"Written in the Content tab, and created as a real {app} document with its placeholders filled in.{per} Attach a file instead to use one you already have.";
		}

		if (replaced)
		{
			// "Excel" is the one app name here that starts with a vowel sound, so it alone takes
			// "an".
			return $"Nothing is attached yet, so this would be created as an empty file. Attach {(app == "Excel" ? "an" : "a")} {app} document and its placeholders are filled in on deploy.";
		}

		return type.IsEditable
			? "Edited in the Content tab. Placeholders inside it are filled in when it's created."
			: CopiedAsItIs(type) ?? "This file is copied exactly as it is.";
	}

	/// <summary>How big this file will be, for the rows that list them.</summary>
	/// <param name="storedSize">The size recorded with the copy when this node does not carry one itself - a node read out of the archive in detail does not.</param>
	public static string Contents(TemplateNode node, long? storedSize = null)
	{
		// An attached asset id means a copied file, so a size is shown only when either the node
		// or the stored record has one; otherwise the row falls back to "Copied file".
		if (node.FileAssetId is { Length: > 0 })
		{
			return (node.FileAssetSize ?? storedSize) is long bytes ? Size(bytes) : "Copied file";
		}

		// Typed content is measured in characters, not bytes, so its figure can differ from the
		// size of the created file.
		return node.FileContent is { Length: > 0 } text ? $"{text.Length} characters" : "Empty file";
	}

	/// <summary>Sizes are shown in the units people use, the way Explorer does.</summary>
	public static string Size(long bytes) => bytes switch
	{
		1 => "1 byte",
		< 1024 => $"{bytes} bytes",
		< 1024 * 1024 => $"{Math.Ceiling(bytes / 1024d):0} KB",
		_ => $"{bytes / (1024d * 1024d):0.#} MB"
	};

	/// <summary>
	/// Whether this file carries the record of where it was imported from - which says
	/// nothing about whether that file can still be read.
	/// </summary>
	public static bool WasImported(TemplateNode node) => node.FileSourcePath is not null;

	/// <summary>
	/// Whether the recorded path can be read at all.
	/// </summary>
	/// <remarks>
	/// What comes out of an archive may have been typed by anyone who made that archive,
	/// so what matters is what the path *is*: a fully qualified path that is not a rooted
	/// POSIX one.
	///
	/// The check is deliberately not <c>File.Exists</c>: that reports a file that is
	/// there but cannot be read as not there. Deciding whether the file is *gone* is
	/// left to reading it.
	/// </remarks>
	public static bool CanRefresh(TemplateNode node)
	{
		var path = node.FileSourcePath;
		// A path starting with '/' is rejected before the qualified check, since a rooted POSIX
		// path can pass as fully qualified without being a Windows location.
		return path is { Length: > 0 } && !path.StartsWith('/') &&
			Path.IsPathFullyQualified(path);
	}

	/// <summary>
	/// The bare name of the recorded location, for the row where it is actually read.
	/// </summary>
	public static string? SourceName(TemplateNode node)
	{
		var path = node.FileSourcePath;
		if (path is not { Length: > 0 })
		{
			return null;
		}

		// Both separators are searched because the recorded path may come from either platform;
		// with neither present, LastIndexOfAny returns -1 and the whole string is kept.
		return path[(path.LastIndexOfAny(['/', '\\']) + 1)..];
	}

	/// <summary>The outcome word for a manual refresh.</summary>
	public static string Refreshed(FileRefreshOutcome outcome, string? sourceName) => outcome switch
	{
		FileRefreshOutcome.Updated => "Updated from " + (sourceName ?? "the original"),
		FileRefreshOutcome.Unchanged => "Already up to date",
		FileRefreshOutcome.Unavailable => "Couldn't read " + (sourceName ?? "the original") + " - it may have moved or been deleted",
		_ => "This file has no original to re-read"
	};

	/// <summary>Renaming changes what the file is called, not what is in it - so when the extension changes, say so.</summary>
	public static string? RenameWarning(TemplateNode node, string newName)
	{
		if (node.NodeType != NodeType.File)
		{
			return null;
		}

		var was = Extension(node.Name);
		var newExtension = Extension(newName);
		// An empty new extension is not warned about, so dropping the extension stays silent.
		if (was == newExtension || newExtension.Length == 0)
		{
			return null;
		}

		var current = FileTypeRegistry.ForFileName(node.Name);
		var after = FileTypeRegistry.ForFileName(newName);
		// Different extensions that map to the same registry type, such as two spellings of one
		// format, raise no warning.
		if (current.Identifier == after.Identifier)
		{
			return null;
		}

		// An attached file keeps its bytes whatever the name says, so it is warned about even when
		// the new type is editable.
		if (node.HasFileAsset)
		{
			return $"The file attached to this entry is {Named(current)}. Renaming it to “.{newExtension}” does not convert it: what gets created is still {Named(current)}, under the new name.";
		}
		// Typed text fits a type that can be built from text or edited as text, so only a rename
		// to any other type is warned about.
		if (OfficeDocumentBuilder.Builds(newName) || after.IsEditable)
		{
			return null;
		}

		return $"This entry holds text. Renaming it to “.{newExtension}” does not turn it into {Named(after)}: what gets created is text, under the new name.";
	}

	public static string Extension(string name) => Path.GetExtension(name).TrimStart('.').ToLowerInvariant();

	/// <summary>"an HTML" / "a PowerShell", from the type's display name.</summary>
	private static string Named(FileTypeDefinition type)
	{
		// The article is chosen from the first letter only, so a name like "HTML" gets "an" but a
		// vowel-sounding consonant start does not; an empty display name gets "a".
		var article = "aeiouAEIOU".Contains(type.DisplayName.FirstOrDefault()) ? "an" : "a";
		return $"{article} {type.DisplayName}";
	}
}
