using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;

namespace Prefab.App.Library;

/// <summary>
/// The Library window's rendered states as one design frame: the filter pills and tag chips in their
/// resting, hover, and on states, with an inactive library row behind them.
/// </summary>
public sealed partial class LibrarySheet : UserControl
{
    /// <summary>Builds the filter pills and the tag chips, the frame's fixed content.</summary>
    public LibrarySheet()
    {
        InitializeComponent();
        // The row behind the controls is drawn as if its window were inactive.
        BehindRow.IsWindowActive = false;
        // The pills are added in display order. The first and last are the same All pill, resting
        // and then hovered, so both states show in one frame.
        Pills.Children.Add(Filter("All", "\uE8A9", 5, true, PrefabForcedState.None));
        Pills.Children.Add(Filter("Favourites", "\uE734", 1, false, PrefabForcedState.None));
        // Recent takes its glyph from LibraryWords, unlike the others, which pass a fixed glyph
        // code.
        Pills.Children.Add(Filter("Recent", LibraryWords.Glyph(LibrarySection.Recent), 5, false, PrefabForcedState.Hover));
        Pills.Children.Add(Filter("Starters", "\uE7B8", 0, false, PrefabForcedState.None));
        Pills.Children.Add(Filter("All", "\uE8A9", 5, true, PrefabForcedState.Hover));
        Chips.Children.Add(Chip("javascript", 1, false, PrefabForcedState.None));
        Chips.Children.Add(Chip("node", 1, false, PrefabForcedState.Hover));
        Chips.Children.Add(Chip("client", 3, true, PrefabForcedState.None));
    }

    /// <summary>One filter pill, built the way the assembled window builds it: the quiet role, a small gap.</summary>
    private static PrefabButton Filter(string name, string glyph, int count, bool on, PrefabForcedState state)
    {
        (StackPanel content, TextBlock pill, TextBlock pillCount) = LibraryView.CountedLabel(6);
        pill.Text = name;
        pillCount.Text = count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        // A zero count hides its number, as the Starters pill shows. Chips below always show
        // theirs.
        pillCount.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
        PrefabButton button = new()
        {
            Role = PrefabButtonRole.Quiet,
            Glyph = glyph,
            Content = content,
            IsOn = on,
            ForcedState = state
        };
        // The spoken name carries the count, so screen readers hear it even when the number is
        // hidden.
        AutomationProperties.SetName(button, LibraryWords.Spoken(name, count));
        return button;
    }

    /// <summary>One tag chip, the small size the assembled filter row uses.</summary>
    private static PrefabButton Chip(string tag, int count, bool on, PrefabForcedState state)
    {
        (StackPanel content, TextBlock chip, TextBlock chipCount) = LibraryView.CountedLabel(4);
        chip.Text = tag;
        chipCount.Text = count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        PrefabButton button = new()
        {
            Size = PrefabButtonSize.Small,
            Role = on ? PrefabButtonRole.Primary : PrefabButtonRole.Secondary,
            Content = content,
            IsOn = on,
            ForcedState = state
        };
        AutomationProperties.SetName(button, LibraryWords.Spoken(tag, count));
        return button;
    }
}
