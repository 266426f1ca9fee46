using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A top-level page: an icon, a word, and optionally a count.
/// </summary>
public sealed class PrefabTab : SelectorBarItem
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(PrefabTab), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Only Count has a change callback; Glyph and CountTint changes do not refresh the spoken name
    /// or badge.
    /// </summary>
    public static readonly DependencyProperty CountProperty =
        DependencyProperty.Register(nameof(Count), typeof(int), typeof(PrefabTab), new PropertyMetadata(NoCount, Changed));

    public static readonly DependencyProperty CountTintProperty =
        DependencyProperty.Register(nameof(CountTint), typeof(Brush), typeof(PrefabTab), new PropertyMetadata(null));

    /// <summary>
    /// No count: the badge is hidden and the spoken name carries no number.
    /// </summary>
    public const int NoCount = -1;

    public PrefabTab()
    {
        // Keep the spoken name in step with the tab's text.
        RegisterPropertyChangedCallback(TextProperty, (_, _) => Show());
    }

    /// <summary>
    /// Sets or retrieves the text that renders as a glyph icon.
    /// </summary>
    public string? Glyph
    {
        get { return (string?)GetValue(GlyphProperty); }
        set { SetValue(GlyphProperty, value); }
    }


    /// <summary>
    /// Sets or retrieves the count, or <see cref="NoCount"/> when the section has none.
    /// </summary>
    /// <remarks>
    /// The badge is shown only for a count above zero.
    /// </remarks>
    public int Count
    {
        get { return (int)GetValue(CountProperty); }
        set { SetValue(CountProperty, value); }
    }

    /// <summary>
    /// Sets or retrieves the foreground of the count, for a tab that announces rather than frames.
    /// </summary>
    public Brush? CountTint
    {
        get { return (Brush?)GetValue(CountTintProperty); }
        set { SetValue(CountTintProperty, value); }
    }

    /// <summary>
    /// The name an assistive technology announces for this tab.
    /// </summary>
    /// <remarks>
    /// The number is readable whether or not it is displayed: "Mail, 3" for a count, "Mail"
    /// for none. Factored out so that contract is checkable without a window.
    /// </remarks>
    /// <param name="title">The page's word.</param>
    /// <param name="count"><see cref="NoCount"/>, or zero for "nothing here".</param>
    public static string SpokenName(string title, int count)
    {
        // Any negative count, not only NoCount, is spoken as the bare title; zero is spoken,
        // giving "Mail, 0".
        return count < 0 ? title : title + ", " + count;
    }

    /// <summary>
    /// Applying the template gives the first chance to reach the badge part, so the badge is synced
    /// here.
    /// </summary>
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new Peer(this);
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((PrefabTab)sender).Show();
    }

    private void Show()
    {
        // The name is written before the template check so it is correct even before the template
        // is applied.
        AutomationProperties.SetName(this, SpokenName(Text, Count));

        if (GetTemplateChild("Badge") is CountBadge badge)
        {
            // Clamped so the badge never holds a negative number while NoCount is in effect.
            badge.Value = Math.Max(Count, 0);
            // Zero hides the badge but is still announced, so "nothing here" stays audible without
            // a visible 0.
            badge.Visibility = Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// A SelectorBarItem that says it is a tab item.
    /// </summary>
    private sealed class Peer : SelectorBarItemAutomationPeer
    {
        public Peer(PrefabTab owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Reported as a tab item so assistive technology pairs it with the bar's Tab control type.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.TabItem;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            // Fixed English string; it is not localized.
            return "tab";
        }
    }
}
