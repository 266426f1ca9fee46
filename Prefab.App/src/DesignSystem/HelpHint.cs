using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A small help mark beside a heading: its Tip shows as the tooltip and is read out as help text.
/// </summary>
public sealed class HelpHint : Control
{
    public static readonly DependencyProperty TipProperty = DependencyProperty.Register(
        nameof(Tip), typeof(string), typeof(HelpHint), new PropertyMetadata(string.Empty, OnTipChanged));

    public HelpHint() => DefaultStyleKey = typeof(HelpHint);

    public string Tip { get => (string)GetValue(TipProperty); set => SetValue(TipProperty, value); }

    private static void OnTipChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var hint = (HelpHint)sender;
        ToolTipService.SetToolTip(hint, hint.Tip);
        AutomationProperties.SetHelpText(hint, hint.Tip);
    }
}
