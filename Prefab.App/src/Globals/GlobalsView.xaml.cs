/*
 * Binds a GlobalsModel to a three-tab master/detail layout covering value presets, global
 * placeholders and global actions. Every Changed event from the model triggers Draw, which
 * refreshes the tab counts, the list rows, the list selection, the editor and the side panel, in
 * that order. User input (tab switches, selection, search, add, duplicate, delete, clearing
 * remembered values) goes straight to the model, and the model's next Changed event redraws the
 * view. An editor stays alive across redraws while _editorFor still names the same tab and record,
 * and Forget drops all of them at once. Nothing is drawn until Show supplies a model, and an
 * action requested while the view is hidden waits until the view becomes visible.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Prefab.App.Automation;
using Prefab.App.DesignSystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prefab.App.Dialogs;

namespace Prefab.App.Globals;

/// <summary>
/// A saved set of template values and the always-on placeholders and actions — three tabs, each one family's
/// <see cref="EditorPanes"/> with tiles for the level and a memory note for whatever is remembered across runs.
/// </summary>
public sealed partial class GlobalsView : UserControl
{
    /// <summary>
    /// AppSettings key under which the width of the panes' side panel is stored between runs.
    /// </summary>
    private const string PanelWidthKey = "globalsInfoPanelWidth";

    private GlobalsModel? _model;
    /// <summary>
    /// Action id requested through OpenAction while the view was hidden; Opened consumes it and
    /// clears it.
    /// </summary>
    private Guid? _pendingAction;
    /// <summary>
    /// Tab and record id the current editor was built for; setting it to null forces the next draw
    /// to build a fresh editor.
    /// </summary>
    private (GlobalsTab Tab, Guid Id)? _editorFor;
    private PresetEditor? _presetEditor;
    private GlobalPlaceholderEditor? _placeholderEditor;
    private ActionEditor? _actionEditor;
    /// <summary>
    /// Border that wraps the action editor's body, so an editor rebuilt for the same action can be
    /// swapped in without replacing Panes.Editor.
    /// </summary>
    private Border? _actionHost;
    private Guid? _actionHostId;
    /// <summary>
    /// Tab whose empty-editor state is currently placed in the panes, which lets ShowEmpty skip
    /// rebuilding it on every draw.
    /// </summary>
    private GlobalsTab? _emptyShown;
    /// <summary>
    /// Last stamp drawn in the Used-in panel. Every real stamp contains the U+001F separator and
    /// this initial value does not, so the first DrawPanel always draws.
    /// </summary>
    private string _usedInShown = "\0";

    private readonly TextBlock _rememberedNote;
    private readonly PrefabButton _clearRemembered;

    public GlobalsView()
    {
        InitializeComponent();
        // Restores the saved width, falling back to the width the panes already have.
        Panes.PanelWidth = new AppSettings().PanelWidth(PanelWidthKey, Panes.PanelWidth);
        // Saves the width on every change through a fresh AppSettings instance.
        Panes.PanelWidthChanged += (_, width) => new AppSettings().SetPanelWidth(PanelWidthKey, width);
        Panes.SelectionChanged += OnSelection;
        // Search text only reaches the model once one is set; Show copies the current text into a
        // newly supplied model.
        Panes.SearchChanged += (_, text) => { if (_model is { } model) model.Search = text; };

        // Each family's empty-list placeholder is built once here and kept for the life of the
        // view.
        PresetsSection.Placeholder = EmptyList(GlobalsTab.Values);
        PlaceholdersSection.Placeholder = EmptyList(GlobalsTab.Placeholders);
        ActionsSection.Placeholder = EmptyList(GlobalsTab.Automation);

        // The note and the button sit inside RememberedSection's placeholder; DrawRemembered
        // updates their text and enabled state on each draw.
        _rememberedNote = PaneFields.Line(string.Empty, PrefabFont.Callout, "PrefabTextSecondaryBrush");
        _clearRemembered = new PrefabButton
        {
            Size = PrefabButtonSize.Small,
            Content = "Clear Remembered…",
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        _clearRemembered.Click += async (_, _) => await ClearRememberedAsync();

        RememberedSection.Placeholder = new StackPanel
        {
            Spacing = 8,
            Children = { _rememberedNote, _clearRemembered },
        };
        // Every time the view turns visible, Opened reopens either the pending action or whatever
        // the model already has.
        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) =>
        {
            if (Visibility == Visibility.Visible) Opened();
        });
    }

    /// <summary>
    /// Detaches from the previous model so its events no longer redraw this view, and clears editor
    /// tracking so the editors are rebuilt against the new model. When visible, Opened is used;
    /// otherwise the view draws directly.
    /// </summary>
    public void Show(GlobalsModel model)
    {
        if (_model is { } previous) previous.Changed -= OnChanged;
        _model = model;
        model.Search = Panes.SearchText;
        _model.Changed += OnChanged;
        _editorFor = null;
        _emptyShown = null;
        if (Visibility == Visibility.Visible) Opened();
        else Draw();
    }

    private void OnChanged(object? sender, EventArgs args) => Draw();

    #region Navigation between views

    public event EventHandler? Closed;

    /// <summary>Which tab is showing; the window reports it when it switches to a different view.</summary>
    public int SelectedTab => Tabs.SelectedIndex;

    /// <summary>Brings a tab up; returns whether the button for it is lit afterwards.</summary>
    public bool SelectTab(int index) => Tabs.Select(index);

    /// <summary>Brings the automation tab up on one action's editor.</summary>
    public void OpenAction(Guid actionId)
    {
        // When visible, clearing _editorFor makes the editor rebuild even if that action is
        // already selected; when hidden, the id is kept for Opened.
        if (Visibility == Visibility.Visible)
        {
            _editorFor = null;
            _model?.Open(actionId);
        }
        else _pendingAction = actionId;
    }

    /// <summary>The view was shown: open what was asked for, or what the level already has.</summary>
    private void Opened()
    {
        // Takes the pending id and clears it in one step, so it is acted on once; null lets the
        // model choose what to open.
        var pending = _pendingAction;
        _pendingAction = null;
        _editorFor = null;
        _model?.Open(pending);
    }

    private void OnClose(object sender, EventArgs args) => Closed?.Invoke(this, EventArgs.Empty);

    private void OnTabChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        // Does nothing until a model is shown and Panes exists. An index below zero means nothing
        // is selected and is ignored.
        if (_model is null || Panes is null) return;
        // The bar's index is cast straight to GlobalsTab, so the order of the tabs must match the
        // enum's values.
        if (Tabs.SelectedIndex >= 0) _model.Show((GlobalsTab)Tabs.SelectedIndex);
    }

    private void OnSelection(EditorPanes sender, object id)
    {
        if (_model is not { } model) return;
        // Any id that is not a Guid becomes a cleared selection.
        model.Select(id is Guid guid ? guid : (Guid?)null);
    }

    #endregion // Navigation between views

    #region Tiles

    private void OnShowValues(object sender, RoutedEventArgs args) => _model?.Show(GlobalsTab.Values);
    private void OnShowPlaceholders(object sender, RoutedEventArgs args) => _model?.Show(GlobalsTab.Placeholders);
    private void OnShowAutomation(object sender, RoutedEventArgs args) => _model?.Show(GlobalsTab.Automation);

    #endregion // Tiles

    #region Drawing

    private void Draw()
    {
        if (_model is not { } model) return;
        // Rows are set before Panes.Select so the selected id has a row to land on.
        DrawTabs(model);
        DrawList(model);
        Panes.Select(model.SelectedId);
        DrawEditor(model);
        DrawPanel(model);
    }

    private void DrawTabs(GlobalsModel model)
    {
        ValuesTab.Count = model.PresetCount;
        PlaceholdersTab.Count = model.PlaceholderCount;
        AutomationTab.Count = model.ActionCount;
        // The tab bar only moves when it disagrees with the model, so a redraw triggered by
        // OnTabChanged does not select again.
        if (Tabs.SelectedIndex != (int)model.Tab) Tabs.Select((int)model.Tab);
    }

    private void DrawList(GlobalsModel model)
    {
        var tab = model.Tab;
        PresetsSection.Visibility = Shown(tab == GlobalsTab.Values);
        // The remembered-values section belongs to the Values tab and is shown alongside the
        // presets.
        RememberedSection.Visibility = Shown(tab == GlobalsTab.Values);
        PlaceholdersSection.Visibility = Shown(tab == GlobalsTab.Placeholders);
        ActionsSection.Visibility = Shown(tab == GlobalsTab.Automation);
        switch (tab)
        {
            case GlobalsTab.Values:
                PresetsSection.SetRows(model.Presets.Select(PresetRow).ToList());
                DrawRemembered(model);
                break;
            case GlobalsTab.Placeholders:
                PlaceholdersSection.SetRows(model.Placeholders.Select(PlaceholderRow).ToList());
                break;
            // Automation is the only remaining tab.
            default:
                ActionsSection.SetRows(model.Actions.Select(ActionRow).ToList());
                break;
        }

        // Automation uses AddActionButton, whose dropdown offers action kinds, instead of the
        // plain add button.
        AddButton.Visibility = Shown(tab != GlobalsTab.Automation);
        AddButton.Content = GlobalsWords.AddTitle(tab);
        AddActionButton.Visibility = Shown(tab == GlobalsTab.Automation);
    }

    private void DrawRemembered(GlobalsModel model)
    {
        bool any = model.HasRememberedValues;
        _rememberedNote.Text = GlobalsWords.RememberedNote(model.IsRemembering, any);
        // The clear button is disabled when nothing is remembered, and its tooltip and accessible
        // help text come from the same string.
        _clearRemembered.IsEnabled = any;
        string help = GlobalsWords.ClearRememberedHelp(any);
        ToolTipService.SetToolTip(_clearRemembered, help);
        AutomationProperties.SetHelpText(_clearRemembered, help);
    }

    private static Visibility Shown(bool shown) => shown ? Visibility.Visible : Visibility.Collapsed;

    private static EmptyState EmptyList(GlobalsTab tab)
    {
        var (title, message) = GlobalsWords.EmptyList(tab);
        return new EmptyState { IsCompact = true, Title = title, Message = message };
    }

    private PaneListRow PresetRow(ValuePreset preset)
    {
        var id = preset.Id;
        // Keys are sorted ordinally so the chip and the accessible name always name the same first
        // key, whatever the dictionary's order.
        var keys = preset.Values.Keys.Order(StringComparer.Ordinal).ToList();
        var summary = GlobalsModel.ValueSummary(preset);
        var row = new PaneListRow
        {
            Id = id,
            Title = preset.Name,
            Subtitle = summary.Length == 0 ? "No values yet" : summary,
            Glyph = "\uE8EC",
            TintKey = "PrefabDomainPresetBrush",
            Accessory = FirstKey(keys),
        };
        // For example, a preset named Client with keys b, a and c is read as "Client, {{a}} and 2
        // more".
        var title = keys.Count switch { 0 => preset.Name, 1 => $"{preset.Name}, {Braced(keys[0])}", _ => $"{preset.Name}, {Braced(keys[0])} and {keys.Count - 1} more" };
        AutomationProperties.SetName(row, $"{title}, {row.Subtitle}");
        row.ContextFlyout = Menu(
            () => _model?.DuplicatePreset(id),
            async () => await DeletePresetAsync(id));

        return row;
    }

    /// <summary>
    /// Returns null for no keys, a lone chip for one key, and otherwise the chip for the first key
    /// plus a "+N" count; three keys give the first key's chip and "+2".
    /// </summary>
    private static UIElement? FirstKey(IReadOnlyList<string> keys)
    {
        if (keys.Count == 0) return null;
        var chip = new TokenChip { Key = keys[0] };
        if (keys.Count == 1) return chip;
        var more = PaneFields.Line($"+{keys.Count - 1}", PrefabFont.Caption, "PrefabTextTertiaryBrush");
        more.VerticalAlignment = VerticalAlignment.Center;
        more.TextWrapping = TextWrapping.NoWrap;
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Children = { chip, more } };
    }

    private PaneListRow PlaceholderRow(GlobalPlaceholderRow entry)
    {
        var placeholder = entry.Placeholder;
        var id = placeholder.Id;
        // A placeholder with an empty label is listed as "Untitled".
        var title = placeholder.Label.Length > 0 ? placeholder.Label : "Untitled";
        var usage = GlobalsWords.Usage(entry.UsedBy);
        // The default value, when there is one, comes before the usage text, separated by a middle
        // dot.
        var subtitle = placeholder.DefaultValue.Length == 0 ? usage : $"{placeholder.DefaultValue} · {usage}";
        var row = new PaneListRow
        {
            Id = id,
            Title = title,
            Subtitle = subtitle,
            Glyph = "\uE943",
            TintKey = "PrefabDomainPlaceholderBrush",
            TileFillKey = "PrefabDomainPlaceholderFillBrush",
            Accessory = new TokenChip { Key = placeholder.Key },
        };
        AutomationProperties.SetName(row, $"{title}, {Braced(placeholder.Key)}, {subtitle}");
        row.ContextFlyout = Menu(
            () => _model?.DuplicatePlaceholder(id),
            async () => await DeletePlaceholderAsync(id));

        return row;
    }

    private PaneListRow ActionRow(GlobalActionRow entry)
    {
        var definition = entry.Definition;
        var id = definition.Id;
        var title = definition.Name.Length > 0 ? definition.Name : "Untitled";
        var summary = ActionSummary.Describe(definition.ActionType);
        var usage = GlobalsWords.Usage(entry.UsedBy);
        var row = new PaneListRow
        {
            Id = id,
            Title = title,
            Subtitle = summary,
            Meta = entry.UsedBy > 0 ? entry.UsedBy.ToString(CultureInfo.CurrentCulture) : string.Empty,
            Glyph = ActionGlyph.For(definition.ActionType),
            TintKey = "PrefabDomainActionBrush",
            TileFillKey = "PrefabDomainActionFillBrush",
            IsDimmed = !definition.Enabled,
            Accessory = definition.Enabled ? null : new Badge { Text = "Off" },
        };
        ToolTipService.SetToolTip(row, usage); // the count column is too narrow to carry it
        AutomationProperties.SetName(row, $"{title}{(definition.Enabled ? string.Empty : ", off")}, {summary}");
        AutomationProperties.SetHelpText(row, usage);
        row.ContextFlyout = Menu(
            () => _model?.DuplicateAction(id),
            async () => await DeleteActionAsync(id));

        return row;
    }

    /// <summary>
    /// Wraps a key in double braces: "name" becomes "{{name}}".
    /// </summary>
    private static string Braced(string key) => "{{" + key + "}}";

    /// <summary>
    /// Context menu shared by all three row kinds. The delete callbacks passed in are async
    /// lambdas, so the click only starts the confirmation and does not wait for it.
    /// </summary>
    private static MenuFlyout Menu(Action duplicate, Action delete)
    {
        var duplicateItem = new MenuFlyoutItem { Text = "Duplicate", Icon = new FontIcon { Glyph = "\uE8C8" } };
        duplicateItem.Click += (_, _) => duplicate();

        var deleteItem = new MenuFlyoutItem { Text = "Delete", Icon = new FontIcon { Glyph = "\uE74D" } };
        deleteItem.Click += (_, _) => delete();

        return new MenuFlyout
        {
            Items = { duplicateItem, new MenuFlyoutSeparator(), deleteItem },
        };
    }

    private void DrawEditor(GlobalsModel model)
    {
        switch (model.Tab)
        {
            // A tab with no selected record falls to the default branch and shows that tab's empty
            // state.
            case GlobalsTab.Values when model.SelectedPreset is { } preset:
                ShowPreset(model, preset);
                break;
            case GlobalsTab.Placeholders when model.SelectedPlaceholder is { } placeholder:
                ShowPlaceholder(model, placeholder);
                break;
            case GlobalsTab.Automation when model.SelectedAction is { } action:
                ShowAction(model, action);
                break;
            default:
                ShowEmpty(model.Tab);
                break;
        }
    }

    private void ShowPreset(GlobalsModel model, ValuePreset preset)
    {
        var id = preset.Id;
        // A new editor is only built when the selected record changes; otherwise the existing
        // instance is refreshed through Show.
        if (_editorFor != (GlobalsTab.Values, id) || _presetEditor is null)
        {
            Forget();
            _editorFor = (GlobalsTab.Values, id);
            _presetEditor = new PresetEditor(model, preset,
                () => model.DuplicatePreset(id),
                async () => await DeletePresetAsync(id));
            Panes.EditorHeader = _presetEditor.Header;
            Panes.Editor = _presetEditor.Body;
            Panes.EditorEmpty = null;
        }
        _presetEditor.Show(preset);
    }

    private void ShowPlaceholder(GlobalsModel model, TemplateVariable placeholder)
    {
        var id = placeholder.Id;
        if (_editorFor != (GlobalsTab.Placeholders, id) || _placeholderEditor is null)
        {
            Forget();
            _editorFor = (GlobalsTab.Placeholders, id);
            _placeholderEditor = new GlobalPlaceholderEditor(model, placeholder,
                () => model.DuplicatePlaceholder(id),
                async () => await DeletePlaceholderAsync(id));
            Panes.EditorHeader = _placeholderEditor.Header;
            Panes.Editor = _placeholderEditor.Body;
            Panes.EditorEmpty = null;
        }
        _placeholderEditor.Show(placeholder);
    }

    private void ShowAction(GlobalsModel model, ActionDefinition action)
    {
        var id = action.Id;
        if (_editorFor != (GlobalsTab.Automation, id) || _actionEditor is null)
        {
            // True when this action's Border is still the pane's editor, which happens after a
            // kind change clears _editorFor without calling Forget. In that case the new body goes
            // into the existing Border.
            bool sameHost = _actionHost is not null && _actionHostId == id && Panes.Editor == _actionHost;
            if (!sameHost) Forget();
            _editorFor = (GlobalsTab.Automation, id);
            // Cleared here because the sameHost path skips Forget, which is what normally resets
            // it.
            _emptyShown = null;
            _actionEditor = new ActionEditor(action, new ActionEditorOptions
            {
                Update = (change, rebuild) =>
                {
                    if (rebuild) _editorFor = null; // the kind itself changed
                    model.UpdateAction(id, change);
                },
                Delete = async () => await DeleteActionAsync(id),
                UsageUnit = ("template", "templates"),
            });
            Panes.EditorHeader = _actionEditor.Header;
            if (sameHost) _actionHost!.Child = _actionEditor.Body;
            else
            {
                _actionHost = new Border { Child = _actionEditor.Body };
                _actionHostId = id;
                Panes.Editor = _actionHost;
            }
            Panes.EditorEmpty = null;
        }
        // The editor receives the number of templates that attach this action along with the
        // action itself.
        _actionEditor.Show(action, model.TemplatesAttaching(id).Count);
    }

    /// <summary>
    /// Drops every editor and host reference but leaves _editorFor alone; each caller sets that
    /// itself.
    /// </summary>
    private void Forget()
    {
        _presetEditor = null;
        _placeholderEditor = null;
        _actionEditor = null;
        _actionHost = null;
        _actionHostId = null;
        _emptyShown = null;
    }

    private void ShowEmpty(GlobalsTab tab)
    {
        // Repeated draws on a tab with nothing selected reuse the empty state already placed.
        if (_emptyShown == tab) return;
        Forget();
        _editorFor = null;
        _emptyShown = tab;

        var (title, message) = GlobalsWords.EmptyEditor(tab);
        var action = new PrefabButton { Glyph = "\uE710", Content = GlobalsWords.AddTitle(tab) };
        // The empty state's button adds through the same path as the toolbar buttons.
        action.Click += (_, _) => Add();
        Panes.EditorEmpty = new EmptyState
        {
            Glyph = tab switch
            {
                GlobalsTab.Values => "\uE8EC",
                GlobalsTab.Placeholders => "\uE943",
                _ => "\uE945",
            },
            Title = title,
            Message = message,
            Actions = action,
        };
        // Header and editor are cleared so that only the empty state shows.
        Panes.EditorHeader = null;
        Panes.Editor = null;
    }

    #endregion // Drawing

    #region Tile and inspector

    /// <summary>
    /// The counts on the panel's tiles, together with what the panel shows for the level or the selection:
    /// the explanation for the tab, and for a record everything that uses it.
    /// </summary>
    private void DrawPanel(GlobalsModel model)
    {
        var tab = model.Tab;
        PresetsTile.Value = model.PresetCount.ToString(CultureInfo.CurrentCulture);
        PlaceholdersTile.Value = model.PlaceholderCount.ToString(CultureInfo.CurrentCulture);
        ActionsTile.Value = model.ActionCount.ToString(CultureInfo.CurrentCulture);
        PresetsTile.IsChosen = tab == GlobalsTab.Values;
        PlaceholdersTile.IsChosen = tab == GlobalsTab.Placeholders;
        ActionsTile.IsChosen = tab == GlobalsTab.Automation;
        Tip.Text = GlobalsWords.HowItWorks(tab);

        string? usage = model.SelectionUsage;
        var templates = model.SelectionTemplates;
        // Joins the usage text and template names with U+001F, so usage U and templates A and B
        // give "U", separator, "A", separator, "B". A null usage contributes nothing before the
        // first separator. The panel is rebuilt only when this stamp changes.
        var stamp = usage + "\u001F" + string.Join('\u001F', templates);
        if (stamp == _usedInShown) return;
        _usedInShown = stamp;
        UsedIn.Children.Clear();
        // The Used-in panel is hidden whenever the selection reports no usage.
        UsedIn.Visibility = Shown(usage is not null);
        if (usage is null) return;
        // The header shows a template count only when at least one template is listed.
        UsedIn.Children.Add(new SectionHeader { Title = "Used in", Accessory = templates.Count > 0 ? templates.Count.ToString(CultureInfo.CurrentCulture) : null, Margin = new Thickness(0, 0, 0, 6) });
        var line = PaneFields.Line(usage, PrefabFont.Callout, "PrefabTextSecondaryBrush");
        line.Margin = new Thickness(0, 0, 0, 4);
        UsedIn.Children.Add(line);
        foreach (var name in templates) UsedIn.Children.Add(TemplateLine(name));
    }

    /// <summary>
    /// One template that uses the record: a glyph and its name. The glyph is decorative, since the
    /// name already says what it is.
    /// </summary>
    private static Grid TemplateLine(string name)
    {
        var glyph = new FontIcon { Glyph = "\uE81E", FontSize = 11, Width = 16 };
        Themed.Bind(glyph, IconElement.ForegroundProperty, "PrefabTextTertiaryBrush");
        // The raw accessibility view keeps the glyph out of the accessibility tree.
        AutomationProperties.SetAccessibilityView(glyph, AccessibilityView.Raw);
        var label = PaneFields.Line(name, PrefabFont.Callout, "PrefabTextPrimaryBrush");
        label.TextWrapping = TextWrapping.NoWrap;
        label.TextTrimming = TextTrimming.CharacterEllipsis;
        label.VerticalAlignment = VerticalAlignment.Center;
        // Two columns: an auto-width column for the glyph and a star column in which the name is
        // trimmed with an ellipsis.
        var line = new Grid { Height = 24, ColumnSpacing = 8 };
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        line.Children.Add(glyph);
        Grid.SetColumn(label, 1);
        line.Children.Add(label);
        return line;
    }

    #endregion // Tile and inspector

    #region Commands

    private void OnAdd(object sender, RoutedEventArgs args) => Add();

    private void OnAddAction(SplitButton sender, SplitButtonClickEventArgs args) => Add();

    /// <summary>Adds in whatever family the level is showing.</summary>
    private void Add()
    {
        if (_model is not { } model) return;
        switch (model.Tab)
        {
            case GlobalsTab.Values: model.AddPreset(); break;
            case GlobalsTab.Placeholders: model.AddPlaceholder(); break;
            // Actions are added with the terminal-commands setting read at the moment of the
            // click.
            default: model.AddAction(new AppSettings().Current.TerminalCommandsEnabled); break;
        }
    }

    /// <summary>The dropdown: the kinds that run on deploy, then those that watch the folder.</summary>
    private void OnKindsOpening(object sender, object args)
    {
        // The menu is rebuilt each time it opens, so a change to the terminal setting is reflected
        // immediately.
        bool terminal = new AppSettings().Current.TerminalCommandsEnabled;
        KindsMenu.Items.Clear();
        // Two passes: the first lists deploy kinds, and the second, preceded by a separator, lists
        // folder-watching kinds. Each group starts with a disabled header item.
        foreach (var grouped in new[] { false, true })
        {
            if (grouped) KindsMenu.Items.Add(new MenuFlyoutSeparator());
            KindsMenu.Items.Add(new MenuFlyoutItem { Text = grouped ? "Watch the folder" : "On deploy", IsEnabled = false });
            foreach (var kind in ActionKinds.ToAdd(grouped, terminal))
            {
                var item = new MenuFlyoutItem
                {
                    Text = ActionKinds.Title(kind),
                    Icon = new FontIcon { Glyph = ActionGlyph.For(ActionKinds.DefaultType(kind)) },
                };
                // Each item adds an action of its own kind rather than the default kind.
                item.Click += (_, _) => _model?.AddAction(kind);
                KindsMenu.Items.Add(item);
            }
        }
    }

    #endregion // Commands

    #region Confirmations

    private async Task DeletePresetAsync(Guid id)
    {
        if (_model is not { } model) return;
        // The preset is looked up to name it in the dialog; if it is already gone, no dialog is
        // shown.
        if (model.Presets.FirstOrDefault(preset => preset.Id == id) is not { } preset) return;
        if (await DeleteConfirmation.AskAsync(XamlRoot, "Delete preset?", "Delete preset?", GlobalsWords.DeletePresetExplanation(preset.Name))) model.RemovePreset(id);
    }

    private async Task DeletePlaceholderAsync(Guid id)
    {
        if (_model is not { } model) return;
        // The placeholder is found by id so its key can be named in the explanation; a missing
        // entry ends the method.
        if (model.Placeholders.FirstOrDefault(row => row.Placeholder.Id == id) is not { } entry) return;
        if (await DeleteConfirmation.AskAsync(XamlRoot, "Delete global placeholder?", "Delete global placeholder?", GlobalsWords.DeletePlaceholderExplanation(entry.Placeholder.Key))) model.RemovePlaceholder(id);
    }

    private async Task DeleteActionAsync(Guid id)
    {
        if (_model is not { } model) return;
        // Unlike the other deletions, no lookup happens first, so the dialog appears even for an
        // id the model no longer lists.
        if (await DeleteConfirmation.AskAsync(XamlRoot, "Delete global action?", "Delete global action?", "Templates using it will report the action as missing when you create from them.")) model.RemoveAction(id);
    }

    /// <summary>What this window keeps across runs on its own — the run screen's "last entry" and its field choices.</summary>
    private async Task ClearRememberedAsync()
    {
        if (_model is not { } model) return;
        var dialog = new PrefabDialog(XamlRoot, "Clear remembered values?", 320);
        var header = PrefabDialog.Heading("Clear remembered values?", null, PrefabFont.Heading);
        header.Margin = new Thickness(20, 20, 20, 0);
        dialog.Header = header;
        var body = PaneFields.Line("Templates go back to their own defaults next time you create from them. Saved presets are kept.", PrefabFont.Callout, "PrefabTextSecondaryBrush");
        body.Margin = new Thickness(20, 8, 20, 0);
        dialog.Body = body;
        dialog.AddButton("Clear", PrefabButtonRole.Destructive);
        // Cancel gets the initial focus, and the values are cleared only when the dialog returns
        // "Clear".
        dialog.InitialFocus = dialog.AddButton("Cancel", PrefabButtonRole.Secondary);
        if (await dialog.ShowAsync() == "Clear") model.ClearRemembered();
    }

    #endregion // Confirmations
}
