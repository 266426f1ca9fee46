using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.App.Dialogs;
using Prefab.App.Globals;
using Prefab.App.Library;
using Prefab.App.Onboarding;
using Prefab.App.Settings;
using Prefab.App.Shell;
using Prefab.App.Structure;
using Prefab.App.Tour;
using Prefab.Automation;
using Prefab.Automation.Agent;
using Prefab.Core;
using Prefab.Core.Archive;
using Prefab.Core.Assets;
using Prefab.Core.Deploy;
using Prefab.Core.Diagnostics;
using Prefab.Core.Import;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;
using Prefab.Core.Spreadsheets;
using Prefab.Office;
using Prefab.Platform;
using System.Globalization;
using Windows.Foundation;
using Windows.System;

namespace Prefab.App;

public sealed partial class MainWindow : Window, IShellActions
{
    /// <summary>
    /// The settings key for the remembered sidebar width. The 260 fallback used with it matches the
    /// column's width in the markup.
    /// </summary>
    const string SidebarWidthKey = "mainViewSidebarWidth";

    readonly AppSettings _settings = new();
    readonly VariableValueStore _values = new();
    readonly GlobalPlaceholderLibrary _globals = new();
    readonly FileAssetStore _assets;
    readonly TemplateStore _templates;
    readonly ShellModel _model;
    readonly DeployService _deploy;
    /// <summary>
    /// The delay between the last edit and its save. OnTemplateEdited restarts it on every change.
    /// </summary>
    readonly DispatcherTimer _saveTimer = new() { Interval = TimeSpan.FromMilliseconds(600) };
    readonly StarterTemplates _starters = new();

    LibraryModel _library;
    Watching _watching;
    AgentHost? _agents;
    Tray? _tray;
    Tour.TourManager? _tour;
    bool _quitting;

    // The Starters expander's last saved state, so Draw can tell a toggle apart from everything else.
    const string StartersExpandedKey = "sidebarStartersExpanded";
    bool _startersExpandedSaved = true;

    Guid? _editing;
    Template? _pendingSave;

    readonly ThemeShadow _floatingShadow = new();

    // The globals screen is one of its own, so the editor's copy of the globals is refreshed once it closes
    // rather than on every Draw.
    bool _globalsWasShowing;

    public MainWindow()
    {
        InitializeComponent();
        _assets = new FileAssetStore(PrefabPaths.AssetsDirectory);

        // Cleaning assets keeps the originals that a watched folder's Undo still needs.
        _templates = new TemplateStore(PrefabPaths.TemplatesDirectory, _assets, referencedElsewhere: () => _watching.Store.ReferencedOriginalIds(), _settings);

        // The settings are read through lambdas each time they are needed, so a change in Settings
        // takes effect without a restart.
        _watching = new Watching(_assets, new ActionRunner(new VariableResolver("", "", assets: null), false, new WindowsShell(), shellProgram: null, () => _settings.Current.TerminalCommandsEnabled), _templates.Find, () => new GlobalActionLibrary().Actions, () => _settings.Current.DateFormat);
        // The deploy service takes the watcher's service, so Watching has to be built before it.
        _deploy = new DeployService(_templates, _assets, _settings, _values, _globals, null, _watching.Service);
        // A run in a watched folder is news for the status bar; the tray's menu offers its Undo.
        _watching.Ran += (_, run) => Dispatch(() => ReportPending($"Filed {TrayMenu.Summary(run)} in a watched folder. Undo Last Change in the tray puts them back."));
        _watching.Start();
        _model = new ShellModel(_templates);
        _model.Changed += (_, __) => Draw();
        // The handler is queued rather than run inline, so the update that raised Forked finishes
        // before the list is reloaded and the fork selected.
        _templates.Forked += (_, forked) => DispatcherQueue.TryEnqueue(() => { Reload(); _model.Select(forked.Id); });
        Title = "Prefab";
        WindowChrome.Apply(this, TitleDrag, TitleStrip);
        SetWindowIcon();
        WindowChrome.Size(this, ShellModel.MinimumWindowWidth, ShellModel.MinimumWindowHeight, ShellModel.DefaultWindowWidth, ShellModel.DefaultWindowHeight);
        _model.SidebarWidth = _settings.PanelWidth(SidebarWidthKey, ShellModel.DefaultSidebarWidth);
        // Both are set together so that the first Draw sees no difference and RememberStarters
        // writes nothing.
        _model.StartersExpanded = _startersExpandedSaved = StartersExpandedSetting();

        Sidebar.Use(_model, () => _starters.DeletedCount(_templates));
        Sidebar.NewTemplate += (_, __) => OnNewTemplate(this, new RoutedEventArgs());
        Sidebar.ImportFolder += (_, __) => _ = ImportFolderFromPickerAsync();
        Sidebar.ImportTemplateFile += (_, __) => _ = ImportTemplateFileFromPickerAsync();
        Sidebar.RestoreStarters += (_, __) => RestoreStarters();
        Sidebar.Requested += (_, asked) => OnRowRequested(asked.Row, asked.Command);

        // Ctrl+, is the accelerator the platform documents for Settings; the menu shows it.
        SettingsMenuItem.KeyboardAccelerators.Add(new KeyboardAccelerator
        {
            Modifiers = VirtualKeyModifiers.Control,
            Key = (VirtualKey)188, // the comma / less-than key, which differs by keyboard layout
        });
        SettingsMenuItem.KeyboardAcceleratorTextOverride = "Ctrl+,";
        AddZoomKeys(ZoomInMenuItem, "Ctrl++", 187, VirtualKey.Add);
        AddZoomKeys(ZoomOutMenuItem, "Ctrl+-", 189, VirtualKey.Subtract);

        Editor.StructureCommandsChanged += (_, __) => DrawStructureMenu();

        // Dim the sidebar when the window is in the background.
        Activated += (__, args) => Sidebar.IsWindowActive = args.WindowActivationState != WindowActivationState.Deactivated;
        Activated += OnFirstActivated;
        _saveTimer.Tick += (_, __) => SaveNow();

        // The resolver is asked for once here, and the editor keeps that one.
        Editor.Use(_assets, _globals.Placeholders, _deploy.Resolver(), _templates.Find, _templates.All, new GlobalActionLibrary());
        Editor.Create += async (_, template) => await DeployAsync(template.Id, targetPath: null, prompt: true);
        Editor.Requested += OnEditorRequested;
        Editor.CreateFromSpreadsheet += (_, template) => _ = CreateFromSpreadsheetAsync(template);

        _library = new LibraryModel(_templates);
        // The check runs each time the library asks, so it follows the current persona and
        // library.
        LibraryScreen.Show(_library, () => _starters.Offerable(Personas.Parse(_settings.Current.SelectedPersona), _templates).Count > 0);
        LibraryScreen.OpenTemplate += (_, id) => _model.Select(id);
        LibraryScreen.NewTemplate += (_, __) => OnNewTemplate(this, new RoutedEventArgs());
        LibraryScreen.ImportFolder += (_, __) => _ = ImportFolderFromPickerAsync();
        LibraryScreen.ImportTemplateFile += (_, __) => _ = ImportTemplateFileFromPickerAsync();
        LibraryScreen.AddStarters += (_, __) => OnAddStarters(this, new RoutedEventArgs());
        LibraryScreen.Requested += (_, asked) => OnLibraryRequested(asked.Row, asked.Command);
        // Closing any of the other screens returns to the templates.
        LibraryScreen.Closed += (_, __) => _model.Show(ShellDestination.Templates);
        GlobalsScreen.Closed += (_, __) => _model.Show(ShellDestination.Templates);
        Editor.EditInGlobals += (_, id) =>
        {
            // Open the library on the action the author clicked, not wherever it was last left.
            GlobalsScreen.OpenAction(id);
            _model.Show(ShellDestination.Globals);
        };
        GlobalsScreen.Show(new GlobalsModel(_templates, _globals, new GlobalActionLibrary(), _values, _deploy.Resolver()));
        SettingsScreen.Show(_settings, _values, AgentControlChangedAsync, _templates, _starters, Reload);
        SettingsScreen.Closed += (_, __) => _model.Show(ShellDestination.Templates);
        Themes.Apply(_settings.Current.ThemePreference, Content as FrameworkElement);
        Editor.OpenTemplate += (_, id) => _model.Select(id);
        Editor.UpdateFilesFromSource += async (_, template) => await UpdateFilesFromSourceAsync(template);

        // Save whatever is in flight, or it is lost.
        Closed += (_, __) => SaveNow();

        Closing();
        ShowTray();
        StartTour();
        StartAgentChannel();
    }

