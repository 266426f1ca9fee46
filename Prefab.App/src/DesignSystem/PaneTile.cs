using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.DesignSystem;

/// <summary>
/// One spec's recognizable mark on the About panes: a glyph at the about-page
/// weight, either floating bare (Link) or on a rounded tile (22px Document, 28px
/// Listing): a quiet accent wash behind the spec's tint, or the spec itself once
/// the spec has a voice in the app.
/// </summary>
public sealed class PaneTile : Control
{
    /// <summary>
    /// Glyph defaults to an empty string rather than null, so template bindings always receive a
    /// string.
    /// </summary>
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(PaneTile),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TintProperty =
        DependencyProperty.Register(nameof(Tint), typeof(Brush), typeof(PaneTile),
            new PropertyMetadata(null));

    /// <summary>The spec's own home color; null keeps it in the accent's voice.</summary>
    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(PaneTile),
            new PropertyMetadata(null, Changed));

    /// <summary>
    /// Size defaults to 24, below the 32 threshold in Show, so an unsized tile gets the 6px corners
    /// and 13px glyph.
    /// </summary>
    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register(nameof(Size), typeof(double), typeof(PaneTile),
            new PropertyMetadata(24d, Changed));

    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public Brush? Tint { get => (Brush?)GetValue(TintProperty); set => SetValue(TintProperty, value); }
    public Brush? Fill { get => (Brush?)GetValue(FillProperty); set => SetValue(FillProperty, value); }
    public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    /// <summary>
    /// Shared by Fill and Size, the two properties that change the visual state or the measured
    /// geometry; Glyph and Tint take no callback.
    /// </summary>
    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change) => ((PaneTile)sender).Show();

    private void Show()
    {
        // The visual state is set before the template-part check, so Washed versus Filled still
        // applies when a part is missing.
        VisualStateManager.GoToState(this, Fill is null ? "Washed" : "Filled", false);
        // Before the template is applied, or if any named part is missing, Show returns here;
        // OnApplyTemplate calls it again once the parts exist.
        if (GetTemplateChild("Root") is not Grid root ||
            GetTemplateChild("Wash") is not Border wash ||
            GetTemplateChild("Solid") is not Border solid ||
            GetTemplateChild("Icon") is not FontIcon icon) return;
        // Worked values: a 28px tile keeps 6px corners and a 13px glyph, while 32 or more gets 8px
        // corners and a 16px glyph.
        bool generous = Size >= 32;
        CornerRadius shape = new(generous ? 8 : 6);
        root.Width = Size;
        root.Height = Size;
        wash.CornerRadius = shape;
        solid.CornerRadius = shape;
        icon.FontSize = generous ? 16 : 13;
    }
}
