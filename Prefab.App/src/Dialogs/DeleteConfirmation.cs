using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;

namespace Prefab.App.Dialogs;

/// <summary>Asks before something is deleted. Delete wears the destructive role, and Cancel takes the
/// focus so that Enter does not delete.</summary>
public static class DeleteConfirmation
{
    /// <summary>The narrow width of Prefab's other confirmations.</summary>
    private const double Width = 320;

    /// <summary>Asks to delete what <paramref name="name"/> names; <paramref name="count"/> is how many
    /// items go in all, said when more than one.</summary>
    public static Task<bool> AskAsync(XamlRoot? root, string name, int count = 1)
    {
        var question = $"Delete “{name}”?";
        return AskAsync(root, question, question, count > 1 ? $"{count} items will be deleted." : string.Empty);
    }

    /// <summary>True when Delete was pressed; any other way of closing, or no host to ask in, means no.</summary>
    public static async Task<bool> AskAsync(XamlRoot? root, string title, string heading, string explanation)
    {
        if (root is null) return false;
        var dialog = new PrefabDialog(root, title, Width);
        var body = new StackPanel { Spacing = 4, Margin = new Thickness(20, 20, 20, 0), Children = { PrefabDialog.Heading(heading) } };
        if (explanation.Length > 0)
            body.Children.Add(PaneFields.Line(explanation, PrefabFont.Callout, "PrefabTextSecondaryBrush"));
        dialog.Body = body;
        dialog.AddButton("Delete", PrefabButtonRole.Destructive);
        dialog.InitialFocus = dialog.AddButton("Cancel", PrefabButtonRole.Secondary);
        return await dialog.ShowAsync() == "Delete";
    }
}
