using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Prefab.App.DesignSystem;

/// <summary>A control that answers hover and press like an activatable row or
/// button: a resting look, a hover look, a pressed look,
/// and a chosen look that the cursor, resting on it, overrides with its own
/// hover look. One template, one set of states, shared by every row and rail
/// item that composes it. IsFilled swaps in the filled look at rest, for the
/// rail's item.</summary>
public sealed class PanelRowButton : Button
{
    public static readonly DependencyProperty IsFilledProperty = DependencyProperty.Register(
        nameof(IsFilled), typeof(bool), typeof(PanelRowButton), new PropertyMetadata(false, Changed));

    public static readonly DependencyProperty IsChosenProperty = DependencyProperty.Register(
        nameof(IsChosen), typeof(bool), typeof(PanelRowButton), new PropertyMetadata(false, Changed));

    /// <summary>
    /// IsOn only raises the automation toggle event and does not change the look.
    /// </summary>
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
        nameof(IsOn), typeof(bool), typeof(PanelRowButton), new PropertyMetadata(false, OnChanged));

    public PanelRowButton(
    )
    {
        // The base Button does not switch these visual states for this template, so hover and
        // press changes are watched directly.
        RegisterPropertyChangedCallback(ButtonBase.IsPointerOverProperty, (_, _) => ShowLook());
        RegisterPropertyChangedCallback(ButtonBase.IsPressedProperty, (_, _) => ShowLook());
        IsEnabledChanged += (_, _) => ShowLook();
    }

    public bool IsFilled
    {
        get => (bool)GetValue(IsFilledProperty);
        set => SetValue(IsFilledProperty, value);
    }

    public bool IsChosen
    {
        get => (bool)GetValue(IsChosenProperty);
        set => SetValue(IsChosenProperty, value);
    }

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    /// <summary>The row's visual state name for the given conditions.</summary>
    public static string LookState(bool enabled, bool chosen, bool hovering, bool pressed) =>
        !enabled
            ? "PanelRowDisabled"
            : chosen
                ? hovering ? "PanelRowChosenHover" : "PanelRowChosen"
                : pressed
                    ? "PanelRowPressed"
                    : hovering ? "PanelRowHover" : "PanelRowRest";

    protected override void OnApplyTemplate(
    )
    {
        base.OnApplyTemplate();
        // Not animated, so the first look appears without a transition.
        ShowLook(false);
    }

    protected override AutomationPeer OnCreateAutomationPeer(
    ) =>
        new Peer(this);

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((PanelRowButton)sender).ShowLook(false);
    }

    private static void OnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        FrameworkElementAutomationPeer.FromElement((PanelRowButton)sender)
            ?.RaisePropertyChangedEvent(
                TogglePatternIdentifiers.ToggleStateProperty,
                (bool)change.OldValue ? ToggleState.On : ToggleState.Off,
                (bool)change.NewValue ? ToggleState.On : ToggleState.Off);
    }

    private void ShowLook(bool animate = true)
    {
        VisualStateManager.GoToState(this, LookState(IsEnabled, IsChosen, IsPointerOver, IsPressed), animate);
        // A separate group of states, always set without animation, that only changes on IsFilled.
        VisualStateManager.GoToState(this, IsFilled ? "PanelRowFilled" : "PanelRowBare", false);
    }

    /// <summary>A row opts into the toggle pattern by setting IsOn locally; a
    /// row that never sets it exposes no toggle pattern.</summary>
    private sealed class Peer(PanelRowButton owner) : ButtonAutomationPeer(owner), IToggleProvider
    {
        /// <summary>
        /// A value coming from a style or a binding default is not a local value, so only a row
        /// that sets IsOn itself counts as a toggle.
        /// </summary>
        private bool IsToggle =>
            !ReferenceEquals(((DependencyObject)owner).ReadLocalValue(IsOnProperty), DependencyProperty.UnsetValue);

        public ToggleState ToggleState => owner.IsOn ? ToggleState.On : ToggleState.Off;

        /// <summary>
        /// Toggling clicks the button; whatever handles the click updates IsOn, which then raises
        /// the state event.
        /// </summary>
        public void Toggle(
        ) =>
            Invoke();

        // Every other pattern, and Toggle on a plain row, is the base's answer.
        protected override object GetPatternCore(
            PatternInterface patternInterface
        ) =>
            patternInterface == PatternInterface.Toggle && IsToggle
                ? this
                : base.GetPatternCore(patternInterface);
    }
}
