/*
 * Checks importing a folder tree into template nodes and moving templates through a .prefab
 * archive. Each test builds its input files or templates inside the temp Root from PrefabRootTest,
 * then asserts on the resulting nodes, statistics, reports and asset stores. The archive round
 * trip writes a template that holds an asset, a global placeholder and an embedded template, reads
 * it into empty stores, and compares the listings DeployAsync makes before and after. The Node and
 * NewTemplate helpers fill every required member, so each test names only what it checks.
 */
using System.IO.Compression;
using Prefab.Core;
using Prefab.Core.Archive;
using Prefab.Core.Assets;
using Prefab.Core.Deploy;
using Prefab.Core.Import;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Tests;

/// <summary>
/// xUnit does not run tests of one collection in parallel, which matters because the base class
/// sets the static PrefabPaths.Root for each test.
/// </summary>
[Collection("PrefabPaths")]
public sealed class ImportArchiveTests : PrefabRootTest
{
    [Theory]
    [InlineData(ImportContentMode.FoldersAndFiles, false)]
    [InlineData(ImportContentMode.FoldersOnly, false)]
    [InlineData(ImportContentMode.FoldersWithEmptyFiles, true)]
    public async Task AFolderIsImportedUnderEachContentMode(ImportContentMode mode, bool hidden)
    {
        string folder = Path.Combine(Root, "Project");
        Directory.CreateDirectory(Path.Combine(folder, "Docs"));
        File.WriteAllText(Path.Combine(folder, "Docs", "notes.txt"), "Hello {{client}}");
        File.WriteAllBytes(Path.Combine(folder, "logo.png"), [0x89, 0x50, 0x4E, 0x47, 0, 1, 2]);
        File.WriteAllText(Path.Combine(folder, ".env"), "KEY=1");
        // Skipped whatever the options, as the import dialog says.
        Directory.CreateDirectory(Path.Combine(folder, "node_modules", "pkg"));
        Directory.CreateDirectory(Path.Combine(folder, ".git"));
        var assets = new FileAssetStore(Path.Combine(Root, "assets"));

        var result = await new FolderImporter(assets).ImportAsync(folder, new FolderImportOptions { ContentMode = mode, IncludeHiddenFiles = hidden });

        // The imported folder itself becomes the one root node, named after the folder.
        TemplateNode root = Assert.Single(result.Nodes);
        Assert.Equal("Project", root.Name);
        TemplateNode docs = root.Children.Single(node => node.Name == "Docs");
        Assert.Equal(NodeType.Folder, docs.NodeType);
        // ToDictionary would throw on a repeated name; the file names under the root and Docs are
        // all distinct.
        var files = root.Children.Concat(docs.Children).Where(node => node.NodeType == NodeType.File).ToDictionary(node => node.Name);
        switch (mode)
        {
            case ImportContentMode.FoldersAndFiles:
                // In all three cases the second and third statistics add up to three, the number
                // of files the test writes; the first and last stay at two.
                Assert.Equal(new ImportStatistics(2, 2, 1, 2), result.Statistics);
                Assert.Equal("Hello {{client}}", files["notes.txt"].FileContent);
                Assert.True(assets.Exists(files["logo.png"].FileAssetId!));
                // Hidden files are off in this case, so .env gives no node.
                Assert.False(files.ContainsKey(".env"));
                break;
            case ImportContentMode.FoldersOnly:
                // No file nodes are made at all, so the dictionary is empty.
                Assert.Equal(new ImportStatistics(2, 0, 3, 2), result.Statistics);
                Assert.Empty(files);
                break;
            default:
                Assert.Equal(new ImportStatistics(2, 3, 0, 2), result.Statistics);
                // Hidden files are on here, so .env joins the other two, and each of the three is
                // marked to deploy empty.
                Assert.All(files.Values, file => Assert.True(file.WillDeployEmpty));
                break;
        }
    }

    [Fact]
    public async Task ReadAsUtf8GivesNullForBytesThatAreNotText()
    {
        string path = Path.Combine(Root, "data.txt");
        // Bytes the reader does not accept as UTF-8 give null instead of an exception.
        File.WriteAllBytes(path, [0xC3, 0x28]);
        Assert.Null(await FolderImporter.ReadAsUtf8Async(path));
        // A leading byte order mark is dropped from the returned text.
        File.WriteAllText(path, "\uFEFFcafé");
        Assert.Equal("café", await FolderImporter.ReadAsUtf8Async(path));
    }

