using System.Security;
using Microsoft.Win32;
using Prefab.Core.Diagnostics;

namespace Prefab.Platform;

/// <summary>
/// Registers Prefab with the Windows shell: the <c>prefab:</c> protocol, a folder context menu, and an
/// optional start with Windows entry.
///
/// Everything is per user, under <c>HKEY_CURRENT_USER</c>.
/// </summary>
public sealed class ShellRegistration
{
    public const string VerbName = "Prefab";
    public const string MenuLabel = "New Folder(s) from Template";
    public const string StartupValueName = "Prefab";

    private readonly string _executablePath;
    private readonly string _classesPath;
    private readonly string _runPath;
    private readonly RegistryKey _root;

    public ShellRegistration(
        string executablePath,
        RegistryKey? root = null,
        string classesPath = @"Software\Classes",
        string runPath = @"Software\Microsoft\Windows\CurrentVersion\Run")
    {
        _executablePath = executablePath;
        _classesPath = classesPath;
        _runPath = runPath;

        // Per user, unless a caller such as a test supplies its own root.
        _root = root ?? Registry.CurrentUser;
    }

    public void RegisterProtocol()
    {
        // The key name "prefab" is the scheme itself, and the empty "URL Protocol" value is what
        // makes Explorer treat it as a link protocol rather than a file type.
        using var protocol = _root.CreateSubKey($@"{_classesPath}\prefab");
        protocol.SetValue(null, "URL:Prefab Protocol");
        protocol.SetValue("URL Protocol", string.Empty);

        using (var icon = protocol.CreateSubKey("DefaultIcon"))
            icon.SetValue(null, $"{_executablePath},0");

        using var command = protocol.CreateSubKey(@"shell\open\command");

        // Both halves are quoted so a path with spaces survives; "%1" hands over the whole link,
        // which ShellRequests.ParseAll matches by its "prefab:" prefix.
        command.SetValue(null, $"\"{_executablePath}\" \"%1\"");
    }

    /// <summary>
    /// Adds a cascading entry to the folder and folder background context menus, with one
    /// subcommand per template and a final one that opens Prefab.
    /// </summary>
    public void RegisterMenu(IReadOnlyList<ShellTemplate> templates)
    {
        // The same verb is written under both parents, so menu checks and removal must walk this
        // same list.
        foreach (var parent in MenuParents)
        {
            // Right-clicking a folder passes that folder as "%1", but right-clicking the empty space
            // inside a folder passes no path at all. %V is Explorer's own spelling of "this folder".
            var argument = parent.Contains("Background", StringComparison.Ordinal) ? "%V" : "%1";

            using var verb = _root.CreateSubKey($@"{_classesPath}\{parent}\{VerbName}");
            verb.SetValue("MUIVerb", MenuLabel);
            verb.SetValue("Icon", $"{_executablePath},0");

            // An empty value, which tells Explorer the entries live under the verb's own shell key.
            verb.SetValue("SubCommands", string.Empty);

            // Wiping first is what stops a rebuilt menu keeping a template that has since been
            // deleted.
            verb.DeleteSubKeyTree("shell", throwOnMissingSubKey: false);

            using var shell = verb.CreateSubKey("shell");

            for (var index = 0; index < templates.Count; index++)
            {
                var template = templates[index];

                // The index prefix keeps the entries in the order given, since Explorer sorts them
                // by key name.
                using var entry = shell.CreateSubKey($"{index:D3}-{template.Id:N}");
                entry.SetValue("MUIVerb", template.Name);

                using var entryCommand = entry.CreateSubKey("command");
                // The id is written in D form with hyphens, so ParseAll sees one argument that
                // Guid.TryParse accepts; the quoted folder follows as the optional target.
                entryCommand.SetValue(null, $"\"{_executablePath}\" {ShellRequests.DeploySwitch} {template.Id:D} \"{argument}\"");
            }

            // With nothing to deploy the menu would be empty, so there is always an entry that
            // opens the program.
            using var open = shell.CreateSubKey("999-open-prefab");
            open.SetValue("MUIVerb", templates.Count == 0 ? "Open Prefab to make a template" : "Open Prefab");
            using var openCommand = open.CreateSubKey("command");
            openCommand.SetValue(null, $"\"{_executablePath}\"");
        }
    }

