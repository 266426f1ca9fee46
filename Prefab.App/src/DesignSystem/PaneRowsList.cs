using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.DesignSystem;

/// <summary>A section's row list that can also report presses of its rows
/// while the section is not selectable.</summary>
public sealed class PaneRowsList : ListView
{
    /// <summary>
    /// A handler is used here because a tap on a row does not raise a click when selection is off.
    /// </summary>
    public PaneRowsList(
    ) =>
        Tapped += (_, args) =>
        {
            // Triggers and remove buttons keep their clicks for themselves.
            for (var element = args.OriginalSource as DependencyObject; element is not null; element = VisualTreeHelper.GetParent(element))
            {
                // A button is found before its row on the way up, so the button's own click wins
                // and the row does not get a press.
                if (element is ButtonBase)
                {
                    return;
                }

                if (element is PaneListRow row)
                {
                    Press(row);
                    return;
                }
            }
        };

    internal bool RowsArePressed { get; set; }

    internal event Action<PaneListRow> RowPressed;

    internal void Press(PaneListRow row)
    {
        // Ignored while the section selects, and for disabled rows. This covers taps, keys and
        // automation Invoke alike.
        if (RowsArePressed && row.IsEnabled)
        {
            RowPressed?.Invoke(row);
        }
    }

    protected override AutomationPeer OnCreateAutomationPeer(
    ) =>
        new Peer(this);

    private sealed class Peer(PaneRowsList owner) : ListViewAutomationPeer(owner)
    {
        protected override ItemAutomationPeer OnCreateItemAutomationPeer(
            object item
        ) =>
            new RowPeer(item, this, owner);
    }

    /// <summary>A row wears Invoke while the section presses its rows, mirroring
    /// the tap path above; a selectable section's rows stay selectable items.</summary>
    private sealed class RowPeer(object item, ListViewAutomationPeer parent, PaneRowsList owner)
        : ListViewItemDataAutomationPeer(item, parent), IInvokeProvider
    {
        public void Invoke(
        )
        {
            if (Item is PaneListRow row)
            {
                owner.Press(row);
            }
        }

        /// <summary>
        /// Invoke is offered only while rows are pressed, so a selectable list exposes only
        /// selection.
        /// </summary>
        protected override object GetPatternCore(
            PatternInterface patternInterface
        ) =>
            patternInterface == PatternInterface.Invoke
                ? (owner.RowsArePressed ? this : null)
                : base.GetPatternCore(patternInterface);
    }
}
