/*
 * Builds the Experience settings section as a WinUI panel: a persona picker, a bordered list of
 * Quick Add shortcuts, and buttons to add a shortcut or reset to defaults. Section creates one
 * QuickAddLibrary over the settings and parses the saved persona once. It passes both to every
 * builder, so all controls act on the same library. Each handler first changes the settings or the
 * library and then calls the caller's redraw callback. The controls never update themselves in
 * place, so the visible rows change only through redraw.
 */
using Prefab.Core.Archive;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.Settings;

/// <summary>
/// The Experience page: which starter shortcuts Prefab suggests, whether commands may run, and
/// the one-click shortcuts themselves, which are edited here.
/// </summary>
public static class QuickAddSettings
{
	/// <summary>
	/// The host root is passed on only to QuickAddEditor.EditAsync, which opens the edit dialogs.
	/// </summary>
	public static StackPanel Section(AppSettings settings, XamlRoot host, Action redraw)
	{
		var library = new QuickAddLibrary(settings: settings);
		// This persona is read once, when the section is built. The picker's handler never
		// reassigns it, so the Reset button's label and target stay on this value until Section
		// runs again.
		var persona = Personas.Parse(settings.Current.SelectedPersona);

		var panel = new StackPanel { Spacing = 14 };
		panel.Children.Add(Heading("Experience"));
		panel.Children.Add(ExperienceRow(settings, library, persona, redraw));

		panel.Children.Add(Heading("Quick Add shortcuts"));
		panel.Children.Add(new TextBlock
		{
			Text = "One-click shortcuts in the template editor. They go into the selected folder, "
				+ "or the top level when nothing is selected.",
			FontSize = 11, Opacity = 0.7, TextWrapping = TextWrapping.Wrap
		});
		panel.Children.Add(ShortcutList(library, host, redraw));
		panel.Children.Add(Buttons(library, host, persona, redraw));
		return panel;
	}

	private static TextBlock Heading(string text) => new()
	{
		Text = text.ToUpperInvariant(), FontSize = 11, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Opacity = 0.6
	};

	// ------------------------------------------------------------------ picker

	private static Grid ExperienceRow(AppSettings settings, QuickAddLibrary library, Persona persona,
		Action redraw)
	{
		var picker = new ComboBox { MinWidth = 200, HorizontalAlignment = HorizontalAlignment.Right };
		foreach (var candidate in Personas.All)
			picker.Items.Add(Personas.Name(candidate));
		// The index is set before SelectionChanged is subscribed, so this initial selection does
		// not fire the handler. If the persona is not in Personas.All, IndexOf gives -1 and the
		// picker shows no selection.
		picker.SelectedIndex = Personas.All.ToList().IndexOf(persona);

		picker.SelectionChanged += (_, _) =>
		{
			// The index is -1 when the selection is cleared, and Personas.All[-1] would throw, so
			// that case is ignored.
			if (picker.SelectedIndex < 0) return;
			var chosen = Personas.All[picker.SelectedIndex];

			// The persona key and the command permission are written in one Update call, so both
			// are stored together.
			settings.Update(edited =>
			{
				edited.SelectedPersona = Personas.Key(chosen);
				// Only Sandbox turns commands on; every other choice turns them off.
				edited.TerminalCommandsEnabled = chosen == Persona.Sandbox;
			});

			// The shortcuts follow the chosen persona.
			library.PersonaChanged(chosen);
			// Redraw runs only after both the settings and the library have changed.
			redraw();
		};

		var row = new Grid { ColumnSpacing = 16 };
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		var label = new StackPanel { Spacing = 2 };
		label.Children.Add(new TextBlock
		{
			Text = "Experience", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
			FontSize = 13
		});
		label.Children.Add(new TextBlock
		{
			Text = "Which starter templates and shortcuts Prefab suggests, and whether template actions "
				+ "may run commands. You can change that in Permissions at any time.",
			FontSize = 11, Opacity = 0.7, TextWrapping = TextWrapping.Wrap
		});
		row.Children.Add(label);
		// The picker takes the auto-width column on the right, while the label fills the star
		// column and wraps within the width that is left.
		Grid.SetColumn(picker, 1);
		row.Children.Add(picker);
		return row;
	}

	// ------------------------------------------------------------------ list

