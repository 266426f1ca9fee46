using Prefab.Platform;
using System.Security;
using Microsoft.Win32;

namespace Prefab.App.Automation;

/// <summary>An application in the Start menu, named and reached by the shortcut that offered it.</summary>
public sealed record InstalledApp(string Name, string Path, bool OpensFolders);

/// <summary>The applications installed, read from the Start menu and the registry.</summary>
public static class InstalledApps
{
    /// <summary>The applications the Start menu offers, each once.</summary>
    public static IReadOnlyList<InstalledApp> Find()
    {
        var shortcuts = new List<(string, string)>();
        // Both the all-users and the per-user Start menu are read, and all-users comes first, so
        // its shortcut name wins for a shared target.
        foreach (var folder in new[] { Environment.SpecialFolder.CommonPrograms, Environment.SpecialFolder.Programs })
        {
            var root = Environment.GetFolderPath(folder);
            // An empty path means the folder is not defined for this account.
            if (root.Length == 0 || !Directory.Exists(root)) continue;
            try
            {
                foreach (var link in Directory.EnumerateFiles(root, "*.lnk", SearchOption.AllDirectories))
                {
                    var target = WindowsShortcut.ReadTarget(link);
                    // Targets are expanded so they compare with the expanded registry commands and
                    // can be checked on disk.
                    if (target != null) shortcuts.Add((Path.GetFileNameWithoutExtension(link), Environment.ExpandEnvironmentVariables(target)));
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return From(shortcuts, FolderOpeners(), File.Exists);
    }

    /// <summary>The applications in <paramref name="shortcuts"/>, once each, ordered for reading.</summary>
    public static IReadOnlyList<InstalledApp> From(
        IEnumerable<(string Name, string Target)> shortcuts,
        IReadOnlySet<string> folderOpeners,
        Func<string, bool> exists)
    {
        // Keyed by target, ignoring case, so several shortcuts to one executable give one entry.
        var applications = new Dictionary<string, InstalledApp>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, target) in shortcuts)
        {
            if (!target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) continue;
            if (name.Contains("uninstall", StringComparison.OrdinalIgnoreCase)) continue;
            // Checked before exists so the disk is asked at most once per target.
            if (applications.ContainsKey(target)) continue;
            if (!exists(target)) continue;
            applications[target] = new InstalledApp(name, target, folderOpeners.Contains(target));
        }

        List<InstalledApp> sorted = [];
        // Apps that can open folders come first, then the rest by name in the reader's culture.
        sorted.AddRange(applications.Values.OrderByDescending(app => app.OpensFolders)
            .ThenBy(app => app.Name, StringComparer.CurrentCultureIgnoreCase));
        return sorted;
    }

    /// <summary>The file a verb's command starts with, without the arguments that follow.</summary>
    /// <remarks>
    /// A command may be quoted, <c>"C:\Tools\code.exe" "%1"</c>, or unquoted, in which
    /// case it runs up to the first <c>.exe</c>.
    /// </remarks>
    public static string? Executable(string command)
    {
        var trimmed = command.Trim();
        if (trimmed.StartsWith('"'))
        {
            var end = trimmed.IndexOf('"', 1);
            // An empty quote pair gives end 1 and a missing closing quote gives -1; both return
            // null. For "C:\Tools\code.exe" "%1" this returns C:\Tools\code.exe.
            return end > 1 ? trimmed[1..end] : null;
        }
        var exe = trimmed.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        // C:\Tools\app.exe -n %1 gives C:\Tools\app.exe, the first ".exe" plus its four
        // characters.
        return exe >= 0 ? trimmed[..(exe + 4)] : null;
    }

    private static IReadOnlySet<string> FolderOpeners()
    {
        var openers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var verb in new[] { @"Directory\shell", @"Directory\Background\shell", @"Folder\shell" })
        {
            try
            {
                using var shell = Registry.ClassesRoot.OpenSubKey(verb);
                if (shell == null) continue;
                foreach (var name in shell.GetSubKeyNames())
                {
                    using var command = shell.OpenSubKey(name + @"\command");
                    if (command?.GetValue(null) is not string commandLine) continue;
                    // Expanded before parsing so a path like %ProgramFiles%\x.exe matches the
                    // expanded shortcut target.
                    commandLine = Environment.ExpandEnvironmentVariables(commandLine);
                    if (Executable(commandLine) is { } executable) openers.Add(executable);
                }
            }
            catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException) { }
        }
        return openers;
    }
}
