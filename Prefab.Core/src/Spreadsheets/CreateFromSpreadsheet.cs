using Prefab.Core.Deploy;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Spreadsheets;

/// <summary>
/// The outcome of creating from a spreadsheet: the folders landed, the ones a
/// tool will show, the rows that failed, and a message for each.
/// </summary>
public sealed record SpreadsheetOutcome(
    IReadOnlyList<string> Created,
    IReadOnlyList<string> ToReveal,
    IReadOnlyList<string> Failed,
    IReadOnlyList<string> Skipped,
    IReadOnlyList<PrefabReport> Notes,
    string? ReportTitle,
    string? ReportMessage);

/// <summary>
/// A workbook held up against a template, ready to be created from.
///
/// A tool reads the file, builds this, shows <see cref="Title"/> and
/// <see cref="Message"/> into its confirmation, then calls
/// <see cref="CreateAsync"/> with the destination and the folder it chose.
/// It touches no dialog of its own.
///
/// <see cref="Prepare"/> asks the variables once - the very prompt every
/// creation path uses - so the defaults are the values this PC would otherwise
/// type, and it does no I/O. One prepared value answers both the confirmation
/// and the creation, so they can never disagree about the folders the run gives.
/// </summary>
public sealed class CreateFromSpreadsheet
{
    /// <summary>
    /// The message the tool's file chooser opens with.
    /// </summary>
    public const string ChooseFileMessage =
        "Choose an Excel workbook or a CSV. The first row names the columns.";

    /// <summary>
    /// The OK button of the tool's file chooser.
    /// </summary>
    public const string ChooseFileButton = "Choose";

    /// <summary>
    /// The secondary button of every creation flow's location chooser.
    /// </summary>
    public const string ChooseWhereButton = "Choose Where…";

    /// <summary>
    /// The OK button of every creation flow's location chooser.
    /// </summary>
    public const string CreateHereButton = "Create Here";

    private const int Shown = 8;

    private readonly Func<Guid, Template> _provider;
    private readonly string _fileName;

    private CreateFromSpreadsheet(
        SpreadsheetRows sheet,
        string fileName,
        Template template,
        Func<Guid, Template> provider,
        IReadOnlyList<TemplateVariable> variables,
        IReadOnlyDictionary<int, string> columns,
        SpreadsheetPlan plan)
    {
        Sheet = sheet;
        Template = template;
        Variables = variables;
        Columns = columns;
        Plan = plan;

        _fileName = fileName;
        _provider = provider;
    }

    /// <summary>
    /// The message a tool shows when <see cref="SpreadsheetRows.Read"/> could
    /// not open the file.
    /// </summary>
    public static string CouldNotRead(string fileName) =>
        $"Prefab could not read {fileName}. Save it as an Excel workbook (.xlsx) or as CSV and try again.";

    /// <summary>
    /// Asks the template's variables once, holds the workbook up against what
    /// they turn out to be, and returns the prepared run. <paramref name="provider"/>
    /// resolves the template's bundled subfolders and is carried to
    /// <see cref="CreateAsync"/>, which makes the same calls this makes.
    /// </summary>
    public static CreateFromSpreadsheet Prepare(
        SpreadsheetRows sheet,
        string fileName,
        Template template,
        Func<Guid, Template> provider,
        IReadOnlyList<TemplateVariable> globals,
        IVariableResolver resolver,
        string dateFormat = "",
        System.Globalization.CultureInfo? culture = null,
        TimeZoneInfo? zone = null)
    {
        // The prompt runs once, here, and its answers become the defaults for every row.
        // CreateAsync never prompts again, so the confirmation and the creation work from the same
        // values.
        var variables = resolver.PromptVariables(template, provider, globals);

        // Columns are keyed by header index. A header that names no placeholder has no entry, and
        // that absence is how Summary tells used columns from unused ones.
        var columns = SpreadsheetRows.ColumnKeys(sheet.Headers, variables);

        // A column supplies its own row's value; an empty cell falls back to
        // the variable's default, as a CSV and a token do.
        var defaults = new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var variable in variables)
        {
            // Defaults are keyed ordinally by variable key, the same comparison Summary uses to
            // test Columns.Values. Keys that differ only in case count as different variables.
            defaults[variable.Key] = resolver.ResolvedDefault(variable);
        }

        // The plan is fixed here, before the confirmation is shown. CreateAsync works from
        // Plan.Ready and does not read the sheet again, so what it creates matches what the user
        // confirmed.
        var plan = sheet.Plan(columns, variables, defaults, dateFormat, culture, zone);

