using Prefab.Core.Services;

namespace Prefab.App.Dialogs;

/// <summary>
/// One request to create from a template: which template, the folder (null lets the template decide
/// or asks for one), whether to ask for values, the values already given, and the id of a request
/// that waits to be answered in writing.
/// </summary>
public sealed record DeployAsk(
    Guid TemplateId,
    string? TargetPath,
    bool Prompt,
    IReadOnlyDictionary<string, string>? Supplied,
    string? RequestId)
{
    /// <summary>A request with an id hears back through DeployResults, not on screen.</summary>
    public bool IsAnsweredInWriting => RequestId is not null;

    /// <summary>Values are asked for when the caller wants them asked and there is a window to ask in.</summary>
    public bool AsksForValues(bool hasWindow) => Prompt && hasWindow;
}

/// <summary>How one deploy came out: created, refused or failed, or stopped by the owner.</summary>
public abstract record DeployAttempt
{
    /// <summary>Created. <see cref="Reports"/> are the notes of a deploy that finished with warnings.</summary>
    public sealed record Deployed(string? CreatedPath, IReadOnlyList<PrefabReport> Reports) : DeployAttempt
    {
        /// <summary>The values the template was created with.</summary>
        public IReadOnlyDictionary<string, string> Values { get; init; } = new Dictionary<string, string>();

        /// <summary>The folder it was created in.</summary>
        public string Into { get; init; } = string.Empty;

        /// <summary>What to show in Explorer afterwards, or null (CreateReveal.After).</summary>
        public string? Reveal { get; init; }
    }

    /// <summary>Nothing, or not all, was created; <see cref="Message"/> says why.</summary>
    public sealed record Failure(string Message, IReadOnlyList<PrefabReport>? Reports = null) : DeployAttempt;

    /// <summary>The owner closed the prompt or chose no folder: nothing was created.</summary>
    public sealed record Cancelled : DeployAttempt;
}
