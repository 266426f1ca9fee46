using Prefab.App.DesignSystem;
using Prefab.App.Dialogs;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.Shell;

/// <summary>
/// Renaming a template, shared by the two places that offer it, so the limit and the wording
/// say the same thing in both.
/// </summary>
public static class TemplateRename
{
    /// <summary>
    /// Checked by Accepted on the trimmed text and also set as the TextBox MaxLength, so the dialog
    /// cannot accept more than Accepted allows.
    /// </summary>
    public const int MaximumNameLength = 50;

    /// <summary>
    /// Why renaming a starter differs from renaming your own template: the copy then belongs
    /// to you, and the original stays where it was. Said before the change, so it is no surprise.
    /// </summary>
    public const string StarterNote = "Renaming a starter makes a copy of it that is yours.";

    private const double Width = 360;

    /// <summary>
    /// The trimmed name to use, or null when it is blank or longer than the limit: a template
    /// must keep a name.
    /// </summary>
    public static string? Accepted(string typed)
    {
        var name = typed.Trim();
        // Trim comes first, so "  Notes  " is kept as "Notes" and a name of only spaces comes to
        // length 0 and is refused.
        return name.Length is > 0 and <= MaximumNameLength ? name : null;
    }

    public static string Title(string currentName) => $"Rename “{currentName}”";

    /// <summary>
    /// The new name, asked for in a dialog, or null when cancelled, blank or unchanged.
    /// </summary>
    public static async Task<string?> AskAsync(XamlRoot? root, string currentName, bool isStarter)
    {
        if (root is null)
            return null;

        var dialog = new PrefabDialog(root, Title(currentName), width: Width);
        var heading = PrefabDialog.Heading(
            Title(currentName), isStarter ? StarterNote : null, PrefabFont.Heading);

        var field = PaneFields.With(
            new TextBox { Text = currentName, PlaceholderText = "Name", MaxLength = MaximumNameLength, CornerRadius = new CornerRadius(6) },
            PrefabFont.Body);
        AutomationProperties.SetName(field, "Name");

        dialog.Body = new StackPanel { Spacing = 12, Margin = new Thickness(24, 24, 24, 0), Children = { heading, field } };
        dialog.FootPadding = new Thickness(24, 16, 24, 24);

        var rename = dialog.AddButton(
            "Rename", PrefabButtonRole.Primary, onClick: null, isDefault: true);
        dialog.AddButton("Cancel", PrefabButtonRole.Secondary, onClick: null);

        // Set once before any typing, because WhenTyped only reacts to changes: a blank current
        // name starts with Rename disabled.
        rename.IsEnabled = Accepted(field.Text) is not null;
        PaneFields.WhenTyped(field, () => rename.IsEnabled = Accepted(field.Text) is not null);

        // Focused with the name selected, so typing replaces it: the field holds a name that
        // may be the whole point of the rename, rather than a hint the way Create's does.
        dialog.InitialFocus = field;
        dialog.SelectsInitialText = true;

        // Only the Rename button's label counts as accepting; Cancel and any other way of closing
        // give null.
        if (await dialog.ShowAsync() != "Rename")
            return null;

        var name = Accepted(field.Text);
        // Checked again rather than trusting the disabled button, and a name equal to the current
        // one after trimming counts as no change.
        return name is not null && name != currentName ? name : null;
    }
}
