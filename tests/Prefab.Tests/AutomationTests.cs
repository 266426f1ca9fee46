/*
 * Drives FolderWatchService on real files under a per-test temp folder, backed by a
 * WatchedFolderStore JSON file and a FileAssetStore. Each test registers folders with rules, drops
 * backdated files into them, and sweeps them directly or, in one test, through the started
 * background loop. It then checks the resulting file tree, the store's counters and last run, and
 * undo. The ActionRunner's permission for terminal commands reads a field, so a test can switch
 * commands off and on between sweeps. Other tests cover previews, image rules, reading the store
 * file, FileSettleChecker, and a TemplateDeployer wired to the same runner and service.
 */
using System.IO.Compression;
using System.Text.Json.Nodes;
using Prefab.Automation;
using Prefab.Core.Assets;
using Prefab.Core.Deploy;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;
using SkiaSharp;

namespace Prefab.Tests;

/// <summary>Watched folders, their rules, undo and the action runner, on real files in a temp folder.</summary>
[Collection("PrefabPaths")]
public sealed class AutomationTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own fresh root folder.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("prefab-automation").FullName;
    private readonly WatchedFolderStore _store;
    private readonly FileAssetStore _assets;
    /// <summary>
    /// Read each time the runner asks whether commands are allowed, not once when the runner is
    /// built.
    /// </summary>
    private bool _commands = true;
    private readonly FolderWatchService _service;

    public AutomationTests()
    {
        _store = new WatchedFolderStore(Path.Combine(_root, "watched-folders.json"));
        _assets = new FileAssetStore(Path.Combine(_root, "assets"));
        _service = new FolderWatchService(_store, _assets, Runner(), TimeSpan.FromMilliseconds(100));
    }

    /// <summary>
    /// The service is disposed before the folder is deleted, so no new sweep starts while the files
    /// are being removed.
    /// </summary>
    public void Dispose()
    {
        _service.Dispose();
        // Stop does not wait for the sweep loop, which may still be writing until its next await.
        for (var tries = 1; ; tries++)
        {
            // The first 19 IOExceptions are absorbed, with a 50 ms pause after each, which gives a
            // lingering sweep about a second to finish. On the 20th try the exception propagates.
            try { Directory.Delete(_root, recursive: true); return; }
            catch (IOException) when (tries < 20) { Thread.Sleep(50); }
        }
    }

    /// <summary>
    /// The delegate closes over _commands, so changing that field affects the next sweep, even
    /// though the runner already exists.
    /// </summary>
    private ActionRunner Runner() => new(new VariableResolver(), false, null!, terminalCommandsAllowed: () => _commands);

    /// <summary>
    /// Each rule is named after its action type's CaseName, which is how later checks find an entry
    /// by RuleName, such as "skipDuplicates". Rules built with no extensions still act on .pdf,
    /// .txt and .jpg files in the tests below.
    /// </summary>
    private static ActionDefinition Rule(ActionType type, params string[] extensions) => new()
    {
        Id = Guid.NewGuid(), Name = type.CaseName, Enabled = true, ActionType = type,
        Trigger = new ActionTrigger.WhenFileAddedTrigger { Match = new FileMatch { Extensions = [.. extensions], IgnoreHidden = true } },
    };

    private static TerminalCommand Command(string text) => new() { Command = text, Label = "", ContinueOnError = false, Timeout = 10 };

    /// <summary>
    /// Creates the folder on disk under the root and registers the record with the shared service.
    /// Callers then use its LastKnownPath as the real folder.
    /// </summary>
    private async Task<WatchedFolder> Watch(string name, params ActionDefinition[] rules)
    {
        var folder = new WatchedFolder
        {
            Id = Guid.NewGuid(), Bookmark = [], LastKnownPath = Directory.CreateDirectory(Path.Combine(_root, name)).FullName, TemplateName = "",
            Rules = [.. rules], Values = new(), Counters = new(), IsPaused = false, CreatedAt = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow),
        };
        await _service.RegisterAsync(folder);
        return folder;
    }

    /// <summary>A file that finished arriving a while ago, so the first look finds it settled.</summary>
    private static string Drop(WatchedFolder folder, string name, byte[]? content = null)
    {
        var path = Path.Combine(folder.LastKnownPath, name);
        // Creating the parent folder lets a name include subfolders.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Files dropped without content all get the same bytes, which is what makes them
        // duplicates of one another in the duplicate test.
        File.WriteAllBytes(path, content ?? "some text"u8.ToArray());
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-1));
        return path;
    }

    /// <summary>
    /// Returns paths relative to the watched folder, including files in subfolders, sorted so that
    /// assertions can compare whole lists.
    /// </summary>
    private static string[] Files(WatchedFolder folder) =>
        [.. Directory.EnumerateFiles(folder.LastKnownPath, "*", SearchOption.AllDirectories).Select(path => Path.GetRelativePath(folder.LastKnownPath, path)).Order()];

    /// <summary>
    /// Produces a solid teal image of the given size, encoded at quality 90.
    /// </summary>
    private static byte[] Picture(int width, int height, SKEncodedImageFormat format)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Teal);
        return bitmap.Encode(format, 90).ToArray();
    }

    /// <summary>
    /// Produces a zip holding one empty entry with the given name. The sorting test uses it to tell
    /// a package with a [Content_Types].xml entry from a plain archive.
    /// </summary>
    private static byte[] Zip(string entry)
    {
        using var bytes = new MemoryStream();
        // The archive is disposed before the bytes are read, because ZipArchive writes its central
        // directory only on dispose.
        using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create)) zip.CreateEntry(entry);
        return bytes.ToArray();
    }

    [Fact]
    public async Task LandingFilesAreRenamedWithACounterWhileAPausedFolderIsLeftAlone()
    {
        // The ":3" pads the counter to three digits, so the first two renames give "Scan 001" and
        // "Scan 002".
        var rename = Rule(new ActionType.RenameFileAction { Pattern = "Scan {{counter:3}}", OnCollision = CollisionPolicy.RenameWithCounter });
        var paused = await Watch("paused", rename);
        _store.Update(paused.Id, folder => folder.IsPaused = true);
        var inbox = await Watch("inbox", rename);
        // Only this test starts the background loop; it then polls for up to ten seconds instead
        // of sweeping directly.
        _service.Start();
        Drop(paused, "a.pdf");
        Drop(inbox, "a.pdf");
        Drop(inbox, "b.pdf");

        Assert.True(SpinWait.SpinUntil(() => Files(inbox).SequenceEqual(["Scan 001.pdf", "Scan 002.pdf"]), TimeSpan.FromSeconds(10)));
        Assert.Equal(["a.pdf"], Files(paused));
        // Two renames took counter values 1 and 2, so the next value for this folder and pattern
        // is 3. The paused folder used no values.
        Assert.Equal(3, _store.PeekCounter(inbox.Id, "Scan {{counter:3}}"));
    }

    [Fact]
    public async Task AFileMovedIntoASubfolderIsLeftAloneOnTheNextSweep()
    {
        var folder = await Watch("inbox", Rule(new ActionType.RenameFileAction { Pattern = "Doc {{counter}}", OnCollision = CollisionPolicy.Skip }),
            Rule(new ActionType.MoveToSubfolderAction { Name = "Filed" }));
        Drop(folder, "notes.txt");

        // The first sweep renames the file and moves it into Filed. The second finds nothing,
        // because a file in a subfolder is not taken up again.
        Assert.Equal(1, await _service.SweepAsync(folder));
        Assert.Equal(0, await _service.SweepAsync(folder));
        Assert.Equal([Path.Combine("Filed", "Doc 1.txt")], Files(folder));
    }

    [Fact]
    public async Task FilesAreSortedByWhatTheyAre()
    {
        var folder = await Watch("inbox", Rule(new ActionType.SortByKindAction()));
        Drop(folder, "holiday.bin", Picture(4, 4, SKEncodedImageFormat.Png));
        Drop(folder, "notes.txt");
        Drop(folder, "paper.dat", "%PDF-1.4"u8.ToArray());
        Drop(folder, "bundle.docx", Zip("inside.txt"));
        Drop(folder, "report.zip", Zip("[Content_Types].xml"));
        Drop(folder, "blob", [1, 2, 3]);

        await _service.SweepAsync(folder);

        // Sorting goes by content, not by extension. The PNG named .bin goes to Images, and the
        // PDF header in .dat goes to Documents. The zip with [Content_Types].xml goes to Documents
        // even though it is named .zip, while the .docx without one goes to Archives. Plain text
        // goes to Documents, and three bare bytes go to Other.
        Assert.Equal([Path.Combine("Archives", "bundle.docx"), Path.Combine("Documents", "notes.txt"), Path.Combine("Documents", "paper.dat"),
            Path.Combine("Documents", "report.zip"), Path.Combine("Images", "holiday.bin"), Path.Combine("Other", "blob")], Files(folder));
    }

    [Theory]
    [InlineData(DuplicatePolicy.MoveToDuplicatesFolder)]
    [InlineData(DuplicatePolicy.Delete)]
    public async Task ADuplicateIsPutAsideOrRemovedWithACopyKept(DuplicatePolicy policy)
    {
        // The duplicate rule comes first, so only the files it lets through reach the Kept move.
        var folder = await Watch("inbox", Rule(new ActionType.SkipDuplicatesAction { Policy = policy }), Rule(new ActionType.MoveToSubfolderAction { Name = "Kept" }));
        Drop(folder, "a.txt");
        Drop(folder, "b.txt");
        Drop(folder, "other.txt", "different"u8.ToArray());

        await _service.SweepAsync(folder);

        var left = Files(folder);
        // Of the three files, a.txt and b.txt are identical. One of that pair and other.txt end up
        // in Kept.
        Assert.Equal(2, left.Count(path => path.StartsWith("Kept")));
        Assert.Equal(policy == DuplicatePolicy.Delete ? 0 : 1, left.Count(path => path.StartsWith(WatchedFileProcessor.DuplicatesFolderName)));
        var duplicate = _store.LastRun(folder.Id)!.Entries.Single(entry => entry.RuleName == "skipDuplicates");
        // Under Delete, the removed duplicate's bytes are saved as an asset, so the run entry
        // refers to an existing asset. Under the move policy, no such asset exists.
        Assert.Equal(policy == DuplicatePolicy.Delete, duplicate.OriginalAssetId is { } id && _assets.Exists(id));
    }

    [Fact]
    public async Task APreviewListsWhatASweepOfExistingFilesThenDoes()
    {
        var folder = await Watch("inbox", Rule(new ActionType.RenameFileAction { Pattern = "Pic {{counter:2}}", OnCollision = CollisionPolicy.RenameWithCounter }));
        Drop(folder, "a.jpg");
        Drop(folder, "b.jpg");
        Drop(folder, "c.jpg");
        var before = Files(folder);

        var planned = await _service.PreviewAsync(folder);

        // A preview changes neither the files nor the counter, which still reads 1, its starting
        // value.
        Assert.Equal(before, Files(folder));
        Assert.Equal(1, _store.PeekCounter(folder.Id, "Pic {{counter:2}}"));
        Assert.Equal(3, await _service.SweepAsync(folder));
        // The sweep then does exactly what the preview listed, pair for pair.
        Assert.Equal(planned.Select(entry => (entry.FromPath, entry.ToPath)), _store.LastRun(folder.Id)!.Entries.Select(entry => (entry.FromPath, entry.ToPath)));
        Assert.Equal(["Pic 01.jpg", "Pic 02.jpg", "Pic 03.jpg"], Files(folder));
    }

    [Fact]
    public async Task UndoPutsTheFileBackOnceAndItStaysPut()
    {
        var folder = await Watch("inbox", Rule(new ActionType.RenameFileAction { Pattern = "Renamed", OnCollision = CollisionPolicy.Skip }));
        Drop(folder, "original.txt");
        await _service.SweepAsync(folder);
        var run = _store.LastRun(folder.Id)!;

        // The first undo reports no problems and clears the folder's last run. A second undo of
        // the same run id reports a failure.
        Assert.Empty(await _service.UndoAsync(run.Id));
        Assert.Null(_store.LastRun(folder.Id));
        Assert.Equal(ReportKind.Failure, Assert.Single(await _service.UndoAsync(run.Id)).Kind);
        // The restored original.txt is not renamed again by the next sweep.
        Assert.Equal(0, await _service.SweepAsync(folder));
        Assert.Equal(["original.txt"], Files(folder));

        // A recorded tag change can't be written back here, so Undo says so instead of succeeding.
        var tagged = new RuleRunEntry { FromPath = Path.Combine(folder.LastKnownPath, "original.txt"), ToPath = Path.Combine(folder.LastKnownPath, "original.txt"), RuleName = "tag", TagsBefore = ["Red"] };
        // Uses a hand-built run that holds only a tag change, undone through RuleRunUndo directly
        // rather than through the service.
        var outcome = await new RuleRunUndo(_store, _assets).UndoAsync(new RuleRun { Id = Guid.NewGuid(), FolderId = folder.Id, At = run.At, Entries = [tagged] });
        Assert.EndsWith("its tags were not put back: Windows has no file tags", Assert.Single(outcome.Problems).Message);
    }

    [Fact]
    public async Task ATerminalCommandRuleRunsOnlyWhileCommandsAreAllowed()
    {
        // The command writes the file's name to seen.txt one level up, which is the test root, so
        // the output stays outside the watched folder.
        var folder = await Watch("inbox", Rule(new ActionType.TerminalCommandAction { Command = Command("echo {{file_name}}> ../seen.txt") }));
        Drop(folder, "a.txt");
        var seen = Path.Combine(_root, "seen.txt");

        _commands = false;
        // With commands off, the rule does nothing, and the sweep counts no file as handled.
        Assert.Equal(0, await _service.SweepAsync(folder));
        Assert.False(File.Exists(seen));

        _commands = true;
        Assert.Equal(1, await _service.SweepAsync(folder));
        Assert.Equal("a.txt", File.ReadAllText(seen).Trim());
        // A command's run entry is marked as not reversible.
        Assert.False(_store.LastRun(folder.Id)!.Entries.Single().IsReversible);

        // A command cannot be taken back: Undo leaves the file as it is and says why.
        var problem = Assert.Single(await _service.UndoAsync(_store.LastRun(folder.Id)!.Id));
        Assert.Equal(ReportKind.Warning, problem.Kind);
        Assert.EndsWith("it ran a command", problem.Message);
        Assert.Equal(["a.txt"], Files(folder));
        Assert.Equal("some text", File.ReadAllText(Path.Combine(folder.LastKnownPath, "a.txt")));
    }

    [Fact]
    public async Task ImagesAreStrippedResizedAndConverted()
    {
        // A camera's JPEG: 40×20 stored, EXIF saying it was made by "Cam" and is to be turned a quarter right.
        byte[] exif = [0xFF, 0xE1, 0, 46, .. "Exif\0\0"u8, .. "II*\0"u8, 8, 0, 0, 0, 2, 0,
            0x0F, 0x01, 2, 0, 4, 0, 0, 0, .. "Cam\0"u8, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0];
        // The source image is 40 by 20 pixels, before the camera segment is added.
        var jpeg = Picture(40, 20, SKEncodedImageFormat.Jpeg);
        // Stripping and resizing apply only to .jpg files, and converting applies only to .png
        // files. Of the three rules, only the resize keeps its original.
        var folder = await Watch("inbox", Rule(new ActionType.StripMetadataAction { KeepOriginal = false }, "jpg"),
            Rule(new ActionType.ResizeImageAction { MaxDimension = 10, KeepOriginal = true }, "jpg"),
            Rule(new ActionType.ConvertImageAction { To = ImageFormat.Jpeg, Quality = 0.8, KeepOriginal = false }, "png"));
        // The camera segment is placed right after the JPEG's two-byte start marker, ahead of the
        // encoded data.
        var camera = Drop(folder, "camera.jpg", [.. jpeg[..2], .. exif, .. jpeg[2..]]);
        Drop(folder, "drawing.png", Picture(40, 20, SKEncodedImageFormat.Png));
        // Before the sweep, the file reports orientation 6 and identifying metadata.
        Assert.Equal((6, true), ((int?)(await ImageFile.DescribeAsync(camera)).Orientation, (await ImageFile.DescribeAsync(camera)).HasIdentifyingMetadata));

        // Two files are handled: camera.jpg goes through strip and resize, and drawing.png is
        // converted.
        Assert.Equal(2, await _service.SweepAsync(folder));

        Assert.Equal(["camera.jpg", "drawing.jpg"], Files(folder));
        var upright = await ImageFile.DescribeAsync(camera);
        // Turned upright, the 40 by 20 image becomes 20 by 40. Scaled so its longest side is 10,
        // it becomes 5 by 10, and the metadata is gone.
        Assert.Equal((5u, 10u, false), (upright.PixelWidth, upright.PixelHeight, upright.HasIdentifyingMetadata));
        var converted = await ImageFile.DescribeAsync(Path.Combine(folder.LastKnownPath, "drawing.jpg"));
        // The converted file keeps its 40 by 20 size and is read back as a different container
        // format.
        Assert.Equal((40u, 20u, new Guid("19e4a5aa-5662-4fc5-a0c0-1758028e1057")), (converted.PixelWidth, converted.PixelHeight, converted.ContainerFormat));
        // Only the resize rule kept an original, so exactly one entry points to an existing asset.
        Assert.Single(_store.LastRun(folder.Id)!.Entries, entry => entry.OriginalAssetId is { } id && _assets.Exists(id));
    }

    [Fact]
    public async Task APictureWhoseOriginalCannotBeKeptIsConvertedOnce()
    {
        // An asset limit of 1 means no original can be stored. Watch still registers the folder
        // through _service, but both services share _store, so this service can sweep it.
        using var service = new FolderWatchService(_store, new FileAssetStore(Path.Combine(_root, "tiny"), maxAssetSize: 1), Runner(), TimeSpan.FromMilliseconds(100));
        var folder = await Watch("inbox", Rule(new ActionType.ConvertImageAction { To = ImageFormat.Jpeg, Quality = 0.8, KeepOriginal = true }, "png"));
        Drop(folder, "drawing.png", Picture(4, 4, SKEncodedImageFormat.Png));

        await service.SweepAsync(folder);
        await service.SweepAsync(folder);

        // The conversion still happens once. The PNG stays beside the JPEG, and the second sweep
        // does not convert it again.
        Assert.Equal(["drawing.jpg", "drawing.png"], Files(folder));
    }

    [Fact]
    public async Task AWatchedFoldersFileFromBeforeTemplateNamesReads_AndOneThatCannotBeReadIsNotWrittenOver()
    {
        var folder = await Watch("inbox");
        var path = Path.Combine(_root, "watched-folders.json");
        var saved = JsonNode.Parse(File.ReadAllText(path))!;
        // Removing templateName makes the file look like one saved before that field existed; the
        // new store must still load the folder.
        saved["folders"]![0]!.AsObject().Remove("templateName");
        File.WriteAllText(path, saved.ToJsonString());
        Assert.Equal(folder.Id, Assert.Single(new WatchedFolderStore(path).Folders).Id);

        File.WriteAllText(path, "{");
        // Once the file no longer parses, registering a folder leaves its text untouched.
        new WatchedFolderStore(path).Register(folder);
        Assert.Equal("{", File.ReadAllText(path));
    }

    [Fact]
    public void AFileStillGrowingWaitsUntilItHasHeldStill()
    {
        var checker = new FileSettleChecker();
        var file = Path.Combine(_root, "movie.mp4");
        File.WriteAllText(file, "first part");
        var now = DateTimeOffset.UtcNow;

        // Even with assumeSettled set, a file written just now is not ready on the first look.
        var (first, seen) = checker.Readiness(file, null, now, assumeSettled: true);
        File.AppendAllText(file, "more");
        // The file grew between looks, so at three seconds it must still wait, and it still waits
        // one second later.
        var (growing, grown) = checker.Readiness(file, seen, now.AddSeconds(3));
        var (settling, _) = checker.Readiness(file, grown, now.AddSeconds(4));

        Assert.All(new[] { first, growing, settling }, readiness => Assert.IsType<FileReadiness.Wait>(readiness));
        // At six seconds, three seconds after the growth was seen, the file is Ready.
        Assert.IsType<FileReadiness.Ready>(checker.Readiness(file, grown, now.AddSeconds(6)).Readiness);
        // A .crdownload name is skipped outright, even on a first look.
        Assert.IsType<FileReadiness.Skip>(checker.Readiness(file + ".crdownload", null, now).Readiness);
    }

    [Fact]
    public async Task DeployingRunsActionsThroughTheRunnerAndWatchesAFolderWithARule()
    {
        var inbox = new TemplateNode { Id = Guid.NewGuid(), Name = "Inbox", Children = [], IsExpanded = true };
        var project = new TemplateNode { Id = Guid.NewGuid(), Name = "Project", Children = [inbox], IsExpanded = true };
        var watchRule = Rule(new ActionType.MoveToSubfolderAction { Name = "Filed" });
        var template = new Template
        {
            Id = Guid.NewGuid(), Name = "T", Description = "", Icon = "folder", RootNodes = [project], Variables = [],
            PostCreationActions = [new PostCreationAction { Id = Guid.NewGuid(), Enabled = true, ActionType = new ActionType.TerminalCommandAction { Command = Command("echo done> after.txt") } }],
            ActionDefinitions = [watchRule], CreatedAt = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow), UpdatedAt = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow),
        };
        // This node action runs in the Project folder, which is why node.txt is found there with
        // the client value filled in.
        template.NodeActions.Add(new NodeAction { Id = Guid.NewGuid(), SourceNodeId = project.Id, Label = "", Enabled = true,
            ActionType = new ActionType.TerminalCommandAction { Command = Command("echo {{client}}> node.txt") } });
        // Linking the Inbox node to the template's rule by ActionDefinitionId is what makes the
        // deploy register Inbox as a watched folder.
        template.NodeActions.Add(new NodeAction { Id = Guid.NewGuid(), SourceNodeId = inbox.Id, ActionDefinitionId = watchRule.Id, Label = "", Enabled = true, ActionType = watchRule.ActionType });
        // The deployer shares this test's runner and watch service, so deployed commands and
        // watches go through the same objects that the assertions inspect.
        var deployer = new TemplateDeployer(new VariableResolver(), _assets, actions: Runner(), watching: _service);

        var result = await deployer.DeployAsync(template, _root, new Dictionary<string, string> { ["client"] = "Acme" });

        Assert.True(result.Success, string.Join("; ", result.Reports.Select(report => report.Message)));
        Assert.Equal("Acme", File.ReadAllText(Path.Combine(_root, "Project", "node.txt")).Trim());
        // The post-creation command also runs in Project, the created root.
        Assert.True(File.Exists(Path.Combine(_root, "Project", "after.txt")));
        var watched = Assert.Single(_service.Folders);
        // Exactly one folder is watched, at Project\Inbox, with the template's rule as its only
        // rule.
        Assert.Equal((Path.Combine(_root, "Project", "Inbox"), watchRule.Id), (watched.LastKnownPath, Assert.Single(watched.Rules).Id));
    }
}
