using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>A foldable pane section's header:
/// uppercase title, item-count Accessory, a leading chevron whose glyph is the
/// disclosure state. A real Button, so it takes Tab and Enter/Space and clicks
/// as themselves.</summary>
public sealed class PaneSectionFold : Button
{
    private string _title = string.Empty;
    private string _count = string.Empty;
    private bool _expanded = true;

    /// <summary>
    /// Called by the section on every redraw. The template may not exist yet, so the values are
    /// stored for OnApplyTemplate.
    /// </summary>
    internal void Show(string title, string count, bool expanded)
    {
        _title = title;
        _count = count;
        _expanded = expanded;
        // Example: a title "Files" with count "3" reads as "Files, 3". With no count, only the
        // title is read.
        AutomationProperties.SetName(this, count.Length > 0 ? $"{title}, {count}" : title);
        AutomationProperties.SetHeadingLevel(this, AutomationHeadingLevel.Level2);
        ShowParts();
    }

    protected override void OnApplyTemplate(
    )
    {
        base.OnApplyTemplate();
        ShowParts();
    }

    protected override AutomationPeer OnCreateAutomationPeer(
    ) =>
        new Peer(this);

    private void ShowParts(
    )
    {
        if (GetTemplateChild("TitleText") is not TextBlock titleText ||
            GetTemplateChild("CountText") is not TextBlock countText ||
            GetTemplateChild("Chevron") is not FontIcon chevron)
        {
            return;
        }

        // Only the displayed text is uppercased; the automation name keeps the original case.
        titleText.Text = _title.ToUpper(CultureInfo.CurrentCulture);
        countText.Text = _count;
        chevron.Glyph = _expanded ? "\uE70D" : "\uE76C";
    }

    /// <summary>A fold is a disclosure, not a plain button: its peer wears
    /// ExpandCollapse, like the headers of Windows' own NavigationView.
    /// IsExpanded is the state the chevron already shows; expanding or
    /// collapsing invokes the button when the state differs.</summary>
    internal sealed class Peer(PaneSectionFold owner) : ButtonAutomationPeer(owner), IExpandCollapseProvider
    {
        public ExpandCollapseState ExpandCollapseState =>
            owner._expanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

        /// <summary>
        /// Each call flips the state through the button's click, so it is guarded to act only when
        /// the state really changes.
        /// </summary>
        public void Expand(
        )
        {
            if (!owner._expanded)
            {
                Invoke();
            }
        }

        public void Collapse(
        )
        {
            if (owner._expanded)
            {
                Invoke();
            }
        }

        protected override object GetPatternCore(
            PatternInterface patternInterface
        ) =>
            patternInterface == PatternInterface.ExpandCollapse ? this : base.GetPatternCore(patternInterface);
    }
}
