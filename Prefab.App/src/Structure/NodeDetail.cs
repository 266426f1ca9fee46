using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Office;
using Prefab.Core.Files;

namespace Prefab.App.Structure;

/// <summary>
/// What the Details pane offers a node of a given kind — a policy, not a widget.
///
/// What is shown is decided here, and the pane merely renders the decision, so the rule is
/// testable without driving a card.
/// </summary>
public static class NodeDetail
{
    // A prototype with no document of its own — Handles is the only member used.
    private static readonly OfficeDocument Office = new("");

    /// <summary>
    /// Which arrangement a selection of this size and shape takes.
    /// </summary>
    public static NodeDetailKind For(IReadOnlyCollection<TemplateNode> selection) =>
        selection.Count switch
        {
            0 => NodeDetailKind.None,
            > 1 => NodeDetailKind.Several,
            _ => For(selection.First())
        };

    /// <summary>
    /// Alias, reference and folder are decided by type before the name is looked at. A file that is
    /// editable, or that Office can build, counts as editable only without a file asset. Otherwise
    /// Office-handled names become OfficeFile, and everything else BinaryFile.
    /// </summary>
    public static NodeDetailKind For(TemplateNode node) =>
        node.NodeType switch
        {
            NodeType.Alias => NodeDetailKind.Alias,
            NodeType.TemplateReference => NodeDetailKind.TemplateReference,
            NodeType.Folder => NodeDetailKind.Folder,
            _ when (FileTypeRegistry.ForFileName(node.Name).IsEditable
                || OfficeDocumentBuilder.Builds(node.Name)) && !node.HasFileAsset
                => NodeDetailKind.EditableFile,
            _ when Office.Handles(node.Name) => NodeDetailKind.OfficeFile,
            _ => NodeDetailKind.BinaryFile
        };

    /// <summary>
    /// The keys a token may name: those the template defines plus those the engine supplies.
    /// </summary>
    public static ISet<string> DefinedKeys(Template template, IReadOnlyList<TemplateVariable> globals) =>
        template.Variables.Select(variable => variable.Key)
            .Concat(globals.Select(global => global.Key))
            .Concat(BuiltInVariables.Keys)
            .ToHashSet(StringComparer.Ordinal);
}
