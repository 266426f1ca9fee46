using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.App.Onboarding;

/// <summary>
/// The first run, and the offer of starter templates that it makes and that Settings and the empty
/// library make again. Each returns whether the library changed.
/// </summary>
public static class Welcome
{
    private const double Width = 440;

    /// <summary>Once, on the first activation: the welcome, offering the persona's starters.</summary>
    public static async Task<bool> ShowIfNeededAsync(XamlRoot? root, AppSettings settings, TemplateStore store, StarterTemplates starters)
    {
        if (settings.Current.HasCompletedOnboarding || root is null) return false;

        // Marked first, so the welcome is shown once whatever is answered.
        settings.Update(edited => edited.HasCompletedOnboarding = true);
        return await OfferAsync(root, "Welcome to Prefab", settings, store, starters);
    }

    /// <summary>The starters of the current persona that are not in the library, each ticked; Add saves the ticked ones.</summary>
    public static Task<bool> OfferStartersAsync(XamlRoot? root, AppSettings settings, TemplateStore store, StarterTemplates starters) =>
        root is null ? Task.FromResult(false) : OfferAsync(root, "Add Starter Templates", settings, store, starters);

    private static async Task<bool> OfferAsync(XamlRoot root, string title, AppSettings settings, TemplateStore store, StarterTemplates starters)
    {
        var persona = Personas.Parse(settings.Current.SelectedPersona);
        var offer = starters.Offerable(persona, store);
        if (offer.Count == 0) return false;

        var dialog = new PrefabDialog(root, title, Width);
        var heading = PrefabDialog.Heading(title, $"Starter templates for {Personas.Name(persona)}. Your experience is chosen in Settings.", PrefabFont.Heading);
        heading.Margin = new(24, 24, 24, 0);
        dialog.Header = heading;

        var boxes = new StackPanel { Spacing = 8, Margin = new(24, 16, 24, 4) };
        foreach (var template in offer)
        {
            var box = new CheckBox
            {
                IsChecked = true,
                Tag = template,
                Content = new StackPanel
                {
                    Spacing = 2,
                    Children =
                    {
                        PaneFields.Line(template.Name, PrefabFont.Body, "PrefabTextPrimaryBrush"),
                        PaneFields.Line(template.Description, PrefabFont.Caption, "PrefabTextSecondaryBrush"),
                    },
                },
            };
            AutomationProperties.SetName(box, template.Name);
            boxes.Children.Add(box);
        }
        dialog.Body = boxes;
        dialog.FootPadding = new(24, 16, 24, 24);
        dialog.AddButton("Add", PrefabButtonRole.Primary, isDefault: true);
        dialog.AddButton("Not Now", PrefabButtonRole.Secondary);

        if (await dialog.ShowAsync() != "Add") return false;

        var chosen = boxes.Children.OfType<CheckBox>().Where(box => box.IsChecked == true).Select(box => (Template)box.Tag).ToList();
        foreach (var template in chosen) store.Save(template);
        return chosen.Count > 0;
    }
}
