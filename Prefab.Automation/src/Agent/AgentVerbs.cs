/*
 * Translates between the verb names an agent writes and AgentVerb values, using one table for both
 * directions. Parse maps a null or unlisted name to AgentVerb.Unknown, and NameOf looks the same
 * table up by value, so each verb's name only has to be added in one place.
 */
namespace Prefab.Automation.Agent;

/// <summary>
/// The verbs an agent may ask for, by the names they are written as.
/// </summary>
public static class AgentVerbs
{
    /// <summary>
    /// Ordinal matching is case-sensitive, so "Deploy" parses to Unknown. NameOf scans these pairs
    /// in order; a verb with no entry, such as Unknown, yields the default pair with a null Key,
    /// which becomes "unknown".
    /// </summary>
    private static readonly Dictionary<string, AgentVerb> ByName = new(StringComparer.Ordinal)
    {
        ["deploy"] = AgentVerb.Deploy,
        ["preview_deploy"] = AgentVerb.PreviewDeploy,
        ["create_template"] = AgentVerb.CreateTemplate,
        ["update_template"] = AgentVerb.UpdateTemplate,
        ["delete_template"] = AgentVerb.DeleteTemplate,
        ["duplicate_template"] = AgentVerb.DuplicateTemplate,
        ["import_folder"] = AgentVerb.ImportFolder,
        ["export_templates"] = AgentVerb.ExportTemplates,
        ["import_archive"] = AgentVerb.ImportArchive,
        ["set_global_placeholder"] = AgentVerb.SetGlobalPlaceholder,
        ["delete_global_placeholder"] = AgentVerb.DeleteGlobalPlaceholder,
        ["set_value_preset"] = AgentVerb.SetValuePreset,
        ["delete_value_preset"] = AgentVerb.DeleteValuePreset,
        ["pause_watched_folder"] = AgentVerb.PauseWatchedFolder,
        ["stop_watching_folder"] = AgentVerb.StopWatchingFolder,
        ["apply_rules_to_folder"] = AgentVerb.ApplyRulesToFolder,
        ["undo_watched_folder_run"] = AgentVerb.UndoWatchedFolderRun,
        ["request_folder_access"] = AgentVerb.RequestFolderAccess,
    };

    /// <summary>The verb a name asks for, or <see cref="AgentVerb.Unknown"/>.</summary>
    public static AgentVerb Parse(string? name) =>
        name is not null && ByName.TryGetValue(name, out AgentVerb verb) ? verb : AgentVerb.Unknown;

    /// <summary>The name a verb is written as.</summary>
    public static string NameOf(AgentVerb verb) =>
        ByName.FirstOrDefault(pair => pair.Value == verb).Key ?? "unknown";
}
