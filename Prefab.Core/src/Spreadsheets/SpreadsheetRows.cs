using System.Text;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.Core.Spreadsheets;

/// <summary>A parsed spreadsheet: the header names and the records under them — comma-,
/// semicolon- or tab-separated, chosen from whichever appears most often — with quoted fields,
/// quotes doubled, line breaks kept inside them, and a leading byte-order mark dropped.</summary>
public sealed class SpreadsheetRows
{
    /// <summary>Built-in placeholders a spreadsheet column may set onto every row generated from
    /// it, because no other row — and no value typed in the form — can: the setting that makes
    /// generation reproducible at all.</summary>
    public static IReadOnlyList<string> SettableBuiltIns { get; } =
    [
        BuiltInVariables.Key(BuiltInVariable.Date),
        BuiltInVariables.Key(BuiltInVariable.Year),
        BuiltInVariables.Key(BuiltInVariable.Author),
    ];

    public SpreadsheetRows(
        IReadOnlyList<string> headers,
        IReadOnlyList<IReadOnlyList<string>> rows,
        IReadOnlyList<int> rowNumbers)
    {
        Headers = headers;
        Rows = rows;
        RowNumbers = rowNumbers;
    }

    /// <summary>The header names, in column order.</summary>
    public IReadOnlyList<string> Headers { get; }

    /// <summary>The data records; each is as long as <see cref="Headers"/>, trailing blanks
    /// included.</summary>
    public IReadOnlyList<IReadOnlyList<string>> Rows { get; }

    /// <summary>The 1-based line each record starts on, the header line being 1. Every reader
    /// counts the same way, so a message can name the row a person sees in the file rather than
    /// a count that ignores what the spreadsheet looks like.</summary>
    public IReadOnlyList<int> RowNumbers { get; }

    private static readonly UTF8Encoding StrictUtf8 = new(false, true);

    // Windows-1252's characters for 0x80-0x9F, where Latin-1 has C1 controls; '\0' marks the
    // slots Windows-1252 leaves undefined.
    private static readonly char[] Windows1252High =
    {
        '€', '\0', '‚', 'ƒ', '„', '…', '†', '‡', 'ˆ', '‰', 'Š', '‹', 'Œ', '\0', 'Ž', '\0',
        '\0', '‘', '’', '“', '”', '•', '–', '—', '˜', '™', 'š', '›', 'œ', '\0', 'ž', 'Ÿ'
    };

    /// <summary>Parses raw text, the separator and rows picked as described on the class.</summary>
    public static SpreadsheetRows Parse(string text)
    {
        // A byte-order mark left by a decoder would otherwise become part of the first header and
        // stop it matching any variable.
        var start = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
        var separator = DetectSeparator(text, start);
        var records = new List<IReadOnlyList<string>>();
        var record = new List<string>();
        var field = new StringBuilder();

        void EndField()
        {
            record.Add(field.ToString());
            field.Clear();
        }

        void EndRecord()
        {
            EndField();
            records.Add(record);
            record = [];
        }

        var quoted = false;
        for (var index = start; index < text.Length; index++)
        {
            var character = text[index];
            if (quoted)
            {
                if (character != '"')
                {
                    field.Append(character);
                    continue;
                }

                // Inside quotes a doubled quote stands for one literal quote, and the second of
                // the pair is skipped; a lone quote just closes quoting, so text after it joins
                // the same field.
                if (index + 1 < text.Length && text[index + 1] == '"')
                {
                    field.Append('"');
                    index++;
                    continue;
                }

                quoted = false;
                continue;
            }

            // A quote opens a quoted field only at the start of a field; a quote after other text,
            // as in 5"x7, is kept as an ordinary character.
            if (character == '"' && field.Length == 0)
            {
                quoted = true;
                continue;
            }

            if (character == separator)
            {
                EndField();
                continue;
            }

            if (character is '\n' or '\r')
            {
                EndRecord();
                // CRLF counts as one line break, so Windows files do not gain a blank record
                // between every pair of lines; blank records are dropped later anyway.
                if (character == '\r' && index + 1 < text.Length && text[index + 1] == '\n')
                {
                    index++;
                }

                continue;
            }

            field.Append(character);
        }

        // A final line without a trailing break still becomes a record, but a file ending in a
        // break adds no empty record.
        if (field.Length > 0 || record.Count > 0)
        {
            EndRecord();
        }

        return From(records);
    }

