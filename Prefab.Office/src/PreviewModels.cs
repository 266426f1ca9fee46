/*
 * Immutable records describing a document preview: styled paragraphs built from bold or italic
 * text runs, tables of string cells, and a block type wrapping either, so content can be held as
 * one mixed sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prefab.Office;

public sealed record PreviewRun(string Text, bool IsBold = false, bool IsItalic = false);

public abstract record ParagraphStyle
{
    public sealed record Body : ParagraphStyle;

    public sealed record Heading(int Level) : ParagraphStyle;

    public sealed record ListItem(int Indent) : ParagraphStyle;

    public static ParagraphStyle Default { get; } = new Body();
}

public sealed record PreviewParagraph(int Id, ParagraphStyle Style, IReadOnlyList<PreviewRun> Runs)
{
    public string Text => string.Concat(Runs.Select(run => run.Text));

    /// <summary>
    /// Whitespace-only text counts as empty, so runs " " and "\n" give true, and a paragraph with
    /// no runs is empty too.
    /// </summary>
    public bool IsEmpty => Text.Trim().Length == 0;
}

public sealed record PreviewTable(
    int Id,
    IReadOnlyList<IReadOnlyList<string>> Rows,
    bool HasHeaderRow,
    int OmittedRows);

public abstract record PreviewBlock
{
    public sealed record Paragraph(PreviewParagraph Value) : PreviewBlock;

    public sealed record Table(PreviewTable Value) : PreviewBlock;
}
