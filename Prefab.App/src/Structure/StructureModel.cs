using Prefab.App.Automation;
using Prefab.Core.Deploy;
using Prefab.Core.Files;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Office;

namespace Prefab.App.Structure;

/// <summary>
/// Everything the Structure page does to a template, free of every kind of control, so the
/// page is nothing but its presentation and all of this can be read without one.
/// </summary>
public sealed class StructureModel
{
    private readonly List<Step> _undo = [];
    private readonly List<Step> _redo = [];
    private readonly HashSet<Guid> _collapsed;
    private readonly HashSet<Guid> _selected = [];
    private readonly HashSet<Guid> _pillsShown = [];
    private string _search = string.Empty;
    private TreeOrder _order;

    public const int UndoDepth = 50;

    public StructureModel(Template template)
    {
        Template = template;

        // Open where the user left off, which for someone reopening a saved structure is most
        // of the time a mostly-closed tree. A starter never writes its state back.
        _collapsed = Closed(template.RootNodes);

        // The action a watching pill belongs to has to be resolved against the same global
        // library the deployment runs, so the page sets this rather than the model taking one
        // of its own.
        GlobalActions = () => [];
        // Used for alias warnings only; tests replace it so no filesystem is read.
        PathExists = path => File.Exists(path) || Directory.Exists(path);

        Clipboard = [];
    }

    /// <summary>
    /// The actions the user has saved for reuse, which this template may attach besides its own.
    /// </summary>
    public Func<IReadOnlyList<ActionDefinition>> GlobalActions { get; set; }

    /// <summary>
    /// Reads any template by id, which is the only way a template refers to another. Null when
    /// this page has nothing to read from, which is how tests use it.
    /// </summary>
    public Func<Guid, Template> Templates { get; set; }

    /// <summary>
    /// Whether a path can be reached, so the page can say an alias target is unreachable.
    /// Injected because reading this straight off the filesystem would put the whole
    /// decision out of a test's reach.
    /// </summary>
    public Func<string, bool> PathExists { get; set; }

    /// <summary>The folders whose <see cref="TemplateNode.IsExpanded"/> says they are shut.</summary>
    private static HashSet<Guid> Closed(IReadOnlyList<TemplateNode> nodes)
    {
        var closed = new HashSet<Guid>();

        void Walk(IReadOnlyList<TemplateNode> level)
        {
            foreach (var node in level)
            {
                if (node.NodeType == NodeType.Folder && !node.IsExpanded) closed.Add(node.Id);
                Walk(node.Children);
            }
        }

        Walk(nodes);
        return closed;
    }

    public Template Template { get; }

    public event EventHandler Changed;

    /// <summary>
    /// Raised for every change the user made to the template, including which folders were
    /// opened, so the owner can save it. Selecting, searching and ordering do not raise it.
    /// </summary>
    public event EventHandler Edited;

    public IReadOnlyList<TemplateNode> Nodes => Template.RootNodes;

