namespace Prefab.Core.Services;

/// <summary>
/// Windows shell integration: protocol handler, context menu, and startup. Registered under HKEY_CURRENT_USER, so it costs no elevation.
/// </summary>
public interface IShellIntegration
{
    /// <summary>Whether the prefab: protocol handler is registered to this binary and current.</summary>
    bool ProtocolHandlerRegistered { get; }

    /// <summary>Registers the prefab: protocol handler. Idempotent.</summary>
    void RegisterProtocolHandler();

    /// <summary>Removes the registration. Idempotent.</summary>
    void UnregisterProtocolHandler();

    /// <summary>Whether the right-click folder-background menu entries exist and point at this binary.</summary>
    bool ContextMenuRegistered { get; }

    /// <summary>Adds the right-click entries to folder backgrounds. Idempotent.</summary>
    void RegisterContextMenu();

    /// <summary>Removes the entries. Idempotent.</summary>
    void UnregisterContextMenu();

    /// <summary>Whether Prefab is listed in HKCU\...\Run, so it comes up with Windows.</summary>
    bool StartsWithWindows { get; set; }

    /// <summary>Selects the item in Explorer, or opens it if it is a folder.</summary>
    void RevealInExplorer(string path);

    /// <summary>Handles a prefab: URL.</summary>
    bool HandleUrl(Uri url);
}
