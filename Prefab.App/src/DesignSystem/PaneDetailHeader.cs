using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.DesignSystem;

// The header that opens a detail column: a tinted tile with a glyph, the
// title and subtitle, and a trailing accessory. Title and subtitle can each
// be a plain string or any element put in their place.
//
// The face comes from the control's template, found by the part names
// TitleText, TitlePresenter, SubtitleText and SubtitlePresenter.
public sealed class PaneDetailHeader : Control
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(PaneDetailHeader),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TintProperty =
        DependencyProperty.Register(nameof(Tint), typeof(Brush), typeof(PaneDetailHeader),
            new PropertyMetadata(null));

    public static readonly DependencyProperty TileFillProperty =
        DependencyProperty.Register(nameof(TileFill), typeof(Brush), typeof(PaneDetailHeader),
            new PropertyMetadata(null));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(PaneDetailHeader),
            new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty TitleContentProperty =
        DependencyProperty.Register(nameof(TitleContent), typeof(object), typeof(PaneDetailHeader),
            new PropertyMetadata(null, Changed));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(PaneDetailHeader),
            new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty SubtitleContentProperty =
        DependencyProperty.Register(nameof(SubtitleContent), typeof(object), typeof(PaneDetailHeader),
            new PropertyMetadata(null, Changed));

    public static readonly DependencyProperty TrailingProperty =
        DependencyProperty.Register(nameof(Trailing), typeof(object), typeof(PaneDetailHeader),
            new PropertyMetadata(null));

    /// <summary>
    /// An empty key means no key, and Tint or TileFill is left as set by hand.
    /// </summary>
    private string _tintKey = string.Empty;
    private string _tileFillKey = string.Empty;

    public PaneDetailHeader()
    {
        // Keys are resolved again once the header is loaded and on every theme change, so a brush
        // from one theme is never left in place under another.
        Loaded += (_, _) => ApplyKeys();
        ActualThemeChanged += (_, _) => ApplyKeys();
    }

    // A theme resource key (PrefabAccent, PrefabSuccess, and so on) that
    // Tint is resolved from under the host's theme, again whenever the theme
    // changes. While a key is set it overwrites a hand-set Tint.
    public string TintKey
    {
        get => _tintKey;
        set
        {
            // Null becomes empty. That stops key lookups but leaves the last resolved brush in
            // place.
            _tintKey = value ?? string.Empty;
            ApplyKeys();
        }
    }

    // The same for TileFill.
    public string TileFillKey
    {
        get => _tileFillKey;
        set
        {
            // Setting a key resolves it at once, and resolves it again on later Loaded and theme
            // changes.
            _tileFillKey = value ?? string.Empty;
            ApplyKeys();
        }
    }

    // A glyph character drawn in the tile.
    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public Brush? Tint
    {
        get => (Brush?)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    public Brush? TileFill
    {
        get => (Brush?)GetValue(TileFillProperty);
        set => SetValue(TileFillProperty, value);
    }

    // The title as a string, shown while TitleContent is null.
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    // Any element type, including a TextBlock bound to a live property.
    // When set, it is shown in place of the Title text.
    public object? TitleContent
    {
        get => GetValue(TitleContentProperty);
        set => SetValue(TitleContentProperty, value);
    }

    // The subtitle as a string, shown while SubtitleContent is null and the
    // string is not empty.
    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    // Any element type; when set, it is shown in place of the Subtitle text.
    public object? SubtitleContent
    {
        get => GetValue(SubtitleContentProperty);
        set => SetValue(SubtitleContentProperty, value);
    }

    // An optional control at the trailing end of the header.
    public object? Trailing
    {
        get => GetValue(TrailingProperty);
        set => SetValue(TrailingProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs _)
        => ((PaneDetailHeader)sender).Show();

    private void ApplyKeys()
    {
        // Each key is applied only when set. One key can be set without the other.
        if (_tintKey.Length > 0)
        {
            Tint = Themed.Brush(this, _tintKey);
        }
        if (_tileFillKey.Length > 0)
        {
            TileFill = Themed.Brush(this, _tileFillKey);
        }
    }

    private void Show()
    {
        // The parts are looked up on each call. If any part is missing, visibility is left as the
        // template gives it.
        if (GetTemplateChild("TitleText") is not UIElement title
            || GetTemplateChild("TitlePresenter") is not UIElement titleSwap
            || GetTemplateChild("SubtitleText") is not UIElement subtitle
            || GetTemplateChild("SubtitlePresenter") is not UIElement subtitleSwap)
        {
            return;
        }
        // TitleContent wins. Exactly one of the text and the presenter shows.
        title.Visibility = Shown(TitleContent is null);
        titleSwap.Visibility = Shown(TitleContent is not null);
        // With no SubtitleContent and an empty Subtitle, neither part shows, so no blank line
        // takes up space.
        subtitle.Visibility = Shown(SubtitleContent is null && !string.IsNullOrEmpty(Subtitle));
        subtitleSwap.Visibility = Shown(SubtitleContent is not null);
    }

    private static Visibility Shown(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;
}