    [Fact]
    public async Task AnExportedTemplateIsReadIntoAnEmptyLibraryAndCreatesTheSameFolders()
    {
        var assets = new FileAssetStore(Path.Combine(Root, "assets"));
        string image = Path.Combine(Root, "logo.png");
        File.WriteAllBytes(image, [1, 2, 3, 4]);
        StoredAsset stored = await assets.StoreAsync(image);
        var globals = new GlobalPlaceholderLibrary(Path.Combine(Root, "globals.json"));
        globals.Add(Variable("client"));
        Template inner = NewTemplate("Inner", Node("Shared {{client}}", NodeType.Folder));
        TemplateNode logo = Node("logo.png", NodeType.File);
        logo.FileAssetId = stored.Id;
        TemplateNode embed = Node("embed", NodeType.TemplateReference);
        embed.ReferencedTemplateId = inner.Id;
        Template outer = NewTemplate("Outer", Node("{{client}} Project", NodeType.Folder, logo, embed));
        var library = new Dictionary<Guid, Template> { [inner.Id] = inner, [outer.Id] = outer };
        string archive = Path.Combine(Root, "Outer.prefab");

        // GetValueOrDefault serves as the provider, finding an embedded template by id or giving
        // null.
        var written = await new TemplateArchive(assets, globals, library.GetValueOrDefault).WriteAsync(outer, archive);
        Assert.Empty(written.Reports);
        string before = await DeployAsync(outer, assets, library.GetValueOrDefault);
        // The ":4" suffix is the byte length DeployAsync appends for files, matching the four
        // bytes written to the logo.
        Assert.Contains(Path.Combine("Acme Project", "logo.png") + ":4", before);
        Assert.Contains(Path.Combine("Acme Project", "Shared Acme"), before);

        var otherAssets = new FileAssetStore(Path.Combine(Root, "assets2"));
        var otherGlobals = new GlobalPlaceholderLibrary(Path.Combine(Root, "globals2.json"));
        // A provider that returns null for every id means no template is already known, so the
        // archive's ids can be kept.
        var read = await new TemplateArchive(otherAssets, otherGlobals, _ => null).ReadAsync(archive);

        // One asset (the logo), one global placeholder (client) and one dependency (Inner) come
        // from the archive.
        Assert.Equal((1, 1, 1), (read.AssetsInstalled, read.GlobalPlaceholdersInstalled, read.DependenciesIncluded));
        Assert.Empty(read.MissingAssets);
        Assert.NotNull(otherGlobals.ForKey("client"));
        var imported = read.Templates.ToDictionary(template => template.Id);
        // An identical listing shows the same folders, names and file sizes after the import,
        // including the embedded template's folder.
        Assert.Equal(before, await DeployAsync(imported[outer.Id], otherAssets, imported.GetValueOrDefault));

        // Read again where those ids are taken: new ids, and the embedding follows its template.
        var again = await new TemplateArchive(otherAssets, otherGlobals, imported.GetValueOrDefault).ReadAsync(archive);
        Assert.DoesNotContain(again.Templates, template => imported.ContainsKey(template.Id));
        Template newOuter = again.Templates.Single(template => template.Name == "Outer");
        Guid? target = newOuter.RootNodes[0].Children.Single(node => node.IsTemplateReference).ReferencedTemplateId;
        // The embed in the new Outer points at the new Inner's id, not the old one.
        Assert.Equal(again.Templates.Single(template => template.Name == "Inner").Id, target);
    }

    [Fact]
    public async Task AFileThatIsNotAnArchiveIsRefused()
    {
        string path = Path.Combine(Root, "notes.prefab");
        File.WriteAllText(path, "just some text");
        var archive = new TemplateArchive(new FileAssetStore(Path.Combine(Root, "assets")), new GlobalPlaceholderLibrary(Path.Combine(Root, "g.json")), _ => null);
        await Assert.ThrowsAsync<ArchiveException>(() => archive.ReadAsync(path));
    }

    [Fact]
    public async Task AnArchiveEntryWhoseNameIsNoAssetIdIsNotExtracted()
    {
        string store = Path.Combine(Root, "assets");
        var archive = new TemplateArchive(new FileAssetStore(store), new GlobalPlaceholderLibrary(Path.Combine(Root, "g.json")), _ => null);
        string path = Path.Combine(Root, "T.prefab");
        await archive.WriteAsync(NewTemplate("T", Node("Docs", NodeType.Folder)), path);
        string name = "outside-" + Guid.NewGuid().ToString("N");
        // The extra entry has the assets prefix but a name that steps to the parent folder, so it
        // is no asset id.
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Update))
        using (var writer = new StreamWriter(zip.CreateEntry("assets/..\\" + name).Open()))
            writer.Write("not an asset");

        var read = await archive.ReadAsync(path);

        Assert.Equal("T", Assert.Single(read.Templates).Name);
        Assert.Empty(read.Reports);
        // Nothing is written next to the store either, here checked in the temp folder.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), name)));
        // The store folder is either never created or left empty.
        Assert.False(Directory.Exists(store) && Directory.EnumerateFileSystemEntries(store).Any());
    }

    private async Task<string> DeployAsync(Template template, IAssetStore assets, Func<Guid, Template?> provider)
    {
        // Each deploy gets its own temp folder, deleted before returning, so two calls never see
        // each other's output.
        string target = Directory.CreateTempSubdirectory("prefab-out").FullName;
        var deployer = new TemplateDeployer(new VariableResolver("", "", null, assets), assets);
        var result = await deployer.DeployAsync(template, target, new Dictionary<string, string> { ["client"] = "Acme" }, provider);
        Assert.True(result.Success, string.Join("; ", result.Reports.Select(report => report.Message)));
        // Relative paths, with ":length" for files, sorted so the text does not depend on
        // enumeration order and two deploys compare as strings.
        string listing = string.Join("\n", Directory.EnumerateFileSystemEntries(target, "*", SearchOption.AllDirectories)
            .Select(entry => Path.GetRelativePath(target, entry) + (File.Exists(entry) ? ":" + new FileInfo(entry).Length : ""))
            .Order());
        Directory.Delete(target, recursive: true);
        return listing;
    }

    private static TemplateVariable Variable(string key) => new() { Id = Guid.NewGuid(), Key = key, Label = key, DefaultValue = "" };

    /// <summary>
    /// IsExpanded is set only because Node fills every member a TemplateNode needs.
    /// </summary>
    private static TemplateNode Node(string name, NodeType type, params TemplateNode[] children) =>
        new() { Id = Guid.NewGuid(), Name = name, NodeType = type, Children = [.. children], IsExpanded = true };

    private static Template NewTemplate(string name, params TemplateNode[] nodes)
    {
        // One timestamp serves both CreatedAt and UpdatedAt, so a new template counts as never
        // changed.
        PrefabDate now = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow);
        return new Template { Id = Guid.NewGuid(), Name = name, Description = "", Icon = "folder", RootNodes = [.. nodes], Variables = [], PostCreationActions = [], CreatedAt = now, UpdatedAt = now };
    }
}
