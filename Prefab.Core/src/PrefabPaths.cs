/*
 * Builds every file and folder path the library uses from one settable root, which defaults to a
 * "Prefab" folder under local application data. Each property recomputes its path on every read,
 * so assigning Root redirects all of them at once.
 */
namespace Prefab.Core;

public static class PrefabPaths
{
    /// <summary>
    /// Nothing here creates the directory.
    /// </summary>
    public static string Root { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Prefab");

    public static string TemplatesDirectory => Path.Combine(Root, "templates");
    public static string AssetsDirectory => Path.Combine(Root, "assets");
    public static string CommandsDirectory => Path.Combine(Root, "commands");
    public static string ResultsDirectory => Path.Combine(Root, "results");
    public static string DeployResultsDirectory => Path.Combine(Root, "deploy-results");
    public static string SettingsFile => Path.Combine(Root, "settings.json");
    public static string GlobalPlaceholdersFile => Path.Combine(Root, "global-placeholders.json");
    public static string GlobalActionsFile => Path.Combine(Root, "global-actions.json");
    public static string VariableValuesFile => Path.Combine(Root, "variable-values.json");
    public static string WatchedFoldersFile => Path.Combine(Root, "watched-folders.json");
    public static string QuickAddFile => Path.Combine(Root, "quickadd.json");
    public static string TagsFile => Path.Combine(Root, "tags.json");

    /// <summary>
    /// The GUID is written in "D" form and upper-cased, so "0f8fad5b-d9cb-469f-a165-70867728950e"
    /// maps to "0F8FAD5B-D9CB-469F-A165-70867728950E.json".
    /// </summary>
    public static string TemplateFile(Guid templateId) =>
        Path.Combine(TemplatesDirectory, templateId.ToString("D").ToUpperInvariant() + ".json");
}
