/*
 * Lists the Quick Add library's items in a dialog, one row each with Edit and Remove buttons, and
 * keeps reopening that list until the user finishes. Remove changes the library and rebuilds the
 * rows while the dialog stays open. Edit and Add Item close the dialog, run the editor, and write
 * back to the library only when the editor returns an item. Each pass of the loop builds a new
 * dialog, so the list shown always comes from the library as it is.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.App.Settings;
using Prefab.Core.Archive;
using Prefab.Core.Models;

namespace Prefab.App.Structure;

/// <summary>The Quick Add bar's items.</summary>
internal static class QuickAddItemsDialog
{
	public static async Task ShowAsync(XamlRoot root, QuickAddLibrary library)
	{
		// A null root ends the call with nothing shown.
		if (root is null)
		{
			return;
		}

		while (true)
		{
			var rows = new StackPanel { Spacing = 2 };
			// These are reset on every pass. A row's Edit handler sets them before hiding the
			// dialog, and the code after ShowAsync reads them to decide what follows.
			QuickAddItem? editing = null;
			var next = Next.Done;
			ContentDialog? dialog = null;
			// Declared before it is assigned so the Remove handler built inside it can call it
			// again to rebuild the rows.
			Action refresh = null!;
			refresh = () =>
			{
				// Rows are cleared and rebuilt from library.Items, so after a removal the list
				// matches the library.
				rows.Children.Clear();
				var items = library.Items;
				foreach (var item in items)
				{
					var grid = new Grid
					{
						ColumnSpacing = 8,
						MinHeight = 44,
						Padding = new Thickness(12, 0, 12, 0)
					};
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

					grid.Children.Add(PanelParts.Glyph(item.IsFolder ? "\uE8B7" : "\uE7C3", 13,
						"PrefabTextSecondaryBrush", 20));

					var text = new StackPanel { Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
					text.Children.Add(PanelParts.Text(item.Title, PrefabFont.BodyStrong, "PrefabTextPrimaryBrush"));
					text.Children.Add(PanelParts.Text((item.IsFolder ? "Folder" : "File") + " · " + item.NodeName,
						PrefabFont.Caption, "PrefabTextTertiaryBrush"));
					Grid.SetColumn(text, 1);
					grid.Children.Add(text);

					var edit = PanelParts.Button("Edit…", "", PrefabButtonRole.Secondary, PrefabButtonSize.Small);
					AutomationProperties.SetName(edit, "Edit " + item.Title);
					edit.Click += (_, _) =>
					{
						editing = item;
						next = Next.Edit;
						dialog?.Hide();
					};
					Grid.SetColumn(edit, 2);
					grid.Children.Add(edit);

					var remove = PanelParts.IconButton("Remove " + item.Title, "\uE74D", PrefabButtonSize.Small, true);
					remove.Click += (_, _) =>
					{
						library.Remove(item.Id);
						refresh();
					};
					Grid.SetColumn(remove, 3);
					grid.Children.Add(remove);

					var row = new Border { Child = grid, CornerRadius = new CornerRadius(8) };
					Themed.Bind(row, Border.BackgroundProperty, "PrefabFillSubtleBrush");
					rows.Children.Add(row);
				}

				// With no items left, an empty-state message takes the place of the rows.
				if (items.Count == 0)
				{
					rows.Children.Add(new EmptyState
					{
						IsCompact = true,
						Title = "No Quick Add items",
						Message = "Add the folders and files you make in every template.",
						Margin = new Thickness(12)
					});
				}
			};
			refresh();

			dialog = new ContentDialog
			{
				XamlRoot = root,
				Title = new StackPanel
				{
					Spacing = 2,
					Children =
					{
						PanelParts.Text("Quick Add Items", PrefabFont.Title, "PrefabTextPrimaryBrush"),
						PanelParts.Text("One click adds these inside the selected folder, or at the top level when nothing is selected.",
							PrefabFont.Callout, "PrefabTextSecondaryBrush", true)
					}
				},
				Content = new ScrollViewer
				{
					Content = rows,
					MinWidth = 400,
					MaxHeight = 360,
					VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
					HorizontalScrollMode = ScrollMode.Disabled,
					IsTabStop = false
				},
				SecondaryButtonText = "Add Item…",
				CloseButtonText = "Done",
				DefaultButton = ContentDialogButton.Close
			};

			var result = await dialog.ShowAsync();
			// Hide returns None, so an Edit click keeps the next step it set; Escape or Done
			// leaves it at Done and ends the call.
			if (result == ContentDialogResult.Secondary)
			{
				next = Next.Add;
			}
			if (next == Next.Done)
			{
				return;
			}

			if (next == Next.Edit && editing is not null)
			{
				// The editor gets editing.Copy() rather than the listed item, and only a non-null
				// result is passed to Update.
				var edited = await QuickAddEditor.EditAsync(root, editing.Copy());
				if (edited is not null)
				{
					library.Update(edited);
				}
			}
			else
			{
				// A new entry starts as an empty folder with a fresh Guid and joins the library
				// only if the editor returns it.
				var fresh = new QuickAddItem
				{
					Id = Guid.NewGuid(),
					Title = string.Empty,
					Subtitle = string.Empty,
					Icon = "folder",
					IsFolder = true,
					NodeName = string.Empty,
					Content = string.Empty
				};
				var added = await QuickAddEditor.EditAsync(root, fresh);
				if (added is not null)
				{
					library.Add(added);
				}
			}
			// Reopen the list rather than leaving the window the caller opened.
		}
	}

	/// <summary>
	/// The step chosen when the list dialog closes.
	/// </summary>
	private enum Next
	{
		Done,
		Add,
		Edit
	}
}
