using Prefab.Core.Import;
using Prefab.Core.Services;

namespace Prefab.App.Dialogs;

/// <summary>The copy behind the import-summary alerts, apart from the dialog that shows it - the counts and phrases
/// are testable, and this file never names a control.</summary>
public static class ImportSummary {
    /// <summary>The title of the folder alert. Kept separate so a test reads the same words the dialog shows.</summary>
    public const string FolderTitle = "Import Successful";

    /// <summary>How many templates an import produced, not counting the embedded templates that came in with them.
    /// A lone template is named rather than numbered.</summary>
    public static string Title(ImportedArchive archive) {
        // Top-level templates only. For example, 5 templates of which 2 are embedded gives
        // "Imported 3 Templates".
        var dependencies = archive.Templates.Count - archive.DependenciesIncluded;
        // The Count check keeps Templates[0] in range when the subtraction comes to 1.
        return dependencies == 1 && archive.Templates.Count > 0
            ? $"Imported '{archive.Templates[0].Name}'"
            : $"Imported {dependencies} Templates";
    }

    /// <summary>The lines under the title, one per thing that came in or went wrong.</summary>
    public static IReadOnlyList<string> Lines(ImportedArchive archive) {
        var lines = new List<string>();
        if (archive.AssetsInstalled > 0) {
            lines.Add($"{archive.AssetsInstalled} included file{Plural(archive.AssetsInstalled)} added");
        }
        if (archive.DependenciesIncluded > 0) {
            lines.Add($"{archive.DependenciesIncluded} embedded template{Plural(archive.DependenciesIncluded)} included");
        }
        if (archive.GlobalPlaceholdersInstalled > 0) {
            lines.Add($"{archive.GlobalPlaceholdersInstalled} global placeholder{Plural(archive.GlobalPlaceholdersInstalled)} added");
        }
        if (archive.GlobalActionsInstalled > 0) {
            lines.Add($"{archive.GlobalActionsInstalled} global action{Plural(archive.GlobalActionsInstalled)} added");
        }
        // Unreadable files still produce entries, so this line warns that they will be empty.
        if (archive.MissingAssets.Count > 0) {
            lines.Add($"{archive.MissingAssets.Count} file{Plural(archive.MissingAssets.Count)} could not be read - those entries will deploy empty");
        }
        return lines;
    }

    /// <summary>The folder alert's message: what became of the folder, and of anything skipped along the way.</summary>
    public static string FolderMessage(string templateName, ImportStatistics statistics) {
        // The blank line makes MessageDialog show the name and the counts as two paragraphs.
        var message = $"Created template “{templateName}”\n\n" +
                      $"Imported: {statistics.FoldersImported} folders, {statistics.FilesImported} files";
        // The skipped line appears only when something was skipped.
        if (statistics.FoldersSkipped > 0 || statistics.FilesSkipped > 0) {
            message += $"\nSkipped: {statistics.FoldersSkipped} folders, {statistics.FilesSkipped} files";
        }
        return message;
    }

    /// <summary>
    /// Zero reads as plural, as in "0 files".
    /// </summary>
    private static string Plural(int count) => count == 1 ? "" : "s";
}