    void StartAgentChannel()
    {
        // The resolver is passed here without being called, so the runner asks for one itself each
        // time it needs it.
        _agents = new AgentHost(new AgentCommandRunner(_templates, _assets, _watching.Store, _watching.Engine, _globals, _values, _deploy.DeployForAgentAsync, _deploy.Resolver),
            // As after a change from the list, the editor is rebuilt from the store, so it shows the
            // agent's change and does not save its old copy over it.
            () => _settings.Current.AgentControlEnabled, OnWindowThreadAsync, () => { _editing = null; Reload(); });
        _agents.Start();
    }

    Task<AgentResult> OnWindowThreadAsync(Func<Task<AgentResult>> work)
    {
        // RunContinuationsAsynchronously keeps the caller's continuation from running inline on
        // the window thread when the result is set inside the queued work.
        var answer = new TaskCompletionSource<AgentResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(async () =>
        {
            // The work's own exception is handed to the caller. A throw inside the queued lambda
            // would otherwise go nowhere.
            try { answer.TrySetResult(await work()); }
            catch (Exception failure) { answer.TrySetException(failure); }
        }))
        {
            // TryEnqueue returns false once the queue is shutting down, and the work then never
            // runs. Without this the caller would wait on a task that never completes.
            answer.TrySetResult(AgentResult.Failure("Prefab is shutting down"));
        }
        return answer.Task;
    }

    void StartTour()
    {
        TourTargets.Register("tour_sidebar", Sidebar);
        TourTargets.Register("tour_new_template", Sidebar.NewTemplateTarget);
        TourTargets.Register("tour_library_button", Sidebar.LibraryTarget);
        Editor.RegisterTourTargets();
        LibraryScreen.RegisterTourTargets();

        _tour = new Tour.TourManager(_settings);
        _tour.Navigate += (_, destination) =>
        {
            if (destination == TourDestination.Library) _model.Show(ShellDestination.Library);
            else ShowATemplate();
        };
        Tour.Use(_tour);
    }

    void OfferTour()
    {
        // The tour points at a template on screen, so it waits until at least one template exists.
        if (_tour is null || _tour.HasCompleted) return;
        if (_templates.All().Count == 0) return;
        _tour.Start();
    }

    /// <summary>
    /// Put a real template on screen behind the overlay, so the sidebar, the canvas and the placeholders all have
    /// something to point at.
    /// </summary>
    void ShowATemplate()
    {
        if (_model.Selected is not null)
        {
            _model.Show(ShellDestination.Templates);
            return;
        }

        if (_templates.All().FirstOrDefault() is { } first) _model.Select(first.Id);
        else _model.Show(ShellDestination.Templates);
    }

    public void RestartTour()
    {
        // The old progress is reset before a template is put on screen. The tour is started only
        // after that.
        _tour?.Reset();
        ShowATemplate();
        _tour?.Start();
    }

    void Closing()
    {
        // The background tray keeps the app running, so window close can mean background, not quit.
        AppWindow.Closing += (_, closing) =>
        {
            // Quit sets _quitting before closing, so this handler lets a quit through. With
            // background running off, the close goes ahead and the Closed handler saves.
            if (_quitting || !_settings.Current.RunInBackground) return;
            closing.Cancel = true;
            // A hidden window raises no Closed event, so edits in flight are saved here.
            SaveNow();
            AppWindow.Hide();
        };
    }

    void SetWindowIcon()
    {
        var icon = Path.Combine(AppContext.BaseDirectory, "Prefab.ico");
        if (!File.Exists(icon))
        {
            // No icon is a packaging fault worth leaving in the log, since the window then keeps the host's.
            PrefabLog.Write("Prefab: no icon at " + icon + ", so the window keeps the default one");
            return;
        }
        AppWindow.SetIcon(icon);
    }

    void ShowTray()
    {
        _tray = new Tray(WinRT.Interop.WindowNative.GetWindowHandle(this), "Prefab")
        {
            // The menu is built fresh each time it opens, so it lists the templates and folders as
            // they are then.
            Menu = () => TrayEntries().Build(),
            Activated = BringToFront,
        };
        _tray.Show();
    }

    TrayMenu TrayEntries() => new()
    {
        Templates = _templates.All,
        Folders = () => _watching.Folders,
        LastRun = _watching.LastRunFor,
        Deploy = id => Dispatch(() => { _ = DeployAsync(id, targetPath: null, prompt: true); }),
        NewTemplate = () => Dispatch(() => OnNewTemplate(this, new RoutedEventArgs())),
        ImportFolder = () => Dispatch(() => _ = ImportFolderFromPickerAsync()),
        ShowWindow = () => Dispatch(BringToFront),
        Settings = () => Dispatch(() => { BringToFront(); _model.Show(ShellDestination.Settings); }),
        Quit = () => Dispatch(Quit),
        TogglePause = id => Dispatch(() => TogglePause(id)),
        ApplyToExisting = id => Dispatch(() => _ = ApplyToExistingAsync(id)),
        Reveal = id => Dispatch(() => RevealWatched(id)),
        UndoLast = id => Dispatch(() => _ = UndoLastAsync(id)),
        StopWatching = id => Dispatch(() => _ = StopWatchingAsync(id)),
    };

    // The tray works on its own thread; the shell is only ever touched on our own.
    void Dispatch(Action work) => DispatcherQueue.TryEnqueue(() => work());

    void TogglePause(Guid folderId)
    {
        // The folder may have gone between the menu opening and this click. A missing one is
        // ignored.
        var folder = _watching.Find(folderId);
        if (folder is null) return;
        _watching.Pause(folderId, paused: !folder.IsPaused);
    }

    void RevealWatched(Guid folderId)
    {
        var folder = _watching.Find(folderId);
        if (folder is null) return;
        new WindowsShell().RevealInExplorer(folder.LastKnownPath);
    }

    async Task ApplyToExistingAsync(Guid folderId)
    {
        var folder = _watching.Find(folderId);
        if (folder is null) return;

        // What is about to be filed is shown in the window, so it is brought up first.
        BringToFront();
        var root = await DialogHostAsync();
        var preview = await _watching.PreviewAsync(folder);
        // With nothing to move, the user is told so and no confirmation is asked.
        if (preview.Count == 0)
        {
            await WatchingCommands.SayAsync(root, "Nothing to change", $"Every file in \"{folder.DisplayName}\" has already been handled, or none of them match the rules.");
            return;
        }

        if (!await WatchingCommands.ConfirmAsync(root, folder, preview)) return;
        var (title, message) = WatchingCommands.Swept(await _watching.SweepAsync(folder));
        await WatchingCommands.SayAsync(root, title, message);
    }

    async Task UndoLastAsync(Guid folderId)
    {
        var run = _watching.LastRunFor(folderId);
        if (run is null) return;

        BringToFront();
        var root = await DialogHostAsync();
        var reports = await _watching.UndoAsync(run.Id);
        // Any report means the undo did not go through cleanly. The success message is shown only
        // when there are none.
        if (reports.Count > 0)
        {
            await MessageDialog.ShowAsync(root, "Undo", string.Empty, reports);
            return;
        }
        await WatchingCommands.SayAsync(root, "Put back " + TrayMenu.Summary(run), "The folder is as it was before that run.");
    }

    async Task StopWatchingAsync(Guid folderId)
    {
        var folder = _watching.Find(folderId);
        if (folder is null) return;
        BringToFront();
        if (!await WatchingCommands.ConfirmStopAsync(await DialogHostAsync(), folder)) return;
        await _watching.StopWatchingAsync(folderId);
    }

    void Quit()
    {
        // The flag must be set before Close, or the Closing handler would hide the window instead.
        // The tray, the watchers and the agent channel are all stopped before the window goes.
        _quitting = true;
        _tray?.Dispose();
        _watching.Stop();
        _agents?.Dispose();
        Close();
    }

    public void BringToFront()
    {
        // Show is needed only when the tray has hidden the window. Activate then brings it
        // forward.
        if (!AppWindow.IsVisible) AppWindow.Show();
        Activate();
    }

    /// <summary>
    /// Waits until the root has come up: when Prefab opens a dropped file as the very first thing it does, the
    /// window can be asked for nothing before it has been shown once.
    /// </summary>
    async Task<XamlRoot?> DialogHostAsync()
    {
        BringToFront();
        // At most 50 tries of 20 ms, so about one second in all, after which the result can still
        // be null.
        for (var attempt = 0; attempt < 50 && Content.XamlRoot is null; attempt++) await Task.Delay(20);
        if (Content.XamlRoot is null) PrefabLog.Write("The window has no XamlRoot, so nothing can be asked.");
        return Content.XamlRoot;
    }

    public void ReportPending(string message)
    {
        // The info bar is made visible again every time, because closing it collapses it.
        Pending.Message = message;
        Pending.Visibility = Visibility.Visible;
        Pending.IsOpen = true;
    }

    void OnPendingClosed(InfoBar sender, InfoBarClosedEventArgs args) => sender.Visibility = Visibility.Collapsed;

    /// <summary>
    /// Deploys and reports. The template is the question; the folder and the values are answers the caller
    /// already has, which is how an agent runs it without anything ever being asked on screen.
    /// </summary>
    public async Task DeployAsync(Guid templateId, string? targetPath, bool prompt,
        IReadOnlyDictionary<string, string>? supplied = null, string? requestId = null)
    {
        var host = await DialogHostAsync();
        var ask = new DeployAsk(templateId, targetPath, prompt, supplied, requestId);
        var attempt = await _deploy.DeployAsync(ask, host, ChooseDeployFolderAsync);
        switch (attempt)
        {
            // This case must stay above the plain Failure case. Otherwise a failure answered in
            // writing would open a dialog that nobody is there to close.
            case DeployAttempt.Failure failed when ask.IsAnsweredInWriting:
                ReportPending("Could not create the folders. " + failed.Message);
                break;
            case DeployAttempt.Failure failed:
                // A failure with no reports still shows one error, built from its message, so the
                // dialog is never empty.
                await MessageDialog.ShowAsync(await DialogHostAsync(), "Could not create the folders", string.Empty, failed.Reports is { Count: > 0 } reports ? reports : [new(ReportKind.Failure, failed.Message)]);
                break;
            case DeployAttempt.Deployed done:
                // Every successful deploy leaves this note, including one driven by an agent.
                ReportPending("Created in " + done.Into + ".");

                // Showing Explorer is right for a person at this screen and wrong for anything that did not ask to
                // be looked at, so only a deploy without a request id reveals it.
                if (done.Reveal is { } revealed && ask.RequestId is null) ExplorerReveal.Show([revealed]);

                // An agent's verdict already carries the notes, and a deploy without notes needs no dialog.
                if (!ask.IsAnsweredInWriting && done.Reports.Count > 0)
                    await MessageDialog.ShowAsync(await DialogHostAsync(), "Created, with a few notes", string.Empty, done.Reports);
                break;
        }
    }

    /// <summary>Asks for the folder to create into, after showing any note on why it is asked.</summary>
    async Task<string?> ChooseDeployFolderAsync(CreateDestination.Ask where)
    {
        if (where.Message is { } note) ReportPending(note);
        return await AskForFolderAsync("Create Here");
    }

    /// <summary>
    /// Turns the rows of a spreadsheet into real folders, one per row: the same template through the same deploy
    /// path, so every placeholder, file and action works exactly as it does one folder at a time.
    /// </summary>
    async Task CreateFromSpreadsheetAsync(Template template)
    {
        var host = await DialogHostAsync();
        // Without a dialog host nothing can be asked, so the run stops before it starts.
        if (host is null) return;
        // One resolver is taken and shared by every row's Prepare.
        var resolver = _deploy.Resolver();
        await SpreadsheetCreate.RunAsync(
            host, template,
            new SpreadsheetSurface(AskForSpreadsheetAsync, (_, __) => AskForFolderAsync("Create Here"), ExplorerReveal.Show),
            (path, ct) => SpreadsheetFile.ReadAsync(path, ct),
            (sheet, fileName) => CreateFromSpreadsheet.Prepare(sheet, fileName, template, _templates.Find, _globals.Placeholders, resolver, _settings.Current.DateFormat),
            _deploy.RowDeployer());
    }

    async Task<string?> AskForSpreadsheetAsync()
    {
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
        var picker = new Windows.Storage.Pickers.FileOpenPicker { CommitButtonText = "Choose" };
        foreach (var extension in SpreadsheetFile.ReadableExtensions) picker.FileTypeFilter.Add(extension);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        return (await picker.PickSingleFileAsync())?.Path;
    }

    /// <summary>
    /// A .prefab file is one that has been given away, so it goes through the shared library and can never pass
    /// for a folder that is already on disk.
    /// </summary>
    public async Task OpenPathAsync(string path)
    {
        BringToFront();
        // The extension is checked before the folder test, without regard to case. A folder whose
        // name ends in .prefab is read as an archive.
        if (Path.GetExtension(path).Equals(".prefab", StringComparison.OrdinalIgnoreCase))
            await ImportArchiveAsync(path);
        else if (Directory.Exists(path))
            await ImportFolderAsync(path);
        else
            await MessageDialog.ShowAsync(await DialogHostAsync(), "Cannot import that", string.Empty, [new(ReportKind.Failure, "Drop a folder to import it as a template, or a .prefab file to add a shared one.")]);
    }

    async Task ImportFolderAsync(string path)
    {
        var options = await ImportOptionsDialog.AskAsync(await DialogHostAsync(), new DirectoryInfo(path).Name);
        // Null means the options dialog was cancelled.
        if (options is null) return;
        try
        {
            var imported = await new FolderImporter(_assets).ImportAsync(path, options);
            // One timestamp is used for both fields, so a new template's created and updated times
            // are equal.
            var now = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow);
            var template = new Template
            {
                Id = Guid.NewGuid(),
                Name = new DirectoryInfo(path).Name,
                Description = "Imported from " + path,
                Icon = "folder.fill",
                RootNodes = imported.Nodes.ToList(),
                Variables = [],
                PostCreationActions = [],
                CreatedAt = now,
                UpdatedAt = now,
            };
            _templates.Save(template);
            Reload();
            // The selection is made after Reload, so the new row is already in the list.
            _model.Select(template.Id);

            // The summary says, in words, what the import left out.
            await MessageDialog.ShowAsync(await DialogHostAsync(), "Import Successful", ImportSummary.FolderMessage(template.Name, imported.Statistics), imported.Reports);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            await MessageDialog.ShowAsync(await DialogHostAsync(), "Could not import that folder", string.Empty, [new(ReportKind.Failure, failure.Message)]);
        }
    }

    async Task ImportArchiveAsync(string path)
    {
        try
        {
            var archive = await new TemplateArchive(_assets, _globals).ReadAsync(path);
            foreach (var template in archive.Templates) _templates.Save(template);
            Reload();
            // An archive with no templates leaves the selection as it was.
            if (archive.Templates.FirstOrDefault() is { } first) _model.Select(first.Id);

            // The summary reads the archive's own reports back as words (ImportSummary), so what an import left
            // out is not only in the log.
            await MessageDialog.ShowAsync(await DialogHostAsync(), ImportSummary.Title(archive), string.Join("\n", ImportSummary.Lines(archive)), archive.Reports);
        }
        catch (Exception failure) when (failure is ArchiveException or IOException or UnauthorizedAccessException)
        {
            await MessageDialog.ShowAsync(await DialogHostAsync(), "Could not read that file", string.Empty, [new(ReportKind.Failure, failure.Message)]);
        }
    }

    /// <summary>
    /// Brings the deploy-able files back in line with their source. Only the template on screen is refreshed,
    /// after what is typed into it has been saved.
    /// </summary>
    async Task UpdateFilesFromSourceAsync(Template template)
    {
        // A template that is not the one selected is ignored without any message.
        if (_model.Selected is { } row && row.Id == template.Id)
        {
            // The pending edits are saved first, so the refresh reads the stored template with
            // them in it.
            SaveNow();
            var stored = _templates.Find(row.Id);
            if (stored is not null)
            {
                // The refresh runs off the window thread. Its result is applied back on this
                // thread through ChangeFromTheList.
                var refresh = await Task.Run(() => new FilesFromSource(_assets).RefreshAsync(stored));
                if (refresh.Updated > 0)
                    ChangeFromTheList(row, refresh.ApplyTo);
                ReportPending(refresh.Summary);
                if (refresh.Reports.Count > 0) await MessageDialog.ShowAsync(await DialogHostAsync(), refresh.Title, string.Empty, refresh.Reports);
            }
        }
    }

    void OnFirstActivated(object sender, WindowActivatedEventArgs args)
    {
        // The handler detaches itself first, so later activations do not run it again.
        Activated -= OnFirstActivated;

        // The library is read and the welcome offered once this event has returned, not inside it.
        _ = Task.Run(() => DispatcherQueue.TryEnqueue(async () =>
        {
            Reload();
            // The list is reloaded a second time only if the welcome changed the library.
            if (await Welcome.ShowIfNeededAsync(await DialogHostAsync(), _settings, _templates, _starters)) Reload();
            OfferTour();
        }));
    }

    /// <summary>Shows the list, then the screen the panel stands for. Only the one screen is in the tree.</summary>
    void Draw()
    {
        DrawSidebar();
        var isEditor = _model.Panel == DetailPanel.TemplateEditor;
        var isGlobals = _model.Panel == DetailPanel.Globals;
        var isLibrary = _model.Panel == DetailPanel.Library;
        var isSettings = _model.Panel == DetailPanel.Settings;
        var isLoading = _model.Panel == DetailPanel.Loading;
        var isEmpty = _model.Panel == DetailPanel.Empty;
        LoadingRing.IsActive = isLoading;
        Loading.Visibility = Show.When(isLoading);
        // The plain background shows behind both the loading ring and the empty state.
        Ground.Visibility = Show.When(isLoading || isEmpty);
        Editor.Visibility = Show.When(isEditor);
        GlobalsScreen.Visibility = Show.When(isGlobals);
        LibraryScreen.Visibility = Show.When(isLibrary);
        SettingsScreen.Visibility = Show.When(isSettings);
        EmptyPanel.Visibility = Show.When(isEmpty);

        // The library reads the store again each time it is drawn on screen.
        if (isLibrary) _library.Refresh();

        if (isGlobals) _globalsWasShowing = true;
        if (!isGlobals && _globalsWasShowing)
        {
            _globalsWasShowing = false;
            Editor.RefreshGlobals(_globals.Placeholders);
        }

        if (isEditor)
        {
            var row = _model.Selected;
            // ShowTemplate runs only when the selected id changes. The many Draws that follow a
            // save leave the editor as it is.
            if (row is not null && _editing != row.Id)
            {
                _editing = row.Id;
                Editor.ShowTemplate(row.Template);
            }
        }
        // Leaving the editor clears the id, so coming back shows the template again from its row.
        if (!isEditor) _editing = null;

        FindMenuItem.IsEnabled = isEditor;
        StructureTabMenuItem.IsEnabled = PlaceholdersTabMenuItem.IsEnabled = AutomationTabMenuItem.IsEnabled = isEditor;
        DrawStructureMenu();
        CreateMenuItem.IsEnabled = _model.Selected is not null;
        ExportMenuItem.IsEnabled = _model.Selected is not null;
        if (isEmpty) DrawEmptyState();
        RememberStarters();
    }

    void DrawSidebar()
    {
        var showsRail = _model.ShowsRail;          // the narrow strip with the panel switcher
        var floating = _model.IsSidebarFloating;   // a temporary panel over the template

        // The open panel takes the width you dragged it to. A shut one takes the switcher's own narrow column.
        SidebarColumn.Width = new GridLength(showsRail ? ShellModel.RailWidth : _model.SidebarWidth);
        Rail.Visibility = Show.When(showsRail);
        // A floating panel shows even while the narrow strip is up.
        Sidebar.Visibility = Show.When(!showsRail || floating);
        SidebarHandle.Visibility = Show.When(!showsRail);

        // A floating panel spans both columns and draws over the template, raised so that its shadow shows.
        Grid.SetColumnSpan(Sidebar, floating ? 2 : 1);
        // NaN means no fixed width, so a docked panel stretches to fill its column.
        Sidebar.Width = floating ? _model.SidebarWidth : double.NaN;
        Sidebar.HorizontalAlignment = floating ? HorizontalAlignment.Left : HorizontalAlignment.Stretch;
        Sidebar.Shadow = floating ? _floatingShadow : null;
        // A ThemeShadow is cast only from an element raised on the Z axis. At zero the floating
        // panel would show no shadow.
        Sidebar.Translation = new System.Numerics.Vector3(0, 0, floating ? 32 : 0);
        Scrim.Visibility = Show.When(floating);
        FloatingStrip.Visibility = Show.When(floating);
        FloatingStrip.Width = _model.SidebarWidth;
        RailLibrary.IsOn = _model.Destination == ShellDestination.Library;
        RailGlobals.IsOn = _model.Destination == ShellDestination.Globals;
        RailSettings.IsOn = _model.Destination == ShellDestination.Settings;
        var show = _model.IsSidebarShowing ? "Hide Sidebar" : "Show Sidebar";
        SidebarToggle.Content = show;
        ToolTipService.SetToolTip(SidebarToggle, show + " (Ctrl+B)");
        SidebarMenuItem.Text = show;
    }

    /// <summary>
    /// Says what to do next in a window that has nothing open yet, so it is never blank behind the wordmark.
    /// A brand-new library offers to fill itself in; anything already in it just gets the sidebar to start from.
    /// </summary>
    void DrawEmptyState()
    {
        // A library with no templates at all gets the starter actions. One with templates only
        // points at the sidebar.
        var isFresh = _model.All.Count == 0;
        EmptyPanel.Title = isFresh ? "No templates yet" : "No template selected";
        EmptyPanel.Message = isFresh ? "Start from scratch, or turn a folder you already have into a template." : "Select a template from the sidebar";
        EmptyActions.Visibility = Show.When(isFresh);
        if (!isFresh) return;

        var persona = Personas.Parse(_settings.Current.SelectedPersona);
        StartersButton.Visibility = Show.When(_starters.Offerable(persona, _templates).Count > 0);
        RestoreStartersButton.Visibility = Show.When(_starters.DeletedCount(_templates) > 0);
    }

    /// <summary>Expanded unless the user last closed it.</summary>
    bool StartersExpandedSetting()
    {
        // A missing key, or any stored value other than JSON false, means expanded. A stored true,
        // or a stored string, both leave it open.
        return !_settings.Current.Extra.TryGetValue(StartersExpandedKey, out var saved) || saved.ValueKind != System.Text.Json.JsonValueKind.False;
    }

    /// <summary>Writes the expander's state back when the user is the one that changed it, not when Draw ran.</summary>
    void RememberStarters()
    {
        // Draw runs this every time. Only a real change from the last written state reaches the
        // settings file.
        if (_model.StartersExpanded == _startersExpandedSaved) return;
        _startersExpandedSaved = _model.StartersExpanded;
        _settings.Update(s => s.Extra[StartersExpandedKey] = System.Text.Json.JsonSerializer.SerializeToElement(_startersExpandedSaved));
    }

    void OnTemplateEdited(object? sender, Template template)
    {
        _pendingSave = template;
        // Stop then Start restarts the countdown, so the save runs once, 600 ms after the last
        // edit. Edits at 0, 400 and 900 ms give a single save at about 1500 ms, holding only the
        // latest template.
        _saveTimer.Stop();
        _saveTimer.Start();
    }

    Task AgentControlChangedAsync()
    {
        PrefabLog.Write("Agent control is now " + (_settings.Current.AgentControlEnabled ? "on" : "off"));
        _agents?.Reload();
        return Task.CompletedTask;
    }

    void SaveNow()
    {
        // The timer is stopped first, so a tick already due cannot start a second save.
        _saveTimer.Stop();
        if (_pendingSave is null) return;
        var template = _pendingSave;
        // The field is cleared before Save. Anything Save sets off that calls SaveNow again then
        // finds nothing to write.
        _pendingSave = null;
        _templates.Save(template);

        // The list is refreshed and the same template selected again; the editor already shows it, so it is not
        // rebuilt while the user is typing into it.
        var keep = _model.SelectedTemplateId;
        // Refresh can lose the selection, so the id is read before it and selected again after.
        _model.Refresh();
        if (keep is Guid id) _model.Select(id);
        ShellIntegration.RefreshMenu();
    }

    void OnRootResized(object sender, SizeChangedEventArgs args)
    {
        _model.WindowWidth = args.NewSize.Width;
    }

    void OnScrimTapped(object sender, TappedRoutedEventArgs args) => _model.CloseFloatingSidebar();

    void OnRootKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Escape is handled only while the panel floats. Otherwise it passes on to whatever has
        // focus.
        if (args.Key != VirtualKey.Escape || !_model.IsSidebarFloating) return;
        _model.CloseFloatingSidebar();
        args.Handled = true;
    }

    // The menu is a second route to the same handlers, not a second copy of them. Each checks the shell's state
    // rather than assuming it, so a press while no template is showing does nothing.
    void OnMenuImportFolder(object sender, RoutedEventArgs args) => _ = ImportFolderFromPickerAsync();
    void OnMenuImportTemplateFile(object sender, RoutedEventArgs args) => _ = ImportTemplateFileFromPickerAsync();
    void OnMenuExport(object sender, RoutedEventArgs args)
    {
        if (_model.Selected is TemplateRow export) _ = ExportAsync(export);
    }
    void OnMenuSearchTemplates(object sender, RoutedEventArgs args)
    {
        if (!_model.IsSidebarShowing) _model.ToggleSidebar();
        Sidebar.FocusSearch();
    }
    void OnMenuFind(object sender, RoutedEventArgs args) => Editor.FocusSearch();
    void OnMenuTab(object sender, RoutedEventArgs args)
    {
        // The tab is the menu item's tag; a tag that is not a plain number selects nothing.
        if (sender is MenuFlyoutItem { Tag: string tag } && int.TryParse(tag, NumberStyles.None, CultureInfo.InvariantCulture, out var tabIndex))
            Editor.SelectTab(tabIndex);
    }
    void OnMenuCreate(object sender, RoutedEventArgs args)
    {
        if (_model.Selected is TemplateRow created) _ = DeployAsync(created.Id, targetPath: null, prompt: true);
    }
    void OnMenuQuit(object sender, RoutedEventArgs args) => Quit();

    /// <summary>
    /// Registers both the main key and the numpad's own key for one menu item, under the one shortcut it shows.
    /// </summary>
    static void AddZoomKeys(MenuFlyoutItem item, string shown, int mainKey, VirtualKey numberPadKey)
    {
        // Both keys share the one shortcut text, so the menu shows a single shortcut for either
        // key.
        foreach (var key in new[] { (VirtualKey)mainKey, numberPadKey })
        {
            item.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = VirtualKeyModifiers.Control, Key = key });
        }
        item.KeyboardAcceleratorTextOverride = shown;
    }

    /// <summary>
    /// Whether each structure command means something right now, so the menu never invites a shortcut that can
    /// do nothing.
    /// </summary>
    void DrawStructureMenu()
    {
        var isCanvas = _model.Panel == DetailPanel.TemplateEditor && Editor.IsCanvasShowing;
        NewFolderMenuItem.IsEnabled = isCanvas;
        NewFileMenuItem.IsEnabled = isCanvas;
        CutMenuItem.IsEnabled = isCanvas && Editor.HasNodeSelection;
        CopyMenuItem.IsEnabled = isCanvas && Editor.HasNodeSelection;
        DeleteMenuItem.IsEnabled = isCanvas && Editor.HasNodeSelection;
        PasteMenuItem.IsEnabled = isCanvas && Editor.CanPasteNodes;
        SelectAllMenuItem.IsEnabled = isCanvas;
        ZoomInMenuItem.IsEnabled = isCanvas && Editor.CanZoomIn;
        ZoomOutMenuItem.IsEnabled = isCanvas && Editor.CanZoomOut;
        ActualSizeMenuItem.IsEnabled = isCanvas;
        ZoomToFitMenuItem.IsEnabled = isCanvas;
        ExpandAllMenuItem.IsEnabled = isCanvas;
        CollapseAllMenuItem.IsEnabled = isCanvas;
    }
    void OnMenuNewFolder(object sender, RoutedEventArgs args) => Editor.NewFolder();
    void OnMenuNewFile(object sender, RoutedEventArgs args) => Editor.NewFile();
    void OnMenuCutNodes(object sender, RoutedEventArgs args) => Editor.CutNodes();
    void OnMenuCopyNodes(object sender, RoutedEventArgs args) => Editor.CopyNodes();
    void OnMenuPasteNodes(object sender, RoutedEventArgs args) => Editor.PasteNodes();
    void OnMenuDeleteNodes(object sender, RoutedEventArgs args) => Editor.DeleteNodes();
    void OnMenuSelectAllNodes(object sender, RoutedEventArgs args) => Editor.SelectAllNodes();
    void OnMenuZoomIn(object sender, RoutedEventArgs args) => Editor.ZoomIn();
    void OnMenuZoomOut(object sender, RoutedEventArgs args) => Editor.ZoomOut();
    void OnMenuActualSize(object sender, RoutedEventArgs args) => Editor.ZoomToActualSize();
    void OnMenuZoomToFit(object sender, RoutedEventArgs args) => Editor.ZoomToFit();
    void OnMenuExpandAll(object sender, RoutedEventArgs args) => Editor.ExpandAll();
    void OnMenuCollapseAll(object sender, RoutedEventArgs args) => Editor.CollapseAll();
    void OnMenuUndo(object sender, RoutedEventArgs args) => Editor.Undo();
    void OnMenuRedo(object sender, RoutedEventArgs args) => Editor.Redo();
    void OnMenuRestartTour(object sender, RoutedEventArgs args) => RestartTour();
    void OnMenuDocumentation(object sender, RoutedEventArgs args) => Open("https://www.product.example/docs/");
    void OnMenuSupport(object sender, RoutedEventArgs args) => Open("https://www.product.example/support/");

    static void Open(string address)
    {
        try
        {
            // UseShellExecute must be true for an address to open in its default handler rather
            // than be run as a program.
            _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(address) { UseShellExecute = true });
        }
        catch (Exception failure) when (failure is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // No handler for the address is a fact about this machine, not a fault worth interrupting the
            // window over: the menu item simply does nothing.
            PrefabLog.Write("Could not open " + address + ": " + failure.Message);
        }
    }

    void OnShowLibrary(object sender, RoutedEventArgs args) => _model.Show(ShellDestination.Library);
    async Task ImportFolderFromPickerAsync()
    {
        var folder = await AskForFolderAsync("Import");
        if (folder is not null)
            await ImportFolderAsync(folder);
    }

    async Task ImportTemplateFileFromPickerAsync()
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker { CommitButtonText = "Import" };
        picker.FileTypeFilter.Add(".prefab");
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(this));
        var file = await picker.PickSingleFileAsync();
        if (file is not null)
            await ImportArchiveAsync(file.Path);
    }

    void OnShowGlobals(object sender, RoutedEventArgs args) => _model.Show(ShellDestination.Globals);
    void OnShowSettings(object sender, RoutedEventArgs args) => _model.Show(ShellDestination.Settings);
    void OnToggleSidebar(object sender, RoutedEventArgs args) => _model.ToggleSidebar();

    /// <summary>
    /// Grows or shrinks the sidebar by how far the handle was dragged, within its limits, and remembers the width.
    /// </summary>
    void OnSidebarDrag(object sender, ManipulationDeltaRoutedEventArgs args)
    {
        // The handle's horizontal movement is added to the width, so a drag to the right widens
        // the panel. The clamp keeps it within its limits.
        var width = ShellModel.ClampSidebarWidth(_model.SidebarWidth + args.Delta.Translation.X);
        _model.SidebarWidth = width;
        DrawSidebar();

        // The width is stored on every drag step, not only when the drag ends.
        _settings.SetPanelWidth(SidebarWidthKey, width);
    }

    void OnHandleEntered(object sender, PointerRoutedEventArgs args) => SidebarHandle.ShowResizeCursor(true);
    void OnHandleExited(object sender, PointerRoutedEventArgs args) => SidebarHandle.ShowResizeCursor(false);

    async void OnAddStarters(object sender, RoutedEventArgs args)
    {
        if (await Welcome.OfferStartersAsync(await DialogHostAsync(), _settings, _templates, _starters)) Reload();
    }

    void OnRestoreStarters(object sender, RoutedEventArgs args) => RestoreStarters();

    void RestoreStarters()
    {
        _starters.RestoreDeleted(_templates);
        Reload();
    }

    void OnNewTemplate(object sender, RoutedEventArgs args)
    {
        var now = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow);
        var template = new Template
        {
            Id = Guid.NewGuid(),
            Name = "New Template",
            Description = string.Empty,
            Icon = "folder.fill",
            RootNodes = [],
            Variables = [],
            PostCreationActions = [],
            CreatedAt = now,
            UpdatedAt = now,
        };
        _templates.Save(template);
        Reload();
        _model.Select(template.Id);
    }

    void Reload()
    {
        _model.Refresh();
        ShellIntegration.RefreshMenu();
    }

    /// <summary>Commands from the editor's cog menu about the template it has open.</summary>
    void OnEditorRequested(object sender, TemplateCommand command)
    {
        // With no template selected, the cog menu's commands do nothing.
        if (_model.Selected is not { } row) return;
        switch (command)
        {
            case TemplateCommand.Duplicate: Duplicate(row); break;
            case TemplateCommand.CopyDeployLink: CopyDeployLink(row); break;
            case TemplateCommand.Export: _ = ExportAsync(row); break;
            case TemplateCommand.Delete: _ = DeleteAsync(row); break;
        }
    }

    void OnRowRequested(TemplateRow row, SidebarRowCommand command)
    {
        switch (command)
        {
            case SidebarRowCommand.Create: _ = DeployAsync(row.Id, targetPath: null, prompt: true); break;
            case SidebarRowCommand.ToggleFavourite: ToggleFavourite(row); break;
            case SidebarRowCommand.Rename: _ = RenameAsync(row); break;
            case SidebarRowCommand.Duplicate: Duplicate(row); break;
            case SidebarRowCommand.CopyDeployLink: CopyDeployLink(row); break;
            case SidebarRowCommand.Export: _ = ExportAsync(row); break;
            case SidebarRowCommand.Delete: _ = DeleteAsync(row); break;
        }
    }

    /// <summary>
    /// Duplicating from the library leaves the library on screen instead of opening the copy.
    /// </summary>
    void OnLibraryRequested(TemplateRow row, SidebarRowCommand command)
    {
        if (command != SidebarRowCommand.Duplicate)
        {
            OnRowRequested(row, command);
            return;
        }
        // The copy is made but not selected, so the library stays on screen.
        _templates.Duplicate(row.Template);
        Reload();
    }

    void ToggleFavourite(TemplateRow row)
    {
        ChangeFromTheList(row, t => t.IsFavorite = !t.IsFavorite);
    }

    async Task RenameAsync(TemplateRow row)
    {
        var name = await TemplateRename.AskAsync(await DialogHostAsync(), row.Name, row.IsStarter);
        if (name is null) return;

        // The handler is attached only for the length of this one update, and only to learn
        // whether that update forked the template.
        Template? copy = null;
        EventHandler<Template> learn = (_, forked) => copy = forked;
        _templates.Forked += learn;
        // The finally detaches the handler even if the update throws. Otherwise it would keep
        // catching later forks.
        try { ChangeFromTheList(row, t => t.Name = name); }
        finally { _templates.Forked -= learn; }

        // A template that is forked when it is changed gets the new name on the user's own copy as well.
        if (copy is null || copy.Name == name) return;
        _templates.Update(copy.Id, t => t.Name = name);
        Reload();
    }

    void ChangeFromTheList(TemplateRow row, Action<Template> change)
    {
        // Pending typed edits are written first, so the update starts from them rather than
        // overwriting them.
        SaveNow();
        // A false from Update changes nothing, so the list is not reloaded.
        if (!_templates.Update(row.Id, change)) return;
        // Clearing the id makes the next Draw rebuild the editor from the changed template.
        // Without it, the editor would keep showing the version from before the change.
        if (_editing == row.Id) _editing = null;
        Reload();
    }

    void Duplicate(TemplateRow row)
    {
        var copy = _templates.Duplicate(row.Template);
        Reload();
        if (copy is not null) _model.Select(copy.Id);
    }

    void CopyDeployLink(TemplateRow row)
    {
        var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
        package.SetText(DeployLink.Shareable(row.Id).ToString());
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        ReportPending($"Copied a deploy link for '{row.Name}'.");
    }

    async Task ExportAsync(TemplateRow row)
    {
        var picker = new Windows.Storage.Pickers.FileSavePicker();
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(this));
        picker.FileTypeChoices.Add(".prefab document", new[] { ".prefab" });
        picker.SuggestedFileName = row.Name;
        var destination = await picker.PickSaveFileAsync();
        if (destination is null) return;

        // Walking the tree and writing the package is file IO, so it stays off the window thread.
        var template = row.Template;
        var exported = await Task.Run(() => new TemplateArchive(_assets).WriteAsync(template, destination.Path));
        ReportPending($"Exported '{row.Name}'.");
        if (exported.Reports.Count > 0) await MessageDialog.ShowAsync(await DialogHostAsync(), "Exported", string.Empty, exported.Reports);
    }

    async Task DeleteAsync(TemplateRow row)
    {
        if (!await DeleteConfirmation.AskAsync(await DialogHostAsync(), row.Name)) return;
        // A failed delete leaves the list as it is and says so.
        if (!_templates.Delete(row.Template))
        {
            ReportPending($"'{row.Name}' could not be deleted.");
            return;
        }
        Reload();
        ReportPending($"Deleted '{row.Name}'.");
    }

    /// <param name="commit">The caption of the button that takes the folder.</param>
    async Task<string?> AskForFolderAsync(string commit)
    {
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
        var picker = new Windows.Storage.Pickers.FolderPicker { CommitButtonText = commit };

        // The picker does not open without a file type, so a wildcard is given.
        picker.FileTypeFilter.Add("*");
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        return (await picker.PickSingleFolderAsync())?.Path;
    }

    void OnDragOver(object sender, DragEventArgs args)
    {
        // Only dropped files and folders are accepted. Text or links show no drop.
        if (!args.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
        {
            args.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
            return;
        }
        args.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy;
        args.DragUIOverride.Caption = "Import as a template";
    }

    async void OnDrop(object sender, DragEventArgs args)
    {
        if (!args.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems)) return;
        try
        {
            // Items are opened one after another, so their dialogs never overlap.
            foreach (var item in await args.DataView.GetStorageItemsAsync())
            {
                PrefabLog.Write("Dropped " + item.Path);
                await OpenPathAsync(item.Path);
            }
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write("Could not read what was dropped: " + failure.Message);
        }
    }
}