    public string Search
    {
        get => _search;
        set
        {
            if (_search == value) return;
            _search = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// How the children of one folder are sorted. A choice about viewing and nothing more, so
    /// it stays here rather than in the template: two people can order the same template two
    /// different ways, and neither of them has changed it.
    /// </summary>
    public TreeOrder Order
    {
        get => _order;
        set
        {
            if (_order == value) return;
            _order = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>What the strip above the tree reads, from the whole template and not the filter.</summary>
    public TemplateCounts Counts
    {
        get
        {
            var folders = 0;
            var files = 0;

            void Walk(IReadOnlyList<TemplateNode> nodes)
            {
                foreach (var node in nodes)
                {
                    if (node.NodeType == NodeType.Folder) folders++; else files++;
                    Walk(node.Children);
                }
            }

            Walk(Nodes);

            return new(folders, files, Template.Variables.Count,
                Template.ActionDefinitions.Count + Template.NodeActions.Count(action => !action.ActionDefinitionId.HasValue));
        }
    }

    // -- Selection --

    /// <summary>The selected rows, in no particular order. Reordering reads tree order explicitly.</summary>
    public IReadOnlySet<Guid> Selection => _selected;

    /// <summary>The row the panel is editing, whose fields and properties it shows.</summary>
    public TemplateNode SelectedNode => _selected.Count == 1
        ? TemplateTree.Find(_selected.First(), Nodes)
        : null;

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    /// <summary>What a paste would land, or what the last copy cut holds.</summary>
    public IReadOnlyList<TemplateNode> Clipboard { get; private set; }
    public bool CanPaste => Clipboard.Count > 0;

    /// <summary>How wide the cards are: the widest name decides it, within fixed bounds, and
    /// nothing reflows to meet it.</summary>
    public double CardWidth()
    {
        var longest = 0;

        void Measure(IReadOnlyList<TemplateNode> nodes)
        {
            foreach (var node in nodes)
            {
                longest = Math.Max(longest, node.Name.Length);
                Measure(node.Children);
            }
        }

        Measure(Nodes);

        // Grows 7.5 per character on a base of 150, held between 240 and 360: a 20-character name
        // gives 300, while 12 or fewer gives 240 and 28 or more gives 360.
        return Math.Clamp(longest * 7.5 + 150d, 240d, 360d);
    }

    /// <summary>The definition an attachment points at, in this template's own library or a
    /// global one, or null for an inline name the user has not saved for reuse.</summary>
    private ActionDefinition Definition(NodeAction action, IReadOnlyList<ActionDefinition> globals)
    {
        if (action.ActionDefinitionId is not { } id) return null;

        // This template's own library is checked before the global one, so a shared id resolves to
        // the local definition.
        return Template.ActionDefinitions.FirstOrDefault(candidate => candidate.Id == id)
            ?? globals.FirstOrDefault(candidate => candidate.Id == id);
    }

    private IReadOnlyList<ActionPill> PillsFor(Guid nodeId, IReadOnlyList<ActionDefinition> globals, IReadOnlyList<ActionDefinition> listed)
    {
        var attached = Template.NodeActions.Where(action => action.SourceNodeId == nodeId).ToList();
        if (attached.Count == 0) return [];

        // Deploy order is fixed, and a pill shows its position within the thing that decides it:
        // what runs when the template is deployed and what fires when a watched file appears are
        // two different lists, each numbered from 1.
        var ordered = TemplateDeployer.RunOrder(attached, listed);
        var deploy = ordered.Where(action => !IsWatching(action, globals)).ToList();
        var watching = ordered.Where(action => IsWatching(action, globals)).ToList();

        return [
            .. deploy.Select((action, index) => Pill(action, globals, watching: false, step: index + 1, count: deploy.Count)),
            .. watching.Select((action, index) => Pill(action, globals, watching: true, step: index + 1, count: watching.Count))
        ];
    }

    /// <summary>Whether an attachment is one of the actions watching a folder, which is what puts
    /// its pill out of what deploying the template runs. An attachment with no definition found
    /// still has its kind, and that kind is what says whether it watches files.</summary>
    private bool IsWatching(NodeAction action, IReadOnlyList<ActionDefinition> globals)
    {
        var definition = Definition(action, globals);

        // Without a definition, the attachment's own kind decides; with one, the definition's
        // trigger does, even if the attachment's kind says otherwise.
        return definition is null ? action.ActionType.ActsOnFiles : definition.Trigger.IsWatching;
    }

    private ActionPill Pill(NodeAction action, IReadOnlyList<ActionDefinition> globals, bool watching, int step, int count)
    {
        var definition = Definition(action, globals);
        var kind = definition?.ActionType ?? action.ActionType;

        return new(
            action.Id,
            definition?.Name ?? ActionSummary.Name(kind),
            ActionGlyph.For(kind),
            IsLinked: definition is not null,
            IsEnabled: definition?.Enabled ?? action.Enabled,
            IsWatching: watching,
            Step: step,
            StepCount: count);
    }

    /// <summary>What an embed's row reads, naming what it builds: deploying the embed builds that
    /// template's own tree inside itself. Null when there is no reader wired up, which is how
    /// tests use this page.</summary>
    private string DetailFor(TemplateNode node)
    {
        if (node.NodeType != NodeType.TemplateReference) return null;

        // Returns null when the embed has no target id, when no reader is set, or when the reader
        // finds nothing.
        if (node.ReferencedTemplateId is not { } id || Templates?.Invoke(id) is not { } template) return null;

        return "builds " + template.Name + " · " + FlatNode.Items(TemplateTree.Count(template.RootNodes));
    }

    /// <summary>What is wrong with this row, said where it is wrong rather than in a dialog on the
    /// way out. Null when nothing needs saying.
    ///
    /// Checked against the tree as it stands, and deliberately not written anywhere, so that
    /// opening a template never changes what it holds.</summary>
    private string WarningFor(TemplateNode node)
    {
        switch (node.NodeType)
        {
            case NodeType.Alias:

                // An unchosen alias fails when it is deployed, once the template is already
                // being applied; this says it before anything is applied.
                if (AliasItems.HasNoAliasTarget(node)) return "Nothing chosen for this alias, so the template can't be created until something is";
                if (AliasItems.IsMacAlias(node)) return "This alias was chosen on a Mac, so it is skipped on Windows. Choose a folder or file here to make it a shortcut.";

                // Only a local target that cannot be found is reported; a network location is
                // never checked here, and the alias is still made.
                if (AliasItems.NetworkLocation(node, null) is null && node.AliasTargetPath is { } target && !PathExists(target))
                {
                    return $"{node.Name} isn't reachable right now. The alias is still made.";
                }

                return null;

            // With no reader, a missing embed is not reported, since there is nothing to look it
            // up in.
            case NodeType.TemplateReference when Templates is not null && node.ReferencedTemplateId is { } id && Templates(id) is null:

                return "The template this embeds has been deleted";

            case NodeType.File when node.WillDeployEmpty:

                // A type that is edited as text or built as an Office document starts from its
                // name, so an empty one is expected and not reported.
                if (FileTypeRegistry.ForFileName(node.Name).IsEditable || OfficeDocumentBuilder.Builds(node.Name)) return null;

                return "Nothing is attached, so this is created as an empty file";

            default:
                return null;
        }
    }

    /// <summary>Every row that should be on screen now: filtered, and descending only into the
    /// folders that are open, unless a search is running and must look everywhere.</summary>
    public IReadOnlyList<FlatNode> Rows()
    {
        var rows = new List<FlatNode>();
        var width = CardWidth();
        var globals = GlobalActions();
        var listed = TemplateActionOrder.OrderedActions(Template, globals);

        // Whitespace alone is not a search, so typing spaces leaves the collapsed folders closed.
        var searching = _search.Trim().Length > 0;

        void Walk(IReadOnlyList<TemplateNode> nodes, int depth, Guid? parentId)
        {
            // A row is kept if it matches or anything below it does, so the folders on the way to
            // a match stay visible.
            var visible = Ordered(nodes).Where(node => Matches(node) || Contains(node)).ToList();

            for (var index = 0; index < visible.Count; index++)
            {
                var node = visible[index];

                // A search overrides collapsing: hiding a match inside a closed folder would
                // make the filter lie about what it found.
                var expanded = searching || IsExpanded(node.Id);
                var pills = PillsFor(node.Id, globals, listed);

                // HasChildren is set from the children themselves, even when the row is closed or
                // is not a folder.
                rows.Add(new(node, depth, expanded, node.Children.Count > 0)
                {
                    ParentId = parentId,
                    PositionInSet = index + 1,
                    SizeOfSet = visible.Count,

                    // Attached once, here, where the attachments are resolved, rather than again
                    // in the view: resolving the global library is something the view has no way
                    // to ask for, and two places resolving it would be two answers to one question.
                    Pills = pills,
                    PillsShown = pills.Count > 0 && _pillsShown.Contains(node.Id),
                    CardWidth = width,
                    Detail = DetailFor(node),
                    Warning = WarningFor(node)
                });

                // Only folders are walked into, so an entry of another kind never shows children
                // here even if it has some.
                if (expanded && node.NodeType == NodeType.Folder && node.Children.Count > 0)
                {
                    Walk(node.Children, depth + 1, node.Id);
                }
            }
        }

        Walk(Nodes, 0, default);
        return rows;
    }

    /// <summary>What the sort buttons choose between.
    ///
    /// This reorders what is shown and changes nothing on disk, at any depth: it is a view of
    /// the template and never a change to it. "By kind" means by the name extension, because
    /// that is what a kind is in a structure that holds no content.</summary>
    private IEnumerable<TemplateNode> Ordered(IReadOnlyList<TemplateNode> nodes)
    {
        var culture = StringComparer.CurrentCultureIgnoreCase;

        // Every order ends on a name comparison, so rows that tie on kind or extension still come
        // out in a stable order.
        return _order switch
        {
            // Files before everything else, and each half still sorted by name.
            TreeOrder.FilesFirst => nodes.OrderBy(node => node.NodeType == NodeType.File ? 0 : 1)
                .ThenBy(node => node.Name, culture),
            TreeOrder.NameAscending => nodes.OrderBy(node => node.Name, culture),
            TreeOrder.NameDescending => nodes.OrderByDescending(node => node.Name, culture),
            TreeOrder.ByKind => nodes.OrderBy(node => node.NodeType != NodeType.Folder ? 1 : 0)
                .ThenBy(node => node.NodeType == NodeType.Folder ? string.Empty
                    : Path.GetExtension(node.Name).TrimStart('.').ToLowerInvariant(),
                    StringComparer.Ordinal)
                .ThenBy(node => node.Name, culture),
            _ => nodes.OrderBy(node => node.NodeType != NodeType.Folder ? 1 : 0)
                .ThenBy(node => node.Name, culture)
        };
    }

    private bool Matches(TemplateNode node)
    {
        // One rule for what this filter matches, in one place.
        var term = _search.Trim();

        return string.IsNullOrEmpty(term) || node.Name.Contains(term, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>Whether anything below matches, so the path to a child the user is looking for
    /// stays open instead of hiding the child again behind folders the filter did not mean to open.</summary>
    private bool Contains(TemplateNode node)
    {
        return node.Children.Any(child => Matches(child) || Contains(child));
    }

    // -- Disclosure --

    /// <summary>Opens every folder and writes the answer down in the template.</summary>
    public void ExpandAll()
    {
        // Nothing is closed, so nothing is written or raised.
        if (_collapsed.Count == 0) return;
        _collapsed.Clear();
        Remember();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Opens or closes the folder and every folder under it, and writes the answer down.
    /// Every folder under the clicked one is given the clicked folder's new state.</summary>
    public void ToggleBranch(Guid nodeId)
    {
        if (TemplateTree.Find(nodeId, Nodes) is not { } folder) return;

        // The clicked folder's current state decides the new state of the whole branch, whatever
        // the folders below it were.
        var opening = !IsExpanded(nodeId);

        void Walk(TemplateNode node)
        {
            if (node.NodeType == NodeType.Folder)
            {
                if (opening) _collapsed.Remove(node.Id);
                else _collapsed.Add(node.Id);
            }

            foreach (var child in node.Children) Walk(child);
        }

        Walk(folder);
        Remember();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Writes the open folders down in the template, so reopening it restores the tree the
    /// user left and a starter is left exactly as it came. Only where something moved: this
    /// runs on every click, and a click on a folder that was already where it was is nothing.
    /// </summary>
    private void Remember()
    {
        // A starter's saved state is never written, so opening or closing its folders changes
        // nothing it holds.
        if (Template.StarterTemplateId is not null) return;

        var written = false;

        void Walk(IReadOnlyList<TemplateNode> level)
        {
            foreach (var node in level)
            {
                var expanded = !_collapsed.Contains(node.Id);

                if (node.NodeType == NodeType.Folder && node.IsExpanded != expanded)
                {
                    node.IsExpanded = expanded;
                    written = true;
                }

                Walk(node.Children);
            }
        }

        Walk(Nodes);

        // Only a change that was actually written raises Edited, so a click that leaves every
        // folder as it was does not ask for a save.
        if (written) Edited?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Closes every row that has children.</summary>
    public void CollapseAll()
    {
        void Collect(IReadOnlyList<TemplateNode> nodes)
        {
            foreach (var node in nodes)
            {
                // Any row with children is added, not only folders; Remember only writes folders
                // back.
                if (node.Children.Count > 0) _collapsed.Add(node.Id);
                Collect(node.Children);
            }
        }

        Collect(Nodes);
        Remember();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public bool IsExpanded(Guid nodeId) => !_collapsed.Contains(nodeId);

    /// <summary>The arrow's answer by name rather than by toggle, so pressing it twice and
    /// handing it a stale value converge on the click instead of undoing it.</summary>
    public void SetExpanded(Guid nodeId, bool expanded)
    {
        // Remove and Add report whether the set changed; when it did not, nothing is written or
        // raised.
        if (!(expanded ? _collapsed.Remove(nodeId) : _collapsed.Add(nodeId))) return;

        Remember();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Toggle(Guid nodeId) => SetExpanded(nodeId, !IsExpanded(nodeId));

    // -- Selection --

    public void Select(Guid nodeId, bool add = false)
    {
        // Choosing a row clears the chosen action, so the panel never edits both.
        SelectedAction = null;

        if (!add) _selected.Clear();
        _selected.Add(nodeId);

        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Deselect(Guid nodeId)
    {
        if (_selected.Remove(nodeId)) Changed?.Invoke(this, EventArgs.Empty);
    }

    public void ToggleSelection(Guid nodeId)
    {
        if (_selected.Contains(nodeId)) Deselect(nodeId);
        else Select(nodeId, add: true);
    }

    public void SelectAll()
    {
        void Walk(IReadOnlyList<TemplateNode> nodes)
        {
            foreach (var node in nodes)
            {
                _selected.Add(node.Id);
                Walk(node.Children);
            }
        }

        SelectedAction = null;

        _selected.Clear();
        Walk(Nodes);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The attachment the panel is editing, or null. A row and an action are never both.</summary>
    public Guid? SelectedAction { get; private set; }

    public NodeAction SelectedAttachment => SelectedAction is { } id
        ? Template.NodeActions.FirstOrDefault(action => action.Id == id)
        : null;

    public void SelectAction(Guid attachmentId)
    {
        if (SelectedAction == attachmentId) return;

        SelectedAction = attachmentId;
        // The reverse also holds: choosing an action clears every chosen row.
        _selected.Clear();
        Announce();
    }

    public void ClearSelection()
    {
        if (_selected.Count == 0 && SelectedAction is null) return;

        _selected.Clear();
        SelectedAction = null;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    // -- Actions as pills --

    public bool ArePillsShown(Guid nodeId) => _pillsShown.Contains(nodeId);

    public void TogglePills(Guid nodeId)
    {
        // Remove returns false when the row was not in the set, and the row is then added, so one
        // call flips it.
        if (!_pillsShown.Remove(nodeId)) _pillsShown.Add(nodeId);

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Moves one action a single place within its own list: what runs when the
    /// template is deployed, or what fires when a watched file appears.
    ///
    /// Within its own group, because the two are two ordered lists, one sequence each: swapping
    /// against whatever sits beside it in the combined one could put an action into the other
    /// group's place.</summary>
    public bool MovePill(Guid actionId, int offset)
    {
        if (Group(actionId) is not { } ids) return false;

        var position = ids.IndexOf(actionId);
        // An offset that would step past either end of the group does nothing, so the first pill
        // cannot move up and the last cannot move down.
        if (position + offset < 0 || position + offset >= ids.Count) return false;

        (ids[position], ids[position + offset]) = (ids[position + offset], ids[position]);
        ReorderPills(ids);

        return true;
    }

    /// <summary>Drops a dragged action's pill onto another of the same group. A watching pill
    /// dragged onto a deploy one does nothing at all: the two orders are two lists.</summary>
    public bool DropPill(Guid draggedId, Guid targetId)
    {
        // CanDropPill rejects dropping onto itself and onto a pill of the other group before
        // anything is changed.
        if (!CanDropPill(draggedId, targetId) || Group(draggedId) is not { } ids) return false;

        // The target's index is read before the dragged id is removed, so the dragged pill takes
        // the target's old place and the target shifts by one.
        var position = ids.IndexOf(targetId);
        ids.Remove(draggedId);
        ids.Insert(position, draggedId);

        ReorderPills(ids);
        return true;
    }

    /// <summary>Whether <see cref="DropPill"/> would re-file anything, asked the same way the
    /// view asks it: while a drag is still in flight, before the gesture is accepted.</summary>
    public bool CanDropPill(Guid draggedId, Guid targetId) => draggedId != targetId
        && Group(draggedId) is { } ids && ids.Contains(targetId);

    /// <summary>Orders what deploying this template runs, or what fires on a watched folder, from
    /// a sequence of the actions that run there: both its own and the global ones it borrowed.</summary>
    public void ReorderPills(IReadOnlyList<Guid> actionIds)
    {
        TemplateActionOrder.ReorderActions(Template, actionIds, GlobalActions());

        Announce();
    }

    /// <summary>The ids of the pills in the same group as this action, in their current order.
    /// Null when the action is already gone.</summary>
    private List<Guid> Group(Guid actionId)
    {
        if (Template.NodeActions.FirstOrDefault(action => action.Id == actionId) is not { } attached) return null;

        var globals = GlobalActions();
        var pills = PillsFor(attached.SourceNodeId, globals, TemplateActionOrder.OrderedActions(Template, globals));

        if (pills.FirstOrDefault(pill => pill.Id == actionId) is not { } moved) return null;

        // The list returned holds only pills on the same row and in the same group, which is what
        // MovePill and DropPill may reorder.
        return [.. pills.Where(pill => pill.IsWatching == moved.IsWatching).Select(pill => pill.Id)];
    }

    // -- Editing --

    /// <summary>Adds a folder, or a file with <paramref name="content"/> carried into it.
    /// Placed inside the selected row when it is a folder, beside it when it is not, at the
    /// top when nothing is selected.</summary>
    public TemplateNode Add(NodeType type, string name, string content = "")
    {
        var destination = DestinationForNew();

        var node = new TemplateNode
        {
            Id = Guid.NewGuid(),
            Name = UniqueName(name, Children(destination)),
            NodeType = type,
            Children = [],
            IsExpanded = true,

            // Only a file carries content, and only here: a folder or an embed must not grow
            // one because of where an add happened to be triggered from.
            FileContent = type == NodeType.File && content.Length > 0 ? content : null
        };

        var next = destination is not null
            ? TemplateTree.Inserting(node, destination.Value, Nodes)
            : Nodes.Append(node).ToList();

        Apply(next);

        // The folder that received the new row is opened, so the row is visible once it is
        // selected.
        if (destination is not null) SetExpanded(destination.Value, true);

        Select(node.Id);
        return node;
    }

    /// <summary>
    /// Puts copies of <paramref name="nodes"/> under a folder, as one undo step, and opens it.
    /// </summary>
    public void InsertUnder(Guid parentId, IReadOnlyList<TemplateNode> nodes)
    {
        if (nodes.Count == 0) return;

        // Advanced as it goes: copies of one row are named as siblings of each other, and
        // measuring all of them against the same untouched children would give them one name.
        var next = Nodes;

        foreach (var item in nodes)
        {
            var copy = item.ShallowCopy();
            // Looked up in next on each pass, so each copy sees the siblings added before it.
            copy.Name = UniqueName(item.Name, TemplateTree.Find(parentId, next)?.Children ?? []);

            next = TemplateTree.Inserting(copy, parentId, next);
        }

        Apply(next);
        SetExpanded(parentId, true);
    }

    /// <summary>
    /// Lands copies of <paramref name="nodes"/> where a new row would go, as one undo step,
    /// and selects the first of them.
    /// </summary>
    public void Land(IReadOnlyList<TemplateNode> nodes)
    {
        if (nodes.Count == 0) return;

        var destination = DestinationForNew();
        var next = Nodes;
        Guid? first = null;

        foreach (var item in nodes)
        {
            var copy = item.ShallowCopy();
            // Read from next for the same reason: earlier copies in this batch count as siblings.
            copy.Name = UniqueName(item.Name, ChildrenOf(destination, next));

            next = destination is { } id ? TemplateTree.Inserting(copy, id, next) : next.Append(copy).ToList();
            // Only the first copy is kept, so the selection ends on the first landed row.
            first ??= copy.Id;
        }

        Apply(next);
        if (destination is { } parent) SetExpanded(parent, true);

        if (first is { } landed) Select(landed);
    }

    /// <summary>An entry that points at <paramref name="targetPath"/> elsewhere on the disk,
    /// named after it so the list reads at a glance and the name is changeable like any other.</summary>
    public TemplateNode AddAlias(string targetPath)
    {
        var destination = DestinationForNew();

        // A root, a drive or a UNC share has nothing after its last separator.
        var leaf = Path.GetFileName(targetPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

        var node = new TemplateNode
        {
            Id = Guid.NewGuid(),
            Name = UniqueName(leaf.Length > 0 ? leaf : targetPath, Children(destination)),
            NodeType = NodeType.Alias,
            Children = [],
            IsExpanded = true
        };

        AliasItems.ChooseAliasTarget(node, targetPath);

        var next = destination is not null
            ? TemplateTree.Inserting(node, destination.Value, Nodes)
            : Nodes.Append(node).ToList();

        Apply(next);

        if (destination is not null) SetExpanded(destination.Value, true);

        Select(node.Id);
        return node;
    }

    /// <summary>Where a new row lands: inside the selected row when it is a folder, beside it
    /// when it is not, and at the top when nothing is selected.</summary>
    public Guid? DestinationForNew()
    {
        var selected = SelectedNode;
        // A non-folder selection lands beside it, in its parent; a null parent means the top
        // level.
        return selected is null ? null
            : selected.NodeType == NodeType.Folder ? selected.Id
            : TemplateTree.ParentId(selected.Id, Nodes);
    }

    /// <summary>The folder a dropped row or a new row will land inside, named, for the landing
    /// control and the add buttons. Null at the top level.</summary>
    public TemplateNode LandingFolder => DestinationForNew() is { } id ? TemplateTree.Find(id, Nodes) : null;

    /// <summary>What a drag and an add both read: "at the top level" or "into Reports".</summary>
    public string LandingDescription => LandingFolder is { } folder ? $"into {folder.Name}" : "at the top level";

    /// <summary>Where the add buttons say a new row will go.</summary>
    public string LandingHelp => LandingFolder is { } folder ? $"inside “{folder.Name}”" : "at the top level";

    /// <summary>Renames a row, or does nothing. Meant to be called only on an explicit commit,
    /// with what is in the field. Returns whether anything changed, so the panel knows to rebind.
    ///
    /// An empty or unchanged name changes nothing, so committing one is the same as not
    /// committing at all.</summary>
    public bool Rename(Guid nodeId, string name)
    {
        if (TemplateTree.Find(nodeId, Nodes) is not { } node) return false;

        var clean = name.Trim();
        // A name of only whitespace is not a name, so the rename is refused.
        if (clean.Length == 0) return false;

        // The row's own name does not count against it, so committing the same name in another
        // case is checked against its siblings only.
        var unique = UniqueName(clean, TemplateTree.Siblings(nodeId, Nodes), excluding: nodeId);
        // A result equal to the current name changes nothing, so no undo step is recorded.
        if (unique == node.Name) return false;

        var replacement = node.ShallowCopy();
        replacement.Name = unique;
        Apply(TemplateTree.Replacing(replacement, Nodes));
        return true;
    }

    /// <summary>Whether renaming this row to <paramref name="newName"/> would carry a different
    /// file type with it: a name extension is how the type is picked.
    ///
    /// Nothing is refused: someone renaming "report.txt" to "report.json" may well mean it.
    /// The message is the part that tells them.</summary>
    public string ExtensionWarning(Guid nodeId, string newName)
    {
        if (TemplateTree.Find(nodeId, Nodes) is not { NodeType: NodeType.File } node) return null;

        var was = Path.GetExtension(node.Name).TrimStart('.').ToLowerInvariant();
        var will = Path.GetExtension(newName.Trim()).TrimStart('.').ToLowerInvariant();
        // A name left with no extension is not warned about, nor is a change in case only, since
        // both sides are lowercased.
        if (was == will || will.Length == 0) return null;

        var before = FileTypeRegistry.ForFileName(node.Name);
        var after = FileTypeRegistry.ForFileName(newName.Trim());
        // Two extensions can resolve to the same type, and renaming between them is not reported.
        if (before.Identifier == after.Identifier) return null;

        if (node.HasFileAsset)
        {
            return $"The file attached to this entry is {Named(before)}. Renaming it to “.{will}” does not convert it: what gets created is still {Named(before)}, under the new name.";
        }

        // With no asset, a type that is built or edited as text starts its content from the
        // new name, so there is nothing to warn about.
        if (OfficeDocumentBuilder.Builds(newName.Trim()) || after.IsEditable) return null;

        return $"This entry holds text. Renaming it to “.{will}” does not turn it into {Named(after)}: what gets created is text, under the new name.";
    }

    /// <summary>A type's name, behind the article a sentence about it needs.</summary>
    private static string Named(FileTypeDefinition definition) =>
        (definition.DisplayName.FirstOrDefault() is 'a' or 'e' or 'i' or 'o' or 'u' or 'A' or 'E' or 'I' or 'O' or 'U' ? "an" : "a")
        + $" {definition.DisplayName}";

    /// <summary>Stores a row the panel changed, without disturbing the row's place.</summary>
    public void Replace(TemplateNode node)
    {
        Apply(TemplateTree.Replacing(node, Nodes));
    }

    /// <summary>
    /// Embeds <paramref name="referenced"/> as a link rather than a copy: the row holds only the
    /// referenced template's id, and deploying it produces what deploying that template would.
    /// </summary>
    public TemplateNode Embed(Template referenced)
    {
        var destination = DestinationForNew();

        var node = new TemplateNode
        {
            Id = Guid.NewGuid(),
            Name = UniqueName(referenced.Name, Children(destination)),
            NodeType = NodeType.TemplateReference,
            ReferencedTemplateId = referenced.Id,
            Children = [],
            IsExpanded = true
        };

        var next = destination is not null
            ? TemplateTree.Inserting(node, destination.Value, Nodes)
            : Nodes.Append(node).ToList();

        Apply(next);

        if (destination is not null) SetExpanded(destination.Value, true);

        Select(node.Id);
        return node;
    }

    /// <summary>
    /// Attaches a shared action to a row, with a copy of its settings, unless the row already
    /// has that action.
    /// </summary>
    public bool Attach(Guid nodeId, ActionDefinition definition)
    {
        if (TemplateTree.Find(nodeId, Nodes) is null) return false;

        // A row may hold a given shared action once; attaching it again returns false and changes
        // nothing.
        if (Template.NodeActions.Any(action => action.SourceNodeId == nodeId
            && action.ActionDefinitionId == definition.Id))
        {
            return false;
        }

        Template.NodeActions.Add(new()
        {
            Id = Guid.NewGuid(),
            SourceNodeId = nodeId,
            ActionDefinitionId = definition.Id,
            Label = definition.Name,
            ActionType = definition.ActionType.DeepCopy(),
            Enabled = definition.Enabled
        });

        // The row's pills are shown straight away, so the user sees what was just attached.
        _pillsShown.Add(nodeId);
        Announce();
        return true;
    }

    /// <summary>Attaches a new action with its own data, not tied to any library or definition,
    /// and selects it for editing.</summary>
    public NodeAction AttachInline(Guid nodeId)
    {
        var attachment = new NodeAction
        {
            Id = Guid.NewGuid(),
            SourceNodeId = nodeId,
            Label = "New Action",
            ActionType = new ActionType.RevealInFinderAction(),
            Enabled = true
        };

        Template.NodeActions.Add(attachment);
        _pillsShown.Add(nodeId);
        SelectAction(attachment.Id);
        Announce();
        return attachment;
    }

    /// <summary>Turns an attachment of a shared action into a one-off: it takes the definition's
    /// name and data as its own and stops pointing at the definition.</summary>
    public bool Unlink(Guid attachmentId, IReadOnlyList<ActionDefinition> globals = null)
    {
        if (Template.NodeActions.FirstOrDefault(action => action.Id == attachmentId) is not { } attachment) return false;

        // The definition may be in this template's own library or a global one. Unlinking must
        // not lose the data, so it is settled from whichever copy of the definition exists.
        if (attachment.ActionDefinitionId is not { } id) return false;

        var definition = Template.ActionDefinitions.FirstOrDefault(candidate => candidate.Id == id)
            ?? globals?.FirstOrDefault(candidate => candidate.Id == id);
        // A definition found in neither library leaves the attachment unchanged, so no settings
        // are lost.
        if (definition is null) return false;

        attachment.ActionType = definition.ActionType.DeepCopy();
        attachment.Label = definition.Name;
        attachment.Enabled = definition.Enabled;

        // Cleared last, after the data is copied, so the attachment is never without both a
        // definition and its own settings.
        attachment.ActionDefinitionId = null;
        Announce();
        return true;
    }

    public bool Detach(Guid attachmentId)
    {
        // The owner is read before removal, since afterwards the attachment is gone.
        var owner = Template.NodeActions.FirstOrDefault(action => action.Id == attachmentId)?.SourceNodeId;

        if (Template.NodeActions.RemoveAll(action => action.Id == attachmentId) == 0) return false;

        // The row's pills stay shown while it has any attachment left.
        if (owner is { } id && Template.NodeActions.All(action => action.SourceNodeId != id))
        {
            _pillsShown.Remove(id);
        }

        if (SelectedAction == attachmentId) SelectedAction = null;
        Announce();
        return true;
    }

    /// <summary>The attachments of one row, for reading in the panel.</summary>
    public IReadOnlyList<NodeAction> AttachedTo(Guid nodeId)
    {
        var owned = new List<NodeAction>();
        owned.AddRange(Template.NodeActions.Where(action => action.SourceNodeId == nodeId));
        return owned;
    }

    /// <summary>Says the user made an edit, without pushing anything onto the undo stack.</summary>
    public void Touch() => Announce();

    private void Announce()
    {
        Edited?.Invoke(this, EventArgs.Empty);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Removes the rows in the set, with everything under them and the actions attached
    /// to any of them.</summary>
    public bool Delete(IReadOnlyCollection<Guid> nodeIds)
    {
        if (nodeIds.Count == 0) return false;

        // Every node leaves at once, so deleting several rows is one undo step rather than one
        // per row, and undoing it puts back all of them and the actions that make them work.
        var next = Nodes;
        foreach (var id in nodeIds) next = TemplateTree.Removing(id, next);
        // If no id was found, the count is unchanged and nothing is recorded, so a delete of rows
        // that are already gone adds no empty undo step.
        if (TemplateTree.Count(next) == TemplateTree.Count(Nodes)) return false;

        // Read from the tree as it was: once a node is gone, TemplateTree.Find cannot
        // reach anything under it and those actions would stay behind as orphans.
        var gone = new HashSet<Guid>(nodeIds.SelectMany(id => TemplateTree.SubtreeIds(id, Nodes)));

        // Every attachment on a removed row goes with it, and is kept for undo.
        var removed = Template.NodeActions.Where(action => gone.Contains(action.SourceNodeId)).ToList();
        // Attachments are removed from the template before Apply runs, and Apply's Announce then
        // reports the tree and its actions changed together.
        Template.NodeActions.RemoveAll(action => gone.Contains(action.SourceNodeId));

        if (SelectedAction is { } chosen && removed.Any(action => action.Id == chosen)) SelectedAction = null;

        _selected.Clear();
        Apply(next, removed);
        return true;
    }

    /// <summary>
    /// Copies the row next to the original rather than at the top: a duplicate is made in order
    /// to change one part of something, and finding it somewhere else makes the copy feel
    /// broken rather than convenient. The copy is named the way a collision is, because it
    /// stands in the same place as the row next to it.
    /// </summary>
    public bool Duplicate(Guid nodeId)
    {
        if (TemplateTree.Find(nodeId, Nodes) is not { } node) return false;

        var parent = TemplateTree.ParentId(nodeId, Nodes);
        // A full copy goes beside the original, in the same parent, and is selected.
        var copy = TemplateTree.Copy(node);

        copy.Name = UniqueName(node.Name, Children(parent));

        var next = parent is not null
            ? TemplateTree.Inserting(copy, parent.Value, Nodes)
            : Nodes.Append(copy).ToList();

        Apply(next);
        Select(copy.Id);
        return true;
    }

    /// <summary>
    /// Moves a node anywhere in the tree, under a folder or back to the top, which is the
    /// whole of what drag and drop does here.
    /// </summary>
    public bool Move(Guid nodeId, Guid? newParentId)
    {
        // A move the tree refuses returns null and leaves no undo step.
        if (TemplateTree.Move(nodeId, newParentId, Nodes) is not { } next) return false;

        Apply(next);
        if (newParentId is { } parent) SetExpanded(parent, true);

        return true;
    }

    /// <summary>Moves <paramref name="draggedId"/> to sit where <paramref name="targetId"/> is,
    /// which is where a drop lands.
    ///
    /// A drop onto anything but a folder moves beside it rather than into it.
    /// </summary>
    public bool Drop(Guid draggedId, Guid targetId)
    {
        if (TemplateTree.Find(targetId, Nodes) is not { } target) return false;

        // A folder target takes the row inside it; any other target puts it in the target's
        // parent.
        var destination = target.NodeType == NodeType.Folder
            ? target.Id
            : TemplateTree.ParentId(target.Id, Nodes);

        return Move(draggedId, destination);
    }

    // -- Clipboard, within the tree --

    /// <summary>Copies the selection, preserving how it is arranged.</summary>
    public void Copy()
    {
        if (_selected.Count == 0) return;
        var copies = new List<TemplateNode>();
        // Ids no longer in the tree are skipped, and the clipboard follows the selection set's
        // order, not tree order.
        copies.AddRange(_selected.Where(id => !HasSelectedAncestor(id)).Select(id => TemplateTree.Find(id, Nodes)).OfType<TemplateNode>().Select(TemplateTree.Copy));
        Clipboard = copies;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Whether a row sits under another selected row, whose copy already carries it.</summary>
    private bool HasSelectedAncestor(Guid nodeId) =>
        _selected.Any(id => TemplateTree.Find(id, Nodes) is { } node && TemplateTree.IsDescendant(nodeId, node));

    /// <summary>Copies the selection and removes it from under where it was.</summary>
    public void Cut()
    {
        // Copy runs before Delete, while the selected rows can still be found in the tree.
        Copy();
        // The ids are copied first, because Delete clears _selected and would otherwise be reading
        // a set it empties.
        Delete([.. _selected]);
    }

    /// <summary>
    /// Puts the copies at the landing place, with a fresh ID each time, so pasting the same
    /// clipboard twice produces two separate things rather than two pointers to one of them.
    /// </summary>
    public bool Paste()
    {
        if (Clipboard.Count == 0) return false;

        var destination = DestinationForNew();
        var next = Nodes;
        var pasted = new List<Guid>();

        foreach (var item in Clipboard)
        {
            // Copied again on every paste, so pasting one clipboard twice gives entries with
            // separate ids.
            var copy = TemplateTree.Copy(item);
            // Measured against next rather than Nodes, so two clipboard items with the same name
            // land as "name" and "name 2" instead of colliding.
            copy.Name = UniqueName(item.Name, ChildrenOf(destination, next));

            next = destination is not null
                ? TemplateTree.Inserting(copy, destination.Value, next)
                : next.Append(copy).ToList();

            pasted.Add(copy.Id);
        }

        // What the paste creates and what undo puts back are one step.
        Apply(next);

        if (destination is { } id) SetExpanded(id, true);

        _selected.Clear();
        foreach (var added in pasted) _selected.Add(added);

        // Raised again after the selection changes, because the Announce inside Apply fired before
        // the pasted rows were selected.
        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    // -- Undo and redo --

    public bool Undo()
    {
        if (_undo.Count == 0) return false;

        var step = _undo[^1];

        // The redo entry keeps this step's Removed list, so redoing the step removes the same
        // attachments again by id; it must be built from Nodes before RootNodes is replaced below.
        _redo.Add(new(Nodes, step.Removed));

        Template.RootNodes = step.Nodes.ToList();
        _undo.RemoveAt(_undo.Count - 1);

        // Put the attachments the step removed back, unless they are already there.
        foreach (var action in step.Removed)
        {
            // Checked by id so an attachment the user has re-added since is not doubled when the
            // step is undone.
            if (Template.NodeActions.All(kept => kept.Id != action.Id)) Template.NodeActions.Add(action);
        }

        Tidy();
        Announce();
        return true;
    }

    public bool Redo()
    {
        if (_redo.Count == 0) return false;

        var step = _redo[^1];

        _undo.Add(new(Nodes, step.Removed));

        Template.RootNodes = step.Nodes.ToList();
        _redo.RemoveAt(_redo.Count - 1);

        // Matched by id against the step's list, so redo removes the same attachments the original
        // delete took, even if they were re-added with other objects.
        Template.NodeActions.RemoveAll(action => step.Removed.Any(removed => removed.Id == action.Id));

        Tidy();
        Announce();
        return true;
    }

    /// <summary>Drops selections that point at rows the tree no longer has, after an undo or redo.</summary>
    private void Tidy()
    {
        // Selections whose rows vanished with the undo or redo are dropped, so SelectedNode never
        // points at a missing row.
        _selected.RemoveWhere(id => TemplateTree.Find(id, Nodes) is null);

        if (SelectedAction is { } chosen && Template.NodeActions.All(action => action.Id != chosen)) SelectedAction = null;
    }

    private void Apply(IReadOnlyList<TemplateNode> nodes, IReadOnlyList<NodeAction> removed = null)
    {
        // The tree as it stood before this edit goes on the stack, so an undo restores it; passing
        // the removed attachments here is how Delete lets undo put them back.
        _undo.Add(new(Nodes, removed ?? []));
        // Only the newest 50 steps are kept; the oldest is dropped first, so with 51 edits the
        // very first one can no longer be undone.
        if (_undo.Count > UndoDepth) _undo.RemoveAt(0);
        // Any new edit makes the redo history unreachable, so it is discarded rather than left to
        // redo onto a tree it was not taken from.
        _redo.Clear();

        // A fresh list is stored, so later changes to the list the caller passed in do not reach
        // the template.
        Template.RootNodes = nodes.ToList();
        Announce();
    }

    private IReadOnlyList<TemplateNode> Children(Guid? parentId) => ChildrenOf(parentId, Nodes);

    private static IReadOnlyList<TemplateNode> ChildrenOf(Guid? parentId, IReadOnlyList<TemplateNode> nodes)
    {
        // An unknown parent gives no siblings, so any name is accepted there.
        return parentId is not { } id ? nodes
            : TemplateTree.Find(id, nodes) is { } node ? node.Children
            : [];
    }

    /// <summary>
    /// How a name is made to not collide with its siblings: a number before the extension,
    /// which reads "report 2.pdf", and on the end of a name with no extension ("New folder 3").
    /// </summary>
    public static string UniqueName(string name, IReadOnlyList<TemplateNode> siblings, Guid? excluding = null)
    {
        // Names are compared ignoring case, so "Report.pdf" counts as taken by "report.pdf".
        var taken = new HashSet<string>(siblings.Where(node => node.Id != excluding).Select(node => node.Name), StringComparer.OrdinalIgnoreCase);

        if (!taken.Contains(name)) return name;

        var extension = Path.GetExtension(name);
        // For "report.pdf" the candidates are "report 2.pdf", "report 3.pdf" and so on; "New
        // folder" gives "New folder 2".
        var stem = extension.Length > 0 ? Path.GetFileNameWithoutExtension(name) : name;

        // Numbers 2 to 999 are tried; if all are taken the name comes back unchanged and may
        // collide.
        for (var number = 2; number < 1000; number++)
        {
            var candidate = $"{stem} {number}{extension}";
            if (!taken.Contains(candidate)) return candidate;
        }

        return name;
    }

    private sealed record Step(IReadOnlyList<TemplateNode> Nodes, IReadOnlyList<NodeAction> Removed);
}
