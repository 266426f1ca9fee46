/*
 * Checks Office support in deploys: building .docx and .xlsx files from a file node's text,
 * filling placeholders inside stored Office packages, previewing packages as sections, reading
 * spreadsheets, and creating one folder per spreadsheet row. Test packages are zips of minimal XML
 * parts written by Package, and Texts reads them back, parsing every part so a malformed part
 * fails the test. Deploy fills client with "A & B" and job with "7", so every check also shows
 * that the ampersand stays correct XML.
 */
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Prefab.Core.Assets;
using Prefab.Core.Deploy;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Spreadsheets;
using Prefab.Office;

namespace Prefab.Tests;

public sealed class OfficeTests : IDisposable
{
    /// <summary>
    /// Namespace declarations, spliced into the hand-written XML so that w: and a: prefixed
    /// elements parse.
    /// </summary>
    const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
    const string A = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";

    /// <summary>
    /// Each test instance gets its own temp folder, which Dispose deletes.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("prefab-office-").FullName;
    readonly FileAssetStore _assets;
    readonly VariableResolver _resolver;
    readonly TemplateDeployer _deployer;

    public OfficeTests()
    {
        // Joined as DeployService joins them: an OfficeDocument for the resolver and one for the deployer.
        _assets = new FileAssetStore(Path.Combine(_dir, "assets"));
        _resolver = new VariableResolver("", "", null, _assets, new OfficeDocument(""));
        _deployer = new TemplateDeployer(_resolver, _assets, new OfficeDocument(dateFormat: ""));
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Folders are the default node type; a file node carries either text content or a stored asset
    /// id.
    /// </summary>
    static TemplateNode Node(string name, NodeType type = NodeType.Folder, string? content = null, string? asset = null, params TemplateNode[] children) =>
        new() { Id = Guid.NewGuid(), Name = name, NodeType = type, Children = [.. children], IsExpanded = false, FileContent = content, FileAssetId = asset };

    /// <summary>
    /// Declares client and job with empty defaults, the two keys that the stored packages use.
    /// </summary>
    static Template Template(params TemplateNode[] roots) => new()
    {
        Id = Guid.NewGuid(), Name = "Job", Description = "", Icon = "", RootNodes = [.. roots], PostCreationActions = [], CreatedAt = default, UpdatedAt = default,
        Variables = [new() { Id = Guid.NewGuid(), Key = "client", Label = "Client", DefaultValue = "" }, new() { Id = Guid.NewGuid(), Key = "job", Label = "Job", DefaultValue = "" }],
    };

    async Task<string> Deploy(Template template)
    {
        // Every deploy writes into the same "out" folder and returns the created root, which is
        // the first root node's resolved name.
        var result = await _deployer.DeployAsync(template, Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName,
            new Dictionary<string, string> { ["client"] = "A & B", ["job"] = "7" });
        Assert.True(result.Success, string.Join("; ", result.Reports.Select(report => report.Message)));
        return result.CreatedPath!;
    }

    /// <summary>A package of the given parts, with a content-types part first.</summary>
    string Package(string name, params (string Part, string Xml)[] parts)
    {
        var path = Path.Combine(_dir, name);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // The content-types part is always written first, ahead of the caller's parts.
        foreach (var (part, xml) in parts.Prepend(("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>")))
        {
            // Each entry's writer is disposed before the next entry is created, because a zip
            // opened for creating allows only one entry stream open at a time.
            using var writer = new StreamWriter(zip.CreateEntry(part).Open());
            writer.Write(xml);
        }
        return path;
    }

    /// <summary>The text of each <paramref name="element"/> in a part, once every part of the package has parsed as XML.</summary>
    static List<string?> Texts(string path, string part, string element, string? attribute = null)
    {
        using var zip = ZipFile.OpenRead(path);
        // Loading every part, not just the one asked about, means any part that is not valid XML
        // fails the test here.
        var parts = zip.Entries.ToDictionary(entry => entry.FullName, entry => { using var stream = entry.Open(); return XDocument.Load(stream); });
        // Elements and attributes are matched by local name, whatever their namespace. A missing
        // attribute yields null.
        return [.. parts[part].Descendants().Where(e => e.Name.LocalName == element).Select(e => attribute is null ? e.Value : (string?)e.Attribute(attribute))];
    }

    static string Word(string body) => $"<w:document {W}><w:body>{body}</w:body></w:document>";

    [Fact]
    public async Task DocxAndXlsxAreBuiltFromAFileNodesText()
    {
        // The root node's name is itself a placeholder, so the created folder is named "A & B".
        var created = await Deploy(Template(Node("{{client}}", children:
            [Node("Letter.docx", NodeType.File, "Dear {{client}}\n\nYours"), Node("Sheet.xlsx", NodeType.File, "Name\tQty\n{{client}}\t\t3\n")])));

        // Each line of the text becomes one paragraph, and the blank line becomes an empty one.
        Assert.Equal(["Dear A & B", "", "Yours"], Texts(Path.Combine(created, "Letter.docx"), "word/document.xml", "p"));
        // Cells are tab-separated. The double tab leaves B2 empty, and no cell is written for it,
        // so row 2 holds only A2 and C2. The trailing newline adds no row.
        Assert.Equal(["A1", "B1", "A2", "C2"], Texts(Path.Combine(created, "Sheet.xlsx"), "xl/worksheets/sheet1.xml", "c", "r"));
        Assert.Equal(["Name", "Qty", "A & B", "3"], Texts(Path.Combine(created, "Sheet.xlsx"), "xl/worksheets/sheet1.xml", "c"));
    }

    [Fact]
    public async Task PlaceholdersAreFilledInsideStoredOfficeFilesAndTheirKeysListed()
    {
        // The Word placeholder is split across two runs, as Word writes one typed in pieces.
        string[] packages =
        [
            Package("in.docx", ("word/document.xml", Word("<w:p><w:r><w:t>{{cli</w:t></w:r><w:r><w:rPr><w:b/></w:rPr><w:t>ent}} for {{job}}</w:t></w:r></w:p>"))),
            Package("in.xlsx", ("xl/workbook.xml", "<workbook/>"), ("xl/sharedStrings.xml", "<sst><si><t>{{job}}</t></si></sst>"),
                ("xl/tables/table1.xml", "<table><tableColumns count=\"1\"><tableColumn id=\"1\" name=\"{{client}}\"/></tableColumns></table>")),
            Package("in.pptx", ("ppt/presentation.xml", "<presentation/>"), ("ppt/slides/slide1.xml", $"<sld {A}><a:p><a:r><a:t>{{{{client}}}} {{{{job}}}}</a:t></a:r></a:p></sld>")),
        ];
        // Every package reports both keys, including the one split across Word runs and the one
        // inside a table column's name attribute.
        Assert.All(packages, path => Assert.Equal(["client", "job"], new OfficeDocument().PlaceholderKeys(path).Order()));

        var ids = new List<string>();
        foreach (var path in packages) ids.Add((await _assets.StoreAsync(path)).Id);
        var template = Template(Node("Out", children:
            [Node("Letter.docx", NodeType.File, asset: ids[0]), Node("Book.xlsx", NodeType.File, asset: ids[1]), Node("Deck.pptx", NodeType.File, asset: ids[2])]));
        // The resolver reads the keys from inside the stored files, so both are asked for.
        Assert.Equal(["client", "job"], _resolver.PromptVariables(template, _ => null!, []).Select(variable => variable.Key));
        var created = await Deploy(template);

        // The filled placeholder goes into the first run. The second run, which stays bold, keeps
        // only " for 7".
        Assert.Equal(["A & B", " for 7"], Texts(Path.Combine(created, "Letter.docx"), "word/document.xml", "t"));
        Assert.Equal(["7"], Texts(Path.Combine(created, "Book.xlsx"), "xl/sharedStrings.xml", "t"));
        // Attribute values are filled as well as element text.
        Assert.Equal(["A & B"], Texts(Path.Combine(created, "Book.xlsx"), "xl/tables/table1.xml", "tableColumn", "name"));
        Assert.Equal(["A & B 7"], Texts(Path.Combine(created, "Deck.pptx"), "ppt/slides/slide1.xml", "t"));
    }

    [Fact]
    public void AnOfficeFileIsPreviewedIntoSections()
    {
        var path = Package("preview.docx",
            ("word/header1.xml", $"<w:hdr {W}><w:p><w:r><w:t>Draft</w:t></w:r></w:p></w:hdr>"),
            ("word/footnotes.xml", $"<w:footnotes {W}><w:footnote w:id=\"1\"><w:p><w:r><w:t>Source</w:t></w:r></w:p></w:footnote></w:footnotes>"),
            ("word/document.xml", Word(
                "<w:p><w:pPr><w:pStyle w:val=\"Heading1\"/></w:pPr><w:r><w:t>Plan</w:t></w:r></w:p><w:p/>" +
                "<w:p><w:r><w:t xml:space=\"preserve\">Hello </w:t></w:r><w:r><w:rPr><w:b/></w:rPr><w:t>world</w:t></w:r></w:p>" +
                "<w:tbl><w:tr><w:tc><w:p><w:r><w:t>A</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>B</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>C</w:t></w:r></w:p></w:tc></w:tr>" +
                "<w:tr><w:tc><w:tcPr><w:gridSpan w:val=\"2\"/></w:tcPr><w:p><w:r><w:t>1</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>3</w:t></w:r></w:p></w:tc></w:tr></w:tbl>")));

        var sections = OfficePreview.Read(path);

        // Sections come back in this order even though the header part was written first.
        Assert.Equal(["Contents", "Footnotes", "Header"], sections.Select(section => section.Title));
        var blocks = sections[0].Blocks;
        // The empty paragraph produces no block, leaving the heading, the mixed paragraph and the
        // table.
        Assert.Equal(3, blocks.Count);
        var heading = Assert.IsType<PreviewBlock.Paragraph>(blocks[0]).Value;
        // The Heading1 style becomes a level-1 heading.
        Assert.Equal((new ParagraphStyle.Heading(1), "Plan"), (heading.Style, heading.Text));
        Assert.Equal([new PreviewRun("Hello "), new PreviewRun("world", IsBold: true)], Assert.IsType<PreviewBlock.Paragraph>(blocks[1]).Value.Runs);
        // The first cell spans two columns, so the second column of that row is an empty string
        // and "3" stays in the third column.
        Assert.Equal([["A", "B", "C"], ["1", "", "3"]], Assert.IsType<PreviewBlock.Table>(blocks[2]).Value.Rows);
    }

    [Theory, InlineData(".csv"), InlineData(".xlsx")]
    public async Task EachSpreadsheetRowBecomesAFolderAndARowWithoutARequiredValueIsRefused(string extension)
    {
        const string text = "Client,Job\nAcme,1\nBeta,2\n,3\n";
        var path = Path.Combine(_dir, "rows" + extension);
        // The .xlsx case builds the workbook from the same rows, tab-separated, so both cases read
        // identical data.
        File.WriteAllBytes(path, extension == ".csv" ? Encoding.UTF8.GetBytes(text) : OfficeDocumentBuilder.Build(path, text.Replace(',', '\t'))!);
        var target = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;

        var rows = await SpreadsheetFile.ReadAsync(path);
        // Each row's Client and Job values fill the node name "{{client}} {{job}}".
        var run = CreateFromSpreadsheet.Prepare(rows!, Path.GetFileName(path), Template(Node("{{client}} {{job}}")), _ => null!, [], _resolver);
        var outcome = await run.CreateAsync(_deployer, target);

        Assert.Equal(["Acme 1", "Beta 2"], outcome.Created.Select(Path.GetFileName));
        Assert.Equal(["Acme 1", "Beta 2"], Directory.GetDirectories(target).Select(Path.GetFileName).Order());
        // The header is row 1, so the rows are Acme as 2, Beta as 3 and ",3" as 4. That last row
        // has no Client value, so it is skipped and named by its row number.
        Assert.Equal(["Row 4: no Client"], outcome.Skipped);
    }

    [Fact]
    public async Task AWordValueKeepsItsBreaksSpacesAndMarkupAndDatesSplitAcrossRunsAreWritten()
    {
        var path = Package("in.docx", ("word/document.xml", Word(
            "<w:p><w:r><w:t>{{cli</w:t></w:r><w:r><w:t>ent:upper}}|{{date:yyyy}}|{{da</w:t></w:r><w:r><w:t>te:MM}}</w:t></w:r></w:p>")));
        var output = Path.Combine(_dir, "out.docx");

        // The value holds a leading space, a newline, an ampersand and angle brackets. The date
        // keys read ReferenceDate.Key instead of the clock.
        Assert.True(await new OfficeDocument().SubstituteAsync(path, output,
            new Dictionary<string, string> { ["client"] = " a\nb & <c>", [ReferenceDate.Key] = "2024-03-05T10:00:00Z" }));

        // The newline splits the upper-cased value into two text runs, both with the ampersand and
        // brackets kept as text. The date split over two runs is written whole in the second run,
        // leaving the third run empty.
        Assert.Equal([" A", "B & <C>", "|2024|03", ""], Texts(output, "word/document.xml", "t"));
        // Both pieces of the client value are marked xml:space="preserve", and the date runs are
        // not.
        Assert.Equal(["preserve", "preserve", null, null], Texts(output, "word/document.xml", "t", "{http://www.w3.org/XML/1998/namespace}space"));
        // Exactly one break element stands for the newline.
        Assert.Single(Texts(output, "word/document.xml", "br"));
    }

    [Fact]
    public async Task AFileThatCannotBeFilledIsLeftAloneAndAStoredOneIsCopiedAsItIs()
    {
        var office = new OfficeDocument();
        var broken = Path.Combine(_dir, "broken.docx");
        File.WriteAllText(broken, "{{client}}");
        var noPlaceholder = Package("plain.docx", ("word/document.xml", Word("<w:p><w:r><w:t>Hi</w:t></w:r></w:p>")));
        var notOffice = Package("other.docx", ("content.xml", "<x>{{client}}</x>"));
        var values = new Dictionary<string, string> { ["client"] = "A" };

        // No values, no readable package, no known main part, nothing changed: false, and no destination written.
        Assert.False(await office.SubstituteAsync(Package("in.docx", ("word/document.xml", Word("<w:p><w:r><w:t>{{client}}</w:t></w:r></w:p>"))), Path.Combine(_dir, "1.docx"), new Dictionary<string, string>()));
        Assert.False(await office.SubstituteAsync(broken, Path.Combine(_dir, "2.docx"), values));
        Assert.False(await office.SubstituteAsync(notOffice, Path.Combine(_dir, "3.docx"), values));
        Assert.False(await office.SubstituteAsync(noPlaceholder, Path.Combine(_dir, "4.docx"), values));
        // The "?" pattern matches the one-character names 1 to 4, so none of the four destinations
        // exists.
        Assert.Empty(Directory.GetFiles(_dir, "?.docx"));
        Assert.Empty(office.PlaceholderKeys(broken));
        Assert.Empty(OfficePreview.Read(broken));
        // One that can't be opened at all, here a folder under a document's name, reads as nothing too.
        var locked = Directory.CreateDirectory(Path.Combine(_dir, "locked.docx")).FullName;
        Assert.Empty(office.PlaceholderKeys(locked));
        Assert.Empty(OfficePreview.Read(locked));

        // The deploy then copies the stored bytes unchanged.
        var created = await Deploy(Template(Node("Out", children: [Node("Broken.docx", NodeType.File, asset: (await _assets.StoreAsync(broken)).Id)])));
        Assert.Equal("{{client}}", File.ReadAllText(Path.Combine(created, "Broken.docx")));
    }

    [Fact]
    public async Task AWorkbookIsReadCellByCellUnderItsOwnRowNumbersAndPreviewedBySheet()
    {
        var path = Package("book.xlsx",
            ("xl/workbook.xml", "<workbook xmlns:r=\"urn:r\"><sheets><sheet name=\"Data\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
            ("xl/_rels/workbook.xml.rels", "<Relationships><Relationship Id=\"rId1\" Target=\"worksheets/data.xml\"/></Relationships>"),
            ("xl/sharedStrings.xml", "<sst><si><t>Client</t></si><si><r><t>Da</t></r><r><t>te</t></r></si></sst>"),
            ("xl/styles.xml", "<styleSheet><cellXfs><xf numFmtId=\"0\"/><xf numFmtId=\"14\"/></cellXfs></styleSheet>"),
            ("xl/worksheets/data.xml", "<worksheet><sheetData><row r=\"1\"><c r=\"A1\" t=\"s\"><v>0</v></c><c r=\"B1\" t=\"s\"><v>1</v></c></row>" +
                "<row r=\"3\"><c r=\"B3\" s=\"1\"><v>44927</v></c></row><row r=\"4\"><c r=\"A4\"><v>1.50</v></c><c r=\"C4\" t=\"b\"><v>1</v></c></row></sheetData></worksheet>"));

        // The sheet named Data is found through the workbook's relationships part at
        // worksheets/data.xml.
        var rows = SpreadsheetFile.Read(path)!;
        // The second header is a rich-text shared string, and its "Da" and "te" runs are joined.
        Assert.Equal(["Client", "Date"], rows.Headers);
        // Cell B3 has style 1, whose format id is 14, so its serial 44927 is shown as 2023-01-01.
        // "1.50" is written as "1.5". Only the two header columns are kept, so C4 is dropped here.
        Assert.Equal([["", "2023-01-01"], ["1.5", ""]], rows.Rows);
        // There is no row 2 in the sheet, so rows keep their sheet numbers, 3 and 4, rather than
        // being renumbered.
        Assert.Equal([3, 4], rows.RowNumbers);

        var table = Assert.IsType<PreviewBlock.Table>(Assert.Single(Assert.Single(OfficePreview.Read(path), section => section.Title == "Data").Blocks)).Value;
        Assert.True(table.HasHeaderRow);
        // The preview keeps every column, so C4's boolean shows as "TRUE" there.
        Assert.Equal(["1.5", "", "TRUE"], table.Rows[^1]);

        // Unreadable, missing, or of a kind it does not read: null.
        File.WriteAllText(Path.Combine(_dir, "bad.xlsx"), "a,b");
        File.WriteAllText(Path.Combine(_dir, "table.pdf"), "a,b");
        // An unparseable .xlsx file, a missing file and a .pdf file all read as null.
        Assert.All(["bad.xlsx", "missing.csv", "table.pdf"], name => Assert.Null(SpreadsheetFile.Read(Path.Combine(_dir, name))));
        Assert.Null(await SpreadsheetFile.ReadAsync(Path.Combine(_dir, "bad.xlsx")));
    }

    [Fact]
    public void SlidesArePreviewedInNumberOrderWithTheirLevels()
    {
        var path = Package("deck.pptx", ("ppt/presentation.xml", "<presentation/>"),
            ("ppt/slides/slide10.xml", $"<sld {A}><a:p><a:pPr lvl=\"1\"/><a:r><a:rPr b=\"1\"/><a:t>Ten</a:t></a:r></a:p></sld>"),
            ("ppt/slides/slide2.xml", $"<sld {A}><a:p><a:r><a:t>Two</a:t></a:r><a:br/><a:fld><a:t>2</a:t></a:fld></a:p></sld>"));

        var sections = OfficePreview.Read(path);

        // Slides are ordered by their number, so slide 2 comes before slide 10 even though the
        // names sort the other way as text.
        Assert.Equal(["Slide 2", "Slide 10"], sections.Select(section => section.Title));
        // The break becomes a newline, and the field's text is kept.
        Assert.Equal("Two\n2", Assert.IsType<PreviewBlock.Paragraph>(Assert.Single(sections[0].Blocks)).Value.Text);
        var ten = Assert.IsType<PreviewBlock.Paragraph>(Assert.Single(sections[1].Blocks)).Value;
        // A paragraph level of 1 becomes a list item at level 1, and b="1" marks the run bold.
        Assert.Equal(new ParagraphStyle.ListItem(1), ten.Style);
        Assert.Equal([new PreviewRun("Ten", IsBold: true)], ten.Runs);
    }
}
