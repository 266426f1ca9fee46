/*
 * Builds the question form for one template from a DeployPromptModel: an optional header holding
 * preset and clear buttons, then one row per question in the model's order, each with a field
 * chosen by the variable's type and filled with its starting value. Every field's Changed event
 * calls Refresh, which gathers all current values, asks the model which keys are hidden, and
 * collapses those rows. Clear and Fill write new values and then Refresh, so the rows that show
 * always follow the values. Rows and model.Questions share indices, and Clear depends on that.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Dialogs;

/// <summary>One template's questions, laid out and ready to ask and answer them.</summary>
public sealed class PromptForm {
    private const double RowGap = 14;

    private readonly DeployPromptModel _model;
    /// <summary>
    /// Replaced on every Refresh; the ordinal comparer makes key lookups case-sensitive.
    /// </summary>
    private ISet<string> _hidden = new HashSet<string>(System.StringComparer.Ordinal);

    public PromptForm(DeployPromptModel model, VariableResolver resolver) {
        _model = model;
        StackPanel form = new() { Spacing = RowGap };
        if (model.OffersPresets || model.OffersClear)
            form.Children.Add(Header());

        List<PromptRow> rows = [];
        foreach (PromptQuestion question in model.Questions) {
            PromptField input = PromptField.For(question.Variable, question.Start, resolver);
            PromptRow row = new(question.Variable, input);
            // Any edit re-evaluates visibility, so a row that depends on another field's value
            // appears or disappears as soon as that field changes.
            input.Changed += Refresh;
            rows.Add(row);
            form.Children.Add(row.View);
        }

        Rows = rows;
        View = form;
        // Runs only after Rows is assigned, because Refresh walks Rows; this sets the first
        // visibility from the starting values.
        Refresh();
    }

    public FrameworkElement View { get; }

    public IReadOnlyList<PromptRow> Rows { get; }

    public PrefabButton? PresetButton { get; private set; }
    public PrefabButton? ClearButton { get; private set; }

    public IReadOnlyDictionary<string, string> CurrentValues() {
        Dictionary<string, string> values = new(System.StringComparer.Ordinal);
        // If two rows share a key, the later row's value wins.
        foreach (PromptRow row in Rows)
            values[row.Field.Key] = row.Field.Read();
        return values;
    }

    public void Refresh() {
        _hidden = _model.Hidden(CurrentValues());
        foreach (PromptRow row in Rows)
            row.IsHidden = DeployPromptModel.IsHidden(row.Variable, _hidden);
    }

    public void ShowProblems(PromptRefusal? refusal) {
        // A row with no matching problem, or every row when refusal is null, gets a null Value,
        // which SetProblem takes as clearing its mark.
        foreach (PromptRow row in Rows)
            row.SetProblem(refusal?.Problems.FirstOrDefault(problem => problem.Key == row.Field.Key).Value);
    }

    public void Focus(string key) {
        // A key that matches no row is ignored.
        PromptRow? row = Rows.FirstOrDefault(r => r.Field.Key == key);
        row?.Field.FocusTarget.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Null when there are no rows or every row is hidden.
    /// </summary>
    public Control? FirstField => Rows.FirstOrDefault(row => !row.IsHidden)?.Field.FocusTarget;

    /// <summary>Puts every field back to the template's default and takes away the marks of a refused attempt.</summary>
    public void Clear() {
        // Rows[i] answers Questions[i] because the constructor adds exactly one row per question,
        // in order.
        for (int i = 0; i < Rows.Count; i++) {
            PromptField field = Rows[i].Field;
            string value = _model.Questions[i].Default;
            // For example, a default of "Blue" with options Red and Green is written as "Red"; a
            // list with no options gets the empty string.
            if (field is SelectionPromptField) {
                // A list is written from its own options or it reads as not having an answer.
                if (SelectionPromptField.Index(field.Variable.Options ?? [], value) < 0)
                    value = field.Variable.Options is { Count: > 0 } ? field.Variable.Options[0] : string.Empty;
            }
            field.Write(value);
        }
        // Takes away every row's mark and note, then recomputes the hidden rows from the defaults
        // just written.
        ShowProblems(null);
        Refresh();
        FirstField?.Focus(FocusState.Programmatic);
    }

    private void Fill(ValuePreset preset) {
        // Only keys the preset fills are written; every other field keeps what was typed.
        IReadOnlyDictionary<string, string> filled = _model.Filling(preset);
        foreach (PromptRow row in Rows)
            if (filled.TryGetValue(row.Field.Key, out string? value))
                row.Field.Write(value);
        Refresh();
    }

    private Grid Header() {
        Grid panel = new();

        if (_model.OffersPresets) {
            MenuFlyout flyout = new() { Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedLeft };
            foreach (ValuePreset preset in _model.Presets) {
                MenuFlyoutItem item = new() { Text = preset.Name };
                item.Click += (_, _) => Fill(preset);
                flyout.Items.Add(item);
            }

            PresetButton = new PrefabButton {
                Content = "Fill from Preset",
                Size = PrefabButtonSize.Small,
                ShowsChevron = true,
                Flyout = flyout,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            ToolTipService.SetToolTip(PresetButton, "Fill the fields from a saved set of values");
            panel.Children.Add(PresetButton);
        }

        if (_model.OffersClear) {
            // Right alignment in the same Grid puts this button at the opposite end of the row
            // from the preset button.
            ClearButton = new PrefabButton { Content = "Clear Fields", Size = PrefabButtonSize.Small, HorizontalAlignment = HorizontalAlignment.Right };
            ToolTipService.SetToolTip(ClearButton, "Start from the template's defaults instead of what was typed last time");
            ClearButton.Click += (_, _) => Clear();
            panel.Children.Add(ClearButton);
        }

        return panel;
    }
}
