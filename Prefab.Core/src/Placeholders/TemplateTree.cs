using System.Buffers;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Core.Placeholders;

/// <summary>
/// Pure tree helpers: every change returns a new node list built from shallow copies, so the lists
/// and nodes passed in are never altered.
/// </summary>
public static class TemplateTree
{
    /// <summary>
    /// Every template id referenced anywhere in this tree, through
    /// <see cref="TemplateNode.ReferencedTemplateId"/>.
    /// </summary>
    public static ISet<Guid> ReferencedTemplateIds(IEnumerable<TemplateNode> nodes)
    {
        HashSet<Guid> ids = [];
        Collect(nodes);
        return ids;

        void Collect(IEnumerable<TemplateNode> current)
        {
            foreach (TemplateNode node in current)
            {
                // A node can both reference a template and have children of its own, so the walk
                // goes on below it either way.
                if (node.ReferencedTemplateId is { } id) ids.Add(id);
                Collect(node.Children);
            }
        }
    }

    /// <summary>
    /// The placeholders this tree actually uses: every <c>{{key}}</c> in a
    /// node's name, file content, or folder-tag name. Case-sensitive.
    ///
    /// <paramref name="keysInAsset"/> supplies the keys inside an asset's
    /// bytes; each is normalised before it counts. Leave it null where
    /// assets cannot be read.
    ///
    /// Tags count because deploy substitutes them too.
    /// </summary>
    public static ISet<string> UsedPlaceholderKeys(
        IEnumerable<TemplateNode> nodes,
        Func<string, IEnumerable<string>>? keysInAsset = null)
    {
        HashSet<string> found = new(StringComparer.Ordinal);
        Collect(nodes);
        return found;

        void Collect(IEnumerable<TemplateNode> current)
        {
            foreach (TemplateNode node in current)
            {
                foreach (string key in PlaceholderPattern.KeysIn(node.Name)) found.Add(key);
                foreach (string key in PlaceholderPattern.KeysIn(node.FileContent)) found.Add(key);

                if (keysInAsset is not null)
                {
                    string? assetId = node.FileAssetId;
                    // Null and empty asset ids are skipped, so the callback only ever sees a
                    // non-empty id.
                    if (assetId is { Length: > 0 })
                    {
                        foreach (string key in keysInAsset(assetId))
                            found.Add(PlaceholderPattern.NormalisedKey(key));
                    }
                }

                foreach (FolderTag tag in node.EffectiveTags)
                {
                    foreach (string key in PlaceholderPattern.KeysIn(tag.Name)) found.Add(key);
                }

                Collect(node.Children);
            }
        }
    }

    /// <summary>
    /// The placeholders this template and everything it references use:
    /// the tree's own plus those of every template reachable through
    /// <see cref="TemplateNode.ReferencedTemplateId"/>.
    ///
    /// <paramref name="provider"/> resolves a template id to its template,
    /// or null when missing; a template already visited contributes nothing,
    /// which guards a reference cycle.
    /// </summary>
    public static ISet<string> UsedPlaceholderKeys(
        Template template,
        Func<Guid, Template?> provider,
        Func<string, IEnumerable<string>>? keysInAsset = null)
        => UsedPlaceholderKeys(template, provider, keysInAsset, new HashSet<Guid>());

    private static ISet<string> UsedPlaceholderKeys(
        Template template,
        Func<Guid, Template?> provider,
        Func<string, IEnumerable<string>>? keysInAsset,
        HashSet<Guid> visited)
    {
        // Each branch of the recursion shares one visited set, so a template reached twice through
        // different paths counts only once, and a cycle ends on its second visit.
        if (!visited.Add(template.Id)) return new HashSet<string>(StringComparer.Ordinal);

        // The set from the node walk is the one returned, so keys from referenced templates are
        // merged into it.
        ISet<string> used = UsedPlaceholderKeys(template.RootNodes, keysInAsset);
        foreach (Guid id in ReferencedTemplateIds(template.RootNodes))
        {
            if (provider(id) is { } referenced)
                used.UnionWith(UsedPlaceholderKeys(referenced, provider, keysInAsset, visited));
        }
        return used;
    }

