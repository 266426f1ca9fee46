/*
 * Runs xUnit facts against Prefab's Core in three groups: jobs that read and write the data
 * folder, rules that need no folder, and lower-level helpers for names, date patterns and regions.
 * The Make helpers build templates, nodes, variables and actions with new ids. They also build a
 * VariableResolver pinned to one instant, one author, the yyyy-MM-dd date format and the invariant
 * culture, so every expected string is worked out from those fixed inputs. CoreDataTests is in the
 * "PrefabPaths" xUnit collection, so its facts do not run in parallel with other tests in that
 * collection that share the same PrefabPaths.Root.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Prefab.Core;
using Prefab.Core.Archive;
using Prefab.Core.Assets;
using Prefab.Core.Deploy;
using Prefab.Core.Files;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Tests;

/// <summary>Small builders for Core's models.</summary>
static class Make
{
    /// <summary>
    /// Every clock in these facts returns this instant. Its offset is zero, so its Date is 4 March
    /// 2025, and {{date}} with yyyy-MM-dd writes 2025-03-04.
    /// </summary>
    public static readonly DateTimeOffset Day = new(2025, 3, 4, 10, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Used wherever casing, numbers or dates are written, so the expected text does not depend on
    /// the machine's culture.
    /// </summary>
    public static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// The node type is given as a string such as "folder", "file" or "alias". Children are spread
    /// into a new list, so later Add calls on the node leave the passed array alone.
    /// </summary>
    public static TemplateNode Node(string name, string type = "folder", string? content = null, params TemplateNode[] children) =>
        new() { Id = Guid.NewGuid(), Name = name, NodeTypeName = type, Children = [.. children], IsExpanded = true, FileContent = content };

    /// <summary>
    /// The label repeats the key, and variables are required unless told otherwise, so a fact that
    /// sends no answer expects the key to be reported as unanswered.
    /// </summary>
    public static TemplateVariable Var(string key, string type = "text", string defaultValue = "", bool required = true) =>
        new() { Id = Guid.NewGuid(), Key = key, Label = key, TypeName = type, DefaultValue = defaultValue, IsRequired = required };

    /// <summary>
    /// Both timestamps come from Day through PrefabDate. Nodes and variables are spread into new
    /// lists, and post-creation actions start empty.
    /// </summary>
    public static Template Template(string name, TemplateNode[] nodes, params TemplateVariable[] variables) => new()
    {
        Id = Guid.NewGuid(), Name = name, Description = "", Icon = "folder", RootNodes = [.. nodes], Variables = [.. variables],
        PostCreationActions = [], CreatedAt = PrefabDate.FromDateTimeOffset(Day), UpdatedAt = PrefabDate.FromDateTimeOffset(Day),
    };

    /// <summary>
    /// Every action built here is enabled, runs after deploy and is a reveal action; only id and
    /// name differ, so the order facts compare names.
    /// </summary>
    public static ActionDefinition Action(string name) => new()
    {
        Id = Guid.NewGuid(), Name = name, Enabled = true, Trigger = ActionTrigger.AfterDeploy, ActionType = new ActionType.RevealInFinderAction(),
    };

    /// <summary>
    /// With no definition, the attachment has no definition id and is labelled "inline", which is
    /// how the run-order fact picks it out.
    /// </summary>
    public static NodeAction Attach(Guid node, ActionDefinition? definition = null) => new()
    {
        Id = Guid.NewGuid(), SourceNodeId = node, ActionDefinitionId = definition?.Id, Label = definition?.Name ?? "inline",
        ActionType = new ActionType.RevealInFinderAction(), Enabled = true,
    };

    /// <summary>
    /// {{author}} and {{date}} resolve from these arguments: the author string, and yyyy-MM-dd
    /// applied to Day, which gives 2025-03-04.
    /// </summary>
    public static VariableResolver Resolver(IAssetStore? assets = null) =>
        new("Ann", "yyyy-MM-dd", () => Day, assets) { Culture = Invariant };
}

/// <summary>Core's jobs that read and write Prefab's data folder; PrefabPaths.Root points at a fresh temp folder.</summary>
[Collection("PrefabPaths")]
public sealed class CoreDataTests : PrefabRootTest
{
    /// <summary>
    /// Directory.CreateDirectory returns the existing folder if it is already there; the full path
    /// is used as a deploy target.
    /// </summary>
    private string Target(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

    [Fact]
    public async Task Deploy_BuildsFoldersFilesAssetsAndPlaceholders_AndSkipsAMacAlias()
    {
        // Assets go under PrefabPaths.AssetsDirectory. The id that StoreAsync returns is put on
        // the file node, so the deploy writes the stored bytes 1,2,3 and no text content.
        var assets = new FileAssetStore(PrefabPaths.AssetsDirectory);
        var source = Path.Combine(Root, "logo.bin");
        File.WriteAllBytes(source, [1, 2, 3]);
        var stored = await assets.StoreAsync(source);
        var logo = Make.Node("logo.bin", "file");
        logo.FileAssetId = stored.Id;
        // An alias to a macOS volume path; the assertions below expect it to be skipped with a
        // single NotOnWindows report.
        var alias = Make.Node("Share", "alias");
        alias.AliasTargetPath = "/Volumes/Share";
        // The root name upper-cases the client answer and takes yyyy from Day. The note's name
        // uses :kebab. Its body uses the plain answer, the resolver's author, the default date
        // format, and {{folder}}, which is the target folder's own name, "out".
        var template = Make.Template("Job", [Make.Node("{{client:upper}} {{date:yyyy}}", "folder", null,
            Make.Node("Notes {{client:kebab}}.txt", "file", "Client: {{client}}\nBy {{author}} on {{date}} in {{folder}}"),
            logo, Make.Node("Drafts"), alias)], Make.Var("client"));
        var globals = new GlobalPlaceholderLibrary();
        // The delegate hands the deployer the library's Placeholders list each time it is invoked.
        var deployer = new TemplateDeployer(Make.Resolver(assets), assets, globalPlaceholders: () => globals.Placeholders);
        var target = Target("out");

        // Only client is answered; author, date and folder are built-ins that the resolver fills
        // in.
        var result = await deployer.DeployAsync(template, target, new Dictionary<string, string> { ["client"] = "Acme Co" });

        Assert.True(result.Success);
        Assert.Equal(Path.Combine(target, "ACME CO 2025"), result.CreatedPath);
        Assert.Equal("Client: Acme Co\nBy Ann on 2025-03-04 in out", File.ReadAllText(Path.Combine(result.CreatedPath!, "Notes acme-co.txt")));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(result.CreatedPath!, "logo.bin")));
        Assert.True(Directory.Exists(Path.Combine(result.CreatedPath!, "Drafts")));
        Assert.False(Path.Exists(Path.Combine(result.CreatedPath!, "Share")));
        // The single report is for the skipped alias; the file, the asset and the Drafts folder
        // add none.
        Assert.Equal(ReportKind.NotOnWindows, Assert.Single(result.Reports).Kind);

        // A second run into the same folder gets a numbered name rather than writing over the first.
        var again = await deployer.DeployAsync(template, target, new Dictionary<string, string> { ["client"] = "Acme Co" });
        // The name is already taken, so a two-digit number is appended: "ACME CO 2025" becomes
        // "ACME CO 2025 01".
        Assert.Equal(Path.Combine(target, "ACME CO 2025 01"), again.CreatedPath);

        // With existing folders in use, a sibling of the same name still gets a numbered name of its own.
        var twins = Make.Template("Twins", [Make.Node("Notes.txt", "file", "one"), Make.Node("Notes.txt", "file", "two")]);
        twins.UseExistingFolders = true;
        await deployer.DeployAsync(twins, Target("twins"), new Dictionary<string, string>());
        // Trace: both siblings are named Notes.txt. The first keeps the name, and the second gets
        // the 01 before the extension, so "Notes 01.txt" holds "two". This template has no root
        // folder, so the files land directly in the target.
        Assert.Equal("two", File.ReadAllText(Path.Combine(Root, "twins", "Notes 01.txt")));

        // A file whose extension an id cannot carry is still stored where it can be found.
        File.WriteAllBytes(Path.Combine(Root, "main.c++"), [4]);
        Assert.True(assets.Exists((await assets.StoreAsync(Path.Combine(Root, "main.c++"))).Id));
    }

    [Fact]
    public async Task Deploy_ReportsWhatItCannotDo_AndRefusesAWrongAnswerBeforeMakingAnything()
    {
        var assets = new FileAssetStore(PrefabPaths.AssetsDirectory);
        var folder = Make.Node("Site");
        // mail is an email variable, report.docx is a docx node with text content, and CON is a
        // reserved Windows device name.
        var template = Make.Template("Site", [folder, Make.Node("report.docx", "file", "x"), Make.Node("CON", "file", "")], Make.Var("mail", "email"));
        // Attaches an inline action to Site, so the deploy has an action to run.
        template.NodeActions.Add(Make.Attach(folder.Id));
        var deployer = new TemplateDeployer(Make.Resolver(assets), assets);

        // "nope" fails the email rule. Because that check comes before any writing, folder a is
        // still empty afterwards and CreatedPath is null.
        var refused = await deployer.DeployAsync(template, Target("a"), new Dictionary<string, string> { ["mail"] = "nope" });
        Assert.False(refused.Success);
        Assert.Null(refused.CreatedPath);
        Assert.Contains("email address", Assert.Single(refused.Reports).Message);
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(Root, "a")));

        var made = await deployer.DeployAsync(template, Target("b"), new Dictionary<string, string> { ["mail"] = "a@b.co" });
        // No Office builder and no action runner here: both are reported as failures, and the reserved name is renamed.
        Assert.False(made.Success);
        // Success is false even though the files were written; the two failures sit alongside the
        // written files.
        Assert.Equal(2, made.Reports.Count(report => report.Kind == ReportKind.Failure));
        // The reserved name CON gains a trailing underscore, as WindowsName.Sanitise does in the
        // helper facts.
        Assert.True(File.Exists(Path.Combine(Root, "b", "CON_")));
        // With no builder, the docx still holds the node's text content "x".
        Assert.Equal("x", File.ReadAllText(Path.Combine(Root, "b", "report.docx")));
    }

    [Fact]
    public void TemplateStore_SavesFindsDuplicatesAndDeletes_AndForksAnEditedStarter()
    {
        var store = new TemplateStore(PrefabPaths.TemplatesDirectory, new FileAssetStore(PrefabPaths.AssetsDirectory), null, new AppSettings());
        var template = Make.Template("Client Project", [Make.Node("Docs")]);
        store.Save(template);

        Assert.Equal("Client Project", store.Find(template.Id)?.Name);
        // Each template is written to its own file, whose path PrefabPaths.TemplateFile derives
        // from the id.
        Assert.True(File.Exists(PrefabPaths.TemplateFile(template.Id)));
        // Resolve finds "Client Project" from "client proj", so case is ignored and part of the
        // name is enough. It also accepts the id as text.
        Assert.Equal(template.Id, store.Resolve("client proj")?.Id);
        Assert.Equal(template.Id, store.Resolve(template.Id.ToString())?.Id);
        // Duplicate gives the copy a new id, appends " Copy" to the name and saves it: Find sees
        // it, and All counts two templates.
        var copy = store.Duplicate(template);
        Assert.NotEqual(template.Id, copy.Id);
        Assert.Equal("Client Project Copy", store.Find(copy.Id)?.Name);
        Assert.Equal(2, store.All().Count);
        Assert.True(store.Delete(template));
        Assert.Null(store.Find(template.Id));

        var starter = Make.Template("Starter", [Make.Node("A")]);
        // A template carrying StarterTemplateId is not edited in place. After Update the saved
        // starter still has one root node, and a "Starter Copy" holding both nodes is saved beside
        // it.
        starter.StarterTemplateId = "starter.one";
        store.Save(starter);
        Assert.True(store.Update(starter.Id, edited => edited.RootNodes.Add(Make.Node("B"))));
        Assert.Single(store.Find(starter.Id)!.RootNodes);
        Assert.Contains(store.All(), saved => saved.Name == "Starter Copy" && saved.RootNodes.Count == 2);
        store.Delete(starter);
        // Deleting a starter-based template records the starter's id in DeletedStarterIds.
        Assert.Contains("starter.one", store.DeletedStarterIds);

        // A save that cannot be written says so, and hands back no copy.
        File.WriteAllText(Path.Combine(Root, "not-a-folder"), "");
        // The templates path is an existing plain file, so no folder can be made there and every
        // write fails.
        var blocked = new TemplateStore(Path.Combine(Root, "not-a-folder"), settings: new AppSettings());
        Assert.False(blocked.Save(template));
        Assert.Null(blocked.Duplicate(template));
    }

    [Fact]
    public async Task TemplateStore_DeleteCollectsAssetsNothingUses()
    {
        var assets = new FileAssetStore(PrefabPaths.AssetsDirectory);
        var store = new TemplateStore(PrefabPaths.TemplatesDirectory, assets, null, new AppSettings());
        var source = Path.Combine(Root, "a.bin");
        File.WriteAllBytes(source, [7]);
        var file = Make.Node("a.bin", "file");
        // While a saved template points at the asset, CollectGarbage removes nothing and returns
        // 0.
        file.FileAssetId = (await assets.StoreAsync(source)).Id;
        var template = Make.Template("T", [file]);
        store.Save(template);
        Assert.Equal(0, store.CollectGarbage());

        store.Delete(template);
        // Delete also removes assets that no remaining template uses, so the stored a.bin is gone.
        Assert.False(assets.Exists(file.FileAssetId));
    }

    [Fact]
    public void GlobalPlaceholders_KeepKeysUnique_AndReachADeploysPrompt()
    {
        var library = new GlobalPlaceholderLibrary();
        Assert.True(library.Add(Make.Var("company", defaultValue: "Acme")));
        Assert.False(library.Add(Make.Var("company")));
        // "date" is refused as a built-in, yet "Company" counts as free while "company" is stored,
        // so this check tells the two casings apart.
        Assert.False(library.IsKeyAvailable("date"));
        Assert.True(library.IsKeyAvailable("Company"));
        // A taken key is offered back with _2 appended.
        Assert.Equal("company_2", library.AvailableKey("company"));

        var renamed = library.ForKey("company")!;
        renamed.Key = "firm";
        // UpdateById saves the edited variable under its existing id, after which the old key
        // "company" finds nothing.
        Assert.True(library.UpdateById(renamed));
        Assert.Null(library.ForKey("company"));

        var template = Make.Template("T", [Make.Node("{{firm}}")]);
        // Global placeholders feed StartingValues: {{firm}} in a node name takes the global's
        // default, "Acme".
        var start = TemplateTree.StartingValues(template, new Dictionary<string, string>(), _ => null, library.Placeholders, Make.Resolver());
        Assert.Equal("Acme", start.Values["firm"]);
        Assert.True(library.Remove("firm"));
        Assert.Empty(library.Placeholders);

        // A file that cannot be read is left as it is rather than written over.
        File.WriteAllText(PrefabPaths.GlobalPlaceholdersFile, "{");
        Assert.False(library.Add(Make.Var("lost")));
        Assert.Equal("{", File.ReadAllText(PrefabPaths.GlobalPlaceholdersFile));
    }

    [Fact]
    public void GlobalActions_AddUpdateRemove_AndATemplatesOwnWins()
    {
        var library = new GlobalActionLibrary();
        var open = Make.Action("Open");
        Assert.True(library.Add(open));
        // Adding the same action a second time is refused.
        Assert.False(library.Add(open));
        // AvailableName sees "open" as taken by "Open" and returns the requested text with " 2"
        // appended.
        Assert.Equal("open 2", library.AvailableName("open"));
        open.Enabled = false;
        // Update saves by id; reading it back gives the disabled flag and the same action type.
        Assert.True(library.Update(open));
        Assert.False(library.ById(open.Id)!.Enabled);
        Assert.IsType<ActionType.RevealInFinderAction>(library.ById(open.Id)!.ActionType);

        var own = Make.Action("Mine");
        own.Id = open.Id;
        // Merged keys actions by id. When a template's own action shares an id with a global one,
        // the result holds the template's instance.
        Assert.Same(own, GlobalActionLibrary.Merged(library.Actions, [own])[open.Id]);
        Assert.True(library.Remove(open.Id));
        // Removing an id that is already gone returns false.
        Assert.False(library.Remove(open.Id));

        File.WriteAllText(PrefabPaths.GlobalActionsFile, "{");
        Assert.False(library.Add(Make.Action("Lost")));
        Assert.Equal("{", File.ReadAllText(PrefabPaths.GlobalActionsFile));
    }

    [Fact]
    public void ValueStore_RemembersAnswers_AndKeepsNamedPresets()
    {
        var store = new VariableValueStore();
        var client = Make.Var("client");
        var secret = Make.Var("secret");
        secret.RemembersValue = false;
        var due = Make.Var("due", "date", "today");
        var template = Make.Template("T", [], client, secret, due);

        // Only answers for the template's variables that remember values are kept. secret opts
        // out, and date is not one of its variables, so client and due remain.
        store.Remember(new Dictionary<string, string> { ["client"] = "Acme", ["secret"] = "x", ["due"] = "today", ["date"] = "2025" }, template, template.Variables);
        Assert.Equal(["client", "due"], store.LastValues(template.Id).Keys.Order());
        Assert.Equal("Acme", store.SuggestedValue(client, template));
        // A variable that does not remember values suggests an empty string.
        Assert.Equal("", store.SuggestedValue(secret, template));

        // The preset name is trimmed, and of the values only client is kept; year is not.
        var preset = store.AddPreset(" Big client ", new Dictionary<string, string> { ["client"] = "Big", ["year"] = "2020" })!;
        Assert.Equal("Big client", preset.Name);
        Assert.Equal(["client"], preset.Values.Keys);
        // "big CLIENT" matches the existing preset after trimming and ignoring case, so its values
        // are replaced and its id kept, and there is still only one preset.
        Assert.Equal(preset.Id, store.AddPreset("big CLIENT", new Dictionary<string, string> { ["client"] = "Bigger" })!.Id);
        Assert.Equal("Bigger", Assert.Single(store.Presets).Values["client"]);
        // Update renames the preset and replaces its values; Named then finds it by the new name.
        Assert.True(store.Update(preset.Id, "Renamed", new Dictionary<string, string>()));
        Assert.NotNull(store.Named("Renamed"));
        Assert.True(store.Remove(preset.Id));

        // With remembering off, HasRememberedValues is false and suggestions come back empty,
        // though the stored answers were not removed here.
        store.IsRemembering = false;
        Assert.False(store.HasRememberedValues);
        Assert.Equal("", store.SuggestedValue(client, template));

        File.WriteAllText(PrefabPaths.VariableValuesFile, "{");
        store.AddPreset("Lost", new Dictionary<string, string> { ["client"] = "x" });
        // Broken JSON in the values file is left as it is, and AddPreset does not write over it.
        Assert.Equal("{", File.ReadAllText(PrefabPaths.VariableValuesFile));
    }

    [Fact]
    public void QuickAdd_FollowsThePersona_UntilEdited()
    {
        var settings = new AppSettings();
        // The persona saved in settings picks the starting items; Developer gives four, in the
        // order checked.
        settings.Update(current => current.SelectedPersona = Personas.Key(Persona.Developer));
        var library = new QuickAddLibrary(settings: settings);
        Assert.Equal(["README.md", ".gitignore", "src", "tests"], library.Items.Select(item => item.Title));

        // Before any edit, a persona change replaces the list; Writer's list starts with Drafts.
        library.PersonaChanged(Persona.Writer);
        Assert.Equal("Drafts", library.Items[0].Title);
        // Moving to index 10, past the end, puts the item last and marks the library edited. After
        // that, PersonaChanged leaves the list as it is.
        Assert.True(library.Move(library.Items[0].Id, 10));
        Assert.Equal("Drafts", library.Items[^1].Title);
        Assert.True(library.HasBeenEdited);
        library.PersonaChanged(Persona.Creative);
        Assert.Equal("Drafts", library.Items[^1].Title);

        // ResetToDefaults loads the given persona's list and clears the edited flag;
        // Professional's list ends with Matter Info.md.
        library.ResetToDefaults(Persona.Professional);
        Assert.False(library.HasBeenEdited);
        Assert.Equal("Matter Info.md", library.Items[^1].Title);

        File.WriteAllText(PrefabPaths.QuickAddFile, "{");
        // With broken JSON in the file, Remove returns false and the file is not written over.
        Assert.False(library.Remove(library.Items[0].Id));
        Assert.Equal("{", File.ReadAllText(PrefabPaths.QuickAddFile));
    }

    [Fact]
    public void Settings_KeepUnknownKeys_AndThePersonaDecidesTheTerminalCaution()
    {
        // Written before AppSettings is built: a developer persona and an unknown key, later.
        File.WriteAllText(PrefabPaths.SettingsFile, """{"selectedPersona":"developer","later":[1]}""");
        var settings = new AppSettings();
        // With the developer persona the terminal command caution is hidden; after the persona
        // becomes "sandbox" it is shown.
        Assert.False(TerminalCommandCaution.IsShown(settings));
        settings.SetPanelWidth("side", 240);
        Assert.Equal(240, settings.PanelWidth("side", 100));
        Assert.Equal(100, settings.PanelWidth("other", 100));
        // Saving a panel width rewrites the file but keeps the unknown later key. A missing width
        // falls back to the given 100.
        Assert.Contains("\"later\"", File.ReadAllText(PrefabPaths.SettingsFile));

        settings.Update(current => current.SelectedPersona = "sandbox");
        Assert.True(TerminalCommandCaution.IsShown(settings));
        File.WriteAllText(PrefabPaths.SettingsFile, "{");
        // Once the file holds broken JSON, Current reports an empty persona, and SetPanelWidth
        // then leaves the file untouched.
        Assert.Equal("", settings.Current.SelectedPersona);
        settings.SetPanelWidth("side", 1);
        Assert.Equal("{", File.ReadAllText(PrefabPaths.SettingsFile));
    }

    [Fact]
    public async Task FilesFromSource_LeavesAMacOriginal_AndReportsOneItCannotRead()
    {
        var mac = Make.Node("a.txt", "file", "old");
        // One source is an absolute macOS path and the other a relative b.txt that the refresh
        // cannot read.
        mac.FileSourcePath = "/Users/ann/a.txt";
        var gone = Make.Node("b.txt", "file", "old");
        gone.FileSourcePath = "b.txt";
        var template = Make.Template("T", [Make.Node("Docs", "folder", null, mac, gone)]);

        var refresh = await new FilesFromSource(new FileAssetStore(PrefabPaths.AssetsDirectory)).RefreshAsync(template);
        // The counts are one left as a Mac original, one unavailable and none updated; the title
        // reports one file checked.
        Assert.Equal((1, 1, 0), (refresh.OnAMac, refresh.Unavailable, refresh.Updated));
        Assert.Equal("Checked 1 File", refresh.Title);
        Assert.Contains("/Users/ann/a.txt", refresh.Files[0].Message);
        // The unreadable node keeps its old content in the returned template.
        Assert.Equal("old", refresh.Template.RootNodes[0].Children[1].FileContent);
    }
}

/// <summary>Core's jobs that need no data folder.</summary>
public sealed class CoreRulesTests
{
    /// <summary>
    /// A shared clock for DateToken and RenamePattern, returning Day.
    /// </summary>
    private static readonly Func<DateTimeOffset> Now = () => Make.Day;

    // DateToken and RenamePattern write in the current culture; the machine's own is not known.
    public CoreRulesTests() => CultureInfo.CurrentCulture = Make.Invariant;

    [Fact]
    public void Placeholders_TakeTransformsDatesAndBuiltIns()
    {
        var resolver = Make.Resolver();
        // AddBuiltInVariables adds year, folder ("Jobs"), author and date. The sent "Year" stays a
        // key of its own, because keys are matched with case.
        var values = resolver.AddBuiltInVariables(new Dictionary<string, string> { ["client_name"] = "Café Déjà vu", ["Year"] = "x" }, "Jobs");

        // Trace: upper keeps the accents, and slug strips them and joins with hyphens. snake
        // lower-cases and joins with underscores, keeping the accents. title capitalises each
        // word, and the unknown transform nope gives the plain value.
        Assert.Equal("CAFÉ DÉJÀ VU|cafe-deja-vu|café_déjà_vu|Café Déjà Vu|Café Déjà vu",
            resolver.Resolve("{{client_name:upper}}|{{client_name:slug}}|{{client_name:snake}}|{{client_name:title}}|{{client_name:nope}}", values));
        // {{year}} is the built-in 2025, {{Year}} is the sent "x", and an unknown key stays as the
        // literal {{missing}}.
        Assert.Equal("2025 x Jobs Ann {{missing}}", resolver.Resolve("{{year}} {{Year}} {{folder}} {{author}} {{missing}}", values));
        // A date transform is used as a format pattern, so dd.MM.yy gives 04.03.25. upper is not
        // applied to a date, which comes out in the default format instead.
        Assert.Equal("04.03.25 / 2025-03-04 / 2025-03-04", resolver.Resolve("{{date:dd.MM.yy}} / {{date}} / {{date:upper}}", values));
        // Bare {{date}} is written with the format passed in, yyyy.
        Assert.Equal("Q 2025", DateToken.Apply("Q {{date}}", Now, "yyyy"));
        // lower is left as written, and the clock, which would throw, is never called.
        Assert.Equal("{{date:lower}}", DateToken.Apply("{{date:lower}}", () => throw new InvalidOperationException(), null));
    }

    [Fact]
    public void Dates_AreReadInTheVariablesFormat_AndTodayIsTheClocksDay()
    {
        var resolver = Make.Resolver();
        var dotted = Make.Var("due", "date", "today");
        dotted.DateFormat = "dd.MM.yyyy";

        // The variable's own dd.MM.yyyy reads 04.03.2025, the ISO form is also accepted, and 31
        // February is refused.
        Assert.Equal(new DateTime(2025, 3, 4), resolver.ReadDate("04.03.2025", dotted));
        Assert.Equal(new DateTime(2025, 3, 4), resolver.ReadDate("2025-03-04", dotted));
        Assert.Null(resolver.ReadDate("31.02.2025", dotted));
        // ResolvedDefault turns "today" into the clock's day, written in the variable's format.
        Assert.Equal("04.03.2025", resolver.ResolvedDefault(dotted));
        Assert.Equal("24.12.2024", resolver.WriteDate(new DateTime(2024, 12, 24), dotted));
        // "Today" is read regardless of case as the clock's day.
        Assert.Equal(Make.Day.Date, resolver.ReadDate("Today")?.Date);
    }

    [Fact]
    public void StartingValues_NameTheRequiredLeftBlank_AndAConditionWaivesThem()
    {
        var kind = Make.Var("kind", "selection", "person");
        kind.Options = ["person", "company"];
        var vat = Make.Var("vat");
        vat.ShowWhen = new Condition { Key = "kind", Values = ["Company"] };
        // vat shows only when kind is Company; due is optional and defaults to today.
        var template = Make.Template("T", [Make.Node("{{name}} {{kind}} {{vat}} {{due}}")], Make.Var("name"), kind, vat, Make.Var("due", "date", "today", required: false));
        var resolver = Make.Resolver();

        // With nothing sent, kind takes its default person, which hides vat, so only name is
        // unanswered and Refusal names it.
        var start = TemplateTree.StartingValues(template, new Dictionary<string, string>(), _ => null, [], resolver);
        Assert.Equal(["name"], start.Unanswered.Select(variable => variable.Key));
        Assert.Contains("name", start.Refusal);
        // due's default "today" becomes the fixed day in yyyy-MM-dd.
        Assert.Equal("2025-03-04", start.Values["due"]);

        var sent = new Dictionary<string, string> { ["name"] = "Ann", ["kind"] = " company " };
        // " company " matches the condition value Company after trimming and ignoring case, so vat
        // shows and is now the one missing.
        Assert.Equal(["vat"], TemplateTree.StartingValues(template, sent, _ => null, [], resolver).Unanswered.Select(variable => variable.Key));
        // Apply blanks the answer of a variable whose condition does not hold.
        var hidden = PlaceholderConditions.Apply(new Dictionary<string, string> { ["kind"] = "person", ["vat"] = "GB1" }, template.Variables);
        Assert.Equal("", hidden["vat"]);
        // Describe joins the values with "or" and writes true as Yes.
        Assert.Equal("Kind is Company or Yes", PlaceholderConditions.Describe(new Condition { Key = "kind", Values = ["Company", "true"] }, "Kind"));
    }

    [Fact]
    public void Rules_CheckNumbersPatternsPhonesAndChoices()
    {
        var count = Make.Var("count", "number");
        count.Validation = new ValidationRules { MinValue = 1, MaxValue = 10 };
        // 11 is outside MinValue 1 to MaxValue 10, and "many" is not a number; 5 passes and is
        // written unchanged.
        Assert.Contains("between 1 and 10", PlaceholderRules.Check("11", count).Problem?.Message);
        Assert.Contains("a number", PlaceholderRules.Check("many", count).Problem?.Message);
        Assert.Equal("5", PlaceholderRules.Check("5", count).Written);

        var code = Make.Var("code");
        code.Validation = new ValidationRules { Pattern = @"(\d{2})(\d{2})", OutputTemplate = "$1-$2", PatternDescription = "four digits" };
        // A match is rewritten with OutputTemplate: groups 12 and 34 give 12-34.
        Assert.Equal("12-34", PlaceholderRules.Check("1234", code).Written);
        // A failed match names the key and uses PatternDescription.
        Assert.Equal("code needs to be four digits.", PlaceholderRules.Check("12a4", code).Problem?.Message);
        // The pattern "(" is not a valid regex, so the message reports a mistake and CustomMessage
        // is not used.
        code.Validation = new ValidationRules { Pattern = "(", CustomMessage = "ignored" };
        Assert.Contains("has a mistake", PlaceholderRules.Check("1", code).Problem?.Message);

        var phone = Make.Var("phone", "phone");
        phone.PhoneCountry = "GB";
        phone.PhoneStyle = "national";
        // An international number with a bracketed trunk 0 is written back in GB national form
        // with a leading 0.
        Assert.Equal("020 7946 0958", PlaceholderRules.Check("+44 (0)20 7946 0958", phone).Written);

        var extras = Make.Var("extras", "selection");
        extras.Options = ["Hosting", "Support"];
        extras.AllowsMultiple = true;
        // The choices are matched to the options ignoring case and written as "Hosting, Support",
        // joined by a comma and space.
        Assert.Equal("Hosting, Support", PlaceholderRules.Check("support; hosting", extras).Written);
        // An answer that is not among the options is named in the message.
        Assert.Contains("“Email” isn't one", PlaceholderRules.Check("Hosting, Email", extras).Problem?.Message);
        // An empty count raises no problem in ForDeploy even though count is required and has a
        // minimum of 1.
        Assert.Empty(PlaceholderRules.ForDeploy(new Dictionary<string, string> { ["count"] = "" }, [count]).Problems);
    }

    [Fact]
    public void Phones_ParseAndFormatByCountry()
    {
        // The country code "gb" is accepted in lower case.
        var london = PhoneNumber.Parse("020 7946 0958", "gb")!;
        Assert.Equal("+44 20 7946 0958", london.Formatted(PhoneStyle.International));
        Assert.Equal("+442079460958", london.Formatted(PhoneStyle.Digits));
        // With GB as the default country, the 00 international prefix followed by 1 reads as a US
        // number, written nationally in US style.
        var us = PhoneNumber.Parse("001 (201) 555-0123", "GB")!;
        Assert.Equal("(201) 555-0123", us.Formatted(PhoneStyle.National));
        Assert.Equal("+33 6 12 34 56 78", PhoneNumber.Parse("06 12 34 56 78", "FR")!.Formatted(PhoneStyle.International));
        Assert.Equal("+1 201-555-0123", PhoneNumber.Example(PhoneStyle.International, "US"));
        // Parse returns null for too few digits, for trailing text, and for the unknown country
        // ZZ.
        Assert.Null(PhoneNumber.Parse("0207", "GB"));
        Assert.Null(PhoneNumber.Parse("020 7946 0958 ext", "GB"));
        Assert.Null(PhoneNumber.Parse("020 7946 0958", "ZZ"));
    }

    [Fact]
    public void Addresses_ReadLabelledPartsAndWriteTheCountrysLayout()
    {
        // GB postcodes gain their space and capitals, LU codes gain the L- prefix, and four digits
        // are refused for DE.
        Assert.Equal("SW1A 1AA", PostalAddress.WrittenPostcode("sw1a1aa", "GB"));
        Assert.Equal("L-1009", PostalAddress.WrittenPostcode("1009", "LU"));
        Assert.Null(PostalAddress.WrittenPostcode("1234", "DE"));

        // The labelled lines fill the parts; no country is labelled, so the GB default passed in
        // is used.
        var us = PostalAddress.Read("street: 1 Main St\ntown: Provo\nregion: UT\npostcode: 84058", null, PostalAddress.DefaultParts, "GB");
        Assert.Equal("GB", us.Country);
        us.Country = "US";
        // With Country set to US, the one-line layout ends with "town, region postcode".
        Assert.Equal("1 Main St, Provo, UT 84058", us.OneLine(false));
        // The unlabelled line becomes the street. The dictionary supplies the town and postcode
        // under the labels city and zip, and lower-case "de" is accepted as a country.
        var berlin = PostalAddress.Read("Unter den Linden 1", new Dictionary<string, string> { ["city"] = "Berlin", ["zip"] = "10117", ["country"] = "de" }, PostalAddress.DefaultParts, "GB");
        // The German layout puts the postcode before the town.
        Assert.Equal(["Unter den Linden 1", "10117 Berlin"], berlin.Lines(false));
        // PartValues keys each part as variable:part, and the city comes out under town.
        Assert.Equal("Berlin", berlin.PartValues("home", false)["home:town"]);
        Assert.Equal("GB", PostalAddress.CountryCode("uk"));

        var address = Make.Var("home", "address");
        address.AddressCountry = "GB";
        Assert.Contains("missing its Postcode", PlaceholderRules.Check("street: 1 High St\ntown: Leeds", address).Problem?.Message);
        // Apply joins the parts sent as home:street and the rest into one line, and writes the
        // postcode ls11aa as LS1 1AA.
        var sent = PlaceholderRules.Apply(new Dictionary<string, string> { ["home:street"] = "1 High St", ["home:town"] = "Leeds", ["home:postcode"] = "ls11aa" }, [address]);
        Assert.Equal("1 High St, Leeds, LS1 1AA", sent.Values["home"]);
    }

    [Fact]
    public void FileTypes_AreFoundByNameAndExtension()
    {
        // backup.tar.gz resolves to tar, my.report.txt to plaintext by its last extension, and
        // .gitignore by its whole name.
        Assert.Equal("tar", FileTypeRegistry.ForFileName("backup.tar.gz").Identifier);
        Assert.Equal("plaintext", FileTypeRegistry.ForFileName("my.report.txt").Identifier);
        Assert.Equal("gitignore", FileTypeRegistry.ForFileName(".gitignore").Identifier);
        // Extension lookup ignores case.
        Assert.Equal(FileTypeCategory.Image, FileTypeRegistry.ForExtension(".PNG").Category);
        // When nothing matches, the shared Unknown instance is returned.
        Assert.Same(FileTypeRegistry.Unknown, FileTypeRegistry.ForFileName("Makefile-ish"));
        Assert.True(FileTypeRegistry.ForFileName("README.md").IsEditable);
        Assert.True(FileTypeRegistry.IsBinaryFile("a.docx"));
        Assert.False(FileTypeRegistry.IsTextFile("a.docx"));
    }

    [Fact]
    public void Json_ReadsAndWritesATemplate_KeepingUnknownKeysAndAbsences()
    {
        var id = Guid.NewGuid();
        // The JSON has unknown keys at each level, an unknown variable type, an unknown action
        // case and an unknown node type.
        var json = $$"""
            {"id":"{{id}}","name":"T","description":"","icon":"folder","variables":[{"id":"{{Guid.NewGuid()}}","key":"k","label":"K","type":"hologram","defaultValue":"","later":1}],
             "postCreationActions":[{"id":"{{Guid.NewGuid()}}","isEnabled":true,"actionType":{"teleport":{"to":"moon"} } }],
             "rootNodes":[{"id":"{{Guid.NewGuid()}}","name":"A","nodeType":"gallery","children":[],"isExpanded":false,"folderColor":4,"glow":true}],
             "createdAt":10,"updatedAt":20,"future":{"x":[1,2]} }
            """;
        // The unknown node type reads as Folder and colour 4 as Blue. The unknown variable type is
        // flagged, a missing isRequired reads as true, and the action keeps the case name
        // teleport.
        var template = PrefabJson.Read<Template>(json, PrefabJson.AppGroup);
        Assert.Equal(id, template.Id);
        Assert.Equal(NodeType.Folder, template.RootNodes[0].NodeType);
        Assert.Equal(FolderColor.Blue, template.RootNodes[0].FolderColor);
        Assert.True(template.Variables[0].IsUnknownType);
        Assert.True(template.Variables[0].IsRequired);
        Assert.Equal("teleport", template.PostCreationActions[0].ActionType.CaseName);

        // Written back, the unknown keys, the original nodeType text and the action's body return
        // unchanged. The id is written upper-case in D format, and nodeActions and isRequired stay
        // absent.
        var written = JsonNode.Parse(PrefabJson.Write(template, PrefabJson.AppGroup))!.AsObject();
        Assert.Equal("""{"x":[1,2]}""", written["future"]!.ToJsonString());
        Assert.Equal("gallery", written["rootNodes"]![0]!["nodeType"]!.GetValue<string>());
        Assert.True(written["rootNodes"]![0]!["glow"]!.GetValue<bool>());
        Assert.Equal(4, written["rootNodes"]![0]!["folderColor"]!.GetValue<int>());
        Assert.Equal(1, written["variables"]![0]!["later"]!.GetValue<int>());
        Assert.Equal("moon", written["postCreationActions"]![0]!["actionType"]!["teleport"]!["to"]!.GetValue<string>());
        Assert.Equal(id.ToString("D").ToUpperInvariant(), written["id"]!.GetValue<string>());
        Assert.False(written.ContainsKey("nodeActions"));
        Assert.False(written["variables"]![0]!.AsObject().ContainsKey("isRequired"));
    }

    [Fact]
    public async Task CreateIn_GoesStraightIntoAFixedFolder_AndAsksOtherwise()
    {
        var template = Make.Template("T", []);
        // With no destination path, the result asks and suggests no folder.
        Assert.Equal(new CreateDestination.Ask(null, null), CreateIn.Decide(template));

        var here = Path.GetTempPath();
        template.DestinationPath = here;
        // The expected folder is the full path with any trailing separator trimmed.
        var open = Path.TrimEndingDirectorySeparator(Path.GetFullPath(here));
        // A path that is not fixed still asks, with the folder suggested.
        Assert.Equal(new CreateDestination.Ask(open, null), CreateIn.Decide(template));
        template.DestinationIsFixed = true;
        // A fixed folder that exists is used straight away.
        Assert.Equal(new CreateDestination.GoStraightIn(open), await CreateIn.DecideAsync(template));

        // The random Guid segment makes sure this folder does not exist; the result then asks, and
        // names the last folder, Jobs, in MissingFolder and in the message.
        template.DestinationPath = Path.Combine(here, "prefab-missing-" + Guid.NewGuid(), "Jobs");
        var missing = Assert.IsType<CreateDestination.Ask>(CreateIn.Decide(template));
        Assert.Equal("Jobs", missing.MissingFolder);
        Assert.Contains("“Jobs”", missing.Message);
    }

    [Fact]
    public void RenamePattern_FillsCounterCaptureDateAndValues_AndFoldersStaySafe()
    {
        var taken = 0;
        var captured = new DateTimeOffset(2019, 7, 1, 0, 0, 0, TimeSpan.Zero);
        // Trace: original_name is the name without its extension, "photo", and counter:3 pads 7 to
        // 007. captured:yyyy gives 2019, client comes from the values, and date with yyyy gives
        // 2025. The extension .JPG is kept.
        Assert.Equal("photo 007 2019 Acme 2025.JPG", RenamePattern.Resolve("{{original_name}} {{counter:3}} {{captured:yyyy}} {{client}} {{date}}",
            "photo.JPG", new Dictionary<string, string> { ["client"] = "Acme" }, () => 7, () => captured, () => captured, "yyyy", Now));
        // A result of only a space and a dot falls back to the original name. taken stays 0, so
        // the counter function was never called.
        Assert.Equal("scan.pdf", RenamePattern.Resolve("{{nothing}}", "scan.pdf", new Dictionary<string, string> { ["nothing"] = " ." }, () => ++taken, () => captured, () => captured));
        Assert.Equal(0, taken);
        Assert.True(RenamePattern.UsesCounter("a {{counter}}"));

        // Inside a value, / and : become -, and the .. segment does not appear in the result.
        var folder = RenamePattern.ResolveFolder("{{client}}/{{date}}/../x", new Dictionary<string, string> { ["client"] = "A/B:C" }, "yyyy", Now);
        Assert.Equal(string.Join(Path.DirectorySeparatorChar, "A-B-C", "2025", "x"), folder);
    }

    [Fact]
    public void ActionOrder_FollowsTheSavedOrder_AndTheTreeDecidesRunOrder()
    {
        var first = Make.Node("First");
        var second = Make.Node("Second");
        var template = Make.Template("T", [first, second]);
        var a = Make.Action("A");
        var b = Make.Action("B");
        var shared = Make.Action("Shared");
        var unused = Make.Action("Unused");
        template.ActionDefinitions.AddRange([a, b]);
        // a is attached to Second, and b, shared and one inline action to First; unused is never
        // attached.
        NodeAction[] attached = [Make.Attach(second.Id, a), Make.Attach(first.Id, b), Make.Attach(first.Id, shared), Make.Attach(first.Id)];
        template.NodeActions.AddRange(attached);

        // The template's own definitions come in saved order, then the attached globals; unused is
        // left out.
        Assert.Equal(["A", "B", "Shared"], template.OrderedActions([unused, shared]).Select(action => action.Name));
        // The order list mixes a global id and a template id; the template's own list becomes B,
        // A, with the unlisted A after the listed B.
        template.SetActionOrder([shared.Id, b.Id]);
        Assert.Equal(["B", "A"], template.ActionDefinitions.Select(action => action.Name));
        Assert.Equal(["Shared", "B", "A"], template.OrderedActions([shared]).Select(action => action.Name));
        // The ids passed are attachments: attached[0] is a's and attached[2] is shared's. The
        // result is A, B, Shared.
        template.ReorderActions([attached[0].Id, attached[2].Id], [shared]);
        Assert.Equal(["A", "B", "Shared"], template.OrderedActions([shared]).Select(action => action.Name));

        // Runs are grouped by node in tree order, First before Second, although a was attached
        // first. Within First the labels are B, Shared, then the inline one.
        var runs = TemplateDeployer.ExecutionOrder(template.NodeActions, template.RootNodes, template.OrderedActions([shared]));
        Assert.Equal([first.Id, second.Id], runs.Select(run => run.NodeId));
        Assert.Equal(["B", "Shared", "inline"], runs[0].Actions.Select(action => action.Label));
    }

    [Fact]
    public void Tree_EditsAreCopies_AndUsagesAndTagsFollowTheNodes()
    {
        var file = Make.Node("{{client}}.txt", "file", "Dear {{client}}, {{ref}}");
        var inner = Make.Node("Inner");
        var docs = Make.Node("Docs", "folder", null, file, inner);
        // Tags are trimmed, duplicates that differ only in case are dropped, and the blank tag is
        // dropped. FolderColor is Red, from the {{REF}} entry, even though only one {{ref}} tag
        // remains.
        docs.SetTags([new FolderTag { Name = " {{ref}} ", Color = FolderColor.None }, new FolderTag { Name = "{{REF}}", Color = FolderColor.Red }, new FolderTag { Name = " ", Color = FolderColor.Blue }]);
        Assert.Equal(FolderColor.Red, docs.FolderColor);
        Assert.Equal("{{ref}}", Assert.Single(docs.EffectiveTags).Name);

        // client is used in the file's name and inside its content, which reads "Name, Inside".
        // ref is used in the Docs tag and inside the file, and is listed by path.
        var usages = PlaceholderUsage.Scan([docs]);
        Assert.Equal("Name, Inside", Assert.Single(PlaceholderUsage.For("client", usages)).PlacesText);
        Assert.Equal(["Docs", "Docs/{{client}}.txt"], PlaceholderUsage.For("ref", usages).Select(usage => usage.Path));

        // Move returns a new tree, and the original docs still has two children.
        var moved = TemplateTree.Move(file.Id, inner.Id, [docs])!;
        Assert.Equal(2, docs.Children.Count);
        Assert.Equal(inner.Id, TemplateTree.ParentId(file.Id, moved));
        // Moving a node into its own descendant, or into a file, returns null.
        Assert.Null(TemplateTree.Move(docs.Id, inner.Id, moved));
        Assert.Null(TemplateTree.Move(inner.Id, file.Id, moved));
        // The copied subtree's ids are not among inner's. The count is docs, inner, the moved
        // file, the copy and its child, giving 5.
        var copy = TemplateTree.Copy(TemplateTree.Find(inner.Id, moved)!);
        Assert.Equal(5, TemplateTree.Count(TemplateTree.Inserting(copy, docs.Id, moved)));
        Assert.DoesNotContain(copy.Children[0].Id, TemplateTree.SubtreeIds(inner.Id, moved));
    }

    [Fact]
    public void Keys_AreChecked_AndEachPersonaHasItsPresets()
    {
        var taken = Make.Var("client_name");
        // A key clashes only with another variable, so the same variable's own id is allowed.
        // Built-ins such as year and keys that do not start with a letter are refused.
        Assert.Null(PlaceholderKeyCheck.Problem("client_name", taken.Id, [taken]));
        Assert.Contains("already uses", PlaceholderKeyCheck.Problem("client_name", Guid.NewGuid(), [taken]));
        Assert.Contains("built in", PlaceholderKeyCheck.Problem("year", Guid.NewGuid(), []));
        Assert.Contains("starting with a letter", PlaceholderKeyCheck.Problem("1st", Guid.NewGuid(), []));

        Assert.Equal(["project_name", "version", "package_name", "license"], PlaceholderPresets.For(Persona.Developer).Select(preset => preset.Key));
        // The fourth Developer preset, license, becomes a selection with sort order 4 and six
        // options.
        var license = PlaceholderPresets.For(Persona.Developer)[3].CreateVariable(4);
        Assert.Equal(("selection", 4, 6), (license.TypeName, license.SortOrder, license.Options!.Count));
        Assert.Equal(Persona.Writer, Personas.Parse(Personas.Key(Persona.Writer)));
        // Key and Parse round-trip, and an unknown key parses as General.
        Assert.Equal(Persona.General, Personas.Parse("legal"));
        Assert.Equal(["General", "Developer", "Creative", "Writer", "Professional"], Personas.All.Select(Personas.Name));
    }
}

/// <summary>Rules and error paths of the helpers written for Core.</summary>
public sealed class CoreHelperTests
{
    [Fact]
    public void WindowsName_MakesNamesLegal_AndSaysWhatChanged()
    {
        // Each illegal character becomes -, and one report covers all of them.
        Assert.Equal("a-b-c-", WindowsName.Sanitise("a<b>c?", out var reports));
        Assert.Single(reports);
        // Reserved device names match regardless of case before the extension and gain _ before
        // the dot.
        Assert.Equal("con_.txt", WindowsName.Sanitise("con.txt", out _));
        // Trailing spaces and dots are trimmed, and then the reserved LPT1 gains _, which gives
        // two reports.
        Assert.Equal("LPT1_", WindowsName.Sanitise("LPT1 . ", out reports));
        Assert.Equal(2, reports.Count);
        // CONFIG starts with CON but is not reserved, so it is unchanged and nothing is reported.
        Assert.Equal("CONFIG", WindowsName.Sanitise("CONFIG", out reports));
        Assert.Empty(reports);
        // A name made only of spaces and dots becomes Untitled, or empty with
        // SanitiseAllowingEmpty.
        Assert.Equal(WindowsName.Untitled, WindowsName.Sanitise(" ..", out reports));
        Assert.Equal("", WindowsName.SanitiseAllowingEmpty("...", out _));
        // 304 characters are cut to 255 from the stem, keeping the .txt extension.
        var longName = WindowsName.Sanitise(new string('x', 300) + ".txt", out _);
        Assert.Equal(255, longName.Length);
        Assert.EndsWith("x.txt", longName);
    }

    [Fact]
    public void LdmlPattern_SplitsFieldsFromQuotedText()
    {
        // Quoted text is literal, and '' is one apostrophe inside or outside quotes. Each field
        // token carries its letter, its run length and its text.
        Assert.Equal(
            [new LdmlToken(true, 'h', 1, "h"), new LdmlToken(false, '\0', 0, " o'clock "), new LdmlToken(true, 'a', 1, "a"), new LdmlToken(false, '\0', 0, "'")],
            LdmlPattern.Parse("h 'o''clock' a''"));
        // An unclosed quote runs to the end of the pattern.
        Assert.Equal([new LdmlToken(true, 'y', 4, "yyyy"), new LdmlToken(false, '\0', 0, "-MM-dd")], LdmlPattern.Parse("yyyy'-MM-dd"));
        Assert.Equal("It's 2025", DateFormatTranslator.Format(Make.Day, "'It''s' yyyy", Make.Invariant));
    }

    [Fact]
    public void DateReader_ReadsLiteralsAndRefusesFieldsItCannot()
    {
        // The input is trimmed, and single-digit day and month are accepted.
        Assert.Equal(new DateTime(2025, 3, 4), DateReader.Read(" 4/3/2025 ", ["d/M/yyyy"], Make.Invariant));
        // Neither QQQ nor the empty pattern reads this text, yet the ISO form is still accepted.
        Assert.Equal(new DateTime(2025, 3, 4), DateReader.Read("2025-03-04", ["QQQ", ""], Make.Invariant));
        // Weekday, full month name, two-digit year and a quoted literal containing apostrophes are
        // all matched.
        Assert.Equal(new DateTime(2025, 3, 4), DateReader.Read("Tue 4 March 25 'x'", ["EEE d MMMM yy '''x'''"], Make.Invariant));
        // Blank input, and text that fits no given pattern, give null.
        Assert.Null(DateReader.Read("   ", ["yyyy"], Make.Invariant));
        Assert.Null(DateReader.Read("04.03.2025", ["yyyy-MM-dd"], Make.Invariant));
    }

    [Fact]
    public void DeviceRegion_NamesAndFlagsRegions()
    {
        // Each of the two letters becomes a regional indicator symbol, in either case; anything
        // else gives an empty string.
        Assert.Equal("\U0001F1EC\U0001F1E7", DeviceRegion.Flag("gb"));
        Assert.Equal("", DeviceRegion.Flag("G1"));
        // Code is either null or two characters, whatever machine runs this.
        Assert.True(DeviceRegion.Code is null || DeviceRegion.Code.Length == 2);
        // Region names come from ICU; .NET in invariant globalization mode has none to give.
        if (CultureInfo.GetCultures(CultureTypes.SpecificCultures).Length == 0) return;
        Assert.True(DeviceRegion.IsKnown("DE"));
        Assert.False(DeviceRegion.IsKnown("DEU1"));
        // Names are matched ignoring case, Atlantis gives null, and Name returns an unknown code
        // as it is.
        Assert.Equal("DE", DeviceRegion.CodeForName("germany"));
        Assert.Null(DeviceRegion.CodeForName("Atlantis"));
        Assert.Equal("ZZ9", DeviceRegion.Name("ZZ9"));
    }
}
