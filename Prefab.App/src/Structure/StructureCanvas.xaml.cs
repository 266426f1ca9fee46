/*
 * Hosts the structure canvas. It holds the model being shown, mirrors its rows as positioned cards
 * and connector lines, and keeps a zoom scale and pan offsets that are saved back onto the
 * template. Show swaps models, Draw rebuilds rows and layout whenever the model changes, and Place
 * turns the offsets into the pan transform. Fitting and keeping content in view wait until the
 * control has a real size: Show sets _opening, and placement happens on the first PlaceIfOpening
 * call that sees a non-zero size. Position changes are debounced through a timer and flushed by
 * Finish.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

#pragma warning disable 0109

namespace Prefab.App.Structure;

public sealed partial class StructureCanvas : UserControl
{
    /// <summary>
    /// One card per visible row id, reused across redraws.
    /// </summary>
    private readonly Dictionary<Guid, NodeRowView> _views = new();
    private readonly TranslateTransform _pan = new();
    /// <summary>
    /// Debounces position saves; each QueueSave restarts the 400 ms wait.
    /// </summary>
    private readonly DispatcherTimer _saveTimer = new() { Interval = TimeSpan.FromMilliseconds(400) };
    private readonly List<RadioMenuFlyoutItem> _orderItems = new();
    private StructureModel? _model;
    private Prefab.Core.Services.IAssetStore? _assets;
    private Func<Guid, Template>? _provider;
    private Func<IReadOnlyList<Template>>? _library;

    /// <summary>
    /// The visible rows in display order; _layout.Rows shares their indexes.
    /// </summary>
    private IReadOnlyList<FlatNode> _rows = Array.Empty<FlatNode>();
    private CanvasLayout _layout = CanvasLayout.Build(Array.Empty<FlatNode>(), 1);
    private double _scale = 1;
    private double _offsetX;
    private double _offsetY;
    private double _contentWidth;
    private double _contentHeight;
    /// <summary>
    /// Set by Show and cleared once the first placement has run with a real size.
    /// </summary>
    private bool _opening;

    /// <summary>
    /// These are the current keyboard row and the row whose rename box is open. Draw drops either
    /// one when its row disappears.
    /// </summary>
    private Guid? _current;
    private Guid? _renaming;

    private TreeOrder _order;
    private bool _syncingFind;
    private bool _findBarShown;
    private ToolbarFit _fit = ToolbarFit.Full;

    // Embedding never moves a node; it points at another template. That is safe, so long as no choice
    // can loop back on itself.
    private bool _canEmbed;
    /// <summary>
    /// Ids a dragged node may not be dropped on, set for the length of one drag.
    /// </summary>
    private HashSet<Guid> _cannotTake = new();

    private bool _pressed;
    private bool _panning;
    private Point _pressedAt;
    private double _panFromX;
    private double _panFromY;

    /// <summary>
    /// The template captured when a save was queued, so the timer writes to that template.
    /// </summary>
    private Template? _saveFor;

    public StructureCanvas()
    {
        InitializeComponent();
        Ground.Owner = this;
        Tree.RenderTransform = _pan;
        KeyDown += OnKeyDown;
        // Cards and lines take their theme during Draw, so a theme change redraws.
        ActualThemeChanged += (_, _) => Draw();
        // A template shown before the control loaded is placed once it loads.
        Loaded += (_, _) => PlaceIfOpening();
        _saveTimer.Tick += (_, _) => SavePosition();

        // One zoom menu item per preset scale.
        foreach (var scale in CanvasMetrics.ScaleLevels)
        {
            var item = new MenuFlyoutItem { Text = Percent(scale) };
            item.Click += (_, _) => SetZoom(scale);
            ZoomMenu.Items.Add(item);
        }

        foreach (var order in TreeOrders.All)
        {
            // Radio items, in TreeOrders.All order, set the order and push it to any model being
            // shown.
            var item = new RadioMenuFlyoutItem { Text = TreeOrders.Title(order), GroupName = "CanvasOrder", IsChecked = order == _order };
            item.Click += (_, _) =>
            {
                _order = order;
                if (_model != null) _model.Order = order;
            };
            _orderItems.Add(item);
            ViewMenu.Items.Add(item);
        }

        ShowZoom();
    }

    internal CanvasSurface Surface => Ground;
    internal Guid? DraggedNode { get; private set; }
    internal Guid? DraggedPill { get; set; }

    public event EventHandler<Template>? Edited;
    public event EventHandler<Guid>? AddActionRequested;

    // Zoom, the actions on the selected card, and whether there is anything to paste.
    public event EventHandler? CommandsChanged;

    /// <summary>
    /// Supplies the asset store for imports and the template lookups that embedding uses; without
    /// them, imports and embedding do nothing.
    /// </summary>
    public void Use(Prefab.Core.Services.IAssetStore assets, Func<Guid, Template> provider, Func<IReadOnlyList<Template>> library)
    {
        _assets = assets;
        _provider = provider;
        _library = library;
    }

    /// <summary>
    /// Settles the open rename and writes the position at once instead of waiting for the timer.
    /// </summary>
    public void Finish()
    {
        if (_model != null && _renaming is { } name && _views.TryGetValue(name, out var card))
        {
            var pending = card.PendingName;
            _renaming = null;
            // A non-blank typed name is applied only when the template has no StarterTemplateId.
            if (pending != null && _model.Template.StarterTemplateId == null && pending.Trim().Length > 0) _model.Rename(name, pending);
        }

        _renaming = null;
        SavePosition();
    }

    public void Show(StructureModel model)
    {
        // Flushes the previous template's rename and position before switching.
        Finish();
        // Detaches from the previous model so its changes no longer redraw this canvas.
        if (_model != null) _model.Changed -= OnModelChanged;

        _model = model;
        _model.Changed += OnModelChanged;
        _model.Order = _order;
        _model.Search = FindInline.Text;

        var template = model.Template;
        // A saved scale is clamped; missing values fall back to a scale of 1 and zero offsets.
        _scale = CanvasLayout.Clamp(template.CanvasScale ?? 1);
        _offsetX = template.CanvasOffsetX ?? 0;
        _offsetY = template.CanvasOffsetY ?? 0;
        _current = null;
        _renaming = null;
        _opening = true;

        // The cards belong to the previous model's ids, so all of them are dropped before Draw
        // builds new ones.
        foreach (var view in _views.Values) Cards.Children.Remove(view);
        _views.Clear();

        _canEmbed = Embeddable().Count > 0;
        Draw();
        ShowZoom();
        PlaceIfOpening();
    }

    private void OnModelChanged(object? sender, EventArgs args) => Draw();

    private void PlaceIfOpening()
    {
        if (!_opening || _model is null) return;
        if (Root.ActualWidth <= 0 || Root.ActualHeight <= 0) return;
        _opening = false;

        var saved = _model.Template;
        // A fully saved position is restored and only nudged into view; if any value is missing,
        // the content gets a fresh fit.
        if (saved.CanvasScale is not null && saved.CanvasOffsetX is not null && saved.CanvasOffsetY is not null) KeepInView(true);
        else Fit();
    }

    // Layout, then cards, then the connectors from the finished layout, then placement.
    private void Draw()
    {
        if (_model is null) return;
        _rows = _model.Rows();
        _layout = CanvasLayout.Build(_rows, _scale);

        // Clears the current and rename ids whose rows are gone, then removes the cards for those
        // rows.
        var ids = _rows.Select(row => row.Id).ToHashSet();
        if (_current is { } current && !ids.Contains(current)) _current = null;
        if (_renaming is { } renaming && !ids.Contains(renaming)) _renaming = null;

        foreach (var id in _views.Keys.Where(id => !ids.Contains(id)).ToList())
        {
            Cards.Children.Remove(_views[id]);
            _views.Remove(id);
        }

        // Exactly one row is marked focusable: the current row, else the first selected row, else
        // the first row.
        var focusable = _current ?? _rows.FirstOrDefault(row => _model.Selection.Contains(row.Id))?.Id ?? _rows.FirstOrDefault()?.Id;
        var theme = ActualTheme.ToString();
        var width = 0.0;

        for (var index = 0; index < _rows.Count; index++)
        {
            var node = _rows[index];
            var place = _layout.Rows[index];
            if (!_views.TryGetValue(node.Id, out var view))
            {
                view = new NodeRowView(this, node);
                _views[node.Id] = view;
                Cards.Children.Add(view);
            }

            view.Show(node, _scale, _model.Selection.Contains(node.Id), node.Id == focusable, node.Id == _renaming, _model.SelectedAction, theme);
            Canvas.SetLeft(view, place.SlotLeft);
            Canvas.SetTop(view, place.Top);
            view.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The content width is the furthest right edge of any measured card.
            width = Math.Max(width, place.SlotLeft + view.DesiredSize.Width);
        }

        DrawOrigin();
        DrawLines();
        Origin.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // The origin label may be wider than the cards.
        _contentWidth = Math.Max(width, Origin.DesiredSize.Width);
        _contentHeight = _layout.Height;

        var empty = _model.Nodes.Count == 0;
        Empty.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        Tree.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
        // The ground takes tabs only when there are no cards.
        Ground.IsTabStop = _rows.Count == 0;

        Place();
        ShowToolbar();
        CommandsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Scales a size given at 100 percent.
    /// </summary>
    private double S(double size) => size * _scale;

    private void DrawOrigin()
    {
        Origin.Height = S(CanvasMetrics.OriginHeight);
        Origin.Spacing = S(5);
        OriginPin.FontSize = S(11);
        OriginText.FontSize = S(11);
    }

    private void DrawLines()
    {
        Lines.Children.Clear();
        Microsoft.UI.Xaml.Media.Brush brush = Themed.Brush(Lines, "PrefabCanvasLineBrush");
        foreach (var segment in _layout.Lines)
            Lines.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
            {
                X1 = segment.X1,
                Y1 = segment.Y1,
                X2 = segment.X2,
                Y2 = segment.Y2,
                StrokeThickness = 1,
                Stroke = brush,
            });
    }

    private void Place()
    {
        // Offsets are stored without padding; the scaled padding is added only here.
        _pan.X = _offsetX + S(CanvasMetrics.Padding);
        _pan.Y = _offsetY + S(CanvasMetrics.Padding);
        Ruling.Show(_scale, _offsetX, _offsetY);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs args)
    {
        Sheet.Width = args.NewSize.Width;
        Sheet.Height = args.NewSize.Height;
        // Clips to the control's bounds so panned content is not drawn outside it.
        Root.Clip = new RectangleGeometry { Rect = new Rect(0, 0, args.NewSize.Width, args.NewSize.Height) };
        FitToolbar();

        // Before the first placement, a resize may be what gives the control its size. After it,
        // the content is kept in view.
        if (_opening) PlaceIfOpening();
        else KeepInView();
    }

    internal IEnumerable<NodeCard> SelectedCards() => _views.Values.Where(view => view.Card.IsSelected).Select(view => view.Card);

    public bool CanZoomIn => _model != null && _scale < CanvasMetrics.MaximumScale;
    public bool CanZoomOut => _model != null && _scale > CanvasMetrics.MinimumScale;

    public void ZoomIn() => SetZoom(_scale + CanvasMetrics.ScaleStep);
    public void ZoomOut() => SetZoom(_scale - CanvasMetrics.ScaleStep);
    public void ZoomToActualSize() => SetZoom(1);

    public void ZoomToFit()
    {
        Fit();
        QueueSave();
    }

    /// <summary>
    /// For example, 1.25 becomes “125%”, formatted the same way in every culture.
    /// </summary>
    private static string Percent(double scale) => Math.Round(scale * 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";

    private void SetZoom(double scale, bool save = true)
    {
        var target = CanvasLayout.Clamp(scale);
        // Changes smaller than .0001, and calls without a model, are ignored. Otherwise the whole
        // layout is rebuilt at the new scale.
        if (Math.Abs(target - _scale) < .0001 || _model is null) return;
        _scale = target;
        Draw();
        ShowZoom();
        if (save) QueueSave();
    }

    private void ShowZoom()
    {
        var label = Percent(_scale);
        ZoomLevelButton.Content = label;
        AutomationProperties.SetName(ZoomLevelButton, "Zoom level, " + label);
        ZoomOutButton.IsEnabled = _scale > CanvasMetrics.MinimumScale;
        ZoomInButton.IsEnabled = _scale < CanvasMetrics.MaximumScale;
        ToolTipService.SetToolTip(ZoomOutButton, "Zoom Out (Ctrl+-)");
        ToolTipService.SetToolTip(ZoomInButton, "Zoom In (Ctrl++)");
        CommandsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Fit()
    {
        if (_model is null || Root.ActualWidth <= 0 || Root.ActualHeight <= 0) return;
        // With no rows, fitting means returning to 100 percent at the origin.
        if (_rows.Count == 0)
        {
            _scale = 1;
            _offsetX = 0;
            _offsetY = 0;
            Draw();
            ShowZoom();
            return;
        }

        // The content size was measured at the current scale, so FitScale is given both to work
        // out the new scale. Draw runs only when the scale really changes.
        var fitted = CanvasLayout.FitScale(_contentWidth, _contentHeight, _scale, Root.ActualWidth, Root.ActualHeight);
        if (Math.Abs(fitted - _scale) > .0001)
        {
            _scale = fitted;
            Draw();
        }

        (_offsetX, _offsetY) = CanvasLayout.CentreOffset(_contentWidth, _contentHeight, _scale, Root.ActualWidth, Root.ActualHeight);
        Place();
        ShowZoom();
    }

    private void KeepInView(bool mayZoom = false)
    {
        // There is nothing to keep in view without rows or a size.
        if (_model is null || _rows.Count == 0 || Root.ActualWidth <= 0 || Root.ActualHeight <= 0) return;
        // Given the content's on-screen origin, padding included, the answer asks for a full fit,
        // asks for nothing, or gives a shift to add.
        var judged = CanvasLayout.KeepInView(_offsetX + S(CanvasMetrics.Padding), _offsetY + S(CanvasMetrics.Padding), _contentWidth, _contentHeight,
            Root.ActualWidth, Root.ActualHeight, mayZoom);
        if (judged.Fit)
        {
            Fit();
            return;
        }
        if (judged.IsNothing) return;
        _offsetX += judged.Dx;
        _offsetY += judged.Dy;
        Place();
    }

    private void QueueSave()
    {
        if (_model is null) return;
        // The template is captured now, so the save goes to this template even if another is shown
        // before the timer fires.
        _saveFor = _model.Template;
        _saveTimer.Stop();
        _saveTimer.Start();
    }

    private void SavePosition()
    {
        // Stopping the timer here means a flushed save does not run a second time.
        _saveTimer.Stop();
        var target = _saveFor;
        if (target is null) return;
        _saveFor = null;
        target.CanvasScale = _scale;
        target.CanvasOffsetX = _offsetX;
        target.CanvasOffsetY = _offsetY;
        // Listeners get the template whose canvas values were just written.
        Edited?.Invoke(this, target);
    }

    private void OnZoomIn(object sender, RoutedEventArgs args) => ZoomIn();
    private void OnZoomOut(object sender, RoutedEventArgs args) => ZoomOut();
    private void OnActualSize(object sender, RoutedEventArgs args) => ZoomToActualSize();
    private void OnZoomToFit(object sender, RoutedEventArgs args) => ZoomToFit();
}
