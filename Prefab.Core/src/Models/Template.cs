using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

public sealed class Template
{
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("description")]
    public required string Description { get; set; }

    /// <summary>The template's own icon, an SF Symbol name.</summary>
    [JsonPropertyName("icon")]
    public required string Icon { get; set; }

    [JsonPropertyName("rootNodes")]
    public required List<TemplateNode> RootNodes { get; set; }

    [JsonPropertyName("variables")]
    public required List<TemplateVariable> Variables { get; set; }

    /// <summary>Always present in the wire format.</summary>
    [JsonPropertyName("postCreationActions")]
    public required List<PostCreationAction> PostCreationActions { get; set; }

    /// <summary>Action definitions not yet assigned to any tree node — templates predating per-node
    /// assignment put them here; deployment runs them when nothing is assigned, like before.</summary>
    [JsonPropertyName("actionDefinitions")]
    [AbsentMeansDefault]
    public List<ActionDefinition> ActionDefinitions { get; set; } = [];

    /// <summary>
    /// Absent in older files; left out again on write while it stays empty.
    /// </summary>
    [JsonPropertyName("nodeActions")]
    [AbsentMeansDefault]
    public List<NodeAction> NodeActions { get; set; } = [];

    /// <summary>
    /// Null and absent are kept apart from an empty list, so it is written only when set.
    /// </summary>
    [JsonPropertyName("actionOrder")]
    public List<Guid>? ActionOrder { get; set; }

    [JsonPropertyName("useExistingFolders")]
    [AbsentMeansDefault]
    public bool UseExistingFolders { get; set; }

    [JsonPropertyName("revealInFinder")]
    [AbsentMeansDefault]
    public bool RevealInFinder { get; set; } = true;

    [JsonPropertyName("tags")]
    [AbsentMeansDefault]
    public List<string> Tags { get; set; } = [];

    /// <summary>The template-wide remember switch: true/false overrides every per-variable remember
    /// choice, absent defers to those.</summary>
    [JsonPropertyName("remembersValues")]
    public bool? RemembersValues { get; set; }

    /// <summary>The default deployment path; absent when there is none.</summary>
    [JsonPropertyName("destinationPath")]
    public string? DestinationPath { get; set; }

    /// <summary>Whether the deployment path is fixed; absent = not fixed.</summary>
    [JsonPropertyName("destinationIsFixed")]
    public bool? DestinationIsFixed { get; set; }

    [JsonPropertyName("createdAt")]
    public required PrefabDate CreatedAt { get; set; }

    [JsonPropertyName("updatedAt")]
    public required PrefabDate UpdatedAt { get; set; }

    /// <summary>The editor's favourite flag, absent when false.</summary>
    [JsonPropertyName("isFavorite")]
    [AbsentMeansDefault]
    public bool IsFavorite { get; set; }

    /// <summary>The id of the starter the template was made from, if any.</summary>
    [JsonPropertyName("starterTemplateId")]
    public string? StarterTemplateId { get; set; }

    /// <summary>The editor's saved zoom and canvas position for this template.</summary>
    [JsonPropertyName("canvasScale")]
    public double? CanvasScale { get; set; }

    [JsonPropertyName("canvasOffsetX")]
    public double? CanvasOffsetX { get; set; }

    [JsonPropertyName("canvasOffsetY")]
    public double? CanvasOffsetY { get; set; }

    /// <summary>Members of the template's JSON that no property holds, kept so they are written
    /// back.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = [];

    public Template DeepCopy()
    {
        // A write and read back gives an independent tree; keys the original read lacked and still
        // holds at default are left out, so the copy keeps their absence too.
        byte[] data = PrefabJson.Write(this, PrefabJson.AppGroup);
        return PrefabJson.Read<Template>(data, PrefabJson.AppGroup);
    }

    /// <summary>A copy as a NEW template — a fresh <see cref="Id" /> unless one is given, the given
    /// name if any, new dates, and no favourite flag, starter id or saved canvas position.</summary>
    public Template AsNewTemplate(Guid? id = null, string? name = null)
    {
        // Everything else, including tree nodes with their ids, variables and actions, carries
        // over unchanged.
        Template copy = DeepCopy();
        // Both dates get the same instant so the new template reads as never edited.
        PrefabDate now = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow);
        // A given id is used as it is; passing the source's own id makes the copy share it.
        copy.Id = id ?? Guid.NewGuid();
        if (name is not null) copy.Name = name;
        copy.CreatedAt = now;
        copy.UpdatedAt = now;
        copy.IsFavorite = false;
        copy.StarterTemplateId = null;
        copy.CanvasScale = null;
        copy.CanvasOffsetX = null;
        copy.CanvasOffsetY = null;
        return copy;
    }
}
