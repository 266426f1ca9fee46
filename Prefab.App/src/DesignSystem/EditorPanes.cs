/*
 * Lays out a list pane, an editor pane and an optional resizable panel from a control template,
 * and keeps the list's sections in step with one shared selection. Items added to ListContent are
 * copied into the template's list host, and each PaneListSection among them is subscribed once for
 * selection moves, row replacement and arrow keys running off its ends. Search text flows both
 * ways between the SearchText property and the template's search field. Dragging the panel handle
 * rewrites PanelWidth, which Fit clamps and applies to the root grid's third column. Window
 * activation is forwarded to every section.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.System;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The shape several Prefab editors share: a searchable entity list on one
/// side and the selected entity's editor on the other, with an optional
/// resizable panel.
/// </summary>
[Microsoft.UI.Xaml.Markup.ContentProperty(Name = nameof(ListContent))]
public sealed class EditorPanes : Control
{
    // The list's default width and the editor's minimum width.
    public const double ListWidth = 280;
    public const double EditorMinimum = 380;

    /// <summary>
    /// Changing any property registered with OnPartsChanged re-runs ShowParts, so visibility,
    /// placeholder, hint and automation name follow the property at once.
    /// </summary>
    public static readonly DependencyProperty ListFooterProperty = DependencyProperty.Register(
        nameof(ListFooter), typeof(object), typeof(EditorPanes), new PropertyMetadata(null, OnPartsChanged));
    public static readonly DependencyProperty EditorHeaderProperty = DependencyProperty.Register(
        nameof(EditorHeader), typeof(object), typeof(EditorPanes), new PropertyMetadata(null));
    public static readonly DependencyProperty EditorProperty = DependencyProperty.Register(
        nameof(Editor), typeof(object), typeof(EditorPanes), new PropertyMetadata(null, OnEditorChanged));
    public static readonly DependencyProperty EditorEmptyProperty = DependencyProperty.Register(
        nameof(EditorEmpty), typeof(object), typeof(EditorPanes), new PropertyMetadata(null, OnPartsChanged));
    public static readonly DependencyProperty PanelProperty = DependencyProperty.Register(
        nameof(Panel), typeof(object), typeof(EditorPanes), new PropertyMetadata(null));
    public static readonly DependencyProperty ShowsSearchProperty = DependencyProperty.Register(
        nameof(ShowsSearch), typeof(bool), typeof(EditorPanes), new PropertyMetadata(true, OnPartsChanged));
    public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
        nameof(SearchText), typeof(string), typeof(EditorPanes), new PropertyMetadata(string.Empty, OnSearchTextChanged));
    public static readonly DependencyProperty SearchPlaceholderProperty = DependencyProperty.Register(
        nameof(SearchPlaceholder), typeof(string), typeof(EditorPanes), new PropertyMetadata("Search", OnPartsChanged));
    public static readonly DependencyProperty SearchNameProperty = DependencyProperty.Register(
        nameof(SearchName), typeof(string), typeof(EditorPanes), new PropertyMetadata(string.Empty, OnPartsChanged));
    public static readonly DependencyProperty SearchShortcutHintProperty = DependencyProperty.Register(
        nameof(SearchShortcutHint), typeof(string), typeof(EditorPanes), new PropertyMetadata("Ctrl+F", OnPartsChanged));
    public static readonly DependencyProperty PanelWidthProperty = DependencyProperty.Register(
        nameof(PanelWidth), typeof(double), typeof(EditorPanes), new PropertyMetadata(ListWidth, OnWidthChanged));
    public static readonly DependencyProperty PanelMinWidthProperty = DependencyProperty.Register(
        nameof(PanelMinWidth), typeof(double), typeof(EditorPanes), new PropertyMetadata(250d, OnWidthChanged));
    public static readonly DependencyProperty PanelMaxWidthProperty = DependencyProperty.Register(
        nameof(PanelMaxWidth), typeof(double), typeof(EditorPanes), new PropertyMetadata(450d, OnWidthChanged));

    /// <summary>
    /// Template parts stay null until OnApplyTemplate runs, and may stay null if the template lacks
    /// them, so every use is null-checked.
    /// </summary>
    Grid? _root;
    StackPanel? _listHost;
    SearchField? _search;
    UIElement? _footerHost;
    ScrollViewer? _editorScroll;
    UIElement? _editorEmpty;
    FrameworkElement? _handle;
    /// <summary>
    /// Drag state: the pointer X and fitted panel width captured on press are the baseline for
    /// every later move.
    /// </summary>
    bool _dragging;
    double _dragFromX;
    double _dragFromWidth;
    /// <summary>
    /// Any add, remove or replace here re-runs ShowList, which rewires sections and rebuilds the
    /// list host's children.
    /// </summary>
    readonly ObservableCollection<UIElement> _listContent = new();
    /// <summary>
    /// Sections whose events this control has subscribed to, so a section is never wired twice and
    /// can be unwired once it leaves the list.
    /// </summary>
    readonly List<PaneListSection> _hooked = new();
    /// <summary>
    /// Assumed active until the window reports otherwise. It is handed to sections whose rows are
    /// replaced.
    /// </summary>
    bool _windowActive = true;

    public EditorPanes()
    {
        _listContent.CollectionChanged += (_, _) => ShowList();
        SizeChanged += (_, _) => Fit();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        // Ctrl+F focuses the search field from anywhere in the window.
        var find = new KeyboardAccelerator { Key = VirtualKey.F, Modifiers = VirtualKeyModifiers.Control };
        // The key press counts as handled only when search is shown and focus actually moved, so
        // otherwise Ctrl+F stays free for other handlers.
        find.Invoked += (_, args) => args.Handled = ShowsSearch && FocusSearch();
        KeyboardAccelerators.Add(find);
        // Hidden placement keeps the shortcut from appearing as a tooltip on this control.
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>The list pane's content; its sections are wired for selection.</summary>
    public IList<UIElement> ListContent => _listContent;
    public object? ListFooter { get => GetValue(ListFooterProperty); set => SetValue(ListFooterProperty, value); }
    public object? EditorHeader { get => GetValue(EditorHeaderProperty); set => SetValue(EditorHeaderProperty, value); }
    public object? Editor { get => GetValue(EditorProperty); set => SetValue(EditorProperty, value); }
    /// <summary>Shown in the editor pane while nothing is selected.</summary>
    public object? EditorEmpty { get => GetValue(EditorEmptyProperty); set => SetValue(EditorEmptyProperty, value); }
    /// <summary>The optional third pane.</summary>
    public object? Panel { get => GetValue(PanelProperty); set => SetValue(PanelProperty, value); }
    public bool ShowsSearch { get => (bool)GetValue(ShowsSearchProperty); set => SetValue(ShowsSearchProperty, value); }
    /// <summary>The query, two-way bound to the field. Setting it filters.</summary>
    public string SearchText { get => (string)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value ?? string.Empty); }
    public string SearchPlaceholder { get => (string)GetValue(SearchPlaceholderProperty); set => SetValue(SearchPlaceholderProperty, value); }
    public string SearchName { get => (string)GetValue(SearchNameProperty); set => SetValue(SearchNameProperty, value); }
    /// <summary>The shortcut hint the search field shows.</summary>
    public string SearchShortcutHint { get => (string)GetValue(SearchShortcutHintProperty); set => SetValue(SearchShortcutHintProperty, value); }
    /// <summary>The selected row's Id, or null.</summary>
    public object? SelectedId { get; private set; }

    public double PanelWidth { get => (double)GetValue(PanelWidthProperty); set => SetValue(PanelWidthProperty, value); }
    public double PanelMinWidth { get => (double)GetValue(PanelMinWidthProperty); set => SetValue(PanelMinWidthProperty, value); }
    public double PanelMaxWidth { get => (double)GetValue(PanelMaxWidthProperty); set => SetValue(PanelMaxWidthProperty, value); }

    public event TypedEventHandler<EditorPanes, string>? SearchChanged;
    public event TypedEventHandler<EditorPanes, object?>? SelectionChanged;
    public event TypedEventHandler<EditorPanes, double>? PanelWidthChanged;

    /// <summary>
    /// Focuses the search field, for the Find accelerator.
    /// </summary>
    public bool FocusSearch() => ShowsSearch && _search?.FocusSearch() == true;

    /// <summary>Selects the row for this Id, in every section.</summary>
    public void Select(object? id)
    {
        // No SelectionChanged is raised here. Only a user move inside a section raises it.
        SelectedId = id;
        foreach (var section in Sections) section.ApplySelection(id);
    }

    /// <summary>
    /// Only PaneListSection items take part in selection and arrow-key hand-off, in list order.
    /// Other elements are just shown.
    /// </summary>
    IEnumerable<PaneListSection> Sections => _listContent.OfType<PaneListSection>();

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Each part is fetched with an as-cast, so a missing or differently typed part leaves its
        // field null.
        _root = GetTemplateChild("Root") as Grid;
        _listHost = GetTemplateChild("ListHost") as StackPanel;
        _search = GetTemplateChild("Search") as SearchField;
        _footerHost = GetTemplateChild("FooterHost") as UIElement;
        _editorScroll = GetTemplateChild("EditorScroll") as ScrollViewer;
        _editorEmpty = GetTemplateChild("EditorEmptyPresenter") as UIElement;
        _handle = GetTemplateChild("PanelHandle") as FrameworkElement;
        if (_search is not null)
        {
            // The field starts with any text already set on the property. Its edits then write
            // back through SearchText, and the guard in OnSearchTextChanged stops the echo.
            _search.Text = SearchText;
            _search.TextChanged += (_, text) => SearchText = text;
        }
        if (_handle is { } handle)
        {
            handle.PointerEntered += (_, _) => ShowResizeCursor(true);
            // On exit the cursor stays as a resize cursor while a drag is in progress, because the
            // pointer can leave the thin handle during a drag.
            handle.PointerExited += (_, _) => ShowResizeCursor(_dragging);
            handle.PointerPressed += OnHandlePressed;
            handle.PointerMoved += OnHandleMoved;
            handle.PointerReleased += OnHandleReleased;
            // Cancel and capture loss end a drag the same way a release does.
            handle.PointerCanceled += OnHandleReleased;
            handle.PointerCaptureLost += OnHandleReleased;
        }
        // Now that the parts exist, the list, visibility and panel width are applied once.
        ShowList();
        ShowParts();
        Fit();
    }

    // Unwires sections that have left the list and wires only those this
    // host has not already wired.
    void ShowList()
    {
        // ToList snapshots the difference before _hooked is modified, since Except is evaluated
        // lazily over it.
        foreach (var section in _hooked.Except(Sections).ToList())
        {
            section.SelectionMoved -= OnSelectionMoved;
            section.RowsReplaced -= OnRowsReplaced;
            section.EdgeReached -= OnEdgeReached;
            _hooked.Remove(section);
        }
        foreach (var section in Sections.Except(_hooked).ToList())
        {
            section.SelectionMoved += OnSelectionMoved;
            section.RowsReplaced += OnRowsReplaced;
            section.EdgeReached += OnEdgeReached;
            // A newly wired section immediately shows the current selection.
            section.ApplySelection(SelectedId);
            _hooked.Add(section);
        }
        // Wiring happens even before the template is applied. Only the visual copy waits for the
        // list host.
        if (_listHost is null) return;
        // The host is rebuilt from scratch so its children always match _listContent's order.
        _listHost.Children.Clear();
        foreach (var element in _listContent) _listHost.Children.Add(element);
    }

    void OnSelectionMoved(PaneListSection section, PaneListRow? row)
    {
        // A null row clears the selection. The section that moved already shows the change, so
        // only the others are updated.
        SelectedId = row?.Id;
        foreach (var other in Sections)
            if (!ReferenceEquals(other, section)) other.ApplySelection(SelectedId);
        SelectionChanged?.Invoke(this, SelectedId);
    }

    void OnRowsReplaced(PaneListSection section)
    {
        // Replaced rows lose their selection and activation look, so both are reapplied.
        section.ApplySelection(SelectedId);
        section.SetWindowActive(_windowActive);
    }

    /// <summary>
    /// An arrow key has run off a section's ends. The next visible section
    /// in that direction that accepts focus takes it: from above when
    /// moving down, from below when moving up.
    /// </summary>
    bool OnEdgeReached(PaneListSection section, int direction)
    {
        // Hidden sections are skipped. For visible sections A, B and C, a down move (direction 1)
        // off A tries B, then C. A section that is not visible gets an index of -1 and returns
        // false.
        var visible = Sections.Where(candidate => candidate.Visibility == Visibility.Visible).ToList();
        var index = visible.IndexOf(section);
        if (index < 0) return false;
        for (var next = index + direction; next >= 0 && next < visible.Count; next += direction)
            if (direction > 0 ? visible[next].FocusFromAbove() : visible[next].FocusFromBelow()) return true;
        // False tells the section no other section took focus.
        return false;
    }

    // ---- Window activation ----
    //
    // Sections are told whether the window is active, so they can draw
    // their selection accordingly.

    void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (App.Window is { } window)
        {
            // Removing first keeps the handler single if Loaded fires again without an Unloaded in
            // between.
            window.Activated -= OnWindowActivated;
            window.Activated += OnWindowActivated;
        }
        Fit();
    }

    void OnUnloaded(object sender, RoutedEventArgs args)
    {
        if (App.Window is { } window) window.Activated -= OnWindowActivated;
    }

    void OnWindowActivated(object sender, WindowActivatedEventArgs args)
    {
        // Both code and pointer activation count as active. Only Deactivated turns it off.
        _windowActive = args.WindowActivationState != WindowActivationState.Deactivated;
        foreach (var section in Sections) section.SetWindowActive(_windowActive);
    }

    static void OnPartsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
        => ((EditorPanes)sender).ShowParts();

    static void OnEditorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
        => ((EditorPanes)sender)._editorScroll?.ChangeView(null, 0, null, disableAnimation: true);

    static void OnSearchTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var host = (EditorPanes)sender;
        var text = (string)change.NewValue;
        // Two-way: the binding may be what set this, in which case the
        // field already shows it.
        if (host._search is { } search && search.Text != text) search.Text = text;
        // Raised for every change, whether it came from the field or from code.
        host.SearchChanged?.Invoke(host, text);
    }

    void ShowParts()
    {
        if (_search is not null)
        {
            _search.Visibility = Shown(ShowsSearch);
            _search.PlaceholderText = SearchPlaceholder;
            _search.ShortcutHint = SearchShortcutHint;
            AutomationProperties.SetName(_search, SearchName);
        }
        if (_footerHost is not null) _footerHost.Visibility = Shown(ListFooter is not null);
        // While EditorEmpty holds content, the editor scroller is collapsed and the empty
        // presenter shown, and the reverse when it is null.
        if (_editorScroll is not null) _editorScroll.Visibility = Shown(EditorEmpty is null);
        if (_editorEmpty is not null) _editorEmpty.Visibility = Shown(EditorEmpty is not null);
    }

    static void OnWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
        => ((EditorPanes)sender).Fit();

    public double FittedPanelWidth
        => PanelFit.Width(Math.Clamp(PanelWidth, PanelMinWidth, Math.Max(PanelMinWidth, PanelMaxWidth)), ActualWidth, 660);

    void Fit()
    {
        // Without a third column there is no panel to size.
        if (_root is null || _root.ColumnDefinitions.Count < 3) return;
        _root.ColumnDefinitions[2].Width = new GridLength(FittedPanelWidth);
    }

    void ShowResizeCursor(bool resizing)
        => ProtectedCursor = resizing ? InputSystemCursor.Create(InputSystemCursorShape.SizeWestEast) : null!;

    void OnHandlePressed(object sender, PointerRoutedEventArgs args)
    {
        // Without capture, moves outside the handle would be missed, so no drag starts.
        if (_handle?.CapturePointer(args.Pointer) != true) return;
        _dragging = true;
        _dragFromX = args.GetCurrentPoint(this).Position.X;
        // The baseline is the width as drawn, not the raw PanelWidth, so the panel does not jump
        // on the first move.
        _dragFromWidth = FittedPanelWidth;
        args.Handled = true;
    }

    void OnHandleMoved(object sender, PointerRoutedEventArgs args)
    {
        if (!_dragging) return;
        var dragged = args.GetCurrentPoint(this).Position.X - _dragFromX;
        // The panel sits right of the handle, so moving left widens it. From 300, a 40-pixel move
        // left gives 300 - (-40) = 340, clamped to the range. Setting PanelWidth refits through
        // OnWidthChanged.
        PanelWidth = Math.Clamp(_dragFromWidth - dragged, PanelMinWidth, Math.Max(PanelMinWidth, PanelMaxWidth));
        args.Handled = true;
    }

    void OnHandleReleased(object sender, PointerRoutedEventArgs args)
    {
        if (!_dragging) return;
        // Cleared before capture is released, because releasing raises PointerCaptureLost, which
        // must then find no drag and return.
        _dragging = false;
        _handle?.ReleasePointerCapture(args.Pointer);
        ShowResizeCursor(false);
        // Reported once, at the end of a drag, not on each move or on a width set from code.
        PanelWidthChanged?.Invoke(this, PanelWidth);
    }

    static Visibility Shown(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;
}
