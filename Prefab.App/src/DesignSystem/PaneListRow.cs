using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Shapes;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The row used in pane lists and the palette. It stays a ListViewItem, so
/// ListView selection and keyboard navigation still work, and it supplies
/// the text, glyph tile, leading, accessory and trailing content, tint and
/// tile fill. Its visual state is resolved here from selection, pointer,
/// forced state and window activation.
/// </summary>
public sealed class PaneListRow : ListViewItem
{
    /// <summary>
    /// A written-name marker no automation name equals, used when a carried
    /// name is an explicit one that this row must not overwrite.
    /// </summary>
    private const string NeverWritten = "\0";

    private bool _pointerOver;
    private bool _pressed;
    /// <summary>
    /// A row counts as in an active window until told otherwise.
    /// </summary>
    private bool _windowActive = true;
    private string _writtenName = string.Empty;
    private string _tintKey = string.Empty;
    private string _tileFillKey = string.Empty;

    public PaneListRow()
    {
        // Selection and enablement are not routed through Changed, so they update only the visual
        // state. Brushes are looked up again on load and on theme change, so keyed brushes follow
        // the current theme.
        RegisterPropertyChangedCallback(IsSelectedProperty, (_, _) => ShowState());
        IsEnabledChanged += (_, _) => ShowState();
        Loaded += (_, _) => ApplyKeys();
        ActualThemeChanged += (_, _) => ApplyKeys();
    }

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(PaneListRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(PaneListRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty MetaProperty =
        DependencyProperty.Register(nameof(Meta), typeof(string), typeof(PaneListRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(PaneListRow), new PropertyMetadata(string.Empty, Changed));

    /// <summary>
    /// Tint and TileFill have no change callback. Setting them does not re-run Show or ShowState.
    /// </summary>
    public static readonly DependencyProperty TintProperty =
        DependencyProperty.Register(nameof(Tint), typeof(Brush), typeof(PaneListRow), new PropertyMetadata(null));

    public static readonly DependencyProperty TileFillProperty =
        DependencyProperty.Register(nameof(TileFill), typeof(Brush), typeof(PaneListRow), new PropertyMetadata(null));

    public static readonly DependencyProperty IsDimmedProperty =
        DependencyProperty.Register(nameof(IsDimmed), typeof(bool), typeof(PaneListRow), new PropertyMetadata(false, Changed));

    /// <summary>
    /// Content before the words.
    /// </summary>
    public static readonly DependencyProperty LeadingProperty =
        DependencyProperty.Register(nameof(Leading), typeof(object), typeof(PaneListRow), new PropertyMetadata(null, Changed));

    /// <summary>
    /// Content shown just after the title.
    /// </summary>
    public static readonly DependencyProperty AccessoryProperty =
        DependencyProperty.Register(nameof(Accessory), typeof(object), typeof(PaneListRow), new PropertyMetadata(null, Changed));

    /// <summary>
    /// Content after the words.
    /// </summary>
    public static readonly DependencyProperty TrailingProperty =
        DependencyProperty.Register(nameof(Trailing), typeof(object), typeof(PaneListRow), new PropertyMetadata(null, Changed));

    public static readonly DependencyProperty ForcedStateProperty =
        DependencyProperty.Register(nameof(ForcedState), typeof(PrefabForcedState), typeof(PaneListRow),
            new PropertyMetadata(PrefabForcedState.None, Changed));

    public object? Id { get; set; }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public string Meta
    {
        get => (string)GetValue(MetaProperty);
        set => SetValue(MetaProperty, value);
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public Brush? Tint
    {
        get => (Brush?)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    public Brush? TileFill
    {
        get => (Brush?)GetValue(TileFillProperty);
        set => SetValue(TileFillProperty, value);
    }

    /// <summary>
    /// The resource key the tint is looked up under, re-applied on load and
    /// on theme change.
    /// </summary>
    public string TintKey
    {
        get => _tintKey;
        set
        {
            _tintKey = value ?? string.Empty;
            ApplyKeys();
        }
    }

    /// <summary>
    /// The resource key the tile fill is looked up under.
    /// </summary>
    public string TileFillKey
    {
        get => _tileFillKey;
        set
        {
            _tileFillKey = value ?? string.Empty;
            ApplyKeys();
        }
    }

    /// <summary>
    /// Shows the row faded: the tile and the words are drawn at reduced
    /// opacity.
    /// </summary>
    public bool IsDimmed
    {
        get => (bool)GetValue(IsDimmedProperty);
        set => SetValue(IsDimmedProperty, value);
    }

    public object? Leading
    {
        get => GetValue(LeadingProperty);
        set => SetValue(LeadingProperty, value);
    }

    public object? Accessory
    {
        get => GetValue(AccessoryProperty);
        set => SetValue(AccessoryProperty, value);
    }

    public object? Trailing
    {
        get => GetValue(TrailingProperty);
        set => SetValue(TrailingProperty, value);
    }

    public PrefabForcedState ForcedState
    {
        get => (PrefabForcedState)GetValue(ForcedStateProperty);
        set => SetValue(ForcedStateProperty, value);
    }

    /// <summary>
    /// Whether the window holding the row is active. A row is active until
    /// told otherwise; a selected row in an inactive window shows its
    /// inactive selection state.
    /// </summary>
    internal bool IsWindowActive
    {
        get => _windowActive;
        set
        {
            if (_windowActive == value) return;
            _windowActive = value;
            // Window activation changes switch state without animation, as do property changes.
            // Only selection, enablement and pointer input animate.
            ShowState(false);
        }
    }

    /// <summary>
    /// The row's visual-state name from selection, window activation, hover
    /// and press.
    /// </summary>
    public static string RowState(bool selected, bool windowActive, bool hovering, bool pressed) =>
        selected
            ? (windowActive ? (hovering ? "RowSelectedHover" : "RowSelected") : "RowSelectedInactive")
            : (pressed ? "RowPressed" : (hovering ? "RowHover" : "RowRest"));

    /// <summary>
    /// Moves the content, settings, tooltip, flyout and automation name of
    /// another row into this one.
    /// </summary>
    internal void TakeFrom(PaneListRow other)
    {
        Id = other.Id;
        Title = other.Title;
        Subtitle = other.Subtitle;
        Meta = other.Meta;
        Glyph = other.Glyph;
        IsDimmed = other.IsDimmed;
        IsEnabled = other.IsEnabled;
        Tag = other.Tag;
        // Keyed brushes are looked up again for this row; without a key the
        // other's local value, or its unset state, is carried.
        _tintKey = other._tintKey;
        _tileFillKey = other._tileFillKey;
        if (_tintKey.Length == 0) Carry(other, TintProperty);
        if (_tileFillKey.Length == 0) Carry(other, TileFillProperty);
        ApplyKeys();
        // Detach the other's content before handing it over, since an element
        // can only have one parent.
        var leading = other.Leading; var accessory = other.Accessory; var trailing = other.Trailing;
        other.Leading = null; other.Accessory = null; other.Trailing = null;
        Leading = leading; Accessory = accessory; Trailing = trailing;
        ToolTipService.SetToolTip(this, ToolTipService.GetToolTip(other));
        ContextFlyout = other.ContextFlyout;
        // A name the other row did not write itself is explicit and is kept;
        // otherwise this row writes its own default name.
        var otherName = AutomationProperties.GetName(other);
        // Show only rewrites a name that is empty or equals _writtenName. NeverWritten matches no
        // name, so a carried explicit name survives later Show calls. An empty _writtenName with
        // an empty name lets Show write this row's own title-based default.
        var defaulted = otherName != other._writtenName;
        _writtenName = defaulted ? NeverWritten : string.Empty;
        AutomationProperties.SetName(this, defaulted ? otherName : string.Empty);
        AutomationProperties.SetHelpText(this, AutomationProperties.GetHelpText(other));
        // Refreshes part visibility, opacity and the default automation name for the content just
        // taken over.
        Show();
    }

    private void ApplyKeys()
    {
        // An empty key leaves the current brush as it is, whether local or unset.
        if (_tintKey.Length > 0) Tint = Themed.Brush(this, _tintKey);
        if (_tileFillKey.Length > 0) TileFill = Themed.Brush(this, _tileFillKey);
    }

    private void Carry(
        PaneListRow other,
        DependencyProperty property)
    {
        // Carry the unset state, too, rather than turning it into a local
        // value.
        if (ReferenceEquals(other.ReadLocalValue(property), DependencyProperty.UnsetValue))
        {
            ClearValue(property);
        }
        else
        {
            SetValue(property, other.GetValue(property));
        }
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Template parts exist only from here on, so visibility and opacity are applied now. The
        // state is set without animation.
        Show();
        ShowState(false);
    }

    protected override void OnPointerEntered(PointerRoutedEventArgs e)
    {
        base.OnPointerEntered(e);
        _pointerOver = true;
        ShowState();
    }

    protected override void OnPointerExited(PointerRoutedEventArgs e)
    {
        base.OnPointerExited(e);
        _pointerOver = false;
        // Leaving the row also ends any press, so dragging out while held shows the row at rest,
        // not pressed.
        _pressed = false;
        ShowState();
    }

    protected override void OnPointerPressed(PointerRoutedEventArgs e)
    {
        base.OnPointerPressed(e);
        _pressed = true;
        ShowState();
    }

    protected override void OnPointerReleased(PointerRoutedEventArgs e)
    {
        base.OnPointerReleased(e);
        _pressed = false;
        ShowState();
    }

    protected override void OnPointerCanceled(PointerRoutedEventArgs e)
    {
        base.OnPointerCanceled(e);
        _pressed = false;
        ShowState();
    }

    protected override void OnPointerCaptureLost(PointerRoutedEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        _pressed = false;
        ShowState();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        var row = (PaneListRow)sender;
        row.Show();
        row.ShowState(false);
    }

    private void Show()
    {
        // The default automation name is the title, followed by the subtitle
        // after a comma. It is written only while the row has no name or
        // still has the one it wrote, so an explicit name is left alone.
        var baked = AutomationProperties.GetName(this);
        if (string.IsNullOrEmpty(baked) || baked == _writtenName)
        {
            // For example, title "Inbox" and subtitle "3 new" give "Inbox, 3 new". An empty
            // subtitle gives just "Inbox".
            _writtenName = string.IsNullOrEmpty(Subtitle) ? Title : Title + ", " + Subtitle;
            AutomationProperties.SetName(this, _writtenName);
        }

        // The template parts may not exist yet, before the template is
        // applied.
        var tile = GetTemplateChild("Tile") as Microsoft.UI.Xaml.UIElement;
        var words = GetTemplateChild("Words") as Microsoft.UI.Xaml.UIElement;
        var subtitle = GetTemplateChild("SubtitleText") as Microsoft.UI.Xaml.UIElement;
        var meta = GetTemplateChild("MetaText") as Microsoft.UI.Xaml.UIElement;
        var leading = GetTemplateChild("LeadingPresenter") as Microsoft.UI.Xaml.UIElement;
        var trailing = GetTemplateChild("TrailingPresenter") as Microsoft.UI.Xaml.UIElement;
        // Without every part there is nothing to update yet. OnApplyTemplate calls Show again once
        // the parts exist.
        if (tile is null || words is null || subtitle is null || meta is null || leading is null || trailing is null) return;

        tile.Visibility = Shown(!string.IsNullOrEmpty(Glyph));
        subtitle.Visibility = Shown(!string.IsNullOrEmpty(Subtitle));
        meta.Visibility = Shown(!string.IsNullOrEmpty(Meta));
        leading.Visibility = Shown(Leading is not null);
        trailing.Visibility = Shown(Trailing is not null);

        tile.Opacity = IsDimmed ? 0.6 : 1;
        words.Opacity = IsDimmed ? 0.6 : 1;
    }

    private void ShowState(bool animate = true)
    {
        // A disabled row shows neither hover nor press, forced or not.
        var hover = IsEnabled && (_pointerOver || ForcedState == PrefabForcedState.Hover);
        var pressed = IsEnabled && (_pressed || ForcedState == PrefabForcedState.Pressed);
        VisualStateManager.GoToState(this, RowState(IsSelected, _windowActive, hover, pressed), animate);
        // This opacity covers the whole row and multiplies with the 0.6 dim on the tile and words.
        // A dimmed, disabled row draws them at 0.6 * 0.4 = 0.24.
        Opacity = IsEnabled ? 1 : 0.4;
    }

    /// <summary>
    /// Visible or Collapsed, so a hidden part takes no space in the row.
    /// </summary>
    private static Visibility Shown(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>
/// Lays out the title with the accessory just after it, both centred
/// vertically. When space is short the accessory keeps at least its share of
/// the width and the title takes the rest.
/// </summary>
public sealed class TitleAccessoryPanel : Microsoft.UI.Xaml.Controls.Panel
{
    private const double Gap = 6;
    private const double AccessoryShare = 0.4;

    private double _titleWidth;
    private double _accessoryWidth;

    protected override Windows.Foundation.Size MeasureOverride(
        Windows.Foundation.Size availableSize)
    {
        // With no children the panel asks for no space. Any children past the second are neither
        // measured nor arranged.
        if (Children.Count == 0) return new Windows.Foundation.Size();
        var title = Children[0];
        var accessory = Children.Count > 1 ? Children[1] : null;
        // Each child is first measured with unlimited width to learn its natural width. Only the
        // height is constrained.
        var unconstrained = new Windows.Foundation.Size(double.PositiveInfinity, availableSize.Height);
        title.Measure(unconstrained);
        accessory?.Measure(unconstrained);
        _titleWidth = title.DesiredSize.Width;
        _accessoryWidth = accessory?.DesiredSize.Width ?? 0;
        // The gap is only paid when both the title and the accessory take up width.
        var gap = _titleWidth > 0 && _accessoryWidth > 0 ? Gap : 0;
        var width = availableSize.Width;
        if (!double.IsInfinity(width) && _titleWidth + gap + _accessoryWidth > width)
        {
            // Worked example: width 200, gap 6, title 180, accessory 120. 306 > 200, so accessory
            // = min(120, max(200 - 6 - 180 = 14, floor(200 * 0.4) = 80)) = 80, and the title gets
            // 200 - 6 - 80 = 114. An accessory of 60 keeps its 60, since it is already under its
            // share.
            _accessoryWidth = Math.Min(_accessoryWidth, Math.Max(width - gap - _titleWidth, Math.Floor(width * AccessoryShare)));
            _titleWidth = Math.Max(0, width - gap - _accessoryWidth);
            title.Measure(new Windows.Foundation.Size(_titleWidth, availableSize.Height));
            accessory?.Measure(new Windows.Foundation.Size(_accessoryWidth, availableSize.Height));
            // After the constrained measure the title may want less than the width it was offered.
            // Keeping the smaller value puts the accessory right after the title's visible end,
            // with no empty space between them.
            _titleWidth = Math.Min(_titleWidth, title.DesiredSize.Width);
        }
        return new Windows.Foundation.Size(
            _titleWidth + gap + _accessoryWidth,
            Math.Max(title.DesiredSize.Height, accessory?.DesiredSize.Height ?? 0));
    }

    protected override Windows.Foundation.Size ArrangeOverride(
        Windows.Foundation.Size finalSize)
    {
        if (Children.Count == 0) return finalSize;
        var title = Children[0];
        // The gap is derived again from the widths stored by MeasureOverride, so arrange always
        // matches the last measure. It is 0 when either child has no width.
        var gap = _titleWidth > 0 && _accessoryWidth > 0 ? Gap : 0;
        title.Arrange(Centred(0, _titleWidth, title.DesiredSize.Height, finalSize.Height));
        if (Children.Count > 1)
        {
            var accessory = Children[1];
            accessory.Arrange(Centred(
                _titleWidth + gap, _accessoryWidth, accessory.DesiredSize.Height, finalSize.Height));
        }
        return finalSize;
    }

    /// <summary>
    /// A child taller than the available height is pinned to the top instead of getting a negative
    /// offset.
    /// </summary>
    private static Windows.Foundation.Rect Centred(
        double x,
        double width,
        double height,
        double within)
        => new(x, Math.Max(0, (within - height) / 2), width, height);
}