    /// <summary>Builds a table from records already split as wanted, such as a spreadsheet read
    /// cell by cell from its own parts rather than as text with separators in it. Each record's
    /// cells are trimmed the same way <see cref="Parse"/> trims them, blank records are dropped,
    /// and leading records with a single filled cell — a title above the table — are dropped
    /// when one of the first ten records fills more than one cell.</summary>
    public static SpreadsheetRows From(
        IReadOnlyList<IReadOnlyList<string>> records,
        IReadOnlyList<int>? numbers = null)
    {
        var collected = new List<(int Number, List<string> Cells)>();
        // When numbers are given, only records that have a number are read, so the two lists can
        // never go out of step.
        var count = numbers is null ? records.Count : Math.Min(records.Count, numbers.Count);
        for (var index = 0; index < count; index++)
        {
            var cells = records[index].Select(TrimCell).ToList();
            if (cells.Any(cell => cell.Length > 0))
            {
                collected.Add((numbers is null ? index + 1 : numbers[index], cells));
            }
        }

        // Example: a sheet whose first line is "Invoices" alone and whose second line fills three
        // cells loses the title line, so the second line becomes the header. A sheet that never
        // fills more than one cell keeps every line, so a one-column list is not eaten.
        if (collected.Take(10).Select(row => Filled(row.Cells)).DefaultIfEmpty(0).Max() > 1)
        {
            while (collected.Count > 0 && Filled(collected[0].Cells) == 1)
            {
                collected.RemoveAt(0);
            }
        }
        if (collected.Count == 0)
        {
            return new SpreadsheetRows([], Array.Empty<IReadOnlyList<string>>(), []);
        }

        var header = collected[0].Cells;
        var width = header.Count;
        var rest = collected.Skip(1).ToList();
        // Short records are padded with blanks and long ones cut to the header's width, so every
        // record is exactly as long as Headers; cells beyond the header are dropped.
        var data = rest
            .Select(row => row.Cells.Count < width
                ? (IReadOnlyList<string>)
                [.. row.Cells, .. Enumerable.Repeat(string.Empty, width - row.Cells.Count)]
                : row.Cells.Take(width).ToList())
            .ToList();
        return new SpreadsheetRows(header, data, [.. rest.Select(row => row.Number)]);
    }

    /// <summary>Parses spreadsheet bytes: UTF-8 when it decodes as such, since an accent in
    /// UTF-8 is two bytes a Windows-1252 reading of the same file would turn into two
    /// characters, and Windows-1252 when it does not. Then nothing there to guess at: every
    /// 8-bit encoding is the same valid arrangement of bytes, so whichever one is assumed
    /// changes the text. Null when the bytes do not decode.</summary>
    public static SpreadsheetRows? Decode(ReadOnlySpan<byte> bytes)
    {
        try
        {
            return Parse(StrictUtf8.GetString(bytes));
        }
        catch (DecoderFallbackException)
        {
        }

        var legacy = Windows1252(bytes);
        return legacy is null ? null : Parse(legacy);
    }

