using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Prefab.Core;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;

namespace Prefab.Platform;

/// Reports on deploys a link asked for, one file per request.
public sealed class DeployResults
{
    private readonly string _directory;

    public DeployResults(string? directory = null) =>
        _directory = directory ?? PrefabPaths.DeployResultsDirectory;

    /// The folder a result lands in.
    public string Directory => _directory;

    /// Writes the result for whatever request a link carried. Nothing for a link with none: the
    /// deploy still happened, there is simply no one waiting for an answer.
    public void Report(DeployLink link, DeployOutcome outcome)
    {
        if (link.RequestId is not { Length: > 0 } id)
        {
            return;
        }
        Report(id, outcome);
    }

    /// Records the outcome of a request. Atomic: someone polling can never read half a result.
    public void Report(string requestId, DeployOutcome outcome)
    {
        if (!IsWellFormedId(requestId))
        {
            PrefabLog.Write($"Refusing to write a deploy result under '{requestId}'");
            return;
        }

        var document = new JsonObject
        {
            ["finishedAt"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
        };
        switch (outcome)
        {
            case DeployOutcome.Success success:
                document["success"] = true;
                // Null CreatedPath leaves the key out rather than writing a JSON null.
                if (success.CreatedPath is { } createdPath)
                {
                    document["createdPath"] = createdPath;
                }
                // Ordinal, so the same values always render as the same bytes.
                var values = new JsonObject();
                foreach (var (key, value) in success.Values.OrderBy(static pair => pair.Key, StringComparer.Ordinal))
                {
                    values[key] = value;
                }
                document["values"] = values;
                // An empty or absent problem list leaves the key out entirely.
                if (success.Problems is { Count: > 0 } problems)
                {
                    document["problems"] = new JsonArray(problems.Select(static problem => (JsonNode?)problem).ToArray());
                }
                break;
            case DeployOutcome.Failure failure:
                document["success"] = false;
                document["error"] = failure.Message;
                break;
        }

        try
        {
            System.IO.Directory.CreateDirectory(_directory);
            var destination = Path.Combine(_directory, requestId + ".json");
            var staging = destination + ".writing";
            // The staging name ends in ".writing", not ".json", so a reader looking for the result
            // never opens a half-written file.
            File.WriteAllBytes(staging, SwiftJsonFormatter.FormatToUtf8(document));
            // The rename replaces any earlier result for the same id, so a repeated request leaves
            // only its latest outcome.
            File.Move(staging, destination, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The deploy has already happened, so the failure is logged rather than shown.
            PrefabLog.Write($"Could not write the deploy result: {ex.Message}");
        }
    }

    /// The recorded outcome behind a request, or null where there is none.
    public JsonObject? Read(string requestId)
    {
        if (!IsWellFormedId(requestId))
        {
            return null;
        }
        var path = Path.Combine(_directory, requestId + ".json");
        try
        {
            // A file that parses to something other than an object, such as an array, reads as
            // null.
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllBytes(path)) as JsonObject : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// A result file is named by the request id that the URL carried, and so by someone outside
    /// this process. This keeps that to a file name with no path in it.
    public static bool IsWellFormedId(string id) =>
        id.Length is > 0 and <= 128 && id.All(static character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_');
}
