using System.Text;
using System.Text.Json.Nodes;
using Prefab.Core;
using Prefab.Core.Diagnostics;
using Prefab.Platform;

namespace Prefab.Tests;

/// <summary>
/// Same collection as the import tests, since all of them change the static PrefabPaths.Root.
/// </summary>
[Collection("PrefabPaths")]
public sealed class PlatformTests : PrefabRootTest
{
    /// <summary>
    /// A fixed id lets the expected link text spell it out as a literal.
    /// </summary>
    private static readonly Guid Id = Guid.Parse("8F1B2C4D-5E6A-475B-8C9D-0E1F2A3B4C5D");

    [Fact]
    public void StartUpArgumentsBecomeRequestsInOrder()
    {
        // "--deploy" with "junk" gives two unrecognised items because junk is no id; the third
        // "--deploy" is followed by a flag, so its path stays null.
        var requests = ShellRequests.ParseAll(["--deploy", Id.ToString(), @"D:\Sites", "--deploy", "junk", "--deploy", Id.ToString(), "--background",
            Root, $"prefab://deploy?template={Id}&request=r1", "prefab://deploy?path=x", "nothing-here"]);

        Assert.Equal(new ShellRequest[] { new ShellRequest.DeployTemplate(Id, @"D:\Sites"), new ShellRequest.Unrecognised("--deploy"), new ShellRequest.Unrecognised("junk"),
            new ShellRequest.DeployTemplate(Id, null), new ShellRequest.StartInBackground(), new ShellRequest.OpenPath(Root) }, requests.Take(6));
        // A link that carries a template id becomes FollowLink with its parsed link.
        var link = Assert.IsType<ShellRequest.FollowLink>(requests[6]).Link;
        Assert.Equal((Id, "r1"), (link.TemplateId, link.RequestId));
        // A link with no template, and text that is neither a flag, a link nor an existing path,
        // each stay unrecognised.
        Assert.Equal(new ShellRequest[] { new ShellRequest.Unrecognised("prefab://deploy?path=x"), new ShellRequest.Unrecognised("nothing-here") }, requests.Skip(7));
    }

    [Theory]
    [InlineData]
    [InlineData("")]
    public void NoArgumentsOpenTheWindow(params string[] arguments) =>
        Assert.Equal([new ShellRequest.OpenApp()], ShellRequests.ParseAll(arguments));

    [Fact]
    public void DeployLinkIsReadAndWrittenBack()
    {
        // URL-safe base64 with its padding dropped, as a link may carry it.
        string values = Convert.ToBase64String(Encoding.UTF8.GetBytes("""{"client":"Acme"}""")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // The parameter name "Template" is matched despite its capital, and the path is
        // percent-decoded to D:\Web Sites.
        var link = DeployLink.Parse($"prefab://deploy?Template={Id:D}&path=D%3A%5CWeb%20Sites&prompt=1&values={values}&request=r-1")!;

        Assert.Equal((Id, @"D:\Web Sites", true, "r-1"), (link.TemplateId, link.TargetPath, link.Prompt, link.RequestId));
        Assert.Equal("Acme", link.Values["client"]);
        var again = DeployLink.Parse(link.ToString())!;
        Assert.Equal((link.TargetPath, link.Prompt, link.RequestId, "Acme"), (again.TargetPath, again.Prompt, again.RequestId, again.Values["client"]));
        // A shareable link holds only the id in upper case and prompt=0.
        Assert.Equal("prefab://deploy?template=8F1B2C4D-5E6A-475B-8C9D-0E1F2A3B4C5D&prompt=0", DeployLink.Shareable(Id).ToString());
        // Values that cannot be decoded give an empty set instead of failing the parse.
        Assert.Empty(DeployLink.Parse($"prefab://deploy?template={Id}&values=%%%")!.Values);
        // Only the deploy action parses; other actions give null.
        Assert.Null(DeployLink.Parse("prefab://open?template=" + Id));
    }

    [Fact]
    public void DeployResultIsWrittenForWellFormedRequestIdsOnly()
    {
        var results = new DeployResults();
        results.Report("req-1", new DeployOutcome.Success(@"D:\Sites\Acme", new Dictionary<string, string> { ["client"] = "Acme" }, ["Slow disk"]));
        var file = Path.Combine(Root, "deploy-results", "req-1.json");
        var written = JsonNode.Parse(File.ReadAllText(file))!;
        Assert.Equal((true, @"D:\Sites\Acme", "Acme", "Slow disk"),
            ((bool)written["success"]!, (string)written["createdPath"]!, (string)written["values"]!["client"]!, (string)written["problems"]![0]!));

        // A second report for the same id replaces the file with the failure form.
        results.Report("req-1", new DeployOutcome.Failure("No room"));
        // An id with a parent-folder step writes nothing.
        results.Report("../req-2", new DeployOutcome.Failure("No room"));
        // A shareable link has no request id, so this report writes nothing.
        results.Report(DeployLink.Shareable(Id), new DeployOutcome.Failure("No room"));
        written = JsonNode.Parse(File.ReadAllText(file))!;
        Assert.Equal((false, "No room"), ((bool)written["success"]!, (string)written["error"]!));
        Assert.Equal([file], Directory.GetFiles(results.Directory));
        // Nothing was written outside the results folder either.
        Assert.Equal(["deploy-results"], Directory.GetFileSystemEntries(Root).Select(Path.GetFileName));
    }

    [Fact]
    public void LogFileKeepsWhatPrefabLogWritesAndTrimsPastTheLimit()
    {
        var log = new LogFile();
        // 22,000 lines is past the limit; Capture keeps the last half, 11,000 lines.
        File.WriteAllLines(log.Path, Enumerable.Repeat(new string('x', 99), 22_000));
        var before = PrefabLog.Sink;
        var seen = new List<string>();
        PrefabLog.Sink = seen.Add;
        try
        {
            log.Capture();
            PrefabLog.Write("hello");
        }
        finally
        {
            PrefabLog.Sink = before;
        }

        // The sink receives the message with the "Prefab: " prefix.
        Assert.Contains("Prefab: hello", seen);
        var lines = File.ReadAllLines(Path.Combine(Root, "prefab.log"));
        // Another test's background work may log in between, so only the kept half and the line are counted.
        Assert.Equal(11_000, lines.Count(line => line == new string('x', 99)));
        Assert.Single(lines, line => line.EndsWith(" Prefab: hello"));
    }

    [Fact]
    public void ShellTemplatesListsReadableTemplatesByName()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Root, "templates")).FullName;
        Guid a = Guid.NewGuid(), b = Guid.NewGuid();
        File.WriteAllText(Path.Combine(directory, "1.json"), $$"""{"id":"{{b}}","name":"Beta"}""");
        File.WriteAllText(Path.Combine(directory, "2.json"), $$"""{"id":"{{a}}","name":"Alpha","icon":"site"}""");
        // A number where an id is expected, and cut-off JSON, are skipped.
        File.WriteAllText(Path.Combine(directory, "3.json"), """{"id":5,"name":"Number"}""");
        File.WriteAllText(Path.Combine(directory, "4.json"), "{cut sh");

        // Sorted by name, so Alpha from 2.json comes first; Beta has no icon and gets
        // "folder.fill".
        Assert.Equal([new ShellTemplate(a, "Alpha", "site"), new ShellTemplate(b, "Beta", "folder.fill")], new ShellTemplates().List());
    }
}
