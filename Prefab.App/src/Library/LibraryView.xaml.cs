using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.App.Shell;
using Prefab.Core.Services;
using Prefab.App.Structure;
using Prefab.App.Tour;
using Windows.Foundation;
using Windows.System;
using WinRT;

namespace Prefab.App.Library;

/// <summary>
/// Everything about your saved designs, and the way in to all of them.
/// New arrives with a design already in mind: what you bring with you (a
/// folder, a file) comes ready as a template.
/// </summary>
public sealed partial class LibraryView : UserControl
{
    // Persisted, per machine.
    private const string PanelWidthKey = "libraryViewSidebarWidth";
    private const string LayoutKey = "libraryViewMode";
    private const double DefaultPanelWidth = 320;
    private const double MinimumPanelWidth = 260;
    private const double MaximumPanelWidth = 500;

    /// <summary>The filter bar fits on one row at least this wide.</summary>
    public const double FiltersNeed = 760;

    // Cards keep a 4:3 window whatever their width. They grow between these
    // limits; wide windows get more columns, not wider tiles.
    public const double CardMinimum = 200;
    public const double CardMaximum = 280;

    // The gap between cards.
    private const double Spacing = 16;

    private readonly AppSettings _settings = new();
    private LibraryModel? _model;
    private readonly FlowPanel _tagChips = new();
    private readonly List<(PrefabButton Section, LibrarySection Option, TextBlock Count)> _pills = new();
    private readonly List<(RadioMenuFlyoutItem Item, LibrarySort Option)> _sorts = new();
    private readonly KeyboardAccelerator _escape = new() { Key = VirtualKey.Escape };
    private readonly KeyboardAccelerator _find = new() { Key = VirtualKey.F, Modifiers = VirtualKeyModifiers.Control };
    private readonly FlowPanel _infoTags = new();
    private Func<bool> _canAddStarters = () => false;
    private bool _windowActive = true;
    /// <summary>
    /// A key no tag list can produce: the join uses only tabs and newlines, and an empty list gives
    /// an empty string, so the first draw always builds the chips.
    /// </summary>
    private string _tagsDrawn = "\0";
    private bool _drawing;

    private bool _dragging;
    private double _dragFromX, _dragFromWidth;
    private double _panelWidth = DefaultPanelWidth;