    /// <summary>The text as Windows-1252 reads it, never a fallback character — the same
    /// reading as Latin-1 everywhere but between 0x80 and 0x9F, where the undefined slots
    /// stay undefined rather than turning into invisible C1 controls. Null when one of
    /// those slots holds a byte.</summary>
    private static string? Windows1252(ReadOnlySpan<byte> bytes)
    {
        var text = new StringBuilder(bytes.Length);
        foreach (var value in bytes)
        {
            // Bytes below 0x80 and from 0xA0 upward map to the same code point in Windows-1252 and
            // Latin-1, so the byte value is the character.
            if (value is < 128 or > 159)
            {
                text.Append((char)value);
                continue;
            }

            // Index 0 to 31 for bytes 0x80 to 0x9F.
            var mapped = Windows1252High[value - 128];
            if (mapped == '\0')
            {
                return null;
            }

            text.Append(mapped);
        }

        return text.ToString();
    }

    /// <summary>The separator that turns up most often outside quoted fields and ahead of the
    /// first line break; a comma wins a tie, since it is what most spreadsheets export. Counted
    /// from past any byte-order mark.</summary>
    private static char DetectSeparator(string text, int start)
    {
        var counts = new Dictionary<char, int> { [','] = 0, [';'] = 0, ['\t'] = 0 };
        var quoted = false;
        for (var index = start; index < text.Length; index++)
        {
            var character = text[index];
            // A quote toggles the quoted state here without the doubled-quote rule; a doubled
            // quote toggles twice and leaves the state unchanged, which gives the same result.
            if (character == '"')
            {
                quoted = !quoted;
                continue;
            }

            if (quoted)
            {
                continue;
            }

            // Only the first line, usually the header, is counted, so separators inside data
            // values do not sway the choice.
            if (character is '\n' or '\r')
            {
                break;
            }

            if (counts.ContainsKey(character))
            {
                counts[character]++;
            }
        }

        var best = ',';
        var bestCount = 0;
        foreach (var (candidate, count) in new[]
        {
            (',', counts[',']),
            (';', counts[';']),
            ('\t', counts['\t']),
        })
        {
            // Strictly greater, so a later candidate must beat an earlier one outright; with no
            // separator at all a comma is chosen, making the whole line one column.
            if (count > bestCount)
            {
                best = candidate;
                bestCount = count;
            }
        }

        return best;
    }

    /// <summary>Drops spaces, tabs and line breaks from both ends of a cell, so a space-padded
    /// value such as " 2024-01-15 " still reads as what it holds. Inner spacing is left to mean
    /// what it meant.</summary>
    private static string TrimCell(string text)
    {
        var start = 0;
        var end = text.Length;
        while (start < end && IsSpaceOrNewline(text[start]))
        {
            start++;
        }

        while (end > start && IsSpaceOrNewline(text[end - 1]))
        {
            end--;
        }

        // The original string is returned when nothing was trimmed, avoiding a copy.
        return start == 0 && end == text.Length ? text : text.Substring(start, end - start);
    }

    /// <summary>
    /// Space separators include the no-break space that spreadsheets often export, which
    /// char.IsWhiteSpace-style trimming by plain ' ' alone would miss.
    /// </summary>
    private static bool IsSpaceOrNewline(char character) =>
        character == '\t' || MacText.IsNewline(character) ||
        char.GetUnicodeCategory(character) == System.Globalization.UnicodeCategory.SpaceSeparator;

