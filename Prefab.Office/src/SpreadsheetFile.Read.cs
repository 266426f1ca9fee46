using Prefab.Core.Diagnostics;
using Prefab.Core.Spreadsheets;

namespace Prefab.Office;

public static partial class SpreadsheetFile
{
    /// <summary>Reads <paramref name="path"/>: an .xlsx by its first sheet, cell by cell, and a
    /// .csv, .tsv or .txt as text. Null when the file cannot be read.</summary>
    public static SpreadsheetRows? Read(string path)
    {
        var extension = Path.GetExtension(path);
        if (extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            return OfficePreview.FirstSheetRows(path) is { } rows ? SpreadsheetRows.From(rows) : null;
        }

        if (!ReadableExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
        {
            return null;
        }

        try
        {
            // Shared as a workbook is, so a table still open in another program can be read.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return SpreadsheetRows.Decode(bytes.GetBuffer().AsSpan(0, (int)bytes.Length));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"{Path.GetFileName(path)} could not be read as a table: {error.Message}");
            return null;
        }
    }
}
