/*
 * Builds a minimal docx or xlsx package in memory from plain text. Build chooses the writer by
 * extension, ignoring case, and returns null for anything else. Each writer renders its main XML
 * part from the lines given by Lines, with values passed through EscapedForXml, and then Archive
 * zips that part together with the content-types and relationship parts it generates. ColumnName
 * turns zero-based column positions into cell letters for the workbook.
 */
using System.Text;

namespace Prefab.Office;

/// <summary>
/// Mints a new, minimal Office document from plain text: a Word document
/// with one paragraph per line, or a workbook with one row per line and one
/// cell per tab-separated value.
/// </summary>
public static class OfficeDocumentBuilder
{
    public static IReadOnlySet<string> BuildableExtensions { get; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "docx", "xlsx" };

    /// <summary>
    /// Uses the same extension test as Build, so a true result means Build returns bytes.
    /// </summary>
    public static bool Builds(string fileName)
    {
        return BuildableExtensions.Contains(Path.GetExtension(fileName).TrimStart('.'));
    }

    public static byte[]? Build(string fileName, string text)
    {
        // Lowercased so "Notes.DOCX" builds a Word document.
        return Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant() switch
        {
            "docx" => WordDocument(text),
            "xlsx" => Workbook(text),
            _ => null,
        };
    }

    /// <summary>
    /// Prefixed to every XML part, relationship and content-type parts included.
    /// </summary>
    private const string Declaration = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n";

    private static byte[] WordDocument(string text)
    {
        // A blank line becomes an empty paragraph; other lines get one run marked preserve so
        // leading and trailing spaces survive.
        var paragraphs = string.Concat(
            Lines(text).Select(line => line.Length == 0
                ? "<w:p/>"
                : "<w:p><w:r><w:t xml:space=\"preserve\">"
                    + EscapedForXml(line) + "</w:t></w:r></w:p>"));
        // Empty text gives no lines, yet the body still gets one empty paragraph.
        if (paragraphs.Length == 0)
        {
            paragraphs = "<w:p/>";
        }

        var document = Declaration
            + "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">"
            + "<w:body>" + paragraphs + "<w:sectPr/></w:body></w:document>";
        return Archive(
        [
            ("[Content_Types].xml", ContentTypes(new (string, string)[]
            {
                ("/word/document.xml",
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"),
            })),
            ("_rels/.rels", PackageRelationships("word/document.xml")),
            ("word/document.xml", document),
        ]);
    }

    private static byte[] Workbook(string text)
    {
        var rows = new List<string>();
        var lines = Lines(text);
        for (var index = 0; index < lines.Count; index++)
        {
            // The column position is kept before empty cells are dropped, so "a\t\tc" on the first
            // line gives cells A1 and C1 and leaves B1 out.
            var cells = lines[index].Split('\t')
                .Select((value, column) => (value, column))
                .Where(cell => cell.value.Length > 0)
                .Select(cell => $"<c r=\"{ColumnName(cell.column)}{index + 1}\" t=\"inlineStr\">"
                    + $"<is><t xml:space=\"preserve\">{EscapedForXml(cell.value)}</t></is></c>");
            // Row numbers are one-based; an empty line still gets its row element.
            rows.Add($"<row r=\"{index + 1}\">{string.Concat(cells)}</row>");
        }

        var sheet = Declaration
            + "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">"
            + "<sheetData>" + string.Concat(rows) + "</sheetData></worksheet>";
        var workbook = Declaration
            + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" "
            + "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
            + "<sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>";
        var workbookRels = Declaration
            + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
            + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/"
            + "relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>";
        return Archive(
        [
            ("[Content_Types].xml", ContentTypes(new (string, string)[]
            {
                ("/xl/workbook.xml",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml"),
                ("/xl/worksheets/sheet1.xml",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"),
            })),
            ("_rels/.rels", PackageRelationships("xl/workbook.xml")),
            ("xl/workbook.xml", workbook),
            ("xl/_rels/workbook.xml.rels", workbookRels),
            ("xl/worksheets/sheet1.xml", sheet),
        ]);
    }

    /// <summary>
    /// One Override per listed part; rels and xml parts are covered by the two Default entries.
    /// </summary>
    private static string ContentTypes((string Part, string Type)[] overrides)
    {
        var entries = string.Concat(
            overrides.Select(entry => $"<Override PartName=\"{entry.Part}\" ContentType=\"{entry.Type}\"/>"));
        return Declaration
            + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
            + "<Default Extension=\"rels\" "
            + "ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
            + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
            + entries + "</Types>";
    }

    /// <summary>
    /// Every package gets a single package-level relationship, rId1, pointing at the given main
    /// part.
    /// </summary>
    private static string PackageRelationships(string target)
    {
        return Declaration
            + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
            + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/"
            + "relationships/officeDocument\" Target=\"" + target + "\"/></Relationships>";
    }

    private static byte[] Archive((string Name, string Content)[] parts)
    {
        // 1980-01-01 is the earliest date a ZIP entry time can hold, so entries carry a fixed time
        // rather than the build time.
        var modified = new DateTimeOffset(1980, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var utf8 = new UTF8Encoding(false);
        // leaveOpen keeps the stream usable after the archive is disposed.
        using var stream = new MemoryStream();
        using (var archive = new System.IO.Compression.ZipArchive(
            stream, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (name, content) in parts)
            {
                var entry = archive.CreateEntry(name, System.IO.Compression.CompressionLevel.Optimal);
                entry.LastWriteTime = modified;
                using var entryStream = entry.Open();
                entryStream.Write(utf8.GetBytes(content));
            }
        }

        // Read after the archive's using block ends, so the central directory is already written.
        return stream.ToArray();
    }

    private static List<string> Lines(string text)
    {
        if (text.Length == 0)
        {
            return [];
        }

        // ReplaceLineEndings turns CRLF, CR and the other Unicode line endings into LF before
        // splitting.
        var lines = text.ReplaceLineEndings("\n").Split('\n').ToList();
        // A trailing newline does not add a final empty line: "a\nb\n" gives "a" and "b", and "\n"
        // gives one empty line.
        if (lines.Count > 0 && lines[^1].Length == 0)
        {
            lines.RemoveAt(lines.Count - 1);
        }

        return lines;
    }

    /// <summary>
    /// Bijective base 26 from a zero-based index: 0 gives A, 25 gives Z, 26 gives A then remaining
    /// 0 gives AA, and 27 gives AB.
    /// </summary>
    private static string ColumnName(int index)
    {
        var name = string.Empty;
        var remaining = index;
        do
        {
            name = (char)('A' + remaining % 26) + name;
            remaining = remaining / 26 - 1;
        }
        while (remaining >= 0);
        return name;
    }

    private static string EscapedForXml(string value)
    {
        // Escaping runs first; the filter below then drops control characters, CR and LF included,
        // from the escaped text.
        var escaped = OfficeXml.Escaped(value);
        var output = new StringBuilder(escaped.Length);
        foreach (var character in escaped)
        {
            // Control characters other than tab are not written, as XML 1.0
            // does not admit most of them.
            if (character >= ' ' || character == '\t')
            {
                output.Append(character);
            }
        }

        return output.ToString();
    }
}
