using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Diagnostics;
using Prefab.Core.Models;
using Prefab.Platform;

namespace Prefab.App.Shell;

/// <summary>
/// Carries out what the shell asked for.
///
/// This decides order and nothing else. It asks <see cref="IShellActions"/> to do each thing,
/// so the decisions can be exercised without a window or Explorer handing over an argument.
/// </summary>
public static class ShellDispatcher
{
    /// <summary>Carries out one request. Unknown arguments are logged and otherwise ignored, so an argument written by a newer version of Prefab still lets this one start.</summary>
    public static async Task HandleAsync(ShellRequest request, IShellActions actions)
    {
        // Each case awaits its action before returning, so a caller handling several requests runs
        // them one after another.
        switch (request)
        {
            case ShellRequest.StartInBackground:
                // Nothing to do.
                break;

            case ShellRequest.OpenApp:
                actions.BringToFront();
                break;

            case ShellRequest.DeployTemplate deploy:
                PrefabLog.Write($"Asked to deploy {deploy.TemplateId} into {deploy.TargetPath ?? "a folder to be chosen"}");
                // A shell deploy always prompts and carries no preset values or request id. A null
                // target path leaves the folder to be chosen.
                await actions.DeployAsync(deploy.TemplateId, deploy.TargetPath, true, null, null);
                break;

            case ShellRequest.FollowLink link:
                PrefabLog.Write($"Followed {link.Link}");
                // A link carries its own prompt flag, values and request id through unchanged.
                await actions.DeployAsync(link.Link.TemplateId, link.Link.TargetPath, link.Link.Prompt,
                    link.Link.Values, link.Link.RequestId);
                break;

            case ShellRequest.OpenPath open:
                PrefabLog.Write($"Asked to open {open.Path}");
                await actions.OpenPathAsync(open.Path);
                break;

            case ShellRequest.Register or ShellRequest.Unregister:
                // Handled before the window opens. CLI mode registers or removes itself and
                // exits, so neither of these can arrive as an argument to a running window.
                break;

            case ShellRequest.Unrecognised unrecognised:
                // Ignored rather than rejected: a newer version may pass arguments this one
                // does not know. A failed startup is worse than an empty one.
                PrefabLog.Write($"Ignoring an argument nothing recognises: {unrecognised.Text}");
                break;
        }
    }
}
