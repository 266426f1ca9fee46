/*
 * Lists the operations an agent can name, covering deploys, templates, placeholders, value
 * presets, archives and watched folders.
 */
using System.Text.Json;

namespace Prefab.Automation.Agent;

public enum AgentVerb
{
    /// <summary>
    /// Unknown comes first, so it has the value 0 and is what a default or uninitialized AgentVerb
    /// holds.
    /// </summary>
    Unknown,
    Deploy,
    PreviewDeploy,
    CreateTemplate,
    UpdateTemplate,
    DeleteTemplate,
    DuplicateTemplate,
    ImportFolder,
    ExportTemplates,
    ImportArchive,
    SetGlobalPlaceholder,
    DeleteGlobalPlaceholder,
    SetValuePreset,
    DeleteValuePreset,
    PauseWatchedFolder,
    StopWatchingFolder,
    ApplyRulesToFolder,
    UndoWatchedFolderRun,
    RequestFolderAccess
}
