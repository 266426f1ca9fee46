using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A button that chooses one of several. A RadioButton already joins its group:
/// Tab reaches one member, the arrows move within it and choose what they reach.
/// This class keeps that, and changes two things.
///
/// It honours <see cref="ForcedState"/>, so a reviewer can hold it still. And
/// <see cref="Chosen"/> announces a choice, also when the button chosen was
/// already chosen. Callers that restore a saved answer use <see cref="Show"/>
/// and stay silent.
/// </summary>
public abstract class ChoiceButton : RadioButton
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(ChoiceButton),
        new PropertyMetadata(string.Empty, Named));

    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(ChoiceButton),
        new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(ChoiceButton),
        new PropertyMetadata(string.Empty, Named));

    /// <summary>
    /// Changing the forced state restyles at once, without animation, so a pinned look appears
    /// immediately.
    /// </summary>
    public static readonly DependencyProperty ForcedStateProperty = DependencyProperty.Register(
        nameof(ForcedState), typeof(PrefabForcedState), typeof(ChoiceButton),
        new PropertyMetadata(PrefabForcedState.None, (sender, _) => ((ChoiceButton)sender).ShowState(false)));

    private bool _pointerOver;
    private bool _pressed;
    /// <summary>
    /// Set by Checked and cleared either by the following Click or on the next dispatcher turn,
    /// whichever comes first.
    /// </summary>
    private bool _justChosen;

    protected ChoiceButton()
    {
        RegisterPropertyChangedCallback(IsCheckedProperty, (_, _) => ShowState());
        IsEnabledChanged += (_, _) => ShowState();
        Checked += (_, _) =>
        {
            // Show sets Quiet, so restoring an answer never raises Chosen.
            if (Quiet) return;

            // The Click that follows this Checked must not announce it again.
            _justChosen = true;
            // The Checked that arrow keys cause gets no Click. Clearing on the next turn keeps a
            // later Click from being swallowed.
            DispatcherQueue?.TryEnqueue(() => _justChosen = false);
            Chosen?.Invoke(this, EventArgs.Empty);
        };

        Click += (_, _) =>
        {
            // Click follows Checked, so a choice is announced once either way.
            if (_justChosen) { _justChosen = false; return; }

            // Choosing the button that is already chosen raises no Checked,
            // so the choice is announced here.
            if (IsChecked is true) Chosen?.Invoke(this, EventArgs.Empty);
        };
    }

    public event EventHandler? Chosen;

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// Holds the look of hover or pressed on only when asked.
    public PrefabForcedState ForcedState
    {
        get => (PrefabForcedState)GetValue(ForcedStateProperty);
        set => SetValue(ForcedStateProperty, value);
    }

    /// <summary>
    /// Only true during Show. The finally resets it even if setting IsChecked throws.
    /// </summary>
    internal bool Quiet { get; set; }

    /// Shows a choice without announcing it: a restored answer or a pinned state.
    public void Show(bool chosen)
    {
        Quiet = true;
        try { IsChecked = chosen; }
        finally { Quiet = false; }
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The first state is applied without animation, so a freshly templated button does not
        // fade in.
        ShowState(animate: false);
    }

    protected override void OnPointerEntered(PointerRoutedEventArgs e)
    { base.OnPointerEntered(e); _pointerOver = true; ShowState(); }

    /// <summary>
    /// Leaving also ends a press, so the pressed look never outlives the pointer.
    /// </summary>
    protected override void OnPointerExited(PointerRoutedEventArgs e)
    { base.OnPointerExited(e); _pointerOver = false; _pressed = false; ShowState(); }

    protected override void OnPointerPressed(PointerRoutedEventArgs e)
    { base.OnPointerPressed(e); _pressed = true; ShowState(); }

    protected override void OnPointerReleased(PointerRoutedEventArgs e)
    { base.OnPointerReleased(e); _pressed = false; ShowState(); }

    protected override void OnPointerCanceled(PointerRoutedEventArgs e)
    { base.OnPointerCanceled(e); _pressed = false; ShowState(); }

    protected override void OnPointerCaptureLost(PointerRoutedEventArgs e)
    { base.OnPointerCaptureLost(e); _pressed = false; ShowState(); }

    /// Called when the title or message changes, after the accessible names are set.
    protected virtual void ShowNames() { }

    private void ShowState(bool animate = true)
    {
        // A forced Pressed implies hover too, matching a real press, which always happens under
        // the pointer.
        var hovering = _pointerOver || ForcedState is PrefabForcedState.Hover or PrefabForcedState.Pressed;
        var pressed = _pressed || ForcedState == PrefabForcedState.Pressed;

        VisualStateManager.GoToState(this, LookState(IsChecked is true, hovering, pressed), animate);
        // The disabled look is plain opacity, so the templates need no disabled state of their
        // own.
        Opacity = IsEnabled ? 1 : ButtonMetrics.DisabledOpacity;
    }

    /// <summary>
    /// Chosen outranks pressed, which outranks hover. A chosen button never shows pressed or hover.
    /// </summary>
    public static string LookState(bool chosen, bool hovering, bool pressed)
    {
        if (chosen) return "ChoiceSelected";
        if (pressed) return "ChoicePressed";
        return hovering ? "ChoiceHover" : "ChoiceRest";
    }

    /// <summary>
    /// Shared by Title and Message. Both names are reset from whichever changed.
    /// </summary>
    private static void Named(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var button = (ChoiceButton)sender;
        AutomationProperties.SetName(button, button.Title);
        AutomationProperties.SetHelpText(button, button.Message);
        button.ShowNames();
    }
}
