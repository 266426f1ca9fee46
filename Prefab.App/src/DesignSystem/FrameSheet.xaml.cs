/*
 * Builds a sample sheet of the design-system controls in fixed states and wires their events so
 * the latest one is written into the Said text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

// A sheet showing the design-system controls in their states, reporting
// the last event they raise.
public sealed partial class FrameSheet : UserControl
{
    public FrameSheet()
    {
        InitializeComponent();
        // These lists show a row with the "selected" id as selected.
        StateRows.ApplySelection("selected");
        SelectedHoverRows.ApplySelection("selected");
        InactiveRows.ApplySelection("selected");
        // Deferred to Loaded so that these rows show their inactive-window selection once the
        // sheet is on screen.
        Loaded += (_, _) => InactiveRows.SetWindowActive(false);
        // Select raises no SelectionChanged, and the handler is attached only afterwards anyway.
        Sample.Select("client");
        Sample.SelectionChanged += (_, id) => Say($"selected {id ?? "nothing"}");
        Sample.SearchChanged += (_, text) => Say($"search \"{text}\"");
        Sample.PanelWidthChanged += (_, width) => Say($"panel {width:0}");
        SampleGlobal.RowInvoked += (_, row) => Say($"pressed {row.Id}");
        SampleBuiltIn.RowInvoked += (_, row) => Say($"pressed {row.Id}");
        FoldOpen.RowInvoked += (_, row) => Say($"pressed {row.Id}");
        foreach (var folded in new[] { SampleGlobal, SampleBuiltIn, FoldOpen, FoldShut })
            folded.ExpandedChanged += (s, open) => Say($"{s.Title} {(open ? "open" : "folded")}");
        LiveSearch.TextChanged += (_, text) => Say($"live search \"{text}\"");
        LiveSplit.Click += (_, _) => Say("Add Action clicked");
        SampleAdd.Click += (_, _) => Say("Add Placeholder clicked");
    }

    /// <summary>
    /// Each event overwrites the previous message, so only the last one is shown.
    /// </summary>
    void Say(string what) => Said.Text = $"Last: {what}";
}
