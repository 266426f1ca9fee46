/*
 * Keeps a section's rows in an observable collection that feeds a templated row list, and shows
 * either a plain header or a fold header above it. Every dependency property change and every
 * change to the collection runs ShowParts, which sets the parts' visibility, the count text,
 * tooltips, the automation name and the selection mode. ShowParts does nothing until
 * OnApplyTemplate has found all five template parts. Selection is held as a row id in _selectedId,
 * so it can be applied again after the template loads, the mode changes or the rows are rebuilt.
 * The _applying flag makes the list's SelectionChanged ignore changes the section makes itself, so
 * SelectionMoved reports only moves that came through the list.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.System;

namespace Prefab.App.DesignSystem;

/// <summary>A shared pane section: a flat SidebarHeader above its rows, or a
/// disclosure fold above anything (SidebarSection). The rows are a
/// keyboard-rich list of PaneListRows; <see cref="Placeholder"/> shows when the
/// section is empty and its fold is open.</summary>
[ContentProperty(Name = nameof(Rows))]
public sealed class PaneListSection : Control
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(PaneListSection), new PropertyMetadata(string.Empty, Changed));

    /// <summary>
    /// -1 means "use the row count": with Count -1 and three rows the header shows "3", and with
    /// Count 10 it shows "10" whatever the rows are.
    /// </summary>
    public static readonly DependencyProperty CountProperty = DependencyProperty.Register(
        nameof(Count), typeof(int), typeof(PaneListSection), new PropertyMetadata(-1, Changed));

    public static readonly DependencyProperty ShowsCountProperty = DependencyProperty.Register(
        nameof(ShowsCount), typeof(bool), typeof(PaneListSection), new PropertyMetadata(true, Changed));

    public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
        nameof(Caption), typeof(string), typeof(PaneListSection), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty HelpProperty = DependencyProperty.Register(
        nameof(Help), typeof(string), typeof(PaneListSection), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty CanFoldProperty = DependencyProperty.Register(
        nameof(CanFold), typeof(bool), typeof(PaneListSection), new PropertyMetadata(false, Changed));

    /// <summary>
    /// Read for the fold chevron, but it decides what the body shows only when CanFold is true; a
    /// section that can't fold always shows its body.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
        nameof(IsExpanded), typeof(bool), typeof(PaneListSection), new PropertyMetadata(true, Changed));

    public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register(
        nameof(IsSelectable), typeof(bool), typeof(PaneListSection), new PropertyMetadata(true, Changed));

    public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(
        nameof(Placeholder), typeof(object), typeof(PaneListSection), new PropertyMetadata(null, Changed));

    /// <summary>
    /// Serves as the list's ItemsSource; the constructor's CollectionChanged handler calls
    /// ShowParts after every add, remove or clear.
    /// </summary>
    private readonly ObservableCollection<PaneListRow> _rows = [];
    private PaneRowsList _list;
    private SectionHeader _plain;
    private PaneSectionFold _fold;
    private UIElement _caption;
    private UIElement _placeholder;
    /// <summary>
    /// Set while the section itself changes the list's items, selection or selection mode, so the
    /// list's SelectionChanged handler skips those changes.
    /// </summary>
    private bool _applying;
    /// <summary>
    /// Kept even when there is no list or the section isn't selectable, so ApplySelection can apply
    /// it later.
    /// </summary>
    private object _selectedId;

    public PaneListSection(
    ) =>
        _rows.CollectionChanged += (_, _) => ShowParts();

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public int Count
    {
        get => (int)GetValue(CountProperty);
        set => SetValue(CountProperty, value);
    }

    public bool ShowsCount
    {
        get => (bool)GetValue(ShowsCountProperty);
        set => SetValue(ShowsCountProperty, value);
    }

    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public string Help
    {
        get => (string)GetValue(HelpProperty);
        set => SetValue(HelpProperty, value);
    }

    public bool CanFold
    {
        get => (bool)GetValue(CanFoldProperty);
        set => SetValue(CanFoldProperty, value);
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    public bool IsSelectable
    {
        get => (bool)GetValue(IsSelectableProperty);
        set => SetValue(IsSelectableProperty, value);
    }

    public object Placeholder
    {
        get => GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    /// <summary>The rows, in order — the ContentProperty.</summary>
    public IList<PaneListRow> Rows => _rows;


    public event TypedEventHandler<PaneListSection, PaneListRow> RowInvoked;

    /// <summary>Raised when a CanFold section's disclosure toggles.</summary>
    public event TypedEventHandler<PaneListSection, bool> ExpandedChanged;

    /// <summary>Selection moved through a row; the state's section adapter moves
    /// the pane's single selection.</summary>
    internal event Action<PaneListSection, PaneListRow> SelectionMoved;

    /// <summary>Rows were rebuilt rather than reloaded in place.</summary>
    internal event Action<PaneListSection> RowsReplaced;

    /// <summary>Focus left the section's edge; the host moves it along the
    /// PaneColumn path (direction: -1 for above, 1 for below).</summary>
    internal event Func<PaneListSection, int, bool> EdgeReached;

    /// <summary>Swaps the rows' contents. When the same rows arrive in the same
    /// order, each existing row takes the new row's content in place;
    /// otherwise the rows are replaced.</summary>
    public void SetRows(IReadOnlyList<PaneListRow> rows)
    {
        // Reuse needs equal counts and every Id equal in order. A null Id in the new rows makes
        // reuse false, since the null-conditional result isn't true. Two empty lists are reused
        // and only ShowParts runs.
        var reuse = rows.Count == _rows.Count;
        for (var i = 0; reuse && i < rows.Count; i++)
        {
            reuse = rows[i].Id?.Equals(_rows[i].Id) == true;
        }

        if (reuse)
        {
            for (var i = 0; i < rows.Count; i++)
            {
                _rows[i].TakeFrom(rows[i]);
            }

            ShowParts();
            return;
        }

        // A focused row hands focus to its namesake afterwards,
        // and observers can follow the replacement.
        var focused = FocusedRow()?.Id;
        // Any SelectionChanged the list raises while its items are cleared and added is ignored
        // rather than reported as a move.
        _applying = true;
        try
        {
            _rows.Clear();
            foreach (var row in rows)
            {
                _rows.Add(row);
            }
        }
        finally
        {
            _applying = false;
        }

        ShowParts();
        RowsReplaced?.Invoke(this);
        if (focused is not null)
        {
            var again = _rows.FirstOrDefault(row => focused.Equals(row.Id));
            if (again is not null)
            {
                // Focus is queued on the dispatcher rather than given at once, so the list has a
                // chance to take in the newly added rows first.
                DispatcherQueue.TryEnqueue(() => again.Focus(FocusState.Programmatic));
            }
        }
    }

    /// <summary>
    /// The id is always recorded first. A null id, or one no row carries, clears the list's
    /// selection. If that row is already selected, the list is left alone.
    /// </summary>
    internal void ApplySelection(object id)
    {
        _selectedId = id;
        if (_list is null || !IsSelectable)
        {
            return;
        }

        var row = id is null ? null : _rows.FirstOrDefault(candidate => id.Equals(candidate.Id));
        if (ReferenceEquals(_list.SelectedItem, row))
        {
            return;
        }

        _applying = true;
        try
        {
            _list.SelectedItem = row;
        }
        finally
        {
            _applying = false;
        }
    }

    /// <summary>The inactive-window look across rows (the rail sets the same
    /// across its items).</summary>
    internal void SetWindowActive(bool active)
    {
        foreach (var row in _rows)
        {
            row.IsWindowActive = active;
        }
    }

    protected override void OnApplyTemplate(
    )
    {
        base.OnApplyTemplate();

        // If any of these five parts is missing, ShowParts returns early and the section shows
        // nothing it updates.
        _list = GetTemplateChild("Rows") as PaneRowsList;
        _plain = GetTemplateChild("PlainHeader") as SectionHeader;
        _fold = GetTemplateChild("FoldHeader") as PaneSectionFold;
        _caption = GetTemplateChild("CaptionText") as UIElement;
        _placeholder = GetTemplateChild("PlaceholderPresenter") as UIElement;
        if (_list is not null)
        {
            _list.ItemsSource = _rows;
            // This handler is added on each template application, to that template's list
            // instance.
            _list.SelectionChanged += (_, _) =>
            {
                if (_applying)
                {
                    return;
                }

                // A change that came through the list: the id is recorded and the row, or null
                // when selection cleared, is passed on.
                _selectedId = (_list.SelectedItem as PaneListRow)?.Id;
                SelectionMoved?.Invoke(this, _list.SelectedItem as PaneListRow);
            };
            // The list raises RowPressed only while RowsArePressed is set, which ShowParts sets
            // only for non-selectable sections.
            _list.RowPressed += row => RowInvoked?.Invoke(this, row);
            _list.PreviewKeyDown += OnRowKey;
        }

        if (_fold is not null)
        {
            _fold.Click += (_, _) => Toggle();
            _fold.KeyDown += OnHeaderKey;
        }

        ShowParts();
        // Applies a selection that arrived before the template did.
        ApplySelection(_selectedId);
    }

    /// <summary>
    /// Setting IsExpanded runs Changed, so the parts and the fold's expand/collapse automation
    /// event are updated before ExpandedChanged is raised.
    /// </summary>
    internal void Toggle(
    )
    {
        if (!CanFold)
        {
            return;
        }

        IsExpanded = !IsExpanded;
        ExpandedChanged?.Invoke(this, IsExpanded);
    }

    private void OnRowKey(object sender, KeyRoutedEventArgs args)
    {
        // The row that holds focus, wherever inside it the key began.
        var row = FocusedRow();
        if (row is null)
        {
            return;
        }

        // Only non-selectable sections press a row from the keyboard, and only when the row itself
        // holds focus, not a control inside it; otherwise the key is left to whatever has it.
        if (args.Key is VirtualKey.Enter or VirtualKey.Space)
        {
            if (!IsSelectable && FocusManager.GetFocusedElement(XamlRoot) == row)
            {
                _list?.Press(row);
                args.Handled = true;
            }

            return;
        }

        if (args.Key is not (VirtualKey.Up or VirtualKey.Down))
        {
            return;
        }

        // Between the ends the key is not handled here and passes on; only the first and last rows
        // hand focus elsewhere.
        var index = _rows.IndexOf(row);
        // At an edge, the key is handled only if focus actually moved on.
        if (args.Key == VirtualKey.Down && index == _rows.Count - 1)
        {
            args.Handled = EdgeReached?.Invoke(this, 1) ?? false;
        }
        else if (args.Key == VirtualKey.Up && index == 0)
        {
            // From the first row, Up goes to the fold header when the section can fold, otherwise
            // to the host, which reports whether focus moved.
            args.Handled = CanFold && _fold is not null ? _fold.Focus(FocusState.Programmatic) : EdgeReached?.Invoke(this, -1) ?? false;
        }
    }

    private void OnHeaderKey(object sender, KeyRoutedEventArgs args)
    {
        if (args.Key == VirtualKey.Down)
        {
            // Down from the header enters the first row only when rows show. A folded section with
            // three rows has RowsShowing false, so focus goes to the next section through
            // EdgeReached.
            args.Handled = RowsShowing ? FocusRow(_rows[0]) : EdgeReached?.Invoke(this, 1) ?? false;
        }
        else if (args.Key == VirtualKey.Up)
        {
            args.Handled = EdgeReached?.Invoke(this, -1) ?? false;
        }
    }

    /// <summary>
    /// True when the body is open and there is at least one row; this guards the indexing of
    /// _rows[0] and _rows[^1].
    /// </summary>
    private bool RowsShowing => (!CanFold || IsExpanded) && _rows.Count > 0;

    /// <summary>Focus entering from above: the fold, else the first row.</summary>
    internal bool FocusFromAbove(
    ) =>
        CanFold && _fold is not null ? _fold.Focus(FocusState.Programmatic) : RowsShowing && FocusRow(_rows[0]);

    /// <summary>Focus entering from below: the last row, else the fold.</summary>
    internal bool FocusFromBelow(
    ) =>
        RowsShowing ? FocusRow(_rows[^1]) : CanFold && _fold is not null && _fold.Focus(FocusState.Programmatic);

    /// <summary>
    /// A row entered by keyboard also becomes the selected row in a selectable section. This is set
    /// without _applying, so SelectionMoved is raised.
    /// </summary>
    private bool FocusRow(PaneListRow row)
    {
        if (!row.Focus(FocusState.Programmatic))
        {
            return false;
        }

        if (IsSelectable && _list is not null)
        {
            _list.SelectedItem = row;
        }

        return true;
    }

    /// <summary>The row of this section that contains the focused element, if
    /// any; focus may sit on a control inside the row.</summary>
    private PaneListRow FocusedRow()
    {
        // Walks up from the focused element. The first PaneListRow found decides the answer: null
        // if that row belongs to another section.
        if (XamlRoot is not { } root || FocusManager.GetFocusedElement(root) is not DependencyObject leaf)
        {
            return null;
        }

        for (var element = leaf; element is not null; element = VisualTreeHelper.GetParent(element))
        {
            if (element is PaneListRow row)
            {
                return _rows.Contains(row) ? row : null;
            }
        }

        return null;
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var section = (PaneListSection)sender;
        section.ShowParts();
        // Tells automation clients the fold's expand/collapse state changed, mapping old and new
        // booleans to Expanded or Collapsed.
        if (change.Property == IsExpandedProperty && section._fold is not null)
        {
            (FrameworkElementAutomationPeer.FromElement(section._fold) as PaneSectionFold.Peer)
                ?.RaisePropertyChangedEvent(
                    ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                    (bool)change.OldValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
                    (bool)change.NewValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
        }
    }

    private void ShowParts(
    )
    {
        if (_list is null || _plain is null || _fold is null || _caption is null || _placeholder is null)
        {
            return;
        }

        // ShowsCount false gives an empty string, which leaves the plain header with no accessory
        // and makes the fold's automation name the title alone.
        var count = ShowsCount ? (Count >= 0 ? Count : _rows.Count).ToString(CultureInfo.CurrentCulture) : string.Empty;
        var expanded = !CanFold || IsExpanded;

        // Exactly one header shows, chosen by CanFold.
        _plain.Visibility = Shown(!CanFold);
        _plain.Accessory = count.Length > 0 ? count : null;
        _fold.Visibility = Shown(CanFold);
        _fold.Show(Title, count, IsExpanded);
        // An empty or null Help gives no tooltip on either header.
        var tip = string.IsNullOrEmpty(Help) ? null : (object)Help;
        ToolTipService.SetToolTip(_plain, tip);
        ToolTipService.SetToolTip(_fold, tip);

        _caption.Visibility = Shown(expanded && !string.IsNullOrEmpty(Caption));
        // The placeholder shows only when the body is open, there are no rows, and a placeholder
        // is set. The list shows only when the body is open and has rows, so the two never show
        // together.
        _placeholder.Visibility = Shown(expanded && _rows.Count == 0 && Placeholder is not null);
        _list.Visibility = Shown(expanded && _rows.Count > 0);

        AutomationProperties.SetName(_list, Title);
        // Changing the mode can clear the list's selection, so the change is made under _applying.
        // The recorded id is then applied again, which selects it after a switch back to Single.
        var mode = IsSelectable ? ListViewSelectionMode.Single : ListViewSelectionMode.None;
        if (_list.SelectionMode != mode)
        {
            _applying = true;
            try
            {
                _list.SelectionMode = mode;
            }
            finally
            {
                _applying = false;
            }

            ApplySelection(_selectedId);
        }

        // Non-selectable sections report presses instead of selecting rows.
        _list.RowsArePressed = !IsSelectable;
    }

    private static Visibility Shown(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;
}
