using System;

using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A group of <see cref="PrefabTab"/> items that switch one content area without reloading it.
/// </summary>
/// <remarks>
/// Adds an index-based selection that ignores out-of-range and disabled items instead of
/// throwing, and an automation peer that reports a single-select tab list with its selection.
/// </remarks>
public sealed class PrefabTabBar : SelectorBar
{
    public PrefabTabBar()
    {
    }

    /// <summary>
    /// Sets or retrieves the index of the selected item, or -1 when there is none.
    /// </summary>
    public int SelectedIndex
    {
        get
        {
            // IndexOf gives -1 as well if the selected item is no longer in Items.
            return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem);
        }
        set
        {
            Select(value);
        }
    }

    /// <summary>
    /// Selects the item at the given index if it exists and is enabled.
    /// </summary>
    /// <param name="index">The index to select.</param>
    /// <returns><see langword="true"/> when the item was selected; otherwise <see langword="false"/>.</returns>
    /// <remarks>
    /// Selecting a disabled or missing item through <see cref="SelectedIndex"/> therefore does nothing and does not throw.
    /// </remarks>
    public bool Select(int index)
    {
        // The cast assumes every item is a Control; a non-Control item at a valid index throws
        // InvalidCastException.
        if (index < 0 || index >= Items.Count || !((Microsoft.UI.Xaml.Controls.Control)Items[index]).IsEnabled)
        {
            return false;
        }

        // Selection goes through SelectedItem, so SelectorBar's own selection events still fire.
        SelectedItem = Items[index];
        return true;
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new Peer(this);
    }

    /// <summary>
    /// Reports the bar as a single-select tab list that exposes its selected tab.
    /// </summary>
    private sealed class Peer : FrameworkElementAutomationPeer, ISelectionProvider
    {
        private readonly PrefabTabBar _owner;

        public Peer(PrefabTabBar owner)
            : base(owner)
        {
            _owner = owner;
        }

        public bool CanSelectMultiple => false;

        /// <summary>
        /// Claims a selection is required, although GetSelection can return an empty array when
        /// nothing is selected.
        /// </summary>
        public bool IsSelectionRequired => true;

        public IRawElementProviderSimple[] GetSelection()
        {
            var item = _owner.SelectedItem;
            // The item's peer is looked up, not created; an item with no peer yet yields an empty
            // selection.
            var peer = item == null ? null : FrameworkElementAutomationPeer.FromElement(item);
            return peer == null ? Array.Empty<IRawElementProviderSimple>() : [ProviderFromPeer(peer)];
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tab;
        }

        protected override string GetClassNameCore()
        {
            return nameof(PrefabTabBar);
        }

        protected override object GetPatternCore(PatternInterface patternInterface)
        {
            // Only the Selection pattern is answered here; all others fall back to the base peer.
            return patternInterface == PatternInterface.Selection ? this : base.GetPatternCore(patternInterface);
        }
    }
}
