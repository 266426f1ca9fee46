/*
 * Stores watched folders with their rules, values and counters, and a log of rule runs whose
 * entries each record a from path and a to path. All three classes keep unknown JSON keys in Extra
 * so saved data survives a round trip. ActiveRules and DisplayName are computed from stored fields
 * and marked JsonIgnore, so they are never written.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

public sealed class WatchedFolder
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }
    /// <summary>
    /// System.Text.Json reads and writes a byte array as a Base64 string.
    /// </summary>
    [JsonPropertyName("bookmark")]
    public required byte[] Bookmark { get; set; }
    [JsonPropertyName("lastKnownPath")]
    public required string LastKnownPath { get; set; }
    // Optional, so rules saved before these fields still read
    [JsonPropertyName("templateID")]
    public Guid? TemplateId { get; set; }
    /// <summary>
    /// Defaults to empty rather than null when the key is absent.
    /// </summary>
    [JsonPropertyName("templateName")]
    public string TemplateName { get; set; } = "";
    [JsonPropertyName("nodeID")]
    public Guid? NodeId { get; set; }
    [JsonPropertyName("rules")]
    public required List<ActionDefinition> Rules { get; set; }
    [JsonPropertyName("values")]
    public required Dictionary<string, string> Values { get; set; }
    [JsonPropertyName("counters")]
    public required Dictionary<string, int> Counters { get; set; }
    [JsonPropertyName("isPaused")]
    public required bool IsPaused { get; set; }
    [JsonPropertyName("createdAt")]
    public required PrefabDate CreatedAt { get; set; }

    /// <summary>
    /// Re-filtered on every read: only enabled rules whose trigger reports IsWatching, which among
    /// the trigger cases is only WhenFileAddedTrigger, so an unknown trigger never counts as
    /// active.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<ActionDefinition> ActiveRules =>
        Rules.Where(rule => rule.Enabled && rule.Trigger.IsWatching);

    // The last path component, or the whole path when there is none.
    [JsonIgnore]
    public string DisplayName
    {
        get
        {
            // Both separator kinds are trimmed so a trailing separator does not make GetFileName
            // return an empty name.
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var name = Path.GetFileName(LastKnownPath.TrimEnd(separators));
            // Example: "/data/Inbox/" trims to "/data/Inbox" and gives "Inbox"; "/" trims to
            // empty, so the original "/" is returned.
            return string.IsNullOrEmpty(name) ? LastKnownPath : name;
        }
    }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}

public sealed class RuleRun
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }
    [JsonPropertyName("folderID")]
    public required Guid FolderId { get; set; }
    [JsonPropertyName("at")]
    public required PrefabDate At { get; set; }
    [JsonPropertyName("entries")]
    public required List<RuleRunEntry> Entries { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}

public sealed class RuleRunEntry
{
    [JsonPropertyName("fromPath")]
    public required string FromPath { get; set; }
    [JsonPropertyName("toPath")]
    public required string ToPath { get; set; }
    [JsonPropertyName("originalAssetID")]
    public string? OriginalAssetId { get; set; }
    [JsonPropertyName("ruleName")]
    public required string RuleName { get; set; }
    [JsonPropertyName("tagsBefore")]
    public List<string>? TagsBefore { get; set; }
    /// <summary>
    /// A missing key reads as null, which stays distinct from an explicit false.
    /// </summary>
    [JsonPropertyName("isReversible")]
    public bool? IsReversible { get; set; }
    [JsonPropertyName("irreversibleReason")]
    public string? IrreversibleReason { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
