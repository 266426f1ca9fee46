/*
 * Subclasses Button so that a set of dependency properties drives two refresh paths: ShowShape
 * sets the sizing, label, icon, chevron, automation name, tooltip and cursor, and ShowLook picks
 * one visual state through LookState. OnApplyTemplate caches the named template parts and then
 * runs both paths, while later changes to pointer-over, pressed, enabled or IsOn run only
 * ShowLook. ShowShape writes the automation name, tooltip and cursor even without a template, but
 * skips the sizing until the required parts exist. The nested Peer reports toggle and
 * expand-collapse patterns only when IsOn was set locally or a Flyout is attached.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.UI.Text;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A Prefab button: the design-system shape, height, and padding, with its whole
/// paint (rest, hover, pressed, focus-ring, disabled) on shared resources so the
/// app's buttons read as one family without every site retesting every state.
/// The state lives in code-owned properties, and a
/// forced state pins hover, pressed, or focus for the state gallery.
/// </summary>
public sealed class PrefabButton : Button
{
    /// <summary>
    /// Role and the other shape properties share OnShapeChanged, which reruns ShowShape and then
    /// ShowLook without animation.
    /// </summary>
    public static readonly DependencyProperty RoleProperty =
        DependencyProperty.Register(nameof(Role), typeof(PrefabButtonRole), typeof(PrefabButton),
            new PropertyMetadata(PrefabButtonRole.Secondary, OnShapeChanged));

    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register(nameof(Size), typeof(PrefabButtonSize), typeof(PrefabButton),
            new PropertyMetadata(PrefabButtonSize.Regular, OnShapeChanged));

    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(PrefabButton),
            new PropertyMetadata(string.Empty, OnShapeChanged));

    public static readonly DependencyProperty IconOnlyProperty =
        DependencyProperty.Register(nameof(IconOnly), typeof(bool), typeof(PrefabButton),
            new PropertyMetadata(false, OnShapeChanged));

    /// <summary>
    /// IsOn has its own callback because it changes only the look, and it must also raise the
    /// toggle-state automation event.
    /// </summary>
    public static readonly DependencyProperty IsOnProperty =
        DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(PrefabButton),
            new PropertyMetadata(false, OnIsOnChanged));

    public static readonly DependencyProperty IsDestructiveProperty =
        DependencyProperty.Register(nameof(IsDestructive), typeof(bool), typeof(PrefabButton),
            new PropertyMetadata(false, OnShapeChanged));

    /// <summary>An options menu's chevron: the platform ShowsMenuChevron convention.</summary>
    public static readonly DependencyProperty ShowsChevronProperty =
        DependencyProperty.Register(nameof(ShowsChevron), typeof(bool), typeof(PrefabButton),
            new PropertyMetadata(false, OnShapeChanged));

    /// <summary>Pins the atom's visual state against the pointer and keyboard focus,
    /// so the gallery can show each state as still as a screenshot can capture it.</summary>
    public static readonly DependencyProperty ForcedStateProperty =
        DependencyProperty.Register(nameof(ForcedState), typeof(PrefabForcedState), typeof(PrefabButton),
            new PropertyMetadata(PrefabForcedState.None, OnShapeChanged));

    /// <summary>
    /// Template parts stay null until OnApplyTemplate runs, and they stay null if the template has
    /// no part by that name.
    /// </summary>
    private Grid? _root;
    private StackPanel? _stack;
    private StackPanel? _label;
    private FontIcon? _icon;
    private TextBlock? _text;
    private ContentPresenter? _presenter;
    private FontIcon? _chevron;
    private UIElement? _forcedFocus;
    /// <summary>
    /// Holds the last name and tooltip this control wrote itself, so ShowShape can tell its own
    /// values from ones a caller set and overwrite only its own.
    /// </summary>
    private string _writtenName = string.Empty;
    private string? _writtenToolTip;

    public PrefabButton()
    {
        // Pointer-over, pressed and enabled changes animate the look but leave the shape alone; a
        // Flyout change reruns ShowShape.
        RegisterPropertyChangedCallback(IsPointerOverProperty, (_, _) => ShowLook(true));
        RegisterPropertyChangedCallback(IsPressedProperty, (_, _) => ShowLook(true));
        RegisterPropertyChangedCallback(FlyoutProperty, (_, _) => ShowShape());
        IsEnabledChanged += (_, _) => ShowLook(true);
    }

    public PrefabButtonRole Role { get => (PrefabButtonRole)GetValue(RoleProperty); set => SetValue(RoleProperty, value); }
    public PrefabButtonSize Size { get => (PrefabButtonSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public bool IconOnly { get => (bool)GetValue(IconOnlyProperty); set => SetValue(IconOnlyProperty, value); }
    public bool IsOn { get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
    public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
    public bool ShowsChevron { get => (bool)GetValue(ShowsChevronProperty); set => SetValue(ShowsChevronProperty, value); }
    public PrefabForcedState ForcedState { get => (PrefabForcedState)GetValue(ForcedStateProperty); set => SetValue(ForcedStateProperty, value); }

    /// <summary>The named look the template shows. Pressed wins; the visual-state
    /// groups are mutually exclusive, so the decision lives here, testable.</summary>
    public static string LookState(PrefabButtonRole role, bool isDestructive, bool isOn, bool hovering, bool pressed)
    {
        // Any role other than the four named ones falls into the Quiet family. There, destructive
        // styling shows only while hovered or pressed and takes precedence over IsOn, so a
        // destructive, on, resting quiet button gives "QuietOn".
        string style = role switch
        {
            PrefabButtonRole.Primary => "Primary",
            PrefabButtonRole.Destructive => "Destructive",
            PrefabButtonRole.Link => "Link",
            PrefabButtonRole.Secondary => isDestructive ? "SecondaryDestructive" : "Secondary",
            _ => isDestructive && (hovering || pressed) ? "QuietDestructive" : isOn ? "QuietOn" : "Quiet",
        };
        // Pressed takes precedence over hover, so Secondary plus destructive, hovering and pressed
        // gives "SecondaryDestructivePressed".
        return style + (pressed ? "Pressed" : hovering ? "Hover" : "Rest");
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _root = GetTemplateChild("Root") as Grid;
        _stack = GetTemplateChild("Stack") as StackPanel;
        _label = GetTemplateChild("Label") as StackPanel;
        _icon = GetTemplateChild("Icon") as FontIcon;
        _text = GetTemplateChild("LabelText") as TextBlock;
        _presenter = GetTemplateChild("Presenter") as ContentPresenter;
        _chevron = GetTemplateChild("Chevron") as FontIcon;
        _forcedFocus = GetTemplateChild("ForcedFocus") as UIElement;
        // The first look is applied without animation, so the button doesn't transition into its
        // initial state.
        ShowShape();
        ShowLook(false);
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        // Content feeds the label text, the presenter's visibility and the automation name, so
        // each change needs a new shape pass.
        ShowShape();
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private static void OnShapeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        PrefabButton button = (PrefabButton)sender;
        button.ShowShape();
        button.ShowLook(false);
    }

    private static void OnIsOnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        PrefabButton button = (PrefabButton)sender;
        button.ShowLook(true);
        // The event goes only to a peer that already exists; FromElement does not create one.
        if (FrameworkElementAutomationPeer.FromElement(button) is Peer peer)
            peer.RaisePropertyChangedEvent(TogglePatternIdentifiers.ToggleStateProperty,
                (bool)change.OldValue ? ToggleState.On : ToggleState.Off,
                (bool)change.NewValue ? ToggleState.On : ToggleState.Off);
    }

    private void ShowShape()
    {
        // Only string content counts as a label; any other content is shown through the presenter
        // instead.
        string? label = Content as string;
        // The atom speaks its label; an empty or stale name (a recycled cell) is rewritten.
        if (string.IsNullOrEmpty(AutomationProperties.GetName(this)) || AutomationProperties.GetName(this) == _writtenName)
        {
            _writtenName = label ?? string.Empty;
            AutomationProperties.SetName(this, _writtenName);
        }
        // Icon-only speaks what it names.
        object? toolTip = ToolTipService.GetToolTip(this);
        // A tooltip the caller set is left alone. For a button that isn't icon-only, this writes
        // null, which clears a tooltip the control wrote earlier.
        if (toolTip is null || (toolTip is string written && written == _writtenToolTip))
        {
            _writtenToolTip = IconOnly && !string.IsNullOrEmpty(label) ? label : null;
            ToolTipService.SetToolTip(this, _writtenToolTip);
        }
        // The cursor is set before the template check, so a link button shows a hand cursor even
        // before its template is applied.
        ProtectedCursor = Role is PrefabButtonRole.Link ? InputSystemCursor.Create(InputSystemCursorShape.Hand) : null;
        // Every part except ForcedFocus is required; ForcedFocus is optional and is null-checked
        // further down.
        if (_root is null || _stack is null || _label is null || _icon is null || _text is null
            || _presenter is null || _chevron is null) return;
        ButtonMetrics metrics = ButtonMetrics.For(Size);
        bool link = Role is PrefabButtonRole.Link;
        FontWeight weight = new(metrics.FontWeight);
        // A link gets no padding. An icon-only button gets padding only when it shows a chevron,
        // and any other button uses the padding for its size.
        double pad = link ? 0 : IconOnly ? (ShowsChevron ? ButtonMetrics.IconOnlyMenuPadding : 0) : metrics.HorizontalPadding;
        // NaN clears the fixed height, so a link takes the height of its text.
        _root.Height = link ? double.NaN : metrics.Height;
        // Setting MinWidth to the height keeps an icon-only button at least as wide as it is tall.
        _root.MinWidth = IconOnly ? metrics.Height : 0;
        _stack.Margin = new Thickness(pad, 0, pad, 0);
        _label.Spacing = metrics.Gap;
        _icon.Glyph = Glyph;
        _icon.FontSize = metrics.IconSize;
        _icon.Width = metrics.IconFrame;
        _icon.Height = metrics.IconFrame;
        _icon.Visibility = string.IsNullOrEmpty(Glyph) ? Visibility.Collapsed : Visibility.Visible;
        _text.Text = label ?? string.Empty;
        _text.FontSize = metrics.FontSize;
        _text.FontWeight = weight;
        // A string label appears in LabelText unless the button is icon-only. The presenter shows
        // only non-string content, so the two are never visible together.
        _text.Visibility = label is null || IconOnly ? Visibility.Collapsed : Visibility.Visible;
        _text.TextLineBounds = link ? TextLineBounds.Full : TextLineBounds.Tight;
        _presenter.FontSize = metrics.FontSize;
        _presenter.FontWeight = weight;
        _presenter.Visibility = label is not null || IconOnly || Content is null ? Visibility.Collapsed : Visibility.Visible;
        _chevron.FontSize = ButtonMetrics.ChevronSize;
        _chevron.Visibility = ShowsChevron ? Visibility.Visible : Visibility.Collapsed;
        if (_forcedFocus is not null)
            _forcedFocus.Visibility = ForcedState == PrefabForcedState.Focus ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ShowLook(bool animate)
    {
        // A disabled button shows neither hover nor pressed, even when ForcedState asks for one.
        bool hovering = IsEnabled && (IsPointerOver || ForcedState == PrefabForcedState.Hover);
        bool pressed = IsEnabled && (IsPressed || ForcedState == PrefabForcedState.Pressed);
        VisualStateManager.GoToState(this, LookState(Role, IsDestructive, IsOn, hovering, pressed), animate);
        // A link signals hover with an underline on its label text.
        if (_text is not null) _text.TextDecorations = Role is PrefabButtonRole.Link && hovering ? TextDecorations.Underline : TextDecorations.None;
    }

    /// <summary>
    /// A toggle or an options menu presents as such, so assistive technology can
    /// announce on versus off and expanded versus collapsed; every other button's
    /// peer is the platform's own.
    /// </summary>
    private sealed class Peer(PrefabButton owner) : ButtonAutomationPeer(owner), IToggleProvider, IExpandCollapseProvider
    {
        /// <summary>
        /// The button counts as a toggle only when IsOn has a local value, including a binding or
        /// an explicit false; a value from a style setter does not count.
        /// </summary>
        private bool IsToggle => Owner.ReadLocalValue(IsOnProperty) != DependencyProperty.UnsetValue;

        public ToggleState ToggleState => owner.IsOn ? ToggleState.On : ToggleState.Off;

        public ExpandCollapseState ExpandCollapseState =>
            owner.Flyout is { IsOpen: true } ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

        /// <summary>
        /// Toggle only invokes the button, so IsOn changes only if the click handling sets it.
        /// </summary>
        public void Toggle() => Invoke();

        public void Expand()
        {
            // Expand does nothing when the flyout is already open or there is none.
            if (owner.Flyout is { IsOpen: false } flyout) flyout.ShowAt(owner);
        }

        public void Collapse() => owner.Flyout?.Hide();

        /// <summary>
        /// Each pattern is offered only when it applies, and every other request goes to the base
        /// button peer.
        /// </summary>
        protected override object? GetPatternCore(PatternInterface patternInterface)
            => patternInterface switch
            {
                PatternInterface.ExpandCollapse when owner.Flyout is not null => this,
                PatternInterface.Toggle when IsToggle => this,
                _ => base.GetPatternCore(patternInterface),
            };
    }
}
