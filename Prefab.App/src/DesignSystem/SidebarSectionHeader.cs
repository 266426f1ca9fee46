/*
 * Heads a sidebar section: it shows a title and an optional count, and it sets the accessible
 * name, heading level, help text, tooltip, input and visual states from Title, Count, IsFoldable
 * and IsExpanded. A change to any of those four properties runs Show, which also updates the count
 * text and chevron found in OnApplyTemplate. Pointer and pressed changes only pick the look again
 * through ShowLook. A change to IsExpanded also raises an expand/collapse event through the custom
 * automation peer. Press and the peer's Expand and Collapse all go through the button peer's
 * Invoke, which raises the button's Click.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Globalization;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Heads a group of sections in the sidebar.
///
/// Shows a title and an optional count. When foldable it acts as a button
/// that expands or collapses its section. It reports that state to
/// assistive technology and shows hover and pressed looks. When it is not
/// foldable it is a plain level 2 heading that takes no input.
/// </summary>
public sealed class SidebarSectionHeader : Button
{
    /// <summary>
    /// Count holds this value by default. It hides the count text and keeps the count out of the
    /// accessible name; any other value, even a negative one, is shown.
    /// </summary>
    public const int NoCount = -1;

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(SidebarSectionHeader),
        new PropertyMetadata(string.Empty, Changed));
    public static readonly DependencyProperty CountProperty = DependencyProperty.Register(
        nameof(Count), typeof(int), typeof(SidebarSectionHeader),
        new PropertyMetadata(NoCount, Changed));
    public static readonly DependencyProperty IsFoldableProperty = DependencyProperty.Register(
        nameof(IsFoldable), typeof(bool), typeof(SidebarSectionHeader),
        new PropertyMetadata(false, Changed));
    /// <summary>
    /// Defaults to true. Unlike the other three properties, its callback also notifies assistive
    /// technology of the state change.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
        nameof(IsExpanded), typeof(bool), typeof(SidebarSectionHeader),
        new PropertyMetadata(true, OnExpandedChanged));

    /// <summary>
    /// Template parts stay null until OnApplyTemplate runs, or if the template lacks them, so Show
    /// checks each one before using it.
    /// </summary>
    private TextBlock _count;
    private FrameworkElement _chevron;

    public SidebarSectionHeader()
    {
        // These pass true so live pointer changes animate, while Show passes false so property
        // changes snap.
        RegisterPropertyChangedCallback(IsPointerOverProperty, (_, _) => ShowLook(true));
        RegisterPropertyChangedCallback(IsPressedProperty, (_, _) => ShowLook(true));
    }

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }
    public bool IsFoldable { get => (bool)GetValue(IsFoldableProperty); set => SetValue(IsFoldableProperty, value); }
    public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

    /// <summary>
    /// Acts like a user click. CreatePeerForElement yields this control's Peer, which derives from
    /// ButtonAutomationPeer, so the cast holds and Invoke raises Click.
    /// </summary>
    public void Press()
    {
        // A non-foldable or disabled header ignores Press entirely.
        if (!IsFoldable || !IsEnabled)
            return;

        (FrameworkElementAutomationPeer.CreatePeerForElement(this) as ButtonAutomationPeer)?.Invoke();
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _count = GetTemplateChild("CountText") as TextBlock;
        _chevron = GetTemplateChild("Chevron") as FrameworkElement;
        // Properties set before the template arrived found no parts, so this call brings the count
        // text and chevron up to date.
        Show();
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change) => ((SidebarSectionHeader)sender).Show();

    private static void OnExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var header = (SidebarSectionHeader)sender;
        header.Show();

        // FromElement only returns a peer that already exists, so the event is raised only once
        // something has created one. Going from true to false reports Expanded then Collapsed.
        if (FrameworkElementAutomationPeer.FromElement(header) is Peer peer)
            peer.RaisePropertyChangedEvent(
                ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                (bool)change.OldValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
                (bool)change.NewValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
    }

    private void Show()
    {
        var counted = Count != NoCount;
        // For example, Title "Presets" with Count 3 gives the name "Presets, 3".
        AutomationProperties.SetName(this, counted ? $"{Title}, {Count}" : Title);
        // A foldable header is reported as a button, not a heading.
        AutomationProperties.SetHeadingLevel(this, IsFoldable ? AutomationHeadingLevel.None : AutomationHeadingLevel.Level2);
        AutomationProperties.SetHelpText(this, IsFoldable ? (IsExpanded ? "Collapses the section" : "Expands the section") : string.Empty);
        // The tooltip names the action a click would take: an expanded "Presets" shows "Collapse
        // Presets". Null removes the tooltip.
        ToolTipService.SetToolTip(this, IsFoldable ? (IsExpanded ? "Collapse " + Title : "Expand " + Title) : null);
        // A non-foldable header takes no pointer or keyboard input at all.
        IsHitTestVisible = IsFoldable;
        IsTabStop = IsFoldable;

        if (_count is not null)
        {
            // The count is formatted in the current culture, so digit grouping follows the user's
            // settings.
            _count.Text = counted ? Count.ToString(CultureInfo.CurrentCulture) : string.Empty;
            _count.Visibility = counted ? Visibility.Visible : Visibility.Collapsed;
        }

        if (_chevron is not null)
            _chevron.Visibility = IsFoldable ? Visibility.Visible : Visibility.Collapsed;

        // A non-foldable header always uses FoldExpanded, whatever IsExpanded holds.
        VisualStateManager.GoToState(this, IsExpanded || !IsFoldable ? "FoldExpanded" : "FoldCollapsed", false);
        // Foldability may have just changed, so the look is picked again, without animation.
        ShowLook(false);
    }

    private void ShowLook(bool animate)
    {
        // A disabled or non-foldable header always rests. Pressed takes priority over hover.
        var interactive = IsFoldable && IsEnabled;
        VisualStateManager.GoToState(this,
            interactive && IsPressed ? "HeaderPressed" :
            interactive && IsPointerOver ? "HeaderHover" :
            "HeaderRest", animate);
    }

    private sealed class Peer : ButtonAutomationPeer, Microsoft.UI.Xaml.Automation.Provider.IExpandCollapseProvider
    {
        private readonly SidebarSectionHeader _self;

        public Peer(SidebarSectionHeader owner) : base(owner) => _self = owner;

        /// <summary>
        /// Read live from the owner, so it never goes stale.
        /// </summary>
        public ExpandCollapseState ExpandCollapseState => _self.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

        /// <summary>
        /// Expand invokes only when the header is collapsed, and Collapse only when it is expanded,
        /// so a call that asks for the current state does nothing.
        /// </summary>
        public void Expand() { if (!_self.IsExpanded) Invoke(); }
        public void Collapse() { if (_self.IsExpanded) Invoke(); }

        /// <summary>
        /// A non-foldable header is reported as plain text.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore() => _self.IsFoldable ? AutomationControlType.Button : AutomationControlType.Text;

        /// <summary>
        /// While not foldable, the Invoke and ExpandCollapse patterns are withheld, so assistive
        /// technology offers no action.
        /// </summary>
        protected override object GetPatternCore(PatternInterface patternInterface) => patternInterface switch
        {
            PatternInterface.ExpandCollapse => _self.IsFoldable ? this : null,
            PatternInterface.Invoke => _self.IsFoldable ? base.GetPatternCore(patternInterface) : null,
            _ => base.GetPatternCore(patternInterface),
        };
    }
}
