using System.Text.Json;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;

namespace Prefab.Core.Services;

/// <summary>
/// settings.json: the switches and last choices worth remembering between launches. Unknown keys
/// survive a save, and a file that will not decode is logged and read as all defaults — losing a
/// remembered choice is an acceptable price; failing to launch is not.
/// </summary>
public sealed class SettingsFile
{
    [System.Text.Json.Serialization.JsonPropertyName("authorName")]
    public string AuthorName { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonPropertyName("dateFormat")]
    public string DateFormat { get; set; } = string.Empty;

    /// <summary>
    /// Properties given initial values default to those when a key is absent from the file, not to
    /// the type's default.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("terminalCommandsEnabled")]
    public bool TerminalCommandsEnabled { get; set; } = true;

    [System.Text.Json.Serialization.JsonPropertyName("agentControlEnabled")]
    public bool AgentControlEnabled { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("runInBackground")]
    public bool RunInBackground { get; set; } = true;

    [System.Text.Json.Serialization.JsonPropertyName("hasCompletedOnboarding")]
    public bool HasCompletedOnboarding { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("hasCompletedAppTour")]
    public bool HasCompletedAppTour { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("selectedPersona")]
    public string SelectedPersona { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonPropertyName("themePreference")]
    public string ThemePreference { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonPropertyName("defaultEditorPath")]
    public string DefaultEditorPath { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonPropertyName("defaultEditorName")]
    public string DefaultEditorName { get; set; } = string.Empty;

    /// <summary>Drag-divider widths by panel key, restored on launch — a window has no other way
    /// to remember the width its owner dragged a divider to.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("panelWidths")]
    public Dictionary<string, double> PanelWidths { get; set; } = new(StringComparer.Ordinal);

    [System.Text.Json.Serialization.JsonPropertyName("remembersPromptValues")]
    public bool RemembersPromptValues { get; set; } = true;

    [System.Text.Json.Serialization.JsonPropertyName("deletedStarterTemplateIDs")]
    public List<string> DeletedStarterTemplateIds { get; set; } = new();

    /// <summary>
    /// Nothing sets this property when the key is absent, so it can be null after a load despite
    /// its type.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("selectedTemplateID")]
    public string SelectedTemplateId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("hasCompletedTour")]
    public bool HasCompletedTour { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("placeholderListGlobalExpanded")]
    public bool PlaceholderListGlobalExpanded { get; set; } = true;

    [System.Text.Json.Serialization.JsonPropertyName("placeholderListBuiltInExpanded")]
    public bool PlaceholderListBuiltInExpanded { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("placeholderAdvancedExpanded")]
    public bool PlaceholderAdvancedExpanded { get; set; }

    /// <summary>Whether the quick-add example has been typed over or edited yet.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("quickAddEdited")]
    public bool QuickAddEdited { get; set; }

    /// <summary>Any keys this version does not know, preserved across saves.</summary>
    [System.Text.Json.Serialization.JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}

/// <summary>
/// Read-modify-write access to the settings file: each update reads the file afresh, applies
/// the change, and writes it back; every key this version does not know is carried through
/// untouched in <see cref="SettingsFile.Extra"/>.
/// </summary>
public sealed class AppSettings
{
    private readonly string _path;
    private readonly System.Threading.Lock _gate = new();

    public AppSettings(string? path = null) => _path = path ?? PrefabPaths.SettingsFile;

    /// <summary>The fresh state of the file; a new value each call, so mutate then
    /// <see cref="Update"/> rather than holding one across a user interaction. Never throws:
    /// an unreadable file is logged and read as all defaults.</summary>
    public SettingsFile Current
    {
        get
        {
            // Load runs under the same lock as Update, so a read never sees a file half way
            // through being replaced.
            lock (_gate)
            {
                return Load();
            }
        }
    }

    /// <summary>Reads the file, applies <paramref name="change"/>, and writes it back — all
    /// under one lock, so two concurrent updates cannot read the same state and then have
    /// one write silently lost. A busy, unreadable, or unwritable file is logged and
    /// skipped — a preference that fails to persist is not worth crashing the caller for.</summary>
    public void Update(Action<SettingsFile> change)
    {
        lock (_gate)
        {
            var settings = Load(out var failed);
            if (failed)
            {
                return;
            }

            change(settings);
            Save(settings);
        }
    }

    /// <summary>The remembered drag width for a panel; the fallback when none is stored or it is
    /// not a finite number.</summary>
    public double PanelWidth(string key, double fallback)
    {
        // Reading Current loads the whole file each call; a stored NaN or infinity falls back
        // rather than giving the window an unusable width.
        if (Current.PanelWidths.TryGetValue(key, out var width) && double.IsFinite(width))
        {
            return width;
        }

        return fallback;
    }

    /// <summary>
    /// Goes through Update, so the width is merged into the file read afresh and other keys are
    /// kept.
    /// </summary>
    public void SetPanelWidth(string key, double width) => Update(settings =>
        settings.PanelWidths[key] = width);

    private SettingsFile Load() => Load(out _);

    private SettingsFile Load(out bool failed)
    {
        failed = false;
        try
        {
            // A missing file is not an error: it reads as all defaults and is not logged.
            if (File.Exists(_path))
            {
                return PrefabJson.Read<SettingsFile>(File.ReadAllBytes(_path), PrefabJson.AppGroup);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            PrefabLog.Write($"Could not read the settings: {ex.Message}");
            failed = true;
        }

        return new SettingsFile();
    }

    /// <summary>Writes the whole file atomically; a save that fails is logged and dropped.
    /// Callers must already hold <see cref="_gate"/>.</summary>
    private void Save(SettingsFile settings)
    {
        try
        {
            // Creates the folder on first save; the path must have a directory part, or the
            // null-forgiving operator hides a null.
            _ = Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var temp = _path + ".writing";
            // Writing to a side file and then moving it over the target means a crash mid-write
            // leaves the old file whole, not a truncated one that would load as defaults.
            File.WriteAllBytes(temp, PrefabJson.Write(settings, PrefabJson.AppGroup));
            File.Move(temp, _path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not save the settings: {ex.Message}");
        }
    }
}
