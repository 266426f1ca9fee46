using System;
using System.Collections.Generic;
using System.Linq;
using Prefab.App.Automation;
using Prefab.Core.Models;

namespace Prefab.App.Structure
{
    /// <summary>
    /// What a node does — the actions attached to it — and what could be added.
    ///
    /// Everything in this file is static and only reads the template and the shared action library.
    /// </summary>
    public static class NodeActions
    {
        /// <summary>
        /// The actions attached to a node, in the order the template keeps them, each resolved
        /// against the template's own definitions and the shared ones.
        /// </summary>
        public static IReadOnlyList<ResolvedAttachment> For(System.Guid nodeId, Template template, IReadOnlyList<ActionDefinition> globals)
        {
            // Built as a fresh list so the caller never holds a live query over the template's
            // actions; an empty list when the node has none.
            var resolved = new List<ResolvedAttachment>();
            resolved.AddRange(template.NodeActions
                                 .Where(action => action.SourceNodeId == nodeId)
                                 .Select(action => ResolvedAttachment.For(action, template, globals)));
            return resolved;
        }

        /// <summary>
        /// What could be added to a node: the template's own definitions, and the shared ones the
        /// template does not already have — both narrowed by the search.
        /// </summary>
        public static (IReadOnlyList<ActionDefinition> OwnedByTemplate, IReadOnlyList<ActionDefinition> Shared)
            Offered(Template template, IReadOnlyList<ActionDefinition> globals, string search = "")
        {
            // The ids of every definition this template already has.
            var own = template.ActionDefinitions.Select(definition => definition.Id).ToHashSet();

            // Kept in the template's own order; the search narrows it but never reorders.
            var owned = new List<ActionDefinition>();
            owned.AddRange(template.ActionDefinitions.Where(definition => Matches(definition, search)));

            // The shared library, minus any definition this template already has.
            var shared = new List<ActionDefinition>();
            // A shared definition whose id the template already has is hidden even when the names
            // differ, so the id decides, not the name.
            shared.AddRange(globals.Where(global => !own.Contains(global.Id) && Matches(global, search)));

            return (owned, shared);
        }

        /// <summary>
        /// An empty search matches everything; any other search matches by name, ignoring case in
        /// the current culture, anywhere in the name.
        /// </summary>
        static bool Matches(ActionDefinition definition, string search) =>
            search.Length == 0 || definition.Name.Contains(search, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>What this kind of action is called.</summary>
        public static string DisplayName(ActionType type) => type switch
        {
            ActionType.RevealInFinderAction => "Show in Explorer",
            _ => type.Fingerprint,
        };

        /// <summary>Whether there is anything here to offer at all.</summary>
        public static bool HasAnythingToOffer(Template template, IReadOnlyList<ActionDefinition> globals) =>
            template.ActionDefinitions.Count > 0 || globals.Count > 0;

        /// <summary>
        /// What an action does, described from its kind and its settings rather than its stored
        /// name. Kinds not described here fall back to <see cref="ActionSummary.Name"/>.
        /// </summary>
        public static string Describe(ActionType type) => type switch
        {
            ActionType.TerminalCommandAction => "Runs a shell command",
            ActionType.OpenInAppAction action => "Opens in " + action.AppName,
            ActionType.RevealInFinderAction => "Shows in Explorer",
            ActionType.RenameFileAction action => action.Pattern.Length == 0 ? "Renames the file" : "Renames to " + action.Pattern,
            ActionType.ConvertImageAction action => "Re-encodes as " + action.To.DisplayName(),
            ActionType.MoveToSubfolderAction action => action.Name.Length == 0 ? "Moves it into a subfolder" : "Moves it into " + action.Name,
            ActionType.ApplyFinderTagAction action => action.Tag.Name.Length == 0 ? "Tags the file in Finder" : "Tags it " + action.Tag.Name,
            ActionType.SkipDuplicatesAction action => action.Policy == DuplicatePolicy.MoveToDuplicatesFolder ? "Moves duplicates aside" : "Deletes files it already has",
            ActionType.ResizeImageAction action => $"Caps the longest edge at {action.MaxDimension}px",
            ActionType.StripMetadataAction => "Removes EXIF, GPS and other metadata",
            ActionType.SortByKindAction => "Files it by what kind of file it is",
            _ => ActionSummary.Name(type),
        };

        /// <summary>
        /// What an action is called and what it does, said as one line — what a screen reader is given
        /// for a row. A disabled one says so.
        /// </summary>
        public static string Spoken(ActionDefinition definition) =>
            definition.Name + ", " + Describe(definition.ActionType)
            + (definition.Enabled ? string.Empty : ", off");
    }
}
