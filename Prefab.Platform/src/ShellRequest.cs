using System.IO;
using Prefab.Core.Diagnostics;

namespace Prefab.Platform;

/// <summary>
/// What start-up arguments asked for.
///
/// The protocol handler and the context menu both hand Prefab its arguments, with "--deploy"
/// ahead of a template id and a folder.
/// </summary>
public abstract record ShellRequest
{
    /// <summary>Open the window at the overview.</summary>
    public sealed record OpenApp : ShellRequest;

    /// <summary>Deploy <see cref="TemplateId"/> into <see cref="TargetPath"/>.</summary>
    public sealed record DeployTemplate(Guid TemplateId, string? TargetPath) : ShellRequest;

    /// <summary>Follow a <c>prefab:</c> link.</summary>
    public sealed record FollowLink(DeployLink Link) : ShellRequest;

    /// <summary>Start without opening a window.</summary>
    public sealed record StartInBackground : ShellRequest;

    public sealed record OpenPath(string Path) : ShellRequest;

    /// <summary>Register this copy with the shell, then leave.</summary>
    public sealed record Register : ShellRequest;

    /// <summary>Remove every shell entry, then leave.</summary>
    public sealed record Unregister : ShellRequest;

    /// <summary>An argument nothing could act on.</summary>
    public sealed record Unrecognised(string Text) : ShellRequest;
}

/// <summary>The start-up contract both shell entry points fill in and this program reads.</summary>
public static class ShellRequests
{
    public const string DeploySwitch = "--deploy";
    public const string BackgroundSwitch = "--background";

    /// <summary>Register with the shell and quit, rather than opening a window.</summary>
    public const string RegisterSwitch = "--register";

    /// <summary>Remove the shell registration and quit, rather than opening a window.</summary>
    public const string UnregisterSwitch = "--unregister";

    /// <summary>The single request for these arguments. Several are honoured, in order: <see cref="ParseAll"/>.</summary>
    public static ShellRequest Parse(IReadOnlyList<string> arguments)
        => ParseAll(arguments) is [var first, ..] ? first : new ShellRequest.OpenApp();

    /// <summary>
    /// Every request these arguments make, first first. A switch and a path are independent, so
    /// "--background --deploy {id} {folder}" is two of them.
    /// </summary>
    public static IReadOnlyList<ShellRequest> ParseAll(IReadOnlyList<string> arguments)
    {
        var requests = new List<ShellRequest>();

        for (var index = 0; index < arguments.Count; index++)
        {
            var argument = arguments[index];

            // Empty arguments, such as an empty "%1", are skipped without producing a request.
            if (argument.Length == 0)
                continue;

            if (string.Equals(argument, BackgroundSwitch, StringComparison.OrdinalIgnoreCase))
            {
                requests.Add(new ShellRequest.StartInBackground());
                continue;
            }

            if (string.Equals(argument, RegisterSwitch, StringComparison.OrdinalIgnoreCase))
            {
                requests.Add(new ShellRequest.Register());
                continue;
            }

            if (string.Equals(argument, UnregisterSwitch, StringComparison.OrdinalIgnoreCase))
            {
                requests.Add(new ShellRequest.Unregister());
                continue;
            }

            if (string.Equals(argument, DeploySwitch, StringComparison.OrdinalIgnoreCase))
            {
                // The id must parse, so "--deploy" at the end or followed by something else
                // becomes an Unrecognised request, and the next argument is then read as its own
                // request.
                if (index + 1 < arguments.Count && Guid.TryParse(arguments[index + 1], out var id))
                {
                    // The folder is optional; an argument starting with "--" is the next switch,
                    // not a folder.
                    var target = index + 2 < arguments.Count && !arguments[index + 2].StartsWith("--", StringComparison.Ordinal)
                        ? arguments[index + 2]
                        : null;

                    requests.Add(new ShellRequest.DeployTemplate(id, target));
                    // Skips the arguments just consumed; the loop's own increment moves past the
                    // switch itself.
                    index += target is null ? 1 : 2;
                    continue;
                }

                requests.Add(new ShellRequest.Unrecognised(argument));
                continue;
            }

            // The protocol registration passes "%1", the link exactly as given.
            //
            // Parse says whether it is one of ours, so a link it cannot read is an unrecognised
            // argument rather than an opened window.
            if (argument.StartsWith("prefab:", StringComparison.OrdinalIgnoreCase))
            {
                // A link whose prefix matches but which DeployLink.Parse rejects is still consumed
                // here and never falls through to the path check.
                requests.Add(DeployLink.Parse(argument) is { } link
                    ? new ShellRequest.FollowLink(link)
                    : new ShellRequest.Unrecognised(argument));
                continue;
            }

            // Checked last, so a file or folder named like a switch or a link is read as that
            // instead; a path that does not exist is reported, not opened.
            if (Path.Exists(argument))
            {
                requests.Add(new ShellRequest.OpenPath(argument));
                continue;
            }

            // Say what was handed in, rather than doing nothing and not saying why later on.
            PrefabLog.Write($"Ignoring an argument nothing recognises: {argument}");
            // Also logged above, so a caller that drops Unrecognised requests still leaves a
            // record of them.
            requests.Add(new ShellRequest.Unrecognised(argument));
        }

        // No request at all, as from a second launch handed over with no arguments, opens the window.
        return requests.Count > 0 ? requests : [new ShellRequest.OpenApp()];
    }
}
