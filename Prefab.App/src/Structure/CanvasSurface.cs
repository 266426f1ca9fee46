/*
 * Exposes the structure canvas to UI Automation as a Tree that allows multiple selection. The peer
 * asks the owning StructureCanvas for its selected cards, maps each to its automation provider,
 * and reports them as the selection.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.Structure;

/// <summary>
/// The canvas's rendering surface, with the one collection contract a container owes.
///
/// Its peer is the Tree whose items are the NodeCards, and it reports the chosen cards as its
/// selection.
/// </summary>
public sealed class CanvasSurface : ContentControl
{
    public CanvasSurface()
    {
        Style = DesignSystem.CanvasStyles.Card;
        UseSystemFocusVisuals = false;
        AutomationProperties.SetName(this, "Structure");
    }

    /// <summary>
    /// Assigned after construction; while null, GetSelection returns an empty array.
    /// </summary>
    internal StructureCanvas? Owner { get; set; }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private sealed class Peer : FrameworkElementAutomationPeer, ISelectionProvider
    {
        private readonly CanvasSurface _surface;

        public Peer(CanvasSurface surface) : base(surface)
        {
            _surface = surface;
        }

        public bool CanSelectMultiple => true;

        public bool IsSelectionRequired => false;

        /// <summary>
        /// FromElement can yield null for a card, and OfType drops those, so the array may be
        /// shorter than the selected cards.
        /// </summary>
        public IRawElementProviderSimple[] GetSelection() =>
            [.. (_surface.Owner?.SelectedCards() ?? [])
                .Select(FromElement)
                .OfType<AutomationPeer>()
                .Select(ProviderFromPeer)];

        /// <summary>
        /// Only Selection is answered here; every other pattern falls through to the base peer.
        /// </summary>
        protected override object? GetPatternCore(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.Selection ? this : base.GetPatternCore(patternInterface);

        protected override AutomationControlType GetAutomationControlTypeCore() =>
            AutomationControlType.Tree;

        protected override string GetClassNameCore() => nameof(CanvasSurface);

        protected override bool IsControlElementCore() => true;

        protected override bool IsContentElementCore() => true;
    }
}
