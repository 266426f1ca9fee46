/*
 * Builds and keeps one outline row on the structure canvas: a disclosure slot, a card, and an
 * optional strip of action pills. Show is the entry point on every render. It rebuilds the visuals
 * only when a signature made of the row, scale, rename state and theme changes; otherwise it only
 * repaints selection, hover, focus and pill state through ShowLook and ShowPills. Gestures such as
 * taps, double taps, menu items, node and pill drags and rename keys are passed to the owning
 * StructureCanvas by node or action id, and are not applied to the model here. Build fills the
 * fields that the repaint methods read (_stroke, _tint, _add, _bolt, _pills and others), so those
 * methods do nothing until a first Build has run.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Controls.Primitives;
using Prefab.Core.Models;
using Prefab.App.DesignSystem;
using System.Globalization;
using Windows.System;
using Colors = Microsoft.UI.Colors;

namespace Prefab.App.Structure;

/// <summary>One row of the outline: its card, and, beside it when the node shows them, the actions
/// taken on it. Redrawn whole on every render because every row, every alias of it, and every
/// pill has to agree.</summary>
internal sealed class NodeRowView : StackPanel
{
    /// <summary>
    /// The owner that every command from this row goes to.
    /// </summary>
    private readonly StructureCanvas _canvas;
    /// <summary>
    /// The two hosts stay in the row for its whole life, and each Build only swaps their Child, so
    /// the row keeps its three children in a fixed order.
    /// </summary>
    private readonly Border _disclosureHost = new() { VerticalAlignment = VerticalAlignment.Center };
    private readonly Border _pillHost       = new() { VerticalAlignment = VerticalAlignment.Center };

    /// <summary>
    /// Per-action visuals keyed by action id. Pill adds an entry for each chip it builds, and Build
    /// clears the map first. PaintPill and ShowPills then restyle the chips from these references
    /// without rebuilding them.
    /// </summary>
    private readonly Dictionary<Guid, (PressableControl Chip, Microsoft.UI.Xaml.Shapes.Rectangle Border, Border Tint, Border Bar)>
        _pills = new();

    /// <summary>
    /// The latest row snapshot. Show reads the previous snapshot's expanded state before replacing
    /// it.
    /// </summary>
    private FlatNode _row;
    private double _scale = 1;
    /// <summary>
    /// The signature of the last build. The joined signature always contains separators, so it
    /// never equals this starting value and the first Show always builds.
    /// </summary>
    private string _built = string.Empty;
    /// <summary>
    /// _selected and _current change on every Show. _renaming and _committing are reset only on a
    /// rebuild. _hovered follows pointer enter and exit. _pointerDown and _renameOnRelease carry a
    /// double tap across to the pointer's release.
    /// </summary>
    private bool _selected, _current, _hovered, _renaming, _committing, _pointerDown, _renameOnRelease;
    /// <summary>
    /// The drag feedback on the card right now. Change it only through ShowDrop so the look is
    /// repainted.
    /// </summary>
    private DropLook _drop = DropLook.None;
    /// <summary>
    /// The action the canvas has chosen, compared against each chip's id in PaintPill.
    /// </summary>
    private Guid? _chosenAction;
    /// <summary>
    /// These point into the latest build. Each stays null until a build creates its element, and a
    /// build that does not create it leaves it null.
    /// </summary>
    private Rectangle? _stroke;
    private Border? _tint;
    private Border? _dropFill, _dropLine;
    /// <summary>
    /// Set only when the row is a folder, because only folders get the add-inside button.
    /// </summary>
    private UIElement? _add;
    /// <summary>
    /// _bolt exists only when the row has actions, and _addAction only when the pill strip is
    /// built.
    /// </summary>
    private Button? _bolt, _addAction;
    /// <summary>
    /// Set only while a rename box is built.
    /// </summary>
    private TextBox? _nameBox;

    /// <summary>
    /// The card is created once and kept, and Build only replaces its content. So the handlers
    /// attached here, and focus on the card itself, survive every rebuild.
    /// </summary>
    public NodeRowView(StructureCanvas canvas, FlatNode row)
    {
        _canvas = canvas;
        _row    = row;
        Orientation = Orientation.Horizontal;

        Card = new NodeCard(canvas);
        Children.Add(_disclosureHost);
        Children.Add(Card);
        Children.Add(_pillHost);

        // A tap on a button or the name box on the card belongs to that control alone.
        Card.Tapped += OnCardTapped;
        Card.DoubleTapped += OnCardDoubleTapped;
        // Registered with handledEventsToo so the press is still seen when something inside the
        // card has already handled it.
        Card.AddHandler(PointerPressedEvent, new PointerEventHandler((_, _) => _pointerDown = true), true);
        // Same for the release, so a rename deferred by a double tap still starts when a child
        // control handles the release.
        Card.AddHandler(PointerReleasedEvent, new PointerEventHandler(OnCardReleased), true);
        // A cancelled press or lost capture drops any deferred rename, so a later release cannot
        // start one.
        Card.PointerCanceled += (_, _) => ForgetPress();
        Card.PointerCaptureLost += (_, _) => ForgetPress();
        Card.PointerEntered += (_, _) => Hover(true);
        Card.PointerExited += (_, _) => Hover(false);
        // A cancelled pointer also clears the hover state.
        Card.PointerCanceled += (_, _) => Hover(false);
        // Tells the canvas which node has the keyboard whenever the card takes focus.
        Card.GotFocus += (_, _) => _canvas.CardTookFocus(_row.Id);

        // The card is both a drag source and a drop target. Leaving it clears any drop feedback.
        Card.CanDrag = true;
        Card.AllowDrop = true;
        Card.DragStarting += OnDragStarting;
        // When a drag that started on this card ends, the canvas is told so it can clear its
        // dragged node.
        Card.DropCompleted += (_, _) => _canvas.NodeDragEnded();
        Card.DragOver += OnDragOver;
        Card.DragLeave += (_, _) => ShowDrop(DropLook.None);
        Card.Drop += OnDrop;
    }

    /// <summary>
    /// Exposed so the canvas can focus the card or read it. It is the same instance across
    /// rebuilds.
    /// </summary>
    public NodeCard Card { get; }

    /// <summary>
    /// Follows the latest row passed to Show.
    /// </summary>
    public Guid Id => _row.Id;

    /// <summary>The name box while it is open, or <c>null</c>.</summary>
    public TextBox? NameBox => _nameBox;

    /// <summary>What the name box holds while it is open and not yet committed, or <c>null</c>.</summary>
    public string? PendingName => _renaming && !_committing ? _nameBox?.Text : null;

    /// <summary>
    /// Called on every render. If only selection or the chosen action changed, the signature
    /// matches and nothing is rebuilt. If the scale goes from 1 to 1.25, the signature differs and
    /// the whole row is rebuilt at the new size. After that, selection, tab stop, expansion
    /// announcement, card look and pills are always refreshed.
    /// </summary>
    public void Show(
        FlatNode row, double scale, bool selected, bool current, bool renaming,
        Guid? chosenAction, string theme)
    {
        // Read before _row is replaced, so the expansion change can be detected below.
        bool expanded = _row.IsExpanded;
        _row          = row;
        Card.Row      = row;

        // Everything that changes the built visuals goes into this key. Selection and hover are
        // left out because ShowLook repaints them in place.
        string painted = string.Join('|', row.Signature, scale, renaming, theme);
        if (painted != _built)
        {
            _built     = painted;
            _scale     = scale;
            _renaming  = renaming;
            // A new build gets a new name box that has not committed anything yet.
            _committing = false;
            // Losing the keyboard to a rebuild silently drops every shortcut near the card.
            bool heldKeys = HoldsKeyboard() && !ReferenceEquals(FocusManager.GetFocusedElement(XamlRoot), Card);
            Build();
            // Skipped while renaming, because the new name box takes focus itself when it loads.
            if (heldKeys && !renaming) Card.Focus(FocusState.Programmatic);
        }

        _selected     = selected;
        _current      = current;
        _chosenAction = chosenAction;
        Card.ShowSelected(selected);
        // The card is a tab stop only while this row is current.
        Card.IsTabStop = current;

        // Both ways: the disclosure glyph already says visibly, but a screen reader announces
        // the change only from a property it is watching.
        if (row.HasDisclosure && expanded != row.IsExpanded)
            Card.AnnounceExpanded(row.IsExpanded);

        // Repainted after every Show, whether or not a rebuild happened, so the flags just set
        // take effect.
        ShowLook();
        ShowPills();
    }

    /// <summary>
    /// Scales a design size by the row's scale; at scale 1.5, a size of 8 becomes 12.
    /// </summary>
    private double S(double size) => size * _scale;

    /// <summary>
    /// Rebuilds every visual of the row from _row and _scale. References to the old visuals are
    /// cleared first, so nothing repaints elements that are no longer in the tree.
    /// </summary>
    private void Build()
    {
        // Cleared before PillStrip runs, because each Pill call adds its own entry.
        _pills.Clear();
        _bolt = null;
        _addAction = null;
        _nameBox   = null;

        // The row is exactly as tall as its card.
        Height = S(CanvasMetrics.CardHeight);

        _disclosureHost.Child = Disclosure();

        Card.Width = S(_row.CardWidth);
        Card.Height = S(CanvasMetrics.CardHeight);
        Card.CornerRadius = new CornerRadius(S(CanvasMetrics.CardRadius));
        Card.Content = CardFace();
        Card.ContextFlyout = ContextMenu();

        // A null child removes any strip from the last build when the pills are hidden or there
        // are none.
        _pillHost.Child = _row.PillsShown && _row.Pills.Count > 0 ? PillStrip() : null;
    }

    /// <summary>
    /// Returns true when the focused element is this row or lies anywhere inside it.
    /// </summary>
    private bool HoldsKeyboard()
    {
        // A row that is not yet in a tree has no XamlRoot and cannot hold focus.
        if (XamlRoot is null) return false;
        // Along the visual tree, so focus anywhere inside this row counts.
        for (DependencyObject? node = FocusManager.GetFocusedElement(XamlRoot) as DependencyObject;
             node is not null;
             node = VisualTreeHelper.GetParent(node))
        {
            if (ReferenceEquals(node, this)) return true;
        }
        return false;
    }

    // ----------------------------------------------------------------- the disclosure

    private FrameworkElement Disclosure()
    {
        // The dot and the button share one slot size, so cards line up whether or not a row has a
        // disclosure.
        double size = S(CanvasMetrics.DisclosureSlot);

        // A file has no children, and a dot stops the eye asking.
        if (!_row.HasDisclosure)
        {
            var dot = new Microsoft.UI.Xaml.Shapes.Ellipse
            {
                Width = S(CanvasMetrics.DotSize), Height = S(CanvasMetrics.DotSize),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            };
            Themed.Bind(dot, Microsoft.UI.Xaml.Shapes.Shape.FillProperty, "PrefabTextPlaceholderBrush");
            // The dot is centred in a box the size of the slot so it takes the same width as the
            // button.
            var dotBox = new Grid { Width = size, Height = size, VerticalAlignment = VerticalAlignment.Center, Children = { dot } };
            // Raw keeps the decorative dot out of what screen readers announce.
            AutomationProperties.SetAccessibilityView(dotBox, AccessibilityView.Raw);
            return dotBox;
        }

        var glyph = new FontIcon
        {
            Glyph      = _row.IsExpanded ? "\uE70D" : "\uE76C",
            FontSize   = S(CanvasMetrics.ChevronSize), FontWeight = FontWeights.SemiBold,
        };
        Themed.Bind(glyph, IconElement.ForegroundProperty, "PrefabTextSecondaryBrush");
        // The spoken form of the name is used in the button's automation name.
        var spoken = PlaceholderHighlight.Spoken(_row.Node.Name);
        var button = QuietButton(glyph, size, S(CanvasMetrics.SmallRadius));
        AutomationProperties.SetName(button, _row.IsExpanded ? "Collapse " + spoken : "Expand " + spoken);
        ToolTipService.SetToolTip(button,
            _row.IsExpanded ? "Collapse (Alt+click closes everything inside)"
                            : "Expand (Alt+click opens everything inside)");
        // Kept out of the tab order so tabbing does not stop on it.
        button.IsTabStop = false;
        // The Alt key state is read at click time and passed as the second argument, which the
        // tooltip describes as acting on everything inside.
        button.Click += (_, _) => _canvas.ToggleFolder(_row.Id, StructureCanvas.IsDown(VirtualKey.Menu));
        return button;
    }

    // ---------------------------------------------------------------- the card itself

    private Button QuietButton(UIElement content, double size, double radius, string? restKey = null)
    {
        // One transparent brush serves every rest state of this button.
        var clear = new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.Transparent);
        var face = new Border { Width = size, Height = size, CornerRadius = new CornerRadius(radius), Child = content };
        void Settle(string? key)
            => face.Background = key is null ? clear : Themed.Brush(face, key);
        Settle(restKey);

        var button = new Button();
        button.Style = CanvasStyles.Button;
        button.Content = face;
        button.PointerEntered += (_, _) => Settle("PrefabFillControlHoverBrush");
        button.PointerExited += (_, _) => Settle(restKey);
        button.PointerCanceled += (_, _) => Settle(restKey);
        // When the button loads it goes back to its rest fill, so it starts without the hover
        // fill.
        button.Loaded += (_, _) => Settle(restKey);
        return button;
    }

    /// <summary>The card's own surface: a shadow, the body, then the selection shown twice over:
    /// a weak accent wash and a strong stroke, so the selection stays visible without relying
    /// on colour.</summary>
    private Grid CardFace()
    {
        // The layers below are stacked in child order, so later ones draw on top: the stroke and
        // drop visuals sit over the content.
        var corner = new CornerRadius(S(CanvasMetrics.CardRadius));

        // Same size as the body but moved down one unit by the top and bottom margins, so it shows
        // only along the bottom edge.
        var shadow = new Border { CornerRadius = corner, Margin = new Thickness(0, 1, 0, -1) };
        Themed.Bind(shadow, Border.BackgroundProperty, "PrefabCanvasCardShadowBrush");

        var body = new Border { CornerRadius = corner };
        Themed.Bind(body, Border.BackgroundProperty, "PrefabSurfaceRaisedBrush");

        _tint = new Border { CornerRadius = corner, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed };
        Themed.Bind(_tint, Border.BackgroundProperty, "PrefabCanvasCardSelectedBrush");

        // The stroke's brush, thickness and dashes are left unset here because ShowLook sets them
        // for each state.
        _stroke = new Microsoft.UI.Xaml.Shapes.Rectangle { RadiusX = S(CanvasMetrics.CardRadius), RadiusY = S(CanvasMetrics.CardRadius), IsHitTestVisible = false };

        // A drop either fills the card (inside it) or rules a line under it (beside it).
        _dropFill = new Border { CornerRadius = corner, IsHitTestVisible = false, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed };
        // The line is at least 1.5 thick; at scale 0.8 it would be 1.2, so Max raises it to 1.5.
        // The negative bottom margin pushes it 4 scaled units below the card's edge.
        _dropLine = new Border
        {
            Height = Math.Max(1.5, S(1.5)), CornerRadius = new CornerRadius(S(1)),
            Margin = new Thickness(S(8), 0, S(8), -S(4)),
            VerticalAlignment = VerticalAlignment.Bottom, IsHitTestVisible = false,
            Visibility = Microsoft.UI.Xaml.Visibility.Collapsed,
        };
        Themed.Bind(_dropLine, Border.BackgroundProperty, "PrefabAccentBrush");

        // Order matters: shadow, body, selection wash, content, stroke, then drop fill and line on
        // top.
        return new Grid { Children =
        {
            shadow, body, _tint, CardContent(), _stroke, _dropFill, _dropLine,
        }};
    }

    /// <summary>The icon, what it names, and whatever else the row has to say about it.
    /// Action count and add-inside live on the card because the count belongs with the thing
    /// it counts.</summary>
    private Grid CardContent()
    {
        // Each piece is added as one more grid column by the local Column function. Only the name
        // or the rename box gets a star column and takes the spare width; every other piece sizes
        // to itself.
        double gap = S(CanvasMetrics.CardGap);
        var content = new Grid { Padding = new Thickness(S(CanvasMetrics.CardLeading), 0, S(CanvasMetrics.CardTrailing), 0) };

        var icon = new FontIcon
        {
            Glyph = NodeKind.Glyph(_row.Node), FontSize = S(CanvasMetrics.GlyphSize), Width = S(CanvasMetrics.GlyphFrame),
        };
        Themed.Bind(icon, IconElement.ForegroundProperty, NodeKind.TintKey(_row.Node));
        // The kind of node, as a shape, so it does not rest on colour alone.
        Column(icon, first: true);

        // The tag dots appear only when the row has tags.
        if (_row.Tags.Count > 0) Column(TagDots());

        if (_renaming)
        {
            Column(RenameBox(), fills: true);
        }
        else
        {
            var name = new TextBlock
            {
                FontSize = S(CanvasMetrics.NameSize), FontWeight = FontWeights.Medium,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
            };
            Themed.Bind(name, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");
            // The name is captured once so the Loaded handler applies the same text that was
            // built.
            string text = _row.Node.Name;
            PlaceholderHighlight.Apply(name, text, strong: true);
            name.Loaded += (_, _) => PlaceholderHighlight.Apply(name, text, strong: true);
            Column(name, fills: true);
        }

        // A warning shows as an icon, with its text in the tooltip.
        if (_row.Warning is { } locatorCue)
        {
            var cue = new FontIcon { Glyph = "\uE7BA", FontSize = S(CanvasMetrics.WarningSize) };
            Themed.Bind(cue, IconElement.ForegroundProperty, "PrefabWarningBrush");
            ToolTipService.SetToolTip(cue, locatorCue);
            Column(cue);
        }

        // A small grey caption after the name; it carries no automation name of its own.
        if (_row.Caption is { } caption)
        {
            var cap = new TextBlock
            {
                Text = caption, FontSize = S(CanvasMetrics.CaptionSize),
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            Themed.Bind(cap, TextBlock.ForegroundProperty, "PrefabTextTertiaryBrush");
            Column(cap);
        }

        // Reset on every build, so a non-folder row leaves Hover nothing to show or hide.
        _add = null;
        if (_row.IsFolder)
        {
            var add = AddInsideButton();
            // Starts from the current hover state, so a rebuild under the pointer keeps the button
            // visible.
            add.Visibility = _hovered ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            _add = add;
            Column(add);
        }

        // The action badge appears only when the node has at least one action.
        if (_row.ActionCount > 0) Column(Bolt());

        return content;

        // Appends an Auto or Star column, puts the element in that new last column, and gives
        // every element except the first a left gap. The icon goes in column 0 with no margin, the
        // tag dots in column 1 after a gap, and so on.
        void Column(FrameworkElement element, bool fills = false, bool first = false)
        {
            content.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = fills
                    ? new GridLength(1, GridUnitType.Star)
                    : new GridLength(0, GridUnitType.Auto),
            });
            if (!first) element.Margin = new Thickness(gap, 0, 0, 0);
            element.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(element, content.ColumnDefinitions.Count - 1);
            content.Children.Add(element);
        }
    }

    /// <summary>Up to three tag dots; a tag with no colour is drawn as a ring.
    /// The tooltip names every tag.</summary>
    private StackPanel TagDots()
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = S(2) };
        foreach (var tag in _row.Tags.Take(3))
        {
            var dot = new Microsoft.UI.Xaml.Shapes.Ellipse { Width = S(CanvasMetrics.TagDotSize), Height = S(CanvasMetrics.TagDotSize) };
            // No colour has nothing to fill with, so it is drawn as an outline instead.
            if (tag.Color == FolderColor.None)
            {
                dot.StrokeThickness = 1;
                Themed.Bind(dot, Microsoft.UI.Xaml.Shapes.Shape.StrokeProperty, "PrefabTextTertiaryBrush");
            }
            else
            {
                dot.Fill = new SolidColorBrush(TagColour(tag.Color));
            }
            row.Children.Add(dot);
        }
        ToolTipService.SetToolTip(row, string.Join(", ", _row.Tags.Select(tag => tag.Name)));
        return row;
    }

    /// <summary>
    /// Maps each named folder colour to a fixed opaque colour. None and any unlisted value give
    /// transparent. The method is internal and static so it can be used outside a row.
    /// </summary>
    internal static Windows.UI.Color TagColour(FolderColor colour) => colour switch
    {
        FolderColor.Gray   => Windows.UI.Color.FromArgb(255, 0x99, 0x99, 0x99),
        FolderColor.Green  => Windows.UI.Color.FromArgb(255, 0x59, 0xC7, 0x59),
        FolderColor.Purple => Windows.UI.Color.FromArgb(255, 0xAD, 0x6B, 0xD6),
        FolderColor.Blue   => Windows.UI.Color.FromArgb(255, 0x40, 0x85, 0xF5),
        FolderColor.Yellow => Windows.UI.Color.FromArgb(255, 0xFC, 0xD1, 0x45),
        FolderColor.Red    => Windows.UI.Color.FromArgb(255, 0xF0, 0x59, 0x59),
        FolderColor.Orange => Windows.UI.Color.FromArgb(255, 0xF5, 0x94, 0x40),
        _                  => Microsoft.UI.Colors.Transparent,
    };

    /// <summary>A box where the name was, the same size as the name. Enter commits and gives
    /// the keyboard back; losing the keyboard commits a non-blank name.</summary>
    private TextBox RenameBox()
    {
        var box = new TextBox
        {
            Style = PaneFields.BareTextBoxStyle,
            Text = _row.Node.Name,
            FontSize = S(CanvasMetrics.NameSize), FontWeight = FontWeights.Medium,
            Padding = new Thickness(S(4), S(2), S(4), S(2)),
        };
        AutomationProperties.SetName(box, "Name");

        box.Loaded += (_, _) =>
        {
            box.Focus(FocusState.Programmatic);
            box.SelectAll();
        };
        // Escape sets _committing before cancelling, so the focus loss that follows when the box
        // closes neither commits nor cancels a second time.
        box.KeyDown += (_, args) =>
        {
            if (args.Key == VirtualKey.Enter)
            {
                args.Handled = true;
                Commit(box.Text, returnKeyboard: true);
            }
            else if (args.Key == VirtualKey.Escape)
            {
                args.Handled = true;
                _committing = true;
                _canvas.CancelRename(_row.Id, returnKeyboard: true);
            }
        };
        // Skipped once a commit or cancel has started, or when the row is no longer renaming. A
        // blank name cancels instead: "   " trims to length 0.
        box.LostFocus += (_, _) =>
        {
            if (_committing || !_renaming) return;
            if (box.Text.Trim().Length > 0) Commit(box.Text, returnKeyboard: false);
            else { _committing = true; _canvas.CancelRename(_row.Id, returnKeyboard: false); }
        };

        _nameBox = box;
        return box;
    }

    /// <summary>Commits once. Two writers ask at the same moment: Enter commits, and the closing
    /// box then loses the keyboard and would commit again.</summary>
    private void Commit(string text, bool returnKeyboard)
    {
        if (_committing) return;
        _committing = true;
        _canvas.CommitRename(_row.Id, text, returnKeyboard);
    }

    /// <summary>Shown on hover over a folder; its menu holds every kind of item that can be
    /// added inside.</summary>
    private Button AddInsideButton()
    {
        var glyph = new FontIcon
        {
            Glyph = "\uE710", FontSize = S(11),
            FontWeight = FontWeights.SemiBold,
        };
        Themed.Bind(glyph, IconElement.ForegroundProperty, "PrefabTextPrimaryBrush");
        var button = QuietButton(glyph, S(CanvasMetrics.AddSize), S(CanvasMetrics.SmallRadius), restKey: "PrefabFillControlBrush");
        var spoken = "Add Inside “" + _row.Node.Name + "”";
        AutomationProperties.SetName(button, spoken);
        ToolTipService.SetToolTip(button, spoken);
        button.IsTabStop = false;
        button.Flyout = new MenuFlyout { Placement = FlyoutPlacementMode.BottomEdgeAlignedLeft };
        // Flyout is typed as FlyoutBase, so the cast is needed to reach its Items.
        foreach (var item in AddItems()) ((MenuFlyout)button.Flyout).Items.Add(item);
        return button;
    }

    /// <summary>The items that add something inside this folder, shared by the add button and
    /// the context menu.</summary>
    private IEnumerable<MenuFlyoutItemBase> AddItems()
    {
        // The id is captured when the menu is built; the click does not read _row later.
        Guid id = _row.Id;
        yield return Item("New Folder", "\uE8F4", () => _canvas.AddInside(id, NodeType.Folder));
        yield return Item("New File", "\uE8A5", () => _canvas.AddInside(id, NodeType.File));
        yield return Item("New Alias to a Folder…", "\uE72D", () => _canvas.AddAliasInside(id, folder: true));
        yield return Item("New Alias to a File…", "\uE72D", () => _canvas.AddAliasInside(id, folder: false));
        yield return new MenuFlyoutSeparator();
        yield return Item("Import Files…", "\uE8B5", () => _canvas.ImportFilesInside(id));
        yield return Item("Import Folder…", "\uE8F4", () => _canvas.ImportFolderInside(id));
    }

    /// <summary>
    /// Wraps a label, icon and callback in a menu item. Passing enabled false greys it out, for
    /// example Move Left on the first pill.
    /// </summary>
    private static MenuFlyoutItem Item(string text, string glyph, Action press, bool enabled = true)
    {
        var item = new MenuFlyoutItem { Text = text };
        item.Icon = new FontIcon { Glyph = glyph };
        item.IsEnabled = enabled;
        item.Click += (_, _) => press();
        return item;
    }

    /// <summary>The menu a right-click on the card gives: for a folder, everything that can be
    /// added inside it; then adding an action, renaming, and deleting.</summary>
    private MenuFlyout ContextMenu()
    {
        var menu = new MenuFlyout();
        Guid id = _row.Id;
        if (_row.IsFolder)
        {
            foreach (var item in AddItems()) menu.Items.Add(item);
            menu.Items.Add(new MenuFlyoutSeparator());
        }
        menu.Items.Add(Item("Add Action", "\uE945", () => _canvas.AddAction(id)));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(Item("Rename", "\uE8AC", () => _canvas.BeginRename(id)));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(Item("Delete", "\uE74D", () => _canvas.DeleteNode(id)));
        return menu;
    }

    /// <summary>The card's own count of actions, on a capsule with a bolt, and the one control
    /// that shows or hides them beside the card.</summary>
    private Button Bolt()
    {
        int count = _row.ActionCount;
        bool shown = _row.PillsShown;
        var bolt = new FontIcon
        {
            Glyph = "\uE945",
            FontSize = S(CanvasMetrics.BadgeBoltSize),
        };
        Themed.Bind(bolt, IconElement.ForegroundProperty, "PrefabCanvasActionTextBrush");
        var label = new TextBlock
        {
            Text = count.ToString(CultureInfo.CurrentCulture),
            FontSize = S(11), FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Themed.Bind(label, TextBlock.ForegroundProperty, "PrefabCanvasActionTextBrush");
        Border capsule = new()
        {
            Height = S(CanvasMetrics.BadgeHeight),
            CornerRadius = new CornerRadius(S(CanvasMetrics.BadgeHeight) / 2),
            Padding = new Thickness(S(CanvasMetrics.BadgePadding), 0, S(CanvasMetrics.BadgePadding), 0),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = S(CanvasMetrics.BadgeGap),
                VerticalAlignment = VerticalAlignment.Center,
                Children = { bolt, label },
            },
        };
        Themed.Bind(capsule, Border.BackgroundProperty,
            shown ? "PrefabCanvasActionBadgeOnBrush" : "PrefabCanvasActionBadgeBrush");

        var button = new Button();
        button.Style = CanvasStyles.Button;
        button.Content = capsule;
        _bolt = button;
        string spoken = PlaceholderHighlight.Spoken(_row.Node.Name);
        AutomationProperties.SetName(button, (shown ? "Hide" : "Show") + " Actions on " + spoken);
        ToolTipService.SetToolTip(button, (count == 1 ? "1 action" : $"{count} actions") + " - click to " + (shown ? "hide" : "show"));
        // Dims the capsule while pressed, and restores it on release, cancel or exit so it cannot
        // stay dimmed.
        button.PointerPressed += (_, _) => capsule.Opacity = 0.75;
        button.PointerReleased += (_, _) => capsule.Opacity = 1;
        button.PointerCanceled += (_, _) => capsule.Opacity = 1;
        button.PointerExited += (_, _) => capsule.Opacity = 1;

        // The row id is read at click time, from the latest row.
        button.Click += (_, _) => _canvas.TogglePills(_row.Id);
        return button;
    }

    // ---------------------------------------------------------------------- the pills

    /// <summary>The actions side by side behind a short rule, with a button at the end that
    /// adds another.</summary>
    private StackPanel PillStrip()
    {
        var spine = new Microsoft.UI.Xaml.Shapes.Rectangle
        {
            Width = S(16), Height = 1, VerticalAlignment = VerticalAlignment.Center,
        };
        Themed.Bind(spine, Microsoft.UI.Xaml.Shapes.Shape.FillProperty, "PrefabCanvasLineBrush");

        var strip = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = S(CanvasMetrics.PillGap),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var watchMarked = false;
        foreach (var pill in _row.Pills)
        {
            // A mark before the first watching rule only.
            if (pill.IsWatching && !watchMarked)
            {
                watchMarked = true;
                var mark = new FontIcon
                {
                    Glyph = "\uE7B3", FontSize = S(11),
                    Margin = new Thickness(S(2), 0, S(2), 0),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Themed.Bind(mark, IconElement.ForegroundProperty, "PrefabTextTertiaryBrush");
                ToolTipService.SetToolTip(mark, "Watching rules, applied in this order to each file that arrives");
                AutomationProperties.SetName(mark, "Watching rules");
                strip.Children.Add(mark);
            }
            strip.Children.Add(Pill(pill));
        }
        strip.Children.Add(AddActionButton());
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { spine, strip },
        };
    }

    /// <summary>
    /// Builds one action chip as layered visuals and records them in _pills so PaintPill can
    /// restyle it later. Hover lives in a local variable captured by the chip's own handlers.
    /// </summary>
    private PressableControl Pill(ActionPill pill)
    {
        var corner = new CornerRadius(S(CanvasMetrics.PillRadius));

        TextBlock number = new()
        {
            Text = pill.Step.ToString(CultureInfo.CurrentCulture),
            FontSize = S(CanvasMetrics.PillStepSize), FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
        };
        Themed.Bind(number, TextBlock.ForegroundProperty, "PrefabTextSecondaryBrush");
        var beadBody = new Microsoft.UI.Xaml.Shapes.Ellipse { StrokeThickness = 1 };
        Themed.Bind(beadBody, Microsoft.UI.Xaml.Shapes.Shape.StrokeProperty, "PrefabStrokeHairlineBrush");
        // MinWidth lets a bead widen for a longer step number while its height stays fixed.
        var bead = new Grid
        {
            MinWidth = S(CanvasMetrics.PillStepFrame), Height = S(CanvasMetrics.PillStepFrame), VerticalAlignment = VerticalAlignment.Center,
            Children = { beadBody, number },
        };

        var verb = new FontIcon { Glyph = pill.Glyph, FontSize = S(12) };
        Themed.Bind(verb, IconElement.ForegroundProperty, "PrefabDomainActionBrush");
        var name = new TextBlock
        {
            Text = pill.Name, FontSize = S(CanvasMetrics.PillNameSize), FontWeight = FontWeights.Medium,
            TextWrapping = TextWrapping.NoWrap, VerticalAlignment = VerticalAlignment.Center,
        };
        Themed.Bind(name, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = S(6), VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(S(CanvasMetrics.PillPadding), 0, S(CanvasMetrics.PillPadding), 0),
            Children = { bead, verb, name },
        };

        if (pill.IsLinked)
        {
            var link = new FontIcon
            {
                Glyph = "\uE71B", FontSize = S(CanvasMetrics.PillLinkSize),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Themed.Bind(link, IconElement.ForegroundProperty, "PrefabTextTertiaryBrush");
            content.Children.Add(link);
        }

        // A disabled action gets an "Off" badge, and the chip is drawn at half opacity below.
        if (!pill.IsEnabled)
        {
            var off = new TextBlock
            {
                Text = "Off", FontSize = S(10), FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Themed.Bind(off, TextBlock.ForegroundProperty, "PrefabTextSecondaryBrush");
            var offBox = new Border
            {
                Height = S(16), CornerRadius = new CornerRadius(S(16) / 2),
                Padding = new Thickness(S(5), 0, S(5), 0), VerticalAlignment = VerticalAlignment.Center,
                Child = off,
            };
            Themed.Bind(offBox, Border.BackgroundProperty, "PrefabFillControlBrush");
            content.Children.Add(offBox);
        }

        // The body, then the selection wash on top when this pill is the chosen action.
        // The stroke signals selection independently of colour.
        var shadow = new Border { CornerRadius = corner, Margin = new Thickness(0, 1, 0, -1) };
        Themed.Bind(shadow, Border.BackgroundProperty, "PrefabCanvasCardShadowBrush");

        var body = new Border { CornerRadius = corner };
        Themed.Bind(body, Border.BackgroundProperty, "PrefabSurfaceRaisedBrush");

        var fill = new Border { CornerRadius = corner, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed };
        Themed.Bind(fill, Border.BackgroundProperty, "PrefabDomainActionFillBrush");

        // Its stroke brush and thickness are left to PaintPill.
        var border = new Microsoft.UI.Xaml.Shapes.Rectangle { RadiusX = S(CanvasMetrics.PillRadius), RadiusY = S(CanvasMetrics.PillRadius), IsHitTestVisible = false };

        // The insertion marker shown while another pill is dragged over this one, at least 3 units
        // wide.
        var bar = new Border
        {
            Width = Math.Max(3, S(3)), Height = S(24), CornerRadius = new CornerRadius(S(1.5)),
            IsHitTestVisible = false, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed,
        };
        Themed.Bind(bar, Border.BackgroundProperty, "PrefabAccentBrush");

        // Stacked in child order: shadow, body, action wash, content, stroke, then the insertion
        // bar on top.
        var layers = new Grid { Height = S(CanvasMetrics.PillHeight), Children = { shadow, body, fill, content, border, bar } };
        var chip = new PressableControl
        {
            Content = layers,
            CornerRadius = corner,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = pill.IsEnabled ? 1 : 0.5,
            IsTabStop = _current,
        };
        var id = pill.Id;
        AutomationProperties.SetName(chip, pill.Spoken);
        AutomationProperties.SetHelpText(chip, pill.SpokenValue);
        ToolTipService.SetToolTip(chip, pill.Name);

        // Pressing a chip asks the canvas to choose that action. The look follows on the next Show
        // through _chosenAction.
        chip.Pressed += (_, _) => _canvas.ChooseAction(id);

        // Hover is tracked here; the rest of the look comes from the chosen action.
        bool hovered = false;
        chip.PointerEntered += (_, _) => { hovered = true; PaintPill(id, hovered); };
        chip.PointerExited += (_, _) => { hovered = false; PaintPill(id, hovered); };
        // Painted when the chip loads, so it appears in its correct chosen or plain state.
        chip.Loaded += (_, _) => PaintPill(id, hovered);

        // Each move item is enabled only when the pill reports that it can move that way.
        chip.ContextFlyout = new MenuFlyout
        {
            Items =
            {
                Item("Move Left", "\uE72B", () => _canvas.MovePill(id, -1), pill.CanMoveLeft),
                Item("Move Right", "\uE72A", () => _canvas.MovePill(id, 1), pill.CanMoveRight),
                new MenuFlyoutSeparator(),
                Item("Delete Action", "\uE74D", () => _canvas.DeleteAction(id)),
            },
        };

        chip.CanDrag = true;
        chip.AllowDrop = true;
        // The dragged pill id is stored on the canvas, and the other handlers read it from there.
        // The text in the data package marks the kind of payload.
        chip.DragStarting += (_, args) =>
        {
            _canvas.DraggedPill = id;
            args.Data.RequestedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
            args.Data.SetText("prefab-action");
        };
        // Cleared when the drag from this chip ends.
        chip.DropCompleted += (_, _) => _canvas.DraggedPill = null;
        // Marked handled so elements higher in the tree do not also handle this drag.
        chip.DragOver += (_, args) =>
        {
            args.Handled = true;
            // A drop is accepted only while one of our pills is being dragged and the canvas
            // allows it onto this one.
            bool ok = _canvas.DraggedPill is { } dragged && _canvas.CanDropPill(dragged, id);
            args.AcceptedOperation = ok
                ? Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move
                : Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
            if (!ok) return;
            args.DragUIOverride.IsCaptionVisible = true;
            args.DragUIOverride.Caption = "Move here";

            // The bar goes on the right edge when this chip comes after the dragged one. Dragging
            // index 0 over index 2 gives 2 > 0, right side; dragging index 2 over index 0 gives
            // left. A dragged pill not found in this row gives -1, so the bar goes right.
            bool beside = _row.Pills.ToList().FindIndex(other => other.Id == id)
                        > _row.Pills.ToList().FindIndex(other => other.Id == _canvas.DraggedPill);
            bar.HorizontalAlignment = beside ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            // The negative margin pushes the bar 4.5 scaled units outside the chip's edge, on the
            // side chosen above.
            bar.Margin = beside ? new Thickness(0, 0, -S(4.5), 0) : new Thickness(-S(4.5), 0, 0, 0);
            bar.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        };
        chip.DragLeave += (_, _) => bar.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        // The bar is hidden and the drag state cleared whether or not a pill was being dragged.
        chip.Drop += (_, args) =>
        {
            args.Handled = true;
            bar.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            if (_canvas.DraggedPill is { } dragged) _canvas.DropPill(dragged, id);
            _canvas.DraggedPill = null;
        };

        // Indexed by id so PaintPill can find these visuals again. A repeated id replaces the
        // earlier entry.
        _pills[id] = (chip, border, fill, bar);
        return chip;
    }

    /// <summary>Paints one chip's selection wash and stroke from its current hover state and
    /// the canvas's chosen action.</summary>
    private void PaintPill(Guid id, bool hovered)
    {
        if (!_pills.TryGetValue(id, out var visuals)) return;
        bool on = _chosenAction == id;
        visuals.Tint.Visibility = on ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        visuals.Border.StrokeThickness = on ? 2 : 1;
        visuals.Border.Stroke = Themed.Brush(visuals.Border, on ? "PrefabDomainActionBrush"
                                         : hovered ? "PrefabCanvasPillHoverStrokeBrush"
                                         : "PrefabCanvasPillStrokeBrush");
        visuals.Chip.IsChosen = on;
        AutomationProperties.SetItemStatus(visuals.Chip, on ? "selected" : string.Empty);
    }

    /// <summary>
    /// Applies the current row's tab-stop state to the badge, the add button and every chip. It
    /// then repaints each chip from the chosen action with hover off.
    /// </summary>
    private void ShowPills()
    {
        if (_bolt is not null) _bolt.IsTabStop = _current;
        if (_addAction is not null) _addAction.IsTabStop = _current;
        foreach (var (id, item) in _pills)
        {
            item.Chip.IsTabStop = _current;
            PaintPill(id, hovered: false);
        }
    }

    /// <summary>
    /// A dashed square with a plus. Its tab stop follows _current, and the click reads the row id
    /// when it fires.
    /// </summary>
    private Button AddActionButton()
    {
        double size = S(28);
        var plus = new FontIcon { Glyph = "\uE710", FontSize = S(12) };
        Themed.Bind(plus, IconElement.ForegroundProperty, "PrefabTextTertiaryBrush");
        var well = new Microsoft.UI.Xaml.Shapes.Rectangle
        {
            RadiusX = S(7), RadiusY = S(7), StrokeThickness = 1,
            StrokeDashArray = new DoubleCollection { 4, 3 },
        };
        Themed.Bind(well, Microsoft.UI.Xaml.Shapes.Shape.StrokeProperty, "PrefabStrokeFieldBrush");
        var face = new Grid
        {
            Width = size, Height = size, Background = new SolidColorBrush(Colors.Transparent),
            Children = { well, plus },
        };

        var button = new Button();
        button.Style = CanvasStyles.Button;
        button.Content = face;
        button.IsTabStop = _current;
        _addAction = button;
        AutomationProperties.SetName(button, "Add Action");
        ToolTipService.SetToolTip(button, "Add Action");
        button.PointerPressed += (_, _) => face.Opacity = 0.75;
        button.PointerReleased += (_, _) => face.Opacity = 1;
        button.PointerExited += (_, _) => face.Opacity = 1;

        button.Click += (_, _) => _canvas.AddAction(_row.Id);
        return button;
    }

    // -------------------------------------------------------- hover and look of the card

    private void Hover(bool hovered)
    {
        if (_hovered == hovered) return;
        _hovered = hovered;
        if (_add is not null)
            _add.Visibility = hovered ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        ShowLook();
    }

    /// <summary>
    /// The card is lit when selected or renaming: wash on, and a 2-thick accent stroke. Unlit, the
    /// stroke is 1 thick, in the hover or hairline brush, and dashed for an alias. The drop look is
    /// applied last so it overrides these while a drag is over the card. Nothing happens before the
    /// first Build.
    /// </summary>
    private void ShowLook()
    {
        if (_stroke is null || _tint is null) return;
        bool lit = _selected || _renaming;
        _tint.Visibility = lit ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        _stroke.StrokeThickness = lit ? 2 : 1;
        _stroke.Stroke = Themed.Brush(_stroke, lit ? "PrefabAccentBrush"
            : _hovered ? "PrefabCanvasCardHoverStrokeBrush" : "PrefabStrokeHairlineBrush");
        _stroke.StrokeDashArray = _row.Node.NodeType == NodeType.Alias && !lit
            ? new DoubleCollection { 4, 3 } : null;

        if (_dropFill is null || _dropLine is null) return;
        // Beside shows only the line under the card. Inside and Refused show the fill and restyle
        // the stroke below.
        _dropLine.Visibility = _drop is DropLook.Beside ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        _dropFill.Visibility = _drop is DropLook.Inside or DropLook.Refused
            ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

        if (_drop == DropLook.Inside)
        {
            // The earlier null check guarantees _dropFill is set here.
            _dropFill!.Background = Themed.Brush(_dropFill, "PrefabCanvasDropFillBrush");
            _stroke.Stroke = Themed.Brush(_stroke, "PrefabAccentBrush");
            _stroke.StrokeThickness = 2;
            _stroke.StrokeDashArray = null;
        }
        else if (_drop == DropLook.Refused)
        {
            _dropFill!.Background = Themed.Brush(_dropFill, "PrefabCanvasDropRefusedFillBrush");
            _stroke.Stroke = Themed.Brush(_stroke, "PrefabCanvasDropRefusedStrokeBrush");
            _stroke.StrokeThickness = 2;
            _stroke.StrokeDashArray = new DoubleCollection { 2.5, 1.5 };
        }
    }

    /// <summary>
    /// Repaints only when the look actually changes, since DragOver fires again and again during a
    /// drag.
    /// </summary>
    private void ShowDrop(DropLook look)
    {
        if (_drop == look) return;
        _drop = look;
        ShowLook();
    }

    // --------------------------------------------------------------- press and gesture

    /// <summary>The whole card selects the node on a tap and begins its rename on a double tap.
    /// A tap that lands on a button or the name box on the card is left to that control
    /// instead of becoming a selection underneath it.</summary>
    private void OnCardTapped(object sender, TappedRoutedEventArgs args)
    {
        // Also ignored while renaming, so a tap inside the name area does not change the
        // selection.
        if (InsideAButton(args.OriginalSource as DependencyObject) || _renaming) return;
        args.Handled = true;
        // Ctrl held at tap time toggles this node in the selection instead of replacing it.
        _canvas.Choose(_row.Id, toggle: StructureCanvas.IsDown(VirtualKey.Control));
        Card.Focus(FocusState.Pointer);
    }

    /// <summary>
    /// Begins a rename on a double tap. If the pointer is still down, the rename waits for its
    /// release in OnCardReleased.
    /// </summary>
    private void OnCardDoubleTapped(object sender, DoubleTappedRoutedEventArgs args)
    {
        if (InsideAButton(args.OriginalSource as DependencyObject) || _renaming) return;
        args.Handled = true;
        if (_pointerDown) { _renameOnRelease = true; return; }
        RenameSoon();
    }

    /// <summary>
    /// Always ends the press, and starts a rename only if a double tap asked for one during this
    /// press.
    /// </summary>
    private void OnCardReleased(object sender, PointerRoutedEventArgs args)
    {
        _pointerDown = false;
        if (!_renameOnRelease) return;
        _renameOnRelease = false;
        RenameSoon();
    }

    private void ForgetPress()
    {
        _pointerDown     = false;
        _renameOnRelease = false;
    }

    /// <summary>After the pointer's own release, not inside it: the tree repaints on beginning
    /// an edit, and a repaint under a pointer that is still down never sends it a release.</summary>
    private void RenameSoon()
    {
        var id = _row.Id;
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () => _canvas.BeginRename(id));
    }

    /// <summary>
    /// Walks up from the tapped element and stops at the card. A Button or TextBox on that path
    /// means the tap belongs to that control.
    /// </summary>
    private bool InsideAButton(DependencyObject? source)
    {
        for (var node = source; node is not null && node != Card; node = VisualTreeHelper.GetParent(node))
            if (node is Button or TextBox) return true;
        return false;
    }

    // -------------------------------------------------------------------- drag and drop

    private enum DropLook { None, Inside, Beside, Refused }

    private void OnDragStarting(UIElement sender, DragStartingEventArgs args)
    {
        // A name box is a text field: not entering a drag is what lets the pointer select in it.
        if (_renaming) { args.Cancel = true; return; }
        // The dragged node is registered with the canvas before the data is set, so drop targets
        // can read it.
        _canvas.NodeDragStarted(_row.Id);
        args.Data.RequestedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
        args.Data.SetText("prefab-node");
    }

    /// <summary>
    /// A drag carrying neither one of our nodes nor one of our pills is left unhandled. Dropping a
    /// node on itself is refused with no caption. A node that may not go here shows the refused
    /// look. Otherwise a folder takes the node inside and any other row takes it beside.
    /// </summary>
    private void OnDragOver(object sender, DragEventArgs args)
    {
        if (_canvas.DraggedNode is null && _canvas.DraggedPill is null) return;
        args.Handled = true;
        if (_canvas.DraggedNode is { } dragged && dragged == _row.Id)
        {
            args.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
            args.DragUIOverride.IsCaptionVisible = false;
            return;
        }

        args.DragUIOverride.IsCaptionVisible = true;
        if (!_canvas.CanDropNodeOn(_row.Id))
        {
            args.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
            args.DragUIOverride.Caption = "A folder can't go inside itself";
            ShowDrop(DropLook.Refused);
            return;
        }

        args.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
        args.DragUIOverride.Caption = _row.IsFolder ? "Move into " + _row.Node.Name : "Move beside " + _row.Node.Name;
        ShowDrop(_row.IsFolder ? DropLook.Inside : DropLook.Beside);
    }

    /// <summary>
    /// Ignores drags that are not ours. It clears the drop look before telling the canvas, so no
    /// feedback is left if the drop rebuilds the row.
    /// </summary>
    private void OnDrop(object sender, DragEventArgs args)
    {
        if (_canvas.DraggedNode is null && _canvas.DraggedPill is null) return;
        args.Handled = true;
        ShowDrop(DropLook.None);
        _canvas.DropNodeOn(_row.Id);
    }
}
