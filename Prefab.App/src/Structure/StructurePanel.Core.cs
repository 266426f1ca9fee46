using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Archive;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Structure;

// The panel itself: what it is given, and which sheet it draws for what is selected.
public sealed partial class StructurePanel
{
    private readonly AppSettings _settings = new();
    private readonly QuickAddLibrary _quickAdd;
    private IReadOnlyList<TemplateVariable> _globals = [];
    private double _width;
    private string _signature = string.Empty;
    // The file sheet's tab, kept across redraws so a refresh on the Info tab stays on it.
    private int _fileTab;

    public StructurePanel()
    {
        InitializeComponent();
        _quickAdd = new QuickAddLibrary(settings: _settings);
        _width = _settings.PanelWidth(WidthKey, DefaultWidth);
        Handle.PointerEntered += (_, _) => ShowResizeCursor(true);
        Handle.PointerExited += (_, _) => { if (!_dragging) ShowResizeCursor(false); };
        Fit();
    }

    /// <summary>Raised with a template's id when the sheet of an embedded template asks to open it.</summary>
    public event EventHandler<Guid>? OpenTemplate;

    /// <summary>Raised with a placeholder's id when a sheet asks to show it on the Placeholders tab.</summary>
    public event EventHandler<Guid>? ShowPlaceholder;

    /// <summary>The actions saved for reuse, which this template's rows may link to.</summary>
    private IReadOnlyList<ActionDefinition> GlobalActions => _globalActions?.Actions ?? [];

    public void Use(IAssetStore assets, IReadOnlyList<TemplateVariable> globals, Func<Guid, Template?> provider,
        Func<IReadOnlyList<Template>> library, GlobalActionLibrary globalActions)
    {
        _assets = assets;
        _globals = globals;
        _provider = provider;
        _library = library;
        _globalActions = globalActions;
        // What a sheet says can depend on all of these, so the next Draw builds it again.
        _signature = string.Empty;
    }

    /// <summary>Shows the template this model edits. Text typed into a file of the template before
    /// it is not carried over.</summary>
    public void Attach(StructureModel model)
    {
        _model = model;
        _editing = null;
        _unsaved = null;
        _fileStatus = null;
        _signature = string.Empty;
        Draw();
    }

    /// <summary>Draws the sheet for what is selected: the attachment being edited, several rows, or
    /// one row by its kind. A sheet whose contents have not changed is left as it is, so the boxes in
    /// it keep their caret.</summary>
    public void Draw()
    {
        if (_model is not { } model || _quiet) return;
        // A draw asked for while one is under way runs once that one is done.
        if (_drawing)
        {
            _again = true;
            return;
        }
        _drawing = true;
        try
        {
            do
            {
                _again = false;
                DrawSheet(model);
            }
            while (_again);
        }
        finally { _drawing = false; }
    }

    private void DrawSheet(StructureModel model)
    {
        var selected = Selected(model);
        Leave(model, selected);
        var signature = Signature(model);
        if (signature == _signature) return;
        _signature = signature;

        if (model.SelectedAttachment is { } attachment)
        {
            ShowAction(model, attachment);
            return;
        }

        var kind = NodeDetail.For(selected);
        switch (kind)
        {
            case NodeDetailKind.Several:
                ShowSeveral(model, selected);
                break;
            case NodeDetailKind.Folder:
                ShowFolder(model, selected[0]);
                break;
            case NodeDetailKind.Alias:
                ShowAlias(model, selected[0]);
                break;
            case NodeDetailKind.TemplateReference:
                ShowReference(model, selected[0]);
                break;
            case NodeDetailKind.EditableFile or NodeDetailKind.OfficeFile or NodeDetailKind.BinaryFile:
                ShowFile(model, selected[0], kind);
                break;
            default:
                _header = null;
                _headerNode = null;
                Sheet.Content = new EmptyState
                {
                    Glyph = "\uE8A5",
                    Title = "Nothing selected",
                    Message = "Select a folder, a file or an action to see it here.",
                    Margin = new Thickness(16, 48, 16, 48),
                };
                break;
        }
    }

    private static List<TemplateNode> Selected(StructureModel model) =>
        [.. model.Selection.Select(id => TemplateTree.Find(id, model.Nodes)).OfType<TemplateNode>()];

