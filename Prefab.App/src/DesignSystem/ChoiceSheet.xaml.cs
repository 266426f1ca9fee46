using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using WinRT;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A sheet of the choice controls, for review: tiles, segmented controls and
/// card grids, wide and narrow. Nothing here is stored; the last choice made
/// is shown in a line of text.
///
/// Code-behind because the segmented controls are built in code and every
/// choice is wired to that line.
/// </summary>
public sealed partial class ChoiceSheet : UserControl
{
    public ChoiceSheet()
    {
        // Show must come after InitializeComponent, because the named cards exist only then.
        InitializeComponent();

        // The starting state, shown without announcing it.
        LiveWatch.Show(true);
        NarrowWatch.Show(true);
        LiveRename.Show(true);

        // The first segment starts chosen. The callback receives the zero-based index.
        SegmentHost.Children.Add(ChoicePanel.Segments("If that name is taken",
            ["Add a number", "Leave it alone"], 0, index => Say($"segment {index} of the first row")));

        SegmentHost.Children.Add(ChoicePanel.Segments("Convert to",
            ["JPEG", "PNG", "HEIC"], 1, index => Say($"segment {index} of the second row")));

        // Handlers are added after the Show calls above, so the starting state never reaches the
        // line of text.
        foreach (var panelChoice in new[] { LiveCards, NarrowCards, LiveTiles }.SelectMany(panel =>
            panel.Children.OfType<ChoiceButton>()))
            panelChoice.Chosen += (chosen, _) => Say("chose " + ((ChoiceButton)chosen).Title);
    }

    private void Say(string what) => Said.Text = "Last: " + what;
}
