using System.Security.Cryptography;
using Prefab.Core.Assets;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;


namespace Prefab.Automation;

/// <summary>
/// Applies one watched folder's active rules to one file at a time. Claimed paths and the preview
/// counter offset persist across files, so one instance serves a whole pass and a dry run sees the
/// names earlier files would have taken.
/// </summary>
public sealed class WatchedFileProcessor
{
    private readonly WatchedFolder Folder;
    private readonly WatchedFolderStore Store;
    private readonly IAssetStore Assets;
    private readonly IActionRunner Actions;
    private readonly bool IsDryRun;
    private readonly string DateFormat;
    private readonly Func<DateTimeOffset>? Now;

    public const string DuplicatesFolderName = "_Duplicates";

    // Hashing duplicate content is worthwhile, but it is the one step here that reads
    // every byte of a file, so it is capped rather than done for everything.
    private const long HashSizeLimit = 1_000_000_000;


    /// <summary>   Skips files that claimed by an earlier rule that has not written them yet. </summary>
    public HashSet<string> ClaimedPaths { get; }

    /// <summary>    Added to the counter while resolving, so that counters keep  advancing during a dry run.  </summary>
    public int PreviewCounterOffset { get; set; } = 0;

    // Notes left for the user while this file was processed.
    public List<PrefabReport> Reports { get; }

    public WatchedFileProcessor(WatchedFolder folder, WatchedFolderStore store, IAssetStore assets, IActionRunner? actions = null, bool isDryRun = false, string dateFormat = "", Func<DateTimeOffset>? now = null)
    {
        Folder = folder;
        Store = store;
        Assets = assets;
        Actions = actions!;

        IsDryRun = isDryRun;
        DateFormat = dateFormat;

        // The injected clock, when there is one, is what makes captured and created dates
        // deterministic under test.
        Now = now;

        // Claims ignore case, so two names that differ only in case count as the same destination.
        ClaimedPaths = new(StringComparer.OrdinalIgnoreCase);
        Reports = [];
    }

    private bool ShouldProcess(string file)
    {
        (string fingerprint, string content, Guid? folder)? marker = ProcessedMarker.Parse(ProcessedMarker.Read(file));

        if (marker is null)
        {
            return true;
        }

        // The marker says which folder it settled, so that a copy left behind after a
        // folder is removed can never pass as that folder's.
        if (marker.Value.folder is Guid folderID && folderID != Folder.Id)
        {
            // A marker from another folder never counts. The file is processed as if it had no
            // marker.
            return true;
        }

        // Editing the rules changes the fingerprint, and is a reason to run again.
        if (marker.Value.fingerprint != Fingerprint)
        {
            return true;
        }

        // A file that is only ever watched for its name does not change when it is edited,
        // so the same label reappearing there must not be mistaken for an edit.
        return WatchesEdits && marker.Value.content != ContentStamp(file);
    }

    private void MarkProcessed(string file)
    {
        ProcessedMarker.Write(file, Folder);
    }

    /// <summary>       A change to the rules, which is a reason to settle the folder again.       </summary>
    private string Fingerprint => ProcessedMarker.Fingerprint(Folder);

    /// <summary>        The content is worth stamping only when something actually reads it.        </summary>
    private bool WatchesEdits => ActiveRules().Any(rule => rule.Trigger is ActionTrigger.WhenFileAddedTrigger added && added.Match?.IncludeModified == true);

    private static string? ContentStamp(string file)
    {
        return ProcessedMarker.ContentStamp(file);
    }

