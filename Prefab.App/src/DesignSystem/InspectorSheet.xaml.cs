using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

// A sample inspector sheet: rows, a toggle row, a link, a chip and a
// renamable header, each reporting what was last done to it in a line of text.
public sealed partial class InspectorSheet : UserControl
{
    public InspectorSheet()
    {
        InitializeComponent();
        Renamable.Renamed += (_, name) =>
        {
            // The header never updates its own Title. Without this line it would keep showing the
            // old name.
            Renamable.Title = name;
            Say("renamed to " + name);
        };
    }

    private void OnRow(object sender, RoutedEventArgs args)
    {
        Say("pressed " + AutomationProperties.GetName((DependencyObject)sender));
    }

    private void OnToggleRow(object sender, RoutedEventArgs args)
    {
        // The row does not flip itself, so the click handler flips IsOn.
        ToggleRow.IsOn = !ToggleRow.IsOn;
        Say("toggle row " + (ToggleRow.IsOn ? "on" : "off"));
    }

    private void Say(string what)
    {
        Last.Text = "Last: " + what;
    }
}
