/*
 * Turns each ActionType case into JSON and back, as an object whose single key is the case name
 * and whose value is that case's payload object. Read gets the name and payload from
 * UnionJson.ReadCase, builds the matching subtype from the payload's required keys, and stores any
 * remaining members as ExtraPayload. Write builds the payload again from the subtype's properties
 * and hands it, with ExtraPayload, to UnionJson.WriteCase. Both methods must use the same key
 * spelling for each case; otherwise a value written by Write can't be read back by Read.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;

namespace Prefab.Core.Json;

/// <summary>Reads and writes <see cref="ActionType" /> as an object with a single key, the case
/// name, holding the case's payload. A case this build doesn't know is kept with its payload.</summary>
public sealed class ActionTypeConverter : JsonConverter<ActionType>
{
    /// <summary>
    /// For example, {"openInApp":{"bundleIdentifier":"x","appName":"y"}} gives the name "openInApp"
    /// and a body holding those two keys. That produces an OpenInAppAction with BundleIdentifier
    /// "x" and AppName "y".
    /// </summary>
    public override ActionType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        (string name, JsonObject body) = UnionJson.ReadCase(ref reader, options, "an action type");
        switch (name)
        {
            // The terminal command's payload has no label and sits under the key "_0". Write puts
            // it under the same key.
            case "terminalCommand":
                // Object initializers run in the order they are written, so in every case
                // Leftovers reads body only after all of that case's Required calls.
                return new ActionType.TerminalCommandAction { Command = UnionJson.Required<TerminalCommand>(body, "_0", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "openInApp":
                return new ActionType.OpenInAppAction { BundleIdentifier = UnionJson.Required<string>(body, "bundleIdentifier", name, options), AppName = UnionJson.Required<string>(body, "appName", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "revealInFinder":
                return new ActionType.RevealInFinderAction { ExtraPayload = UnionJson.Leftovers(body) };
            case "renameFile":
                return new ActionType.RenameFileAction { Pattern = UnionJson.Required<string>(body, "pattern", name, options), OnCollision = UnionJson.Required<CollisionPolicy>(body, "onCollision", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "convertImage":
                return new ActionType.ConvertImageAction { To = UnionJson.Required<ImageFormat>(body, "to", name, options), Quality = UnionJson.Required<double>(body, "quality", name, options), KeepOriginal = UnionJson.Required<bool>(body, "keepOriginal", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "moveToSubfolder":
                return new ActionType.MoveToSubfolderAction { Name = UnionJson.Required<string>(body, "name", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "applyFinderTag":
                return new ActionType.ApplyFinderTagAction { Tag = UnionJson.Required<FolderTag>(body, "tag", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "skipDuplicates":
                return new ActionType.SkipDuplicatesAction { Policy = UnionJson.Required<DuplicatePolicy>(body, "policy", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "resizeImage":
                return new ActionType.ResizeImageAction { MaxDimension = UnionJson.Required<int>(body, "maxDimension", name, options), KeepOriginal = UnionJson.Required<bool>(body, "keepOriginal", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "stripMetadata":
                return new ActionType.StripMetadataAction { KeepOriginal = UnionJson.Required<bool>(body, "keepOriginal", name, options), ExtraPayload = UnionJson.Leftovers(body) };
            case "sortByKind":
                return new ActionType.SortByKindAction { ExtraPayload = UnionJson.Leftovers(body) };
            // An unrecognised name is logged, and the whole payload becomes ExtraPayload without
            // any field being read from it. This lets the value be written out again instead of
            // making the read fail.
            default:
                PrefabLog.Write($"Action type '{name}' is not one this build knows; keeping it as it is");
                return new ActionType.UnknownAction { UnknownCaseName = name, ExtraPayload = body };
        }
    }

    /// <summary>
    /// The keys written here must match the keys Read asks for in the same case. Renaming a key on
    /// only one side breaks round-tripping.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, ActionType value, JsonSerializerOptions options)
    {
        JsonObject body = [];
        switch (value)
        {
            case ActionType.TerminalCommandAction x:
                // Nested model values go through SerializeToNode with the same options, so their
                // own converters apply. Strings, numbers and bools are assigned straight to the
                // JsonObject.
                body["_0"] = JsonSerializer.SerializeToNode(x.Command, options);
                break;
            case ActionType.OpenInAppAction x:
                body["bundleIdentifier"] = x.BundleIdentifier;
                body["appName"] = x.AppName;
                break;
            case ActionType.RevealInFinderAction:
                break;
            case ActionType.RenameFileAction x:
                body["pattern"] = x.Pattern;
                body["onCollision"] = JsonSerializer.SerializeToNode(x.OnCollision, options);
                break;
            case ActionType.ConvertImageAction x:
                body["to"] = JsonSerializer.SerializeToNode(x.To, options);
                body["quality"] = x.Quality;
                body["keepOriginal"] = x.KeepOriginal;
                break;
            case ActionType.MoveToSubfolderAction x:
                body["name"] = x.Name;
                break;
            case ActionType.ApplyFinderTagAction x:
                body["tag"] = JsonSerializer.SerializeToNode(x.Tag, options);
                break;
            case ActionType.SkipDuplicatesAction x:
                body["policy"] = JsonSerializer.SerializeToNode(x.Policy, options);
                break;
            case ActionType.ResizeImageAction x:
                body["maxDimension"] = x.MaxDimension;
                body["keepOriginal"] = x.KeepOriginal;
                break;
            case ActionType.StripMetadataAction x:
                body["keepOriginal"] = x.KeepOriginal;
                break;
            case ActionType.SortByKindAction:
                break;
            // The body stays empty here.
            case ActionType.UnknownAction:
                break;  // the case's payload is all in ExtraPayload, written below
            // A subtype with no case here throws instead of writing a payload that could be
            // incomplete.
            default:
                throw new JsonException($"No way to write action type '{value.CaseName}'");
        }
        // The built body and the value's ExtraPayload are both handed to WriteCase along with the
        // case name.
        UnionJson.WriteCase(writer, value.CaseName, body, value.ExtraPayload);
    }
}
