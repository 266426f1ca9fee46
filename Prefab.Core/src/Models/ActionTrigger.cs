using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

// The shape only exists on the JSON side (`{"case":"...","…"}`); on the model
// side every trigger is just a case of the union.
[JsonConverter(typeof(ActionTriggerConverter))]
public abstract record ActionTrigger
{
    /// <summary>
    /// One shared instance, so every after-deploy trigger compares equal and costs no allocation.
    /// </summary>
    public static ActionTrigger AfterDeploy { get; } = new AfterDeployTrigger();

    public sealed record AfterDeployTrigger : ActionTrigger
    {
        public override string CaseName => "afterDeploy";
    }

    public sealed record WhenFileAddedTrigger : ActionTrigger
    {
        public required FileMatch Match { get; init; }
        public override string CaseName => "whenFileAdded";
        /// <summary>
        /// Only this case reports true, so only file-added rules are picked up by a watched folder.
        /// </summary>
        public override bool IsWatching => true;
    }

    // A caseName this build does not know, with its payload intact, so the file is
    // read and rewritten without loss.
    public sealed record UnknownTrigger : ActionTrigger
    {
        public required string UnknownCaseName { get; init; }
        /// <summary>
        /// The written case name is the one that was read, so an unknown trigger writes back
        /// unchanged.
        /// </summary>
        public override string CaseName => UnknownCaseName;
    }

    /// <summary>
    /// Keys beyond the case name are held here so they survive a read and rewrite.
    /// </summary>
    private readonly JsonObject? _extraPayload;

    public JsonObject? ExtraPayload { get => _extraPayload; init => _extraPayload = value; }
    public abstract string CaseName { get; }
    /// <summary>
    /// False unless a case overrides it.
    /// </summary>
    public virtual bool IsWatching => false;
}
