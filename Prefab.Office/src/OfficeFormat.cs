namespace Prefab.Office;

/// <summary>
/// The parts and elements that make one Office format. Word, PowerPoint, and Excel all carry
/// their text in parts other than the main document (headers, footers, footnotes, speaker notes,
/// shared strings); this says which parts carry text and which elements hold it.
/// </summary>
/// <param name="Name">The format's name, for error messages.</param>
/// <param name="Containers">Elements repeated as a whole (paragraphs, shared and inline strings),
/// in document order.</param>
/// <param name="TextElement">The element holding the text inside every text-bearing part.</param>
/// <param name="CarriesText">Which parts carry text. Charts, drawings, and themes carry none.</param>
/// <param name="RepeatedInAttribute">Attributes renamed alongside the text, such as a table
/// column's name.</param>
internal sealed record OfficeFormat(
    string Name,
    IReadOnlyList<string> Containers,
    string TextElement,
    Func<string, bool> CarriesText,
    IReadOnlyList<AttributeRule> RepeatedInAttribute)
{
    /// <summary>Picks the format from a package's part names, or null when none matches.</summary>
    internal static OfficeFormat? Detect(IReadOnlyCollection<string> partNames)
    {
        // Only the first match counts, so a package containing both word/document.xml and
        // xl/workbook.xml is treated as Word.
        if (partNames.Contains("word/document.xml"))
        {
            return Word;
        }
        if (partNames.Contains("ppt/presentation.xml"))
        {
            return Presentation;
        }
        if (partNames.Contains("xl/workbook.xml"))
        {
            return Spreadsheet;
        }
        return null;
    }

    /// <summary>
    /// The part[5..] slice drops the "word/" prefix, so "word/document.xml" is compared as
    /// "document.xml". The prefix checks admit numbered parts such as header1.xml and footer2.xml.
    /// The ".xml" test rules out the relationship and media parts under word/.
    /// </summary>
    internal static readonly OfficeFormat Word = new(
        Name: "Word",
        Containers: ["w:p"],
        TextElement: "w:t",
        CarriesText: static part => part.StartsWith("word/", StringComparison.Ordinal)
                                 && part.EndsWith(".xml", StringComparison.Ordinal)
                                 && (part[5..] is "document.xml" or "footnotes.xml" or "endnotes.xml" or "comments.xml"
                                    || part.StartsWith("word/header", StringComparison.Ordinal)
                                    || part.StartsWith("word/footer", StringComparison.Ordinal)),
        RepeatedInAttribute: []);

    /// <summary>
    /// Slides and notes slides carry text. Masters and layouts are not selected, so their
    /// placeholders are left as they are.
    /// </summary>
    internal static readonly OfficeFormat Presentation = new(
        Name: "PowerPoint",
        Containers: ["a:p"],
        TextElement: "a:t",
        CarriesText: static part => part.EndsWith(".xml", StringComparison.Ordinal)
                                 && (part.StartsWith("ppt/slides/", StringComparison.Ordinal)
                                     || part.StartsWith("ppt/notesSlides/", StringComparison.Ordinal)),
        RepeatedInAttribute: []);

    /// <summary>
    /// Shared strings hold most cell text, and worksheets hold the inline strings. Table parts
    /// carry no text element, yet a column's name attribute has to be renamed together with the
    /// header cell text it mirrors.
    /// </summary>
    internal static readonly OfficeFormat Spreadsheet = new(
        Name: "Excel",
        Containers: ["si", "is"], // shared strings, inline strings
        TextElement: "t",
        CarriesText: static part => part is "xl/sharedStrings.xml"
                                    || (part.StartsWith("xl/worksheets/", StringComparison.Ordinal)
                                        && part.EndsWith(".xml", StringComparison.Ordinal)),
        RepeatedInAttribute:
        [
            new AttributeRule(
                static part => part.StartsWith("xl/tables/", StringComparison.Ordinal)
                               && part.EndsWith(".xml", StringComparison.Ordinal),
                Element: "tableColumn", Attribute: "name"),
        ]);
}

/// <summary>
/// An attribute a repetition pass renames alongside the element's text, in the parts
/// <see cref="InParts"/> selects.
/// </summary>
internal sealed record AttributeRule(
    Func<string, bool> InParts,
    string Element,
    string Attribute);
