/*
 * Exercises the agent command channel from end to end. Each test writes a JSON command file into
 * PrefabPaths.CommandsDirectory, drains the channel once, and reads the JSON answer from
 * PrefabPaths.ResultsDirectory. The constructor builds real stores over the temp root and joins an
 * AgentCommandRunner to an AgentChannel. The runner's deploy delegate only records its arguments,
 * so the deploy tests check what was handed to it rather than anything on disk. Ask hands out ids
 * c1, c2 and so on from a counter. Command can also be called directly, with other names, to test
 * how the channel treats bad, old or disabled commands.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Prefab.Automation;
using Prefab.Automation.Agent;
using Prefab.Core;
using Prefab.Core.Archive;
using Prefab.Core.Assets;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Tests;

/// <summary>Command files answered by the channel with the runner the App joins to it, in a temp PrefabPaths.Root.</summary>
[Collection("PrefabPaths")]
public sealed class AgentTests : PrefabRootTest
{
    /// <summary>
    /// These stores are the same instances the runner is given, so a test can check their state
    /// after a command has been answered.
    /// </summary>
    private readonly TemplateStore _templates;
    private readonly WatchedFolderStore _folders;
    private readonly FolderWatchService _watching;
    private readonly GlobalPlaceholderLibrary _globals;
    private readonly VariableValueStore _values;
    private readonly AgentChannel _channel;
    /// <summary>
    /// Holds one entry per call to the fake deploy, as "id path values". Joining the dictionary
    /// prints each pair as "[key, value]", so client=Acme gives "[client, Acme]".
    /// </summary>
    private readonly List<string> _deployed = [];
    /// <summary>
    /// The channel reads this flag through a lambda rather than a copied value, so setting it false
    /// partway through a test takes effect at the next drain.
    /// </summary>
    private bool _enabled = true;
    /// <summary>
    /// Ask uses a prefix increment on this counter, so the first id a test sends is "c1".
    /// </summary>
    private int _sent;

    public AgentTests()
    {
        // The template store and the watch service share one asset store over the temp root's
        // assets folder.
        var assets = new FileAssetStore(PrefabPaths.AssetsDirectory);
        var settings = new AppSettings();
        _templates = new TemplateStore(PrefabPaths.TemplatesDirectory, assets, null, settings);
        _folders = new WatchedFolderStore();
        _watching = new FolderWatchService(_folders, assets);
        _globals = new GlobalPlaceholderLibrary();
        _values = new VariableValueStore(null, settings);
        // The App hands in DeployService.DeployForAgentAsync; this one records what it was asked.
        AgentDeploy deploy = (id, path, values, _) =>
        {
            _deployed.Add($"{id} {path} {string.Join(",", values)}");
            return Task.FromResult(AgentResult.Ok(("created", path)));
        };
        // The resolver is passed as a factory, so each use can build a new VariableResolver
        // instead of sharing one.
        var runner = new AgentCommandRunner(_templates, assets, _folders, _watching, _globals, _values, deploy, () => new VariableResolver());
        // The runner's RunAsync is the handler for each command file; the second argument is the
        // switch the channel checks before it answers anything.
        _channel = new AgentChannel(runner.RunAsync, () => _enabled);
    }

    public override void Dispose()
    {
        // The channel and the watch service were made here, so they are disposed here before the
        // base class's own cleanup runs.
        _channel.Dispose();
        _watching.Dispose();
        base.Dispose();
    }

    private static string Command(string file, string verb, object? payload = null, string? id = null)
    {
        // Creates the commands folder if it does not exist yet. The id defaults to the file name,
        // so the answer turns up under the same name. A missing payload is written as JSON null.
        string path = Path.Combine(Directory.CreateDirectory(PrefabPaths.CommandsDirectory).FullName, file + ".json");
        File.WriteAllText(path, JsonSerializer.Serialize(new { id = id ?? file, verb, payload }));
        return path;
    }

    /// <summary>
    /// Gives null when no answer file exists, which is how tests prove that a command got no answer
    /// at all.
    /// </summary>
    private static JsonNode? Result(string id) =>
        File.Exists(Path.Combine(PrefabPaths.ResultsDirectory, id + ".json")) ? JsonNode.Parse(File.ReadAllText(Path.Combine(PrefabPaths.ResultsDirectory, id + ".json"))) : null;

    /// <summary>Drops one command, lets the channel answer it, and reads the answer.</summary>
    private async Task<JsonNode> Ask(string verb, object? payload = null)
    {
        string id = "c" + ++_sent;
        string file = Command(id, verb, payload);
        // Exactly one command is waiting, so the drain must report one handled, and the command
        // file must be gone once it is answered.
        Assert.Equal(1, await _channel.DrainAsync());
        Assert.False(File.Exists(file));
        return Result(id)!;
    }

    private static bool Succeeded(JsonNode result) => (bool)result["success"]!;

    /// <summary>
    /// Reads detail.id from a success answer as a Guid; this throws when the answer has no id.
    /// </summary>
    private static Guid Id(JsonNode result) => Guid.Parse((string)result["detail"]!["id"]!);

    [Fact]
    public async Task TemplateVerbsCreateUpdateDuplicateAndDelete()
    {
        // The nested node gives a folder named by a placeholder, with a tag and a child. The child
        // has contents and no kind, yet the test expects it to become a File node holding "hi".
        Guid id = Id(await Ask("create_template", new { name = "Client", nodes = new object[] { new { name = "{{client}}", tags = new[] { "Work" }, children = new[] { new { name = "notes.txt", contents = "hi" } } } } }));
        TemplateNode folder = Assert.Single(_templates.Find(id)!.RootNodes);
        Assert.Equal(("Work", NodeType.File, "hi"), (folder.FolderTags![0].Name, folder.Children[0].NodeType, folder.Children[0].FileContent));
        // A node that names only a template becomes a reference to the template found under that
        // name.
        Guid outer = Id(await Ask("create_template", new { name = "Outer", nodes = new[] { new { template = "Client" } } }));
        Assert.Equal(id, _templates.Find(outer)!.RootNodes[0].ReferencedTemplateId);

        // Updating by name changes the description and leaves the single root node in place.
        Assert.True(Succeeded(await Ask("update_template", new { template = "Client", description = "Per client" })));
        Assert.Equal(("Per client", 1), (_templates.Find(id)!.Description, _templates.Find(id)!.RootNodes.Count));
        // The template is found here by its id string rather than its name, and the copy is named
        // with " Copy" appended.
        Guid copy = Id(await Ask("duplicate_template", new { template = id.ToString() }));
        Assert.Equal("Client Copy", _templates.Find(copy)!.Name);
        Assert.True(Succeeded(await Ask("delete_template", new { template = "Client Copy" })));
        Assert.Null(_templates.Find(copy));

        // A folder node with no name is refused. The count staying at 2 (Client and Outer) shows
        // that nothing was saved.
        var unreadable = await Ask("create_template", new { name = "Bad", nodes = new[] { new { kind = "folder" } } });
        Assert.Contains("could not be read", (string)unreadable["error"]!);
        Assert.Equal(2, _templates.All().Count);
    }

    [Fact]
    public async Task DeployGoesThroughTheAppsDeployAndPreviewCreatesNothing()
    {
        Guid id = Id(await Ask("create_template", new { name = "Client", nodes = new[] { new { kind = "folder", name = "{{client}} Files" } } }));
        string target = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;

        // The preview fills in the placeholder, so "{{client}} Files" with client=Acme is listed
        // as target\Acme Files. The folder stays empty and the fake deploy is never called.
        var preview = await Ask("preview_deploy", new { template = "Client", path = target, values = new { client = "Acme" } });
        Assert.Equal(Path.Combine(target, "Acme Files"), (string)preview["detail"]!["wouldCreate"]![0]!);
        Assert.Equal("Acme", (string)preview["detail"]!["valuesUsed"]!["client"]!);
        Assert.Empty(Directory.EnumerateFileSystemEntries(target));
        Assert.Empty(_deployed);

        // The deploy goes through the delegate with the parsed id, the path and the values, and
        // its "created" detail is passed through unchanged.
        var deployed = await Ask("deploy", new { template = id.ToString(), path = target, values = new { client = "Acme" } });
        Assert.Equal(target, (string)deployed["detail"]!["created"]!);
        Assert.Equal($"{id} {target} [client, Acme]", Assert.Single(_deployed));
        Assert.Equal("No template matches 'Nope'", (string)(await Ask("deploy", new { template = "Nope", path = target }))["error"]!);
        // A preview that leaves out the path is refused, with an error that names 'path'.
        Assert.Contains("'path'", (string)(await Ask("preview_deploy", new { template = "Client" }))["error"]!);
    }

    [Fact]
    public async Task FolderImportArchiveExportAndImport()
    {
        // Creates Root\Source\Drafts and takes its parent, so the imported folder holds one
        // subfolder with one file in it.
        string source = Directory.CreateDirectory(Path.Combine(Root, "Source", "Drafts")).Parent!.FullName;
        File.WriteAllText(Path.Combine(source, "Drafts", "a.txt"), "a");
        // The template is named after the folder, and its single root node holds Drafts as its
        // only child.
        Guid id = Id(await Ask("import_folder", new { path = source }));
        Assert.Equal(("Source", "Drafts"), (_templates.Find(id)!.Name, _templates.Find(id)!.RootNodes.Single().Children.Single().Name));

        var exported = await Ask("export_templates", new { templates = new[] { "Source" }, path = Path.Combine(Root, "shared") });
        string archive = (string)exported["detail"]!["exported"]![0]!;
        Assert.True(File.Exists(archive));
        // Importing the exported archive adds a second template under a new id instead of
        // overwriting the first one.
        var imported = await Ask("import_archive", new { path = archive });
        Assert.NotEqual(id, Guid.Parse((string)imported["detail"]!["imported"]![0]!));
        Assert.Equal(2, _templates.All().Count);

        // A plain text file given as an archive is refused by name.
        var notAnArchive = await Ask("import_archive", new { path = Path.Combine(source, "Drafts", "a.txt") });
        Assert.Contains("is not a Prefab archive", (string)notAnArchive["error"]!);
    }

    [Fact]
    public async Task GlobalPlaceholdersAndValuePresetsAreSetAndDeleted()
    {
        await Ask("set_global_placeholder", new { key = "company", value = "Acme" });
        // A second set on the same key adds the label and keeps the default value from the first
        // set, so there is still only one placeholder.
        await Ask("set_global_placeholder", new { key = "company", label = "Company" });
        TemplateVariable placeholder = Assert.Single(_globals.Placeholders);
        Assert.Equal(("Company", "Acme"), (placeholder.Label, placeholder.DefaultValue));
        // The key "date" is refused, and nothing is added for it.
        Assert.False(Succeeded(await Ask("set_global_placeholder", new { key = "date" })));
        await Ask("delete_global_placeholder", new { key = "company" });
        Assert.Empty(_globals.Placeholders);

        await Ask("set_value_preset", new { name = "Acme", values = new { client = "Acme" } });
        Assert.Equal("Acme", _values.Named("Acme")!.Values["client"]);
        Assert.True(Succeeded(await Ask("delete_value_preset", new { name = "Acme" })));
        // The second delete fails because the preset is already gone.
        Assert.False(Succeeded(await Ask("delete_value_preset", new { name = "Acme" })));
        Assert.Empty(_values.Presets);
    }

    [Fact]
    public async Task WatchedFolderVerbsPauseApplyUndoAndStop()
    {
        // The folder has a single rule, which moves added .txt files into a "Done" subfolder. It
        // is registered directly with the watch service, not through a command.
        var folder = new WatchedFolder
        {
            Id = Guid.NewGuid(), Bookmark = [], LastKnownPath = Directory.CreateDirectory(Path.Combine(Root, "Inbox")).FullName, TemplateName = "",
            Values = new(), Counters = new(), IsPaused = false, CreatedAt = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow),
            Rules = [new() { Id = Guid.NewGuid(), Name = "File", Enabled = true, ActionType = new ActionType.MoveToSubfolderAction { Name = "Done" },
                Trigger = new ActionTrigger.WhenFileAddedTrigger { Match = new FileMatch { Extensions = ["txt"], IgnoreHidden = true } } }],
        };
        await _watching.RegisterAsync(folder);
        string file = Path.Combine(folder.LastKnownPath, "a.txt");
        File.WriteAllText(file, "a");
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(-1));

        // The folder is paused by id, yet applying the rules by its path still handles the one
        // file, so an explicit apply is not held back by the pause.
        await Ask("pause_watched_folder", new { folder = folder.Id.ToString() });
        Assert.True(_folders.Find(folder.Id)!.IsPaused);
        Assert.Equal(1, (int)(await Ask("apply_rules_to_folder", new { folder = folder.LastKnownPath }))["detail"]!["handled"]!);
        Assert.True(File.Exists(Path.Combine(folder.LastKnownPath, "Done", "a.txt")));
        // Undo puts a.txt back where it was. A second undo then has nothing left to reverse and
        // answers with an error.
        Assert.True(Succeeded(await Ask("undo_watched_folder_run", new { folder = folder.LastKnownPath })));
        Assert.True(File.Exists(file));
        Assert.Contains("no run to undo", (string)(await Ask("undo_watched_folder_run", new { folder = folder.LastKnownPath }))["error"]!);
        await Ask("stop_watching_folder", new { folder = folder.Id.ToString() });
        Assert.Empty(_folders.Folders);
    }

    [Fact]
    public async Task TheChannelAnswersDropsOrLeavesCommandsByItsRules()
    {
        // On Windows the access request still succeeds, but it lists a problem saying there is no
        // folder access to grant.
        var access = await Ask("request_folder_access", new { path = Root });
        Assert.True(Succeeded(access));
        Assert.Contains("Windows has no folder access to grant", (string)access["detail"]!["problems"]![0]!);

        // Four files go in at once: an unknown verb, an id that would leave the results folder, a
        // payload whose values are a number, and a file dated six minutes back.
        Command("unknown", "list");
        Command("badid", "deploy", id: "../elsewhere");
        Command("badpayload", "deploy", new { template = "x", values = 5 });
        string old = Command("old", "request_folder_access");
        File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddMinutes(-6));
        // Only three get an answer. The old file is deleted without one.
        Assert.Equal(3, await _channel.DrainAsync());
        Assert.Equal("'list' is not a verb Prefab knows", (string)Result("unknown")!["error"]!);
        Assert.Contains("not one Prefab can use as a file name", (string)Result("badid")!["error"]!);
        Assert.Contains("could not be read as JSON", (string)Result("badpayload")!["error"]!);
        Assert.False(File.Exists(old));
        Assert.Null(Result("old"));

        // With the channel switched off, a drain handles nothing and leaves the command file where
        // it is.
        _enabled = false;
        string off = Command("off", "request_folder_access");
        Assert.Equal(0, await _channel.DrainAsync());
        Assert.True(File.Exists(off));
        Assert.Null(Result("off"));
    }
}
