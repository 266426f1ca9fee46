using System;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI.Text;

namespace Prefab.App.DesignSystem;

// Shared helpers that make fields read the same across panes: the bare text
// box style, the trailing switch style, type roles for controls, a keystroke
// hook for text boxes and a themed text line.
public static class PaneFields
{
    // A text box with no ring and no fill at rest, from the application's
    // PrefabBareTextBoxStyle resource.
    public static Style BareTextBoxStyle => (Style)Application.Current.Resources["PrefabBareTextBoxStyle"];

    // The switch style for the trailing end of a row, from the application's
    // PrefabSwitchStyle resource.
    public static Style TrailingSwitchStyle => (Style)Application.Current.Resources["PrefabSwitchStyle"];

    // Applies a type role to a control: its size and weight, and the
    // monospaced font family where the role asks for it.
    public static TControl With<TControl>(this TControl control, TypeRole role)
        where TControl : Control
    {
        // Only size and weight are always set. A role that is not monospaced leaves any font
        // family the control already had.
        control.FontSize = role.Size;
        control.FontWeight = new FontWeight(role.Weight);
        if (role.Monospaced)
        {
            control.FontFamily = (FontFamily)Application.Current.Resources["PrefabFontFamilyMono"];
        }
        return control;
    }

    // Runs the action whenever the box's text changes to something other
    // than what it last held, so a change event that leaves the text as it
    // was does not count.
    public static void WhenTyped(this TextBox box, Action typed)
    {
        // The text is captured when the hook is added, so text already in the box never triggers
        // the action.
        string last = box.Text;
        box.TextChanged += (_, _) =>
        {
            if (box.Text == last)
            {
                return;
            }
            // last is updated before the action runs. If the action sets the box to the text it
            // already has, the nested change returns early.
            last = box.Text;
            typed();
        };
    }

    // A wrapping text line in the given type role, with its foreground bound
    // to the theme resource named by brushKey.
    public static Microsoft.UI.Xaml.Controls.TextBlock Line(string text, TypeRole role, string brushKey)
    {
        // TextBlock is not a Control, so the TypeRoleExtensions overload applies the role, not the
        // With defined above.
        var line = TypeRoleExtensions.With(new Microsoft.UI.Xaml.Controls.TextBlock
        {
            Text = text,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
        }, role);
        // The foreground is bound by key rather than fetched once, so the line follows theme
        // changes.
        Themed.Bind(line, Microsoft.UI.Xaml.Controls.TextBlock.ForegroundProperty, brushKey);
        return line;
    }
}
