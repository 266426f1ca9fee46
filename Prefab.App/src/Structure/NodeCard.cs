using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Prefab.App.Structure;

/// <summary>
/// One row — a single AutomationPeer carrying the whole tree contract.
///
/// Windows raises exactly one collection event for a structural change, so the peer reports the
/// complete state: depth (level), the siblings at that level (set), the disclosure (expandable),
/// and the chosen card (selectable). A screen reader walks the tree and hears "Section
/// references, expanded, 1 of 3, level 2 — Supplier outline", the same contract as a Windows
/// treeview — not a flat sequence of "button" cards.
///
/// VoiceData A B E L (29.23) reports an element one level below its container. The visual card is
/// the Tree item and the graph surface is the Tree; a grouping peer between the two would pad each
/// row's level to 3, 5, 7, while the positions inside a level stay correct. Padding the numbers
/// here keeps them truthful: the card is what the user acts on, and its level is its position in
/// that tree.
/// </summary>
public sealed class NodeCard : ContentControl
{
    private readonly StructureCanvas _canvas;

    internal NodeCard(StructureCanvas canvas)
    {
        _canvas = canvas;
        Style = DesignSystem.CanvasStyles.Card;
    }

    internal FlatNode? Row { get; set; }

    internal bool IsSelected { get; private set; }

    internal void ShowSelected(bool selected)
    {
        // Raise nothing when the state is unchanged, so the old value sent below is always the
        // opposite of the new one.
        if (IsSelected == selected)
        {
            return;
        }

        IsSelected = selected;

        // FromElement returns null until a peer has been created, and then there is nobody to
        // notify.
        var peer = FrameworkElementAutomationPeer.FromElement(this);
        peer?.RaisePropertyChangedEvent(SelectionItemPatternIdentifiers.IsSelectedProperty, !selected, selected);
    }

    internal void AnnounceExpanded(bool expanded)
    {
        // The caller passes the new state, and the old value is its opposite, so collapsing
        // reports Expanded to Collapsed.
        AutomationPeer? peer = FrameworkElementAutomationPeer.FromElement(this);
        if (peer is null)
        {
            return;
        }

        peer.RaisePropertyChangedEvent(
            ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
            expanded ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded,
            expanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private sealed class Peer : FrameworkElementAutomationPeer,
        ISelectionItemProvider, IExpandCollapseProvider, IInvokeProvider
    {
        private readonly NodeCard _card;

        public Peer(NodeCard card) : base(card)
        {
            _card = card;
        }

        private FlatNode? Row => _card.Row;

        public bool IsSelected => _card.IsSelected;

        /// <summary>
        /// Null while the surface has no peer.
        /// </summary>
        public IRawElementProviderSimple? SelectionContainer =>
            FromElement(_card._canvas.Surface) is { } container
                ? ProviderFromPeer(container)
                : null;

        /// <summary>
        /// A row without a disclosure reports LeafNode whatever its IsExpanded holds.
        /// </summary>
        public ExpandCollapseState ExpandCollapseState =>
            Row is { HasDisclosure: true } row
                ? (row.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed)
                : ExpandCollapseState.LeafNode;

        public void Select()
        {
            if (Row is { } row)
            {
                _card._canvas.Choose(row.Id, toggle: false);
            }
        }

        public void AddToSelection()
        {
            // Only a card that is not yet selected is added.
            if (Row is { } row && !IsSelected)
            {
                _card._canvas.Choose(row.Id, toggle: true);
            }
        }

        public void RemoveFromSelection()
        {
            if (Row is { } row && IsSelected)
            {
                _card._canvas.Choose(row.Id, toggle: true);
            }
        }

        public void Expand()
        {
            // ToggleFolder flips the state, so the guard keeps Expand on an expanded folder from
            // collapsing it.
            if (Row is { HasDisclosure: true, IsExpanded: false } row)
            {
                _card._canvas.ToggleFolder(row.Id, branch: false);
            }
        }

        public void Collapse()
        {
            // Same guard as Expand: only an expanded folder is toggled.
            if (Row is { HasDisclosure: true, IsExpanded: true } row)
            {
                _card._canvas.ToggleFolder(row.Id, branch: false);
            }
        }

        /// <summary>
        /// Pressing a card makes it the only chosen card, as Select does.
        /// </summary>
        public void Invoke() => Select();

        protected override object? GetPatternCore(PatternInterface patternInterface) =>
            patternInterface switch
            {
                PatternInterface.SelectionItem => this,
                PatternInterface.ExpandCollapse when Row?.HasDisclosure == true => this,
                PatternInterface.Invoke => this,
                _ => base.GetPatternCore(patternInterface)
            };

        protected override AutomationControlType GetAutomationControlTypeCore() =>
            AutomationControlType.TreeItem;

        protected override string GetClassNameCore() => nameof(NodeCard);

        protected override string GetNameCore() => Row?.Spoken ?? string.Empty;

        protected override string GetItemStatusCore() => Row?.SpokenValue ?? string.Empty;

        protected override string GetHelpTextCore() => Row?.SpokenValue ?? string.Empty;

        /// <summary>
        /// Depth counts from 0 and UIA levels from 1, so a root row (Depth 0) reports level 1. An
        /// unbound card also reports level 1.
        /// </summary>
        protected override int GetLevelCore() => (Row?.Depth ?? 0) + 1;

        /// <summary>
        /// An unbound card reports 0 for both position and set size.
        /// </summary>
        protected override int GetPositionInSetCore() => Row?.PositionInSet ?? 0;

        protected override int GetSizeOfSetCore() => Row?.SizeOfSet ?? 0;

        protected override bool IsControlElementCore() => true;

        protected override bool IsContentElementCore() => true;

        protected override bool IsKeyboardFocusableCore() => true;
    }
}
