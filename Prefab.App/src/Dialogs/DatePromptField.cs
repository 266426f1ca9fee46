using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Dialogs;

/// <summary>
/// A date, picked on a calendar. It is read from and written back in the variable's own format
/// (VariableResolver.ReadDate and WriteDate); "today" reads as today, and no date reads as empty.
/// </summary>
public sealed class DatePromptField : PromptField
{
    private readonly CalendarDatePicker _picker;
    private readonly VariableResolver _resolver;

    public DatePromptField(TemplateVariable variable, string value, VariableResolver resolver) : base(variable)
    {
        _resolver = resolver;
        _picker = PaneFields.With(new CalendarDatePicker
        {
            CornerRadius = new CornerRadius(6),
            HorizontalAlignment = HorizontalAlignment.Stretch,
        }, PrefabFont.Body);
        if (variable.Placeholder is { Length: > 0 } hint) _picker.PlaceholderText = hint;
        AutomationProperties.SetName(_picker, variable.Label);
        Write(value);
        // Hooked after the first Write, so building the field raises no Changed.
        _picker.DateChanged += (_, _) => RaiseChanged();
        View = Ringed(_picker);
    }

    public override FrameworkElement View { get; }
    public override Control FocusTarget => _picker;
    public override IReadOnlyList<Control> Controls => [_picker];

    public override string Read() => _picker.Date is { } day ? _resolver.WriteDate(day.DateTime, Variable) : string.Empty;

    public override void Write(string value) =>
        _picker.Date = _resolver.ReadDate(value, Variable) is { } day ? new DateTimeOffset(day) : null;
}
