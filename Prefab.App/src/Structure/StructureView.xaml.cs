using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Prefab.App.Automation;
using Prefab.App.DesignSystem;
using Prefab.App.Placeholders;
using Prefab.App.Shell;
using Prefab.App.Tour;
using Prefab.Core.Archive;
using Prefab.Core.Models;
using Prefab.Core.Services;
using VirtualKey = Windows.System.VirtualKey;

namespace Prefab.App.Structure;

/// <summary>
/// The selected template page: its structure tree beside its placeholders and automation.
/// </summary>
public sealed partial class StructureView
{
    StructureModel? _model;

    IReadOnlyList<TemplateVariable> _globals = [];

    IAssetStore? _assets;

    IVariableResolver? _resolver;
    Func<Guid, Template?>? _provider;
    Func<IReadOnlyList<Template>>? _library;
    GlobalActionLibrary? _globalActions;
    PlaceholdersModel? _placeholders;


    /// <summary>
    /// Raised when editing an item among the globals is requested.
    /// </summary>
    public event EventHandler<Guid>? EditInGlobals;


    /// <summary>
    /// Raised when the template is edited and should be saved.
    /// </summary>
    public event EventHandler<Template>? Edited;

    /// <summary>
    /// Raised when opening a template is requested.
    /// </summary>
    public event EventHandler<Guid>? OpenTemplate;


    /// <summary>
    /// Raised when generating the created files is requested.
    /// </summary>
    public event EventHandler<Template>? Create;


    /// <summary>
    /// Raised when a template editing command is requested.
    /// </summary>
    public event EventHandler<TemplateCommand>? Requested;

    /// <summary>
    /// Raised when a new entry is created from a spreadsheet.
    /// </summary>
    public event EventHandler<Template>? CreateFromSpreadsheet;

    /// <summary>
    /// Raised when the output files are regenerated from the source spreadsheet.
    /// </summary>
    public event EventHandler<Template>? UpdateFilesFromSource;

    /// <summary>
    /// Index of the tab in front.
    /// </summary>
    public int SelectedTab => Tabs.SelectedIndex;


    /// <summary>
    /// Switches to a tab.
    /// </summary>
    public bool SelectTab(int index) => Tabs.Select(index);

    /// <summary>
    /// Whether the tab is in front.
    /// </summary>
    bool Showing(PrefabTab tab) => ReferenceEquals(Tabs.SelectedItem, tab);

    /// <summary>
    /// Shows each tab's count of variables and actions.
    /// </summary>
    void DrawTabCounts()
    {
        StructureModel? model = _model;

        if (model is null)
        {
            return;
        }

        // The counts come from the template itself, so they stay current only if DrawTabCounts
        // runs after each edit and model change.
        PlaceholdersTab.Count = model.Template.Variables.Count;
        AutomationTab.Count = model.Template.ActionDefinitions.Count;
    }

    void OnModelChangedForTabs(object? sender, EventArgs args) => DrawTabCounts();

    public StructureView()
    {
        InitializeComponent();
        // Every edit raised here, including those from the Placeholders and Automation pages, also
        // refreshes the tab counts.
        Edited += (_, _) => DrawTabCounts();
        AutomationPage.EditInGlobals += (_, id) => EditInGlobals?.Invoke(this, id);
    }

    /// <summary>
    /// Writes an edited title or description into the template.
    /// </summary>
    void FinishHeaderEdits()
    {
        (string? title, string? description) = Header.TakePendingEdits();
        StructureModel? model = _model;

        // A template with a StarterTemplateId never takes the header's title or description. The
        // pending edits are still taken above, so they are dropped here.
        if (model is null || model.Template.StarterTemplateId is not null)
        {
            return;
        }

        // Returning early when nothing is pending avoids raising Edited, and so avoids a save,
        // each time templates are switched.
        if (title is null && description is null)
        {
            return;
        }

        if (title is not null)
        {
            model.Template.Name = title;
        }

        if (description is not null)
        {
            model.Template.Description = description;
        }

        Edited?.Invoke(this, model.Template);
    }

    /// <summary>
    /// The template's title was edited.
    /// </summary>
    void OnTemplateNameEdited(object? sender, string name)
    {
        if (_model is not { } model)
        {
            return;
        }

        model.Template.Name = name;
        Edited?.Invoke(this, model.Template);
    }

    /// <summary>
    /// The template's description was edited.
    /// </summary>
    void OnTemplateDescriptionEdited(object? sender, string description)
    {
        if (_model is not { } model)
        {
            return;
        }

        model.Template.Description = description;
        Edited?.Invoke(this, model.Template);
    }