    /// <summary>
    /// The variables this template and everything it references declare,
    /// in declaration order. A declared variable is one entry per key
    /// across the whole chain: when the root and an object both declare
    /// <c>{{name}}</c>, the root's row answers both.
    ///
    /// <paramref name="provider"/> resolves a referenced template id to
    /// its template, or null when missing; a template already visited
    /// contributes nothing, which guards a reference cycle.
    /// </summary>
    public static IReadOnlyList<TemplateVariable> AllVariables(
        Template template, Func<Guid, Template?> provider)
        => AllVariables(template, provider, new HashSet<Guid>());

    private static List<TemplateVariable> AllVariables(
        Template template,
        Func<Guid, Template?> provider,
        HashSet<Guid> visited)
    {
        // A reference cycle contributes nothing twice.
        if (!visited.Add(template.Id)) return [];

        // The template's own variables come first and keep their order; referenced templates only
        // append keys not seen yet, so the root's declaration wins.
        List<TemplateVariable> variables = [.. template.Variables];
        HashSet<string> known = new(
            variables.Select(variable => variable.Key), StringComparer.Ordinal);

        foreach (Guid id in ReferencedTemplateIds(template.RootNodes))
        {
            if (provider(id) is not { } referenced) continue;

            foreach (TemplateVariable variable in AllVariables(referenced, provider, visited))
            {
                // Keys are compared ordinally and as written here, without normalising, unlike the
                // globals check in PromptVariables.
                if (known.Add(variable.Key)) variables.Add(variable);
            }
        }
        return variables;
    }

    /// <summary>
    /// The placeholders a deploy of this template prompts for: every
    /// variable the template chain declares (see <see cref="AllVariables"/>),
    /// plus each of <paramref name="globals"/> the tree uses but nothing
    /// declared, built-in variables left out.
    /// </summary>
    public static IReadOnlyList<TemplateVariable> PromptVariables(
        Template template,
        Func<Guid, Template?> provider,
        IReadOnlyList<TemplateVariable> globals,
        Func<string, IEnumerable<string>>? keysInAsset = null)
    {
        List<TemplateVariable> all = [.. AllVariables(template, provider)];

        // With no globals the used-key walk is skipped entirely, since it could add nothing.
        if (globals.Count > 0)
        {
            // Declared keys are normalised so a global in a variant spelling of a declared key is
            // not prompted a second time.
            HashSet<string> declared = new(
                all.Select(variable => PlaceholderPattern.NormalisedKey(variable.Key)),
                StringComparer.Ordinal);
            ISet<string> used = UsedPlaceholderKeys(template, provider, keysInAsset);

            foreach (TemplateVariable variable in globals)
            {
                string key = PlaceholderPattern.NormalisedKey(variable.Key);
                // A global is added only when the tree really uses it and nothing in the chain
                // declares it; each global appears at most once provided the globals list has no
                // duplicate keys.
                if (used.Contains(key) && !declared.Contains(key))
                    all.Add(variable);
            }
        }

        List<TemplateVariable> prompted = [];
        // Built-ins are filtered after globals join, so a built-in is dropped whether it was
        // declared or global.
        prompted.AddRange(all.Where(variable => !BuiltInVariables.IsBuiltIn(variable.Key)));
        return prompted;
    }

    /// <summary>
    /// Depth-first and pre-order: a node is checked before its children, and the first match in
    /// list order is returned.
    /// </summary>
    public static TemplateNode? Find(Guid nodeId, IReadOnlyList<TemplateNode> nodes)
    {
        foreach (TemplateNode node in nodes)
        {
            if (node.Id == nodeId) return node;

            TemplateNode? found = Find(nodeId, node.Children);
            if (found is not null) return found;
        }
        return null;
    }

