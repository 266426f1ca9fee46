using Microsoft.UI.Xaml;
using Prefab.App.DesignSystem;
using Prefab.Automation;
using Prefab.Automation.Agent;
using Prefab.Core.Archive;
using Prefab.Core.Deploy;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;
using Prefab.Office;
using Prefab.Platform;
using System.Globalization;
using System.Text.Json.Nodes;

namespace Prefab.App.Dialogs;

/// <summary>
/// Everything that turns a chosen template into files on disk: asking for the
/// placeholders it needs, choosing the destination, and reporting what it wrote.
/// </summary>
public sealed class DeployService
{
    private readonly TemplateStore _templates;
    private readonly IAssetStore _assets;
    private readonly AppSettings _settings;
    private readonly VariableValueStore _values;
    private readonly GlobalPlaceholderLibrary _globals;
    private readonly IShellIntegration? _shell;
    private readonly IFolderWatchService? _watching;
    private readonly GlobalActionLibrary? _globalActions;

    /// <summary>
    /// Where the answer for a request that is waiting on a deploy is written.
    /// </summary>
    private readonly DeployResults _results;

    /// <summary>
    /// How long the agent-facing deploy is willing to wait for a deploy to
    /// finish before it answers on its own. The deploy keeps running after the
    /// caller hears back; it only stops the caller waiting.
    /// </summary>
    public TimeSpan AgentPatience { get; init; } = TimeSpan.FromSeconds(10);

    public DeployService(
        TemplateStore templates,
        IAssetStore assets,
        AppSettings settings,
        VariableValueStore values,
        GlobalPlaceholderLibrary globals,
        IShellIntegration? shell = null,
        IFolderWatchService? watching = null,
        GlobalActionLibrary? globalActions = null,
        DeployResults? results = null)
    {
        _templates = templates;
        _assets = assets;
        _settings = settings;
        _values = values;
        _globals = globals;
        _shell = shell;
        _watching = watching;
        _globalActions = globalActions;
        _results = results ?? new DeployResults();
    }

    /// <summary>
    /// Deploy <paramref name="templateId"/> into <paramref name="targetPath"/>.
    /// With no <paramref name="root"/> the window is never raised - every value
    /// must come from <paramref name="supplied"/>.
    /// </summary>
    public async Task<DeployAttempt> DeployAsync(
        Guid templateId,
        string targetPath,
        XamlRoot? root,
        bool shouldPrompt,
        IReadOnlyDictionary<string, string>? supplied = null,
        CancellationToken cancellationToken = default)
    {
        var template = _templates.Find(templateId);
        if (template is null)
            return new DeployAttempt.Failure("No template with id " + templateId.ToString("D").ToUpperInvariant());

        if (!Directory.Exists(targetPath))
            return new DeployAttempt.Failure($"There is no folder at {targetPath}");

        var resolver = Resolver();
        var sent = supplied ?? NothingSent;

        // Prompting needs both the request and a window; when the model has nothing to ask,
        // control falls through to the unprompted build below with the supplied values.
        if (shouldPrompt && root is not null)
        {
            var model = Prompt(template, sent, resolver);
            if (model.HasAnythingToAsk)
            {
                // A null answer means the window was dismissed, which is reported as Cancelled
                // rather than as a failure.
                var chosen = await DeployPrompt.AskAsync(root, model, resolver, targetPath);
                return chosen is null
                    ? new DeployAttempt.Cancelled()
                    : await BuildAsync(template, targetPath, chosen, resolver, cancellationToken);
            }
        }
        else if (shouldPrompt)
        {
            // No window to put up: refuse by name rather than deploy with
            // values still missing.
            var starting = TemplateTree.StartingValues(template, sent, _templates.Find, _globals.Placeholders, resolver);
            if (starting.Unanswered.Count > 0)
                return new DeployAttempt.Failure(
                    $"'{template.Name}' needs values before it can be created, and there was nowhere to ask. {Needed(starting.Unanswered)}");
        }

        // Computed again with the caller's values; a refusal here means a required value is still
        // missing even after those were applied.
        var start = TemplateTree.StartingValues(template, sent, _templates.Find, _globals.Placeholders, resolver);
        if (start.Refusal is string refusal)
        {
            // Labels go to the log, while the caller receives the refusal text that TemplateTree
            // produced.
            PrefabLog.Write($"Refusing to deploy - nothing supplied for: {string.Join(", ", start.Unanswered.Select(variable => variable.Label))}");
            return new DeployAttempt.Failure(refusal);
        }

        return await BuildAsync(template, targetPath, start.Values, resolver, cancellationToken);
    }

