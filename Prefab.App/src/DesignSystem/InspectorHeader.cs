using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace Prefab.App.DesignSystem;

// The header block across the top of an inspector sheet. It shows the selected
// node's name. Where the node can be renamed, the name is a button that turns
// into a text box: Enter keeps the new name and Escape drops it. Below the name
// sits an optional long name, and an optional accessory can go beside it.
//
// The face comes from the control's template, found by the part names
// NameText, NameButton, NameButtonText and NameBox.
public sealed class InspectorHeader : Control
{
    /// <summary>
    /// Left at an empty string, there is no glyph to draw.
    /// </summary>
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(InspectorHeader),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TintProperty =
        DependencyProperty.Register(nameof(Tint), typeof(Brush), typeof(InspectorHeader),
            new PropertyMetadata(null));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(InspectorHeader),
            new PropertyMetadata(string.Empty, Changed));

    /// <summary>
    /// "Name" is used until a host gives another label.
    /// </summary>
    public static readonly DependencyProperty TitleLabelProperty =
        DependencyProperty.Register(nameof(TitleLabel), typeof(string), typeof(InspectorHeader),
            new PropertyMetadata("Name", Changed));

    /// <summary>
    /// Title, TitleLabel and IsRenamable share the Changed callback, so the text, the visibilities
    /// and the automation names follow any change to them.
    /// </summary>
    public static readonly DependencyProperty IsRenamableProperty =
        DependencyProperty.Register(nameof(IsRenamable), typeof(bool), typeof(InspectorHeader),
            new PropertyMetadata(false, Changed));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(object), typeof(InspectorHeader),
            new PropertyMetadata(null));

    public static readonly DependencyProperty AccessoryProperty =
        DependencyProperty.Register(nameof(Accessory), typeof(object), typeof(InspectorHeader),
            new PropertyMetadata(null));

    /// <summary>
    /// These parts stay null until OnApplyTemplate finds them, and stay null if the template lacks
    /// them. Show then does nothing.
    /// </summary>
    private TextBlock? _text;
    private Button? _button;
    private TextBlock? _buttonText;
    private TextBox? _box;
    /// <summary>
    /// True only between BeginRename and the commit, Escape or TakePendingName that ends the edit.
    /// </summary>
    private bool _editing;
    private UIElement? _watched;
    /// <summary>
    /// The delegate is kept so RemoveHandler is given the same instance AddHandler was given.
    /// </summary>
    private PointerEventHandler? _pressedAnywhere;

    public InspectorHeader()
    {
        // The handlers are registered while the header is on a screen and
        // withdrawn when it leaves, so a pane that rebuilds its sheet's
        // children on each selection cannot leave a stale handler pointed at
        // the one it threw away.
        Loaded += (_, _) => WatchPresses(true);
        Unloaded += (_, _) => WatchPresses(false);
    }

    // A glyph character drawn beside the name.
    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    // The identifier's own colour, for the template to draw with.
    public Brush? Tint
    {
        get => (Brush?)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    // The word that names the field for automation and shows as the box's
    // placeholder.
    public string TitleLabel
    {
        get => (string)GetValue(TitleLabelProperty);
        set => SetValue(TitleLabelProperty, value);
    }

    // Whether the rename button is offered at all. When false the name is
    // shown as plain text, without a button.
    public bool IsRenamable
    {
        get => (bool)GetValue(IsRenamableProperty);
        set => SetValue(IsRenamableProperty, value);
    }

    // The long name, under the name. Any element type,
    // including a TextBlock bound to a live property.
    public object? Subtitle
    {
        get => GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    // An optional extra control beside the name.
    public object? Accessory
    {
        get => GetValue(AccessoryProperty);
        set => SetValue(AccessoryProperty, value);
    }

    // The committed rename, once a non-empty name differs from the one shown.
    public event EventHandler<string>? Renamed;

    // Whether the name is showing its box rather than its text.
    public bool IsEditing => _editing;

    // The name to keep out of what the box holds: the typed text without
    // surrounding spaces, or null when it is empty or unchanged.
    public static string? NameToKeep(string typed, string current)
    {
        // Only spaces are trimmed. "  Box  " against a current "Box" gives null, and "Crate "
        // against "Box" gives "Crate".
        string name = typed.Trim(' ');
        return name.Length == 0 || name == current ? null : name;
    }

    // Ends an edit in progress and hands back the name the box was holding,
    // without raising Renamed, for a pane that carries out the rename itself.
    public string? TakePendingName()
    {
        if (!_editing || _box is null)
        {
            return null;
        }
        // Cleared before Show so the box collapses and a later LostFocus commit finds no edit to
        // keep.
        _editing = false;
        string? name = NameToKeep(_box.Text, Title);
        Show();
        return name;
    }

    // Opens the box the way the rename button does. Public so a pane can put
    // the cursor here without reaching into the template's children.
    public void BeginRename()
    {
        if (!IsRenamable || _box is null)
        {
            return;
        }
        // The box is reseeded from Title every time, so text dropped by Escape never comes back.
        _box.Text = Title;
        _editing = true;
        Show();
        // The box is one visibility change away; focus lands once the
        // dispatcher has shown it.
        DispatcherQueue.TryEnqueue(() =>
        {
            // This runs later, on the dispatcher, once the box has been made visible.
            _box.Focus(FocusState.Programmatic);
            _box.SelectAll();
        });
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _text = GetTemplateChild("NameText") as TextBlock;
        _button = GetTemplateChild("NameButton") as Button;
        _buttonText = GetTemplateChild("NameButtonText") as TextBlock;
        _box = GetTemplateChild("NameBox") as TextBox;
        if (_button is not null)
        {
            // The template's parts are wired each time a template is applied.
            _button.Click += (_, _) => BeginRename();
        }
        if (_box is not null)
        {
            _box.KeyDown += OnFieldKey;
            // Losing focus keeps the name but moves focus nowhere, since focus is already going
            // elsewhere.
            _box.LostFocus += (_, _) => Commit(false);
        }
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs _)
        => ((InspectorHeader)sender).Show();

    // Enter keeps the name; Escape drops it back to what it was. Both are
    // marked handled so they go no further.
    private void OnFieldKey(object sender, KeyRoutedEventArgs args)
    {
        if (args.Key == VirtualKey.Enter)
        {
            args.Handled = true;
            Commit(true);
        }
        else if (args.Key == VirtualKey.Escape)
        {
            args.Handled = true;
            // Escape never raises Renamed. The box keeps its typed text until the next BeginRename
            // reseeds it.
            _editing = false;
            Show();
            _button?.Focus(FocusState.Programmatic);
        }
    }

    private void Commit(bool returnFocus)
    {
        if (!_editing || _box is null)
        {
            return;
        }
        // This is cleared first. When Enter moves focus to the button, the box's LostFocus calls
        // Commit again, and that call returns here without a second Renamed.
        _editing = false;
        string? name = NameToKeep(_box.Text, Title);
        Show();
        if (returnFocus)
        {
            // Focus is back on the button before Renamed is raised.
            _button?.Focus(FocusState.Programmatic);
        }
        if (name is not null)
        {
            // Show has already run, so a handler that sets Title sees the header in text mode. The
            // header never sets Title itself.
            Renamed?.Invoke(this, name);
        }
    }

    // Watches the window's content for a pointer press that landed anywhere
    // but the box, so clicking at something else keeps the edit. On the
    // content rather than on the header: a press can replace the sheet's
    // children and with them the header, and a press handler left on a node
    // that is gone never fires.
    private void WatchPresses(bool watch)
    {
        // Any earlier registration is removed first, so a repeated Loaded never leaves two
        // handlers on the content.
        if (_watched is not null && _pressedAnywhere is not null)
        {
            _watched.RemoveHandler(UIElement.PointerPressedEvent, _pressedAnywhere);
            _watched = null;
        }
        // With no XamlRoot or no content, nothing is watched, and presses outside the box do not
        // end the edit.
        if (!watch || XamlRoot?.Content is not { } watched)
        {
            return;
        }
        _pressedAnywhere ??= OnPressedAnywhere;
        // The true argument passes presses that other controls have already marked handled, such
        // as button clicks.
        watched.AddHandler(UIElement.PointerPressedEvent, _pressedAnywhere, true);
        _watched = watched;
    }

    private void OnPressedAnywhere(object sender, PointerRoutedEventArgs args)
    {
        if (!_editing)
        {
            return;
        }
        // The walk goes up from the pressed element, so a press on any inner part of the box keeps
        // the edit.
        DependencyObject? hit = args.OriginalSource as DependencyObject;
        while (hit is not null)
        {
            if (hit == _box)
            {
                return;
            }
            hit = VisualTreeHelper.GetParent(hit);
        }
        Commit(false);
    }

    private void Show()
    {
        if (_text is null || _button is null || _buttonText is null || _box is null)
        {
            return;
        }
        _text.Text = Title;
        _buttonText.Text = Title;
        // Plain text shows only when renaming is off. Otherwise exactly one of the button and the
        // box shows.
        _text.Visibility = When(!IsRenamable);
        _button.Visibility = When(IsRenamable && !_editing);
        _box.Visibility = When(IsRenamable && _editing);
        _box.PlaceholderText = TitleLabel;
        // For example, "Name, Sheet" for the default label and a title of Sheet.
        AutomationProperties.SetName(_button, TitleLabel + ", " + Title);
        AutomationProperties.SetName(_box, TitleLabel);
    }

    private static Visibility When(bool shown) => shown ? Visibility.Visible : Visibility.Collapsed;
}
