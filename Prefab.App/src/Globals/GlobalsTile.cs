/*
 * A WinUI button carrying glyph, value, label and tint properties for its template, plus an
 * IsChosen flag that makes it act as a toggle. Hover and press changes, template application and
 * IsChosen changes all pass through ShowLook, which moves the control to the single visual state
 * that LookState picks. Changing Value or Label rebuilds the accessible name. Changing IsChosen
 * also raises a toggle-state change through the automation peer, so assistive tools see an on/off
 * control.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.Globals;

public sealed class GlobalsTile : Button
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(GlobalsTile),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Value and Label share the Named callback, so either one changing refreshes the combined
    /// accessible name.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(string), typeof(GlobalsTile),
            new PropertyMetadata(string.Empty, Named));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(GlobalsTile),
            new PropertyMetadata(string.Empty, Named));

    public static readonly DependencyProperty TintProperty =
        DependencyProperty.Register(nameof(Tint), typeof(Brush), typeof(GlobalsTile),
            new PropertyMetadata(null));

    public static readonly DependencyProperty IsChosenProperty =
        DependencyProperty.Register(nameof(IsChosen), typeof(bool), typeof(GlobalsTile),
            new PropertyMetadata(false, Chosen));

    public GlobalsTile()
    {
        // These hooks are registered in the constructor so every hover or press change re-picks
        // the visual state with animation.
        RegisterPropertyChangedCallback(
            ButtonBase.IsPointerOverProperty,
            (_, _) => ShowLook(animate: true));
        RegisterPropertyChangedCallback(
            ButtonBase.IsPressedProperty,
            (_, _) => ShowLook(animate: true));
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public Brush Tint
    {
        get => (Brush)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    public bool IsChosen
    {
        get => (bool)GetValue(IsChosenProperty);
        set => SetValue(IsChosenProperty, value);
    }

    /// <summary>
    /// Chosen outranks pressed: chosen=true, hovering=false, pressed=true gives TileChosen, so
    /// pressing only shows when not chosen. Unchosen with hovering=true and pressed=true gives
    /// TilePressed.
    /// </summary>
    public static string LookState(bool chosen, bool hovering, bool pressed)
        => chosen
            ? (hovering ? "TileChosenHover" : "TileChosen")
            : (pressed ? "TilePressed" : (hovering ? "TileHover" : "TileRest"));

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The template's states are only reachable once it is applied, so the starting state is
        // set here, without animation.
        ShowLook(animate: false);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private static void Named(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var tile = (GlobalsTile)sender;

        // Trim drops the joining space when one part is empty: Value "" and Label "Sun" give
        // "Sun".
        AutomationProperties.SetName(tile, $"{tile.Value} {tile.Label}".Trim());
    }

    private static void Chosen(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var tile = (GlobalsTile)sender;

        tile.ShowLook(animate: false);

        // No event is raised when no peer has been created for the tile yet.
        if (FrameworkElementAutomationPeer.FromElement(tile) is { } peer)
            peer.RaisePropertyChangedEvent(
                TogglePatternIdentifiers.ToggleStateProperty,
                (bool)change.OldValue ? ToggleState.On : ToggleState.Off,
                (bool)change.NewValue ? ToggleState.On : ToggleState.Off);
    }

    private void ShowLook(bool animate)
        => VisualStateManager.GoToState(this, LookState(IsChosen, IsPointerOver, IsPressed), animate);

    private sealed class Peer(GlobalsTile tile)
        : ButtonAutomationPeer(tile), IToggleProvider
    {
        public ToggleState ToggleState => tile.IsChosen ? ToggleState.On : ToggleState.Off;

        /// <summary>
        /// Toggle only invokes the button; IsChosen changes only if the click's handling sets it.
        /// </summary>
        public void Toggle() => Invoke();

        /// <summary>
        /// Returning itself for Toggle exposes the toggle pattern alongside the base button
        /// patterns.
        /// </summary>
        protected override object GetPatternCore(PatternInterface patternInterface)
            => patternInterface == PatternInterface.Toggle ? this : base.GetPatternCore(patternInterface);
    }
}
