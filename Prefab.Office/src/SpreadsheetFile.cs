using Prefab.Core.Spreadsheets;

namespace Prefab.Office;

/// <summary>
/// Reads one worksheet out of a workbook the caller found in a document set. A data source that
/// makes an Excel file its source reaches the rows here instead of parsing the workbook a second
/// time.
/// </summary>
public static partial class SpreadsheetFile
{
    /// <summary>Extensions <see cref="ReadAsync"/> reads directly.</summary>
    public static IReadOnlyList<string> ReadableExtensions { get; } =
        [".xlsx", ".csv", ".tsv", ".txt"];

    /// <summary>Reads <paramref name="path"/> in full, off the calling thread: every column and
    /// every row, for the caller to reshape. <paramref name="cancellationToken"/> cancels the load
    /// before it starts.</summary>
    public static Task<SpreadsheetRows?> ReadAsync(string path, CancellationToken cancellationToken = default) =>
        Task.Run(() => Read(path), cancellationToken);
}
