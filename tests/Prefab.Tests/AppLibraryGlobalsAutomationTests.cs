/*
 * Tests the library list, the Globals screen and a template's Automation tab through their models
 * and the text they produce, without making any WinUI object. Most tests build a TemplateStore in
 * memory with Store and Make. The final test deploys into the temp PrefabPaths.Root and checks
 * that a watch rule made in the editor is handed on to a FolderWatchService.
 */
using Prefab.App.Automation;
using Prefab.App.Globals;
using Prefab.App.Library;
using Prefab.App.Shell;
using Prefab.Automation;
using Prefab.Core;
using Prefab.Core.Archive;
using Prefab.Core.Assets;
using Prefab.Core.Deploy;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Tests;

/// <summary>The library, the Globals screen and the template's Automation tab, through their models
/// and words, which make no WinUI object. PrefabPaths.Root points at a fresh temp folder.</summary>
[Collection("PrefabPaths")]
public sealed class AppLibraryGlobalsAutomationTests : PrefabRootTest
{
    /// <summary>
    /// A TemplateStore from its parameterless constructor, with each given template saved into it
    /// in order.
    /// </summary>
    private static TemplateStore Store(params Template[] templates)
    {
        var store = new TemplateStore();
        foreach (var template in templates) store.Save(template);
        return store;
    }

    private static Template Tagged(string name, string description, string[] tags, params TemplateNode[] nodes)
    {
        var template = Make.Template(name, nodes);
        template.Description = description;
        template.Tags = [.. tags];
        return template;
    }

    [Fact]
    public void Library_SectionsTagsSearchAndSort_PickTheRows()
    {
        // Beta holds three items (Site, a.txt and Docs) and is a favourite. alpha holds one and
        // carries "Invoices" as its description. Kit is marked as a starter.
        var beta = Tagged("Beta", "", ["web", "client"], Make.Node("Site", "folder", null, Make.Node("a.txt", "file", "")), Make.Node("Docs"));
        beta.IsFavorite = true;
        var alpha = Tagged("alpha", "Invoices", ["web"], Make.Node("Out"));
        var kit = Tagged("Kit", "", ["web"], Make.Node("Kit"));
        kit.StarterTemplateId = "kit";
        var model = new LibraryModel(Store(beta, alpha, kit));
        string[] Names() => [.. model.Rows.Select(row => row.Name)];

        // The starter Kit is missing from the default rows, while the tag counts take in all three
        // templates, in tag-name order.
        Assert.Equal(new LibraryCounts(2, 1, 1, 2), model.Counts);
        Assert.Equal([("client", 1), ("web", 3)], model.Tags);
        // Sorting by name ignores case, so alpha comes before Beta. Sorting by items puts the
        // larger Beta first.
        model.Sort = LibrarySort.Name;
        Assert.Equal(["alpha", "Beta"], Names());
        model.Sort = LibrarySort.Items;
        Assert.Equal(["Beta", "alpha"], Names());

        // A tag narrows on top of the section; choosing a section lets it go.
        model.Tag = "client";
        Assert.Equal(["Beta"], Names());
        model.Choose(LibrarySection.Starters);
        Assert.Null(model.Tag);
        Assert.Equal(["Kit"], Names());
        Assert.Equal("Kit, 1 item, starter template", model.Rows[0].Spoken);

        // The search reads names, descriptions and tags, without case.
        model.Choose(LibrarySection.All);
        // The search is trimmed and ignores case, and it matches alpha by its description.
        model.Search = " INVOICE ";
        Assert.Equal(["alpha"], Names());
        model.Search = "zzz";
        // An empty list records why it is empty: a search matched nothing, or a tag did.
        Assert.Equal(LibraryEmptyKind.Search, model.Empty);
        model.Search = "";
        model.Tag = "nothing";
        Assert.Equal(LibraryEmptyKind.Tag, model.Empty);
        model.Reset();
        Assert.Equal(2, model.Rows.Count);
    }

    [Fact]
    public void LibraryMenu_OffersSevenCommandsInFourGroups_AndTheFavouriteThatFitsTheRow()
    {
        var template = Make.Template("Job", [Make.Node("A")]);
        template.IsFavorite = true;

        // The menu has three rules, which split it into four groups. Its commands are every
        // SidebarRowCommand in enum order, starting with Create… on Ctrl+D.
        var menu = LibraryMenu.For(new TemplateRow(template, 1));

        Assert.Equal(3, menu.Count(entry => entry.IsRule));
        Assert.Equal(Enum.GetValues<SidebarRowCommand>(), menu.Where(entry => !entry.IsRule).Select(entry => entry.Command!.Value));
        Assert.Equal(("Create…", "Ctrl+D"), (menu[0].Text, menu[0].Shortcut));
        // The row is already a favourite, so the favourite entry offers to remove it.
        Assert.Equal("Remove from Favourites", menu[2].Text);
    }

    private static GlobalsModel Globals(TemplateStore store) =>
        new(store, new GlobalPlaceholderLibrary(), new GlobalActionLibrary(), new VariableValueStore(), Make.Resolver());

