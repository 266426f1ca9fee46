/*
 * Fills placeholders and date tokens inside Office ZIP packages, lists the placeholder keys a
 * package holds, and hands plain-text builds to OfficeDocumentBuilder. SubstituteAsync calls
 * ReadAndSubstitute, which picks the format from the entry names and runs each entry through its
 * attribute rule and then the text pass, keeping only changed parts keyed by entry name.
 * WriteAsync then copies the source to a temporary file, replaces just those entries there and
 * moves the result onto the destination. In a text part, Substitute passes each container to
 * SubstituteContainer, which matches on the container's joined runs and writes each replacement
 * back into the runs. The constructor's date format, clock, culture and time zone are read only by
 * the per-document date function in ReadAndSubstitute.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Prefab.Core.Diagnostics;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Office;

/// <summary>
/// Modern Office documents — Word, Excel, and PowerPoint among them — are
/// really ZIPs of XML parts: the placeholders live in element text (and, for
/// some formats, attribute values) inside those parts. Only parts that
/// actually change are rewritten; every other part is left as it was. Date
/// tokens resolve against one document-wide reference date.
/// </summary>
public sealed class OfficeDocument : IOfficeDocuments
{
    /// <summary>
    /// Characters that split a Word replacement value into separate w:t pieces joined by w:br;
    /// besides CR and LF this covers vertical tab, form feed, next line and the Unicode line and
    /// paragraph separators.
    /// </summary>
    private static readonly char[] LineBreaks = { '\n', '\r', '\u000B', '\u000C', '\u0085', '\u2028', '\u2029' };

    /// <summary>
    /// Handed to DateToken.Apply unchanged; a null clock falls back to DateTimeOffset.Now when the
    /// reference date is needed.
    /// </summary>
    private readonly string? _dateFormat;
    private readonly Func<DateTimeOffset>? _clock;
    private readonly System.Globalization.CultureInfo? _culture;
    private readonly TimeZoneInfo? _timeZone;

    public OfficeDocument(
        string dateFormat = "",
        Func<DateTimeOffset>? clock = null,
        System.Globalization.CultureInfo? culture = null,
        TimeZoneInfo? timeZone = null)
    {
        _dateFormat = dateFormat;
        _clock = clock;
        _culture = culture;
        _timeZone = timeZone;
    }

    /// <summary>
    /// Extensions are stored without the dot and compared ignoring case, so "Report.DOCX" is
    /// handled.
    /// </summary>
    public static IReadOnlySet<string> HandledExtensions { get; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "docx", "docm", "xlsx", "xlsm", "pptx", "pptm" };

    public bool Handles(string fileName)
    {
        // Path.GetExtension returns ".docx" with its dot, which is trimmed; a name with no
        // extension gives an empty string, which is not in the set.
        return HandledExtensions.Contains(Path.GetExtension(fileName).TrimStart('.'));
    }

    public async Task<bool> SubstituteAsync(
        string sourcePath,
        string destinationPath,
        IReadOnlyDictionary<string, string> values,
        CancellationToken cancellationToken = default)
    {
        // Either name is enough, so a source with another extension is still opened as a ZIP when
        // the destination carries an Office extension.
        if (!Handles(sourcePath) && !Handles(destinationPath))
        {
            return false;
        }

        // With no values the method returns before the file is opened, so date tokens alone are
        // not resolved either.
        if (values.Count == 0)
        {
            return false;
        }

        Dictionary<string, string> rewritten;
        try
        {
            // A corrupt archive, an I/O failure or an unsupported path is logged and reported as
            // false instead of thrown, and the destination is not touched.
            rewritten = ReadAndSubstitute(sourcePath, values);
        }
        catch (Exception exception) when (exception is InvalidDataException or IOException or NotSupportedException)
        {
            PrefabLog.Write(Path.GetFileName(sourcePath) + " could not be read as an Office document: " + exception.Message);
            return false;
        }

        // An unrecognised format or a package with no changed part returns false without writing,
        // so no destination copy is made.
        if (rewritten.Count == 0)
        {
            return false;
        }

        // Taken before writing so the cleanup below deletes only a file this call created, never
        // one that was already there.
        var existed = File.Exists(destinationPath);
        try
        {
            await WriteAsync(sourcePath, destinationPath, rewritten, cancellationToken);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write("Could not write " + Path.GetFileName(destinationPath) + " with values filled in: " + exception.Message);
            // A destination created by the failed write is removed so it never leaves a file that
            // looks complete; a failure to delete it is ignored since the write already failed.
            try
            {
                if (!existed && File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }
            }
            catch (IOException)
            {
            }

            return false;
        }
    }

    public async Task<bool> TryBuildAsync(
        string fileName,
        string text,
        string destinationPath,
        CancellationToken cancellationToken = default)
    {
        // Null means the extension is not one the builder makes (only docx and xlsx).
        var bytes = OfficeDocumentBuilder.Build(fileName, text);
        if (bytes == null)
        {
            return false;
        }

        // Written straight to the destination without a temporary file; write errors propagate to
        // the caller.
        await File.WriteAllBytesAsync(destinationPath, bytes, cancellationToken);
        return true;
    }

    public ISet<string> PlaceholderKeys(string path)
    {
        // Ordinal, so keys differing only in case are listed separately.
        var keys = new HashSet<string>(StringComparer.Ordinal);
        if (!Handles(path))
        {
            return keys;
        }

        try
        {
            using var archive = ZipFile.OpenRead(path);
            var entries = archive.Entries.Select(entry => entry.FullName).ToList();
            var format = OfficeFormat.Detect(entries);
            if (format == null)
            {
                return keys;
            }

            foreach (var entry in archive.Entries)
            {
                // Only the first rule whose parts include the entry is used, as in
                // ReadAndSubstitute.
                var rule = format.RepeatedInAttribute.FirstOrDefault(rule => rule.InParts(entry.FullName));
                if (rule != null)
                {
                    foreach (Match match in OfficeXml.Attribute(rule.Element, rule.Attribute).Matches(ReadText(entry)))
                    {
                        // Group 2 is the attribute value; it is unescaped first so keys holding
                        // entity-encoded characters are found as plain text.
                        AddKeys(OfficeXml.Unescaped(match.Groups[2].Value), keys);
                    }
                }

                // Checked after the attribute rule, so one part can contribute keys from both its
                // attributes and its text.
                if (!format.CarriesText(entry.FullName))
                {
                    continue;
                }

                var xml = ReadText(entry);
                foreach (var container in format.Containers)
                {
                    // The callback returns null, as Substitute does for an untouched container,
                    // because only keys are collected here.
                    OfficeXml.ForEachContainer(xml, container, text =>
                    {
                        // Keys are searched in the joined run text, so a key split across several
                        // runs is still listed.
                        AddKeys(new Runs(text, format.TextElement).Joined, keys);
                        return null;
                    });
                }
            }
        }
        catch (Exception exception) when (exception is InvalidDataException or IOException or NotSupportedException or UnauthorizedAccessException)
        {
            // Keys gathered before the failure stay in the set and are returned.
            PrefabLog.Write(Path.GetFileName(path) + " could not be read as an Office document: " + exception.Message);
        }

        return keys;
    }

    private static void AddKeys(string text, HashSet<string> keys)
    {
        foreach (var key in PlaceholderPattern.KeysIn(text))
        {
            keys.Add(key);
        }
    }

    private Dictionary<string, string> ReadAndSubstitute(string path, IReadOnlyDictionary<string, string> values)
    {
        // Shared by every part of the package; the reference date comes from the values first,
        // then the injected clock, then the current time.
        string Dates(string text) => DateToken.Apply(
            text,
            () => ReferenceDate.In(values, _timeZone) ?? _clock?.Invoke() ?? DateTimeOffset.Now,
            _dateFormat,
            _culture,
            null);

        using var archive = ZipFile.OpenRead(path);
        var entries = archive.Entries.Select(entry => entry.FullName).ToList();
        var rewritten = new Dictionary<string, string>(StringComparer.Ordinal);
        var format = OfficeFormat.Detect(entries);
        if (format == null)
        {
            // An unrecognised package gives an empty map, which SubstituteAsync treats as nothing
            // to write.
            return rewritten;
        }

        foreach (var entry in archive.Entries)
        {
            var rule = format.RepeatedInAttribute.FirstOrDefault(rule => rule.InParts(entry.FullName));
            if (rule != null)
            {
                // The attribute pass runs before the text pass for the same entry.
                var (content, count) = SubstituteAttribute(values, rule, ReadText(entry), Dates);
                if (count > 0)
                {
                    // A part matched by both an attribute rule and the text pass is handed on to
                    // the text pass, which starts from the attribute result.
                    rewritten[entry.FullName] = content;
                }
            }

            if (format.CarriesText(entry.FullName))
            {
                var (content, count) = Substitute(
                    values,
                    rewritten.TryGetValue(entry.FullName, out var current) ? current : ReadText(entry),
                    format,
                    Dates);
                if (count > 0)
                {
                    rewritten[entry.FullName] = content;
                }
            }
        }

        return rewritten;
    }

    private static string ReadText(ZipArchiveEntry entry)
    {
        using var stream = entry.Open();
        // Parts are decoded as UTF-8; StreamReader still honours a byte-order mark if one is
        // present.
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Writes to a sibling temp file and swaps it in afterward, so a failure
    /// never leaves a half-written archive behind. Only the changed parts are
    /// recompressed; everything else in the package — unknown parts,
    /// relationships, content types — is copied through byte for byte.
    /// </summary>
    private static async Task WriteAsync(
        string source,
        string destination,
        Dictionary<string, string> rewritten,
        CancellationToken cancellationToken)
    {
        // A leftover temporary file from an earlier run is simply overwritten by the copy below.
        var temporary = destination + ".writing";
        try
        {
            File.Copy(source, temporary, overwrite: true);
            using (var zip = ZipFile.Open(temporary, ZipArchiveMode.Update))
            {
                foreach (var (name, content) in rewritten)
                {
                    var entry = zip.GetEntry(name);
                    if (entry == null)
                    {
                        continue;
                    }

                    // The timestamp is read before Delete so the recreated entry keeps it.
                    var modified = entry.LastWriteTime;
                    entry.Delete();
                    // The new entry is added to the archive's entries in place of the deleted one
                    // under the same name.
                    var fresh = zip.CreateEntry(name, CompressionLevel.Optimal);
                    fresh.LastWriteTime = modified;
                    await using var writing = fresh.Open();
                    // Encoded as UTF-8 without a byte-order mark.
                    await writing.WriteAsync(
                        new UTF8Encoding(false).GetBytes(content),
                        cancellationToken);
                }
            }

            // The archive is disposed before this move, so its central directory is written before
            // the file is swapped in.
            File.Move(temporary, destination, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file is gone; after a failure it is removed,
            // and a failed delete is ignored so the original exception stays the one reported.
            if (File.Exists(temporary))
            {
                try
                {
                    File.Delete(temporary);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Substitutes within every container in an XML part. Each container is
    /// done whole: its text joined from its <paramref name="format"/>'s text
    /// elements, substituted with values resolved against the same
    /// per-document date the rest of the package shares, then written back
    /// across the runs, preserving their markup.
    /// </summary>
    internal static (string Content, int Count) Substitute(
        IReadOnlyDictionary<string, string> values,
        string xml,
        OfficeFormat format,
        Func<string, string> dates)
    {
        // Each container kind runs over the output of the previous one, so all kinds' changes
        // accumulate.
        var content = xml;
        var total = 0;
        foreach (var container in format.Containers)
        {
            content = OfficeXml.ForEachContainer(content, container, text =>
            {
                var (substituted, count) = SubstituteContainer(values, text, format.TextElement, dates);
                // A null return tells ForEachContainer to keep the container's original text.
                total += count;
                return count > 0 ? substituted : null;
            });
        }

        return (content, total);
    }

    /// <summary>
    /// Substitutes within an attribute wherever the format stores text there.
    /// The substituted value is escaped again, so an ampersand in a name comes
    /// out well-formed in the package.
    /// </summary>
    internal static (string Content, int Count) SubstituteAttribute(
        IReadOnlyDictionary<string, string> values, AttributeRule rule, string xml,
        Func<string, string> dates)
    {
        // Unchanged stretches between matches are copied from the input; only changed attribute
        // values are rebuilt.
        var content = new StringBuilder(xml.Length);
        var copied = 0;
        var count = 0;
        foreach (Match match in OfficeXml.Attribute(rule.Element, rule.Attribute).Matches(xml))
        {
            // Group 1 is everything up to and including the opening quote and group 2 the
            // still-escaped value; the rebuild below closes with a double quote.
            var text = match.Groups[2].Value;
            var replaced = OfficeXml.EscapedAttribute(
                PlaceholderPattern.ApplyValues(dates(OfficeXml.Unescaped(text)), values));
            if (replaced == text)
            {
                continue;
            }

            content.Append(xml, copied, match.Index - copied);
            content.Append(match.Groups[1].Value).Append(replaced).Append('"');
            copied = match.Index + match.Length;
            count++;
        }

        if (count == 0)
        {
            // The input string itself is returned when nothing changed.
            return (xml, 0);
        }

        content.Append(xml, copied, xml.Length - copied);
        return (content.ToString(), count);
    }

    private static (string Content, int Count) SubstituteContainer(
        IReadOnlyDictionary<string, string> values, string container, string textElement,
        Func<string, string> dates)
    {
        var runs = new Runs(container, textElement);
        // A container without text elements has nothing to substitute.
        if (runs.Matches.Count == 0)
        {
            return (container, 0);
        }

        // Placeholders and date tokens are matched on the joined text, so one
        // split across several runs is still found.
        var spans = OfficeXml.Placeholder.Matches(runs.Joined)
            .Concat(DateToken.Matcher.Matches(runs.Joined))
            .Select(match => (Index: match.Index, Length: match.Length))
            .Distinct()
            .OrderByDescending(span => span.Index)
            .ToList();
        // The spans come from both matchers; Distinct drops a span both found, and descending
        // order means replacing a later span never shifts the offsets of an earlier one in the run
        // texts.
        if (spans.Count == 0)
        {
            return (container, 0);
        }

        // Run texts are still XML-escaped, matching the offsets in Joined.
        var runTexts = runs.Matches.Select(match => match.Groups[2].Value).ToList();
        var count = 0;
        foreach (var (index, length) in spans)
        {
            // Joined holds escaped text, so the span is unescaped before substitution and escaped
            // again afterwards.
            var original = OfficeXml.Unescaped(runs.Joined.Substring(index, length));
            var replaced = PlaceholderPattern.ApplyValues(dates(original), values);
            if (replaced == original)
            {
                continue;
            }

            var escaped = OfficeXml.Escaped(replaced);
            // CRLF is collapsed first so it gives one break, not two: "a\r\nb" becomes "a\nb",
            // then "a</w:t><w:br/><w:t xml:space=\"preserve\">b".
            if (textElement == "w:t" && escaped.AsSpan().IndexOfAny(LineBreaks) >= 0)
            {
                // A typed row or break survives inside a Word paragraph as a
                // run break, not a raw control character.
                escaped = string.Join(
                    "</w:t><w:br/><w:t xml:space=\"preserve\">",
                    escaped.Replace("\r\n", "\n", StringComparison.Ordinal).Split(LineBreaks));
            }
            // Counts only spans whose text actually changed.
            count++;
            // Each run overlapping the span has its overlapping part cut out; Starts and Lengths
            // are offsets in the original Joined.
            for (var i = 0; i < runs.Matches.Count; i++)
            {
                var start = runs.Starts[i];
                var end = start + runs.Lengths[i];
                var from = Math.Max(start, index);
                var to = Math.Min(end, index + length);
                if (from >= to)
                {
                    continue;
                }

                // The run holding the span's start takes the whole replacement and later runs lose
                // their share; with runs "{{na" and "me}}" at 0 and 4 and a span at 0 of length 8,
                // run 0 becomes the value and run 1 becomes empty.
                var replacement = index >= start ? escaped : string.Empty;
                var existing = runTexts[i];
                runTexts[i] = existing[..(from - start)] + replacement + existing[(to - start)..];
            }
        }

        // Reached when every span resolved to its own text.
        if (count == 0)
        {
            return (container, 0);
        }

        // Markup between runs and each run's open and close tags (groups 1 and 3) are copied; only
        // the inner text is replaced.
        var output = new StringBuilder(container.Length);
        var written = 0;
        for (var i = 0; i < runs.Matches.Count; i++)
        {
            var match = runs.Matches[i];
            output.Append(container, written, match.Index - written);
            // A run whose new text starts or ends with whitespace gets xml:space="preserve" on its
            // open tag.
            output.Append(PreservingSpace(match.Groups[1].Value, runTexts[i]));
            output.Append(runTexts[i]);
            output.Append(match.Groups[3].Value);
            written = match.Index + match.Length;
        }

        output.Append(container, written, container.Length - written);
        return (output.ToString(), count);
    }

    private static string PreservingSpace(string openTag, string text)
    {
        // Empty text, or text without whitespace at either end, keeps the tag as it is.
        if (text.Length == 0 || (!char.IsWhiteSpace(text[0]) && !char.IsWhiteSpace(text[^1])))
        {
            return openTag;
        }

        // Any existing xml:space attribute is left as written.
        if (openTag.Contains("xml:space", StringComparison.Ordinal))
        {
            return openTag;
        }

        // Drops the final '>' and appends the attribute, so "<w:t>" becomes "<w:t
        // xml:space=\"preserve\">".
        return openTag[..^1] + " xml:space=\"preserve\">";
    }

    /// <summary>
    /// The text elements of one container joined in order, with each match's
    /// placement, so a placeholder written across several runs can be matched
    /// and redistributed back.
    /// </summary>
    private sealed class Runs
    {
        /// <summary>
        /// Starts[i] and Lengths[i] place the inner text of Matches[i] within Joined; runs "ab" and
        /// "cde" give Starts 0 and 2, Lengths 2 and 3, and Joined "abcde".
        /// </summary>
        public Runs(string container, string textElement)
        {
            Matches = OfficeXml.Run(textElement).Matches(container).Cast<Match>().ToList();

            var joined = new StringBuilder();
            foreach (var match in Matches)
            {
                var text = match.Groups[2].Value;
                Starts.Add(joined.Length);
                Lengths.Add(text.Length);
                joined.Append(text);
            }

            Joined = joined.ToString();
        }

        public List<Match> Matches { get; }

        public List<int> Starts { get; } = [];

        public List<int> Lengths { get; } = [];

        public string Joined { get; }
    }
}
