/*
 * Templated WinUI controls for section headings, labeled form rows, cards and statistic tiles.
 * SectionHeader and FormRow route every registered property change through a shared static
 * callback into a private Show method, and also call Show from OnApplyTemplate, because property
 * values can change before the template parts exist; Show returns early until all of its named
 * parts are found. FormRow also writes its Title and its Help or Error text into the automation
 * properties of its content. StatTile builds an accessible name from its value and label and,
 * through CombinedTextPeer, presents itself to assistive technology as one text element.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Heading with two title renderings from the template: an uppercased overline with an optional
/// icon, or a plain heading, chosen by Kind, plus an optional subtitle and accessory presenter.
/// </summary>
public sealed class SectionHeader : Control
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(SectionHeader), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(SectionHeaderKind), typeof(SectionHeader),
        new PropertyMetadata(SectionHeaderKind.Overline, Changed));

    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(SectionHeader), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register(
        nameof(Subtitle), typeof(string), typeof(SectionHeader), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty AccessoryProperty = DependencyProperty.Register(
        nameof(Accessory), typeof(object), typeof(SectionHeader), new PropertyMetadata(null, Changed));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public SectionHeaderKind Kind
    {
        get => (SectionHeaderKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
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

    /// <summary>
    /// Shared by all five properties, so any change redraws the whole header rather than only the
    /// part that changed.
    /// </summary>
    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((SectionHeader)sender).Show();
    }

    private void Show()
    {
        // All five parts must be present; if any is missing, nothing is updated, which also covers
        // calls made before the template is applied.
        if (GetTemplateChild("OverlineTitle") is not TextBlock overline ||
            GetTemplateChild("HeadingTitle") is not TextBlock heading ||
            GetTemplateChild("Icon") is not FontIcon icon ||
            GetTemplateChild("SubtitleText") is not TextBlock details ||
            GetTemplateChild("AccessoryPresenter") is not ContentPresenter accessory)
        {
            return;
        }

        var overlined = Kind == SectionHeaderKind.Overline;
        // The display text is uppercased with the current culture, but the automation name keeps
        // the original Title, so the name read aloud keeps its original casing.
        overline.Text = Title.ToUpper(CultureInfo.CurrentCulture);
        AutomationProperties.SetName(overline, Title);
        overline.Visibility = overlined ? Visibility.Visible : Visibility.Collapsed;
        heading.Text = Title;
        heading.Visibility = overlined ? Visibility.Collapsed : Visibility.Visible;
        icon.Glyph = Glyph;
        // The icon shows only in the Overline kind and only when Glyph is non-empty; a Heading
        // header never shows it even if Glyph is set.
        icon.Visibility = overlined && !string.IsNullOrEmpty(Glyph) ? Visibility.Visible : Visibility.Collapsed;
        details.Text = Subtitle;
        details.Visibility = string.IsNullOrEmpty(Subtitle) ? Visibility.Collapsed : Visibility.Visible;
        // Only visibility is handled here; a null accessory collapses the presenter so it adds no
        // space.
        accessory.Visibility = Accessory is null ? Visibility.Collapsed : Visibility.Visible;
    }
}

/// <summary>
/// Wraps one input control with a title, help text and error line, arranged either stacked or side
/// by side in the template's grid.
/// </summary>
public sealed class FormRow : ContentControl
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(FormRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty HelpProperty = DependencyProperty.Register(
        nameof(Help), typeof(string), typeof(FormRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register(
        nameof(Error), typeof(string), typeof(FormRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register(
        nameof(Layout), typeof(FormRowLayout), typeof(FormRow), new PropertyMetadata(FormRowLayout.Stacked, Changed));

    /// <summary>
    /// The content element whose automation name this row last set from Title; it lets later Title
    /// changes overwrite that name while leaving a name assigned elsewhere untouched.
    /// </summary>
    private FrameworkElement? _named;

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Help
    {
        get => (string)GetValue(HelpProperty);
        set => SetValue(HelpProperty, value);
    }

    public string Error
    {
        get => (string)GetValue(ErrorProperty);
        set => SetValue(ErrorProperty, value);
    }

    public FormRowLayout Layout
    {
        get => (FormRowLayout)GetValue(LayoutProperty);
        set => SetValue(LayoutProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Show();
    }

    protected override void OnContentChanged(object? oldContent, object? newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((FormRow)sender).Show();
    }

    private void Show()
    {
        if (Content is FrameworkElement control)
        {
            // The name is written only when the element is the one this row named before or has no
            // name yet. For example, a TextBox that already carries its own name keeps it, while
            // one with no name receives Title and is remembered in _named.
            if (ReferenceEquals(control, _named)
                || string.IsNullOrEmpty(AutomationProperties.GetName(control)))
            {
                AutomationProperties.SetName(control, Title);
                _named = control;
            }

            // A non-empty Error replaces Help as the help text, so the current error is what is
            // announced.
            AutomationProperties.SetHelpText(control,
                string.IsNullOrEmpty(Error) ? Help : Error);
        }

        // The automation work above runs before this check, so the content is labeled even when
        // the template parts are not available.
        if (GetTemplateChild("TitleText") is not FrameworkElement title ||
            GetTemplateChild("Presenter") is not FrameworkElement presenter ||
            GetTemplateChild("HelpText") is not FrameworkElement help ||
            GetTemplateChild("ErrorLine") is not FrameworkElement error)
        {
            return;
        }

        help.Visibility = string.IsNullOrEmpty(Help) ? Visibility.Collapsed : Visibility.Visible;
        error.Visibility = string.IsNullOrEmpty(Error) ? Visibility.Collapsed : Visibility.Visible;
        // Stacked layout: every part spans both columns, in rows 0 to 3 as title, control, error,
        // then help; note that error comes before help here but after it in the side-by-side
        // layout.
        if (Layout == FormRowLayout.Stacked)
        {
            Place(title, row: 0, column: 0, columns: 2, margin: new Thickness(0, 0, 0, 6));
            Place(presenter, row: 1, column: 0, columns: 2);
            Place(error, row: 2, column: 0, columns: 2, margin: new Thickness(0, 4, 0, 0));
            Place(help, row: 3, column: 0, columns: 2, margin: new Thickness(0, 4, 0, 0));
            presenter.VerticalAlignment = VerticalAlignment.Stretch;
            return;
        }

        // Side-by-side layout: title, help and error go down column 0, and the control fills
        // column 1 across all three rows with a 16 pixel left gap, aligned to the top.
        Place(title, row: 0, column: 0);
        Place(help, row: 1, column: 0, margin: new Thickness(0, 4, 0, 0));
        Place(error, row: 2, column: 0, margin: new Thickness(0, 4, 0, 0));
        Place(presenter, row: 0, column: 1, rows: 3, margin: new Thickness(16, 0, 0, 0));
        presenter.VerticalAlignment = VerticalAlignment.Top;
    }

    /// <summary>
    /// Sets all four grid attached values and the margin on every call, so switching layouts leaves
    /// no span or margin from the previous one; the default margin is a zero Thickness.
    /// </summary>
    private static void Place(FrameworkElement element, int row, int column,
        int rows = 1, int columns = 1, Thickness margin = default)
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
        Grid.SetRowSpan(element, rows);
        Grid.SetColumnSpan(element, columns);
        element.Margin = margin;
    }
}

/// <summary>
/// Adds no members; its appearance comes from its style and template.
/// </summary>
public sealed class Card : ContentControl
{
}

/// <summary>
/// Glyph and Tint have no change callback; only Value and Label affect the accessible name.
/// </summary>
public sealed class StatTile : Control
{
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(StatTile), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(string), typeof(StatTile), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(string), typeof(StatTile), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty TintProperty = DependencyProperty.Register(
        nameof(Tint), typeof(Brush), typeof(StatTile), new PropertyMetadata(null));

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public Brush? Tint
    {
        get => (Brush)GetValue(TintProperty);
        set => SetValue(TintProperty, value);
    }

    /// <summary>
    /// Replaces the default peer so the tile is reported as a single text element.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new CombinedTextPeer(this);

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var tile = (StatTile)sender;
        // Value "12" and Label "Drafts" give "12 Drafts"; an empty Label gives "12 ", trimmed to
        // "12". The name is set only when one of these properties changes, never from the
        // defaults.
        AutomationProperties.SetName(tile, (tile.Value + " " + tile.Label).Trim());
    }
}

/// <summary>
/// Reports the Text control type and an empty child list, which hides the template's inner text
/// parts from automation so only the owner's name is exposed.
/// </summary>
internal sealed class CombinedTextPeer(FrameworkElement owner) : FrameworkElementAutomationPeer(owner)
{
    protected override AutomationControlType GetAutomationControlTypeCore()
        => AutomationControlType.Text;

    protected override IList<AutomationPeer> GetChildrenCore() => [];
}