    /// <summary>The direct parent of <paramref name="nodeId"/>, or null at the root.</summary>
    public static Guid? ParentId(
        Guid nodeId, IReadOnlyList<TemplateNode> nodes, Guid? current = null)
    {
        foreach (TemplateNode node in nodes)
        {
            // current is null at the top level, so a root node yields null, the same result as a
            // node that is missing.
            if (node.Id == nodeId) return current;

            // The pattern only matches a non-null result, so a deeper root-level hit cannot be
            // mistaken for "found at the root".
            if (ParentId(nodeId, node.Children, node.Id) is { } found)
                return found;
        }
        return null;
    }

    /// <summary>Nodes that nest alongside <paramref name="nodeId"/>, itself included.</summary>
    public static IReadOnlyList<TemplateNode> Siblings(
        Guid nodeId, IReadOnlyList<TemplateNode> nodes)
        => ParentId(nodeId, nodes) is { } parent
            ? Find(parent, nodes)?.Children ?? []
            : nodes;

    /// <summary>
    /// The node itself is not its own descendant; callers compare that id separately.
    /// </summary>
    public static bool IsDescendant(Guid candidateId, TemplateNode node)
    {
        foreach (TemplateNode child in node.Children)
        {
            if (child.Id == candidateId || IsDescendant(candidateId, child)) return true;
        }
        return false;
    }

    /// <summary>
    /// Every id within the tree rooted at <paramref name="nodeId"/>,
    /// itself included — the set a reference picker must exclude.
    /// </summary>
    public static ISet<Guid> SubtreeIds(Guid nodeId, IReadOnlyList<TemplateNode> nodes)
    {
        TemplateNode? root = Find(nodeId, nodes);
        // A missing node yields an empty set rather than null, so callers can exclude from it
        // without checking.
        if (root is null) return new HashSet<Guid>();

        HashSet<Guid> ids = [root.Id];
        Collect(root.Children);
        return ids;

        void Collect(IReadOnlyList<TemplateNode> children)
        {
            foreach (TemplateNode child in children)
            {
                ids.Add(child.Id);
                Collect(child.Children);
            }
        }
    }

    /// <summary>
    /// Counts every node at every depth: two roots with three children in total gives 5.
    /// </summary>
    public static int Count(IReadOnlyList<TemplateNode> nodes)
        => nodes.Sum(node => 1 + Count(node.Children));

    /// <summary>
    /// Every template id reachable through <see cref="TemplateNode.ReferencedTemplateId"/>
    /// references from <paramref name="templateId"/>, itself included.
    /// <paramref name="provider"/> resolves an id to its template; an id it
    /// cannot resolve yields no children. <paramref name="visited"/>
    /// accumulates the result and stops a template from being expanded twice.
    /// </summary>
    public static ISet<Guid> ReachableTemplateIds(
        Guid templateId,
        Func<Guid, Template?> provider,
        ISet<Guid>? visited = null)
    {
        ISet<Guid> seen = visited ?? new HashSet<Guid>();
        // A template already in the set is returned at once; this guards cycles and also skips
        // repeated work on shared references.
        if (!seen.Add(templateId)) return seen;  // cycle guard

        Template? template = provider(templateId);
        // The id stays in the result even when it cannot be resolved; only its expansion is
        // skipped.
        if (template is null) return seen;

        foreach (Guid id in ReferencedTemplateIds(template.RootNodes))
            ReachableTemplateIds(id, provider, seen);

        return seen;
    }

    /// <summary>
    /// Whether referencing <paramref name="referencedId"/> from
    /// <paramref name="hostId"/> would close a loop: the host is the
    /// referenced template itself, or already reachable from it.
    /// </summary>
    public static bool WouldCreateCycle(
        Guid referencedId, Guid hostId, Func<Guid, Template?> provider)
        => referencedId == hostId
            || ReachableTemplateIds(referencedId, provider).Contains(hostId);

