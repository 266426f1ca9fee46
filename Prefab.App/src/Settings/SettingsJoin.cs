namespace Prefab.App.Settings;

/// <summary>
/// Which parts of the Voice preferences make sense before a key is
/// saved. Lifted out of the pane so the rule is testable without
/// WinUI.
/// </summary>
internal static class SettingsJoin
{
    /// <summary>
    /// The global variables can be cleared from Settings even while
    /// recall is off. Otherwise a user who turned a name on by
    /// mistake cannot delete the value they typed: the Global
    /// variables pane(s) are only built under the Agent SDK key.
    /// Dropping the remembered credential from there is bounded to a
    /// record that the recall setting has switched off (see
    /// <see cref="Prefab.App.TrayHost.TrayView.VoiceControls"/>).
    /// </summary>
    public static bool GlobalsClearsRemembered => true;
}
