/*
 * Turns one TemplateRow into a selectable library entry whose look is driven by named template
 * parts and visual states. Show copies the row into dependency properties and then lets the card
 * or row subclass fill its own fields through Describe. Properties that change which parts appear
 * route through OnPartChanged, which collapses or reveals parts and re-picks the visual state.
 * Pointer overrides, selection, enablement and window activation all end in ShowState, which
 * passes four flags to LookState. Template parts only exist after OnApplyTemplate, so that
 * override re-applies both parts and state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Prefab.App.DesignSystem;
using Prefab.App.Shell;

namespace Prefab.App.Library;

/// <summary>
/// One template of the library, in either density: a card for the gallery or a row for the list.
///
/// The hover and pressed pictures are drawn by the template's visual states; the item picks the
/// state from its pointer, its selection and whether its window is active.
/// </summary>
public abstract class LibraryItem : GridViewItem
{
    private bool _pointerOver;
    private bool _pressed;
    /// <summary>
    /// Starts true, so an item that has never been told about its window shows the active selected
    /// picture.
    /// </summary>
    private bool _windowActive = true;

    protected LibraryItem()
    {
        // Selection and enablement changes re-pick the state with animation. A window activation
        // change through IsWindowActive snaps without animation.
        RegisterPropertyChangedCallback(SelectorItem.IsSelectedProperty, static (sender, _) => ((LibraryItem)sender).ShowState(animate: true));
        IsEnabledChanged += (_, _) => ShowState(animate: true);
    }

    public Guid Id { get; private set; }

    /// <summary>
    /// Holds no row until the first Show call, so reading it earlier gets null despite the
    /// non-nullable type.
    /// </summary>
    public TemplateRow Row { get; private set; } = default!;

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    /// <summary>
    /// Title, Foot and Since carry no change callback, because ShowParts never reads them and they
    /// decide no part's visibility.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(LibraryItem), new PropertyMetadata(string.Empty));

    public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        nameof(Description), typeof(string), typeof(LibraryItem), new PropertyMetadata(string.Empty, OnPartChanged));

    public string Foot { get => (string)GetValue(FootProperty); set => SetValue(FootProperty, value); }
    public static readonly DependencyProperty FootProperty = DependencyProperty.Register(
        nameof(Foot), typeof(string), typeof(LibraryItem), new PropertyMetadata(string.Empty));

    public string Since { get => (string)GetValue(SinceProperty); set => SetValue(SinceProperty, value); }
    public static readonly DependencyProperty SinceProperty = DependencyProperty.Register(
        nameof(Since), typeof(string), typeof(LibraryItem), new PropertyMetadata(string.Empty));

    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(LibraryItem), new PropertyMetadata("\uE8B7"));

    public string FirstTag { get => (string)GetValue(FirstTagProperty); set => SetValue(FirstTagProperty, value); }
    public static readonly DependencyProperty FirstTagProperty = DependencyProperty.Register(
        nameof(FirstTag), typeof(string), typeof(LibraryItem), new PropertyMetadata(string.Empty, OnPartChanged));

    public string SecondTag { get => (string)GetValue(SecondTagProperty); set => SetValue(SecondTagProperty, value); }
    public static readonly DependencyProperty SecondTagProperty = DependencyProperty.Register(
        nameof(SecondTag), typeof(string), typeof(LibraryItem), new PropertyMetadata(string.Empty, OnPartChanged));

    public bool IsFavourite { get => (bool)GetValue(IsFavouriteProperty); set => SetValue(IsFavouriteProperty, value); }
    public static readonly DependencyProperty IsFavouriteProperty = DependencyProperty.Register(
        nameof(IsFavourite), typeof(bool), typeof(LibraryItem), new PropertyMetadata(false, OnPartChanged));

    public bool ShowsStarter { get => (bool)GetValue(ShowsStarterProperty); set => SetValue(ShowsStarterProperty, value); }
    public static readonly DependencyProperty ShowsStarterProperty = DependencyProperty.Register(
        nameof(ShowsStarter), typeof(bool), typeof(LibraryItem), new PropertyMetadata(false, OnPartChanged));

    public PrefabForcedState ForcedState { get => (PrefabForcedState)GetValue(ForcedStateProperty); set => SetValue(ForcedStateProperty, value); }
    /// <summary>
    /// Changing ForcedState re-picks the state. Setting Hover or Pressed shows that picture with no
    /// pointer over the item, as long as the item is enabled.
    /// </summary>
    public static readonly DependencyProperty ForcedStateProperty = DependencyProperty.Register(
        nameof(ForcedState), typeof(PrefabForcedState), typeof(LibraryItem), new PropertyMetadata(PrefabForcedState.None, OnPartChanged));

    /// <summary>
    /// Whether the item's window is active; a selected item in an inactive window shows its
    /// inactive picture.
    /// </summary>
    internal bool IsWindowActive
    {
        get => _windowActive;
        set
        {
            // Assigning the value it already has returns early, so no redundant GoToState runs.
            if (_windowActive == value) { return; }
            _windowActive = value;
            ShowState(animate: false);
        }
    }

    /// <summary>The visual state of an item, decided from exactly these inputs.</summary>
    public static string LookState(bool selected, bool windowActive, bool hovering, bool pressed)
        => !selected
            ? (pressed ? "ItemPressed" : hovering ? "ItemHover" : "ItemRest")
            : windowActive
                ? (hovering ? "ItemSelectedHover" : "ItemSelected")
                : "ItemSelectedInactive";

    /// <summary>Fills the item from the live model - at bind and again when the window raises a row.</summary>
    public void Show(TemplateRow row, LibrarySection section, DateTimeOffset now)
    {
        // Show can run again on the same container, and each call overwrites every common field.
        // The common fields are set before Describe, so a subclass can rely on them.
        Id = row.Id;
        Row = row;
        Title = row.Name;
        Description = row.Description;
        IsFavourite = row.IsFavourite;
        ShowsStarter = LibraryWords.ShowsStarterBadge(row, section);
        // The age text is computed against the caller's now, so calling Show again with a later
        // time refreshes it.
        Since = LibraryWords.Ago(row.Template.UpdatedAt.ToDateTimeOffset(), now);

        Describe(row);
        // The spoken name depends on the section as well as the row, so the same template can be
        // announced differently per section.
        AutomationProperties.SetName(this, LibraryWords.Spoken(row, section));
        AutomationProperties.SetHelpText(this, "Double-click or press Enter to open");
    }

    protected abstract void Describe(TemplateRow row);

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Before the template is applied, GetTemplateChild finds nothing and ShowParts has no
        // effect. This call catches up on any part changes made during binding, and the state
        // snaps without animation.
        ShowParts();
        ShowState(animate: false);
    }

    protected override void OnPointerEntered(PointerRoutedEventArgs e) { base.OnPointerEntered(e); _pointerOver = true; ShowState(); }
    /// <summary>
    /// Leaving also clears pressed. A press dragged off the item and brought back then shows hover,
    /// not pressed.
    /// </summary>
    protected override void OnPointerExited(PointerRoutedEventArgs e) { base.OnPointerExited(e); _pointerOver = false; _pressed = false; ShowState(); }
    protected override void OnPointerPressed(PointerRoutedEventArgs e) { base.OnPointerPressed(e); _pressed = true; ShowState(); }
    protected override void OnPointerReleased(PointerRoutedEventArgs e) { base.OnPointerReleased(e); _pressed = false; ShowState(); }
    protected override void OnPointerCanceled(PointerRoutedEventArgs e) { base.OnPointerCanceled(e); _pressed = false; ShowState(); }
    protected override void OnPointerCaptureLost(PointerRoutedEventArgs e) { base.OnPointerCaptureLost(e); _pressed = false; ShowState(); }

    /// <summary>
    /// Any callback before the template exists only updates the state. The parts are fixed up later
    /// in OnApplyTemplate.
    /// </summary>
    private static void OnPartChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var item = (LibraryItem)sender;
        item.ShowParts();
        item.ShowState(animate: false);
    }

    private void ShowParts()
    {
        Shown("Star", IsFavourite);
        Shown("StarterBadge", ShowsStarter);
        Shown("DescriptionText", !string.IsNullOrEmpty(Description));
        Shown("FirstTagBadge", !string.IsNullOrEmpty(FirstTag));
        Shown("SecondTagBadge", !string.IsNullOrEmpty(SecondTag));
    }

    private void Shown(string part, bool condition)
    {
        // A template that lacks a named part is simply skipped, so a style may omit, for example,
        // the starter badge.
        if (GetTemplateChild(part) is UIElement element)
        {
            element.Visibility = condition ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Hover and pressed belong to a live pointer, so both vanish once the item stops taking input.
    /// </summary>
    private void ShowState(bool animate = true)
    {
        // When disabled, both flags are false even under ForcedState. For example, Hover with
        // IsEnabled false gives "ItemRest", or "ItemSelected" if the item is selected and its
        // window is active.
        bool hovering = IsEnabled && (_pointerOver || ForcedState == PrefabForcedState.Hover);
        bool pressed = IsEnabled && (_pressed || ForcedState == PrefabForcedState.Pressed);
        // A selected item ignores pressed entirely. Selected, active, hovering and pressed gives
        // "ItemSelectedHover", while the same flags with an inactive window give
        // "ItemSelectedInactive".
        VisualStateManager.GoToState(this, LookState(IsSelected, _windowActive, hovering, pressed), animate);
    }
}

/// <summary>A template as the gallery shows it - the 160px card.</summary>
public sealed class LibraryCard : LibraryItem
{
    public LibraryCard() => DefaultStyleKey = typeof(LibraryCard);

    /// <summary>
    /// A card sets only Foot and never touches the tags, so its tag badges stay collapsed while
    /// FirstTag and SecondTag keep their empty defaults.
    /// </summary>
    protected override void Describe(TemplateRow row) => Foot = LibraryWords.CardFoot(row);
}

/// <summary>A template as the list shows it - name, one-line purpose, then date, item count, tags.</summary>
public sealed class LibraryRow : LibraryItem
{
    public LibraryRow() => DefaultStyleKey = typeof(LibraryRow);

    protected override void Describe(TemplateRow row)
    {
        var tags = row.Template.Tags;
        Foot = LibraryWords.Items(row.NodeCount);
        // Only the first two tags appear. With one tag, SecondTag becomes empty, and the change
        // callback then collapses its badge; with three or more, the extras are dropped.
        FirstTag = tags.Count > 0 ? tags[0] : string.Empty;
        SecondTag = tags.Count > 1 ? tags[1] : string.Empty;
    }
}