    /// <summary>
    /// The tree with <paramref name="nodeId"/> detached and nested under
    /// <paramref name="newParentId"/> (the root when null), appended
    /// after that parent's existing children. Null when the node is
    /// missing, when the target is the node itself, one of its
    /// descendants, or not a folder, and when nothing would change.
    /// </summary>
    public static IReadOnlyList<TemplateNode>? Move(
        Guid nodeId, Guid? newParentId, IReadOnlyList<TemplateNode> nodes)
    {
        TemplateNode? node = Find(nodeId, nodes);
        if (node is null) return null;

        if (newParentId is { } parentId)
        {
            // Nesting a node under itself or under its own subtree would detach that subtree along
            // with it, so such a move is refused.
            if (parentId == nodeId || IsDescendant(parentId, node)) return null;

            // Only a folder can hold children; a file elsewhere in the
            // tree is simply not a target.
            if ((Find(parentId, nodes)?.NodeType ?? NodeType.File) is not NodeType.Folder)
                return null;
        }

        // The node already nests where asked — appending would silently
        // reorder the user's children.
        if (ParentId(nodeId, nodes) == newParentId) return null;

        // Detach first, so the node is not present in two places once it is appended under the new
        // parent.
        List<TemplateNode> detached = [.. Removing(nodeId, nodes)];

        // At the root the node goes last; under a parent the move counts
        // only when that parent was found.
        if (newParentId is not { } newParent) { detached.Add(node); return detached; }

        bool inserted = false;
        detached = [.. Inserting(node, newParent, detached, ref inserted)];
        // inserted stays false if the parent vanished with the removal; returning null there
        // avoids dropping the node.
        return inserted ? detached : null;
    }

    public static IReadOnlyList<TemplateNode> Removing(Guid nodeId, IReadOnlyList<TemplateNode> nodes)
    {
        List<TemplateNode> result = [];
        result.AddRange(nodes
            .Where(node => node.Id != nodeId)
            .Select(node => With(node, Removing(nodeId, node.Children))));
        return result;
    }

    public static IReadOnlyList<TemplateNode> Inserting(
        TemplateNode node, Guid parentId, IReadOnlyList<TemplateNode> nodes)
    {
        bool inserted = false;
        return Inserting(node, parentId, nodes, ref inserted);
    }

    private static IReadOnlyList<TemplateNode> Inserting(
        TemplateNode node, Guid parentId, IReadOnlyList<TemplateNode> nodes, ref bool inserted)
    {
        List<TemplateNode> result = new(nodes.Count);
        foreach (TemplateNode current in nodes)
        {
            if (current.Id == parentId)
            {
                inserted = true;
                // The node is appended last; if the parent id appears more than once, each
                // occurrence receives it.
                result.Add(With(current, [.. current.Children, node]));
            }
            else
            {
                // Recursion continues even after a match, so every branch is rebuilt; this keeps
                // sharing away from the input.
                result.Add(With(current, Inserting(node, parentId, current.Children, ref inserted)));
            }
        }
        return result;
    }

    /// <summary>
    /// The tree with the node that carries <paramref name="node"/>'s id
    /// replaced by <paramref name="node"/>, wherever it sits.
    /// </summary>
    public static IReadOnlyList<TemplateNode> Replacing(
        TemplateNode node, IReadOnlyList<TemplateNode> nodes)
    {
        List<TemplateNode> result = [];
        result.AddRange(nodes.Select(existing =>
            existing.Id == node.Id
                ? node
                : With(existing, Replacing(node, existing.Children))));
        return result;
    }

    /// <summary>
    /// A structural copy of <paramref name="node"/> under a brand-new
    /// id. Children copy recursively so the whole subtree comes along.
    /// </summary>
    public static TemplateNode Copy(TemplateNode node)
    {
        TemplateNode copy = With(node, [.. node.Children.Select(Copy)]);
        // Only the top node gets a new id here; its descendants get theirs from the recursive Copy
        // calls, so no id from the source subtree is reused.
        copy.Id = Guid.NewGuid();
        return copy;
    }

