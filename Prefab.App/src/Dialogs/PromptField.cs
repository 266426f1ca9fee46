using System.Collections.Generic;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Dialogs;

public abstract class PromptField {
    /// <summary>
    /// One ring per Ringed call; ShowProblem shows or hides all of them together, so a field built
    /// from several inputs marks each one.
    /// </summary>
    private readonly List<Border> _rings = [];

    protected PromptField(TemplateVariable variable) => Variable = variable;

    public TemplateVariable Variable { get; }
    public string Key => Variable.Key;

    /// <summary>What to lay in the row. Kept apart from the controls so one Border can hug a toggle's label and box.</summary>
    public abstract FrameworkElement View { get; }

    public abstract Control FocusTarget { get; }

    /// <summary>Every control that carries this field's input, for the stamping that is about the value rather than the control.</summary>
    public abstract IReadOnlyList<Control> Controls { get; }

    /// <summary>
    /// Read and Write use the same string form, so a value read from one field can be written back
    /// to a field of the same type.
    /// </summary>
    public abstract string Read();
    public abstract void Write(string value);

    public event System.Action? Changed;

    protected void RaiseChanged() => Changed?.Invoke();

    /// <summary>Mark the value as refused, or take the mark away.</summary>
    public void ShowProblem(bool refused) {
        foreach (Border ring in _rings)
            ring.Visibility = refused ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The field a variable's type dictates. Adding a type is one case and one class, with no caller changing.</summary>
    public static PromptField For(TemplateVariable variable, string value, VariableResolver? resolver = null) {
        // A Selection variable marked multiple gets a multi-choice field, any other Selection a single
        // list. Unknown types fall back to plain text.
        PromptField field = variable.Type switch {
            VariableType.Date => new DatePromptField(variable, value, resolver ?? new VariableResolver("", "")),
            VariableType.Phone => new PhonePromptField(variable, value),
            VariableType.Address => new AddressPromptField(variable, value),
            VariableType.Selection => variable.IsMultiple ? new OptionsPromptField(variable, value) : new SelectionPromptField(variable, value),
            VariableType.Toggle => new TogglePromptField(variable, value),
            VariableType.MultilineText => new MultilinePromptField(variable, value),
            _ => new TextPromptField(variable, value),
        };

        // Every control in the row carries the variable's rules, so a screen reader finds them on the box, not on the label above it.
        foreach (Control control in field.Controls) {
            AutomationProperties.SetIsRequiredForForm(control, variable.IsRequired);
            string? helpText = variable.HelpText;
            // Help text is set only where the control has none, so a field that set its own help
            // text keeps it.
            if (helpText is { Length: > 0 } && AutomationProperties.GetHelpText(control).Length == 0)
                AutomationProperties.SetHelpText(control, helpText);
        }

        return field;
    }

    protected FrameworkElement Ringed(FrameworkElement control) {
        // Collapsed and not hit-testable, so the ring drawn over the control never takes clicks
        // meant for it.
        Border ring = new() {
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(6),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
        };
        _rings.Add(ring);
        Themed.Bind(ring, Border.BorderBrushProperty, "PrefabDestructiveBrush");
        // The ring is added after the control so it is drawn on top of it in the Grid.
        return new Grid { Children = { control, ring } };
    }

    /// <summary>An input that takes the row's full width, from one place so a row's input never reads as caption text.</summary>
    protected static TextBox Box(string hint, string name) {
        TextBox box = PaneFields.With(new TextBox {
            PlaceholderText = hint ?? string.Empty,
            CornerRadius = new CornerRadius(6),
            HorizontalAlignment = HorizontalAlignment.Stretch,
        }, PrefabFont.Body);
        AutomationProperties.SetName(box, name);
        return box;
    }

    /// <summary>
    /// Only "true" and "yes" in any case, or exactly "1", count as yes. Anything else, including
    /// empty, is no.
    /// </summary>
    public static bool IsYes(string value) => value.Equals("true", System.StringComparison.OrdinalIgnoreCase)
        || value.Equals("yes", System.StringComparison.OrdinalIgnoreCase)
        || value == "1";
}

public sealed class SelectionPromptField : PromptField {
    private readonly ComboBox _list;
    private readonly IReadOnlyList<string> _options;

    public SelectionPromptField(TemplateVariable variable, string value) : base(variable) {
        // With no options the list still holds one empty item, so SelectedIndex 0 is always valid
        // and Read returns "" and not null.
        _options = variable.Options is { Count: > 0 } ? variable.Options : [string.Empty];
        _list = PaneFields.With(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, CornerRadius = new CornerRadius(6) }, PrefabFont.Body);
        foreach (string option in _options)
            _list.Items.Add(option);
        AutomationProperties.SetName(_list, variable.Label);
        // Index 0 is chosen before Write, so a value not among the options leaves the first option
        // selected rather than none.
        _list.SelectedIndex = 0;
        Write(value);
        // Hooked after the first Write, so building the field raises no Changed.
        _list.SelectionChanged += (_, _) => RaiseChanged();

        View = Ringed(_list);
    }

    public override FrameworkElement View { get; }
    public override Control FocusTarget => _list;
    public override IReadOnlyList<Control> Controls => [_list];

    public override string Read() => _list.SelectedItem as string ?? string.Empty;

    public override void Write(string value) {
        int index = Index(_options, value);
        // A value not found leaves the current selection as it is.
        if (index >= 0)
            _list.SelectedIndex = index;
    }

    /// <summary>Where <paramref name="value"/> sits in <paramref name="options"/>, compared the same way the validator compares.</summary>
    public static int Index(IReadOnlyList<string> options, string value) {
        // An empty value never matches, even when an option is empty, so the fallback list of one
        // empty item keeps index 0 through the initial selection and not through a match.
        if (value.Length == 0)
            return -1;
        for (int i = 0; i < options.Count; i++)
            if (options[i] == value)
                return i;
        return -1;
    }
}
