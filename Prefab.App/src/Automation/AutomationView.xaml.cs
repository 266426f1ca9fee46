using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Prefab.App.DesignSystem;
using Prefab.Core.Archive;
using Prefab.Core.Models;
using Prefab.Core.Services;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;

namespace Prefab.App.Automation;

/// <summary>The template's Actions editor: builders on the left, one editor on the right. Column widths and the search are the shell's, the same as Walk's and Structure's, so the three never disagree about where things start or stop.</summary>
public sealed partial class AutomationView
{
    private const string PanelWidthKey = "actionsEditorPanelWidth";
    private const string EmptyMessage = "Actions run when you create from this template, or on files added to its folders later. Add one here, then attach it to a folder in Structure.";
    private const string GlobalMessage = "A global action: every template can use it, so it is changed in Globals. Its place in this template's order is set here.";
    // The order number's own well, the size Walk's decisions use.
    private const double StepSize = 18;

    private readonly CreatePanel _create;

    private AutomationModel? _model;
    private Guid? _editorId;
    private ActionEditor? _editor;
    private Border? _host;
    private Guid? _hostId;

    /// <summary>The global action library, for the Globals section and its picker. One place builds it, since copying one is the point.</summary>
    public Func<IReadOnlyList<ActionDefinition>> GlobalLibrary { get; set; } =
        () => new GlobalActionLibrary().Actions;

