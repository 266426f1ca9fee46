using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The title bar's primary action: an icon and a name, exposed as one split button.
/// </summary>
/// <remarks>
/// <para>
/// The visible icon and label are found by name in the template and drawn from
/// <see cref="Glyph"/> and the button's content.
/// </para>
/// <para>
/// The accessible name follows the content, but it is rewritten only while it is empty or still
/// the name this control last wrote, so a caller that labels the button itself is never overwritten.
/// </para>
/// </remarks>
public sealed class PrefabSplitButton : SplitButton
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(PrefabSplitButton), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty MenuTitleProperty =
        DependencyProperty.Register(nameof(MenuTitle), typeof(string), typeof(PrefabSplitButton), new PropertyMetadata(string.Empty, Changed));

    /// <summary>
    /// The accessible name this control last wrote, compared against the current name so a name set
    /// by a caller is left alone.
    /// </summary>
    private string _writtenName = string.Empty;

    public PrefabSplitButton()
    {
        // Keep the label and the accessible name in step with the content.
        RegisterPropertyChangedCallback(ContentProperty, (_, _) => Show());

        // Only the visible drawing is dimmed when the button is disabled.
        IsEnabledChanged += (_, _) => Show();
    }

    /// <summary>
    /// Sets or retrieves the text that renders as a glyph icon.
    /// </summary>
    public string? Glyph
    {
        get { return (string?)GetValue(GlyphProperty); }
        set { SetValue(GlyphProperty, value); }
    }

    /// <summary>
    /// Sets or retrieves the fuller description of the action, announced as help text and shown as the drop-down's tooltip.
    /// </summary>
    public string? MenuTitle
    {
        get { return (string?)GetValue(MenuTitleProperty); }
        set { SetValue(MenuTitleProperty, value); }
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Runs after the template exists so the named parts are found; earlier calls only update
        // the accessible name.
        Show();
    }

    /// <summary>
    /// Glyph and MenuTitle share this callback, so any change redraws everything from current
    /// values.
    /// </summary>
    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        ((PrefabSplitButton)sender).Show();
    }

    private void Show()
    {
        // Only string content gives a label; any other content yields an empty label and, when
        // unclaimed, an empty accessible name.
        string text = Content is string value ? value : string.Empty;

        string current = AutomationProperties.GetName(this);
        // An empty name or our own previous value means no caller has labelled the button, so it
        // is safe to follow the content; any other value stays.
        if (string.IsNullOrEmpty(current) || current == _writtenName)
        {
            _writtenName = text;
            AutomationProperties.SetName(this, text);
        }
        // Help text is set on every call, so a caller's help text is replaced by MenuTitle,
        // including null.
        AutomationProperties.SetHelpText(this, MenuTitle);

        // The template parts are read by name; until the template is applied they are absent.
        if (GetTemplateChild("RootGrid") is Grid root &&
            GetTemplateChild("Icon") is FontIcon icon &&
            GetTemplateChild("LabelText") is TextBlock label &&
            GetTemplateChild("SecondaryButton") is Button dropdown)
        {
            icon.Glyph = Glyph;
            icon.Visibility = string.IsNullOrEmpty(Glyph) ? Visibility.Collapsed : Visibility.Visible;
            label.Text = text;

            // The drop-down part shows the full description as its tooltip.
            ToolTipService.SetToolTip(dropdown, string.IsNullOrEmpty(MenuTitle) ? null : MenuTitle);
            // Dimming the root grid leaves the accessible tree untouched; a disabled button keeps
            // its name and help text.
            root.Opacity = IsEnabled ? 1.0 : ButtonMetrics.DisabledOpacity;
        }
    }
}
