using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Prefab.Automation.Agent;

/// <summary>
/// What a command works on. Each verb reads only the fields it needs, and fails naming one it lacks:
/// <list type="bullet">
///   <item><c>deploy</c>, <c>preview_deploy</c>: <c>template</c>, <c>path</c> (the folder to create in), <c>values</c>.</item>
///   <item><c>create_template</c>: <c>name</c>, <c>description</c>, <c>nodes</c>; <c>update_template</c>: <c>template</c> and
///     whichever of those three change; <c>delete_template</c>, <c>duplicate_template</c>: <c>template</c>.</item>
///   <item><c>import_folder</c>: <c>path</c>, <c>name</c>; <c>import_archive</c>: <c>path</c> (a .prefab file);
///     <c>export_templates</c>: <c>templates</c>, <c>path</c> (the folder each .prefab is written into).</item>
///   <item><c>set_global_placeholder</c>: <c>key</c>, <c>label</c>, <c>value</c>; <c>delete_global_placeholder</c>: <c>key</c>.</item>
///   <item><c>set_value_preset</c>: <c>name</c>, <c>values</c>; <c>delete_value_preset</c>: <c>name</c>.</item>
///   <item><c>pause_watched_folder</c>: <c>folder</c>, <c>paused</c> (true when left out); <c>stop_watching_folder</c>,
///     <c>apply_rules_to_folder</c>, <c>undo_watched_folder_run</c> (the folder's last run): <c>folder</c>.</item>
///   <item><c>request_folder_access</c>: nothing.</item>
/// </list>
/// A template is named by its id or its name, a watched folder by its id or its path.
/// </summary>
public sealed class AgentPayload
{
    [JsonPropertyName("template")]
    public string? Template { get; set; }

    [JsonPropertyName("templates")]
    public List<string>? Templates { get; set; }

    [JsonPropertyName("path")]
    public string? Path { get; set; }

    /// <summary>Placeholder values by key, as text.</summary>
    [JsonPropertyName("values")]
    public Dictionary<string, string>? Values { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>The template's top-level nodes, each one as <see cref="NodeSpec.Read"/> reads it.</summary>
    [JsonPropertyName("nodes")]
    public JsonArray? Nodes { get; set; }

    [JsonPropertyName("key")]
    public string? Key { get; set; }

    [JsonPropertyName("label")]
    public string? Label { get; set; }

    /// <summary>A global placeholder's value, which deploys use when given none.</summary>
    [JsonPropertyName("value")]
    public string? Value { get; set; }

    [JsonPropertyName("folder")]
    public string? Folder { get; set; }

    [JsonPropertyName("paused")]
    public bool? Paused { get; set; }
}
