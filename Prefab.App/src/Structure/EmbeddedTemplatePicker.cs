/*
 * Builds a modal dialog that lists the given templates as clickable rows, narrows them as the user
 * types, and returns the one clicked. ChooseAsync keeps the chosen template and the dialog in
 * locals that each row's click handler captures. A click stores its template and hides the dialog,
 * which lets the awaited ShowAsync finish and the choice be returned. Row builds each row's
 * button, with an icon, a name, an optional description and its own hover and press backgrounds.
 */
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.Structure;

/// <summary>
/// Places another template into this one, by choosing from the edited template's own
/// library.
/// </summary>
public static class EmbeddedTemplatePicker
{
	/// <summary>
	/// Shows the library in a dialog with a search field, and returns the template
	/// chosen, or <c>null</c> when the dialog is cancelled.
	/// </summary>
	public static async Task<Template?> ChooseAsync(XamlRoot root, IReadOnlyList<Template> templates)
	{
		Template? chosen = null;
		// Declared before Show because the rows are built before the dialog exists; the click
		// handlers read it only when clicked, by which time it has been assigned.
		ContentDialog? dialog = null;
		var rows = new StackPanel { Spacing = 2 };

		void Show(string term)
		{
			rows.Children.Clear();

			// An empty term keeps every template; otherwise a template is kept if its name or
			// description contains the term, ignoring case in the current culture, so "inv"
			// matches "Invoice".
			foreach (var candidate in templates.Where(candidate => term.Length == 0 ||
				candidate.Name.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
				candidate.Description!.Contains(term, StringComparison.CurrentCultureIgnoreCase)))
			{
				var button = Row(candidate);
				RoutedEventHandler click = (_, _) =>
				{
					chosen = candidate;
					dialog?.Hide();
				};
				button.Click += click;
				rows.Children.Add(button);
			}

			// The empty state is added only when no template passed the filter.
			if (rows.Children.Count > 0)
				return;

			rows.Children.Add(new EmptyState
			{
				Glyph = "\uE81E",

				// An empty library is a different state from a filter that matches nothing.
				Title = templates.Count == 0
					? "No templates can be embedded here"
					: "No matching templates",
				Message = templates.Count == 0
					? "A template can't contain itself, or any template that leads back to it."
					: string.Empty,
				Margin = new Thickness(24),
			});
		}

		var field = new SearchField { PlaceholderText = "Search templates…" };
		AutomationProperties.SetName(field, "Search templates");
		// Trimming means a query of only spaces counts as empty and brings back the full list.
		field.TextChanged += (_, text) => Show(text.Trim());
		// Fills the list before the dialog first appears.
		Show(string.Empty);

		var note = PaneFields.Line(
			"Its structure is built in place when this template is created",
			PrefabFont.Callout, "PrefabTextSecondaryBrush");
		note.TextWrapping = TextWrapping.Wrap;

		dialog = new ContentDialog
		{
			XamlRoot = root,
			Title = "Embed a Template",
			CloseButtonText = "Cancel",
			Content = new StackPanel
			{
				Spacing = 12, Width = 380,
				Children =
				{
					note, field,
					new ScrollViewer { Content = rows, Height = 300,
						VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
				},
			},
		};

		await dialog.ShowAsync();
		// Stays null when the dialog closes through Cancel, because only a row click assigns it.
		return chosen;
	}

	private static Button Row(Template template)
	{
		var icon = new FontIcon
		{
			Glyph = "\uE8B7", FontSize = 16, Width = 22, VerticalAlignment = VerticalAlignment.Center,
		};
		Themed.Bind(icon, IconElement.ForegroundProperty, "PrefabAccentBrush");

		var name = new StackPanel
		{
			Spacing = 2, VerticalAlignment = VerticalAlignment.Center,
			Children =
			{
				PaneFields.Line(template.Name, PrefabFont.BodyStrong, "PrefabTextPrimaryBrush"),
			},
		};

		// The description goes under the name, tertiary, trimmed to one line.
		if (!string.IsNullOrEmpty(template.Description))
		{
			var description = PaneFields.Line(template.Description, PrefabFont.Caption, "PrefabTextTertiaryBrush");
			description.TextTrimming = TextTrimming.CharacterEllipsis;
			description.TextWrapping = TextWrapping.NoWrap;
			name.Children.Add(description);
		}

		var content = new Grid { ColumnSpacing = 12 };
		content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		Grid.SetColumn(name, 1);
		content.Children.Add(icon);
		content.Children.Add(name);

		// The row itself: transparent at rest, with quiet neutrals for hover and press.
		var face = new Border
		{
			Padding = new Thickness(12, 8, 12, 8),
			CornerRadius = new CornerRadius(6),
			Background = new SolidColorBrush(Colors.Transparent),
			Child = content,
		};
		// A null key resets the row to transparent; any other key is resolved as a themed brush
		// for the border.
		void Cover(string? key) => face.Background = key is null
			? new SolidColorBrush(Colors.Transparent)
			: Themed.Brush(face, key);

		var button = new Button { Style = CanvasStyles.Button, Content = face, HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Stretch,
		};

		button.PointerEntered += (_, _) => Cover("PrefabFillQuietHoverBrush");
		button.PointerPressed += (_, _) => Cover("PrefabFillQuietPressedBrush");
		// Exit and cancel both reset the background, so a row does not stay highlighted after the
		// pointer leaves or is interrupted.
		button.PointerExited += (_, _) => Cover(null);
		button.PointerCanceled += (_, _) => Cover(null);

		// With a description, the spoken name joins both parts, as in "Report, Monthly summary";
		// otherwise it is just the name.
		AutomationProperties.SetName(button, template.Description.Length > 0
			? $"{template.Name}, {template.Description}" : template.Name);
		return button;
	}
}