    /// <summary>Leaving a file whose text was changed and not saved asks what to do with it.</summary>
    private void Leave(StructureModel model, IReadOnlyList<TemplateNode> selected)
    {
        if (_editing is not (var id, var newline, var filled, var read)) return;
        if (model.SelectedAction is null && selected.Count == 1 && selected[0].Id == id) return;
        _editing = null;
        var text = FileText.Read(read(), newline);
        // Text typed before something else changed the file is not the author's to keep.
        if (TemplateTree.Find(id, model.Nodes) is not { } file
            || FileText.Kept(text, filled, file.FileContent ?? string.Empty) == (file.FileContent ?? string.Empty)) return;
        _unsaved = (id, text);
        if (!_asking) _ = AskUnsavedAsync(file, model, text);
    }

    /// <summary>What is selected and everything its sheet shows of it, as one string.</summary>
    private string Signature(StructureModel model)
    {
        var signature = new SignatureBuilder { text = new StringBuilder(), template = model.Template, globalActions = GlobalActions };
        if (model.SelectedAttachment is { } attachment)
        {
            AddSignatureJson(attachment, ref signature);
            AddSignatureActions(attachment.SourceNodeId, ref signature);
            return signature.text.ToString();
        }
        AddSignaturePart(QuickAddLanding.FolderName(model) ?? string.Empty, ref signature);
        foreach (var node in Selected(model))
        {
            AddSignatureJson(node, ref signature);
            AddSignatureActions(node.Id, ref signature);
        }
        return signature.text.ToString();
    }

    /// <summary>The parts a sheet's signature is built from.</summary>
    private struct SignatureBuilder
    {
        public StringBuilder text;
        public Template template;
        public IReadOnlyList<ActionDefinition> globalActions;
    }

    /// <summary>A write the sheet made itself: the control that made it already shows it, so the
    /// redraw it would echo back is not drawn.</summary>
    private void Quietly(Action write)
    {
        var was = _quiet;
        _quiet = true;
        try { write(); }
        finally { _quiet = was; }
    }

    /// <summary>A write from a box being typed in: quiet, and the sheet's signature taken again, so
    /// no later redraw takes the typing for a change made elsewhere and rebuilds the box under the
    /// caret.</summary>
    private void EndsTheEcho(Action write)
    {
        Quietly(write);
        if (_model is { } model) _signature = Signature(model);
    }

    /// <summary>Puts a new sheet in the panel, headed by <paramref name="header"/>; its sections
    /// are added to what this returns.</summary>
    private StackPanel Present(InspectorHeader header)
    {
        var sections = new StackPanel { Padding = new Thickness(16, 16, 16, 24) };
        sections.Children.Add(header);
        Sheet.Content = sections;
        return sections;
    }

    /// <summary>A sheet's header. An action's is made once per attachment and kept while it is
    /// shown; a row's is made each time.</summary>
    private InspectorHeader Header(string glyph, string tint, string title, string kind, object? subtitle)
    {
        var attachment = _model?.SelectedAction;
        var kept = attachment is not null && attachment == _headerNode && _header is not null;
        var header = kept ? _header! : new InspectorHeader();
        // A kept header leaves the sheet it was in before it joins the new one.
        (header.Parent as Panel)?.Children.Remove(header);
        if (!kept) Themed.Bind(header, InspectorHeader.TintProperty, tint);
        _header = attachment is null ? null : header;
        _headerNode = attachment;
        header.Glyph = glyph;
        header.Title = title;
        header.TitleLabel = kind;
        header.Subtitle = subtitle;
        return header;
    }

    /// <summary>A row's header: its kind and name, where it sits, and its name to rename.</summary>
    private InspectorHeader NodeHeader(StructureModel model, TemplateNode node)
    {
        var location = NodeLocation.For(node, model.Nodes);
        var header = Header(NodeKind.Glyph(node), NodeKind.TintKey(node), node.Name, NodeKind.Name(node),
            location.Parent is { } parent ? location.Lead + " " + parent.Name : location.Lead);
        header.IsRenamable = true;
        var id = node.Id;
        header.Renamed += (_, name) => Rename(id, model, name);
        return header;
    }

