using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Prefab.Core.Diagnostics;
namespace Prefab.Office;
/// <summary>Reads the readable elements of an Office document without modifying the source file.</summary>
public static class OfficePreview
{
    /// <summary>The number of rows read from each table or worksheet before the overflow is noted.</summary>
    public const int RowLimit = 80;
    /// <summary>Excel's final worksheet row number, used to repair a missing row reference safely.</summary>
    private const int LastRow = 1_048_576;
    /// <summary>Excel's final worksheet column number, beyond which a column reference is treated as missing.</summary>
    private const int LastColumn = 16_384;
    /// <summary>Reads the readable text of a document in reading order.</summary>
    /// <param name="path">The document to read.</param>
    /// <returns>The sections, or an empty list when the document cannot be read.</returns>
    public static IReadOnlyList<PreviewSection> Read(string path)
    {
        // Files this check does not handle yield no sections before any attempt is made to open
        // them as archives.
        if (!new OfficeDocument(string.Empty, null, null, null).Handles(path))
        {
            return [];
        }

        try
        {
            using var zip = ZipFile.OpenRead(path);
            var names = zip.Entries.Select(entry => entry.FullName).ToList();
            var format = OfficeFormat.Detect(names);
            if (format is null)
            {
                return [];
            }
            // One counter serves the whole document, so every section, paragraph and table id is
            // unique within a single read.
            var counter = 0;
            var next = () => ++counter;
            // A format with no matching reader yields no sections.
            return format == OfficeFormat.Word ? Word(zip, names, next)
                : format == OfficeFormat.Presentation ? Presentation(zip, names, next)
                : format == OfficeFormat.Spreadsheet ? Spreadsheet(zip, names, next)
                : [];
        }
        catch (Exception error) when (error is InvalidDataException or IOException or NotSupportedException or UnauthorizedAccessException)
        {
            // Unreadable or damaged archives are logged, and no sections are returned instead of
            // the error.
            PrefabLog.Write($"{Path.GetFileName(path)} could not be read for preview: {error.Message}");
            return [];
        }
    }
    /// <summary>Reads the text of a Word document, one section per story.</summary>
    /// <param name="zip">The open document.</param>
    /// <param name="names">Every part name.</param>
    /// <param name="next">The identifier source.</param>
    private static List<PreviewSection> Word(ZipArchive zip, List<string> names, Func<int> next)
    {
        var sections = new List<PreviewSection>();
        foreach (var part in names.Where(name => OfficeFormat.Word.CarriesText(name)).Order(PartOrder.Instance))
        {
            var root = Parse(zip, part);
            if (root is null)
            {
                continue;
            }
            // Parts without a body element, such as headers and notes, are walked from their root.
            var body = Child(root, "body") ?? root;
            var blocks = new List<PreviewBlock>();
            CollectWordBlocks(body, blocks, next);
            // A story is added only when something readable remains after tidying.
            var tidied = Tidied(blocks);
            if (tidied.Count > 0)
            {
                // The section id is drawn after the blocks, so it is higher than the ids of its
                // contents.
                sections.Add(new PreviewSection(next(), Label(part), tidied));
            }
        }
        return sections;
    }
    /// <summary>Collects the blocks of a Word story in order.</summary>
    /// <param name="element">The story or container.</param>
    /// <param name="blocks">The collected blocks.</param>
    /// <param name="next">The identifier source.</param>
    private static void CollectWordBlocks(XElement element, List<PreviewBlock> blocks, Func<int> next)
    {
        foreach (var child in element.Elements())
        {
            switch (child.Name.LocalName)
            {
                case "p":
                    blocks.Add(new PreviewBlock.Paragraph(WordParagraph(child, next())));
                    break;
                case "tbl":
                    blocks.Add(new PreviewBlock.Table(WordTable(child, next())));
                    break;
                // Content controls, inserted revisions and the notes and comments of their parts are
                // walked through, so the blocks they wrap keep their place in reading order.
                case "sdt":
                case "sdtContent":
                case "ins":
                case "footnote":
                case "endnote":
                case "comment":
                    CollectWordBlocks(child, blocks, next);
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>Reads one Word paragraph with its style and text runs.</summary>
    /// <param name="element">The paragraph.</param>
    /// <param name="id">The paragraph identifier.</param>
    private static PreviewParagraph WordParagraph(XElement element, int id)
    {
        var properties = Child(element, "pPr");
        var style = properties is null ? ParagraphStyle.Default : WordStyle(properties);
        var runs = new List<PreviewRun>();
        CollectWordRuns(element, runs);
        return new PreviewParagraph(id, style, Merged(runs));
    }
    /// <summary>Collects the text runs of a Word paragraph in order.</summary>
    /// <param name="element">The element to search.</param>
    /// <param name="runs">The collected runs.</param>
    private static void CollectWordRuns(XElement element, List<PreviewRun> runs)
    {
        foreach (var child in element.Elements())
        {
            switch (child.Name.LocalName)
            {
                case "r":
                    if (WordRun(child) is { } run)
                    {
                        runs.Add(run);
                    }
                    break;
                // Deleted revision text is left out. Nested tables are left out as well, because
                // they are read as tables in their own right.
                case "del":
                case "pPr":
                case "tbl":
                    break;
                default:
                    CollectWordRuns(child, runs);
                    break;
            }
        }
    }
    /// <summary>Reads one Word run.</summary>
    /// <param name="element">The run.</param>
    private static PreviewRun? WordRun(XElement element)
    {
        var text = new StringBuilder();
        var bold = false;
        var italic = false;
        foreach (var child in element.Elements())
        {
            switch (child.Name.LocalName)
            {
                case "rPr":
                    // A later property element replaces the emphasis found so far.
                    bold = IsOn(child, "b");
                    italic = IsOn(child, "i");
                    break;
                case "t":
                    text.Append(child.Value);
                    break;
                case "tab":
                    text.Append('\t');
                    break;
                case "br" or "cr":
                    text.Append('\n');
                    break;
                case "noBreakHyphen":
                    text.Append('-');
                    break;
                default:
                    break;
            }
        }
        // A run without text yields null, so property-only and empty runs add nothing.
        return text.Length == 0 ? null : new PreviewRun(text.ToString(), bold, italic);
    }
    /// <summary>Works out the paragraph style from its properties.</summary>
    /// <param name="properties">The paragraph properties.</param>
    private static ParagraphStyle WordStyle(XElement properties)
    {
        int? heading = null;
        var list = false;
        var depth = 0;
        foreach (var child in properties.Elements())
        {
            switch (child.Name.LocalName)
            {
                case "pStyle":
                    var value = Attribute(child, "val") ?? string.Empty;
                    // A matching heading style wins over list status when the paragraph's style is
                    // built.
                    if (HeadingLevel(value) is { } found)
                    {
                        heading = found;
                    }
                    // Spaces and case are ignored, so "List Paragraph" and "listparagraph" both
                    // mark a list item.
                    if (value.Replace(" ", string.Empty, StringComparison.Ordinal)
                        .ToLowerInvariant().Contains("listparagraph", StringComparison.Ordinal))
                    {
                        list = true;
                    }
                    break;
                case "numPr":
                    list = true;
                    var levelElement = child.Elements().FirstOrDefault(item => item.Name.LocalName == "ilvl");
                    // The numbering level becomes the list depth. A missing or unreadable level
                    // keeps depth 0.
                    if (levelElement is not null && int.TryParse(Attribute(levelElement, "val"), out var depthValue))
                    {
                        depth = depthValue;
                    }
                    break;
                default:
                    break;
            }
        }
        return heading is { } level ? new ParagraphStyle.Heading(level)
            : list ? new ParagraphStyle.ListItem(depth)
            : ParagraphStyle.Default;
    }
    /// <summary>Works out whether a paragraph style name is a heading, and at what level.</summary>
    /// <param name="name">The style name.</param>
    private static int? HeadingLevel(string name)
    {
        var lower = name.Replace(" ", string.Empty, StringComparison.Ordinal).ToLowerInvariant();
        // Title maps to level 1 and Subtitle to level 2. Other heading names take their digits as
        // the level, clamped to 1 through 6. "Heading 2" gives 2, "heading12" gives 6, and no
        // digits gives 1.
        return lower == "title" ? 1 : lower == "subtitle" ? 2
            : lower.Contains("heading", StringComparison.Ordinal) || lower.Contains("berschrift", StringComparison.Ordinal)
            || lower.Contains("titre", StringComparison.Ordinal)
            ? Math.Clamp(int.TryParse(new string(lower.Where(char.IsDigit).ToArray()), out var level) ? level : 1, 1, 6)
            : null;
    }
    /// <summary>Reads a Word table's cells by paragraph keeping, one cell per field.</summary>
    /// <param name="element">The table.</param>
    /// <param name="id">The table identifier.</param>
    private static PreviewTable WordTable(XElement element, int id)
    {
        var hasHeader = false;
        var properties = Child(element, "tblPr");
        if (properties is not null)
        {
            var look = Child(properties, "tblLook");
            if (look is not null)
            {
                // The table's look setting can mark a header. A row flagged as a repeating header
                // also sets it.
                hasHeader = Attribute(look, "firstRow") == "1";
            }
        }
        var rows = new List<IReadOnlyList<string>>();
        var dropped = 0;
        foreach (var row in Elements(element, "tr"))
        {
            var rowProperties = Child(row, "trPr");
            if (rowProperties is not null && Child(rowProperties, "tblHeader") is not null)
            {
                hasHeader = true;
            }
            var cells = new List<string>();
            foreach (var cell in Elements(row, "tc"))
            {
                var blocks = new List<PreviewBlock>();
                // Cell contents keep only their text, so their blocks take id 0 instead of drawing
                // from the shared counter.
                CollectWordBlocks(cell, blocks, () => 0);
                cells.Add(TextOf(blocks));
                // A cell merged across columns leaves the columns it covers empty, so the cells
                // after it stay under their own columns.
                var span = Child(cell, "tcPr") is { } cellProperties && Child(cellProperties, "gridSpan") is { } gridSpan
                    && int.TryParse(Attribute(gridSpan, "val"), out var spanned) ? spanned : 1;
                for (var covered = 1; covered < span; covered++)
                {
                    cells.Add(string.Empty);
                }
            }
            // Cells are read before the limit check, but rows past RowLimit are only counted.
            if (rows.Count >= RowLimit)
            {
                dropped++;
            }
            else
            {
                rows.Add(cells);
            }
        }
        return new PreviewTable(id, rows, hasHeader, dropped);
    }
    /// <summary>Reads the text of a presentation, one section per slide.</summary>
    private static List<PreviewSection> Presentation(ZipArchive zip, List<string> names, Func<int> next)
    {
        var sections = new List<PreviewSection>();
        foreach (var part in names.Where(name => OfficeFormat.Presentation.CarriesText(name)).Order(PartOrder.Instance))
        {
            var root = Parse(zip, part);
            if (root is null)
            {
                continue;
            }
            var blocks = new List<PreviewBlock>();
            CollectSlideBlocks(root, blocks, next);
            var tidied = Tidied(blocks);
            if (tidied.Count > 0)
            {
                sections.Add(new PreviewSection(next(), Label(part), tidied));
            }
        }
        return sections;
    }
    /// <summary>Collects the paragraphs and tables of a slide in order.</summary>
    private static void CollectSlideBlocks(XElement element, List<PreviewBlock> blocks, Func<int> next)
    {
        foreach (var child in element.Elements())
        {
            switch (child.Name.LocalName)
            {
                case "p":
                    blocks.Add(new PreviewBlock.Paragraph(SlideParagraph(child, next())));
                    break;
                case "tbl":
                    blocks.Add(new PreviewBlock.Table(SlideTable(child, next())));
                    break;
                default:
                    CollectSlideBlocks(child, blocks, next);
                    break;
            }
        }
    }
    /// <summary>Reads one slide paragraph, with its level as nesting depth.</summary>
    private static PreviewParagraph SlideParagraph(XElement element, int id)
    {
        var style = ParagraphStyle.Default;
        var properties = Child(element, "pPr");
        // Level 0 is ordinary text. Only deeper levels become list items.
        if (properties is not null && int.TryParse(Attribute(properties, "lvl"), out var level) && level > 0)
        {
            style = new ParagraphStyle.ListItem(level);
        }
        var runs = new List<PreviewRun>();
        CollectSlideRuns(element, runs);
        return new PreviewParagraph(id, style, Merged(runs));
    }
    /// <summary>Collects the text runs of a slide paragraph in order.</summary>
    private static void CollectSlideRuns(XElement element, List<PreviewRun> runs)
    {
        foreach (var child in element.Elements())
        {
            switch (child.Name.LocalName)
            {
                case "r":
                // Fields are read like runs, so their displayed text, such as a slide number, is
                // kept.
                case "fld":
                    if (SlideRun(child) is { } run)
                    {
                        runs.Add(run);
                    }
                    break;
                case "br":
                    // A line break is its own plain run, so it merges with neighbouring plain
                    // runs.
                    runs.Add(new PreviewRun("\n", false, false));
                    break;
                case "pPr":
                    break;
                default:
                    CollectSlideRuns(child, runs);
                    break;
            }
        }
    }
    /// <summary>Reads one slide run.</summary>
    /// <param name="element">The run.</param>
    private static PreviewRun? SlideRun(XElement element)
    {
        var bold = false;
        var italic = false;
        var properties = Child(element, "rPr");
        if (properties is not null)
        {
            bold = Attribute(properties, "b") == "1";
            italic = Attribute(properties, "i") == "1";
        }
        var text = string.Concat(element.Elements().Where(child => child.Name.LocalName == "t")
            .Select(child => child.Value));
        return text.Length == 0 ? null : new PreviewRun(text, bold, italic);
    }
    /// <summary>Reads one slide table's cells, one cell per field.</summary>
    private static PreviewTable SlideTable(XElement element, int id)
    {
        var properties = Child(element, "tblPr");
        // The slide table's first-row flag sits on the table properties themselves.
        var hasHeader = properties is not null && Attribute(properties, "firstRow") == "1";
        var rows = new List<IReadOnlyList<string>>();
        var dropped = 0;
        foreach (var row in Elements(element, "tr"))
        {
            var cells = new List<string>();
            foreach (var cell in Elements(row, "tc"))
            {
                var runs = new List<PreviewRun>();
                CollectSlideRuns(cell, runs);
                // A slide cell becomes the joined text of its runs, without emphasis.
                cells.Add(string.Concat(Merged(runs).Select(run => run.Text)));
            }
            if (rows.Count >= RowLimit)
            {
                dropped++;
            }
            else
            {
                rows.Add(cells);
            }
        }
        return new PreviewTable(id, rows, hasHeader, dropped);
    }
    /// <summary>Reads the workbook by sheet and returns each cell's displayed value.</summary>
    private static List<PreviewSection> Spreadsheet(ZipArchive zip, List<string> names, Func<int> next)
    {
        var strings = SharedStrings(zip);
        var dateStyles = DateFormattedStyles(zip);
        var sections = new List<PreviewSection>();
        foreach (var sheet in Sheets(zip, names))
        {
            var root = Parse(zip, sheet.Part);
            var data = root is null ? null : Child(root, "sheetData");
            if (data is null)
            {
                continue;
            }
            var rows = new List<List<string>>();
            var droppedRows = 0;
            var width = 0;
            foreach (var row in Elements(data, "row"))
            {
                // Rows past RowLimit are still counted, so the table can report how many were left
                // out.
                if (rows.Count >= RowLimit)
                {
                    droppedRows++;
                    continue;
                }
                var cells = new List<string>();
                foreach (var cell in Elements(row, "c"))
                {
                    // Cells may skip columns. Empty strings fill the gap so each value stays under
                    // its own column. A missing or unreadable reference yields column 0.
                    var index = ColumnIndex(Attribute(cell, "r") ?? string.Empty);
                    while (cells.Count < index)
                    {
                        cells.Add(string.Empty);
                    }
                    cells.Add(ValueOf(cell, strings, dateStyles));
                }
                // Trailing empty cells are dropped, so the sheet's width reflects only columns
                // that hold values.
                while (cells.Count > 0 && cells[^1].Length == 0)
                {
                    cells.RemoveAt(cells.Count - 1);
                }
                width = Math.Max(width, cells.Count);
                rows.Add(cells);
            }
            // Blank rows at the top and bottom are removed before the header check, so the first
            // remaining row is the one tested.
            while (rows.Count > 0 && rows[0].All(cell => cell.Length == 0))
            {
                rows.RemoveAt(0);
            }
            while (rows.Count > 0 && rows[^1].All(cell => cell.Length == 0))
            {
                rows.RemoveAt(rows.Count - 1);
            }
            if (rows.Count == 0)
            {
                continue;
            }
            // A first row with at least two cells, all filled, is taken as the header row.
            var hasHeader = rows[0].Count > 1 && rows[0].All(cell => cell.Length > 0);
            // Every row is padded to the widest row, so all rows have the same length.
            var padded = rows.Select(row => (IReadOnlyList<string>)(row.Concat(Enumerable.Repeat(string.Empty, width - row.Count)).ToList())).ToList();
            // The section id is drawn before the table id, so the section's number is the lower of
            // the two.
            sections.Add(new PreviewSection(next(), sheet.Name, [new PreviewBlock.Table(new PreviewTable(next(), padded, hasHeader, droppedRows))]));
        }
        return sections;
    }
    /// <summary>Reads the sheets in workbook order.</summary>
    private static List<Sheet> Sheets(ZipArchive zip, List<string> names)
    {
        var workbook = Parse(zip, "xl/workbook.xml");
        if (workbook is null)
        {
            return [];
        }
        var sheets = Child(workbook, "sheets");
        if (sheets is null)
        {
            return [];
        }
        var targets = new Dictionary<string, string>(StringComparer.Ordinal);
        var relationships = Parse(zip, "xl/_rels/workbook.xml.rels");
        if (relationships is not null)
        {
            foreach (var relationship in Elements(relationships, "Relationship"))
            {
                var id = Attribute(relationship, "Id");
                var target = Attribute(relationship, "Target");
                if (id is not null && target is not null)
                {
                    // A target starting with a slash is relative to the package root. Other
                    // targets are relative to the xl folder, with parent steps removed.
                    targets[id] = target.StartsWith('/') ? target[1..]
                        : "xl/" + target.Replace("../", string.Empty, StringComparison.Ordinal);
                }
            }
        }
        var result = new List<Sheet>();
        var index = 0;
        foreach (var sheet in Elements(sheets, "sheet"))
        {
            index++;
            var name = Attribute(sheet, "name") ?? $"Sheet {index}";
            var id = Attribute(sheet, "id");
            // When the relationship is missing, the conventional sheetN part for the sheet's
            // position is used instead.
            var part = id is not null && targets.TryGetValue(id, out var target) ? target : $"xl/worksheets/sheet{index}.xml";
            // Sheets whose part does not exist in the package are skipped, so every returned sheet
            // can be opened.
            if (names.Contains(part))
            {
                result.Add(new Sheet(name, part));
            }
        }
        return result;
    }
    /// <summary>Reads the shared strings table.</summary>
    private static List<string> SharedStrings(ZipArchive zip)
    {
        var root = Parse(zip, "xl/sharedStrings.xml");
        if (root is null)
        {
            return [];
        }
        return Elements(root, "si").Select(item =>
        {
            var text = new StringBuilder();
            CollectExcelText(item, text);
            return text.ToString();
        }).ToList();
    }
    /// <summary>Collects the text of an inline string or a shared strings item.</summary>
    private static void CollectExcelText(XElement element, StringBuilder text)
    {
        foreach (var child in element.Elements())
        {
            if (child.Name.LocalName == "t")
            {
                text.Append(child.Value);
            }
            else
            {
                CollectExcelText(child, text);
            }
        }
    }
     /// <summary>Reads one cell's displayed value.</summary>
    /// <param name="cell">The cell.</param>
    /// <param name="strings">The shared strings.</param>
    /// <param name="dateStyles">The styles that show a date.</param>
    private static string ValueOf(XElement cell, List<string> strings, HashSet<int> dateStyles)
    {
        var type = Attribute(cell, "t") ?? "n";
        if (type == "inlineStr")
        {
            var text = new StringBuilder();
            CollectExcelText(cell, text);
            return text.ToString();
        }
        var value = Child(cell, "v");
        if (value is null)
        {
            return string.Empty;
        }
        var raw = value.Value;
        switch (type)
        {
            case "s":
                // A shared-string index that cannot be parsed or is out of range yields an empty
                // cell rather than an exception.
                return int.TryParse(raw, out var index) && index >= 0 && index < strings.Count ? strings[index] : string.Empty;
            case "b":
                return raw == "1" ? "TRUE" : "FALSE";
            case "str":
            case "e":
                return raw;
            default:
                if (int.TryParse(Attribute(cell, "s"), out var style) && dateStyles.Contains(style)
                    && double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial))
                {
                    return ExcelDate(serial);
                }
                return TrimmedNumber(raw);
        }
    }
    /// <summary>Works out which cell styles display a date.</summary>
    /// <param name="zip">The open document.</param>
    private static HashSet<int> DateFormattedStyles(ZipArchive zip)
    {
        var styles = Parse(zip, "xl/styles.xml");
        if (styles is null)
        {
            return [];
        }
        var custom = new Dictionary<int, string>();
        var formats = Child(styles, "numFmts");
        if (formats is not null)
        {
            foreach (var format in Elements(formats, "numFmt"))
            {
                if (int.TryParse(Attribute(format, "numFmtId"), out var id) && Attribute(format, "formatCode") is { } code)
                {
                    custom[id] = code;
                }
            }
        }
       var cells = Child(styles, "cellXfs");
        if (cells is null)
        {
            return [];
        }
        var dates = new HashSet<int>();
        // Styles are referenced by their position in cellXfs, so the counter advances for every
        // xf, including those that are not dates.
        var style = 0;
        foreach (var cell in Elements(cells, "xf"))
        {
            if (int.TryParse(Attribute(cell, "numFmtId"), out var id) && IsDateFormat(id, custom))
            {
                dates.Add(style);
            }
            style++;
        }
        return dates;
    }
    /// <summary>Works out whether a number format displays a date.</summary>
    /// <param name="id">The format identifier.</param>
    /// <param name="custom">The formats the document defines.</param>
    private static bool IsDateFormat(int id, Dictionary<int, string> custom)
    {
        // Built-in format ids 14 to 22 and 45 to 47 display a date or time, so they count as dates
        // without looking up a code.
        if (id is >= 14 and <= 22 || id is 45 or 46 or 47)
        {
            return true;
        }
        if (!custom.TryGetValue(id, out var code))
        {
            return false;
        }
        // Bracketed sections such as colours or locale tags are removed first, so their letters
        // cannot mark a plain number as a date.
        var stripped = Regex.Replace(code, @"\[[^\]]*\]", string.Empty);
        // Quoted literal text is removed too, so a label like "days" does not count. After that,
        // any of y, m, d, h or s marks a date or time.
        var literal = Regex.Replace(stripped, "\"[^\"]*\"", string.Empty).ToLowerInvariant();
        return literal.Any(character => "ymdhs".Contains(character, StringComparison.Ordinal));
    }
    /// <summary>Formats an Excel date serial.</summary>
    /// <param name="serial">The serial.</param>
    private static string ExcelDate(double serial)
    {
        var epoch = new DateTime(1899, 12, 30, 0, 0, 0, DateTimeKind.Utc);
        try
        {
            var date = epoch.AddDays(serial);
            var culture = CultureInfo.CurrentCulture;
            // A serial below 1 has no calendar day, so only the time is shown. A whole serial with
            // no fraction shows only the date.
            var whole = serial >= 1;
            // Epsilon is the smallest positive double, so any non-zero fractional part counts as a
            // time.
            var time = Math.Abs(serial % 1) > double.Epsilon;
            return whole && time ? date.ToString("g", culture)
                : whole ? date.ToString("d", culture) : date.ToString("t", culture);
        }
        catch (ArgumentOutOfRangeException)
        {
            // AddDays throws when the serial falls outside DateTime's range. The number is then
            // shown as stored instead.
            return TrimmedNumber(serial.ToString(CultureInfo.InvariantCulture));
        }
    }
    /// <summary>Trims a numeric value to the shortest faithful spelling.</summary>
    /// <param name="raw">The stored value.</param>
    private static string TrimmedNumber(string raw)
    {
        if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            return raw;
        }
        // Whole values below 1e15 print without a decimal part, so 3.0 becomes "3". The bound
        // keeps the cast to long within range.
        return Math.Abs(number - Math.Round(number)) < double.Epsilon && Math.Abs(number) < 1e15
            ? ((long)Math.Round(number)).ToString(CultureInfo.InvariantCulture) : number.ToString("G", CultureInfo.InvariantCulture);
    }
    /// <summary>Converts a cell reference into a zero based column.</summary>
    /// <param name="reference">The reference, such as <c>AB12</c>.</param>
    private static int ColumnIndex(string reference)
    {
        var index = 0;
        var letters = reference.ToUpperInvariant();
        for (var i = 0; i < letters.Length; i++)
        {
            var letter = letters[i];
            // Reading stops at the first non-letter, so the row digits after the column letters
            // are ignored.
            if (!char.IsAsciiLetterUpper(letter))
            {
                break;
            }
            // Columns are counted in bijective base 26: A is 1, Z is 26, AA is 27, and AB12 gives
            // 28, which becomes index 27.
            index = index * 26 + letter - 'A' + 1;
            // References past the last worksheet column are treated as if they were missing, which
            // also keeps the index from overflowing.
            if (index > LastColumn)
            {
                return 0;
            }
        }
        return Math.Max(0, index - 1);
    }
    /// <summary>Opens one part as an element tree.</summary>
    private static XElement? Parse(ZipArchive zip, string part)
    {
        var entry = zip.GetEntry(part);
        if (entry is null)
        {
            return null;
        }
        try
        {
            using var stream = entry.Open();
            // Whitespace is preserved, so spaces in text elements survive.
            return XDocument.Load(stream, LoadOptions.PreserveWhitespace).Root;
        }
        catch (Exception error) when (error is XmlException or InvalidDataException or IOException)
        {
            PrefabLog.Write($"{part} could not be parsed for preview: {error.Message}");
            return null;
        }
    }
    /// <summary>Finds the first child with a given local name, ignoring other namespaces.</summary>
    private static XElement? Child(XElement element, string name)
    {
        return element.Elements().FirstOrDefault(child => child.Name.LocalName == name);
    }
    /// <summary>Finds every child with a given local name, ignoring other namespaces.</summary>
    private static IEnumerable<XElement> Elements(XElement element, string name)
    {
        return element.Elements().Where(child => child.Name.LocalName == name);
    }
    /// <summary>Reads an attribute by its local name, ignoring namespaces.</summary>
    private static string? Attribute(XElement element, string name)
    {
        return element.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == name)?.Value;
    }
    /// <summary>Works out whether a toggle element such as <c>b</c> switches something on.</summary>
    /// <param name="properties">The run's properties.</param>
    /// <param name="name">The toggle's name.</param>
    private static bool IsOn(XElement properties, string name)
    {
        var element = Child(properties, name);
        if (element is null)
        {
            return false;
        }
        var value = Attribute(element, "val");
        // A toggle with no value is on. Only 0, false or off, in any case, switch it off.
        return value is null || (value.ToLowerInvariant() != "0" && value.ToLowerInvariant() != "false"
            && value.ToLowerInvariant() != "off");
    }
    /// <summary>Merges adjacent runs that share the same emphasis.</summary>
    private static List<PreviewRun> Merged(List<PreviewRun> runs)
    {
        var merged = new List<PreviewRun>();
        foreach (var run in runs)
        {
            // Adjacent runs with equal bold and italic are joined, so "Hel" and "lo" in the same
            // emphasis become one run.
            if (merged.Count > 0 && merged[^1].IsBold == run.IsBold && merged[^1].IsItalic == run.IsItalic)
            {
                merged[^1] = merged[^1] with { Text = merged[^1].Text + run.Text };
            }
            else
            {
                merged.Add(run);
            }
        }
        return merged;
    }
    /// <summary>Keeps the blocks readable: empties dropped, single cell tables unwrapped.</summary>
    /// <param name="blocks">The collected blocks.</param>
    private static List<PreviewBlock> Tidied(List<PreviewBlock> blocks)
    {
        var tidied = new List<PreviewBlock>();
        foreach (var block in blocks)
        {
            switch (block)
            {
                case PreviewBlock.Paragraph paragraph:
                    if (!paragraph.Value.IsEmpty)
                    {
                        tidied.Add(block);
                    }
                    break;
                case PreviewBlock.Table { Value: var table }:
                    var compacted = Compacted(table);
                    // A table whose cells are all blank is dropped entirely.
                    var remaining = compacted.Rows.SelectMany(row => row).Where(cell => !IsBlank(cell)).ToList();
                    if (remaining.Count == 0)
                    {
                        break;
                    }
                    // A table that reduces to a single cell is shown as a plain paragraph and
                    // keeps the table's id.
                    if (compacted.Rows.Count == 1 && compacted.Rows[0].Count == 1)
                    {
                        tidied.Add(new PreviewBlock.Paragraph(new PreviewParagraph(
                            compacted.Id, ParagraphStyle.Default, [new PreviewRun(remaining[0], false, false)])));
                    }
                    else
                    {
                        tidied.Add(new PreviewBlock.Table(compacted));
                    }
                    break;
            }
        }
        return tidied;
    }
    /// <summary>Compacts a read table whose final columns carry neither data nor a heading, positioning only.</summary>
    /// <param name="table">The table as read.</param>
    private static PreviewTable Compacted(PreviewTable table)
    {
        var width = table.Rows.Count == 0 ? 0 : table.Rows.Max(row => row.Count);
        if (width == 0)
        {
            return table;
        }
        // Rows are first padded to the widest row, so the column trimming below sees aligned
        // columns.
        var rows = table.Rows.Select(row => row.Concat(Enumerable.Repeat(string.Empty, width - row.Count)).ToList()).ToList();
        while (rows.Count > 0 && rows[^1].All(IsBlank))
        {
            rows.RemoveAt(rows.Count - 1);
        }
        while (rows.Count > 0 && rows[0].All(IsBlank))
        {
            rows.RemoveAt(0);
        }
        // Trailing columns that are blank in every row are removed, but at least one column always
        // remains.
        while (rows.Count > 0 && rows[0].Count > 1 && rows.All(row => IsBlank(row[^1])))
        {
            foreach (var row in rows)
            {
                row.RemoveAt(row.Count - 1);
            }
        }
        var first = rows.Count > 0 ? rows[0] : [];
        var filled = first.Count(cell => !IsBlank(cell));
        // A header survives only when at least two first-row cells are filled and those are at
        // least half the row. For example, 3 of 5 qualifies, but 2 of 5 does not.
        var heading = table.HasHeaderRow && filled >= 2 && (filled * 2 >= first.Count);
        return table with { Rows = rows.Select(row => (IReadOnlyList<string>)row).ToList(), HasHeaderRow = heading };
    }
    /// <summary>Works out whether a value is nothing but whitespace.</summary>
    /// <param name="value">The value.</param>
    private static bool IsBlank(string value) => value.Trim().Length == 0;
    /// <summary>Joins the text of the blocks with newlines.</summary>
    private static string TextOf(IEnumerable<PreviewBlock> blocks)
    {
        return string.Join('\n', blocks.OfType<PreviewBlock.Paragraph>()
            .Where(block => !block.Value.IsEmpty)
            .Select(block => block.Value.Text));
    }
    /// <summary>Reads the number at the heart of a part name, defaulting to zero.</summary>
    private static int Number(string part)
    {
        // All digits in the part name are joined into one number: "slide12.xml" gives 12, and a
        // name without digits gives 0.
        return int.TryParse(new string(part.Where(char.IsDigit).ToArray()), out var number) ? number : 0;
    }
    /// <summary>Gives a part a short human label when it is not the main document.</summary>
    /// <param name="part">The part name.</param>
    private static string? Label(string part)
    {
        var file = Path.GetFileName(part);
        // A name with no matching label yields null, so its section has no label.
        return part.StartsWith("ppt/slides/", StringComparison.Ordinal) ? $"Slide {Number(file)}"
            : part.StartsWith("ppt/notesSlides/", StringComparison.Ordinal) ? $"Slide {Number(file)} notes"
            : file == "document.xml" ? "Contents"
            : file.StartsWith("header", StringComparison.Ordinal) ? "Header"
            : file.StartsWith("footer", StringComparison.Ordinal) ? "Footer"
            : file == "footnotes.xml" ? "Footnotes"
            : file == "endnotes.xml" ? "Endnotes"
            : file == "comments.xml" ? "Comments"
            : null;
    }
    /// <summary>Reads a generated spreadsheet's first sheet cell by cell, exactly as written, and reports whether it could be read.</summary>
    /// <param name="path">The document to read.</param>
    /// <returns>The rows, or <see langword="null"/> when the document could not be read.</returns>
    public static IReadOnlyList<IReadOnlyList<string>>? FirstSheetRows(string path)
    {
        try
        {
            // Sharing for write and delete lets the workbook be read while another process still
            // has it open.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
            var names = zip.Entries.Select(entry => entry.FullName).ToList();
            if (OfficeFormat.Detect(names) != OfficeFormat.Spreadsheet)
            {
                return null;
            }
            var sheet = Sheets(zip, names).FirstOrDefault();
            if (sheet is null)
            {
                return null;
            }
            var root = Parse(zip, sheet.Part);
            if (root is null)
            {
                return null;
            }
            var data = Child(root, "sheetData");
            if (data is null)
            {
                return null;
            }
            var strings = SharedStrings(zip);
            var dateStyles = DateFormattedStyles(zip);
            var rows = new List<IReadOnlyList<string>>();
            foreach (var row in Elements(data, "row"))
            {
                // The row's r attribute places the row. Rows with a missing number, an unreadable
                // number, or a number past LastRow go straight after the previous row.
                var index = int.TryParse(Attribute(row, "r"), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var rowNumber) && rowNumber <= LastRow
                        ? rowNumber : rows.Count + 1;
                // Skipped row numbers become empty rows, so that list position plus one always
                // equals the sheet row number.
                while (rows.Count < index - 1)
                {
                    rows.Add([]);
                }
                var cells = new List<string>();
                foreach (var cell in Elements(row, "c"))
                {
                    var column = ColumnIndex(Attribute(cell, "r") ?? string.Empty);
                    while (cells.Count < column)
                    {
                        cells.Add(string.Empty);
                    }
                    cells.Add(ValueForReading(cell, strings, dateStyles));
                }
                rows.Add(cells);
            }
            return rows;
        }
        catch (Exception error) when (error is InvalidDataException or IOException or NotSupportedException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"{Path.GetFileName(path)} could not be read as a workbook: {error.Message}");
            return null;
        }
    }
    /// <summary>Reads one cell exactly as written, showing a date as <c>yyyy-mm-dd</c>.</summary>
    /// <param name="cell">The cell.</param>
    /// <param name="strings">The shared strings.</param>
    /// <param name="dateStyles">The styles that show a date.</param>
    private static string ValueForReading(XElement cell, List<string> strings, HashSet<int> dateStyles)
    {
        var type = Attribute(cell, "t") ?? "n";
        // Text, boolean and error cells read the same as in the preview. Only numbers and dates
        // differ.
        if (type is "inlineStr" or "s" or "b" or "str" or "e")
        {
            return ValueOf(cell, strings, dateStyles);
        }
        var value = Child(cell, "v");
        if (value is null)
        {
            return string.Empty;
        }
        var raw = value.Value;
        // A date is recognised only when the cell's style displays a date and the stored value
        // parses as a number.
        if (int.TryParse(Attribute(cell, "s"), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var style)
            && dateStyles.Contains(style) && double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial))
        {
            return IsoDate(serial, raw);
        }
        return MacNumber(raw);
    }
    /// <summary>Turns an Excel date serial into the date it counts when Excel is run internationally, so 44927 becomes 2023-01-01 whatever the local date epoch is.</summary>
    /// <param name="serial">The serial.</param>
    /// <param name="raw">The stored value, kept when no date is faithful, such as outside the date range.</param>
    private static string IsoDate(double serial, string raw)
    {
        // The serial is rounded to the nearest millisecond so that values stored as binary
        // fractions land on the intended minute. For example, 0.5 is 43,200,000 ms, which is
        // 12:00.
        var milliseconds = Math.Floor(serial * 86_400_000 + 0.5);
        // Infinite, NaN and very large serials cannot become a DateTime, so they keep their
        // numeric spelling.
        if (!double.IsFinite(milliseconds) || Math.Abs(milliseconds) > 1e15)
        {
            return MacNumber(raw);
        }
        try
        {
            var date = new DateTime(1899, 12, 30).AddTicks((long)milliseconds * TimeSpan.TicksPerMillisecond);
            // A whole serial prints only the date, as in 2023-01-01. Any fraction adds hours and
            // minutes.
            return date.ToString(serial % 1 == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
        catch (ArgumentOutOfRangeException)
        {
            // AddTicks throws when the result falls before year 1 or after year 9999. The stored
            // number is shown instead.
            return MacNumber(raw);
        }
    }
    /// <summary>Spells a number the way Excel on a Mac writes a general cell, in six significant figures and shortest form.</summary>
    /// <param name="raw">The stored value.</param>
    private static string MacNumber(string raw)
    {
        if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            return raw;
        }
        // Whole values below 1e15 print as plain integers. Everything else goes through the
        // six-significant-figure form.
        if (number == Math.Round(number) && Math.Abs(number) < 1e15)
        {
            return ((long)number).ToString(CultureInfo.InvariantCulture);
        }
        return PercentG(number);
    }
    /// <summary>Formats a number to six significant figures the way printf's %g does, rounding the exact binary value half to even.</summary>
    /// <param name="number">The number.</param>
    private static string PercentG(double number)
    {
        if (double.IsNaN(number))
        {
            return "nan";
        }
        if (double.IsInfinity(number))
        {
            return number > 0 ? "inf" : "-inf";
        }
        if (number == 0)
        {
            return "0";
        }
        // The double is split into its 52-bit fraction and 11-bit exponent, so the exact binary
        // value can be expanded without rounding.
        var bits = BitConverter.DoubleToInt64Bits(Math.Abs(number));
        var exponent = (int)((bits >> 52) & 0x7FF);
        var fraction = bits & 0xFFFFFFFFFFFFFL;
        // Normal numbers carry an implicit leading 1 bit. Subnormals, with exponent 0, do not, and
        // they use the same scale as exponent 1.
        var significand = exponent == 0 ? fraction : fraction | (1L << 52);
        // The value equals significand × 2^shift. The 1075 is the exponent bias of 1023 plus the
        // 52 fraction bits.
        var shift = (exponent == 0 ? 1 : exponent) - 1075;
        var beforeTenths = shift < 0 ? shift : 0;
        // For a negative shift, multiplying by 5^-shift gives value × 10^-shift as an exact
        // integer. Its digits are the exact decimal digits of the value. For example, 0.5 becomes
        // 2^52 × 5^53, which is 5 followed by 52 zeros.
        var exact = shift >= 0
            ? new System.Numerics.BigInteger(significand) << shift
            : new System.Numerics.BigInteger(significand) * System.Numerics.BigInteger.Pow(5, -shift);
        var digits = exact.ToString(CultureInfo.InvariantCulture);
        // The decimal exponent is the digit count less one, moved back by the scaling. For 0.5
        // that is 53 − 1 − 53 = −1, so 5e-1.
        var exponent10 = digits.Length - 1 + beforeTenths;
        string sixDigits;
        if (digits.Length <= 6)
        {
            sixDigits = digits.PadRight(6, '0');
        }
        else
        {
            var head = System.Numerics.BigInteger.Parse(digits[..6], CultureInfo.InvariantCulture);
            var tail = digits[6..];
            // A tail above 5, or 5 followed by any non-zero digit, is more than half and rounds
            // up. An exact half rounds up only when that makes the head even.
            var up = tail[0] > '5' || (tail[0] == '5' && tail[1..].AsSpan().IndexOfAnyExcept('0') >= 0) || (tail[0] == '5' && head.IsEven == false);
            if (up) head += 1;
            sixDigits = head.ToString(CultureInfo.InvariantCulture);
            // Rounding 999999 up gives seven digits. The head is cut back to six, and the exponent
            // grows by one: 9999995 becomes 1.00000e+07.
            if (sixDigits.Length > 6)
            {
                sixDigits = sixDigits[..6];
                exponent10++;
            }
        }
        var sign = number < 0 ? "-" : string.Empty;
        // As in %g, exponents below −4 or at least 6 use scientific form. So 0.0001 stays fixed,
        // while 0.00001 prints as 1e-05.
        if (exponent10 < -4 || exponent10 >= 6)
        {
            var first = sixDigits[..1] + "." + sixDigits[1..];
            // The exponent always has at least two digits, so 1e+07 is written rather than 1e+7.
            return $"{sign}{Shortened(first)}e{(exponent10 < 0 ? '-' : '+')}{Math.Abs(exponent10).ToString("00", CultureInfo.InvariantCulture)}";
        }
        var body = exponent10 >= 0
            ? sixDigits[..(exponent10 + 1)] + "." + sixDigits[(exponent10 + 1)..]
            : "0." + new string('0', -exponent10 - 1) + sixDigits;
        return sign + Shortened(body);
    }
    /// <summary>Removes trailing zeros and a following decimal point, as the general format does.</summary>
    private static string Shortened(string number)
    {
        // The decimal point is trimmed only after the zeros, so "1.50000" becomes "1.5" and
        // "2.00000" becomes "2".
        return number.TrimEnd('0').TrimEnd('.');
    }
    /// <summary>A worksheet in workbook order.</summary>
    /// <param name="Name">The sheet's name.</param>
    /// <param name="Part">The part holding its cells.</param>
    private sealed record Sheet(string Name, string Part);
    /// <summary>Sorts parts in reading order.</summary>
    private sealed class PartOrder : IComparer<string>
    {
        /// <summary>Sorts parts that differ only in their numbers by number, the main document first, and all others ordinally.</summary>
        public int Compare(string? first, string? second)
        {
            if (first is null || second is null)
            {
                return string.CompareOrdinal(first, second);
            }
            var firstStem = new string([.. first.Where(character => !char.IsDigit(character))]);
            var secondStem = new string([.. second.Where(character => !char.IsDigit(character))]);
            // Names that differ only in their digits sort by number, so slide2 comes before
            // slide10.
            if (firstStem == secondStem)
            {
                return Number(first).CompareTo(Number(second));
            }
            // The main document sorts before headers, footers and notes. All remaining parts sort
            // ordinally.
            var firstRoot = first.EndsWith("document.xml", StringComparison.Ordinal) ? 0 : 1;
            var secondRoot = second.EndsWith("document.xml", StringComparison.Ordinal) ? 0 : 1;
            return firstRoot != secondRoot ? firstRoot.CompareTo(secondRoot) : string.CompareOrdinal(first, second);
        }
        /// <summary>The shared instance.</summary>
        internal static PartOrder Instance { get; } = new();
    }
}