    /// <summary>The empty set of values used when the caller sent none.</summary>
    private static readonly IReadOnlyDictionary<string, string> NothingSent =
        new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>The placeholder values the deploy window would ask for.</summary>
    public DeployPromptModel Prompt(Template template, IReadOnlyDictionary<string, string>? sent, VariableResolver? resolver = null)
    {
        resolver ??= Resolver();
        var starting = TemplateTree.StartingValues(template, sent, _templates.Find, _globals.Placeholders, resolver);
        return new DeployPromptModel(
            template,
            resolver.PromptVariables(template, _templates.Find, _globals.Placeholders),
            _values,
            resolver,
            sent,
            starting.Values);
    }

    /// <summary>
    /// Deploys as the owner asks, and records how it worked out.
    /// </summary>
    public async Task<DeployAttempt> DeployAsync(
        DeployAsk ask,
        XamlRoot? root,
        Func<CreateDestination.Ask, Task<string?>> chooseFolder,
        CancellationToken cancellationToken = default)
    {
        var outcome = await AttemptAsync(ask, root, chooseFolder, cancellationToken);

        // A request that is waiting to hear how it worked out is told here.
        if (ask.RequestId is string requestId)
            _results.Report(requestId, Written(outcome));

        return outcome;
    }

    /// <summary>
    /// What an attempt came down to, for the request it answers.
    /// </summary>
    private static DeployOutcome Written(DeployAttempt outcome) => outcome switch
    {
        DeployAttempt.Deployed deployed => new DeployOutcome.Success(
            deployed.CreatedPath,
            deployed.Values,
            [.. deployed.Reports.Select(report => report.Message)]),

        DeployAttempt.Failure failure => new DeployOutcome.Failure(Said(failure)),

        // The owner, not the deploy, stopped it: nothing was created.
        _ => new DeployOutcome.Failure("Cancelled before anything was created."),
    };

    private async Task<DeployAttempt> AttemptAsync(
        DeployAsk ask,
        XamlRoot? root,
        Func<CreateDestination.Ask, Task<string?>> chooseFolder,
        CancellationToken cancellationToken)
    {
        // With a target already given, destination choice is skipped and the template is looked up
        // inside the path-based overload.
        if (ask.TargetPath is string target)
            return await DeployAsync(ask.TemplateId, target, root, ask.Prompt, ask.Supplied, cancellationToken);

        var template = _templates.Find(ask.TemplateId);
        if (template is null)
            return new DeployAttempt.Failure("No template with id " + ask.TemplateId.ToString("D").ToUpperInvariant());

        // There is no target yet: the template decides where it is created,
        // or the caller is asked to choose a folder.
        var destination = await CreateIn.DecideAsync(template, cancellationToken);
        var path = destination switch
        {
            CreateDestination.GoStraightIn straight => straight.Path,
            CreateDestination.Ask needed => await chooseFolder(needed),
            _ => null,
        };

        // No folder chosen: nothing is created.
        if (path is null)
            return new DeployAttempt.Cancelled();

        return await DeployAsync(
            ask.TemplateId, path, root,
            ask.AsksForValues(root is not null), ask.Supplied,
            cancellationToken);
    }

    /// <summary>
    /// The agent-facing deploy: it never prompts, and stops waiting after
    /// <see cref="AgentPatience"/>.
    /// </summary>
    public async Task<AgentResult> DeployForAgentAsync(
        Guid templateId,
        string targetPath,
        IReadOnlyDictionary<string, string> sent,
        CancellationToken cancellationToken)
    {
        // Started before the wait begins so the timer and the deploy run side by side; root is
        // null and prompting is off, so every value must already be in sent.
        var deploying = DeployAsync(templateId, targetPath, root: null, shouldPrompt: false, sent, cancellationToken);

        // Task.Delay shares the caller's token, so a cancelled caller ends the wait early; that
        // path also reports a timeout, since the delay task "wins" by completing as cancelled.
        if (await Task.WhenAny(deploying, Task.Delay(AgentPatience, cancellationToken)) != deploying)
        {
            // It was not abandoned - it carries on. A fault it only surfaces
            // later should still reach the log.
            _ = deploying.ContinueWith(
                finished => PrefabLog.Write($"A deploy an agent stopped waiting for failed: {finished.Exception?.GetBaseException().Message}"),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted,
                TaskScheduler.Default);

            // Invariant culture with "0.###" keeps the message stable across locales: the default
            // ten seconds prints as "10", and 1.5 seconds as "1.5", never "1,5".
            var seconds = AgentPatience.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture);
            return AgentResult.Failure($"The deploy did not finish within {seconds} seconds");
        }

