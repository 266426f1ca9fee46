using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Prefab.App.Structure;

/// <summary>
/// A card that can be pressed by tap, by Enter or Space, or through its automation peer.
///
/// A Button is a live target — it sits in the accessibility tree, carries a name and a role, and
/// Narrator and Voice Access can press it from anywhere on screen.
/// </summary>
public sealed class PressableControl : ContentControl
{
    public event EventHandler? Pressed;

    /// <summary>
    /// Whether this is the currently chosen node.
    /// </summary>
    internal bool IsChosen { get; set; }

    public PressableControl()
    {
        Style = DesignSystem.CanvasStyles.Card;
        // Handled stops the tap from also reaching the card's parents.
        Tapped += (_, args) =>
        {
            Pressed?.Invoke(this, EventArgs.Empty);
            args.Handled = true;
        };
        KeyDown += (_, args) =>
        {
            // Only Enter and Space press the card; every other key passes through unhandled.
            if (args.Key is not (VirtualKey.Enter or VirtualKey.Space))
            {
                return;
            }

            Pressed?.Invoke(this, EventArgs.Empty);
            args.Handled = true;
        };
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    /// <summary>
    /// Presents the control as an invokable button.
    /// </summary>
    private sealed class Peer : FrameworkElementAutomationPeer, IInvokeProvider
    {
        private readonly PressableControl _control;

        public Peer(PressableControl control) : base(control)
        {
            _control = control;
        }

        public void Invoke()
        {
            // Raises the same event as a tap or key, so Narrator and Voice Access press the card
            // exactly as a pointer does.
            _control.Pressed?.Invoke(_control, EventArgs.Empty);
        }

        protected override object? GetPatternCore(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.Invoke ? this : base.GetPatternCore(patternInterface);

        protected override AutomationControlType GetAutomationControlTypeCore() =>
            AutomationControlType.Button;

        protected override string GetClassNameCore() => nameof(PressableControl);

        protected override bool IsControlElementCore() => true;

        protected override bool IsContentElementCore() => true;

        /// <summary>
        /// Focusable, so the Enter and Space handling above can be reached from the keyboard.
        /// </summary>
        protected override bool IsKeyboardFocusableCore() => true;
    }
}
