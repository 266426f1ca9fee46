/*
 * Shows one template variable as a check box: the starting string becomes a checked state through
 * PromptField.IsYes, each check or uncheck calls RaiseChanged, and Read turns the state back into
 * text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Dialogs;

public sealed class TogglePromptField : PromptField
{
    private readonly CheckBox _box;

    public TogglePromptField(TemplateVariable variable, string value) : base(variable)
    {
        _box = PaneFields.With(new CheckBox
        {
            IsChecked = PromptField.IsYes(value),
            // A yes or no prompt with no example still needs words beside the box.
            Content = variable.Placeholder is { Length: > 0 } label ? label : "Yes",
        }, PrefabFont.Body);
        AutomationProperties.SetName(_box, variable.Label);
        _box.Checked += (_, _) => RaiseChanged();
        _box.Unchecked += (_, _) => RaiseChanged();
    }

    public override FrameworkElement View => _box;
    public override Control FocusTarget => _box;
    public override IReadOnlyList<Control> Controls => [_box];
    /// <summary>
    /// Read gives only "true" or "false", whatever string the constructor or Write was given, and a
    /// null IsChecked reads as "false".
    /// </summary>
    public override string Read() => _box.IsChecked is true ? "true" : "false";
    public override void Write(string value) => _box.IsChecked = PromptField.IsYes(value);
}