    /// <summary>
    /// Runs every active rule against one file, in order, renaming the file as it goes and
    /// following it to its new name.
    /// </summary>
    public async Task<IReadOnlyList<RuleRunEntry>> ProcessAsync(string file, string root, CancellationToken cancellationToken = default)
    {
        // A file already settled under the current rules returns no entries and is not marked
        // again.
        if (!ShouldProcess(file))
        {
            return [];
        }

        string current = file;
        List<RuleRunEntry> entries = [];

        foreach (ActionDefinition rule in ActiveRules())
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each rule's match is tested against the current path, so an earlier rename or move
            // can bring a file into a later rule's match, or take it out.
            if (rule.Trigger is not ActionTrigger.WhenFileAddedTrigger added || !FileMatching.Matches(added.Match, current))
            {
                continue;
            }

            switch (rule.ActionType)
            {
                case ActionType.RenameFileAction rename:
                    {
                        RuleRunEntry? entry = Rename(current, rename.Pattern, rename.OnCollision, rule.Name);

                        if (entry != null)
                        {
                            // Later rules match and act on the renamed path, not the file as it
                            // arrived.
                            current = entry.ToPath;
                            entries.Add(entry);
                        }

                        break;
                    }

                case ActionType.MoveToSubfolderAction move:
                    {
                        RuleRunEntry? entry = Move(current, move.Name, root, rule.Name);

                        if (entry != null)
                        {
                            current = entry.ToPath;
                            entries.Add(entry);
                        }

                        break;
                    }

                case ActionType.SortByKindAction:
                    {
                        // Reuses the move, so that a file settled already is left in its folder.
                        RuleRunEntry? entry = Move(current, FileKinds.FolderName(FileKinds.Of(current)), root, rule.Name);

                        if (entry != null)
                        {
                            current = entry.ToPath;
                            entries.Add(entry);
                        }

                        break;
                    }

                case ActionType.SkipDuplicatesAction duplicates:
                    {
                        RuleRunEntry? entry = await HandleDuplicateAsync(current, root, duplicates.Policy, rule.Name, cancellationToken);

                        if (entry != null)
                        {
                            // Once a duplicate is handled, the loop stops, so later rules in the
                            // list never see this file.
                            entries.Add(entry);

                            // A second copy is the whole answer, and it must not be run
                            // by the rules that would sort it onward. That would leave a
                            // copy of the file beyond its own name on each pass.
                            if (!IsDryRun)
                            {
                                // The marker goes on the entry's destination. For a removed
                                // duplicate, that path no longer exists.
                                MarkProcessed(entry.ToPath);
                            }

                            return entries;
                        }

                        break;
                    }

                case ActionType.TerminalCommandAction terminal:
                    {
                        RuleRunEntry? entry = await RunCommandAsync(terminal.Command, current, rule.Name, cancellationToken);

                        if (entry != null)
                        {
                            entries.Add(entry);
                        }

                        break;
                    }

                case ActionType.ApplyFinderTagAction finderTag:
                    {
                        // There are no file tags to write.
                        Reports.Add(new PrefabReport(ReportKind.NotOnWindows, $"'{rule.Name}' would tag '{Path.GetFileName(current)}' as '{finderTag.Tag.Name}'. " + "Windows has no file tags, so nothing was applied."));
                        break;
                    }

                case ActionType.ConvertImageAction convert:
                    {
                        RuleRunEntry? entry = await ConvertAsync(current, convert, rule.Name, cancellationToken);

                        if (entry != null)
                        {
                            current = entry.ToPath;
                            entries.Add(entry);
                        }

                        break;
                    }

                case ActionType.ResizeImageAction resize:
                    {
                        // Resize and strip write over the file in place, so the current path stays
                        // the same.
                        RuleRunEntry? entry = await RewriteAsync(current, rule.Name, resize.KeepOriginal, new ImageRewrite.Resize(resize.MaxDimension), cancellationToken);

                        if (entry != null)
                        {
                            entries.Add(entry);
                        }

                        break;
                    }

                case ActionType.StripMetadataAction strip:
                    {
                        RuleRunEntry? entry = await RewriteAsync(current, rule.Name, strip.KeepOriginal, new ImageRewrite.StripMetadata(), cancellationToken);

                        if (entry != null)
                        {
                            entries.Add(entry);
                        }

                        break;
                    }

                // These act on a file already in the library, so they never run here.
                case ActionType.OpenInAppAction:
                case ActionType.RevealInFinderAction:
                    break;

                case ActionType.UnknownAction unknown:
                    {
                        // An action this version does not know about is skipped rather
                        // than guessed at, which would change the file.
                        Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule.Name}' uses an action ('{unknown.CaseName}') this version does not know how to run."));
                        break;
                    }
            }
        }

        // A dry run never touches the file, so there is nothing to settle, and recording
        // the outcome would stop the real run from doing the work.
        if (entries.Count > 0 && !IsDryRun)
        {
            MarkProcessed(current);
        }

        return entries;
    }

    private IEnumerable<ActionDefinition> ActiveRules()
    {
        return Folder.ActiveRules;
    }

    private RuleRunEntry? Rename(string file, string pattern, CollisionPolicy onCollision, string rule)
    {
        // A dry run still moves the rule's own counter, with a scratch offset, because
        // each file before it must count as though it were renamed.
        string directory = Path.GetDirectoryName(file)!;
        // During a dry run the counter is only peeked, never advanced, and the offset stands in
        // for the files previewed before this one. With a stored counter of 7 and an offset of 2,
        // this file previews as 9 while the store still holds 7.
        string name = RenamePattern.Resolve(pattern, Path.GetFileName(file), Folder.Values, () => (IsDryRun ? Store.PeekCounter(Folder.Id, pattern) + PreviewCounterOffset : Store.NextCounter(Folder.Id, pattern)), () => FileDates.Captured(file), () => FileDates.Created(file), DateFormat, Now);

        // A pattern that resolves to the current name is no change at all, so no entry is made and
        // the file is not marked for this rule.
        if (name == Path.GetFileName(file))
        {
            return null;
        }

        string? proposed = AvailableName(name, directory, onCollision);

        if (proposed is null)
        {
            return null;
        }

        string destination = Path.Combine(directory, proposed);

        if (IsDryRun)
        {
            // The preview writes nothing to disk, so the claim is the only thing that keeps a
            // later file in the same pass from being shown the same destination.
            ClaimedPaths.Add(destination);
            return Entry(file, destination, rule);
        }

        try
        {
            File.Move(file, destination);
            return Entry(file, destination, rule);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not rename {Path.GetFileName(file)}: {failure.Message}");
            Reports.Add(new PrefabReport(ReportKind.Warning, $"Could not rename '{Path.GetFileName(file)}'."));
            return null;
        }
    }

    private RuleRunEntry? Move(string file, string subfolder, string root, string rule)
    {
        string resolved = RenamePattern.ResolveFolder(subfolder, Folder.Values, DateFormat, Now);

        // A folder pattern that resolves to nothing would move the file into the root itself, so
        // the rule does nothing.
        if (resolved.Length == 0)
        {
            return null;
        }

        string destinationDirectory = Path.Combine(root, resolved);

        // A file already in its destination folder is left where it is.
        if (string.Equals(Path.GetFullPath(Path.GetDirectoryName(file)!).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(destinationDirectory).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A clash in the destination always takes a counter suffix here; the rule's own collision
        // policy applies only to renames.
        string? name = AvailableName(Path.GetFileName(file), destinationDirectory, CollisionPolicy.RenameWithCounter);

        if (name is null)
        {
            return null;
        }

        string destination = Path.Combine(destinationDirectory, name);

        if (IsDryRun)
        {
            ClaimedPaths.Add(destination);
            return Entry(file, destination, rule);
        }

        try
        {
            // The directory is created only for a real move, so a dry run leaves no empty folders
            // behind.
            Directory.CreateDirectory(destinationDirectory);
            File.Move(file, destination);
            return Entry(file, destination, rule);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not move {Path.GetFileName(file)}: {failure.Message}");
            Reports.Add(new PrefabReport(ReportKind.Warning, $"Could not move '{Path.GetFileName(file)}'."));
            return null;
        }
    }

    private async Task<RuleRunEntry?> RunCommandAsync(TerminalCommand command, string file, string rule, CancellationToken cancellationToken)
    {
        // A command always does something, so it is never undone for the user, even on
        // the one file where nothing else happened.
        RuleRunEntry? irreversible = Entry(file, file, rule, irreversibleReason: "it ran a command");

        if (IsDryRun)
        {
            return irreversible;
        }

        // Actions comes from a nullable parameter passed through as non-null, so it is checked
        // here, after the dry-run return.
        if (Actions is null)
        {
            Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' was not run: this build cannot run commands here."));
            return null;
        }

        // The placeholders describe the matched file, and the file they point at is the
        // original, which the command is expected to produce instead.
        Dictionary<string, string> tokens = new(Folder.Values, StringComparer.Ordinal) { ["file"] = file, ["file_name"] = Path.GetFileName(file), ["folder"] = Path.GetDirectoryName(file)! };

        try
        {
            CommandResult result = await Actions.RunCommandAsync(command, Path.GetDirectoryName(file)!, tokens, cancellationToken);

            // A command that failed cannot be told otherwise, and the file is left as it was.
            if (result.TimedOut || result.ExitCode != 0)
            {
                Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' failed on '{Path.GetFileName(file)}': " + (result.TimedOut ? "it timed out" : $"exit code {result.ExitCode}")));
                return null;
            }

            return irreversible;
        }
        catch (Exception failure) when (failure is ActionException or IOException)
        {
            PrefabLog.Write($"'{rule}' failed on {Path.GetFileName(file)}: {failure.Message}");
            Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' failed on '{Path.GetFileName(file)}': {failure.Message}"));
            return null;
        }
    }

    private async Task<RuleRunEntry?> HandleDuplicateAsync(string file, string root, DuplicatePolicy policy, string rule, CancellationToken cancellationToken)
    {
        string? original = ExistingCopy(file, root);

        // A file with no match may be past the size limit rather than truly unique, but
        // without a result there is no duplicate to act on.
        if (original is null)
        {
            return null;
        }

        PrefabLog.Write($"{Path.GetFileName(file)} is the same as {Path.GetFileName(original)}");

        // Work out of the way, kept so that it can be looked at rather than lost.
        if (policy == DuplicatePolicy.MoveToDuplicatesFolder)
        {
            // Moving into the duplicates folder goes through the normal move, so it takes a
            // counter suffix on a name clash and adds its own claim during a dry run.
            return Move(file, DuplicatesFolderName, root, rule);
        }

        if (IsDryRun)
        {
            // This entry has the same from and to paths and no stored asset. It only shows that
            // the duplicate would be removed.
            return Entry(file, file, rule);
        }

        // Keep a copy to restore from, then remove the duplicate. Restoring writes the
        // copy back, so what went is never lost.
        string assetID;

        try
        {
            StoredAsset stored = await Assets.StoreAsync(file, cancellationToken);
            assetID = stored.Id;
        }
        catch (Exception failure) when (failure is IOException or AssetTooLargeException)
        {
            // Removing a file that cannot be kept would be final, so the duplicate is left.
            PrefabLog.Write($"Could not keep a copy of {Path.GetFileName(file)}, so leaving it alone");
            Reports.Add(new PrefabReport(ReportKind.Warning, $"'{Path.GetFileName(file)}' is a duplicate, but a copy could not be kept, so it was left alone."));
            return null;
        }

        try
        {
            // The file is deleted only after a copy was stored. If the delete fails, the stored
            // copy stays, but no entry is returned.
            File.Delete(file);
            return Entry(file, file, rule, originalAssetId: assetID);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // A failed delete is logged but not reported, unlike the other failures here.
            PrefabLog.Write($"Could not remove {Path.GetFileName(file)}: {failure.Message}");
            return null;
        }
    }

    private static string? ExistingCopy(string file, string root)
    {
        long? size = SizeOf(file);

        // Empty files are never treated as duplicates, since every empty file would match every
        // other. Files over the limit, and files that have vanished, count as unique too.
        if (size is null or 0 or > HashSizeLimit)
        {
            return null;
        }

        string? digest = null;

        // The file itself is not compared with itself, and the folder's own duplicates
        // are not looked at. The explicit separator is what keeps another folder ending
        // in this name from being skipped with it.
        foreach (string candidate in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
        {
            if (string.Equals(Path.GetFullPath(candidate), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (candidate.Contains($"{Path.DirectorySeparatorChar}{DuplicatesFolderName}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Size first, as it rules most files out without reading them at all.
            if (SizeOf(candidate) != size)
            {
                continue;
            }

            // The new file is hashed once, and only when the first candidate of the same size
            // turns up. Folders with no same-sized file never read it at all.
            digest ??= Sha256(file);

            // If the new file cannot be read, no comparison is possible, so the search ends with
            // no duplicate rather than trying other candidates.
            if (digest is null)
            {
                return null;
            }

            // A candidate that cannot be read hashes to null and so never matches the non-null
            // digest.
            if (Sha256(candidate) == digest)
            {
                return candidate;
            }
        }

        return null;
    }

    private async Task<RuleRunEntry?> ConvertAsync(string file, ActionType.ConvertImageAction convert, string rule, CancellationToken cancellationToken)
    {
        // A file already in the target format has nothing to do, and saying so as a
        // problem would mark it afterwards, which is wrong.
        if (string.Equals(Path.GetExtension(file).TrimStart('.'), convert.To.FileExtension(), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A format there is no encoder for cannot be written, so the file is left where
        // it was.
        if (!await ImageFile.CanWriteAsync(convert.To))
        {
            Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' cannot run: Windows has no encoder for " + convert.To.FileExtension() + " on this machine."));
            return null;
        }

        // A file that cannot be decoded is skipped before anything is written.
        try
        {
            // The file is decoded once before anything is written. A file that is not an image
            // fails here, and no output file is made.
            await ImageFile.DescribeAsync(file, cancellationToken);
        }
        catch (Exception failure) when (failure is ImagingException or IOException or UnauthorizedAccessException)
        {
            Skipped(rule, file, failure);
            return null;
        }

        string directory = Path.GetDirectoryName(file)!;
        string wanted = Path.GetFileNameWithoutExtension(file) + "." + convert.To.FileExtension();
        string? name = AvailableName(wanted, directory, CollisionPolicy.RenameWithCounter);

        if (name is null)
        {
            return null;
        }

        string destination = Path.Combine(directory, name);

        if (IsDryRun)
        {
            ClaimedPaths.Add(destination);
            return Entry(file, destination, rule);
        }

        try
        {
            await ImageFile.ConvertAsync(file, destination, convert.To, convert.Quality, cancellationToken);
        }
        catch (Exception failure) when (failure is ImagingException or IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not convert {Path.GetFileName(file)}: {failure.Message}");
            Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' could not convert '{Path.GetFileName(file)}': {failure.Message}"));
            // A failed conversion may leave a partial output file, so it is removed. The source is
            // never touched.
            TryDelete(destination);
            return null;
        }

        string? originalAssetID = null;

        if (convert.KeepOriginal)
        {
            originalAssetID = await KeepOriginalAsync(file, rule, cancellationToken);

            // Removing a file that cannot be kept would be final, so a failure here
            // leaves the original where it was.
            if (originalAssetID is null)
            {
                // The converted file stays next to the original, and the entry records both so the
                // user sees that the original is still there. The original is marked as settled
                // too, so a later pass does not convert it again.
                MarkProcessed(file);
                return Entry(file, destination, rule, irreversibleReason: "the original could not be kept, and is still in the folder");
            }
        }

        // The source is removed only after the new file exists and, when asked for, the original
        // has been stored.
        TryDelete(file);
        return Entry(file, destination, rule, originalAssetID, originalAssetID is null ? "the original was not kept" : null);
    }

    // Keeps an earlier version of a file, so that one that is altered or removed can be
    // written back: a resize writes over the old file in place, and removing the file
    // would lose it outright.
    private async Task<string?> KeepOriginalAsync(string file, string rule, CancellationToken cancellationToken)
    {
        try
        {
            StoredAsset stored = await Assets.StoreAsync(file, cancellationToken);
            return stored.Id;
        }
        catch (Exception failure) when (failure is IOException or AssetTooLargeException)
        {
            PrefabLog.Write($"Could not keep the original of {Path.GetFileName(file)}: {failure.Message}");
            Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' left '{Path.GetFileName(file)}' as it was: a copy of the original could not be stored."));
            return null;
        }
    }

    // Writes the new file beside the original and only replaces the source once the new
    // file exists, so that it is never destroyed to produce a result that could not be
    // written.
    private async Task<RuleRunEntry?> RewriteAsync(string file, string rule, bool keepOriginal, ImageRewrite transform, CancellationToken cancellationToken)
    {
        // A file that cannot be read as an image is skipped.
        ImageDescription description;

        try
        {
            description = await ImageFile.DescribeAsync(file, cancellationToken);
        }
        catch (Exception failure) when (failure is ImagingException or IOException or UnauthorizedAccessException)
        {
            Skipped(rule, file, failure);
            return null;
        }

        // An image that needs no change is not marked either, as later edits must be
        // able to change it.
        switch (transform)
        {
            // The cast to uint compares the longer side with the limit. A 4000×3000 image with a
            // limit of 4096 needs no change and is left unmarked.
            case ImageRewrite.Resize resize when (uint)Math.Max(description.PixelWidth, description.PixelHeight) <= resize.MaxDimension:
                return null;

            case ImageRewrite.StripMetadata when !description.HasIdentifyingMetadata:
                return null;
        }

        if (IsDryRun)
        {
            return Entry(file, file, rule);
        }

        // No extension, so that it is never tried as an image.
        string working = Path.Combine(Path.GetDirectoryName(file)!, $".prefab-{Guid.NewGuid():N}.tmp");

        try
        {
            switch (transform)
            {
                case ImageRewrite.Resize resize:
                    await ImageFile.ResizeAsync(file, working, resize.MaxDimension, cancellationToken);
                    break;

                case ImageRewrite.StripMetadata:
                    await ImageFile.StripMetadataAsync(file, working, cancellationToken);
                    break;
            }

            // The original is stored only once the new image was written, so a failure
            // before this leaves the file untouched.
            string? originalAssetID = null;

            if (keepOriginal)
            {
                originalAssetID = await KeepOriginalAsync(file, rule, cancellationToken);

                if (originalAssetID is null)
                {
                    // A rewrite whose original could not be stored is dropped, and the finally
                    // block removes the new image.
                    return null;
                }
            }

            // Overwriting replaces the source in one step, only after the new image and any stored
            // original exist.
            File.Move(working, file, overwrite: true);
            return Entry(file, file, rule, originalAssetID, originalAssetID is null ? "the original was not kept" : null);
        }
        catch (Exception failure) when (failure is ImagingException or IOException or UnauthorizedAccessException)
        {
            // A failure is reported rather than ending the run.
            PrefabLog.Write($"Could not rewrite {Path.GetFileName(file)}: {failure.Message}");
            Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' could not rewrite '{Path.GetFileName(file)}': {failure.Message}"));
            return null;
        }
        finally
        {
            // After a successful move the working file is gone, so this cleanup only happens after
            // a failure or an early return.
            if (File.Exists(working))
            {
                TryDelete(working);
            }
        }
    }

    private void Skipped(string rule, string file, Exception failure)
    {
        Reports.Add(new PrefabReport(ReportKind.Warning, $"'{rule}' skipped '{Path.GetFileName(file)}': {failure.Message}"));
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not remove {Path.GetFileName(path)}: {failure.Message}");
        }
    }

    private static RuleRunEntry Entry(string from, string to, string rule, string? originalAssetId = null, string? irreversibleReason = null)
    {
        // IsReversible stays null unless a reason is given. Only an irreversible entry sets it, to
        // false.
        return new RuleRunEntry { FromPath = from, ToPath = to, RuleName = rule, OriginalAssetId = originalAssetId, IsReversible = irreversibleReason == null ? null : false, IrreversibleReason = irreversibleReason };
    }

    /// <summary>
    /// Returns the name to use, or null when there is no name free in the folder.
    /// Skip means the file is already where it should be.
    /// </summary>
    private string? AvailableName(string proposed, string directory, CollisionPolicy onCollision)
    {
        bool IsTaken(string name)
        {
            string path = Path.Combine(directory, name);
            // A name counts as taken if it exists on disk or was claimed earlier in this pass. The
            // set ignores case, matching the usual case-insensitive Windows file system.
            return ClaimedPaths.Contains(path) || Path.Exists(path);
        }

        if (!IsTaken(proposed))
        {
            return proposed;
        }

        // With Skip, the rule does nothing when the name is taken. The file keeps its name and
        // later rules still see it.
        if (onCollision == CollisionPolicy.Skip)
        {
            return null;
        }

        // Only the last extension is split off, so "a.tar.gz" becomes "a.tar-2.gz".
        string stem = Path.GetFileNameWithoutExtension(proposed);
        string extension = Path.GetExtension(proposed);

        // Bounded, so one unusual directory does not loop for ever.
        for (int attempt = 2; attempt <= 999; attempt++)
        {
            string candidate = $"{stem}-{attempt}{extension}";

            if (!IsTaken(candidate))
            {
                return candidate;
            }
        }

        return null;
    }

    private static long? SizeOf(string path)
    {
        FileInfo info = new(path);
        // A directory or a missing path has no size. Callers treat that as not a duplicate.
        return info.Exists && !info.Attributes.HasFlag(FileAttributes.Directory) ? info.Length : null;
    }

    private static string? Sha256(string path)
    {
        try
        {
            using FileStream stream = File.OpenRead(path);
            // Lowercase hex is used so digests from both calls compare as plain strings.
            return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>  The ways an image can be written back, with only what each of them needs. </summary>
    private abstract record ImageRewrite
    {
        /// <summary> The longer side is at most this many pixels. </summary>
        public sealed record Resize(int MaxDimension) : ImageRewrite;

        /// <summary>Identifying metadata is removed, and nothing else.</summary>
        public sealed record StripMetadata : ImageRewrite;
    }
}
