using Prefab.Core.Deploy;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Assets;

/// <summary>
/// Knows whether a file's source is someone else's computer or a network
/// drive.
/// </summary>
public static class NetworkSources
{
    /// <summary>
    /// The network location the file's original sits on, or null when it
    /// has no source on this machine or that source is not on the network.
    /// </summary>
    public static string? NetworkSource(this TemplateNode node, Func<string, bool>? isNetworkDrive = null)
    {
        // Only a source on this machine can be a network drive or share; anything else yields no
        // location.
        var source = FileSources.SourceOnThisMachine(node);
        return source is null ? null : AliasItems.NetworkLocationOf(source, isNetworkDrive);
    }

    /// <summary>
    /// A warning for each file in any of the given templates whose original
    /// is on a network drive or another person's computer.
    /// </summary>
    /// <remarks>
    /// The file is already in the template, so nothing is withheld: she can
    /// read what was stored. The warning is what keeps that from being a
    /// silent step.
    /// </remarks>
    public static IEnumerable<PrefabReport> Warnings(IEnumerable<Template> templates, Func<string, bool>? isNetworkDrive = null)
    {
        foreach (var template in templates)
        {
            foreach (var node in Walk(template.RootNodes))
            {
                var network = NetworkSource(node, isNetworkDrive);
                if (network is null)
                {
                    continue;
                }

                // A location ending in a colon is treated as a drive letter, such as "Z:";
                // anything else is named as another computer.
                var where = network.EndsWith(':') ? "the network drive " + network : $"another computer, '{network}'";
                yield return new(ReportKind.Warning,
                    $"'{node.Name}' in '{template.Name}' was brought in from {node.FileSourcePath}, " +
                    "which is on " + where + ". Nothing contacts it unless you choose Update Files from " +
                    "Source for this template, which reads the file from there again. If you do not know " +
                    "where the template came from, do not choose it.");
            }
        }
    }

    /// <summary>
    /// Depth first, each parent before its children, so warnings follow the order of the tree.
    /// </summary>
    private static IEnumerable<TemplateNode> Walk(IEnumerable<TemplateNode> nodes)
    {
        foreach (var node in nodes)
        {
            yield return node;
            foreach (var child in Walk(node.Children))
            {
                yield return child;
            }
        }
    }
}
