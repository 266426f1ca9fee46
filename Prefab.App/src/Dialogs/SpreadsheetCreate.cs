using Microsoft.UI.Xaml;
using Prefab.Core.Deploy;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Prefab.Core.Spreadsheets;

namespace Prefab.App.Dialogs;

/// <summary>
/// Runs one spreadsheet creation from choosing the table to the closing report. Each step that the
/// user cancels returns without a message.
/// </summary>
public static class SpreadsheetCreate
{
    public const string FailedTitle = "Creation Failed";

    public static async Task RunAsync(
        XamlRoot root, Template template, SpreadsheetSurface surface,
        Func<string, CancellationToken, Task<SpreadsheetRows?>> read,
        Func<SpreadsheetRows, string, CreateFromSpreadsheet> prepare,
        ITemplateDeployer deployer, CancellationToken cancellationToken = default)
    {
        // Choosing the table is outside the try. Escape here is not an error.
        var path = await surface.ChooseFile();
        if (path is null) return;

        var name = Path.GetFileName(path);
        // A null from read means the table could not be read. That is reported by file name only,
        // not by full path.
        var rows = await read(path, cancellationToken);
        if (rows is null)
        {
            await MessageDialog.ShowAsync(root, FailedTitle,
                CreateFromSpreadsheet.CouldNotRead(name), null, null, "OK");
            return;
        }

        // Every name is decided before a folder is offered or a byte is written.
        var run = prepare(rows, name);
        // When nothing can be created, the run's own title and message explain why, and no folder
        // is ever asked for.
        if (!run.CanCreate)
        {
            await MessageDialog.ShowAsync(root, run.Title, run.Message, null, null, "OK");
            return;
        }

        // Only the affirmative button continues. Cancel or dismissal ends the run before any
        // folder is chosen.
        if (!await MessageDialog.ShowAsync(root, run.Title, run.Message,
            null, "Choose Where…", "Cancel")) return;

        // One folder choice for the whole run.
        var destination = await run.WhereAsync(cancellationToken) switch
        {
            CreateDestination.GoStraightIn go => go.Path,
            CreateDestination.Ask ask => await surface.ChooseFolder(ask, run.ChooseWhereMessage),
            _ => null,
        };
        // A null folder means the picker was dismissed or the destination case is unknown. Either
        // way nothing is written.
        if (destination is null) return;

        SpreadsheetOutcome outcome;
        try
        {
            outcome = await run.CreateAsync(deployer, destination, cancellationToken);
        }
        catch (DirectoryNotFoundException notFound)
        {
            // The chosen folder can be gone by the time a file is written.
            // Say that, not an internal error.
            await MessageDialog.ShowAsync(root, FailedTitle, notFound.Message,
                null, null, "OK");
            return;
        }

        // Revealing comes before the report, so the files are shown even while the notes dialog
        // waits.
        if (outcome.ToReveal.Count > 0) surface.Reveal(outcome.ToReveal);

        if (Report(outcome, template) is { } report)
            await MessageDialog.ShowAsync(root, report.Title, report.Message,
                outcome.Notes, null, "OK");
    }

    /// The run's own title and message win. Otherwise the notes give a title;
    /// a clean run returns nothing at all.
    public static (string Title, string? Message)? Report(SpreadsheetOutcome outcome, Template template)
    {
        if (outcome.ReportTitle is { } title)
            return (title, outcome.ReportMessage);

        // No report title and no notes means a clean run. The caller shows no dialog.
        if (outcome.Notes.Count <= 0) return null;
        // For example, three files with two notes gives "Created 3 from “Invoice”, with a few
        // notes".
        return ($"Created {outcome.Created.Count} from \u201C{template.Name}\u201D, " +
            "with a few notes", null);
    }
}
