/*
 * Backs the canvas's bottom toolbar and its commands: node creation, clipboard, delete, expand and
 * collapse, find, importing files or folders, aliases and embedding other templates. ShowToolbar
 * refreshes tooltips and enabled states from the model on every Draw. FitToolbar, run on size
 * changes, picks the widest ToolbarFit layout that fits, and Apply switches the buttons and the
 * two find fields to match. Imports build TemplateNode lists, reading small text files as content
 * and storing other files through the asset store. They hand the nodes to the model's Land and
 * report anything that failed in a dialog.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Storage.Pickers;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

#pragma warning disable 0109

namespace Prefab.App.Structure;

public sealed partial class StructureCanvas
{
    /// <summary>
    /// Ordered from widest to narrowest; FitToolbar tries them in this order.
    /// </summary>
    private enum ToolbarFit { Full, IconOnly, Compact, Narrow }

    public bool HasTemplate => _model != null;
    /// <summary>
    /// True only when there is a model and its selection is non-empty.
    /// </summary>
    public bool HasSelection => _model is { Selection.Count: > 0 };
    public bool CanPaste => _model is { CanPaste: true };

    public void NewFolder() => NewNode(NodeType.Folder);
    public void NewFile() => NewNode(NodeType.File);
    public void ExpandAll() => _model?.ExpandAll();
    public void CollapseAll() => _model?.CollapseAll();
    public void CopyNodes() => _model?.Copy();

    public void CutNodes()
    {
        if (_model is null) return;
        // The current row's index is taken before the cut so focus can go near it afterwards.
        var spot = IndexOf(_current);
        _model.Cut();
        FocusNear(spot);
    }

    public void PasteNodes() => _model?.Paste();
    public void SelectAllNodes() => _model?.SelectAll();

    public void DeleteSelected()
    {
        if (_model is not { Selection.Count: > 0 } model) return;
        // This is the smallest visible row index among the selected nodes, or -1 when none of them
        // is shown. For example, with rows 2 and 5 selected, focus goes to whatever ends up at row
        // 2.
        var before = _rows.Select((row, at) => (row, at)).Where(pair => model.Selection.Contains(pair.row.Id)).Select(pair => pair.at).DefaultIfEmpty(-1).Min();
        model.Delete(model.Selection.ToArray());
        FocusNear(before);
    }

    private void NewNode(NodeType type)
    {
        if (_model is null) return;
        KeepName();
        // The default name depends on the type. The new node goes straight into rename and is
        // panned into view.
        var made = _model.Add(type, type == NodeType.Folder ? "New Folder" : "new_file.txt", "");
        BeginRename(made.Id);
        Reveal(made.Id);
    }

    private void OnNewFolder(object sender, RoutedEventArgs args) => NewFolder();
    private void OnNewFile(object sender, RoutedEventArgs args) => NewFile();
    private void OnDeleteSelected(object sender, RoutedEventArgs args) => DeleteSelected();
    private void OnExpandAll(object sender, RoutedEventArgs args) => ExpandAll();
    private void OnCollapseAll(object sender, RoutedEventArgs args) => CollapseAll();

    private void ShowToolbar()
    {
        if (_model is null) return;
        var help = _model.LandingHelp;
        ToolTipService.SetToolTip(FolderButton, $"New folder {help} (Ctrl+Shift+N)");
        ToolTipService.SetToolTip(FileButton, $"New file {help} (Ctrl+Shift+A)");
        ToolTipService.SetToolTip(ImportButton, $"Import files or a folder {help}");
        ToolTipService.SetToolTip(AddButton, $"Add something {help}");
        // _canEmbed is computed in Show and OnEmbedTemplate, not here, so the button reflects the
        // most recent check.
        ToolTipService.SetToolTip(TemplateButton, _canEmbed
            ? $"Embed another template {help}"
            : "No other template can be embedded here without a loop");
        TemplateButton.IsEnabled = _canEmbed;
        AddEmbedItem.IsEnabled = _canEmbed;
        DeleteButton.IsEnabled = _model.Selection.Count > 0;
        ToolTipService.SetToolTip(DeleteButton, _model.Selection.Count > 0 ? "Delete (Del)" : "Select something to delete it");
        // _orderItems was filled in TreeOrders.All order, so zipping the two pairs each item with
        // its order and checks the one in use.
        foreach (var (item, order) in _orderItems.Zip(TreeOrders.All)) item.IsChecked = order == _order;
    }

    // Which buttons the toolbar can afford at the width it has; measured, not guessed.
    private void FitToolbar()
    {
        // This is the width left for the bar after its margins. Nothing is done before the control
        // has a size.
        var width = Root.ActualWidth - BottomBar.Margin.Left - BottomBar.Margin.Right;
        if (width <= 0) return;
        const double slack = 14;
        // Each layout is applied and measured with unlimited space, and the first whose width plus
        // 14 pixels of slack fits is kept. If none fits, the loop ends with Narrow applied.
        foreach (var fit in new[] { ToolbarFit.Full, ToolbarFit.IconOnly, ToolbarFit.Compact, ToolbarFit.Narrow })
        {
            Apply(fit);
            ToolbarRow.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (ToolbarRow.DesiredSize.Width + slack <= width) break;
        }
    }

    private void Apply(ToolbarFit fit)
    {
        _fit = fit;
        // Every layout but Full drops the labels. Narrow also collapses the four creation buttons
        // in favour of one Add button, and only Full and IconOnly keep the inline find field.
        var iconsOnly = fit != ToolbarFit.Full;
        var bar = fit == ToolbarFit.Narrow;
        var wide = fit is ToolbarFit.Full or ToolbarFit.IconOnly;
        FolderButton.IconOnly = iconsOnly;
        FileButton.IconOnly = iconsOnly;
        TemplateButton.IconOnly = iconsOnly;
        ImportButton.IconOnly = iconsOnly;
        var off = bar ? Visibility.Collapsed : Visibility.Visible;
        FolderButton.Visibility = off;
        FileButton.Visibility = off;
        TemplateButton.Visibility = off;
        ImportButton.Visibility = off;
        AddButton.Visibility = bar ? Visibility.Visible : Visibility.Collapsed;
        FindInline.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
        FindButton.Visibility = wide ? Visibility.Collapsed : Visibility.Visible;
        // The separate find bar shows only in the narrower layouts, and only while it is toggled
        // on.
        FindBar.Visibility = !wide && _findBarShown ? Visibility.Visible : Visibility.Collapsed;
        FindButton.IsOn = _findBarShown;
    }

    /// <summary>
    /// Returns false only when there is no model. In the wide layouts focus goes to the inline
    /// field; otherwise the find bar is shown and focus is queued onto it after the bar is made
    /// visible.
    /// </summary>
    public bool FocusFind()
    {
        if (_model is null) return false;
        if (_fit is ToolbarFit.Full or ToolbarFit.IconOnly) return FindInline.FocusSearch();
        _findBarShown = true;
        Apply(_fit);
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () => FindAbove.FocusSearch());
        return true;
    }

    private void OnToggleFindBar(object sender, RoutedEventArgs args)
    {
        // Closing the bar also clears the inline field's text.
        if (_findBarShown)
        {
            _findBarShown = false;
            Apply(_fit);
            FindInline.Text = string.Empty;
            return;
        }

        FocusFind();
    }

    private void OnFindTyped(Prefab.App.DesignSystem.SearchField sender, string text)
    {
        // The two find fields mirror each other; this flag stops the copying from running again
        // while the fields are updated.
        if (_syncingFind) return;
        _syncingFind = true;
        if (FindInline.Text != text) FindInline.Text = text;
        if (FindAbove.Text != text) FindAbove.Text = text;
        _syncingFind = false;
        // The model's search is set after both fields hold the same text.
        if (_model != null) _model.Search = text;
    }

    /// <summary>
    /// Builds a file node for one picked path, adding a line to problems when its bytes cannot be
    /// kept.
    /// </summary>
    private static async Task<TemplateNode> FileNodeAsync(string path, string name, Prefab.Core.Services.IAssetStore assets, List<string> problems)
    {
        var node = new TemplateNode
        {
            Id = Guid.NewGuid(),
            Name = name,
            NodeType = NodeType.File,
            Children = new(),
            IsExpanded = true,
            FileContent = string.Empty,
            FileSourcePath = path,
        };

        try
        {
            // Text files of up to 1,000,000 bytes are read and decoded as strict UTF-8, which
            // throws on invalid bytes rather than substituting them. Such files, larger files and
            // non-text files go to the asset store instead.
            if (Prefab.Core.Files.FileTypeRegistry.IsTextFile(name) && new FileInfo(path).Length <= 1_000_000)
            {
                var bytes = await File.ReadAllBytesAsync(path);
                node.FileContent = new System.Text.UTF8Encoding(false, true).GetString(bytes);
                return node;
            }
        }
        catch (Exception reason) when (reason is System.Text.DecoderFallbackException or IOException or UnauthorizedAccessException)
        {
            // Filed like any other binary.
        }

        try
        {
            var stored = await assets.StoreAsync(path);
            node.FileAssetId = stored.Id;
            // Sizes beyond int.MaxValue are capped so the cast cannot overflow.
            node.FileAssetSize = (int)Math.Min(stored.Size, int.MaxValue);
        }
        catch (Exception reason) when (reason is IOException or UnauthorizedAccessException or Prefab.Core.Assets.AssetTooLargeException)
        {
            // The node is still returned, with empty content and no asset, and the problem is
            // reported as “name: message”.
            problems.Add($"{name}: {reason.Message}");
        }

        return node;
    }

    // Unpackaged, the pickers need the window's handle.
    private static IntPtr WindowHandle() => WinRT.Interop.WindowNative.GetWindowHandle(App.Window);

    private async Task ImportFilesAsync()
    {
        if (_model is null || _assets is null) return;
        // Any file type may be picked.
        var picker = new FileOpenPicker { FileTypeFilter = { "*" } };
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WindowHandle());
        var picked = await picker.PickMultipleFilesAsync();
        // A cancelled picker gives null or an empty list, and either one ends the import.
        if (picked is not { Count: > 0 }) return;

        var problems = new List<string>();
        var nodes = new List<TemplateNode>();
        // Sequential, not Task.WhenAll.
        foreach (var file in picked) nodes.Add(await FileNodeAsync(file.Path, file.Name, _assets, problems));
        // All nodes land in one call, including any that came in empty; the problems are shown
        // afterwards.
        _model.Land(nodes);
        if (problems.Count > 0) await Say("Some files were brought in empty", string.Join("\n", problems));
    }

    // As the window imports a folder as a template, but the folder lands where a new row would.
    private async Task ImportFolderAsync()
    {
        if (_model is not { } model || _assets is null) return;
        var picker = new FolderPicker { FileTypeFilter = { "*" } };
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WindowHandle());
        var folder = await picker.PickSingleFolderAsync();
        if (folder is null) return;

        var options = await Prefab.App.Dialogs.ImportOptionsDialog.AskAsync(XamlRoot, folder.Name);
        // A null answer means the options dialog was cancelled.
        if (options is null) return;
        try
        {
            // Parts that were left out come back as reports rather than exceptions. IO and access
            // failures for the whole folder are shown in a single dialog.
            var imported = await new Prefab.Core.Import.FolderImporter(_assets).ImportAsync(folder.Path, options);
            model.Land(imported.Nodes);
            if (imported.Reports.Count > 0) await Say("Some of the folder was left out", string.Join("\n", imported.Reports.Select(report => report.Message)));
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            await Say("Could not import that folder", failure.Message);
        }
    }

    private async Task AddAliasAsync(bool folder)
    {
        if (_model is not { } model) return;
        Windows.Storage.StorageFile? picked = null;
        string? path;
        if (folder)
        {
            var picker = new FolderPicker { FileTypeFilter = { "*" } };
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WindowHandle());
            var chosen = await picker.PickSingleFolderAsync();
            path = chosen?.Path;
        }
        else
        {
            var picker = new FileOpenPicker { FileTypeFilter = { "*" } };
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WindowHandle());
            picked = await picker.PickSingleFileAsync();
            path = picked?.Path;
        }

        // A cancelled picker leaves path null, and nothing is added.
        if (string.IsNullOrEmpty(path)) return;
        model.AddAlias(path);
    }

    private void OnImportFiles(object sender, RoutedEventArgs args) => _ = ImportFilesAsync();
    private void OnImportFolder(object sender, RoutedEventArgs args) => _ = ImportFolderAsync();
    private void OnAliasToFolder(object sender, RoutedEventArgs args) => _ = AddAliasAsync(folder: true);
    private void OnAliasToFile(object sender, RoutedEventArgs args) => _ = AddAliasAsync(folder: false);

    private async Task Say(string title, string message)
    {
        var dismissed = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            CloseButtonText = "OK",
        };
        await dismissed.ShowAsync();
    }

    private IReadOnlyList<Template> Embeddable()
    {
        // Returns an empty list when there is no model, or before Use has supplied the provider
        // and the library.
        if (_model is null || _provider is null || _library is null) return Array.Empty<Template>();
        var offered = new List<Template>();
        // Offers every library template except the one being edited and any that
        // TemplateTree.WouldCreateCycle rejects, sorted by name, ignoring case, in the current
        // culture.
        offered.AddRange(_library().Where(candidate => candidate.Id != _model.Template.Id && !TemplateTree.WouldCreateCycle(candidate.Id, _model.Template.Id, _provider)).OrderBy(candidate => candidate.Name, StringComparer.CurrentCultureIgnoreCase));
        return offered;
    }

    private async void OnEmbedTemplate(object sender, RoutedEventArgs args)
    {
        if (_model is not { } model) return;
        var candidates = Embeddable();
        // Rechecked on each click, and the toolbar is refreshed, so an empty list disables the
        // button and no picker opens.
        _canEmbed = candidates.Count > 0;
        ShowToolbar();
        if (candidates.Count == 0) return;

        var picked = await EmbeddedTemplatePicker.ChooseAsync(XamlRoot, candidates);
        // A dismissed picker returns null, and nothing is embedded.
        if (picked is not null) model.Embed(picked);
    }
}