	/// <summary>
	/// A bordered box of rows: a row layout per item, with its edit and its remove.
	/// </summary>
	private static Border ShortcutList(QuickAddLibrary library, XamlRoot host, Action redraw)
	{
		var stack = new StackPanel();
		// The items are read once here, so later library changes appear only after redraw rebuilds
		// the list.
		var items = library.Items;
		if (items.Count == 0)
			// Say something is empty, rather than drawing an empty box that looks broken.
			stack.Children.Add(new TextBlock
			{
				Text = "No shortcuts yet", FontSize = 12, Opacity = 0.6,
				Margin = new Thickness(12)
			});
		// For example, three items produce five children: row, divider, row, divider, row. When
		// the list is empty, only the note is added and this loop does nothing.
		foreach (var item in items)
		{
			// Divider before every row but the first.
			if (stack.Children.Count > 0)
				stack.Children.Add(new Border
				{
					Height = 1,
					Background = (Brush)Application.Current.Resources["DividerStrokeColorDefaultBrush"]
				});

			stack.Children.Add(ShortcutRow(library, item, host, redraw));
		}

		// The outer border uses the same theme brush as the dividers, so the box and its
		// separators match.
		return new Border
		{
			Child = stack, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1),
			BorderBrush = (Brush)Application.Current.Resources["DividerStrokeColorDefaultBrush"]
		};
	}

	/// <summary>
	/// One shortcut in the box above. The icon is its kind, rather than its own glyph, so the
	/// two cannot drift apart.
	/// </summary>
	private static Grid ShortcutRow(QuickAddLibrary library, QuickAddItem item, XamlRoot host,
		Action redraw)
	{
		var row = new Grid
		{
			Padding = new Thickness(12, 8, 12, 8), ColumnSpacing = 10
		};
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

		row.Children.Add(new FontIcon
		{
			Glyph = item.IsFolder ? "\uE8B7" : "\uE7C3", FontSize = 12, Opacity = 0.7,
			VerticalAlignment = VerticalAlignment.Center
		});

		var names = new StackPanel { Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
		names.Children.Add(new TextBlock { Text = item.Title, FontSize = 13, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
		// A file shortcut whose NodeName is "notes.md" shows "File · notes.md" here.
		names.Children.Add(new TextBlock
		{
			Text = (item.IsFolder
				? "Folder"
				: "File") + " · " + item.NodeName,
			FontSize = 11, Opacity = 0.6
		});
		Grid.SetColumn(names, 1);
		row.Children.Add(names);

		var edit = new Button { Content = "Edit", FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
		edit.Click += async (_, _) =>
		{
			// A copy, so cancelling leaves the one in the box alone.
			var edited = await QuickAddEditor.EditAsync(host, item.Copy());
			// On a null result, the library and the list stay unchanged.
			if (edited is null) return;

			// The item returned by the editor replaces the stored one through library.Update, and
			// redraw then rebuilds the rows.
			library.Update(edited);
			redraw();
		};
		Grid.SetColumn(edit, 2);
		row.Children.Add(edit);

		var remove = new Button
		{
			Content = new FontIcon { Glyph = "\uE74D", FontSize = 12 },
			VerticalAlignment = VerticalAlignment.Center
		};
		ToolTipService.SetToolTip(remove, "Remove this shortcut");
		// Removal happens at once, with no confirmation, by the Id of the item captured when this
		// row was built.
		remove.Click += (_, _) =>
		{
			library.Remove(item.Id);
			redraw();
		};
		Grid.SetColumn(remove, 3);
		row.Children.Add(remove);

		return row;
	}

	private static StackPanel Buttons(QuickAddLibrary library, XamlRoot host, Persona persona, Action redraw)
	{
		var add = new Button { Content = "Add shortcut..." };
		add.Click += async (_, _) =>
		{
			// The editor starts from a blank folder shortcut, so a folder is the default kind in
			// the dialog.
			var added = await QuickAddEditor.EditAsync(host, new QuickAddItem
			{
				// A fresh id for a new shortcut.
				Id = Guid.NewGuid(), Title = string.Empty, Subtitle = string.Empty,
				Icon = "folder", IsFolder = true, NodeName = string.Empty, Content = string.Empty
			});
			// On a cancelled dialog, nothing is added to the library.
			if (added is null) return;

			library.Add(added);
			redraw();
		};

		// The label names the persona captured in Section, and this is the same persona the button
		// resets to.
		var reset = new Button { Content = "Reset to " + Personas.Name(persona) + " defaults" };
		reset.Click += (_, _) =>
		{
			library.ResetToDefaults(persona);
			redraw();
		};

		return new StackPanel
		{
			Orientation = Orientation.Horizontal, Spacing = 8,
			Children = { add, reset }
		};
	}
}