    /// <summary>One of the tiles an inline action's type is chosen from.</summary>
    private static PanelRowButton Feature(string name, string glyph, string detail, bool selected)
    {
        var face = new StackPanel
        {
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children =
            {
                PanelParts.Glyph(glyph, 16, selected ? "PrefabAccentBrush" : "PrefabTextSecondaryBrush", 20),
                PanelParts.Text(name, PrefabFont.CalloutStrong, "PrefabTextPrimaryBrush"),
            },
        };
        var tile = PanelParts.Row(face, name, detail, filled: true, height: 64);
        tile.HorizontalAlignment = HorizontalAlignment.Stretch;
        tile.IsChosen = selected;
        tile.IsOn = selected;
        return tile;
    }

    /// <summary>The app an Open App action opens what was created in, and the way to choose it.</summary>
    private FrameworkElement OpenInAppEditor(StructureModel model, NodeAction attachment, ActionType.OpenInAppAction open)
    {
        var chosen = open.AppName.Length > 0;
        var name = PanelParts.Text(chosen ? open.AppName : "No app chosen", PrefabFont.BodyStrong,
            chosen ? "PrefabTextPrimaryBrush" : "PrefabTextTertiaryBrush");
        if (open.BundleIdentifier.Length > 0) ToolTipService.SetToolTip(name, open.BundleIdentifier);
        var choose = PanelParts.Button(chosen ? "Change…" : "Choose…", "", PrefabButtonRole.Secondary, PrefabButtonSize.Small);
        choose.Click += async (_, _) =>
        {
            // A cancelled picker changes nothing.
            if (await PickFileAsync() is not { } path) return;
            attachment.ActionType = open with { BundleIdentifier = path, AppName = Path.GetFileNameWithoutExtension(path) };
            model.Touch();
        };
        var line = new Grid { ColumnSpacing = 8 };
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        line.Children.Add(name);
        Grid.SetColumn(choose, 1);
        line.Children.Add(choose);
        return PanelParts.LabelledRow("App", 52, line);
    }

    /// <summary>What a Reveal action does; it has nothing to set.</summary>
    private static TextBlock RevealNote() => PanelParts.Text(
        "Shows what was created in Explorer once it has been created.", PrefabFont.Callout, "PrefabTextSecondaryBrush", wraps: true);

    /// <summary>A file rule has no editor here: what it does, and where it is set up.</summary>
    private static TextBlock FileRuleNote(ActionType type) => PanelParts.Text(
        NodeActions.Describe(type) + ". A rule for files that arrive in a watched folder; it is set up on the Automation tab.",
        PrefabFont.Callout, "PrefabTextSecondaryBrush", wraps: true);

    /// <summary>A template this one can embed without a loop, chosen to be what the row builds.</summary>
    private MenuFlyout TemplateMenu(StructureModel model, Guid nodeId)
    {
        var menu = new MenuFlyout();
        // Filled as it opens, from the library as it is then.
        menu.Opening += (_, _) =>
        {
            menu.Items.Clear();
            var offered = (_library?.Invoke() ?? [])
                .Where(candidate => _provider is not null && !TemplateTree.WouldCreateCycle(candidate.Id, model.Template.Id, _provider))
                .OrderBy(candidate => candidate.Name, StringComparer.CurrentCultureIgnoreCase);
            foreach (var template in offered)
            {
                var item = new MenuFlyoutItem { Text = template.Name };
                var chosen = template.Id;
                item.Click += (_, _) =>
                {
                    if (TemplateTree.Find(nodeId, model.Nodes) is not { } node) return;
                    var copy = node.ShallowCopy();
                    copy.ReferencedTemplateId = chosen;
                    model.Replace(copy);
                };
                menu.Items.Add(item);
            }
            if (menu.Items.Count == 0) menu.Items.Add(new MenuFlyoutItem { Text = "No other template can be embedded here", IsEnabled = false });
        };
        return menu;
    }

    /// <summary>Whether a tag's name is filled in when the folder is created: any brace counts.</summary>
    private static bool IsFilledIn(FolderTag tag) => tag.Name.Contains('{');

    /// <summary>Writes a text file's content, as one undo step.</summary>
    private void SaveText(StructureModel model, Guid nodeId, string text)
    {
        if (TemplateTree.Find(nodeId, model.Nodes) is not { } node) return;
        var saved = node.ShallowCopy();
        saved.FileContent = text;
        model.Replace(saved);
    }
}
