/*
 * More design-system controls: a plain badge, a count badge built on InfoBadge, a token chip, an
 * inline tip, an empty-state panel and a raised surface. Most follow the same pattern: a static
 * Changed callback and OnApplyTemplate both call a private Show that either switches the control
 * to a visual state declared in its template or sets the visibility of named template parts.
 * EmptyState also moves one presenter holding its Actions content between a full and a compact
 * layout, and FloatingSurface gives a template part a theme shadow by raising it along the Z axis.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System.Numerics;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Text has no callback; only Tint changes which visual state is shown.
/// </summary>
public sealed class Badge : Control
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(Badge), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TintProperty = DependencyProperty.Register(
        nameof(Tint), typeof(Brush), typeof(Badge), new PropertyMetadata(null, Changed));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Brush? Tint
    {
        get => (Brush)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((Badge)sender).Show();
    }

    private void Show()
    {
        // The state is "Tinted" for any non-null brush and "Neutral" otherwise; false skips
        // transition animations, so the switch is immediate.
        VisualStateManager.GoToState(this, Tint is null ? "Neutral" : "Tinted", false);
    }
}

/// <summary>
/// Adds the same Neutral/Tinted state switching to InfoBadge, driven by its own Tint property.
/// </summary>
public sealed class CountBadge : InfoBadge
{
    public static readonly DependencyProperty TintProperty = DependencyProperty.Register(
        nameof(Tint), typeof(Brush), typeof(CountBadge), new PropertyMetadata(null, Changed));

    public Brush? Tint
    {
        get => (Brush)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((CountBadge)sender).Show();
    }

    private void Show()
    {
        VisualStateManager.GoToState(this, Tint is null ? "Neutral" : "Tinted", false);
    }
}

/// <summary>
/// Displays a token key, with or without surrounding double braces.
/// </summary>
public sealed class TokenChip : Control
{
    public static readonly DependencyProperty KeyProperty = DependencyProperty.Register(
        nameof(Key), typeof(string), typeof(TokenChip), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty ShowsBracesProperty = DependencyProperty.Register(
        nameof(ShowsBraces), typeof(bool), typeof(TokenChip), new PropertyMetadata(true, Changed));

    public string Key
    {
        get => (string)GetValue(KeyProperty);
        set => SetValue(KeyProperty, value);
    }

    public bool ShowsBraces
    {
        get => (bool)GetValue(ShowsBracesProperty);
        set => SetValue(ShowsBracesProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((TokenChip)sender).Show();
    }

    private void Show()
    {
        // If the template has no KeyText block, the chip displays nothing from Key.
        if (GetTemplateChild("KeyText") is TextBlock text)
        {
            // In this plain, non-interpolated literal, "{{" is two literal braces, so Key "name"
            // renders as {{name}}.
            text.Text = ShowsBraces ? "{{" + Key + "}}" : Key;
        }
    }
}

/// <summary>
/// Text has no callback; Kind picks the visual state, and Accessory controls whether the accessory
/// presenter is visible.
/// </summary>
public sealed class InlineTip : Control
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(InlineTipKind), typeof(InlineTip), new PropertyMetadata(InlineTipKind.Info, Changed));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(InlineTip), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty AccessoryProperty = DependencyProperty.Register(
        nameof(Accessory), typeof(object), typeof(InlineTip), new PropertyMetadata(null, Changed));

    public InlineTipKind Kind
    {
        get => (InlineTipKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public object Accessory
    {
        get => GetValue(AccessoryProperty);
        set => SetValue(AccessoryProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((InlineTip)sender).Show();
    }

    private void Show()
    {
        // The state name is the enum member's name, for example InlineTipKind.Info gives "Info",
        // so the template needs a state with each member's exact name or the call has no effect.
        VisualStateManager.GoToState(this, Kind.ToString(), false);
        if (GetTemplateChild("AccessoryPresenter") is ContentPresenter accessory)
        {
            accessory.Visibility = Accessory is null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

/// <summary>
/// Child content written inside an EmptyState element in XAML is assigned to Actions.
/// </summary>
[Microsoft.UI.Xaml.Markup.ContentProperty(Name = nameof(Actions))]
public sealed class EmptyState : Control
{
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(EmptyState), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(EmptyState), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(EmptyState), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty IsCompactProperty = DependencyProperty.Register(
        nameof(IsCompact), typeof(bool), typeof(EmptyState), new PropertyMetadata(false, Changed));

    public static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
        nameof(Actions), typeof(object), typeof(EmptyState), new PropertyMetadata(null, Changed));

    /// <summary>
    /// A single presenter for Actions that Show moves between the full and compact action borders
    /// instead of creating a new one.
    /// </summary>
    private readonly ContentPresenter _actions = new();

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public bool IsCompact
    {
        get => (bool)GetValue(IsCompactProperty);
        set => SetValue(IsCompactProperty, value);
    }

    public object Actions
    {
        get => GetValue(ActionsProperty);
        set => SetValue(ActionsProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((EmptyState)sender).Show();
    }

    private void Show()
    {
        // All six parts must exist; until then Show changes nothing.
        if (GetTemplateChild("FullLayout") is not FrameworkElement full ||
            GetTemplateChild("CompactLayout") is not FrameworkElement compact ||
            GetTemplateChild("MessageText") is not FrameworkElement message ||
            GetTemplateChild("CompactMessageText") is not FrameworkElement compactMessage ||
            GetTemplateChild("FullActions") is not Border fullActions ||
            GetTemplateChild("CompactActions") is not Border compactActions)
        {
            return;
        }

        full.Visibility = IsCompact ? Visibility.Collapsed : Visibility.Visible;
        compact.Visibility = IsCompact ? Visibility.Visible : Visibility.Collapsed;
        // One visibility value serves both layouts, so an empty Message hides the message line in
        // whichever layout is showing.
        var messageVisibility = string.IsNullOrEmpty(Message) ? Visibility.Collapsed : Visibility.Visible;
        message.Visibility = messageVisibility;
        compactMessage.Visibility = messageVisibility;

        // With IsCompact true, compactActions receives the presenter and fullActions is emptied;
        // with false, the roles swap.
        Border active = IsCompact ? compactActions : fullActions;
        Border inactive = IsCompact ? fullActions : compactActions;
        // The inactive border is emptied before the active one takes the presenter, because an
        // element can have only one parent and adding it to the active border while still attached
        // to the other would fail.
        inactive.Child = null;
        inactive.Visibility = Visibility.Collapsed;
        _actions.Content = Actions;
        // When Actions is null, the active border is emptied and collapsed as well, so neither
        // layout keeps space for actions.
        active.Child = Actions is null ? null : _actions;
        active.Visibility = Actions is null ? Visibility.Collapsed : Visibility.Visible;
    }
}

/// <summary>
/// Content control whose template part named "Surface", if present, is raised to cast a theme
/// shadow.
/// </summary>
public sealed class FloatingSurface : ContentControl
{
    private const float Elevation = 16f;

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("Surface") is UIElement surface)
        {
            // ThemeShadow sizes its cast from the element's Z translation, so moving the part 16
            // units along Z sets how deep the shadow appears.
            surface.Shadow = new ThemeShadow();
            surface.Translation = new Vector3(0, 0, Elevation);
        }
    }
}