    /// <summary>Which variable each column fills: a header that is a placeholder's key, its
    /// label, the address part formed by joining an address field's key or label to an
    /// <see cref="PostalAddress.Aliases"/> key, or a settable built-in's key — matched loosely,
    /// so case and punctuation do not have to agree with the variable's. Each variable claims at
    /// most one column. Headers naming unknown variables, or one already claimed, simply are not
    /// used and are reported by nothing.</summary>
    public static IReadOnlyDictionary<int, string> ColumnKeys(
        IReadOnlyList<string> headers,
        IEnumerable<TemplateVariable> variables)
    {
        var candidates = variables as IReadOnlyList<TemplateVariable> ?? [.. variables];
        var byColumn = new Dictionary<int, string>();
        var taken = new HashSet<string>(StringComparer.Ordinal);
        for (var column = 0; column < headers.Count; column++)
        {
            var wanted = Loose(headers[column]);
            // A header made only of punctuation or spaces matches nothing.
            if (wanted.Length == 0)
            {
                continue;
            }

            // Placeholders are tried before address parts and built-ins, in the order given; the
            // first unclaimed one wins, so a later duplicate header is left unused.
            var match = candidates.FirstOrDefault(candidate =>
                !taken.Contains(candidate.Key) &&
                (Loose(candidate.Key) == wanted || Loose(candidate.Label) == wanted));
            if (match is not null)
            {
                byColumn[column] = match.Key;
                taken.Add(match.Key);
                continue;
            }

            if (AddressPart(wanted, candidates) is { } part && !taken.Contains(part))
            {
                byColumn[column] = part;
                taken.Add(part);
                continue;
            }

            // Built-in keys are compared unloosened to the loosened header, so this matches only
            // when the key is already in loose form.
            if (SettableBuiltIns.FirstOrDefault(key => !taken.Contains(key) && key == wanted) is { } builtIn)
            {
                byColumn[column] = builtIn;
                taken.Add(builtIn);
            }
        }

        return byColumn;
    }

    /// <summary>The address part a header names: an address field's key or label followed by a
    /// recognized part's alias, returned the way the editor names a part's field:
    /// "{key}:{part}".</summary>
    private static string? AddressPart(string wanted, IReadOnlyList<TemplateVariable> variables)
    {
        foreach (var variable in variables)
        {
            if (variable.Type != VariableType.Address)
            {
                continue;
            }

            foreach (var stem in new[] { Loose(variable.Key), Loose(variable.Label) })
            {
                // The stem must be non-empty; otherwise every alias on its own would match the
                // first address field.
                if (stem.Length > 0 && wanted.StartsWith(stem, StringComparison.Ordinal) &&
                    PostalAddress.Aliases.TryGetValue(wanted[stem.Length..], out var part))
                {
                    return variable.Key + ":" + part;
                }
            }
        }

        return null;
    }

    /// <summary>Header text stripped of everything but letters, combining marks and digits,
    /// lowercased — how "Appeal Letter", "appeal_letter", and "Appeal-letter!" all name one
    /// variable.</summary>
    private static string Loose(string text)
    {
        var result = new StringBuilder(text.Length);
        foreach (var rune in MacText.Lower(text).EnumerateRunes())
        {
            if (IsAlphanumeric(Rune.GetUnicodeCategory(rune)))
            {
                result.Append(rune.ToString());
            }
        }

        return result.ToString();
    }

    private static bool IsAlphanumeric(System.Globalization.UnicodeCategory category) =>
        category is
            System.Globalization.UnicodeCategory.UppercaseLetter or
            System.Globalization.UnicodeCategory.LowercaseLetter or
            System.Globalization.UnicodeCategory.TitlecaseLetter or
            System.Globalization.UnicodeCategory.ModifierLetter or
            System.Globalization.UnicodeCategory.OtherLetter or
            System.Globalization.UnicodeCategory.NonSpacingMark or
            System.Globalization.UnicodeCategory.SpacingCombiningMark or
            System.Globalization.UnicodeCategory.EnclosingMark or
            System.Globalization.UnicodeCategory.DecimalDigitNumber or
            System.Globalization.UnicodeCategory.LetterNumber or
            System.Globalization.UnicodeCategory.OtherNumber;

