/*
 * Tests the App's DeployService and its DeployPromptModel against real stores in a temp
 * PrefabPaths.Root. The constructor saves one template, "Client", whose single folder is named
 * {{client}} and whose one variable is client. Deploys target a "work" folder, and the answer a
 * request id receives is caught in a DeployResults the service writes to. NoFolder stands in for
 * the folder picker and always chooses nothing, so a deploy with no target ends as cancelled.
 */
using Prefab.App.DesignSystem;
using Prefab.App.Dialogs;
using Prefab.Core;
using Prefab.Core.Archive;
using Prefab.Core.Assets;
using Prefab.Core.Deploy;
using Prefab.Core.Import;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Prefab.Platform;

namespace Prefab.Tests;

/// <summary>The App's deploy service and create-dialog model, with Prefab's data in a temp PrefabPaths.Root.</summary>
[Collection("PrefabPaths")]
public sealed class AppDialogsTests : PrefabRootTest
{
    private readonly string _target;
    private readonly TemplateStore _templates;
    private readonly VariableValueStore _values;
    /// <summary>
    /// Shared with the service so that tests can read what a request id such as "r1" was answered.
    /// </summary>
    private readonly DeployResults _results = new();
    private readonly DeployService _service;
    /// <summary>
    /// Saved in the constructor. The reveal test changes this same object and saves it again.
    /// </summary>
    private readonly Template _template = Make.Template("Client", [Make.Node("{{client}}")], Make.Var("client"));

    public AppDialogsTests()
    {
        _target = Directory.CreateDirectory(Path.Combine(Root, "work")).FullName;
        var assets = new FileAssetStore(PrefabPaths.AssetsDirectory);
        var settings = new AppSettings();
        _templates = new TemplateStore(PrefabPaths.TemplatesDirectory, assets, null, settings);
        _values = new VariableValueStore(null, settings);
        _service = new DeployService(_templates, assets, settings, _values, new GlobalPlaceholderLibrary(), results: _results);
        _templates.Save(_template);
    }

    private static Task<string?> NoFolder(CreateDestination.Ask ask) => Task.FromResult<string?>(null);

    [Fact]
    public async Task DeployCreatesTheFoldersRevealsThemAndAnswersTheRequest()
    {
        // A request with a target, no prompting, the client value and request id "r1". No window
        // is given.
        var attempt = await _service.DeployAsync(
            new DeployAsk(_template.Id, _target, false, new Dictionary<string, string> { ["client"] = "Acme" }, "r1"), null, NoFolder);

        var done = Assert.IsType<DeployAttempt.Deployed>(attempt);
        Assert.True(Directory.Exists(Path.Combine(_target, "Acme")));
        // With no reveal action on the template, the deploy reveals the folder it created.
        Assert.Equal(_target, done.Into);
        Assert.Equal(done.CreatedPath, done.Reveal);
        Assert.Equal(true, _results.Read("r1")?["success"]?.GetValue<bool>());

        // The agent entry point reports the values it used in its detail, here client=Beta.
        var agent = await _service.DeployForAgentAsync(_template.Id, _target, new Dictionary<string, string> { ["client"] = "Beta" }, default);
        Assert.True(agent.Success);
        Assert.Equal("Beta", agent.Detail?["valuesUsed"]?["client"]?.GetValue<string>());
    }

    [Fact]
    public async Task DeployRefusesMissingValuesAndStopsWithoutAFolder()
    {
        // Asked to prompt with no window: refused by name, nothing made.
        var refused = Assert.IsType<DeployAttempt.Failure>(await _service.DeployAsync(_template.Id, _target, null, shouldPrompt: true));
        Assert.Contains("client is needed", refused.Message);
        Assert.Empty(Directory.GetDirectories(_target));
        // A value sent with the request needs no asking.
        Assert.IsType<DeployAttempt.Deployed>(await _service.DeployAsync(_template.Id, _target, null, shouldPrompt: true, new Dictionary<string, string> { ["client"] = "Acme" }));
        // No folder chosen: cancelled, and the waiting request hears so.
        Assert.IsType<DeployAttempt.Cancelled>(await _service.DeployAsync(new DeployAsk(_template.Id, null, false, null, "r2"), null, NoFolder));
        Assert.Contains("Cancelled", _results.Read("r2")?.ToJsonString());
        // A template id that is not in the store ends in a Failure, not an exception.
        Assert.IsType<DeployAttempt.Failure>(await _service.DeployAsync(Guid.NewGuid(), _target, null, false));
        // Only failures speak for a failed deploy; warnings alone leave its own message.
        Assert.Equal("own", DeployService.Said(new("own", [new(ReportKind.Warning, "w")])));
        Assert.Equal("f", DeployService.Said(new("own", [new(ReportKind.Warning, "w"), new(ReportKind.Failure, "f")])));
    }

    [Fact]
    public void PromptModelRefusesRemembersAndOffersClear()
    {
        var email = Make.Var("mail", "email");
        // The model is built over the template's client variable plus an email variable, with the
        // same value store the service uses.
        var model = new DeployPromptModel(_template, [_template.Variables[0], email], _values, Make.Resolver());

        // Check gives null when every answer passes. Otherwise it lists each problem by key, here
        // the missing client.
        var missing = model.Check(new Dictionary<string, string> { ["mail"] = "a@b.co" });
        Assert.Equal(["client"], missing!.Problems.Select(problem => problem.Key));
        var wrong = model.Check(new Dictionary<string, string> { ["client"] = "Acme", ["mail"] = "nope" });
        Assert.Equal("mail needs fixing before this can be created.", wrong!.Message);

        var answers = new Dictionary<string, string> { ["client"] = "Acme", ["mail"] = "a@b.co" };
        Assert.Null(model.Check(answers));
        // Finish returns the answers. A second model over the same value store then opens with
        // "Acme" already filled in as remembered, and offers to clear it.
        Assert.Equal("Acme", model.Finish(answers)["client"]);
        var again = new DeployPromptModel(_template, [_template.Variables[0], email], _values, Make.Resolver());
        Assert.True(again.Questions[0] is { Start: "Acme", WasRemembered: true } && again.OffersClear);
    }

    [Fact]
    public async Task RevealIsLeftToARevealActionAndImportSaysWhatWasSkipped()
    {
        // A create through the dialog ends in the same build, so it reveals as the test above does;
        // a template whose action reveals the folder is not revealed a second time.
        var reveal = Make.Action("Show");
        // The root folder now has a reveal action attached, so the service leaves the reveal to
        // that action and Reveal comes back null.
        _template.ActionDefinitions = [reveal];
        _template.NodeActions = [Make.Attach(_template.RootNodes[0].Id, reveal)];
        _templates.Save(_template);
        var done = await _service.DeployAsync(_template.Id, _target, null, false, new Dictionary<string, string> { ["client"] = "Acme" });
        Assert.Null(Assert.IsType<DeployAttempt.Deployed>(done).Reveal);

        // For ImportStatistics(2, 3, 2, 0) the message shows 2 folders and 3 files imported, then
        // 0 folders and 2 files skipped.
        var message = ImportSummary.FolderMessage("Site", new ImportStatistics(2, 3, 2, 0));
        Assert.Equal("Created template “Site”\n\nImported: 2 folders, 3 files\nSkipped: 0 folders, 2 files", message);
    }
}
