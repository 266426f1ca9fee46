using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Placeholders;

namespace Prefab.App.Dialogs;

/// <summary>
/// The create dialog: a template's questions (PromptForm, with Fill from Preset and Clear Fields)
/// under its title and where it will be created. Create checks the answers; while they are refused
/// the dialog stays open with each problem marked. Accepted answers are remembered for next time.
/// </summary>
public static class DeployPrompt
{
    /// <summary>The same modal width the other Prefab dialogs use.</summary>
    private const double Width = 440;
    private const string Create = "Create";

    /// <summary>The values to create with, or null when the dialog was closed without creating.</summary>
    public static async Task<IReadOnlyDictionary<string, string>?> AskAsync(
        XamlRoot root, DeployPromptModel model, VariableResolver resolver, string targetPath)
    {
        var form = new PromptForm(model, resolver);
        var dialog = new PrefabDialog(root, model.Title, Width) { FootLine = true };
        var heading = PrefabDialog.Heading(model.Title, DeployPromptModel.DestinationText(targetPath), PrefabFont.Heading);
        heading.Margin = new Thickness(24, 24, 24, 12);
        dialog.Header = heading;
        dialog.Body = new ScrollViewer
        {
            Content = new Border { Child = form.View, Padding = new Thickness(24, 4, 24, 16) },
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            IsTabStop = false,
        };
        // Empty until Create is refused; then it says why.
        var refused = PaneFields.Line(string.Empty, PrefabFont.Caption, "PrefabDestructiveTextBrush");
        dialog.FootNote = refused;
        dialog.AddButton(Create, PrefabButtonRole.Primary, isDefault: true);
        dialog.AddButton("Cancel", PrefabButtonRole.Secondary);
        dialog.InitialFocus = form.FirstField;
        dialog.Refuses = label =>
        {
            if (label != Create) return false;
            var refusal = model.Check(form.CurrentValues());
            form.ShowProblems(refusal);
            refused.Text = refusal?.Message ?? string.Empty;
            if (refusal is { Problems: [var first, ..] }) form.Focus(first.Key);
            return refusal is not null;
        };

        return await dialog.ShowAsync() == Create ? model.Finish(form.CurrentValues()) : null;
    }
}
