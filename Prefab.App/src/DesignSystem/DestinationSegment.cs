using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A segment of the destination switcher's segmented control, placed by
/// <see cref="DestinationSwitcher"/> in a grid column with an equal share.
/// </summary>
public sealed class DestinationSegment : Button
{
    /// <summary>The destination. It names the button for automation readers.</summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(DestinationSegment),
        new PropertyMetadata(string.Empty, OnTitleChanged));

    /// <summary>The destination's Segoe MDL2 Assets glyph.</summary>
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(DestinationSegment),
        new PropertyMetadata(string.Empty));

    /// <summary>True for the press that opens this destination.</summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
        nameof(IsSelected), typeof(bool), typeof(DestinationSegment),
        new PropertyMetadata(false, OnSelectedChanged));

    /// <summary>
    /// The template is not applied yet here; ShowLook then finds no states and does nothing until
    /// OnApplyTemplate repeats it.
    /// </summary>
    public DestinationSegment()
    {
        // Repaint whenever the pointer-over or pressed state changes.
        RegisterPropertyChangedCallback(IsPointerOverProperty, (_, _) => ShowLook(animate: true));
        RegisterPropertyChangedCallback(IsPressedProperty, (_, _) => ShowLook(animate: true));
    }

    /// <summary>The destination this segment names; also its automation name and tooltip.</summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>The destination's Segoe MDL2 Assets glyph.</summary>
    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    /// <summary>True for the press that opens this destination.</summary>
    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    /// <summary>
    /// The visual state a segment is in. Selection wins over a press, a press
    /// over hovering.
    /// </summary>
    /// <param name="isSelected">True when the destination is open.</param>
    /// <param name="hovering">True while the pointer is over the segment.</param>
    /// <param name="pressed">True while the segment's press is held.</param>
    public static string LookState(bool isSelected, bool hovering, bool pressed)
    {
        // Selected is checked first so a press on the open destination keeps the selected look
        // instead of flashing the pressed one.
        if (isSelected)
        {
            return hovering ? "SegmentSelectedHover" : "SegmentSelected";
        }
        if (pressed)
        {
            return "SegmentPressed";
        }
        return hovering ? "SegmentHover" : "SegmentRest";
    }

    /// <inheritdoc />
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Without animation so a segment created already selected or hovered appears in that state
        // at once rather than fading in.
        ShowLook(animate: false);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private static void OnTitleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var title = (string)change.NewValue;
        // An empty or changed title renames the segment for automation and replaces its tooltip in
        // one place, so the two never disagree.
        AutomationProperties.SetName(sender, title);
        ToolTipService.SetToolTip(sender, title);
    }

    private static void OnSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var segment = (DestinationSegment)sender;
        segment.ShowLook(animate: true);
        // The peer exists only once a screen reader has asked for it; with none created there is
        // no one to notify and nothing is raised.
        if (FrameworkElementAutomationPeer.FromElement(segment) is Peer peer)
        {
            peer.RaisePropertyChangedEvent(
                SelectionItemPatternIdentifiers.IsSelectedProperty,
                (bool)change.OldValue,
                (bool)change.NewValue);
        }
    }

    private void ShowLook(bool animate)
    {
        VisualStateManager.GoToState(this, LookState(IsSelected, IsPointerOver, IsPressed), animate);
    }

    /// <summary>A button peer that also answers the SelectionItem pattern.</summary>
    private sealed class Peer : ButtonAutomationPeer, ISelectionItemProvider
    {
        private readonly DestinationSegment _owner;

        public Peer(DestinationSegment owner) : base(owner)
        {
            _owner = owner;
        }

        /// <inheritdoc />
        public bool IsSelected => _owner.IsSelected;

        /// <inheritdoc />
        public IRawElementProviderSimple? SelectionContainer =>
            Switcher() is { } group && FrameworkElementAutomationPeer.FromElement(group) is { } peer
                ? ProviderFromPeer(peer)
                : null;

        /// <inheritdoc />
        public void Select()
        {
            // Select on the open destination does nothing, so a screen reader cannot fire the
            // press twice; otherwise it runs the same Invoke as a click.
            if (!IsSelected)
            {
                Invoke();
            }
        }

        /// <inheritdoc />
        public void AddToSelection() => Select();

        /// <inheritdoc />
        public void RemoveFromSelection()
        {
            // The group selects one of its items; a segment cannot be removed alone.
        }

        /// <inheritdoc />
        protected override object? GetPatternCore(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.SelectionItem ? this : base.GetPatternCore(patternInterface);

        /// <summary>
        /// Walks the visual tree rather than using Parent, because OnApplyTemplate reparents
        /// segments into the template's grid. Returns null before the segment is in a tree.
        /// </summary>
        private DestinationSwitcher? Switcher()
        {
            DependencyObject? node = _owner;
            while (node is not null)
            {
                if (node is DestinationSwitcher group)
                {
                    return group;
                }
                node = VisualTreeHelper.GetParent(node);
            }
            return null;
        }
    }
}
