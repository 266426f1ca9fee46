using System.Reflection;
using Prefab.Core.Diagnostics;
using Prefab.Platform;

namespace Prefab.App.Shell;

/// <summary>
/// Explorer's menu and the <c>prefab:</c> scheme for unpackaged installs.
///
/// Packaged installs get both from the manifest, so <see cref="Register"/> and
/// <see cref="RefreshMenu"/> do no writing for them.
/// </summary>
public static class ShellIntegration
{
    /// <summary>Which copy of Prefab the registered entries should start.</summary>
    public static string ExecutablePath => Environment.ProcessPath
        ?? Assembly.GetEntryAssembly()?.Location
        ?? "Prefab.App.exe";

    /// <summary>
    /// Rebuilt on each read from ExecutablePath. The null key is passed as it stands; the per-user
    /// Classes and Run paths are relative to it.
    /// </summary>
    private static ShellRegistration Registration => new ShellRegistration(
        ExecutablePath, null, @"Software\Classes", @"Software\Microsoft\Windows\CurrentVersion\Run");

    /// <summary>Handles self-install and removal arguments, returning true when the process should
    /// exit (no WinUI window). Other arguments fall through to normal shell dispatch.</summary>
    public static bool Handle(IReadOnlyList<string> arguments)
    {
        // Every argument is parsed before any decision, so the order of arguments on the command
        // line does not matter.
        var requests = ShellRequests.ParseAll(arguments);

        // Unregister is checked first, so when both appear, removal wins and nothing is
        // registered.
        if (requests.Any(request => request is ShellRequest.Unregister))
        {
            Registration.Unregister();
            Console.WriteLine("Prefab is no longer in Explorer's menu.");
            return true;
        }

        // Returning false lets the process go on to open the window and dispatch the remaining
        // requests.
        if (!requests.Any(request => request is ShellRequest.Register))
        {
            return false;
        }

        Register();
        Console.WriteLine("Prefab registered at " + ExecutablePath);
        return true;
    }

    /// <summary>Explorer's verb and the <c>prefab:</c> protocol. A packaged build has its own
    /// copies in its manifest, so this is skipped for them.</summary>
    public static void Register()
    {
        if (PackageIdentity.IsPackaged)
        {
            PrefabLog.Write("Packaged, so Explorer's menu comes from the manifest and is not written here");
            return;
        }

        var registration = Registration;
        registration.RegisterProtocol();
        // Writes the protocol before the menu. The menu is built from the current template list,
        // so it matches the library at the moment of registering.
        registration.RegisterMenu(new ShellTemplates().List());
        PrefabLog.Write("Registered the Explorer menu for " + ExecutablePath);
    }

    /// <summary>Rewrites the submenu when the library has changed since it was last registered,
    /// or registers again when the registered entries point at another copy of the app.
    /// Packaged builds skip this entirely.</summary>
    public static void RefreshMenu()
    {
        if (PackageIdentity.IsPackaged)
        {
            return;
        }

        var registration = Registration;
        if (!registration.MenuIsRegistered())
        {
            // Nothing to refresh. Writing one on a whim would put Prefab in the menu of a
            // user who turned it off, because this runs every time the library changes.
            return;
        }

        // Re-registering here rewrites the protocol as well as the menu, and it already lists the
        // current templates, so no comparison follows.
        if (registration.PointsElsewhere())
        {
            // The registered entries start another copy, so rewrite them to this one.
            Register();
            return;
        }

        var templates = new ShellTemplates().List();
        // Order matters: the same templates in a new order count as a change and rewrite the
        // submenu.
        if (registration.MenuTemplateIds().SequenceEqual(templates.Select(template => template.Id)))
        {
            // Equal ids in equal order is an unchanged submenu.
            return;
        }

        registration.RegisterMenu(templates);
        PrefabLog.Write($"Explorer's menu now lists {templates.Count} template(s)");
    }
}
