using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Prefab.Core.Json;

/// <summary>
/// Reads and writes <see cref="ActionTrigger"/>.
///
/// Every trigger is an object holding one key, which names the case, and the
/// key's value is the case's payload. The object is read as a
/// <see cref="JsonObject"/>, and the payload is deserialised by hand with the
/// same options.
///
/// A key the case exists for is taken off the payload as it is read:
/// <c>whenFileAdded</c>'s payload is <c>{"_0": …}</c>, and <c>_0</c> is read
/// as a <see cref="FileMatch"/>.
///
/// Whatever is left over rides along in the trigger's <c>ExtraPayload</c> and
/// goes back out with the payload, so an action written by a newer Prefab
/// survives this build opening it.
///
/// A case this build has never heard of is kept as
/// <see cref="ActionTrigger.UnknownTrigger"/>, with its whole payload.
/// </summary>
public sealed class ActionTriggerConverter : JsonConverter<ActionTrigger>
{
    public override ActionTrigger Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // The payload is a detached clone, so taking keys off it below never touches the reader's
        // document.
        var (name, payload) = UnionJson.ReadCase(ref reader, options, "an action trigger");

        switch (name)
        {
            case "afterDeploy":
                return new ActionTrigger.AfterDeployTrigger
                {
                    ExtraPayload = UnionJson.Leftovers(payload),
                };

            // Required runs before Leftovers in this initialiser, so _0 is already gone when the
            // leftovers are taken.
            case "whenFileAdded":
                return new ActionTrigger.WhenFileAddedTrigger
                {
                    Match = UnionJson.Required<FileMatch>(payload, "_0", name, options),
                    ExtraPayload = UnionJson.Leftovers(payload),
                };

            default:
                PrefabLog.Write(
                    $"Action trigger '{name}' is not one this build knows; keeping it as it is");
                // The whole payload is kept, not just leftovers, because no key of an unknown case
                // is known to be its own.
                return new ActionTrigger.UnknownTrigger
                {
                    UnknownCaseName = name,
                    ExtraPayload = payload,
                };
        }
    }

    public override void Write(
        Utf8JsonWriter writer,
        ActionTrigger value,
        JsonSerializerOptions options)
    {
        // Cases with no keys of their own write an empty object, which still owns the case's key.
        var payload = new JsonObject();
        switch (value)
        {
            case ActionTrigger.AfterDeployTrigger:
                break;

            case ActionTrigger.WhenFileAddedTrigger whenFileAdded:
                payload["_0"] = JsonSerializer.SerializeToNode(whenFileAdded.Match, options);
                break;

            // Nothing goes in the payload here; every key of the unknown case comes back from
            // ExtraPayload in WriteCase.
            case ActionTrigger.UnknownTrigger:
                break;

            default:
                // Reached only by a trigger type added without a case here.
                throw new JsonException($"No way to write action trigger '{value.CaseName}'");
        }

        UnionJson.WriteCase(writer, value.CaseName, payload, value.ExtraPayload);
    }
}