        // Awaiting here cannot block, because WhenAny has already shown this task finished; a
        // fault it carries is rethrown to the caller.
        switch (await deploying)
        {
            case DeployAttempt.Deployed deployed:
            {
                var data = new JsonObject();
                // The created path can be null on success, and then the key is left out rather
                // than set to null.
                if (deployed.CreatedPath is not null)
                    data["created"] = deployed.CreatedPath;

                var used = new JsonObject();
                foreach (var (name, value) in deployed.Values)
                    used[name] = value;
                data["valuesUsed"] = used;

                // Problems are listed only when there are any, so a clean deploy has no "problems"
                // key.
                if (deployed.Reports.Count > 0)
                    data["problems"] = AgentResult.Strings(deployed.Reports.Select(report => report.Message));

                return AgentResult.Ok(data);
            }

            case DeployAttempt.Failure failure:
                return AgentResult.Failure(Said(failure));

            default:
                return AgentResult.Failure("The deploy failed");
        }
    }

    /// <summary>
    /// A deploy failure's error reports, or its own message when it carries none.
    /// </summary>
    public static string Said(DeployAttempt.Failure failure)
    {
        // Null reports are treated as none; only Failure-kind messages count, so warnings alone fall
        // back to the failure's own message.
        var reasons = (failure.Reports ?? [])
            .Where(report => report.Kind == ReportKind.Failure)
            .Select(report => report.Message)
            .ToList();

        return reasons.Count > 0
            ? string.Join(", ", reasons)
            : failure.Message;
    }

    private static string Needed(IReadOnlyList<TemplateVariable> unanswered) =>
        unanswered is [var only]
            ? $"{only.Label} is needed before this can be created."
            : $"These are needed before this can be created: {string.Join(", ", unanswered.Select(variable => variable.Label))}.";

    private async Task<DeployAttempt> BuildAsync(
        Template template,
        string targetPath,
        IReadOnlyDictionary<string, string> chosen,
        VariableResolver resolver,
        CancellationToken cancellationToken)
    {
        var result = await Deployer(resolver).DeployAsync(template, targetPath, chosen, _templates.Find, cancellationToken);

        // The log lists every report message on failure, whatever its kind.
        PrefabLog.Write(result.Success
            ? $"Deployed '{template.Name}' into {targetPath}"
            : $"Deploying '{template.Name}' failed: {string.Join(", ", result.Reports.Select(report => report.Message))}");

        // On success the values and destination are carried along so the request answer and reveal
        // step can use them.
        DeployAttempt outcome = result.Success
            ? new DeployAttempt.Deployed(result.CreatedPath, result.Reports)
            {
                Values = chosen,
                Into = targetPath,
                Reveal = CreateReveal.After(
                    template, result.CreatedPath, GlobalActions.Actions),
            }
            : new DeployAttempt.Failure(
                result.Reports is null or { Count: 0 }
                    ? "The deploy did not finish."
                    : string.Join(" ", result.Reports.Select(report => report.Message)),
                result.Reports);

        return outcome;
    }

    /// <summary>
    /// The global action library the deploy's runner reads; an empty library
    /// when none was wired.
    /// </summary>
    private GlobalActionLibrary GlobalActions => _globalActions ?? new(null);

    /// <summary>
    /// A deployer over the current settings, for commands run on a template row.
    /// </summary>
    public ITemplateDeployer RowDeployer() => Deployer(Resolver());

    /// <summary>
    /// A resolver over the current authorship settings - for a caller that
    /// has its own reason to resolve text against them outside a deploy.
    /// </summary>
    public VariableResolver Resolver()
    {
        var settings = _settings.Current;
        // Each call reads the settings at that moment, so a settings change takes effect on the
        // next deploy without rebuilding the service.
        return new(settings.AuthorName, settings.DateFormat, null, _assets, new OfficeDocument(""));
    }

    /// <summary>
    /// The deployer for a given resolver.
    /// </summary>
    private TemplateDeployer Deployer(VariableResolver resolver) => new(
        resolver,
        _assets,
        office: new OfficeDocument(dateFormat: _settings.Current.DateFormat),
        actions: new ActionRunner(resolver, _settings.Current.TerminalCommandsEnabled, _shell ?? new WindowsShell()),
        watching: _watching,
        shortcuts: new WindowsShortcut(),
        globalActions: GlobalActions,
        globalPlaceholders: () => _globals.Placeholders);
}
