/*
 * Keeps a sidebar in step with a ShellModel and sends the user's actions back to it. Use stores
 * the model and redraws on each Changed event. Draw picks which panel is visible, copies the
 * search text, patches the grouped sections through Sync and Fill, sets the list's selection and
 * marks the active destination segment. Search, selection, folding the starters and switching
 * destination are written to the model. New, import, restore and per-row menu commands are raised
 * as events for the host. Draw sets _syncing while it changes the selection, so the list's
 * selection event does not call Select again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;

namespace Prefab.App.Shell
{
public sealed partial class SidebarView : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    /// <summary>
    /// Stays null until Use is called, and every handler checks it, so any input before then does
    /// nothing.
    /// </summary>
    private ShellModel? _model;
    private bool _syncing;
    /// <summary>
    /// Id of the row Draw last selected, or null; Draw compares against it so the list scrolls only
    /// when the selected row changes, not on every redraw.
    /// </summary>
    private Guid? _lit;

    /// <summary>
    /// The "new" affordance's anchor: the Add button near the bottom of the rail.
    /// </summary>
    public FrameworkElement NewTemplateTarget => AddButton;

    /// <summary>
    /// The Library segment's anchor.
    /// </summary>
    public FrameworkElement LibraryTarget => LibrarySegment;

    /// <summary>
    /// Whether the hosting window is active. Forwarded to the list.
    /// </summary>
    public bool IsWindowActive
    {
        get => List.IsWindowActive;
        set => List.IsWindowActive = value;
    }

    public event EventHandler NewTemplate;
    public event EventHandler ImportFolder;
    public event EventHandler ImportTemplateFile;
    public event EventHandler RestoreStarters;
    /// <summary>
    /// Raised by the context-menu items, carrying the row the menu was opened on and the command
    /// chosen.
    /// </summary>
    public event EventHandler<(TemplateRow Row, SidebarRowCommand Command)> Requested;

    /// <summary>
    /// The order of this collection is the display order of the groups; Sync inserts and removes
    /// sections by index to keep Favourites, My Templates, Starters in that sequence.
    /// </summary>
    private readonly ObservableCollection<SidebarSection> _sections = new();
    private readonly SidebarSection _favourites = new("Favourites");
    private readonly SidebarSection _mine = new("My Templates");
    private readonly SidebarSection _starters = new("Starters");
    /// <summary>
    /// Until Use supplies the real count this returns 0, so the restore link stays hidden.
    /// </summary>
    private Func<int> _deletedStarters = () => 0;

    public SidebarView()
    {
        InitializeComponent();

        // Grouped source: each SidebarSection is a group header and its rows are the group's
        // items, so changes to _sections or to a section show up in the list without resetting
        // ItemsSource.
        List.ItemsSource = new CollectionViewSource
        {
            IsSourceGrouped = true,
            Source = _sections,
        }.View;
    }

    /// <param name="deletedStarters">
    /// Live count of starters hidden on this machine — bounds the "Restore starter
    /// templates" empty-state link.
    /// </param>
    public void Use(ShellModel model, Func<int> deletedStarters)
    {
        _model = model;
        _deletedStarters = deletedStarters;
        model.Changed += (_, _) => Draw();
        Draw();
    }

    public void FocusSearch() => SearchField.FocusSearch();

    /// <summary>Re-derives every section from the model.</summary>
    private void Draw()
    {
        if (_model is not { } m)
        {
            return;
        }

        // A library that is still loading is not treated as empty, so the empty state is not shown
        // during a load.
        var empty = m.All.Count == 0 && !m.IsLoading;
        // The no-match state applies only to a non-empty library; together with empty this leaves
        // exactly one of the three panels visible.
        var wasted = !empty && m.HasNoMatches;
        EmptyLibrary.Visibility = Show.When(empty);
        NoMatches.Visibility = Show.When(wasted);
        List.Visibility = Show.When(!empty && !wasted);

        // The empty library offers to restore starters hidden on this machine.
        if (empty)
        {
            RestoreStartersLink.Visibility = Show.When(_deletedStarters() > 0);
        }

        if (wasted)
        {
            NoMatchesText.Text = $"No templates match “{m.SearchText}”";
        }

        // The text is written only when it differs, so a matching search leaves the field alone.
        if (SearchField.Text != m.Search)
        {
            SearchField.Text = m.Search;
        }

        // The guard stops a programmatic sync re-entering Select while the list re-draws.
        _syncing = true;
        try
        {
            Sync(m);
            // The lit id is looked up among the visible rows only; if a search hides that row, lit
            // is null and the selection is cleared.
            var lit = m.LitTemplateId is { } id ? m.VisibleRows.FirstOrDefault(row => row.Id == id) : null;
            List.SelectedItem = lit;
            if (lit is not null && lit.Id != _lit)
            {
                List.ScrollIntoView(lit);
            }
            // Null is stored too, so a row that comes back into view after being hidden is
            // scrolled to again.
            _lit = lit?.Id;
        }
        finally
        {
            _syncing = false;
        }

        LibrarySegment.IsSelected = m.Destination == ShellDestination.Library;
        GlobalsSegment.IsSelected = m.Destination == ShellDestination.Globals;
        SettingsSegment.IsSelected = m.Destination == ShellDestination.Settings;
    }

    private void Sync(ShellModel model)
    {
        // Computed once and handed over — the header's disclosure reads it back live.
        var starters = model.StarterTemplates;
        // Each tuple holds the section, the rows it shows and whether it appears. Starters appears
        // whenever any starters exist. When folded it gets an empty list, so only its header,
        // count and disclosure remain.
        var sections = new[]
        {
            (_favourites, model.Favourites, model.Favourites.Count > 0),
            (_mine, model.UserTemplates, model.UserTemplates.Count > 0),
            (_starters, model.ShowsStarterRows ? starters : [], starters.Count > 0),
        };
        _starters.HeaderCount = starters.Count;
        _starters.IsFoldable = model.StartersFoldable;
        _starters.IsExpanded = model.ShowsStarterRows;
        // at counts the sections shown so far and is the slot for the next one. Example: no
        // favourites and some user templates gives My Templates slot 0 with no top margin, and
        // Starters slot 1 with an 8 margin.
        var at = 0;
        foreach (var (section, rows, shown) in sections)
        {
            var present = _sections.IndexOf(section);
            if (!shown)
            {
                if (present >= 0)
                {
                    _sections.RemoveAt(present);
                }
                continue;
            }

            // Only the first visible section has no top gap, so the margin is recomputed whenever
            // an earlier section comes or goes.
            section.TopMargin = new Thickness(0, at == 0 ? 0 : 8, 0, 0);
            Fill(section, rows);
            // A section already in the collection stays where it is; only a newly shown one is
            // inserted.
            if (present < 0)
            {
                _sections.Insert(at, section);
            }
            at++;
        }
    }

    /// <summary>
    /// The bound section is patched in place: a row changed but kept is swapped at its
    /// index, surplus rows are removed from the end.
    /// </summary>
    private static void Fill(SidebarSection section, IReadOnlyList<TemplateRow> rows)
    {
        // Surplus rows are trimmed first, so the loop below only replaces or appends. Example: 5
        // current rows and 3 new ones removes indexes 4 then 3, then checks 0 to 2.
        while (section.Count > rows.Count)
        {
            section.RemoveAt(section.Count - 1);
        }

        for (var i = 0; i < rows.Count; i++)
        {
            if (i >= section.Count)
            {
                section.Add(rows[i]);
            }
            else if (!ReferenceEquals(section[i], rows[i]))
            {
                // Only a different row object is swapped in, so rows that are unchanged by
                // reference cause no replace notification.
                section[i] = rows[i];
            }
        }
    }

    private void OnSearchChanged(global::Prefab.App.DesignSystem.SearchField sender, string text)
    {
        if (_model is not null)
        {
            // The field's Text is read rather than the text argument.
            _model.Search = SearchField.Text;
        }
    }

    /// <summary>The empty-results state's "Clear search".</summary>
    private void OnClearSearch(object sender, RoutedEventArgs args)
    {
        if (_model is not null)
        {
            _model.Search = string.Empty;
        }
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Ignores selection changes made by Draw, and changes that only remove a selection because
        // no row was added.
        if (_syncing || args.AddedItems.FirstOrDefault() is not TemplateRow row)
        {
            return;
        }

        _model?.Select(row.Id);
    }

    private void OnSectionPressed(object sender, RoutedEventArgs args)
    {
        if (_model is not null)
        {
            _model.StartersExpanded = !_model.StartersExpanded;
        }
    }

    private void OnNewTemplate(object sender, RoutedEventArgs args) => NewTemplate?.Invoke(this, EventArgs.Empty);

    private void OnNewFromFolder(object sender, RoutedEventArgs args) => ImportFolder?.Invoke(this, EventArgs.Empty);

    private void OnImportTemplateFile(object sender, RoutedEventArgs args) => ImportTemplateFile?.Invoke(this, EventArgs.Empty);

    private void OnRestoreStarters(object sender, RoutedEventArgs args) => RestoreStarters?.Invoke(this, EventArgs.Empty);

    private void OnLibrary(object sender, RoutedEventArgs args) => _model?.Show(ShellDestination.Library);
    private void OnGlobals(object sender, RoutedEventArgs args) => _model?.Show(ShellDestination.Globals);
    private void OnSettings(object sender, RoutedEventArgs args) => _model?.Show(ShellDestination.Settings);

    private void OnContextRequested(UIElement sender, ContextRequestedEventArgs args)
    {
        // Without a pointer position the flyout opens at the centre of the row.
        var row = RowAt(args.OriginalSource as DependencyObject);
        // Requests outside any row, or on a row whose content is not a TemplateRow, are left
        // unhandled.
        if (row?.Content is not TemplateRow template)
        {
            return;
        }

        var flyout = MenuFor(template);
        if (args.TryGetPosition(row, out var point))
        {
            flyout.ShowAt(row, point);
        }
        else
        {
            flyout.ShowAt(row, new Windows.Foundation.Point(row.ActualWidth / 2, row.ActualHeight / 2));
        }
        // Marking it handled stops the request from travelling further up the tree.
        args.Handled = true;
    }

    /// <summary>The SidebarRow holding the element, if any.</summary>
    private static SidebarRow? RowAt(DependencyObject? element)
    {
        // Walks up the visual tree until it reaches a SidebarRow, or runs past the root and gives
        // null.
        while (element is not null and not SidebarRow)
        {
            element = VisualTreeHelper.GetParent(element);
        }
        return element as SidebarRow;
    }

    private MenuFlyout MenuFor(TemplateRow row)
    {
        // Each item captures the row and its command, so a click reports the row the menu was
        // opened on.
        MenuFlyoutItem Item(string text, SidebarRowCommand command, string? shortcut = null)
        {
            // Shortcut hints are display only.
            MenuFlyoutItem item = new() { Text = text };
            if (shortcut is not null)
            {
                item.KeyboardAcceleratorTextOverride = shortcut;
            }
            item.Click += (_, _) => Requested?.Invoke(this, (row, command));
            return item;
        }

        // A new flyout is built on every request, so the favourite label reflects row.IsFavourite
        // at that moment.
        return new MenuFlyout
        {
            Items =
            {
                Item("Create…", SidebarRowCommand.Create, "Ctrl+D"),
                new MenuFlyoutSeparator(),
                Item(row.IsFavourite ? "Remove from Favourites" : "Add to Favourites", SidebarRowCommand.ToggleFavourite),
                Item("Rename…", SidebarRowCommand.Rename),
                Item("Duplicate", SidebarRowCommand.Duplicate),
                new MenuFlyoutSeparator(),
                Item("Copy Deploy Link", SidebarRowCommand.CopyDeployLink),
                Item("Export as File…", SidebarRowCommand.Export),
                new MenuFlyoutSeparator(),
                Item("Delete…", SidebarRowCommand.Delete),
            },
        };
    }
}
}