    /// <summary>
    /// Create was chosen.
    /// </summary>
    void OnCreate(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        if (_model is { } model)
        {
            Create?.Invoke(this, model.Template);
        }
    }

    /// <summary>
    /// Stars or unstars the template.
    /// </summary>
    void OnToggleFavourite(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        if (_model is not { } model)
        {
            return;
        }

        model.Template.IsFavorite = !model.Template.IsFavorite;
        DrawFavourite(model.Template.IsFavorite);
        Edited?.Invoke(this, model.Template);
    }

    /// <summary>
    /// Lights the favourite button to match whether the shown template is starred.
    /// </summary>
    void DrawFavourite(bool favourite)
    {
        FavouriteButton.IsOn = favourite;
        FavouriteButton.Glyph = favourite ? "\uE735" : "\uE734";
        FavouriteButton.Content = favourite ? "Remove from Favourites" : "Add to Favourites";
    }

    /// <summary>
    /// Shows or hides More's entries to match what is on offer.
    /// </summary>
    void OnMoreOpening(object sender, object args)
    {
        // This is checked on each opening, so an item appears only while something is subscribed
        // to its event. A later subscription is picked up next time.
        UpdateFilesItem.Visibility = Show.When(UpdateFilesFromSource is not null);
        SpreadsheetItem.Visibility = Show.When(CreateFromSpreadsheet is not null);
    }

    public bool FocusSearch()
    {
        if (Showing(PlaceholdersTab))
        {
            return PlaceholdersPage.FocusSearch();
        }

        if (Showing(AutomationTab))
        {
            return AutomationPage.FocusSearch();
        }

        // The Structure tab is the fallback, so Find is used whenever neither list tab is in
        // front.
        return StructurePage.FocusFind();
    }

    /// <summary>
    /// Tags was chosen.
    /// </summary>
    async void OnEditTags(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        if (_model is not { } model)
        {
            return;
        }

        Template shown = model.Template;
        // The template is captured before the dialog awaits. If another template is shown
        // meanwhile, the callback still reports the one whose tags were edited.
        await TemplateTagsDialog.ShowAsync(XamlRoot, shown, () => Edited?.Invoke(this, shown));
    }

    /// <summary>
    /// Update files from source was chosen.
    /// </summary>
    void OnUpdateFiles(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        if (_model is { } model)
        {
            UpdateFilesFromSource?.Invoke(this, model.Template);
        }
    }

    /// <summary>
    /// Make entry from spreadsheet was chosen.
    /// </summary>
    void OnCreateFromSpreadsheet(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        if (_model is { } model)
        {
            CreateFromSpreadsheet?.Invoke(this, model.Template);
        }
    }

    /// <summary>
    /// Duplicate was chosen.
    /// </summary>
    void OnDuplicateTemplate(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        Request(TemplateCommand.Duplicate);
    }

    /// <summary>
    /// Export was chosen.
    /// </summary>
    void OnExportTemplate(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        Request(TemplateCommand.Export);
    }

    /// <summary>
    /// Delete was chosen.
    /// </summary>
    void OnDeleteTemplate(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        Request(TemplateCommand.Delete);
    }

    void Request(TemplateCommand command)
    {
        // Requested carries no template, so a command is dropped while nothing is shown. The
        // receiver has to know which template is open.
        if (_model is null)
        {
            return;
        }

        Requested?.Invoke(this, command);
    }

    public void RegisterTourTargets()
    {
        TourTargets.Register("tour_structure_tab", StructureTab);
        TourTargets.Register("tour_variables_tab", PlaceholdersTab);
        TourTargets.Register("tour_actions_tab", AutomationTab);
        TourTargets.Register("tour_editor_panel", Panel);
        TourTargets.Register("tour_create_button", CreateButton);
    }

    public void Use(IAssetStore assets, IReadOnlyList<TemplateVariable> globals, IVariableResolver resolver, Func<Guid, Template?> provider, Func<IReadOnlyList<Template>> library, GlobalActionLibrary globalActions)
    {
        _assets = assets;
        // The globals are kept for the PlaceholdersModel built in ShowTemplate and for rebuilding
        // in RefreshGlobals.
        _globals = globals;
        _resolver = resolver;
        _provider = provider;
        _library = library;
        _globalActions = globalActions;
        StructurePage.Use(assets, provider, library);
        Panel.Use(assets, globals, provider, library, globalActions);
    }

    void OnTabChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        // Selection can change before the named parts are connected, for example while
        // InitializeComponent sets the first tab.
        if (StructurePage is null)
        {
            return;
        }