    public AutomationView()
    {
        InitializeComponent();

        _create = new CreatePanel(() => _model, current => ChooseFolder is { } choose
            ? choose(current) : CreatePanel.AskForFolderAsync(current));
        Panes.Panel = _create.View;

        // A list row starts its own drag, so the sections take the drop.
        TakesDrops(DeploySection);
        TakesDrops(WatchSection);
        AllowDrop = true;
        DragOver += (_, args) =>
        {
            // An internal drag over anything but a section row is refused here, so dropping beside
            // the list shows no move and does nothing.
            if (_dragged != null) Refuse(args);
        };

        // Becoming visible reloads, so globals and the builder catch up with edits made while
        // hidden.
        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) =>
        {
            if (Visibility == Visibility.Visible) Refresh();
        });

        // The saved width is read under this editor's own key, with the current width as the
        // fallback.
        Panes.PanelWidth = new AppSettings().PanelWidth(PanelWidthKey, Panes.PanelWidth);
        Panes.PanelWidthChanged += (_, width)
            => new AppSettings().SetPanelWidth(PanelWidthKey, width);
        Panes.SearchChanged += (_, text) => { if (_model != null) _model.Search = text; };
        Panes.SelectionChanged += (_, id) => _model?.Select(id is Guid guid ? guid : null);
    }

    public event EventHandler? Edited;

    /// <summary>Opens the Globals section and shows the named action: the report's edit links land there.</summary>
    public event EventHandler<Guid>? EditInGlobals;

    /// <summary>How the New Action builder asks for a folder; the window wires its picker.</summary>
    public Func<string, Task<string?>>? ChooseFolder { get; set; }

    /// <summary>Puts the cursor in the search box.</summary>
    public bool FocusSearch() => Panes.FocusSearch();

    /// <summary>Shows a template's automation from the top.</summary>
    public void Show(AutomationModel model)
    {
        // Unhooked first, so a model shown earlier no longer redraws this view.
        if (_model != null) _model.Changed -= OnChanged;
        _model = model;
        // The library is attached once per model. A model already holding one keeps it.
        if (!model.HasGlobalLibrary) model.UseGlobalLibrary(GlobalLibrary);
        // The shell's search carries over, so the new template opens filtered the same way.
        model.Search = Panes.SearchText;
        // Nothing chosen means the editor has nothing to say, so start at the first action.
        if (model.SelectedId == null) model.Select(First(model));
        // Forces a fresh editor even when the new model selects an id equal to the old one.
        _editorId = null;
        _create.Reload();
        model.Changed += OnChanged;
        model.Edited += (_, _) => Edited?.Invoke(this, EventArgs.Empty);
        Draw();
    }

    /// <summary>Reveals one of this template's actions: the report's edit links land here. Clears the search, since the row might be one it was hiding.</summary>
    public void Open(Guid definitionId)
    {
        var model = _model;
        if (model == null) return;
        // Both are cleared: the box for the user and the model for the filter, since setting the
        // box here is not relied on to reach the model.
        Panes.SearchText = string.Empty;
        model.Search = string.Empty;
        model.Select(definitionId);
    }

    /// <summary>Shown again: a file's test result moves the report's count, an edit in Globals moves the picker, and the media tools may have been bought since this opened.</summary>
    public void Refresh()
    {
        _model?.ReloadGlobals();
        _create.Reload();
        Draw();
    }

    private void OnChanged(object? sender, EventArgs args) => Draw();

    // ---------- The list ----------

    private static Guid? First(AutomationModel model) =>
        model.InOrder(false).Concat(model.InOrder(true)).FirstOrDefault()?.Id;

    private void Draw()
    {
        var model = _model;
        if (model == null) return;

        var deploy = model.InOrder(watching: false);
        var watch = model.InOrder(watching: true);

        var deployRows = Rows(deploy, model);
        var watchRows = Rows(watch, model);
        DeploySection.SetRows(deployRows);
        DeploySection.Visibility = Shown(deployRows.Count > 0);
        Reorderable(DeploySection, model);
        WatchSection.SetRows(watchRows);
        WatchSection.Visibility = Shown(watchRows.Count > 0);
        Reorderable(WatchSection, model);

        // anyAction decides which empty note shows: "no match" when actions exist but the search
        // hides them all, "none yet" when there are none.
        DrawListEmpty(model, anyAction: deploy.Count + watch.Count > 0, anyShown: deployRows.Count + watchRows.Count > 0);
        DrawInline(model);

        Panes.Select(model.SelectedId);
        _create.Show(model);
        DrawEditor();
    }

    private List<PaneListRow> Rows(IReadOnlyList<ActionRow> all, AutomationModel model)
    {
        var rows = new List<PaneListRow>();
        for (var i = 0; i < all.Count; i++)
        {
            if (!model.IsFound(all[i])) continue;
            // The step counts position in the whole trigger list, not among the matches. With five
            // actions and a search that hides the first two, the third still reads 3.
            rows.Add(Row(all[i], step: i + 1, of: all.Count));
        }
        return rows;
    }

    private PaneListRow Row(ActionRow action, int step, int of)
    {
        var definition = action.Definition;
        var enabled = definition.Enabled;
        var name = action.Name.Length > 0 ? action.Name : "Untitled";
        var detail = action.Detail;

        var row = new PaneListRow { Id = action.Id, Title = name, Subtitle = detail };
        // A usage count of zero shows no number rather than "0".
        row.Meta = action.UsageCount > 0 ? action.UsageCount.ToString(System.Globalization.CultureInfo.CurrentCulture) : string.Empty;
        // Identified by what it is, never by its place, so the icon does not move with the order.
        row.Glyph = ActionGlyph.For(definition.ActionType);
        // The action's colour, not the danger one.
        row.TintKey = "PrefabDomainActionBrush";
        row.TileFillKey = "PrefabDomainActionFillBrush";
        row.IsDimmed = !enabled;
        // The order number in the leading cell, on a non-interactive plate.
        row.Leading = Step(step);
        // Global and Off in one accessory: Global belongs with an action's nature, Off with its state, and an accessory is one cell.
        row.Accessory = Badges(action.IsGlobal, enabled);

        ToolTipService.SetToolTip(row, action.IsUnused
            ? "Not used yet. Attached to nothing, so it never runs."
            : "Used in " + Places(action.UsageCount));
        var announced = name;
        if (action.IsGlobal) announced += ", global";
        if (!enabled) announced += ", off";
        AutomationProperties.SetName(row, announced + ", " + detail);
        AutomationProperties.SetHelpText(row, action.IsUnused
            ? "Not used yet"
            : "Used in " + Places(action.UsageCount));
        row.ContextFlyout = Menu(action, step, of);
        return row;
    }

    /// <summary>An enabled local action carries no badge; Global and Off each do, and can both, on one line where they share the cell.</summary>
    private static UIElement? Badges(bool global, bool enabled)
    {
        // Four cases: a local enabled action shows nothing, then Global alone, Off alone, or both
        // side by side.
        if (!global && enabled) return null;
        if (global && enabled) return new Badge { Text = "Global" };
        if (!global) return new Badge { Text = "Off" };
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Children = { new Badge { Text = "Global" }, new Badge { Text = "Off" } } };
    }

    /// <summary>Every action moves up and down; a local one also duplicates and deletes, a global one opens in Globals.</summary>
    private MenuFlyout Menu(ActionRow action, int step, int of)
    {
        var id = action.Id;
        var menu = new MenuFlyout();

        // The limits come from the unfiltered step, so Move Up is off only for the true first and
        // Move Down only for the true last.
        var up = new MenuFlyoutItem { Text = "Move Up", Icon = new FontIcon { Glyph = "\uE74A" }, IsEnabled = step > 1 };
        up.Click += (_, _) => _model?.Move(id, -1);
        var down = new MenuFlyoutItem { Text = "Move Down", Icon = new FontIcon { Glyph = "\uE74B" }, IsEnabled = step < of };
        down.Click += (_, _) => _model?.Move(id, 1);
        menu.Items.Add(up);
        menu.Items.Add(down);

        if (action.IsGlobal)
        {
            // With no Globals handler wired, a global action's menu offers only the two moves.
            if (EditInGlobals == null) return menu;
            var edit = new MenuFlyoutItem { Text = "Edit in Globals", Icon = new FontIcon { Glyph = "\uE774" } };
            edit.Click += (_, _) => EditInGlobals?.Invoke(this, id);
            menu.Items.Add(new MenuFlyoutSeparator());
            menu.Items.Add(edit);
            return menu;
        }

        var duplicate = new MenuFlyoutItem { Text = "Duplicate", Icon = new FontIcon { Glyph = "\uE8C8" } };
        duplicate.Click += (_, _) => Duplicate(id);
        var delete = new MenuFlyoutItem { Text = "Delete", Icon = new FontIcon { Glyph = "\uE74D" } };
        delete.Click += async (_, _) => await RemoveAsync(id);

        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(duplicate);

        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(delete);
        return menu;
    }

    // ---------- Reordering ----------

    private Guid? _dragged;
    private readonly ConditionalWeakTable<PaneListRow, object?> _wired = new();

    /// <summary>An action reorders by position, so while a search narrows the view its rows neither drag nor take drops.</summary>
    private void Reorderable(PaneListSection section, AutomationModel model)
    {
        // Trimmed, so a search of only spaces still allows dragging.
        var searching = model.Search.Trim().Length > 0;
        section.AllowDrop = !searching;
        foreach (var row in section.Rows)
        {
            row.CanDrag = !searching;
            // Handlers attach once per row. A row that survives a redraw is already wired, and the
            // weak table lets rows dropped from the list be collected without an unhook.
            if (_wired.TryGetValue(row, out _)) continue;
            _wired.Add(row, row);
            row.DragStarting += (dragged, args) =>
            {
                // The row's id marks the drag as one of ours. The section and view handlers ignore
                // any drag while this is null.
                _dragged = (dragged as PaneListRow)?.Id as Guid?;
                // A drag leaves Move on the package even when Copy is what the target takes; the strict default then reports it as a move against a drop that only knows Copy.
                args.Data.RequestedOperation = DataPackageOperation.Move;
                args.AllowedOperations = DataPackageOperation.Move;
                if (_dragged is { } id) args.Data.SetText(id.ToString());
            };
            // Cleared however the drag ends, including on a refused drop or a cancel, so a later
            // outside drag is not taken for a reorder.
            row.DropCompleted += (_, _) => _dragged = null;
        }
    }

    private void TakesDrops(PaneListSection section)
    {
        // Handled, so a row's own drop does not fire too: the outer drop takes the move.
        section.AddHandler(DragOverEvent, new DragEventHandler((_, args) =>
        {
            if (_dragged is not { } dragged || _model is not { } model) return;
            if (RowUnder(section, args) is not { } target || !CanDrop(model, dragged, target))
            {
                Refuse(args);
                return;
            }
            args.AcceptedOperation = DataPackageOperation.Move;
            args.Handled = true;
            args.DragUIOverride.Caption = "Move here";
            args.DragUIOverride.IsCaptionVisible = true;
            args.DragUIOverride.IsGlyphVisible = false;
        }), handledEventsToo: true);

        section.AddHandler(DropEvent, new DragEventHandler((_, args) =>
        {
            if (_dragged is not { } dragged || _model is not { } model) return;
            args.Handled = true;
            // Cleared before MoveOnto, since the move raises Changed and redraws, and the redraw
            // must not see a drag still running.
            _dragged = null;
            // Dropping into the section's gaps between rows lands on no row, and nothing moves.
            if (RowUnder(section, args) is { } target) model.MoveOnto(dragged, target);
        }), handledEventsToo: true);
    }

    private static void Refuse(DragEventArgs args)
    {
        args.AcceptedOperation = DataPackageOperation.None;
        args.DragUIOverride.IsCaptionVisible = false;
        args.Handled = true;
    }

    private static Guid? RowUnder(PaneListSection section, DragEventArgs args)
    {
        foreach (var row in section.Rows)
        {
            var point = args.GetPosition(row);
            // Inclusive on all four edges, so a point on the line shared by two rows picks the
            // earlier row in the list.
            if (point.X >= 0 && point.Y >= 0 && point.X <= row.ActualWidth && point.Y <= row.ActualHeight)
                return row.Id as Guid?;
        }
        return null;
    }

    /// <summary>An action moves within its own trigger: across the boundary it changes what the action is, not where it sits.</summary>
    private static bool CanDrop(AutomationModel model, Guid dragged, Guid target)
    {
        // Dropping an action onto itself is refused, so the caption does not offer a move that
        // changes nothing.
        if (dragged == target) return false;
        var all = model.Ordered;
        var moving = all.FirstOrDefault(action => action.Id == dragged);
        var onto = all.FirstOrDefault(action => action.Id == target);
        // An id missing from Ordered also refuses, for example a row drawn before the action was
        // removed.
        return moving != null && onto != null && moving.Trigger.IsWatching == onto.Trigger.IsWatching;
    }

    /// <summary>The step in its own well, on the size Walk's decisions use. Not interactive, so the row's select and its menu both reach it.</summary>
    private static Border Step(int step)
    {
        var number = PaneFields.Line(step.ToString(System.Globalization.CultureInfo.CurrentCulture),
            PrefabFont.Caption, "PrefabTextSecondaryBrush");
        number.TextWrapping = TextWrapping.NoWrap;
        number.HorizontalAlignment = HorizontalAlignment.Center;
        number.VerticalAlignment = VerticalAlignment.Center;
        var plate = new Border
        {
            MinWidth = StepSize,
            MinHeight = StepSize,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Child = number,
        };
        Themed.Bind(plate, Border.BorderBrushProperty, "PrefabStrokeHairlineBrush");
        // Raw on both plate and number keeps them out of the control view, so the row's own name,
        // set below, is what is announced.
        AutomationProperties.SetAccessibilityView(plate, AccessibilityView.Raw);
        AutomationProperties.SetAccessibilityView(number, AccessibilityView.Raw);
        return plate;
    }

    private string _listEmptyShown = string.Empty;
    private string _emptyShown = string.Empty;

    /// <summary>The list's empty note, rebuilt only when its wording changes.</summary>
    private void DrawListEmpty(AutomationModel model, bool anyAction, bool anyShown)
    {
        EmptySection.Visibility = Shown(!anyShown);

        // The key holds the trimmed search, so the "no match" wording is rebuilt once per new
        // query. It is empty while rows show.
        var shownState = anyShown ? string.Empty
            : anyAction ? "search:" + model.Search.Trim() : "none";
        if (_listEmptyShown == shownState) return;
        _listEmptyShown = shownState;

        EmptySection.Placeholder = !anyShown
            ? anyAction
                ? (object)("No actions match “" + model.Search.Trim() + "”")
                : new EmptyState { Title = "No actions yet", IsCompact = true }
            : null;
    }

    private string _inlineShown = string.Empty;

    /// <summary>Inline steps have no file of their own, so their own notes rather than a section each.</summary>
    private void DrawInline(AutomationModel model)
    {
        var steps = model.Inline;
        InlineSection.Visibility = Shown(steps.Count > 0);
        InlineSection.Count = steps.Count;

        // One line per step, label and type name, so the notes are rebuilt only when a step or its
        // type changes.
        var state = string.Join('\n', steps.Select(action => action.Label + "\t" + ActionSummary.Name(action.ActionType)));
        if (_inlineShown == state) return;
        _inlineShown = state;

        var panel = new StackPanel { Spacing = 6, Opacity = 0.6 };
        foreach (var action in steps)
        {
            var label = PaneFields.Line(action.Label, PrefabFont.BodyStrong, "PrefabTextPrimaryBrush");
            var type = PaneFields.Line(ActionSummary.Name(action.ActionType), PrefabFont.Caption, "PrefabTextSecondaryBrush");
            panel.Children.Add(new StackPanel { Children = { label, type } });
        }
        InlineSection.Placeholder = steps.Count > 0 ? panel : null;
    }

    private static string Places(int count) => count == 1 ? "1 place" : $"{count} places";

    private static Visibility Shown(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;

    // ---------- The editor ----------

    private void DrawEditor()
    {
        var model = _model;
        if (model == null) return;

        var action = model.Selected;
        if (action == null)
        {
            // No local action is selected, so the editor is dropped. Selecting one again builds a
            // new editor.
            _editorId = null;
            _editor = null;
            _host = null;
            if (model.SelectedGlobal is { } global)
            {
                ShowGlobal(global);
                return;
            }
            // "None yet" only when the template has no actions at all. Otherwise the pane asks for
            // a selection.
            ShowEmpty(model.Ordered.Count == 0);
            return;
        }

        if (_editorId != action.Id || _editor == null)
        {
            var id = action.Id;
            _editorId = id;
            // Reset so that leaving the editor for a global or an empty state later always redraws
            // that pane.
            _emptyShown = string.Empty;
            _editor = new ActionEditor(action, new ActionEditorOptions
            {
                Update = (change, rebuild) =>
                {
                    // On a change that moves things, so the rows reproject behind the editor before the editor fills itself back in.
                    if (rebuild) _editorId = null;
                    model.Update(id, change);
                },
                Delete = async () => await RemoveAsync(id),
            });
            Panes.EditorHeader = _editor.Header;
            // For the same action the existing host keeps its place in the pane and only its child
            // is swapped. Panes.Editor is replaced only when the action changes.
            if (_host != null && _hostId == id)
                _host.Child = _editor.Body;
            else
            {
                _host = new Border { Child = _editor.Body };
                _hostId = id;
                Panes.Editor = _host;
            }
            Panes.EditorEmpty = null;
        }
        _editor.Show(action, model.UsageCount(action.Id));
    }

    /// <summary>A global action's own copy, read-only here: the pane says so, and where the change belongs.</summary>
    private void ShowGlobal(ActionDefinition global)
    {
        // The key includes whether the Globals handler is wired, so the Edit button appears once a
        // handler is attached.
        var state = $"global:{global.Id}:{global.Name}:{EditInGlobals != null}";
        if (_emptyShown == state) return;
        _emptyShown = state;

        var message = GlobalMessage;
        var empty = new EmptyState
        {
            Glyph = "\uE774",
            Title = global.Name.Length > 0 ? global.Name : "Untitled",
            Message = message,
        };
        if (EditInGlobals != null)
        {
            var id = global.Id;
            var edit = new PrefabButton { Content = "Edit in Globals", Glyph = "\uE774" };
            edit.Click += (_, _) => EditInGlobals?.Invoke(this, id);
            empty.Actions = edit;
        }
        Panes.EditorEmpty = empty;
        Panes.EditorHeader = null;
        Panes.Editor = null;
    }

    private void ShowEmpty(bool noneYet)
    {
        var state = noneYet ? "none" : "unselected";
        if (_emptyShown == state) return;
        _emptyShown = state;

        if (noneYet)
        {
            var add = new PrefabButton { Content = "Add Action", Glyph = "\uE710" };
            add.Click += (_, _) => AddNew();
            Panes.EditorEmpty = new EmptyState
            {
                Glyph = "\uE945",
                Title = "No actions yet",
                Message = EmptyMessage,
                Actions = add,
            };
        }
        else
            Panes.EditorEmpty = new EmptyState
            {
                Glyph = "\uE945",
                Title = "No action selected",
                Message = "Select an action from the list to edit it.",
            };
        Panes.EditorHeader = null;
        Panes.Editor = null;
    }

    // ---------- Adding ----------

    private void OnAdd(SplitButton sender, SplitButtonClickEventArgs args) => AddNew();

    /// <summary>The new action goes on deploy: that is the common case, and Watch it is one choice from the same menu.</summary>
    private void AddNew()
    {
        var model = _model;
        if (model == null) return;
        // The plain Add starts with a shell action only when terminal commands are enabled in
        // settings, and otherwise with a one-step action.
        var first = new AppSettings().Current.TerminalCommandsEnabled ? ActionKind.TerminalCommand : ActionKind.RevealInFinder;
        Added(model.Add(ActionKinds.DefaultType(first), $"New Action", null));
    }

    private void Added(ActionDefinition added)
    {
        // Clears the search, so it cannot hide the new one.
        Panes.SearchText = string.Empty;
        _model?.Select(added.Id);
    }

    private void OnKindsOpening(object? sender, object args)
    {
        // Read on each opening and the menu rebuilt, so a settings change shows on the next open
        // without a reload.
        var terminal = new AppSettings().Current.TerminalCommandsEnabled;
        KindsMenu.Items.Clear();
        foreach (var watching in new[] { false, true })
        {
            if (watching) KindsMenu.Items.Add(new MenuFlyoutSeparator());
            // Disabled items serve as headings for each trigger's group.
            KindsMenu.Items.Add(new MenuFlyoutItem { Text = watching ? "Watch the folder" : "On deploy", IsEnabled = false });
            foreach (var kind in ActionKinds.ToAdd(watching, terminal))
            {
                var item = new MenuFlyoutItem
                {
                    Text = ActionKinds.Title(kind),
                    Icon = new FontIcon { Glyph = ActionGlyph.For(ActionKinds.DefaultType(kind)) },
                };
                item.Click += (_, _) =>
                {
                    if (_model is { } model) Added(model.Add(ActionKinds.NewAction(kind)));
                };
                KindsMenu.Items.Add(item);
            }
        }
    }

    // ---------- Whole actions ----------

    private void Duplicate(Guid id)
    {
        var added = _model?.Duplicate(id);
        // Null when the id is no longer in the model. The copy is opened when one is made.
        if (added != null) _model!.Select(added.Id);
    }

    private async Task RemoveAsync(Guid id)
    {
        var model = _model;
        if (model == null) return;
        // An id that is not one of the template's own actions, such as a global one, is ignored.
        if (model.Template.ActionDefinitions.FirstOrDefault(a => a.Id == id) is not { } action) return;

        var usage = model.UsageCount(id);
        // Confirmation is asked only when deleting would also remove attachments. An unused action
        // goes at once.
        if (usage > 0)
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = $"Delete \"{action.Name}\"?",
                Content = $"It is attached in {Places(usage)}, and those attachments go too.",
                PrimaryButtonText = "Delete",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close,
            };
            // Cancel is the default, so pressing Enter keeps the action.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        }

        model.Remove(id);
        // Removing the open one leaves the editor pointing at a ghost; move to a neighbour.
        if (model.SelectedId is not { } selected || selected == id)
            model.Select(First(model));
    }
}
