using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.App.Shell;

namespace Prefab.App.Library;

/// <summary>
/// The grid and the list share one instance: a template drawn in the grid is the same one
/// rendered in the list, and toggling the density never loses the selection, the scroll position
/// or the loaded virtualised containers.
/// </summary>
public sealed partial class LibraryGallery : GridView
{
    public LibraryGallery()
    {
        DoubleTapped += (_, args) =>
        {
            // The tap can land on any descendant inside the item's template, so the visual tree is
            // walked up to find the item.
            if (ItemAt(args.OriginalSource as DependencyObject) is { } item)
            {
                // Marking the tap handled keeps the base GridView from acting on the same
                // double-tap.
                args.Handled = true;
                Open(item);
            }
        };

        // PreviewKeyDown runs before the focused item handles the key, so Enter opens the item
        // instead of only selecting it.
        PreviewKeyDown += (_, args) =>
        {
            // Only Enter on a focused LibraryItem opens; with no XamlRoot there is no focus to
            // read, and the key is left alone.
            if (args.Key != Windows.System.VirtualKey.Enter || XamlRoot is not { } root
                || FocusManager.GetFocusedElement(root) is not LibraryItem item)
            {
                return;
            }

            args.Handled = true;
            Open(item);
        };
    }

    /// <summary>Enter and double-click both open; a selection change does not.</summary>
    public event Action<Guid>? Opened;

    internal void Open(LibraryItem item) => Opened?.Invoke(item.Id);

    /// <summary>The library item that holds the given element, if any.</summary>
    internal static LibraryItem? ItemAt(DependencyObject? element)
    {
        // The walk stops at the first LibraryItem or at the root, where GetParent returns null and
        // the result is null.
        while (element is not null && element is not LibraryItem)
        {
            element = VisualTreeHelper.GetParent(element);
        }

        return element as LibraryItem;
    }

    /// <summary>Items expose the Invoke pattern, so assistive technology opens them as Enter does.</summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private sealed partial class Peer : GridViewAutomationPeer
    {
        private readonly LibraryGallery _owner;

        public Peer(LibraryGallery owner) : base(owner) => _owner = owner;

        /// <summary>
        /// Every item peer is given the gallery, so Invoke can raise Opened on the same instance as
        /// Enter and double-click.
        /// </summary>
        protected override ItemAutomationPeer OnCreateItemAutomationPeer(object item) => new ItemPeer(item, this, _owner);
    }

    private sealed class ItemPeer : GridViewItemDataAutomationPeer, IInvokeProvider
    {
        private readonly LibraryGallery _owner;

        public ItemPeer(object item, GridViewAutomationPeer parent, LibraryGallery owner) : base(item, parent) => _owner = owner;

        public void Invoke()
        {
            // Item is the data object for this peer; only a LibraryItem has an Id to open, and
            // anything else is ignored.
            if (Item is LibraryItem item)
            {
                _owner.Open(item);
            }
        }

        protected override object? GetPatternCore(PatternInterface patternInterface)
            => patternInterface == PatternInterface.Invoke ? this : base.GetPatternCore(patternInterface);
    }
}

/// <summary>
/// The grid of hairlines behind every library page, a 20px square. It tiles the region it is
/// given and is redrawn whenever that region's size changes.
/// </summary>
public sealed class GridPattern : Canvas
{
    private const double Step = 20;

    public GridPattern()
    {
        // The grid is decoration, so it neither takes pointer input from the content above it nor
        // appears to assistive technology.
        IsHitTestVisible = false;
        AutomationProperties.SetAccessibilityView(this, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        SizeChanged += (_, args) => Draw(args.NewSize.Width, args.NewSize.Height);
    }

    private void Draw(double width, double height)
    {
        // Each redraw rebuilds the lines from scratch, so a shrink leaves no stale lines beyond
        // the new size.
        Children.Clear();

        // Lines start at 0 and stop before the edge; a 50px width gives vertical lines at 0, 20
        // and 40.
        for (double x = 0; x < width; x += Step)
        {
            Children.Add(Rule(x, 0, x, height));
        }

        for (double y = 0; y < height; y += Step)
        {
            Children.Add(Rule(0, y, width, y));
        }
    }

    private Microsoft.UI.Xaml.Shapes.Line Rule(double x1, double y1, double x2, double y2)
    {
        var line = new Microsoft.UI.Xaml.Shapes.Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, StrokeThickness = 1 };
        // The stroke is bound to a theme brush rather than set once, so the grid follows theme
        // changes without being redrawn.
        Themed.Bind(line, Microsoft.UI.Xaml.Shapes.Shape.StrokeProperty, "PrefabStrokeHairlineBrush");
        return line;
    }
}