        return new CreateFromSpreadsheet(sheet, fileName, template, provider, variables, columns, plan);
    }

    /// <summary>
    /// The template the rows fill are copies of.
    /// </summary>
    public Template Template { get; }

    /// <summary>
    /// The workbook, exactly as it was given.
    /// </summary>
    public SpreadsheetRows Sheet { get; }

    /// <summary>
    /// The variables bound to columns, and the defaults given to every row -
    /// the same prompt a CSV or a token would have asked.
    /// </summary>
    public IReadOnlyList<TemplateVariable> Variables { get; }

    /// <summary>
    /// Each column that supplies a placeholder, mapped to the key it supplies.
    /// A column that matches none is <see cref="Sheet"/>'s header for it and
    /// plays no part in the creation.
    /// </summary>
    public IReadOnlyDictionary<int, string> Columns { get; }

    /// <summary>
    /// The rows this run would create, and the ones it would not.
    /// </summary>
    public SpreadsheetPlan Plan { get; }

    /// <summary>
    /// Whether there is at least one folder to create. Every row needing one
    /// is a workbook that is not what the wizard expects.
    /// </summary>
    public bool CanCreate => Plan.Ready.Count > 0;

    /// <summary>
    /// The confirmation's heading - what <see cref="CreateAsync"/> creates, or
    /// the reason it creates nothing.
    /// </summary>
    public string Title => CanCreate
        ? $"Create {Plan.Ready.Count} from “{Template.Name}”?"
        : Sheet.Rows.Count == 0
            ? $"{_fileName} has no rows below its headers"
            : $"Nothing to create from {_fileName}";

    /// <summary>
    /// Every line of the confirmation's message: the columns this run would
    /// use, the columns it leaves out, the variables no column supplies (they
    /// take their defaults), the dates this PC could not read, and the rows
    /// that will be skipped and why.
    /// </summary>
    public IReadOnlyList<string> Summary
    {
        get
        {
            var lines = new List<string>();
            // The interpolated string turns each doubled brace into a single literal brace. A
            // header "Client" bound to key client is shown as "Client → {{client}}".
            var used = Columns
                .OrderBy(pair => pair.Key)
                .Select(pair => $"{Sheet.Headers[pair.Key]} → {{{{{pair.Value}}}}}")
                .ToList();

            lines.Add(used.Count == 0
                ? "No column matches a placeholder in this template. " +
                    "A column fills the placeholder its header names."
                : $"Columns used: {string.Join(", ", used)}");

            // Blank headers are left out so that an empty trailing column does not show up as an
            // empty name in the "Not used" list.
            var ignored = Sheet.Headers
                .Where((header, index) => !Columns.ContainsKey(index) && header.Length > 0)
                .ToList();

            if (ignored.Count > 0)
            {
                lines.Add($"Not used: {string.Join(", ", ignored)}");
            }

            // Variable labels are listed here, not keys. The match against Columns.Values is still
            // made on the key.
            var unfilled = Variables
                .Where(variable => !Columns.Values.Contains(variable.Key, StringComparer.Ordinal))
                .Select(variable => variable.Label)
                .ToList();

            if (unfilled.Count > 0)
            {
                lines.Add($"No column for {string.Join(", ", unfilled)} - " +
                    "each row gets the default.");
            }

            if (Plan.UnreadDates.Count > 0)
            {
                // Only the first eight row numbers are listed, and the rest are summed into "and N
                // more". With 11 unread rows the line ends "and 3 more". The invariant culture
                // keeps row numbers free of group separators.
                var listed = string.Join(", ", Plan.UnreadDates.Take(Shown)
                    .Select(row => row.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                var more = Plan.UnreadDates.Count > Shown
                    ? $" and {Plan.UnreadDates.Count - Shown} more"
                    : string.Empty;

                lines.Add(
                    $"Not read as a date in row{(Plan.UnreadDates.Count == 1 ? string.Empty : "s")} " +
                    $"{listed}{more}. " +
                    "Those rows use the cell as written for {{date}} and today for every other date. " +
                    $"Write dates as 2026-03-14, or the way this PC shows them.");
            }

            if (Plan.Skipped.Count > 0)
            {
                // Skipped reasons are capped at eight in the same way, so a badly shaped workbook
                // cannot make the confirmation unreadable.
                lines.Add("Skipped:\n" + string.Join(
                    "\n",
                    Plan.Skipped.Take(Shown)) +
                    (Plan.Skipped.Count > Shown ? $"\nand {Plan.Skipped.Count - Shown} more" : string.Empty));
            }

            return lines;
        }
    }

    /// <summary>
    /// <see cref="Summary"/> as one message, each line on its own lines.
    /// </summary>
    public string Message => string.Join("\n\n", Summary);

    /// <summary>
    /// The secondary button's heading when the tool asks where the rows go.
    /// </summary>
    public string ChooseWhereMessage =>
        $"Choose where to create {Plan.Ready.Count} from “{Template.Name}”";

    /// <summary>
    /// The confirmation's primary button: where the rows are created.
    /// </summary>
    public Task<CreateDestination> WhereAsync(CancellationToken cancellationToken = default) =>
        CreateIn.DecideAsync(Template, cancellationToken);

    /// <summary>
    /// Creates every ready row under <paramref name="targetDirectory"/>.
    ///
    /// The reports behind a row's result that are not failures are what a
    /// tool appends to its dialog; the failure messages are what the report
    /// dialog lists.
    /// </summary>
    public async Task<SpreadsheetOutcome> CreateAsync(
        ITemplateDeployer deployer,
        string targetDirectory,
        CancellationToken cancellationToken = default)
    {
        // This is checked before any row runs, so a missing destination fails the whole call once
        // instead of once for each row.
        if (!Directory.Exists(targetDirectory))
        {
            throw new DirectoryNotFoundException("There is no folder at " + targetDirectory);
        }

        var created = new List<string>();
        var failed = new List<string>();
        var notes = new List<PrefabReport>();

        foreach (var row in Plan.Ready)
        {
            // Cancellation is checked between rows. Rows already created stay on disk, and the
            // exception means no outcome is returned for them.
            cancellationToken.ThrowIfCancellationRequested();

            DeployResult result;

            try
            {
                // Every row deploys the same template into the same directory, with only its own
                // values changed.
                result = await deployer.DeployAsync(
                    Template, targetDirectory, row.Values, _provider, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any exception other than cancellation is recorded against its row and the loop
                // moves on, so one bad row does not stop the rows after it.
                failed.Add($"Row {row.Row}: {ex.Message}");
                continue;
            }

            foreach (var report in result.Reports)
            {
                // Non-failure reports are kept even for rows that failed, and a report equal to
                // one already kept is added only once. Identical notes repeated across many rows
                // therefore show up a single time.
                if (report.Kind != ReportKind.Failure && !notes.Contains(report))
                {
                    notes.Add(report);
                }
            }

            if (result.Success)
            {
                var path = result.CreatedPath;
                // Paths are compared case-insensitively, so two rows that resolve to the same
                // folder are listed once.
                if (path is not null && !created.Contains(path, StringComparer.OrdinalIgnoreCase))
                {
                    created.Add(path);
                }

                continue;
            }

            var reasons = result.Reports
                .Where(report => report.Kind == ReportKind.Failure)
                .ToList();

            // A failed result with no Failure-kind report still needs a reason, so every report's
            // message is used instead, which keeps the row's line from being empty.
            if (reasons.Count == 0)
            {
                reasons = result.Reports.ToList();
            }

            failed.Add($"Row {row.Row}: {string.Join("; ", reasons.Select(report => report.Message))}");
        }

        // The total counts every sheet row, skipped rows included. With 10 rows, 2 skipped and 1
        // failed, the log reads "Created 7 of 10".
        PrefabLog.Write(
            $"Created {Plan.Ready.Count - failed.Count} of {Sheet.Rows.Count} " +
            $"from '{Template.Name}' into {targetDirectory}");

        // A run with failures, or a workbook row that was no folder at all,
        // reports what became of every row, not just the ones that created.
        string? reportTitle = null;
        string? reportMessage = null;

        // When every row is ready and every row succeeds, both report values stay null. A tool can
        // use that to skip the report dialog entirely.
        if (failed.Count > 0 || Plan.Skipped.Count > 0)
        {
            // This uses the same arithmetic as the log line above, so the dialog heading and the
            // log always agree on the count.
            reportTitle = $"Created {Plan.Ready.Count - failed.Count} of " +
                $"{Sheet.Rows.Count} from “{Template.Name}”";

            var message = new List<string>();

            if (Plan.Skipped.Count > 0)
            {
                // Like the confirmation, the report lists at most eight skipped rows and eight
                // failures.
                message.Add($"{Plan.Skipped.Count} skipped, each with its reason:\n" +
                    string.Join("\n", Plan.Skipped.Take(Shown)));
            }

            if (failed.Count > 0)
            {
                message.Add($"{failed.Count} failed:\n" +
                    string.Join("\n", failed.Take(Shown)));
            }

            reportMessage = string.Join("\n\n", message);
        }

        // Created folders are returned for revealing only when the template asks for it. Otherwise
        // an empty list is returned, never null.
        return new SpreadsheetOutcome(
            created,
            Template.RevealInFinder ? created : new List<string>(),
            failed,
            Plan.Skipped,
            notes,
            reportTitle,
            reportMessage);
    }
}

/// <summary>
/// One workbook row, turned into the values its columns supplied.
/// </summary>
public sealed record PlannedRow(
    int Row,
    IReadOnlyDictionary<string, string> Values);

/// <summary>
/// What creating from a workbook would do.
/// </summary>
/// <param name="Ready">The rows that will produce a folder.</param>
/// <param name="Skipped">The rows that will not, each with its reason.</param>
/// <param name="UnreadDates">The rows whose {{date}} cell was a date this PC
/// could not read - they fill {{date}} with the cell as written and the other
/// dates with today, which a confirmation says rather than hiding.</param>
public sealed record SpreadsheetPlan(
    IReadOnlyList<PlannedRow> Ready,
    IReadOnlyList<string> Skipped,
    IReadOnlyList<int> UnreadDates);
