using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Prefab.App.DesignSystem;
using Prefab.App.Placeholders;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Dialogs;

/// <summary>
/// A phone number, typed on the phone keyboard where there is one. Until something is typed it shows
/// an example in the variable's style and country; it reads back exactly what was typed, and the
/// check at create (PlaceholderRules) formats it.
/// </summary>
public sealed class PhonePromptField : PromptField
{
    private readonly TextBox _box;

    public PhonePromptField(TemplateVariable variable, string value) : base(variable)
    {
        var example = PhoneNumber.Example(PlaceholderEdits.PhoneStyleOf(variable), PlaceholderEdits.PhoneExampleRegion(variable));
        _box = Box(variable.Placeholder ?? example ?? string.Empty, variable.Label);
        _box.InputScope = new InputScope { Names = { new InputScopeName(InputScopeNameValue.TelephoneNumber) } };
        _box.Text = value;
        PaneFields.WhenTyped(_box, RaiseChanged);
        View = Ringed(_box);
    }

    public override FrameworkElement View { get; }
    public override Control FocusTarget => _box;
    public override IReadOnlyList<Control> Controls => [_box];
    public override string Read() => _box.Text;
    public override void Write(string value) => _box.Text = value;
}