        StructurePage.Visibility = Show.When(Showing(StructureTab));
        PlaceholdersPage.Visibility = Show.When(Showing(PlaceholdersTab));
        AutomationPage.Visibility = Show.When(Showing(AutomationTab));
        // The side panel appears only beside the canvas. The other two pages span both columns.
        Panel.Visibility = Show.When(Showing(StructureTab));
        DrawContext();
        // A tab switch changes IsCanvasShowing, so every structure command's availability must be
        // queried again.
        StructureCommandsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised when the commands a Structure menu offers change.
    /// </summary>
    public event EventHandler? StructureCommandsChanged;

    /// <summary>
    /// Whether the structure canvas is open to act on.
    /// </summary>
    public bool IsCanvasShowing => _model is not null && Showing(StructureTab);


    /// <summary>
    /// Whether Zoom In can be used.
    /// </summary>
    public bool CanZoomIn => IsCanvasShowing && StructurePage.CanZoomIn;


    /// <summary>
    /// Whether Zoom Out can be used.
    /// </summary>
    public bool CanZoomOut => IsCanvasShowing && StructurePage.CanZoomOut;


    /// <summary>
    /// Whether Cut or Copy can be used.
    /// </summary>
    public bool HasNodeSelection => IsCanvasShowing && StructurePage.HasSelection;


    /// <summary>
    /// Whether Paste can be used.
    /// </summary>
    public bool CanPasteNodes => IsCanvasShowing && StructurePage.CanPaste;

    /// <summary>
    /// New Folder.
    /// </summary>
    public void NewFolder()
    {
        if (IsCanvasShowing)
        {
            StructurePage.NewFolder();
        }
    }

    /// <summary>
    /// New File.
    /// </summary>
    public void NewFile()
    {
        if (IsCanvasShowing)
        {
            StructurePage.NewFile();
        }
    }

    /// <summary>
    /// Zoom In.
    /// </summary>
    public void ZoomIn()
    {
        if (IsCanvasShowing)
        {
            StructurePage.ZoomIn();
        }
    }

    /// <summary>
    /// Zoom Out.
    /// </summary>
    public void ZoomOut()
    {
        if (IsCanvasShowing)
        {
            StructurePage.ZoomOut();
        }
    }

    /// <summary>
    /// Actual Size.
    /// </summary>
    public void ZoomToActualSize()
    {
        if (IsCanvasShowing)
        {
            StructurePage.ZoomToActualSize();
        }
    }

    /// <summary>
    /// Zoom to Fit.
    /// </summary>
    public void ZoomToFit()
    {
        if (IsCanvasShowing)
        {
            StructurePage.ZoomToFit();
        }
    }

    /// <summary>
    /// Expand All.
    /// </summary>
    public void ExpandAll()
    {
        if (IsCanvasShowing)
        {
            StructurePage.ExpandAll();
        }
    }

    /// <summary>
    /// Collapse All.
    /// </summary>
    public void CollapseAll()
    {
        if (IsCanvasShowing)
        {
            StructurePage.CollapseAll();
        }
    }

    /// <summary>
    /// Cuts the selection onto the canvas's clipboard.
    /// </summary>
    public void CutNodes()
    {
        if (IsCanvasShowing)
        {
            StructurePage.CutNodes();
        }
    }

    /// <summary>
    /// Copies the selection onto the canvas's clipboard.
    /// </summary>
    public void CopyNodes()
    {
        if (IsCanvasShowing)
        {
            StructurePage.CopyNodes();
        }
    }

    /// <summary>
    /// Pastes the canvas's clipboard into the tree.
    /// </summary>
    public void PasteNodes()
    {
        if (IsCanvasShowing)
        {
            StructurePage.PasteNodes();
        }
    }

    /// <summary>
    /// Deletes the selected nodes from the tree.
    /// </summary>
    public void DeleteNodes()
    {
        if (IsCanvasShowing)
        {
            StructurePage.DeleteSelected();
        }
    }

    /// <summary>
    /// Selects every node in the tree.
    /// </summary>
    public void SelectAllNodes()
    {
        if (IsCanvasShowing)
        {
            StructurePage.SelectAllNodes();
        }
    }

    void OnCanvasCommandsChanged(object sender, EventArgs args)
    {
        StructureCommandsChanged?.Invoke(this, EventArgs.Empty);
    }

    void OnCanvasEdited(object sender, Template template)
    {
        Edited?.Invoke(this, template);
    }

    void OnAddActionRequested(object sender, Guid nodeId)
    {
        if (_model is not { } model)
        {
            return;
        }

        // The node is selected first because OnAttachAction acts only on SelectedNode. Without
        // this, the action would go to whatever was selected before.
        model.Select(nodeId, false);
        OnAttachAction(this, new Microsoft.UI.Xaml.RoutedEventArgs());
    }