    /// <summary>The values a row's claimed columns hold, by key, blanks skipped.</summary>
    public static Dictionary<string, string> Values(
        IReadOnlyList<string> row, IReadOnlyDictionary<int, string> columns)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (column, key) in columns)
        {
            // A row shorter than the columns map, or a blank cell, sets nothing, so the default
            // for that key stays.
            if (column < row.Count && row[column].Length > 0)
            {
                values[key] = row[column];
            }
        }

        return values;
    }

    /// <summary>The column holding a given key, if any column holds it.</summary>
    private static int? ColumnFor(
        IReadOnlyDictionary<int, string> columns, string key)
    {
        foreach (var (column, name) in columns)
        {
            if (name == key)
            {
                return column;
            }
        }

        return null;
    }

    /// <summary>Plans one output per row: the defaults overlaid with the row's own values, its
    /// dates applied and its conditions settled. A row missing a required value or breaking a
    /// rule is reported instead, and rows whose date cell does not parse are listed.</summary>
    public SpreadsheetPlan Plan(
        IReadOnlyDictionary<int, string> columns,
        IReadOnlyList<TemplateVariable> variables,
        IReadOnlyDictionary<string, string> defaults,
        string dateFormat = "",
        System.Globalization.CultureInfo? culture = null,
        TimeZoneInfo? zone = null)
    {
        var required = variables.Where(variable => variable.IsRequired).ToList();
        var date = ColumnFor(columns, BuiltInVariables.Key(BuiltInVariable.Date));
        var year = ColumnFor(columns, BuiltInVariables.Key(BuiltInVariable.Year));
        var rows = new List<PlannedRow>();
        var problems = new List<string>();
        var unparseable = new List<int>();
        for (var index = 0; index < Rows.Count; index++)
        {
            var row = Rows[index];
            // A row's own 1-based spreadsheet row number, starting after the header row; the
            // last fallback covers a spreadsheet whose Rows are listed without numbers.
            var number = index < RowNumbers.Count ? RowNumbers[index] : index + 2;
            // Defaults first, then the row's own values, so a value in the sheet always beats
            // the default.
            var values = new Dictionary<string, string>(defaults, StringComparer.Ordinal);
            foreach (var (key, value) in Values(row, columns))
            {
                values[key] = value;
            }

            string Cell(int? column) => column is { } at && at < row.Count ? row[at] : string.Empty;
            // The year flag tells the date step that the sheet sets the year itself. A date that
            // does not parse is only listed; the row is still planned.
            if (!RowDates.Apply(values, Cell(date), Cell(year).Length > 0, dateFormat, culture, zone))
            {
                unparseable.Add(number);
            }

            RowDates.WritePlaceholders(values, variables, dateFormat, culture, zone);
            // Conditions are settled before requirements are checked, so a variable a condition
            // hides is not asked for.
            var hidden = PlaceholderConditions.HiddenKeys(values, variables);
            IReadOnlyDictionary<string, string> settled = PlaceholderConditions.Apply(values, variables);
            // An address field counts as filled when any of its "{key}:part" values is non-blank,
            // even if the field's own key is empty.
            var missing = required.Where(variable =>
                !PlaceholderConditions.IsHidden(variable, hidden) &&
                !(variable.Type == VariableType.Address &&
                    settled.Any(pair => pair.Key.StartsWith(variable.Key + ":", StringComparison.Ordinal) &&
                        pair.Value.Length > 0)) &&
                MacText.IsBlank(settled.GetValueOrDefault(variable.Key))).ToList();
            var invalid = PlaceholderRules.Apply(settled, variables).Problems;
            // Missing values are reported before rule problems, and a row gets only one message.
            if (missing.Count > 0)
            {
                problems.Add($"Row {number}: no {string.Join(", ", missing.Select(variable => variable.Label))}");
            }
            else if (invalid.Count > 0)
            {
                problems.Add($"Row {number}: {string.Join(" ", invalid.Select(problem => problem.Message))}");
            }
            else
            {
                rows.Add(new PlannedRow(number, settled));
            }
        }

        return new SpreadsheetPlan(rows, problems, unparseable);
    }

    /// <summary>How many cells carry a value.</summary>
    private static int Filled(List<string> cells) => cells.Count(cell => cell.Length > 0);
}