    private static TemplateNode With(TemplateNode node, IReadOnlyList<TemplateNode> children)
    {
        TemplateNode copy = node.ShallowCopy();
        // A fresh list, so adding to the copy's children never affects the source node.
        copy.Children = [.. children];
        return copy;
    }

    /// <summary>
    /// What a deploy hands <see cref="PlaceholderSubstitutor.Substitute"/>:
    /// the placeholder values — defaults first, then the user's entries
    /// overriding any variable they answered — and the required variables
    /// still without a value.
    /// <para>
    /// <paramref name="sent"/> is what the user sent from the prompt form
    /// and may be empty or partial; its keys override any default. Keys
    /// fold by <see cref="PlaceholderPattern.NormalisedKey"/>, so a sent key
    /// in a variant spelling lands on the variable it names, kept under the
    /// spelling seen first.
    /// </para>
    /// </summary>
    public static DeployStart StartingValues(
        Template template,
        IReadOnlyDictionary<string, string> sent,
        Func<Guid, Template?> provider,
        IReadOnlyList<TemplateVariable> globals,
        IVariableResolver resolver)
    {
        IReadOnlyList<TemplateVariable> variables =
            resolver.PromptVariables(template, provider, globals);

        Dictionary<string, string> values = new(StringComparer.Ordinal);
        Dictionary<string, string> spelled = new(StringComparer.Ordinal);
        void Answer(string key, string value)
        {
            // One slot per variable — a sent key folds onto a declared
            // default instead of adding a second dictionary key.
            string normalised = PlaceholderPattern.NormalisedKey(key);
            // The first spelling seen for a key is kept: declared variables are answered first, so
            // their spelling wins over a variant spelling the user sent.
            if (!spelled.TryGetValue(normalised, out string? canonical))
                spelled[normalised] = canonical = key;
            values[canonical] = value;
        }

        foreach (TemplateVariable variable in variables)
            Answer(variable.Key, resolver.ResolvedDefault(variable));
        // Sent values run after defaults so they overwrite them; sent keys not declared anywhere
        // are still kept in values.
        foreach ((string key, string value) in sent) Answer(key, value);

        // The keys a condition hides, judged against the values with date
        // defaults resolved.
        IReadOnlyList<TemplateVariable> rules =
            PlaceholderRules.VariablesFor(template, provider, globals);
        // Hidden keys are judged against a view with date defaults resolved, but the values
        // returned are the ones collected above.
        ISet<string> hidden = PlaceholderConditions.HiddenKeys(
            resolver.ResolvingDateDefaults(values, rules), rules);

        // Required variables that are neither hidden nor answered.
        List<TemplateVariable> unanswered = [];
        // Hidden required variables are left out, so a condition can waive a requirement.
        unanswered.AddRange(variables.Where(variable =>
            variable.IsRequired
            && !PlaceholderConditions.IsHidden(variable, hidden)
            && !PlaceholderRules.IsAnswered(variable, values)));

        return new DeployStart(values, unanswered);
    }
}

/// <summary>
/// The result of deploy start-up value derivation: the values to substitute
/// and the required variables still unanswered.
/// </summary>
public sealed record DeployStart(
    IReadOnlyDictionary<string, string> Values,
    IReadOnlyList<TemplateVariable> Unanswered)
{
    /// <summary>
    /// The refusal naming what a prompt-less deploy left blank, or null
    /// when nothing is unanswered.
    /// </summary>
    public string? Refusal => Unanswered.Count > 0
        ? $"Nothing was supplied for {string.Join(", ", Unanswered.Select(variable => variable.Label))}, "
            + "and this deploy has no way to ask. Pass the values, or deploy with prompt=1."
        : null;
}