    void OnPlaceholdersEdited(object sender, EventArgs args)
    {
        if (_model is { } model)
        {
            Edited?.Invoke(this, model.Template);
        }
    }

    public void ShowTemplate(Template template)
    {
        // Pending header edits must be written before _model is replaced, because
        // FinishHeaderEdits writes into whatever _model holds. Doing it later would put the
        // outgoing template's title onto the new one.
        FinishHeaderEdits();
        StructurePage.Finish();

        // Unhooking stops the outgoing model from redrawing this view once it is no longer shown.
        if (_model is { } old)
        {
            old.Changed -= OnModelChanged;
            old.Changed -= OnModelChangedForTabs;
        }

        _model = new StructureModel(template)
        {
            GlobalActions = () => _globalActions?.Actions ?? [],
            Templates = _provider,
        };
        _model.Changed += OnModelChanged;
        _model.Changed += OnModelChangedForTabs;
        // The captured template is the one this model wraps, so the event names the right template
        // even after another is shown.
        _model.Edited += (_, _) => Edited?.Invoke(this, template);
        Panel.Attach(_model);

        // The Placeholders tab is only reloaded after Use has supplied a resolver and provider.
        if (_resolver is { } resolver && _provider is { } provider)
        {
            // The ordinal comparer makes built-in variable names case-sensitive.
            PlaceholdersPage.Use(resolver.AddBuiltInVariables(
                new Dictionary<string, string>(StringComparer.Ordinal), "the folder you choose"));
            _placeholders = new PlaceholdersModel(template, resolver, provider, _globals);
            PlaceholdersPage.Show(_placeholders);
        }

        // The lambda reads _globalActions on each call, so a library set or changed later is still
        // seen.
        AutomationPage.Show(new AutomationModel(template, () => _globalActions?.Actions ?? []));

        Header.Title = template.Name;
        Header.Description = template.Description;
        DrawFavourite(template.IsFavorite);
        // This must run after _model is set, because DrawTabCounts reads _model and returns
        // without drawing while it is null.
        DrawTabCounts();
        StructurePage.Show(_model);
        Draw();
    }

    void OnModelChanged(object? sender, EventArgs args) => Draw();

    void Draw()
    {
        if (_model is null)
        {
            return;
        }

        Panel.Draw();
        DrawContext();
    }

    /// <summary>
    /// Adds an action to the selected node.
    /// </summary>
    void OnAttachAction(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
    {
        if (_model is { } model && model.SelectedNode is { } node)
        {
            Panel.AddAction(node.Id);
        }
    }

    /// <summary>
    /// Shows a message in a dialog.
    /// </summary>
    async Task Say(string title, string message)
    {
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = message,
            CloseButtonText = "OK",
        };

        await dialog.ShowAsync();
    }

    /// <summary>
    /// Draws whichever lists are open.
    /// </summary>
    void DrawContext()
    {
        if (Showing(PlaceholdersTab))
        {
            PlaceholdersPage.Refresh();
        }

        if (Showing(AutomationTab))
        {
            AutomationPage.Refresh();
        }
    }

    public void RefreshGlobals(IReadOnlyList<TemplateVariable> globals)
    {
        _globals = globals;

        // The panel can only be rebound once Use has run. Before that, only the stored globals
        // change.
        if (_assets is not null && _provider is not null && _library is not null && _globalActions is not null)
        {
            Panel.Use(_assets, globals, _provider, _library, _globalActions);
        }

        if (_model is not { } model)
        {
            return;
        }

        // The placeholders model is rebuilt so it sees the new globals. This happens only if one
        // already exists, and the previous selection is carried over.
        if (_resolver is not null && _provider is not null && _placeholders is { } previous)
        {
            _placeholders = new PlaceholdersModel(model.Template, _resolver, _provider, globals);
            _placeholders.Select(previous.SelectedId);
            PlaceholdersPage.Show(_placeholders);
        }

        AutomationPage.Refresh();
        // Showing the same model again redraws the canvas against the new globals.
        StructurePage.Show(model);
        Panel.Draw();
    }

    public void Undo() => _model?.Undo();

    public void Redo() => _model?.Redo();

    void OnShowPlaceholder(object? sender, Guid id)
    {
        _placeholders?.Select(id);
        // Index 1 is the Placeholders tab in the tab bar's order. The item is selected before the
        // switch so the tab opens on it.
        SelectTab(1);
    }

    void OnOpenReferencedTemplate(object? sender, Guid id) => OpenTemplate?.Invoke(this, id);
}
