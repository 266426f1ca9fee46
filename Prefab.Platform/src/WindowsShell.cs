/*
 * Shell integration for Windows: the protocol handler, the context menu and starting with Windows
 * all pass straight to one ShellRegistration built in the constructor, while revealing a path
 * starts Explorer directly.
 */
using System.ComponentModel;
using System.Diagnostics;
using Prefab.Core.Diagnostics;
using Prefab.Core.Services;

namespace Prefab.Platform;

public sealed class WindowsShell : IShellIntegration
{
    private readonly ShellRegistration _registration;

    // the running copy of Prefab unless another is named, with the registry keys for classes and for starting with Windows
    public WindowsShell(string? executablePath = null)
    {
        // the path falls back from the one given, to the running process, to the plain name
        // Prefab.App.exe.
        _registration = new ShellRegistration(
            executablePath ?? Environment.ProcessPath ?? "Prefab.App.exe",
            null,
            @"Software\Classes",
            @"Software\Microsoft\Windows\CurrentVersion\Run"
        );
    }

    public bool ProtocolHandlerRegistered => _registration.ProtocolIsRegistered();

    public void RegisterProtocolHandler() => _registration.RegisterProtocol();

    public void UnregisterProtocolHandler() => _registration.UnregisterProtocol();

    public bool ContextMenuRegistered => _registration.MenuIsRegistered();

    /// <summary>
    /// the menu is registered with an empty list of templates.
    /// </summary>
    public void RegisterContextMenu() => _registration.RegisterMenu(Array.Empty<ShellTemplate>());

    public void UnregisterContextMenu() => _registration.UnregisterMenu();

    public bool StartsWithWindows
    {
        get => _registration.StartsWithWindows;
        set => _registration.StartsWithWindows = value;
    }

    // selects the entry in an Explorer window, whether it is a file or a folder
    public void RevealInExplorer(string path)
    {
        // a path that is neither a file nor a folder is logged and Explorer is not started.
        if (!File.Exists(path) && !Directory.Exists(path))
        {
            PrefabLog.Write("Nothing to reveal at " + path);
            return;
        }

        // only IOException and Win32Exception are logged here, and any other exception reaches the
        // caller.
        try
        {
            // the full path is quoted so that spaces stay inside the one select argument.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = "/select,\"" + Path.GetFullPath(path) + "\"",
                UseShellExecute = false
            })?.Dispose();
        }
        catch (Exception error) when (error is IOException or Win32Exception)
        {
            PrefabLog.Write("Could not show " + path + " in Explorer: " + error.Message);
        }
    }

    /// <summary>
    /// a link counts as handled only when DeployLink.Parse returns something for it.
    /// </summary>
    public bool HandleUrl(Uri url) => DeployLink.Parse(url.ToString()) != null;
}