    [Fact]
    public void GlobalsValues_AddNamesAndKeys_UpdateTrimsKeys_RemoveMovesTheSelection()
    {
        var template = Make.Template("Job", [Make.Node("{{client}}")], Make.Var("client"));
        var model = Globals(Store(template));
        // Open is called before any preset is added.
        model.Open();

        // New presets are named "New Preset", then "New Preset 2", and start with the keys of the
        // placeholders the templates use, here client.
        var first = model.AddPreset();
        var second = model.AddPreset();

        Assert.Equal(("New Preset", "New Preset 2"), (first.Name, second.Name));
        Assert.Equal(["client"], first.Values.Keys);
        // A blank name keeps the old name. Keys are trimmed, so " client " and "client" are one
        // key and the later value, Beta, wins; a blank key is dropped.
        Assert.True(model.UpdatePreset(first.Id, "  ", [new(" client ", "Acme"), new("client", "Beta"), new(" ", "x")]));
        var updated = model.Presets.Single(preset => preset.Id == first.Id);
        Assert.Equal("New Preset", updated.Name);
        Assert.Equal(new Dictionary<string, string> { ["client"] = "Beta" }, updated.Values);
        Assert.Equal(["Job"], model.TemplatesFilledBy(["client"]).Select(found => found.Name));
        // The check trims the key it is given, so " client" counts as known and in use.
        Assert.Empty(model.UnusedKnownKeys([" client"]));

        // The latest preset added is the one selected, and removing it moves the selection to the
        // other preset.
        Assert.Equal(second.Id, model.SelectedId);
        model.RemovePreset(second.Id);
        Assert.Equal(first.Id, model.SelectedId);
    }

    [Fact]
    public void GlobalsPlaceholdersAndActions_AddDuplicateAndCountTheTemplatesAttaching()
    {
        var folder = Make.Node("Out");
        var attaching = Make.Template("Attaching", [folder]);
        var owning = Make.Template("Owning", [Make.Node("Own")]);
        var model = Globals(Store());
        // The view adds in the family its tab shows.
        model.Show(GlobalsTab.Placeholders);
        var placeholder = model.AddPlaceholder()!;
        var copy = model.DuplicatePlaceholder(placeholder.Id)!;
        // The first placeholder gets the key "global". Its duplicate adds "_copy" to the key and "
        // Copy" to the label, and becomes the selection.
        Assert.Equal(("global", "global_copy", "New Placeholder Copy"), (placeholder.Key, copy.Key, copy.Label));
        Assert.Equal(copy.Id, model.SelectedId);

        model.Show(GlobalsTab.Automation);
        // A plain add is a terminal command where commands are allowed, and shows in Explorer where not.
        var command = model.AddAction(commands: true);
        var reveal = model.AddAction(commands: false);
        Assert.Equal("New Command", Assert.IsType<ActionType.TerminalCommandAction>(command.ActionType).Command.Label);
        Assert.IsType<ActionType.RevealInFinderAction>(reveal.ActionType);
        Assert.Equal(("New Action", "New Action 2"), (command.Name, reveal.Name));
        // A Rename action comes with a file-watching trigger. The latest added is selected, and
        // the count is now three.
        var rename = model.AddAction(ActionKind.Rename);
        Assert.True(rename.Trigger.IsWatching);
        Assert.Equal((rename.Id, 3), (model.SelectedId, model.ActionCount));

        attaching.NodeActions.Add(Make.Attach(folder.Id, command));
        owning.ActionDefinitions.Add(command);
        owning.NodeActions.Add(Make.Attach(owning.RootNodes[0].Id, command));
        var store = Store(attaching, owning);
        // Owning defines the action itself, so only Attaching, which uses it without defining it,
        // counts as attaching.
        Assert.Equal(["Attaching"], Globals(store).TemplatesAttaching(command.Id).Select(found => found.Name));
    }

    [Fact]
    public void AutomationModel_MovesWithinATrigger_DuplicatesBesideAndRemovesWithItsSteps()
    {
        var folder = Make.Node("Out");
        var template = Make.Template("Job", [folder]);
        var model = new AutomationModel(template);
        // Two reveal actions run on deploy, while SortByKind makes an action with a watching
        // trigger; moves happen only within one trigger group.
        var first = model.Add(new ActionType.RevealInFinderAction(), "First");
        var watch = model.Add(ActionKinds.NewAction(ActionKind.SortByKind));
        var second = model.Add(new ActionType.RevealInFinderAction(), "Second");
        template.NodeActions.Add(Make.Attach(folder.Id, first));
        Guid[] Deploying() => [.. model.InOrder(watching: false).Select(row => row.Id)];

        // Moving Second up puts it ahead of First. A second move up fails because it is already at
        // the top.
        Assert.True(model.Move(second.Id, -1));
        Assert.Equal([second.Id, first.Id], Deploying());
        Assert.False(model.Move(second.Id, -1));
        // First cannot be moved onto the watching action, because the two belong to different
        // trigger groups.
        Assert.False(model.MoveOnto(watch.Id, first.Id));
        Assert.Equal([watch.Id], model.InOrder(watching: true).Select(row => row.Id));

        // The duplicate is named with " Copy" and placed straight after its source.
        var copy = model.Duplicate(second.Id)!;
        Assert.Equal("Second Copy", copy.Name);
        Assert.Equal([second.Id, copy.Id, first.Id], Deploying());
        Assert.Equal(1, model.UsageCount(first.Id));
        // Removing First also drops its node attachment and its id from ActionOrder.
        Assert.True(model.Remove(first.Id));
        Assert.Empty(template.NodeActions);
        Assert.DoesNotContain(first.Id, template.ActionOrder!);
    }

