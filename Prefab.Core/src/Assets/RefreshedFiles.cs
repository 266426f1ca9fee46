/*
 * Records what happened when each imported file was re-read from its source, turns the outcome
 * counts into a title, lines and reports for display, and writes successful results back into a
 * template. Each RefreshedFile carries either new text or a newly stored asset for one node.
 * SourceRefresh only counts and describes these until ApplyTo is called, which is the one step
 * that changes the template.
 */
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Core.Assets;

/// <summary>
/// The result of re-reading file contents from their original sources.
/// Nothing is applied to a template until ApplyTo is called.
/// </summary>
public sealed record RefreshedFile(
    Guid NodeId,
    string Name,
    string? SourcePath,
    string? SourceName,
    SourceRefreshOutcome Outcome)
{
    public string? Text { get; init; }

    public StoredAsset? Asset { get; init; }

    /// <summary>
    /// The default arm covers OnAMac and any other outcome, and names the recorded path only when
    /// there is one.
    /// </summary>
    public string Message => Outcome switch
    {
        SourceRefreshOutcome.Updated => $"Updated from {SourceName}",
        SourceRefreshOutcome.Unchanged => "Already up to date",
        SourceRefreshOutcome.Unavailable => $"Couldn't read {SourceName} - it may have moved or been deleted",
        _ => SourcePath is { Length: > 0 }
            ? $"'{Name}' was brought in on a Mac, from {SourcePath}. That original is not on this PC, " +
              "so it was not re-read. It stays as it is, and can be updated on the Mac."
            : $"'{Name}' was brought in on a Mac. That original is not on this PC, so it was not re-read. " +
              "It stays as it is, and can be updated on the Mac.",
    };
}

public sealed record SourceRefresh(Template Template, IReadOnlyList<RefreshedFile> Files)
{
    /// <summary>
    /// Mac files were never re-read, so they are left out of Checked; for example, 5 files with 2
    /// on a Mac give Checked 3 and the title "Checked 3 Files".
    /// </summary>
    public int Checked => Files.Count - OnAMac;
    public int Updated => Count(SourceRefreshOutcome.Updated);
    public int Unavailable => Count(SourceRefreshOutcome.Unavailable);
    public int OnAMac => Count(SourceRefreshOutcome.OnAMac);

    private int Count(SourceRefreshOutcome outcome) => Files.Count(file => file.Outcome == outcome);

    public string Title => Checked == 0 ? "Nothing to Refresh" : $"Checked {Checked} File{(Checked == 1 ? "" : "s")}";

    public IReadOnlyList<string> Lines
    {
        get
        {
            var lines = new List<string>();

            // An empty list also leaves Checked at 0, so the title reads "Nothing to Refresh" and
            // this line explains why.
            if (Files.Count == 0)
                lines.Add("None of the files in this template were imported from disk, so there is nothing to re-read. " +
                          "Files created in Prefab are edited here.");

            if (Checked > 0)
            {
                lines.Add(Updated == 0 ? "Everything was already up to date." : $"{Updated} updated to the latest version.");
                if (Unavailable > 0)
                    lines.Add($"{Unavailable} couldn't be read - those originals may have moved or been deleted.");
            }

            if (OnAMac > 0)
                lines.Add($"{OnAMac} can only be updated on a Mac - that is where those originals are.");

            return lines;
        }
    }

    public string Summary => Title + ". " + string.Join(" ", Lines);

    public IReadOnlyList<PrefabReport> Reports
    {
        get
        {
            var reports = new List<PrefabReport>();

            // Only unreadable and Mac-held files are reported: Mac ones as warnings, because they
            // can still be updated there, and unreadable ones as failures.
            reports.AddRange(
                from file in Files
                where file.Outcome is SourceRefreshOutcome.Unavailable or SourceRefreshOutcome.OnAMac
                select new PrefabReport(
                    file.Outcome == SourceRefreshOutcome.OnAMac ? ReportKind.Warning : ReportKind.Failure,
                    file.Message));

            return reports;
        }
    }

    /// <summary>
    /// Applies every successful update to the template, resolving each file by
    /// its node's identity rather than by searching by name, where the same
    /// name may load into several places on a page.
    /// </summary>
    public void ApplyTo(Template template)
    {
        foreach (var file in Files)
        {
            if (file.Outcome != SourceRefreshOutcome.Updated) continue;

            var node = TemplateTree.Find(file.NodeId, template.RootNodes);
            // Skips a node that has been removed or whose source path has changed since the
            // refresh ran, so a stale result never overwrites newer content.
            if (node is null || node.FileSourcePath != file.SourcePath) continue;

            // An asset replaces only a node that already holds an asset, and text only a node that
            // does not, so a result of the wrong kind is ignored.
            if (file.Asset is { } asset && node.HasFileAsset)
            {
                node.FileAssetId = asset.Id;
                // The size is clamped before the cast so that a file over int.MaxValue bytes does
                // not wrap to a negative size.
                node.FileAssetSize = (int)Math.Min(asset.Size, int.MaxValue);
            }
            else if (file.Text is not null && !node.HasFileAsset)
            {
                node.FileContent = file.Text;
            }
        }
    }
}
