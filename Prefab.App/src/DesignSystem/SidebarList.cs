using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The sidebar's list. Its containers are SidebarRows, and it lights the selected row's label
/// (SidebarItemLabel.Emphasis) by whether the window is active and the list has focus.
/// </summary>
public sealed class SidebarList : ListView
{
    public static readonly DependencyProperty IsWindowActiveProperty = DependencyProperty.Register(
        nameof(IsWindowActive), typeof(bool), typeof(SidebarList), new PropertyMetadata(true, Changed));
    public static readonly DependencyProperty IsListFocusedProperty = DependencyProperty.Register(
        nameof(IsListFocused), typeof(bool), typeof(SidebarList), new PropertyMetadata(false, Changed));
    /// <summary>Pins the focused look, for the design sheet.</summary>
    public static readonly DependencyProperty ForcedListFocusProperty = DependencyProperty.Register(
        nameof(ForcedListFocus), typeof(bool), typeof(SidebarList), new PropertyMetadata(false, Changed));

    public SidebarList()
    {
        SelectionChanged += (_, _) => ShowEmphasis();
        GotFocus += (_, _) => IsListFocused = true;
        // Moving between rows raises LostFocus and then GotFocus, so the list stays focused.
        LostFocus += (_, _) => IsListFocused = false;
        // A recycled row may still carry the emphasis of the item it showed before.
        ContainerContentChanging += (_, _) => DispatcherQueue.TryEnqueue(ShowEmphasis);
    }

    public bool IsWindowActive { get => (bool)GetValue(IsWindowActiveProperty); set => SetValue(IsWindowActiveProperty, value); }
    public bool IsListFocused { get => (bool)GetValue(IsListFocusedProperty); set => SetValue(IsListFocusedProperty, value); }
    public bool ForcedListFocus { get => (bool)GetValue(ForcedListFocusProperty); set => SetValue(ForcedListFocusProperty, value); }

    protected override DependencyObject GetContainerForItemOverride() => new SidebarRow();

    protected override bool IsItemItsOwnContainerOverride(object item) => item is SidebarRow;

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change) => ((SidebarList)sender).ShowEmphasis();

    /// <summary>Every realised row's label: the selected one lit, the rest plain.</summary>
    private void ShowEmphasis()
    {
        var lit = !IsWindowActive ? SidebarRowEmphasis.Inactive
            : IsListFocused || ForcedListFocus ? SidebarRowEmphasis.Key
            : SidebarRowEmphasis.Selected;
        for (var i = 0; i < Items.Count; i++)
        {
            if (ContainerFromIndex(i) is SidebarRow { } row && (row.Content as SidebarItemLabel ?? row.ContentTemplateRoot as SidebarItemLabel) is { } label)
            {
                label.Emphasis = row.IsSelected ? lit : SidebarRowEmphasis.None;
            }
        }
    }
}

/// <summary>One row of a SidebarList: a list item whose content is usually a SidebarItemLabel.</summary>
public sealed class SidebarRow : ListViewItem
{
    public SidebarRow() => DefaultStyleKey = typeof(SidebarRow);
}

/// <summary>
/// A sidebar row's words: an optional glyph, the title, an optional subtitle under it and an
/// optional badge at the end. Parts left empty collapse. Emphasis names the visual state.
/// </summary>
public sealed class SidebarItemLabel : Control
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(SidebarItemLabel), new PropertyMetadata(string.Empty, Changed));
    public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register(
        nameof(Subtitle), typeof(string), typeof(SidebarItemLabel), new PropertyMetadata(string.Empty, Changed));
    public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(
        nameof(Badge), typeof(string), typeof(SidebarItemLabel), new PropertyMetadata(string.Empty, Changed));
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(SidebarItemLabel), new PropertyMetadata(string.Empty, Changed));
    public static readonly DependencyProperty EmphasisProperty = DependencyProperty.Register(
        nameof(Emphasis), typeof(SidebarRowEmphasis), typeof(SidebarItemLabel), new PropertyMetadata(SidebarRowEmphasis.None, Changed));

    public SidebarItemLabel() => DefaultStyleKey = typeof(SidebarItemLabel);

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Subtitle { get => (string)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }
    public string Badge { get => (string)GetValue(BadgeProperty); set => SetValue(BadgeProperty, value); }
    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public SidebarRowEmphasis Emphasis { get => (SidebarRowEmphasis)GetValue(EmphasisProperty); set => SetValue(EmphasisProperty, value); }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change) => ((SidebarItemLabel)sender).Show();

    private void Show()
    {
        VisualStateManager.GoToState(this, Emphasis.ToString(), false);
        Collapse("Icon", Glyph);
        Collapse("SubtitleText", Subtitle);
        Collapse("BadgeText", Badge);
    }

    private void Collapse(string part, string? text)
    {
        if (GetTemplateChild(part) is UIElement element)
            element.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }
}
