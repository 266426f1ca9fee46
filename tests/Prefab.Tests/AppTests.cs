using Prefab.App.Onboarding;
using Prefab.App.Shell;
using Prefab.App.Tour;
using Prefab.Core;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Prefab.Platform;

namespace Prefab.Tests;

/// <summary>The App's start-up and first-run logic, none of it making a WinUI object; PrefabPaths.Root is a temp folder.</summary>
[Collection("PrefabPaths")]
public sealed class AppTests : PrefabRootTest
{
    /// <summary>Records what the shell asked of the window.</summary>
    private sealed class Window : IShellActions
    {
        /// <summary>
        /// One entry per call, in call order, so the test can compare the whole sequence at once.
        /// </summary>
        public readonly List<string> Calls = [];
        public void BringToFront() => Calls.Add("front");
        public Task DeployAsync(Guid templateId, string? targetPath, bool prompt, IReadOnlyDictionary<string, string>? supplied, string? requestId)
        {
            // Null values print as nothing: a null target or request id leaves an empty field
            // between spaces, and a null dictionary joins to "". Each supplied pair prints as a
            // KeyValuePair does, for example "[client, Acme]".
            Calls.Add($"deploy {targetPath} {prompt} {string.Join(",", supplied ?? new Dictionary<string, string>())} {requestId}");
            return Task.CompletedTask;
        }
        public Task OpenPathAsync(string path)
        {
            Calls.Add("open " + path);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task EachLaunchReachesTheWindowAsAppHandsItOn()
    {
        var id = Guid.NewGuid();
        var link = new DeployLink { TemplateId = id, Values = new Dictionary<string, string> { ["client"] = "Acme" }, RequestId = "r1" };
        // Six launches in all; the expected list holds four calls, so two of the launches ask
        // nothing of the window.
        string[][] launches = [[], ["--background"], ["--deploy", id.ToString(), Root], [link.ToString()], [Root], ["--nonsense"]];
        var window = new Window();
        foreach (var arguments in launches)
            foreach (var request in ShellRequests.ParseAll(arguments))
                await ShellDispatcher.HandleAsync(request, window);
        // The --deploy launch names a target folder but no values or request id, so its entry is
        // "deploy <Root> True" followed by two spaces. The link launch has no target, so its entry
        // reads "deploy  False [client, Acme] r1".
        Assert.Equal(["front", $"deploy {Root} True  ", "deploy  False [client, Acme] r1", "open " + Root], window.Calls);
    }

    [Fact]
    public void StartersAreOfferedPerPersonaAndDeletedOnesRestored()
    {
        // The store lives in the temp root's templates folder, so it starts empty for each test.
        var store = new TemplateStore(PrefabPaths.TemplatesDirectory, null, null, new AppSettings());
        var starters = new StarterTemplates();
        Assert.All(Personas.All, persona => Assert.NotEmpty(starters.For(persona)));

        // With nothing saved yet, the Writer offer is the full Writer starter list, in the same
        // order.
        var writer = starters.Offerable(Persona.Writer, store);
        Assert.Equal(starters.For(Persona.Writer).Select(t => t.StarterTemplateId), writer.Select(t => t.StarterTemplateId));
        foreach (var template in writer) store.Save(template);
        // Saving the Writer starters removes them from the Writer offer, but Developer starters
        // are still offered.
        Assert.Empty(starters.Offerable(Persona.Writer, store));
        Assert.NotEmpty(starters.Offerable(Persona.Developer, store));

        // Deleting a saved starter makes DeletedCount report it, yet the starter is still not
        // offered again. Only RestoreDeleted brings it back, after which the store again holds one
        // template per Writer starter.
        store.Delete(store.All()[0]);
        Assert.Equal(1, starters.DeletedCount(store));
        Assert.Empty(starters.Offerable(Persona.Writer, store));
        starters.RestoreDeleted(store);
        Assert.Equal(0, starters.DeletedCount(store));
        Assert.Equal(writer.Count, store.All().Count);
    }

    [Fact]
    public void TheTourGoingBackReturnsToThePageOfTheStepItShows()
    {
        var tour = new TourManager(new AppSettings());
        var pages = new List<TourDestination>();
        // Each Navigate event is recorded, so the list shows which page every step change asked
        // for.
        tour.Navigate += (_, page) => pages.Add(page);
        tour.Start();
        while (tour.HasNext) tour.Next();
        // A full forward walk raises three page changes: editor, library, then editor again for
        // the closing steps.
        Assert.Equal([TourDestination.Editor, TourDestination.Library, TourDestination.Editor], pages);

        // Back from the closing step to a library step, and from the first library step to an editor one.
        tour.Previous();
        Assert.Equal(TourDestination.Library, pages[^1]);
        while (tour.Current!.Id != "library_filters") tour.Previous();
        // From the library_filters step, one more step back lands on an editor step, so Editor is
        // reported.
        tour.Previous();
        Assert.Equal([TourDestination.Editor, TourDestination.Library, TourDestination.Editor, TourDestination.Library, TourDestination.Library, TourDestination.Editor], pages);
    }
}