    public LibraryView()
    {
        InitializeComponent();
        TagChipsHost.Child = _tagChips;
        InfoTagsHost.Child = _infoTags;
        Tip.Text = "Double-click a template to open it, or right-click it for more. Drop a folder on the window to import it.";
        NoTags.Text = "No tags yet. Add them from a template's ⋯ menu.";
        BuildPills();
        BuildSortMenu();
        BuildQuickActions();

        // Opening a template is this view's whole purpose, so cross it
        // straight up instead of asking the host to forward an event.
        Cards.Opened += Open;
        Rows.Opened += Open;

        // Handled only when the view actually closed, so Esc can still reach others otherwise.
        _escape.Invoked += (_, args) => args.Handled = CloseOnEscape();
        _find.Invoked += (_, args) => args.Handled = FocusSearch();

        KeyboardAccelerators.Add(_escape);
        KeyboardAccelerators.Add(_find);

        // A shortcut shows and hides the whole view without going through
        // this class, so follow both.
        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) => OnShownOrHidden());
        // Set up at once for the starting visibility, since the callback fires only on a change.
        ShowKeys();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // Clamped on load as well as during drags, so a stored value out of range cannot open the
        // pane outside 260 to 500.
        _panelWidth = Math.Clamp(_settings.PanelWidth(PanelWidthKey, DefaultPanelWidth),
            MinimumPanelWidth, MaximumPanelWidth);
        PanelColumn.Width = new GridLength(_panelWidth);
    }

    /// <summary>A template in the list was asked to open.</summary>
    public event EventHandler<Guid>? OpenTemplate;
    /// <summary>The view was asked to close.</summary>
    public event EventHandler? Closed;
    /// <summary>New was chosen: a blank template should be created.</summary>
    public event EventHandler? NewTemplate;
    /// <summary>A folder should be imported.</summary>
    public event EventHandler? ImportFolder;
    /// <summary>A template file should be imported.</summary>
    public event EventHandler? ImportTemplateFile;
    /// <summary>Add Starters was chosen on the empty state.</summary>
    public event EventHandler? AddStarters;
    /// <summary>
    /// A command was chosen from a template's context menu. Carries the
    /// row; the window routes it like every other row command.
    /// </summary>
    public event EventHandler<(TemplateRow Row, SidebarRowCommand Command)>? Requested;

    /// <summary>
    /// Names the tour's targets, from a handler parked in the window's
    /// constructor: a view that loads later would miss the tour namewell.
    /// </summary>
    public void RegisterTourTargets()
    {
        TourTargets.Register("tour_library_filters", Filters);
        TourTargets.Register("tour_library_grid", Gallery);
        TourTargets.Register("tour_library_sidebar", InfoPanel);
    }

    /// <summary>
    /// Shows the view: a frozen copy of the data, what counts as new, and
    /// whether Add Starters has work to do right now. The host computes all
    /// of it once, when it is asked to show.
    /// </summary>
    public void Show(LibraryModel model, Func<bool>? canAddStarters = null)
    {
        // Unhooked from the previous model first, or both models would redraw this view.
        if (_model != null) _model.Changed -= OnChanged;
        _model = model;
        // With no callback given, Add Starters never shows.
        _canAddStarters = canAddStarters ?? (() => false);
        // One bit, kept where the settings page keeps its others.
        if (_settings.Current.Extra.TryGetValue(LayoutKey, out var value)
            && value.ValueKind == System.Text.Json.JsonValueKind.String
            && value.GetString() == "list")
            model.Layout = LibraryLayout.List;
        // Set before hooking Changed, since a search change event here would write the same text
        // back into the model.
        Search.Text = model.Search;
        _model.Changed += OnChanged;
        Draw();
    }

    /// <summary>
    /// Puts the text caret in the search box. Refuses while the view is
    /// hidden: the library stays mounted after closing, and Ctrl+F should
    /// reach whatever is actually on screen.
    /// </summary>
    public bool FocusSearch()
    {
        return Visibility == Visibility.Visible && Search.FocusSearch();
    }

    // ------------------------------------------------------------------
    // Drawing
    // ------------------------------------------------------------------

    private void OnChanged(object? sender, EventArgs args) => Draw();

    private void Draw()
    {
        var model = _model;
        if (model == null) return;
        var rows = model.Rows;

        Header.Description = LibraryWords.TemplateCount(model.OwnCount);

        DrawFilters(model);
        DrawGallery(model, rows);
        DrawEmpty(model);
        DrawPanel(model);
    }

    private void DrawFilters(LibraryModel model)
    {
        foreach (var (section, option, count) in _pills)
        {
            var n = model.CountFor(option);
            count.Text = n.ToString(CultureInfo.CurrentCulture);
            count.Visibility = Shown(n > 0);
            section.IsOn = model.IsLit(option);
            AutomationProperties.SetName(section, LibraryWords.Spoken(LibraryWords.Name(option), n));
        }

        // The narrow bar cannot hold them, so the part of them that is the
        // current choice becomes the picker itself.
        SectionMenuButton.Content = LibraryWords.Name(model.Section);
        SectionMenuButton.Glyph = LibraryWords.Glyph(model.Section);
        TagsButton.Visibility = Shown(model.Tags.Count > 0);
        TagsButton.Content = model.Tag ?? "Tags";
        TagsButton.Role = model.Tag == null ? PrefabButtonRole.Quiet : PrefabButtonRole.Secondary;

        foreach (var (item, option) in _sorts) item.IsChecked = option == model.Sort;
        ToolTipService.SetToolTip(SortButton, LibraryWords.SortToolTip(model.Sort));
        CardsButton.IsOn = model.Layout == LibraryLayout.Grid;
        ListButton.IsOn = model.Layout == LibraryLayout.List;
    }

    private void DrawGallery(LibraryModel model, IReadOnlyList<TemplateRow> rows)
    {
        var isList = model.Layout == LibraryLayout.List;
        // Drawn by hand rather than through an item template.
        var visible = isList ? Rows : Cards;
        var hidden = isList ? Cards : Rows;

        // One calendar day for every card's "today" badge, and the same
        // day for "yesterday", or the two words can each be right at once.
        var now = DateTimeOffset.Now;
        // While this is set, selection changes made by drawing are ignored, so the redraw does not
        // write InspectedId back into the model. The finally clears it even when drawing throws.
        _drawing = true;
        try
        {
            // Showing one keeps the other's items, and a hidden grid still
            // lays its items out when the window is resized. Clear it first, or a
            // sort takes its full workout on every item of both layouts.
            if (hidden.Items.Count > 0) hidden.Items.Clear();
            hidden.Visibility = Visibility.Collapsed;
            visible.Visibility = Shown(rows.Count > 0);

            // A change of a mode, or the list growing or shrinking, rebuilds the
            // items. Anything else is one notification per setting you touched,
            // and a design with eight templates each have four: so keep the
            // items and show the new rows in them, or every change disposes every
            // card's preview and paints it again.
            var items = visible.Items.OfType<LibraryItem>().ToList();
            // Same ids in the same order means the items can keep their objects and only show the
            // new rows. Any other difference, including a reorder, builds them all again.
            if (items.Count == rows.Count
                && items.Select(item => item.Id).SequenceEqual(rows.Select(row => row.Id)))
            {
                for (var i = 0; i < items.Count; i++) items[i].Show(rows[i], model.Section, now);
            }
            else
            {
                // Checked before the clear, since clearing the items loses focus along with them.
                var hadFocus = items.Any(item => item.FocusState != FocusState.Unfocused);
                visible.Items.Clear();
                items.Clear();
                foreach (var row in rows)
                {
                    LibraryItem item = isList ? new LibraryRow() : new LibraryCard();
                    item.Show(row, model.Section, now);
                    // Items made after an activation starts from what it
                    // already decided.
                    item.IsWindowActive = _windowActive;
                    visible.Items.Add(item);
                    items.Add(item);
                }
                if (hadFocus && items.Count > 0)
                {
                    // Put focus back where it was, so a sort can be followed
                    // through every template without lifting the hand. When
                    // the right click went through the keyboard menu key,
                    // focus was never on an item, and the old item is gone.
                    var next = items.FirstOrDefault(item => item.Id == model.InspectedId) ?? items[0];
                    // Queued, so the focus goes to an item after it has joined the visual tree.
                    DispatcherQueue.TryEnqueue(() => next.Focus(FocusState.Programmatic));
                }
            }

            // The selected item can be a fresh object with the same row.
            var selected = items.FirstOrDefault(item => item.Id == model.InspectedId);
            // Assigned only when the selection has changed; selected is null when the inspected
            // row is not in view, which clears the selection.
            if (!ReferenceEquals(visible.SelectedItem, selected)) visible.SelectedItem = selected;
        }
        finally { _drawing = false; }

        if (!isList) FitCards();
    }

    private void DrawEmpty(LibraryModel model)
    {
        if (model.Empty is not { } kind)
        {
            Empty.Visibility = Visibility.Collapsed;
            return;
        }
        var words = LibraryWords.Empty(kind, model.SearchText, model.Tag);
        Empty.Glyph = words.Glyph;
        Empty.Title = words.Title;
        Empty.Message = words.Message;
        EmptyLink.Content = words.Link;
        EmptyLink.Visibility = Shown(words.Link.Length > 0);
        EmptyNew.Visibility = Shown(kind == LibraryEmptyKind.Templates);
        EmptyStarters.Visibility = Shown(kind == LibraryEmptyKind.Starters && _canAddStarters());
        Empty.Visibility = Visibility.Visible;
    }

    private void DrawPanel(LibraryModel model)
    {
        var row = model.Inspected;
        Overview.Visibility = Shown(row == null);
        Info.Visibility = Shown(row != null);
        if (row == null)
        {
            DrawOverview(model);
            return;
        }
        DrawInfo(row);
    }

    private void DrawOverview(LibraryModel model)
    {
        var counts = model.Counts;
        Tile(TemplatesTile, counts.Templates, LibraryWords.Templates(counts.Templates));
        Tile(FavouritesTile, counts.Favourites, LibraryWords.Favourites(counts.Favourites));
        Tile(StartersTile, counts.Starters, LibraryWords.Starters(counts.Starters));
        Tile(TagsTile, counts.Tags, LibraryWords.Tags(counts.Tags));

        var tags = model.Tags;
        TagCount.Value = tags.Count;
        TagCount.Visibility = Shown(tags.Count > 0);
        NoTags.Visibility = Shown(tags.Count == 0);
        _tagChips.Visibility = Shown(tags.Count > 0);
        // The chips are built again only when the names or counts change. Their lit state is
        // refreshed on every draw below.
        var key = string.Join("\n", tags.Select(entry => $"{entry.Tag}\t{entry.Count}"));
        if (key != _tagsDrawn)
        {
            _tagsDrawn = key;
            _tagChips.Children.Clear();
            foreach (var (tag, count) in tags) _tagChips.Children.Add(TagChip(tag, count));
        }
        foreach (var chip in _tagChips.Children.OfType<PrefabButton>())
        {
            // Equals also covers a null Tag when no tag is chosen, so that case leaves every chip
            // unlit.
            var lit = Equals(chip.Tag, model.Tag);
            chip.Role = lit ? PrefabButtonRole.Primary : PrefabButtonRole.Secondary;
            chip.IsOn = lit;
        }
    }

    private PrefabButton TagChip(string tag, int count)
    {
        var (content, name, number) = CountedLabel(4);
        name.Text = tag;
        number.Text = count.ToString(CultureInfo.CurrentCulture);
        var chip = new PrefabButton
        {
            Size = PrefabButtonSize.Small,
            Content = content,
            Tag = tag,
            IsOn = false,
        };
        AutomationProperties.SetName(chip, LibraryWords.Spoken(tag, count));
        // Clicking the chosen tag again clears the filter.
        chip.Click += (_, _) => { var model = _model; if (model != null) model.Tag = model.Tag == tag ? null : tag; };
        return chip;
    }

    private void DrawInfo(TemplateRow row)
    {
        var template = row.Template;
        var culture = CultureInfo.CurrentCulture;

        InfoName.Text = row.Name;
        InfoStar.Visibility = Shown(row.IsFavourite);
        InfoDescription.Text = row.Description;
        InfoDescription.Visibility = Shown(row.HasDescription);
        InfoStarter.Visibility = Shown(row.IsStarter);

        var folders = LibraryModel.CountNodes(template.RootNodes, NodeType.Folder);
        var files = LibraryModel.CountNodes(template.RootNodes, NodeType.File);
        Tile(FoldersTile, folders, LibraryWords.Folders(folders));
        Tile(FilesTile, files, LibraryWords.Files(files));
        Tile(PlaceholdersTile, template.Variables.Count, LibraryWords.Placeholders(template.Variables.Count));
        Tile(ActionsTile, template.ActionDefinitions.Count,
            LibraryWords.Actions(template.ActionDefinitions.Count));

        InfoTags.Visibility = Shown(template.Tags.Count > 0);
        _infoTags.Children.Clear();
        foreach (var tag in template.Tags) _infoTags.Children.Add(new Badge { Text = tag });

        InfoCreated.Text = LibraryWords.Day(template.CreatedAt.ToDateTimeOffset().ToLocalTime(), culture);
        InfoModified.Text = LibraryWords.DayAndTime(template.UpdatedAt.ToDateTimeOffset().ToLocalTime(), culture);
        AutomationProperties.SetName(InfoCreated, "Created, " + InfoCreated.Text);
        AutomationProperties.SetName(InfoModified, "Modified, " + InfoModified.Text);
    }

    private static void Tile(StatTile tile, int value, string label)
    {
        tile.Value = value.ToString(CultureInfo.CurrentCulture);
        tile.Label = label;
    }

    private static Visibility Shown(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;

    // ------------------------------------------------------------------
    // Filters
    // ------------------------------------------------------------------

    /// <summary>Builds the pills and names them for the section they pick.</summary>
    private void BuildPills()
    {
        foreach (var (element, option) in new (PrefabButton Button, LibrarySection Option)[]
        {
            (AllPill, LibrarySection.All),
            (FavouritesPill, LibrarySection.Favourites),
            (RecentPill, LibrarySection.Recent),
            (StartersPill, LibrarySection.Starters)
        })
        {
            var (content, name, count) = CountedLabel(6);
            name.Text = LibraryWords.Name(option);
            element.Content = content;
            _pills.Add((element, option, count));
        }
    }

    /// <summary>
    /// Word and count, the count in a quieter tone and the same digit width
    /// in every row. The pills and the tags use it.
    /// </summary>
    internal static (StackPanel Content, TextBlock Name, TextBlock Count) CountedLabel(double spacing)
    {
        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        var count = new TextBlock { VerticalAlignment = VerticalAlignment.Center }
            .With(PrefabFont.Caption);
        Typography.SetNumeralAlignment(count, FontNumeralAlignment.Tabular);
        Themed.Bind(count, TextBlock.ForegroundProperty, "PrefabTextTertiaryBrush");
        var content = new StackPanel
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = spacing,
            Children = { name, count }
        };
        return (content, name, count);
    }

    /// <summary>Radio items finish their own click; follow that by closing.</summary>
    private static void WhenChosen(RadioMenuFlyoutItem item, MenuFlyout menu, System.Action choose)
    {
        // Acts only when an item becomes checked. Unchecking a sibling in the same group does
        // nothing.
        item.RegisterPropertyChangedCallback(RadioMenuFlyoutItem.IsCheckedProperty, (_, _) =>
        {
            if (!item.IsChecked) return;
            choose();
            menu.Hide();
        });
    }

    private void BuildSortMenu()
    {
        foreach (var option in LibraryModel.Sorts)
        {
            var item = new RadioMenuFlyoutItem { Text = LibraryWords.Name(option), GroupName = "LibrarySort" };
            WhenChosen(item, SortMenu, () => { var model = _model; if (model != null) model.Sort = option; });
            SortMenu.Items.Add(item);
            _sorts.Add((item, option));
        }
    }

    /// <summary>New, import, starters: what the design starts from is this view's business too.</summary>
    private void BuildQuickActions()
    {
        // The icon, what it does, and where it leads: neither label answers
        // the other, so the path stays on screen rather than in a tooltip.
        QuickActions.Children.Add(QuickAction("New Template", "Start from a blank template", "\uE710",
            () => NewTemplate?.Invoke(this, EventArgs.Empty)));
        QuickActions.Children.Add(QuickAction("Import Folder…", "Turn a folder you have into a template", "\uE8B5",
            () => ImportFolder?.Invoke(this, EventArgs.Empty)));
        QuickActions.Children.Add(QuickAction("Browse Starters", "The templates Prefab comes with", "\uE7B8",
            () => _model?.Choose(LibrarySection.Starters)));
    }

    private static PanelRowButton QuickAction(string title, string detail, string glyph, System.Action run)
    {
        var icon = new FontIcon { Glyph = glyph, FontSize = 13, Width = 20, VerticalAlignment = VerticalAlignment.Center };
        Themed.Bind(icon, IconElement.ForegroundProperty, "PrefabAccentBrush");
        var name = new TextBlock { Text = title }.With(PrefabFont.Body);
        var description = new TextBlock { Text = detail, TextTrimming = TextTrimming.CharacterEllipsis }.With(PrefabFont.Caption);
        Themed.Bind(name, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");
        Themed.Bind(description, TextBlock.ForegroundProperty, "PrefabTextTertiaryBrush");
        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(name);
        text.Children.Add(description);
        var goes = new FontIcon { Glyph = "\uE76C", FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
        Themed.Bind(goes, IconElement.ForegroundProperty, "PrefabTextTertiaryBrush");
        var content = new Grid { ColumnSpacing = 12 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(text, 1);
        Grid.SetColumn(goes, 2);
        content.Children.Add(icon);
        content.Children.Add(text);
        content.Children.Add(goes);
        var row = new PanelRowButton
        {
            Content = content,
            Padding = new Thickness(8, 6, 8, 6)
        };
        AutomationProperties.SetName(row, title + ", " + detail);
        row.Click += (_, _) => run();
        return row;
    }

    /// <summary>The cards keep a 4:3 window at whatever width the gallery gives them.</summary>
    private void OnCardsResized(object sender, SizeChangedEventArgs args) => FitCards();

    /// <summary>The column count and card width, from the width the cards can use.</summary>
    /// <param name="width">The width left for the cards.</param>
    /// <returns>The number of columns, and the width each card gets.</returns>
    public static (int Columns, double Card) FitCards(double width)
    {
        // Columns are counted with one gap per card, then one gap added back, since n cards hold
        // only n - 1 gaps. At 900 wide that is floor(916 / 216) = 4 columns; with fewer than 200
        // there is still one column, never zero.
        var columns = Math.Max(1, (int)Math.Floor((width + Spacing) / (CardMinimum + Spacing)));
        // Each card takes an even share of the width once the gaps are out, capped at the maximum
        // so that spare width goes to columns. At 900 wide with 4 columns that is (900 - 48) / 4 =
        // 213.
        var card = Math.Min(CardMaximum, (width - (columns - 1) * Spacing) / columns);
        // Floored so the cards and gaps in a row never add up to more than the width; very narrow
        // widths can give a negative share, which stops at zero.
        return (columns, Math.Max(0, Math.Floor(card)));
    }

    /// <summary>
    /// Fits the visible wrap grid to the gallery's width. Called where that
    /// width changes, and once, after layout, because on open every card is
    /// in the design before the view has been measured to its real width
    /// and there is no size-change left to ask about it.
    /// </summary>
    private void FitCards() => FitCards(again: true);

    private void FitCards(bool again)
    {
        // Until the wrap grid exists and the gallery has a width there is nothing to fit. One
        // retry is queued at low priority so it runs after layout, and the false stops the retry
        // from queueing another.
        if (Cards.ItemsPanelRoot is not ItemsWrapGrid grid || Cards.ActualWidth <= 0)
        {
            if (again)
                DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () => FitCards(false));
            return;
        }
        // The 32 is the gallery's padding, 16 on each side. ItemWidth covers a card and the gap
        // after it, so the gap is added back here.
        var pitch = FitCards(Cards.ActualWidth - 32).Card + Spacing;
        // Only a change of more than half a pixel is written, so resizing does not reflow the grid
        // over rounding noise; NaN means no width has been set yet.
        if (double.IsNaN(grid.ItemWidth) || Math.Abs(grid.ItemWidth - pitch) > 0.5)
            grid.ItemWidth = pitch;
    }

    private void OnSection(object sender, RoutedEventArgs args)
    {
        // The pill's Tag has to parse as the name of a LibrarySection member; any other value is
        // ignored.
        if (sender is not PrefabButton button || button.Tag is not string tag) return;
        if (Enum.TryParse(tag, out LibrarySection section)) _model?.Choose(section);
    }

    /// <summary>Built afresh on each open: the counts and the ticked choice are
    /// both things that will have changed.</summary>
    private void OnSectionMenuOpening(object sender, object args)
    {
        var model = _model;
        if (model == null) return;
        SectionMenu.Items.Clear();
        foreach (var option in LibraryModel.Sections)
        {
            var item = new RadioMenuFlyoutItem
            {
                Text = LibraryWords.InMenu(LibraryWords.Name(option), model.CountFor(option)),
                GroupName = "LibrarySection",
                IsChecked = option == model.Section,
            };
            // The model is captured at the time the menu opens, so a later Show does not change
            // what these items act on.
            WhenChosen(item, SectionMenu, () => model.Choose(option));
            SectionMenu.Items.Add(item);
        }
    }

    /// <summary>All Tags first, then the tags themselves, counted.</summary>
    private void OnTagsMenuOpening(object sender, object args)
    {
        var model = _model;
        if (model == null) return;
        TagsMenu.Items.Clear();
        var all = new RadioMenuFlyoutItem { Text = "All Tags", GroupName = "LibraryTag", IsChecked = model.Tag == null };
        WhenChosen(all, TagsMenu, () => model.Tag = null);
        TagsMenu.Items.Add(all);
        TagsMenu.Items.Add(new MenuFlyoutSeparator());
        foreach (var (tag, count) in model.Tags)
        {
            var item = new RadioMenuFlyoutItem
            {
                Text = LibraryWords.InMenu(tag, count),
                GroupName = "LibraryTag",
                IsChecked = tag == model.Tag,
            };
            WhenChosen(item, TagsMenu, () => model.Tag = tag);
            TagsMenu.Items.Add(item);
        }
    }

    /// <summary>
    /// Below <see cref="FiltersNeed"/>, the pills stop fitting across and offer
    /// themselves as one picker instead; the search box stays on either row.
    /// </summary>
    private void OnFilterBarResized(object sender, SizeChangedEventArgs args)
    {
        // The pills and the section picker trade places at one width, so exactly one of them is
        // visible.
        var narrow = args.NewSize.Width < FiltersNeed;
        Pills.Visibility = Shown(!narrow);
        SectionMenuButton.Visibility = Shown(narrow);
    }

    // ------------------------------------------------------------------
    // Gallery
    // ------------------------------------------------------------------

    private void OnSearchChanged(SearchField sender, string text)
    {
        if (_model != null) _model.Search = text;
    }

    private void OnShowCards(object sender, RoutedEventArgs args) => ShowAs(LibraryLayout.Grid);
    private void OnShowList(object sender, RoutedEventArgs args) => ShowAs(LibraryLayout.List);

    private void ShowAs(LibraryLayout layout)
    {
        var model = _model;
        // An unchanged layout returns early, so no settings write happens.
        if (model == null || model.Layout == layout) return;
        model.Layout = layout;
        // Stored as the string that Show reads back, "list" or "grid".
        _settings.Update(edited => edited.Extra[LayoutKey] =
            System.Text.Json.JsonSerializer.SerializeToElement(layout == LibraryLayout.List ? "list" : "grid"));
    }

    private void Open(Guid id) => OpenTemplate?.Invoke(this, id);

    private void OnGallerySelection(object sender, SelectionChangedEventArgs args)
    {
        if (_drawing || _model == null) return;
        // A cleared selection sets InspectedId to null, which brings back the overview.
        _model.InspectedId = (((Selector)sender).SelectedItem as LibraryItem)?.Id;
    }

    private void OnGalleryContext(UIElement sender, ContextRequestedEventArgs args)
    {
        // Only a request on an item that has a row opens a menu. Anywhere else the request passes
        // through unhandled.
        if (LibraryGallery.ItemAt(args.OriginalSource as DependencyObject) is not { Row: { } row } item) return;
        var menu = MenuFor(row);
        // A request from the keyboard has no pointer position, so the menu opens at the item's
        // centre.
        if (args.TryGetPosition(item, out var point)) menu.ShowAt(item, point);
        else menu.ShowAt(item, new Point(item.ActualWidth / 2, item.ActualHeight / 2));
        args.Handled = true;
    }

    /// <summary>The same vocabulary the sidebar's template menus use.</summary>
    private MenuFlyout MenuFor(TemplateRow row)
    {
        var menu = new MenuFlyout();
        foreach (var entry in LibraryMenu.For(row))
        {
            // An entry with no command stands for a separator.
            if (entry.Command is not { } command)
            {
                menu.Items.Add(new MenuFlyoutSeparator());
                continue;
            }
            var item = new MenuFlyoutItem { Text = entry.Text };
            if (entry.Shortcut.Length > 0) item.KeyboardAcceleratorTextOverride = entry.Shortcut;
            item.Click += (_, _) => Requested?.Invoke(this, (row, command));
            menu.Items.Add(item);
        }
        return menu;
    }

    private void OnEmptyLink(object sender, RoutedEventArgs args)
    {
        var model = _model;
        if (model == null) return;
        // Every other state's way out is dropping the tag.
        if (model.Empty is LibraryEmptyKind.Search) Search.Text = string.Empty;
        else model.Tag = null;
    }

    // ------------------------------------------------------------------
    // The right pane
    // ------------------------------------------------------------------

    private void OnCloseInfo(object sender, RoutedEventArgs args)
    {
        if (_model != null) _model.InspectedId = null;
    }

    private void OnInfoCreate(object sender, RoutedEventArgs args) => Ask(SidebarRowCommand.Create);

    private void OnInfoEdit(object sender, RoutedEventArgs args)
    {
        if (_model?.Inspected is { } row) Open(row.Id);
    }

    private void OnInfoDuplicate(object sender, RoutedEventArgs args) => Ask(SidebarRowCommand.Duplicate);
    private void OnInfoExport(object sender, RoutedEventArgs args) => Ask(SidebarRowCommand.Export);

    private void Ask(SidebarRowCommand command)
    {
        if (_model?.Inspected is { } row) Requested?.Invoke(this, (row, command));
    }

    private void OnNewTemplate(object sender, RoutedEventArgs args) => NewTemplate?.Invoke(this, EventArgs.Empty);
    private void OnImportFolder(object sender, RoutedEventArgs args) => ImportFolder?.Invoke(this, EventArgs.Empty);
    private void OnImportTemplateFile(object sender, RoutedEventArgs args) => ImportTemplateFile?.Invoke(this, EventArgs.Empty);
    private void OnAddStarters(object sender, RoutedEventArgs args) => AddStarters?.Invoke(this, EventArgs.Empty);
    private void OnClose(object sender, EventArgs args) => Closed?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// The view was shown or hidden by something other than this class, a
    /// keyboard shortcut: settle in or settle out.
    /// </summary>
    private void OnShownOrHidden()
    {
        ShowKeys();
        // Only a change to Visible resets the filters and search; hiding keeps them as they are.
        if (Visibility == Visibility.Visible && _model is { } model)
        {
            // A shortcut that never showed the filters still owes a clean
            // pair of eyes that have not seen them.
            Search.Text = string.Empty;
            model.Reset();
        }
    }

    /// <summary>
    /// Esc and Ctrl+F belong to whatever currently has its keys. While the
    /// view is hidden, holding them would keep them away from the sheet.
    /// </summary>
    private void ShowKeys()
    {
        var shown = Visibility == Visibility.Visible;
        _escape.IsEnabled = shown;
        _find.IsEnabled = shown;
    }

    /// <summary>
    /// Closes the view on Esc, unless a search is under way.
    /// </summary>
    /// <returns>True when the view was closed; otherwise false.</returns>
    private bool CloseOnEscape()
    {
        // Esc is left to others while hidden, with no model, or while a search is under way.
        if (Visibility != Visibility.Visible || _model is not { IsSearching: false }) return false;

        Closed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    // ------------------------------------------------------------------
    // Width
    // ------------------------------------------------------------------

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (App.Window is { } window)
        {
            // Unhooked before hooking again, so loading more than once does not add a second
            // handler.
            window.Activated -= OnWindowActivated;
            window.Activated += OnWindowActivated;
        }
        FitCards();
    }

    private void OnUnloaded(object sender, RoutedEventArgs args)
    {
        if (App.Window is { } window) window.Activated -= OnWindowActivated;
    }

    /// <summary>
    /// The window lost or got its keys: hand each card the new answer.
    /// </summary>
    private void OnWindowActivated(object sender, WindowActivatedEventArgs args)
    {
        // Anything other than Deactivated counts as active, including activation by a pointer
        // click.
        _windowActive = args.WindowActivationState != WindowActivationState.Deactivated;
        // Both galleries are updated. The hidden one is normally empty, since each draw clears it.
        foreach (var card in Cards.Items.OfType<LibraryItem>()) card.IsWindowActive = _windowActive;
        foreach (var row in Rows.Items.OfType<LibraryItem>()) row.IsWindowActive = _windowActive;
    }

    private void ShowResizeCursor(bool resizing)
    {
        ProtectedCursor = resizing ? InputSystemCursor.Create(InputSystemCursorShape.SizeWestEast) : null;
    }

    private void OnHandleEntered(object sender, PointerRoutedEventArgs args) => ShowResizeCursor(true);

    private void OnHandleExited(object sender, PointerRoutedEventArgs args)
    {
        // During a drag the cursor stays put even when the pointer leaves the thin handle; EndDrag
        // resets it.
        if (!_dragging) ShowResizeCursor(false);
    }

    private void OnHandlePressed(object sender, PointerRoutedEventArgs args)
    {
        // When capture is refused, no drag starts.
        if (!PanelHandle.CapturePointer(args.Pointer)) return;
        _dragging = true;
        // Measured against this view rather than the handle, since the handle moves as the column
        // changes width.
        _dragFromX = args.GetCurrentPoint(this).Position.X;
        _dragFromWidth = _panelWidth;
        args.Handled = true;
    }

    private void OnHandleMoved(object sender, PointerRoutedEventArgs args)
    {
        if (!_dragging) return;
        // The handle is on the pane's left edge, so pulling leftwards widens it.
        var delta = args.GetCurrentPoint(this).Position.X - _dragFromX;
        // Worked from the width at the press, so the change does not build up across moves.
        // Dragging 40 left from 320 gives 360.
        _panelWidth = Math.Clamp(_dragFromWidth - delta, MinimumPanelWidth, MaximumPanelWidth);
        PanelColumn.Width = new GridLength(_panelWidth);
        args.Handled = true;
    }

    private void OnHandleReleased(object sender, PointerRoutedEventArgs args)
    {
        if (!_dragging) return;
        // Releasing capture can raise PointerCaptureLost; the _dragging check in EndDrag keeps the
        // width from being saved twice.
        PanelHandle.ReleasePointerCapture(args.Pointer);
        EndDrag();
    }

    /// <summary>Losing the pointer mid-drag (a dialog, alt-tab) ends the drag where it was.</summary>
    private void OnHandleLost(object sender, PointerRoutedEventArgs args) => EndDrag();

    private void EndDrag()
    {
        if (!_dragging) return;
        _dragging = false;
        ShowResizeCursor(false);
        // Saved once when the drag ends, not on every move.
        _settings.SetPanelWidth(PanelWidthKey, _panelWidth);
    }
}
