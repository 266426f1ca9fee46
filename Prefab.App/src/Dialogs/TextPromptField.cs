/*
 * Shows one template variable as a single text box; Read and Write pass its text through
 * unchanged, and changes are reported by handing RaiseChanged to PaneFields.WhenTyped.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Dialogs;

public sealed class TextPromptField : PromptField
{
    private readonly TextBox _box;

    public TextPromptField(TemplateVariable variable, string value) : base(variable)
    {
        _box = PromptField.Box(variable.Placeholder, variable.Label);
        _box.Text = value;
        PaneFields.WhenTyped(_box, RaiseChanged);
        // View is whatever Ringed wraps around the box, while FocusTarget and Controls name the
        // inner box itself.
        View = Ringed(_box);
    }

    public override FrameworkElement View { get; }
    public override Control FocusTarget => _box;
    public override IReadOnlyList<Control> Controls => [_box];
    public override string Read() => _box.Text;
    public override void Write(string value) => _box.Text = value;
}
