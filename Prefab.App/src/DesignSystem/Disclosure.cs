using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A collapsed-by-default block: a one-line heading and an optional body folded
/// away until its heading is pressed.
/// </summary>
public sealed class Disclosure : ContentControl
{
    /// <summary>The heading's primary text.</summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(Disclosure),
        new PropertyMetadata(string.Empty, Changed));

    /// <summary>The heading's Segoe MDL2 Assets glyph.</summary>
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(Disclosure),
        new PropertyMetadata(string.Empty, Changed));

    /// <summary>Secondary heading text, shown while the block is collapsed.</summary>
    public static readonly DependencyProperty SummaryProperty = DependencyProperty.Register(
        nameof(Summary), typeof(string), typeof(Disclosure),
        new PropertyMetadata(string.Empty, Changed));

    /// <summary>True draws the summary as a warning.</summary>
    public static readonly DependencyProperty SummaryIsWarningProperty = DependencyProperty.Register(
        nameof(SummaryIsWarning), typeof(bool), typeof(Disclosure),
        new PropertyMetadata(false, Changed));

    /// <summary>True when the body shows.</summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
        nameof(IsExpanded), typeof(bool), typeof(Disclosure),
        new PropertyMetadata(false, Changed));

    private DisclosureHeading? _heading;

    public Disclosure() { }

    /// <summary>The heading's primary text.</summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>The heading's Segoe MDL2 Assets glyph; empty draws none.</summary>
    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    /// <summary>
    /// One secondary line in the heading; hidden while expanded. Empty shows none.
    /// </summary>
    public string Summary
    {
        get => (string)GetValue(SummaryProperty);
        set => SetValue(SummaryProperty, value);
    }

    /// <summary>True draws the <see cref="Summary"/> as a warning; false, informational.</summary>
    public bool SummaryIsWarning
    {
        get => (bool)GetValue(SummaryIsWarningProperty);
        set => SetValue(SummaryIsWarningProperty, value);
    }

    /// <summary>True when the block is expanded and its body visible.</summary>
    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    /// <summary>Raised on every press of the heading, carrying the new value of <see cref="IsExpanded"/>.</summary>
    public event TypedEventHandler<Disclosure, bool>? ExpandedChanged;

    /// <inheritdoc />
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Unhooking the old heading on a template change stops one press from toggling twice.
        if (_heading is not null)
        {
            _heading.Click -= OnHeadingClick;
        }

        _heading = GetTemplateChild("Heading") as DisclosureHeading;
        if (_heading is not null)
        {
            _heading.Click += OnHeadingClick;
        }

        Show();
    }

    private void OnHeadingClick(object sender, RoutedEventArgs args)
    {
        // The event fires only for heading presses; setting IsExpanded in code raises no
        // ExpandedChanged.
        IsExpanded = !IsExpanded;
        ExpandedChanged?.Invoke(this, IsExpanded);
    }

    /// <summary>
    /// Every property change repaints the whole heading and body, so the order of property sets in
    /// markup does not matter.
    /// </summary>
    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((Disclosure)sender).Show();
    }

    private void Show()
    {
        // The summary is blanked while expanded so the heading's help text and line both drop it;
        // the body is then the detail.
        _heading?.Show(Title, Glyph, IsExpanded ? string.Empty : Summary, SummaryIsWarning, IsExpanded);
        // Looked up on each call instead of cached so a replaced template's body is found; before
        // the template applies nothing is found and nothing changes.
        if (GetTemplateChild("Body") is FrameworkElement body)
        {
            body.Visibility = IsExpanded ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