    [Fact]
    public void ActionKinds_NameKindsByTrigger_OfferWhatRunsHere_AndDescribeTheDefaults()
    {
        // A new Rename action matches files of any extension, since its extension list is empty,
        // and renames with a counter when a name is taken.
        var rename = ActionKinds.NewAction(ActionKind.Rename);
        var match = Assert.IsType<ActionTrigger.WhenFileAddedTrigger>(rename.Trigger).Match;
        Assert.Empty(match.Extensions);
        Assert.Equal(ActionKind.Rename, ActionKinds.Of(rename));

        var command = ActionKinds.DefaultType(ActionKind.TerminalCommand);
        // A terminal command counts as RunCommand when it sits under a watching trigger.
        Assert.Equal(ActionKind.RunCommand, ActionKinds.Of(command, watching: true));
        Assert.Equal("Terminal Command", ActionSummary.Name(command));
        // Commands turned off hide the command kind, unless the action already is one.
        Assert.DoesNotContain(ActionKind.TerminalCommand, ActionKinds.Offered(new ActionType.RevealInFinderAction(), false, false));
        Assert.Contains(ActionKind.TerminalCommand, ActionKinds.Offered(command, false, false));
        Assert.DoesNotContain(ActionKind.FinderTag, ActionKinds.ToAdd(watching: true, commands: true));
        Assert.True(ActionKinds.NameIsUntouched("Open in Paint"));
        Assert.False(ActionKinds.NameIsUntouched("My rule"));

        Assert.Equal("Moves duplicates aside", ActionSummary.Describe(ActionKinds.DefaultType(ActionKind.SkipDuplicates)));
        Assert.Equal(CollisionPolicy.RenameWithCounter, ((ActionType.RenameFileAction)rename.ActionType).OnCollision);
        // The preview runs the pattern over a sample file: project_name is filled with a sample
        // value and counter:3 gives a three-digit counter, 001.
        Assert.Equal("IMG_4821.HEIC → Acme Rebrand-001.HEIC", ActionFields.RenamePreview("{{project_name}}-{{counter:3}}"));
        Assert.Equal("Used in 3 places", ActionEditor.UsageText(3, ("place", "places")));
    }

    [Fact]
    public void CreateInSummary_NamesTheFolderAndWhereItLives_OrSaysItIsGone()
    {
        // A path with a trailing backslash is named by its last folder, Jobs, with its parent
        // C:\Work as the detail. When the third flag is false, the summary says the folder is
        // gone.
        Assert.Equal(new CreateInSummary("Jobs", @"C:\Work", true, @"C:\Work\Jobs\"), CreateInSummary.For(new CreateInFolder(@"C:\Work\Jobs\", false, true)));
        Assert.Equal(@"C:\", CreateInSummary.For(new CreateInFolder(@"C:\Work", true, true)).Detail);
        Assert.Equal(CreateInSummary.Gone, CreateInSummary.For(new CreateInFolder("Jobs", false, false)).Detail);
    }

    [Fact]
    public async Task WatchRule_MadeInTheEditor_IsRegisteredWithTheFolderWatchService_WhenCreated()
    {
        var inbox = Make.Node("Inbox");
        var template = Make.Template("Photos", [Make.Node("Photos", "folder", null, inbox)]);
        var rule = ActionKinds.NewAction(ActionKind.Rename);
        // Adding the rule to the model and attaching it to Inbox is all the editor does before the
        // template is created.
        new AutomationModel(template).Add(rule);
        template.NodeActions.Add(Make.Attach(inbox.Id, rule));
        var service = new FolderWatchService(new WatchedFolderStore(Path.Combine(Root, "watched.json")), null);
        var assets = new FileAssetStore(PrefabPaths.AssetsDirectory);
        var target = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;
        try
        {
            // Deploying with the watch service passed in registers Inbox under the created folder,
            // with the rule's id.
            var result = await new TemplateDeployer(Make.Resolver(assets), assets, watching: service).DeployAsync(template, target, new Dictionary<string, string>());

            var watched = Assert.Single(service.Folders);
            Assert.Equal(Path.Combine(result.CreatedPath!, "Inbox"), watched.LastKnownPath);
            Assert.Equal(rule.Id, Assert.Single(watched.Rules).Id);
        }
        finally
        {
            // The service is stopped even when an assertion fails, so that nothing is left
            // watching the temp folder.
            service.Stop();
        }
    }
}
