/*
 * A WinUI control that lists a template's placeholders in four sections (its own, keys used but
 * not yet defined, globals and built-ins) and shows an editor and a detail panel for the one
 * selected. Show attaches a PlaceholdersModel and redraws on each of its Changed events. Draw
 * rebuilds every section's rows, wires drag and hover handlers onto them, then refreshes or
 * rebuilds the editor and the side panel. Row clicks, menus, buttons and drag-and-drop call into
 * the model, and the redraw follows from its Changed event. Panel width and the fold state of the
 * global and built-in sections are kept in AppSettings. Until Use is called, built-in previews are
 * drawn from an empty ordinal dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Placeholders;

public sealed partial class PlaceholdersView : UserControl
{
    const string PanelWidthKey = "variableEditorPanelWidth";
    const string NoneYet = "None yet. Add one below, or write {{key}} in a name in Structure.";
    const string CopyGlyph = "\uE8C8";
    /// <summary>
    /// The editor is kept with the id it was built for and reused while that id stays selected.
    /// </summary>
    PlaceholdersModel? _model;
    Guid? _editorId;
    PlaceholderEditor? _editor;
    /// <summary>
    /// Holds "none", "unselected" or empty, so the empty state is only rebuilt when it changes.
    /// </summary>
    string _emptyShown = string.Empty;
    /// <summary>
    /// Fingerprint of the last drawn side panel; see DrawPanel.
    /// </summary>
    string _panelShown = string.Empty;
    /// <summary>
    /// Marks rows that already have handlers; keys are held weakly, so rows dropped by a redraw can
    /// be collected.
    /// </summary>
    readonly ConditionalWeakTable<PaneListRow, object> _wired = new();
    IReadOnlyDictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
    /// <summary>
    /// Id of the own row being dragged, or null; drag events over the list are ignored while it is
    /// null.
    /// </summary>
    Guid? _dragged;

    /// <summary>
    /// Raised whenever the shown model raises its own Edited event.
    /// </summary>
    public event EventHandler? Edited;

    public PlaceholdersView()
    {
        InitializeComponent();
        var settings = new AppSettings();
        Panes.PanelWidth = settings.PanelWidth(PanelWidthKey, Panes.PanelWidth);
        Panes.PanelWidthChanged += (_, width) => new AppSettings().SetPanelWidth(PanelWidthKey, width);
        Panes.SearchChanged += (_, text) =>
        {
            if (_model is PlaceholdersModel model) model.Search = text;
        };
        Panes.SelectionChanged += (_, id) =>
        {
            // Ids that aren't Guids, such as the string ids of undefined, global and built-in
            // rows, reach the model as null.
            if (_model is PlaceholdersModel model) model.Select(id as Guid?);
        };

        var file = settings.Current;
        GlobalSection.IsExpanded = file.PlaceholderListGlobalExpanded;
        BuiltInSection.IsExpanded = file.PlaceholderListBuiltInExpanded;
        GlobalSection.ExpandedChanged += (_, open) => new AppSettings().Update(file => file.PlaceholderListGlobalExpanded = open);
        BuiltInSection.ExpandedChanged += (_, open) => new AppSettings().Update(file => file.PlaceholderListBuiltInExpanded = open);

        // Undefined rows carry their key in Tag, so invoking one defines that key here; global and
        // built-in rows copy their braced key instead.
        UndefinedSection.RowInvoked += (_, row) => Define(row.Tag as string);
        GlobalSection.RowInvoked += (_, row) => Copy(row);
        BuiltInSection.RowInvoked += (_, row) => Copy(row);

        // Offers a move only while an own row is being dragged and the pointer is over some own
        // row, and hides the default caption and glyph.
        void Over(object sender, DragEventArgs args)
        {
            if (_dragged is null) return;
            args.Handled = true;
            args.AcceptedOperation = RowUnder(args) is null ? Windows.ApplicationModel.DataTransfer.DataPackageOperation.None : Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
            var operation = args.DragUIOverride;
            if (operation is not null) { operation.IsCaptionVisible = false; operation.IsGlyphVisible = false; }
        }
        OwnSection.DragEnter += Over;
        OwnSection.DragOver += Over;
        OwnSection.Drop += (_, args) =>
        {
            if (_dragged is not Guid dragged) return;
            args.Handled = true;
            _dragged = null;
            // Dropping outside every row, or back onto the dragged row, leaves the order
            // unchanged.
            if (RowUnder(args)?.Id is Guid onto && onto != dragged) _model?.MoveOnto(dragged, onto);
        };
    }

    public void Use(IReadOnlyDictionary<string, string> builtIns) => _values = builtIns;

    public bool FocusSearch() => Panes.FocusSearch();

    /// <summary>
    /// Returns false when no model is shown or no variable has this id; the search is cleared first
    /// so the row isn't filtered out.
    /// </summary>
    public bool Open(Guid placeholderId)
    {
        var model = _model;
        if (model is null || model.Template.Variables.All(variable => variable.Id != placeholderId)) return false;
        Panes.SearchText = string.Empty;
        model.Select(placeholderId);
        return true;
    }

    public void Show(PlaceholdersModel model)
    {
        // Only Changed is detached from the old model, so its redraws stop.
        if (_model is not null) _model.Changed -= OnChanged;
        _model = model;
        model.Search = Panes.SearchText;
        if (model.Selected is null) model.Select(model.FirstId);
        // The editor and panel caches are reset so the new model's selection gets a fresh editor
        // and panel.
        _editorId = null;
        _editor = null;
        _panelShown = string.Empty;
        model.Changed += OnChanged;
        model.Edited += (_, _) => Edited?.Invoke(this, EventArgs.Empty);
        Draw();
    }

    /// <summary>
    /// Rescans the model and then redraws unconditionally.
    /// </summary>
    public void Refresh()
    {
        _model?.Rescan();
        Draw();
    }

    void OnChanged(object? sender, EventArgs args) => Draw();

    /// <summary>
    /// Rebuilds all four sections from the model on every call; the undefined, global and built-in
    /// sections collapse when empty, while the own section shows a placeholder text instead.
    /// </summary>
    void Draw()
    {
        if (_model is not PlaceholdersModel model) return;
        var searching = model.Search.Trim().Length > 0;

        OwnSection.SetRows(model.Own.Select(variable => Own(model, variable)).ToList());
        // NoneYet appears only when the template has no variables and no search is active;
        // otherwise a search for "ab" with no hits shows Nothing here matches “ab”.
        OwnSection.Placeholder = model.Template.Variables.Count == 0 && !searching
            ? NoneYet
            : "Nothing here matches “" + model.Search.Trim() + "”";

        var undefined = model.Suggestions;
        UndefinedSection.SetRows(undefined.Select(key => Undefined(key, model.UsagesOf(key).Count)).ToList());
        UndefinedSection.Visibility = Shown(undefined.Count > 0);

        var globals = model.Globals;
        GlobalSection.SetRows(globals.Select(Global).ToList());
        GlobalSection.Visibility = Shown(globals.Count > 0);

        var defaults = model.BuiltIns;
        BuiltInSection.SetRows(defaults.Select(BuiltIn).ToList());
        BuiltInSection.Visibility = Shown(defaults.Count > 0);

        // Folding is turned off for both sections while a search is active.
        GlobalSection.CanFold = BuiltInSection.CanFold = !searching;
        // Runs after SetRows so the rows just created get their drag and hover handlers.
        WireRows();

        Panes.Select(model.SelectedId);
        DrawEditor();
        DrawPanel();
    }

    /// <summary>
    /// Builds an own-placeholder row whose Id is the variable's Guid, which is what selection,
    /// focusing and drag-and-drop match on.
    /// </summary>
    PaneListRow Own(PlaceholdersModel model, TemplateVariable variable)
    {
        var id = variable.Id;
        // A variable with an empty label is titled "Untitled".
        var title = variable.Label.Length > 0 ? variable.Label : "Untitled";
        var usage = PlaceholderUsage.CountText(model.UsagesOf(variable.Key).Count);
        var problem = model.HasProblem(variable);
        var row = new PaneListRow
        {
            Id = id,
            Title = title,
            Subtitle = usage,
            Glyph = PlaceholderTypes.Glyph(variable.Type),
            TileFillKey = "PrefabFillSelectedBrush",
            Accessory = new TokenChip { Key = variable.Key },
            Trailing = problem ? NeedsFixing() : null,
        };
        // The accessible name joins title, braced key and usage text, adding ", needs fixing" when
        // the model reports a problem.
        AutomationProperties.SetName(row, title + ", " + PlaceholderWording.Braced(variable.Key) + ", " + usage + (problem ? ", needs fixing" : string.Empty));

        // The duplicate is selected through Select, which clears the search, and then focused.
        var duplicate = Item("Duplicate", "\uE8C8", () =>
        {
            var copy = _model?.Duplicate(id);
            if (copy is null) return;
            Select(copy.Id);
            FocusRow(copy.Id);
        });
        var copyKey = Item("Copy " + PlaceholderWording.Braced(variable.Key), "\uE943", () => PlaceholderEditor.Copy(PlaceholderWording.Braced(variable.Key)));
        var up = Item("Move Up", "\uE70E", () => Moved(id, -1));
        var down = Item("Move Down", "\uE70D", () => Moved(id, 1));
        // Move Up and Move Down are enabled from the model's answer at draw time.
        up.IsEnabled = model.CanMove(id, -1);
        down.IsEnabled = model.CanMove(id, 1);
        var delete = Item("Delete", "\uE74D", () =>
        {
            Delete(id);
            // After removal, focus goes to whichever variable the model now has selected.
            if (_model?.SelectedId is Guid next) FocusRow(next);
        });
        row.ContextFlyout = new MenuFlyout
        {
            Items =
            {
                duplicate,
                copyKey,
                new MenuFlyoutSeparator(),
                up,
                down,
                new MenuFlyoutSeparator(),
                delete,
            },
        };
        return row;
    }

    static MenuFlyoutItem Item(string text, string glyph, Action chosen)
    {
        var item = new MenuFlyoutItem { Text = text, Icon = new FontIcon { Glyph = glyph } };
        item.Click += (_, _) => chosen();
        return item;
    }

    /// <summary>
    /// Warning icon for rows with a problem; it is kept out of the accessibility tree because the
    /// row's name already says so.
    /// </summary>
    static FontIcon NeedsFixing()
    {
        var icon = new FontIcon { Glyph = "\uE7BA", FontSize = 11 };
        Themed.Bind(icon, IconElement.ForegroundProperty, "PrefabDomainPlaceholderBrush");
        ToolTipService.SetToolTip(icon, "Something about this placeholder needs fixing - select it to see what");
        AutomationProperties.SetAccessibilityView(icon, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        return icon;
    }

    /// <summary>
    /// Builds a row for a key that is used but not defined; the "undefined:" id prefix keeps it
    /// distinct from Guid ids, and the Add button defines the key.
    /// </summary>
    PaneListRow Undefined(string key, int count)
    {
        var subtitle = PlaceholderWording.UndefinedSubtitle(count);
        var braced = PlaceholderWording.Braced(key);
        var add = new PrefabButton { Content = "Add", Size = PrefabButtonSize.Small };
        AutomationProperties.SetName(add, "Add " + braced);
        ToolTipService.SetToolTip(add, "Define " + braced + " here, so Prefab asks for it when you create");
        add.Click += (_, _) => Define(key);
        var row = new PaneListRow
        {
            Id = "undefined:" + key,
            Tag = key,
            Subtitle = subtitle,
            Glyph = "\uE7BA",
            TintKey = "PrefabDomainPlaceholderBrush",
            TileFillKey = "PrefabDomainPlaceholderFillBrush",
            Accessory = new TokenChip { Key = key },
            Trailing = add,
        };
        AutomationProperties.SetName(row, braced + ", " + subtitle);
        AutomationProperties.SetHelpText(row, "Defines it here");
        return row;
    }

    /// <summary>
    /// Builds a read-only row for a global placeholder, titled by its label or, when that is empty,
    /// by its key.
    /// </summary>
    PaneListRow Global(GlobalEntry entry)
    {
        var placeholder = entry.Placeholder;
        var key = placeholder.Key;
        var id = "global:" + key;
        var title = placeholder.Label.Length > 0 ? placeholder.Label : key;
        var row = ReadOnly(id, title, key, "\uE774", entry.Subtitle, entry.Help, entry.IsDimmed);
        var menu = new MenuFlyout { Items = { CopyItem(GlobalSection, id, key) } };
        // Define Here Instead is offered unless the global's status is Overridden; it copies the
        // global into the template and selects the copy.
        if (entry.Status != GlobalStatus.Overridden)
        {
            menu.Items.Add(Item("Define Here Instead", "\uE710", () =>
            {
                var copy = _model?.DefineLocally(placeholder);
                if (copy is null) return;
                Select(copy.Id);
                FocusRow(copy.Id);
            }));
        }
        row.ContextFlyout = menu;
        return row;
    }

    /// <summary>
    /// Builds a read-only row for a built-in value, whose subtitle previews it using the values
    /// passed to Use.
    /// </summary>
    PaneListRow BuiltIn(BuiltInVariable builtIn)
    {
        var key = BuiltInVariables.Key(builtIn);
        var id = "builtin:" + key;
        var row = ReadOnly(id, BuiltInVariables.DisplayName(builtIn), key, PlaceholderTypes.BuiltInGlyph(key), PlaceholderWording.BuiltInPreview(builtIn, _values), PlaceholderWording.BuiltInHelp(builtIn));
        row.ContextFlyout = new MenuFlyout { Items = { CopyItem(BuiltInSection, id, key) } };
        return row;
    }

    /// <summary>
    /// Finds the row by id when clicked, because rows are recreated on every Draw; a found row gets
    /// the Copied feedback, otherwise the braced key is only copied.
    /// </summary>
    MenuFlyoutItem CopyItem(PaneListSection section, string id, string key) => Item(
        "Copy " + PlaceholderWording.Braced(key),
        "\uE8C8",
        () =>
        {
            var row = section.Rows.FirstOrDefault(row => id.Equals(row.Id));
            if (row is not null) Copy(row);
            else PlaceholderEditor.Copy(PlaceholderWording.Braced(key));
        });

    /// <summary>
    /// Shared layout for global and built-in rows: secondary tint, control fill, key in Tag for
    /// Copy, and the help text as tooltip.
    /// </summary>
    static PaneListRow ReadOnly(string id, string title, string key, string glyph, string subtitle, string help, bool dimmed = false)
    {
        var braced = PlaceholderWording.Braced(key);
        var row = new PaneListRow
        {
            Id = id,
            Tag = key,
            Title = title,
            Subtitle = subtitle,
            Glyph = glyph,
            TintKey = "PrefabTextSecondaryBrush",
            TileFillKey = "PrefabFillControlBrush",
            Accessory = new TokenChip { Key = key },
            IsDimmed = dimmed,
        };
        ToolTipService.SetToolTip(row, help);
        AutomationProperties.SetName(row, $"{title}, {braced}, {subtitle}");
        AutomationProperties.SetHelpText(row, "Copies " + braced);
        return row;
    }

    /// <summary>
    /// Rows already recorded in _wired are skipped, so a row never gets a second set of handlers.
    /// </summary>
    void WireRows()
    {
        foreach (var row in OwnSection.Rows)
        {
            if (_wired.TryGetValue(row, out _)) continue;
            _wired.Add(row, row);
            row.CanDrag = true;
            // Records the dragged row's id so Over and Drop know a list reorder is under way;
            // DropCompleted clears it however the drag ends.
            row.DragStarting += (dragged, args) =>
            {
                if (dragged is not PaneListRow { Id: Guid id }) return;
                _dragged = id;
                args.Data.SetText(id.ToString());
                args.Data.RequestedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
            };
            row.DropCompleted += (_, _) => _dragged = null;
        }

        foreach (var row in GlobalSection.Rows.Concat(BuiltInSection.Rows))
        {
            if (_wired.TryGetValue(row, out _)) continue;
            _wired.Add(row, row);
            // The copy hint appears on hover only when nothing else occupies Trailing.
            row.PointerEntered += (_, _) => { if (row.Trailing is null) row.Trailing = CopyHint(); };
            // Only a FontIcon is removed on exit, so a Copied label stays until its timer clears
            // it.
            row.PointerExited += (_, _) => { if (row.Trailing is FontIcon) row.Trailing = null; };
        }
    }

    static FontIcon CopyHint()
    {
        var icon = new FontIcon { Glyph = "\uE8C8", FontSize = 11 };
        Themed.Bind(icon, IconElement.ForegroundProperty, "PrefabTextSecondaryBrush");
        AutomationProperties.SetAccessibilityView(icon, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        return icon;
    }

    /// <summary>
    /// Hit-tests each own row by mapping the pointer into that row's coordinates; returns null over
    /// gaps or outside all rows.
    /// </summary>
    PaneListRow? RowUnder(DragEventArgs args) => OwnSection.Rows.FirstOrDefault(row =>
    {
        var point = args.GetPosition(row);
        return point.X >= 0 && point.Y >= 0 && point.X <= row.ActualWidth && point.Y <= row.ActualHeight;
    });

    static Visibility Shown(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The search is cleared first so the selected row isn't hidden by the filter.
    /// </summary>
    void Select(Guid id) { Panes.SearchText = string.Empty; _model?.Select(id); }

    /// <summary>
    /// Focus is moved only when the model reports that the move happened.
    /// </summary>
    void Moved(Guid id, int by) { if (_model?.Move(id, by) == true) FocusRow(id); }

    /// <summary>
    /// Queued at low priority and looked up by id when it runs, so it finds whichever row object
    /// the list holds then; nothing happens if no row has that id.
    /// </summary>
    void FocusRow(Guid id) => DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        OwnSection.Rows.FirstOrDefault(row => id.Equals(row.Id))?.Focus(FocusState.Programmatic));

    /// <summary>
    /// Does nothing for a null key or with no model; the new variable is selected only when the
    /// model returns one.
    /// </summary>
    void Define(string? key)
    {
        if (key is null || _model is not PlaceholdersModel model) return;
        var variable = model.Define(key);
        if (variable is not null) model.Select(variable.Id);
    }

    /// <summary>
    /// Copies the braced key and shows "Copied" for 1.5 seconds; the tick clears Trailing only if
    /// it still reads "Copied".
    /// </summary>
    void Copy(PaneListRow row)
    {
        if (row.Tag is not string key) return;
        PlaceholderEditor.Copy(PlaceholderWording.Braced(key));
        row.Trailing = "Copied";
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(1.5);
        timer.IsRepeating = false;
        timer.Tick += (_, _) => { if (row.Trailing is string text && text == "Copied") row.Trailing = null; };
        timer.Start();
    }

    void OnAdd(SplitButton sender, SplitButtonClickEventArgs args) => AddNew();

    void AddNew()
    {
        var variable = _model?.AddNew();
        if (variable is not null) Select(variable.Id);
    }

    /// <summary>
    /// Rebuilds the presets menu on each opening: a disabled "Suggested" header, the presets for
    /// the selected persona, then the rest under "More".
    /// </summary>
    void OnPresetsOpening(object? sender, object? args)
    {
        if (_model is not PlaceholdersModel model) return;
        var suggested = PlaceholderPresets.For(Personas.Parse(new AppSettings().Current.SelectedPersona));
        PresetsMenu.Items.Clear();
        PresetsMenu.Items.Add(new MenuFlyoutItem { Text = "Suggested", IsEnabled = false });
        MenuFlyoutItem Suggest(PlaceholderPreset preset)
        {
            var note = model.PresetNote(preset);
            // A preset the model annotates is disabled, with the note appended to its label.
            var item = new MenuFlyoutItem { Text = note is null ? preset.Label : preset.Label + " - " + note, IsEnabled = note is null };
            item.Click += (_, _) =>
            {
                var placeholder = _model?.AddPreset(preset);
                if (placeholder is not null) Select(placeholder.Id);
            };
            return item;
        }
        foreach (var preset in suggested) PresetsMenu.Items.Add(Suggest(preset));
        PresetsMenu.Items.Add(new MenuFlyoutSeparator());
        var more = new MenuFlyoutSubItem { Text = "More" };
        foreach (var preset in PlaceholderPresets.All.Except(suggested)) more.Items.Add(Suggest(preset));
        PresetsMenu.Items.Add(more);
    }

    /// <summary>
    /// If the model has no selection after removal, its first placeholder is selected.
    /// </summary>
    void Delete(Guid id)
    {
        if (_model is not PlaceholdersModel model) return;
        model.Remove(id);
        if (model.Selected is null) model.Select(model.FirstId);
    }

    /// <summary>
    /// No selection shows an empty state; the same id with an existing editor is refreshed in
    /// place; any other id gets a new editor.
    /// </summary>
    void DrawEditor()
    {
        if (_model is not PlaceholdersModel model) return;

        if (model.Selected is not TemplateVariable selected)
        {
            _editorId = null;
            _editor = null;
            // Passes true when the template has no variables, so the empty state offers an add
            // button instead of a prompt to choose.
            ShowEmpty(model.Template.Variables.Count == 0);
            return;
        }

        var id = selected.Id;
        if (_editorId == id && _editor is not null)
        {
            _editor.Refresh();
            return;
        }

        _editorId = id;
        // Cleared so the empty state is rebuilt the next time nothing is selected.
        _emptyShown = string.Empty;
        // The host closures look the variable up by id through _model on each call, so they read
        // the current template rather than a snapshot.
        _editor = new PlaceholderEditor(new PlaceholderEditorHost
        {
            Variable = () => _model?.Template.Variables.FirstOrDefault(one => one.Id == id),
            Change = change => _model?.Update(id, change),
            Rename = key => _model?.Rename(id, key) == true,
            Siblings = () => _model?.Template.Variables ?? [],
            Usages = () => _model?.Usages ?? new Dictionary<string, IReadOnlyList<PlaceholderUsage>>(StringComparer.Ordinal),
            Globals = model.GlobalPlaceholders,
            Delete = () => Delete(id),
        });
        Panes.EditorHeader = _editor.Header;
        Panes.Editor = _editor.Body;
        Panes.EditorEmpty = null;
    }

    /// <summary>
    /// Builds the editor area's empty state only when the state changes, and removes the editor
    /// header and body.
    /// </summary>
    void ShowEmpty(bool none)
    {
        var state = none ? "none" : "unselected";
        if (_emptyShown == state) return;
        _emptyShown = state;

        if (none)
        {
            var add = new PrefabButton { Content = "Add Placeholder", Glyph = "\uE710" };
            add.Click += (_, _) => AddNew();
            Panes.EditorEmpty = new EmptyState
            {
                Glyph = "\uE943",
                Title = "No Placeholders",
                Message = "Add one, then write {{key}} in a folder or file name, or inside a file. Prefab asks for it when you create.",
                Actions = add,
            };
        }
        else
        {
            Panes.EditorEmpty = new EmptyState
            {
                Glyph = "\uE943",
                Title = "No Placeholder Selected",
                Message = "Choose one in the list to edit it.",
            };
        }
        Panes.EditorHeader = null;
        Panes.Editor = null;
    }

    void DrawPanel()
    {
        if (_model is not PlaceholdersModel model) return;
        if (model.Selected is not TemplateVariable selected)
        {
            // Cleared so selecting a placeholder again rebuilds its panel.
            _panelShown = string.Empty;
            SelectedPanel.Child = null;
            SelectedPanel.Visibility = Visibility.Collapsed;
            HowItWorks.Visibility = Visibility.Visible;
            return;
        }

        var usages = model.UsagesOf(selected.Key);
        // The fingerprint joins the serialized variable, each usage's path and places, and the
        // StartsLine text, using control characters as separators.
        var stamp = Convert.ToBase64String(PrefabJson.Write(selected, PrefabJson.AppGroup))
            + '\x1E' + string.Join('\x1F', usages.Select(usage => usage.Path + '\x1D' + usage.PlacesText))
            + '\x1E' + PlaceholderWording.StartsLine(selected, model.Template.Variables);
        // The panel is rebuilt only when one of those inputs changed.
        if (stamp == _panelShown) return;
        _panelShown = stamp;

        SelectedPanel.Child = PlaceholderPanel.For(selected, usages, model.Template.Variables, model.Resolver);
        SelectedPanel.Visibility = Visibility.Visible;
        HowItWorks.Visibility = Visibility.Collapsed;
    }
}
