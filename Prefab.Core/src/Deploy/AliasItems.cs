using System;
using System.Collections.Generic;
using System.IO;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Deploy;

public static class AliasItems
{
    /// The suffix a Windows shortcut is stored with.
    public const string ShortcutExtension = ".lnk";

    /// True for a Mac alias - real data this app just carries and can't open.
    public static bool IsMacAlias(this TemplateNode node) => node.AliasBookmark != null || node.AliasTargetPath?.StartsWith('/') == true;

    /// <summary>
    /// Only true when neither a Mac bookmark nor a usable path is present. Whitespace alone counts
    /// as no path.
    /// </summary>
    public static bool HasNoAliasTarget(this TemplateNode node) => node.AliasBookmark == null && string.IsNullOrWhiteSpace(node.AliasTargetPath);

    /// Points <paramref name="node"/> at a new target, dropping any Mac bookmark that no longer matches.
    public static void ChooseAliasTarget(this TemplateNode node, string path)
    {
        node.AliasTargetPath = path;
        node.AliasBookmark = null;
    }

    /// The computer or drive a template's alias points at over the network, or
    /// null when it doesn't.
    ///
    /// A shortcut pointing at a folder on another computer - or at a drive the user
    /// has mapped to one, which this tells apart from an ordinary USB or internal
    /// drive - is a real data leak: creating from the template makes this PC contact
    /// that device, and so does opening the folder the shortcut ends up in. A mapped
    /// drive is reported by its letter, because the target is a path such as
    /// "T:\shared\photos" that on another computer would point at something else or
    /// nothing at all.
    public static string? NetworkLocation(this TemplateNode node, Func<string, bool>? isNetworkDrive = null)
    {
        // Mac aliases and non-alias nodes are never reported. A Mac path starting with '/' cannot
        // name a Windows network location.
        if (node.NodeType != NodeType.Alias || node.IsMacAlias() || string.IsNullOrEmpty(node.AliasTargetPath))
        {
            return null;
        }

        return NetworkLocationOf(node.AliasTargetPath, isNetworkDrive);
    }

    public static string? NetworkLocationOf(string target, Func<string, bool>? isNetworkDrive = null)
    {
        // A long path up to Windows reads with a prefix; a UNC one spells \\server
        // out differently from an ordinary path.
        if (target.StartsWith("\\\\?\\UNC\\", StringComparison.OrdinalIgnoreCase))
        {
            // For example, "\\?\UNC\srv\share\x" gives "srv".
            return FirstSegment(target.Substring("\\\\?\\UNC\\".Length));
        }

        if (target.StartsWith("\\\\?\\", StringComparison.Ordinal) || target.StartsWith("\\\\.\\", StringComparison.Ordinal))
        {
            // Both prefixes are four characters long, so one length strips either of them. For
            // example, "\\?\T:\a" becomes "T:\a", which is then checked as a drive.
            target = target.Substring("\\\\?\\".Length);
        }
        else if (target.StartsWith("\\\\", StringComparison.Ordinal))
        {
            return FirstSegment(target.Substring(2));
        }

        // Only a letter followed by a colon is checked as a drive. Other relative or odd forms are
        // not reported.
        if (target.Length < 2 || !char.IsAsciiLetter(target[0]) || target[1] != ':')
        {
            return null;
        }

        var drive = $"{char.ToUpperInvariant(target[0])}:";
        // The callback receives a root such as "T:\". Tests can pass their own callback in place
        // of asking Windows.
        return (isNetworkDrive ?? IsNetworkDrive)(drive + '\\') ? drive : null;
    }

    /// One warning for every alias in <paramref name="templates"/> that points at a
    /// network computer or a network drive, which would otherwise be silent.
    public static IEnumerable<PrefabReport> NetworkTargetWarnings(IEnumerable<Template> templates, Func<string, bool>? isNetworkDrive = null)
    {
        foreach (var template in templates)
        {
            foreach (var node in Walk(template.RootNodes))
            {
                if (NetworkLocation(node, isNetworkDrive) is not { } location)
                {
                    continue;
                }

                // A result ending in ':' is a drive letter, and anything else is a server name.
                var where = location.EndsWith(':') ? "the network drive " + location : "another computer, '" + location + "'";
                yield return new PrefabReport(ReportKind.Warning,
                    $"'{node.Name}' in '{template.Name}' is an alias pointing at {node.AliasTargetPath}, " +
                    $"which is on {where}. Creating from this template makes this PC contact it, and so " +
                    "does opening the folder the shortcut is put in. If you do not know where the " +
                    "template came from, delete that item before you create from it.");
            }
        }
    }

    /// The server name at the start of a UNC path whose leading backslashes are already removed.
    private static string? FirstSegment(string path)
    {
        var end = path.IndexOf('\\', StringComparison.Ordinal);
        var first = end < 0 ? path : path.Substring(0, end);
        // A path such as "\\" with no server yields null, so no warning is raised.
        return first.Length > 0 ? first : null;
    }

    /// Asks Windows whether a root folder is a mapped network drive.
    private static bool IsNetworkDrive(string root)
    {
        try
        {
            // An unknown or unusable drive is treated as not networked rather than failing the
            // scan.
            return new System.IO.DriveInfo(root).DriveType == System.IO.DriveType.Network;
        }
        catch (Exception exception) when (exception is ArgumentException or IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    private static IEnumerable<TemplateNode> Walk(IEnumerable<TemplateNode> nodes)
    {
        foreach (var node in nodes)
        {
            yield return node;
            // Goes depth-first, with each parent before its children, so every nested alias is
            // checked.
            foreach (var child in Walk(node.Children))
            {
                yield return child;
            }
        }
    }
}