    /// <summary>The executable the registered protocol handler points at, or null for nothing.</summary>
    public static string? RegisteredExecutable(
        RegistryKey? root = null, string classesPath = @"Software\Classes")
    {
        using var command = (root ?? Registry.CurrentUser)
            .OpenSubKey($@"{classesPath}\prefab\shell\open\command");

        // Missing key, missing default value or a non-string value all read as nothing registered.
        if (command?.GetValue(null) is not string commandLine)
            return null;

        var firstQuote = commandLine.IndexOf('"');
        if (firstQuote < 0)
            return null;

        var secondQuote = commandLine.IndexOf('"', firstQuote + 1);

        // Only the first quoted span counts, so "\"C:\\a b\\p.exe\" \"%1\"" yields C:\a b\p.exe;
        // an unquoted or unclosed path gives null.
        return secondQuote > firstQuote ? commandLine[(firstQuote + 1)..secondQuote] : null;
    }

    public bool ProtocolIsRegistered()
        => _root.OpenSubKey($@"{_classesPath}\prefab\shell\open\command") is not null;

    public void UnregisterProtocol() => Remove($@"{_classesPath}\prefab");

    /// <summary>Removes every template entry, however many there were, and leaves everything else alone.</summary>
    public void UnregisterMenu()
    {
        foreach (var parent in MenuParents)
            Remove($@"{_classesPath}\{parent}\{VerbName}");
    }

    /// <summary>
    /// True when the protocol handler is missing or points somewhere other than this copy.
    /// </summary>
    public bool PointsElsewhere()
        => !string.Equals(
            RegisteredExecutable(_root, _classesPath),
            _executablePath,
            StringComparison.OrdinalIgnoreCase);

    public bool MenuIsRegistered()
        => MenuParents.All(
            parent => _root.OpenSubKey($@"{_classesPath}\{parent}\{VerbName}") is not null);

    /// <summary>The ids the context menu offers, in the order it offers them.</summary>
    public IReadOnlyList<Guid> MenuTemplateIds()
    {
        // Only the folder menu is read; the background menu is written from the same list, so both
        // are expected to hold the same entries.
        using var shell = _root.OpenSubKey($@"{_classesPath}\{MenuParents[0]}\{VerbName}\shell");

        if (shell is null)
            return [];

        var ids = new List<Guid>();

        // Ordinal, the same order the menu entries are keyed in.
        ids.AddRange(
            shell.GetSubKeyNames()
                .OrderBy(name => name, StringComparer.Ordinal)
                .Select(name => name.Split('-', 2))
                .Where(parts => parts.Length == 2 && Guid.TryParse(parts[1], out _))
                .Select(parts => Guid.Parse(parts[1])));

        return ids.AsReadOnly();
    }

    /// <summary>
    /// The folder and folder background context menus the entry is added to.
    /// </summary>
    private static readonly string[] MenuParents =
    [
        @"Directory\shell",
        @"Directory\Background\shell"
    ];

    public bool StartsWithWindows
    {
        get
        {
            using var run = _root.OpenSubKey(_runPath);
            // Only a string value counts as on, so a value of another type under the same name
            // reads as off.
            return run?.GetValue(StartupValueName) is string;
        }
        set
        {
            // CreateSubKey rather than OpenSubKey, so turning it off also works, and the Run key
            // exists afterwards either way.
            using var run = _root.CreateSubKey(_runPath);

            if (value)
            {
                // --background, so the program starts without drawing a window.
                run.SetValue(StartupValueName, $"\"{_executablePath}\" {ShellRequests.BackgroundSwitch}");
                return;
            }

            if (run.GetValue(StartupValueName) is not null)
                run.DeleteValue(StartupValueName, throwOnMissingValue: false);
        }
    }

    public void Unregister()
    {
        Remove($@"{_classesPath}\prefab");

        foreach (var parent in MenuParents)
            Remove($@"{_classesPath}\{parent}\{VerbName}");

        // Going through the setter removes only the Prefab value and leaves other programs'
        // start-up entries in place.
        StartsWithWindows = false;
    }

    /// <summary>
    /// Removing what is already gone is simply what was asked for.
    /// </summary>
    private void Remove(string path)
    {
        try
        {
            _root.DeleteSubKeyTree(path, throwOnMissingSubKey: false);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or SecurityException)
        {
            // Being refused access is logged, not something to die over.
            PrefabLog.Write($"Could not remove {path}: {exception.Message}");
        }
    }
}
