/*
 * A button heading whose state arrives only through Show, which its owning Disclosure calls. Show
 * caches title, glyph, summary, warning flag and expansion in fields and then writes them into
 * named template parts. OnApplyTemplate writes the same cached values again, so a Show call made
 * before the template exists still appears once the parts are created. The nested peer reports the
 * cached expansion. Its Expand and Collapse go through Invoke, which clicks the button, so the
 * owner's click handler toggles the state and calls Show back.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The heading a <see cref="Disclosure"/> folds: a <see cref="Button"/> showing
/// a title, an optional glyph, a summary or warning line and a chevron.
/// </summary>
public sealed class DisclosureHeading : Button
{
    private string _title = string.Empty;
    private string _glyph = string.Empty;
    private string _summary = string.Empty;
    private bool _warning;
    private bool _expanded;

    public DisclosureHeading() { }

    /// <summary>Fills the heading's named parts; internal to the assembly, called by its owner.</summary>
    /// <remarks>
    /// Raises the expand-collapse state change only when the expansion's value changes.
    /// </remarks>
    internal void Show(string title, string glyph, string summary, bool warning, bool expanded)
    {
        // Compared before the field is overwritten; otherwise changed would always be false.
        bool changed = expanded != _expanded;
        _title = title;
        _glyph = glyph;
        _summary = summary;
        _warning = warning;
        _expanded = expanded;

        AutomationProperties.SetName(this, title);
        // The owner passes an empty summary while expanded, so the help text clears on expansion.
        AutomationProperties.SetHelpText(this, summary);
        AutomationProperties.SetHeadingLevel(this, AutomationHeadingLevel.Level2);
        ShowParts();

        // Raised only for a real flip and only when a peer already exists; nothing is raised
        // otherwise.
        if (changed &&
            FrameworkElementAutomationPeer.FromElement(this) is { } peer)
        {
            // The old value is the opposite of the new one: expanded true reports Collapsed to
            // Expanded.
            peer.RaisePropertyChangedEvent(
                ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                expanded ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded,
                expanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
        }
    }

    /// <inheritdoc />
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The parts exist only now, so values cached by earlier Show calls are written here.
        ShowParts();
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private void ShowParts()
    {
        // If any of the five parts is missing or of another type, nothing is written; the cached
        // fields wait for the next call.
        if (GetTemplateChild("TitleText") is not TextBlock title ||
            GetTemplateChild("SummaryText") is not TextBlock summary ||
            GetTemplateChild("WarningText") is not TextBlock warning ||
            GetTemplateChild("Icon") is not FontIcon icon ||
            GetTemplateChild("Chevron") is not FontIcon chevron)
        {
            return;
        }

        title.Text = _title;
        icon.Glyph = _glyph;
        icon.Visibility = _glyph.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        summary.Text = _summary;
        // Both blocks get the same text and visibility picks one: summary "x" with warning true
        // shows only the warning block, and an empty summary hides both.
        warning.Text = _summary;
        summary.Visibility = _summary.Length > 0 && !_warning ? Visibility.Visible : Visibility.Collapsed;
        warning.Visibility = _summary.Length > 0 && _warning ? Visibility.Visible : Visibility.Collapsed;
        // One chevron glyph for expanded, another for collapsed.
        chevron.Glyph = _expanded ? "\uE70D" : "\uE76C";
    }

    /// <summary>
    /// A Button peer that also answers ExpandCollapse.
    /// </summary>
    private sealed class Peer : ButtonAutomationPeer, IExpandCollapseProvider
    {
        private readonly DisclosureHeading _owner;

        public Peer(DisclosureHeading owner) : base(owner)
        {
            _owner = owner;
        }

        /// <inheritdoc />
        public ExpandCollapseState ExpandCollapseState
            => _owner._expanded
                ? ExpandCollapseState.Expanded
                : ExpandCollapseState.Collapsed;

        /// <inheritdoc />
        public void Expand()
        {
            // Invoke clicks the heading, and the owner's handler flips IsExpanded and calls Show,
            // which updates _expanded.
            if (!_owner._expanded)
            {
                Invoke();
            }
        }

        /// <inheritdoc />
        public void Collapse()
        {
            // The guard turns a Collapse on an already collapsed heading into a no-op rather than
            // a toggle.
            if (_owner._expanded)
            {
                Invoke();
            }
        }

        /// <inheritdoc />
        protected override object? GetPatternCore(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.ExpandCollapse ? this : base.GetPatternCore(patternInterface);
    }
}
