using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Dialogs;

/// <summary>A multi-select set: one check box per option.</summary>
public sealed class OptionsPromptField : PromptField {
    /// <summary>A section's height - the same as its sidebar row, so a list reads as one run of equal-height rows.</summary>
    private const double RowHeight = 28;

    private readonly List<(string Option, CheckBox Box)> _boxes = [];
    /// <summary>
    /// FocusTarget returns this box when the variable has no options, so FocusTarget is never null.
    /// The box is never added to the view.
    /// </summary>
    private readonly CheckBox _nothing = new();

    public OptionsPromptField(TemplateVariable variable, string value) : base(variable) {
        // A plain panel has no automation peer, so the AutomationProperties.Name below would land on nothing.
        var group = new OptionGroup { Spacing = 0 };
        AutomationProperties.SetName(group, variable.Label);
        // A picked value that matches no listed option gets no box, so Read will not return it.
        var picked = PlaceholderOptions.PickedOptions(variable, value).Picked.ToHashSet();
        // With null Options the group is empty and Read joins nothing.
        foreach (var option in variable.Options ?? []) {
            var box = new CheckBox {
                Content = option,
                IsChecked = picked.Contains(option),
                MinHeight = RowHeight,
                Padding = new(8, 0, 0, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            box = PaneFields.With(box, PrefabFont.Body);
            // Checking and unchecking both raise a change. Write sets IsChecked, so it raises one
            // change for each box it flips.
            box.Checked += (_, _) => RaiseChanged();
            box.Unchecked += (_, _) => RaiseChanged();
            _boxes.Add((option, box));
            group.Children.Add(box);
        }
        View = Ringed(group);
    }

    public override FrameworkElement View { get; }
    public override Control FocusTarget => _boxes.Count > 0 ? _boxes[0].Box : _nothing;
    public override IReadOnlyList<Control> Controls => [.. _boxes.Select(pair => pair.Box)];

    /// <summary>
    /// Picked options are joined in the options' own order, not in the order they were clicked.
    /// </summary>
    public override string Read() => PlaceholderOptions.JoinedOptions(
        Variable, _boxes.Where(pair => pair.Box.IsChecked == true).Select(pair => pair.Option));

    public override void Write(string value) {
        // Every option missing from the value is unchecked, so Write replaces the whole selection.
        var picked = PlaceholderOptions.PickedOptions(Variable, value).Picked.ToHashSet();
        foreach (var (option, box) in _boxes) {
            box.IsChecked = picked.Contains(option);
        }
    }

    /// <summary>A plain panel has no automation identity; this one names itself a group.</summary>
    private sealed class OptionGroup : StackPanel {
        protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

        private sealed class Peer(OptionGroup owner) : FrameworkElementAutomationPeer(owner) {
            protected override AutomationControlType GetAutomationControlTypeCore()
                => AutomationControlType.Group;

            /// <summary>
            /// This is the class name that UI Automation clients see for the group.
            /// </summary>
            protected override string GetClassNameCore() => nameof(OptionGroup);
        }
    }
}
