using System;
using System.Collections.Generic;
using System.Linq;

namespace Prefab.App.Structure;

/// The inspector for Structure: the same sheet that rose in Blueprint with the template's record rather than a node.
/// Every call writes here, and none of them rebuild it, so the boxes a person is in go on typing after the write lands.
public sealed partial class StructurePanel : Microsoft.UI.Xaml.Controls.UserControl
{
	private (Guid, string, string, Func<string>)? _editing;
	private (Guid, string)? _unsaved;
	private bool _asking;
	private (Guid NodeId, string Text)? _fileStatus;

	private const string WidthKey = "blueprintEditorPanelWidth";
	public const double CanvasNeeds = 600;
	public const double DefaultWidth = 350;
	public const double MaximumWidth = 500;

	private StructureModel _model;
	private Prefab.Core.Services.IAssetStore _assets;
	private Func<Guid, Prefab.Core.Models.Template> _provider;
	private Func<IReadOnlyList<Prefab.Core.Models.Template>> _library;
	private Prefab.Core.Archive.GlobalActionLibrary _globalActions;
	private Microsoft.UI.Xaml.FrameworkElement _container;
	private bool _dragging;
	private double _dragFromX;
	private double _dragFromWidth;

	private bool _quiet;
	private bool _drawing;
	private bool _again;

	/// The header holds the action itself: its glyph, the name still being typed, and the accessory that removes it,
	/// made once per attachment rather than once a type stroke. Absent when the sheet holds a node.
	private Prefab.App.DesignSystem.InspectorHeader _header;
	private Guid? _headerNode;

	/// The attachments above the action, each a row in the address's right-click language, then the way to add one.
	private void AddActions(Microsoft.UI.Xaml.Controls.StackPanel sections, StructureModel model, Prefab.Core.Models.TemplateNode node)
	{
		var attached = NodeActions.For(node.Id, model.Template, GlobalActions);
		DesignSystem.CountBadge badge = null;
		// The badge appears only when something is attached; a zero count shows the bare header.
		if (attached.Count > 0)
		{
			badge = new DesignSystem.CountBadge { Value = attached.Count };
			DesignSystem.Themed.Bind(badge, DesignSystem.CountBadge.TintProperty, "PrefabDomainActionBrush");
		}
		sections.Children.Add(PanelParts.Header("Actions", badge));

		var rows = new Microsoft.UI.Xaml.Controls.StackPanel { Spacing = 4 };
		foreach (var linked in attached)
		{
			// The row's right holds the attachment's trigger; a switched-off attachment is greyed and says so beside its name.
			var line = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 6 };
			// The five columns are glyph, name (star), the Off badge, trigger and chevron. The Off
			// column is Auto, so it takes no width when the badge is absent.
			line.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
			line.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
			line.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
			line.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
			line.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
			line.Children.Add(PanelParts.Glyph(Automation.ActionGlyph.For(linked.Type), 12, "PrefabDomainActionBrush", 20));
			var title = PanelParts.Text(linked.Name, DesignSystem.PrefabFont.Body, linked.IsEnabled ? "PrefabTextPrimaryBrush" : "PrefabTextSecondaryBrush");
			Microsoft.UI.Xaml.Controls.Grid.SetColumn(title, 1);
			line.Children.Add(title);
			if (!linked.IsEnabled)
			{
				var off = new DesignSystem.Badge { Text = "Off", VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center };
				Microsoft.UI.Xaml.Controls.Grid.SetColumn(off, 2);
				line.Children.Add(off);
			}
			var trigger = PanelParts.Text(linked.Trigger, DesignSystem.PrefabFont.Caption, "PrefabTextTertiaryBrush");
			// Caps the trigger so a long trigger cannot squeeze out the name, which takes the
			// remaining star width.
			trigger.MaxWidth = 104;
			trigger.Margin = new Microsoft.UI.Xaml.Thickness(2, 0, 0, 0);
			Microsoft.UI.Xaml.Controls.Grid.SetColumn(trigger, 3);
			line.Children.Add(trigger);
			var chevron = PanelParts.Glyph("\uE76C", 10, "PrefabTextTertiaryBrush", 12);
			Microsoft.UI.Xaml.Controls.Grid.SetColumn(chevron, 4);
			line.Children.Add(chevron);
			var row = PanelParts.Row(line, linked.Spoken);
			row.Padding = new Microsoft.UI.Xaml.Thickness(10, 0, 10, 0);
			Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(row, "Opens this action");
			// Capture only the id so the click selects this attachment by id rather than holding
			// on to the row's resolved object.
			var actionId = linked.Action.Id;
			row.Click += (_, _) => model.SelectAction(actionId);
			rows.Children.Add(row);
		}
		sections.Children.Add(rows);

		var add = PanelParts.Button(
			"Add Action…", "\uE710", DesignSystem.PrefabButtonRole.Secondary, DesignSystem.PrefabButtonSize.Small);
		// No gap above the button when there are no rows, and 8 when rows sit above it.
		add.Margin = new Microsoft.UI.Xaml.Thickness(0, attached.Count == 0 ? 0 : 8, 0, 0);
		// The click captures the node id rather than the node object.
		var nodeId = node.Id;
		add.Click += (_, _) => AddAction(nodeId);
		sections.Children.Add(add);
	}

	/// Choose what to attach: an existing automation when the folder has some, the inline action either way. Settled on
	/// picking rather than on opening the panel, so a panel glanced at and closed still holds its own.
	public async void AddAction(Guid nodeId)
	{
		var model = _model;
		if (model == null)
			return;
		// Read once, so the offer check and the dialog both work from the same list.
		var available = GlobalActions;
		// Nothing to pick is not a dialog with one radio; it is the question already being an empty list behind it.
		if (!NodeActions.HasAnythingToOffer(model.Template, available))
		{
			AttachInline(model, nodeId);
			return;
		}

		ActionPickerDialog.Choice choice;
		try { choice = await ActionPickerDialog.ShowAsync(XamlRoot, model.Template, available); }
		catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or InvalidOperationException) { return; }

		if (choice.CreateInline)
		{
			AttachInline(model, nodeId);
			return;
		}
		var definition = choice.Definition;
		// A choice that is neither inline nor a definition means the picker was dismissed, and
		// nothing is attached.
		if (definition == null)
			return;
		model.Attach(nodeId, definition);
		// Open what was just made so its switches are there for the adjusting, rather than one more place to open.
		var added = model.AttachedTo(nodeId).LastOrDefault(a => a.ActionDefinitionId == definition.Id);
		if (added != null)
			model.SelectAction(added.Id);
	}

	/// The inline action. Its type is the first thing said, and with Run terminal commands on it writes the one shape
	/// that carries a command, which is how the gate is lifted without a window of its own to lift it in.
	private void AttachInline(StructureModel model, Guid nodeId)
	{
		var attachment = model.AttachInline(nodeId);
		// With the gate down, the attachment keeps whatever AttachInline gave it, and no further
		// write is made here.
		if (!_settings.Current.TerminalCommandsEnabled)
			return;
		// Swapping in a command shape mutates the attachment after it was attached, so Touch is
		// needed to record the change.
		attachment.ActionType = NewCommand();
		model.Touch();
	}

	/// <summary>
	/// A new instance on every call, so two attachments never share one TerminalCommand and editing
	/// one leaves the other alone. The command starts empty.
	/// </summary>
	private static Prefab.Core.Models.ActionType NewCommand() => new Prefab.Core.Models.ActionType.TerminalCommandAction
	{
		Command = new Prefab.Core.Models.TerminalCommand { Command = "", Label = "Run Command", ContinueOnError = false, Timeout = 300 }
	};

	/// An attachment that resolves: where the action is kept, then what it does.
	///
	/// A linked one's name is where it lives and what it does is read only, because the action is one shared with
	/// every folder that reaches it; changing it here would change them. Making it inline (a copy) or removing it
	/// (forgetting it) both speak for every folder the same way, so neither is settled in this sheet's own boxes.
	private void ShowAction(StructureModel model, Prefab.Core.Models.NodeAction attachment)
	{
		var resolved = ResolvedAttachment.For(attachment, model.Template, GlobalActions);
		// Either the bare kind text or, for linked actions, a panel holding the kind with a link
		// glyph.
		object source = resolved.Kind;
		if (resolved.Link != AttachmentLink.Inline)
		{
			// An action that is not inline shows a link glyph beside its kind.
			source = new Microsoft.UI.Xaml.Controls.StackPanel
			{
				Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
				Spacing = 4,
				Children =
				{
					PanelParts.Glyph("\uE71B", 10, "PrefabTextSecondaryBrush", 12),
					PanelParts.Text(resolved.Kind, DesignSystem.PrefabFont.Caption, "PrefabTextSecondaryBrush"),
				},
			};
		}
		var header = Header(Automation.ActionGlyph.For(resolved.Type), "PrefabDomainActionBrush", resolved.Name, "Action", source);
		var delete = PanelParts.IconButton(
			"Delete Action", "\uE74D", DesignSystem.PrefabButtonSize.Regular, destructive: true);
		// Removes only this attachment by its id. The definition it pointed at is not touched.
		delete.Click += (_, _) => model.Detach(attachment.Id);
		header.Accessory = delete;
		var sections = Present(header);

		switch (resolved.Link)
		{
			// Shared and global links get the same read-only sheet; only the notice text tells
			// them apart.
			case AttachmentLink.Shared or AttachmentLink.Global:
				AddLinkedAction(sections, model, attachment, resolved);
				break;
			case AttachmentLink.Missing:
				AddOrphanedAction(sections, model, attachment);
				break;
			// Inline is the only link left.
			default:
				AddInlineAction(sections, model, attachment);
				break;
		}
	}

	/// An attachment whose action is owned elsewhere. Its definition is shown read only, the same for every folder it
	/// is on, with the way to turn it into an inline copy.
	private void AddLinkedAction(Microsoft.UI.Xaml.Controls.StackPanel sections, StructureModel model, Prefab.Core.Models.NodeAction attachment, ResolvedAttachment resolved)
	{
		var action = resolved.Definition;
		var notice = PanelParts.Tip(
			DesignSystem.InlineTipKind.Info,
			resolved.Link == AttachmentLink.Global
				? "This action uses a global definition. Edit it in Globals ▸ Automation to change it in every template."
				: "This action uses a shared definition. Edit it on the Automation tab to change every use.");
		notice.Margin = new Microsoft.UI.Xaml.Thickness(0, 20, 0, 0);
		sections.Children.Add(notice);

		sections.Children.Add(PanelParts.Header("Definition"));
		var facts = new Microsoft.UI.Xaml.Controls.StackPanel { Spacing = 8 };
		facts.Children.Add(Detail("Name", action.Name));
		facts.Children.Add(Detail("Type", NodeActions.DisplayName(action.ActionType)));
		facts.Children.Add(Detail("Status", action.Enabled ? "Enabled" : "Disabled"));
		if (action.ActionType is Prefab.Core.Models.ActionType.TerminalCommandAction terminal)
		{
			// An empty command shows "(empty)" in the tertiary brush instead of a blank box.
			bool has = terminal.Command.Command.Length > 0;
			var text = PanelParts.Text(has ? terminal.Command.Command : "(empty)",
				DesignSystem.PrefabFont.Mono, has ? "PrefabTextPrimaryBrush" : "PrefabTextTertiaryBrush", wraps: true);
			text.IsTextSelectionEnabled = true;
			var code = new Microsoft.UI.Xaml.Controls.Border
			{
				Child = text,
				Padding = new Microsoft.UI.Xaml.Thickness(8),
				CornerRadius = new Microsoft.UI.Xaml.CornerRadius(6),
				BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
			};
			DesignSystem.Themed.Bind(code, Microsoft.UI.Xaml.Controls.Border.BackgroundProperty, "PrefabSurfaceRaisedBrush");
			DesignSystem.Themed.Bind(code, Microsoft.UI.Xaml.Controls.Border.BorderBrushProperty, "PrefabStrokeFieldBrush");
			facts.Children.Add(new Microsoft.UI.Xaml.Controls.StackPanel
			{
				Spacing = 4,
				Children =
				{
					PanelParts.Text("Command", DesignSystem.PrefabFont.Callout, "PrefabTextSecondaryBrush"),
					code,
				},
			});
		}
		if (action.ActionType is Prefab.Core.Models.ActionType.OpenInAppAction open)
			facts.Children.Add(Detail("Application", open.AppName.Length > 0 ? open.AppName : "(not set)"));
		sections.Children.Add(facts);

		var convert = PanelParts.Button(
			"Convert to Inline Action", "\uE70F", DesignSystem.PrefabButtonRole.Secondary,
			DesignSystem.PrefabButtonSize.Regular,
			"Convert to an inline action that can be edited independently");
		convert.Margin = new Microsoft.UI.Xaml.Thickness(0, 20, 0, 0);
		// GlobalActions goes along so a global definition can be resolved when the copy is made.
		convert.Click += (_, _) => model.Unlink(attachment.Id, GlobalActions);
		sections.Children.Add(convert);
	}

	/// An attachment whose definition was deleted: it has a name and nothing else to show, which is what Actions will
	/// refuse to create from, so it is said and offered a way out beside the one everywhere else.
	private void AddOrphanedAction(Microsoft.UI.Xaml.Controls.StackPanel sections, StructureModel model, Prefab.Core.Models.NodeAction attachment)
	{
		var notice = PanelParts.Tip(
			DesignSystem.InlineTipKind.Warning,
			"The definition this action was linked to is gone, so creating from this template would stop here. Convert it to an inline action to keep what it carries, or delete it.");
		notice.Margin = new Microsoft.UI.Xaml.Thickness(0, 20, 0, 0);
		sections.Children.Add(notice);

		var convert = PanelParts.Button(
			"Convert to Inline Action", "\uE70F", DesignSystem.PrefabButtonRole.Secondary, DesignSystem.PrefabButtonSize.Regular);
		convert.Margin = new Microsoft.UI.Xaml.Thickness(0, 12, 0, 0);
		// Clearing the definition id is all it takes to make the attachment inline. Its own name
		// and type stay as stored, and Touch records the change.
		convert.Click += (_, _) => { attachment.ActionDefinitionId = null; model.Touch(); };
		sections.Children.Add(convert);
	}

	private static Microsoft.UI.Xaml.Controls.Grid Detail(string label, string value)
	{
		var text = PanelParts.Text(value, DesignSystem.PrefabFont.Body, "PrefabTextPrimaryBrush", wraps: true);
		text.IsTextSelectionEnabled = true;
		// A long value is capped at two lines and ends in an ellipsis, so a long name or type
		// cannot stretch the row.
		text.MaxLines = 2;
		text.TextTrimming = Microsoft.UI.Xaml.TextTrimming.CharacterEllipsis;
		return PanelParts.LabelledRow(label, 80, text);
	}

	/// An attachment's own words. Its type decides what the rest of the sheet holds: a command is typed, an
	/// application is named, and the others already say everything they will do.
	private void AddInlineAction(Microsoft.UI.Xaml.Controls.StackPanel sections, StructureModel model, Prefab.Core.Models.NodeAction attachment)
	{
		var enabled = new Microsoft.UI.Xaml.Controls.ToggleSwitch { IsOn = attachment.Enabled, Style = DesignSystem.PaneFields.TrailingSwitchStyle };
		// The toggle writes straight into the attachment and then Touch marks the model changed.
		enabled.Toggled += (_, _) => Quietly(() => { attachment.Enabled = enabled.IsOn; model.Touch(); });
		sections.Children.Add(new DesignSystem.FormRow
		{
			Title = "Enabled",
			Layout = DesignSystem.FormRowLayout.Trailing,
			Content = enabled,
			Margin = new Microsoft.UI.Xaml.Thickness(0, 20, 0, 0),
		});

		sections.Children.Add(PanelParts.Header("Action Type"));
		sections.Children.Add(TypeChoice(model, attachment));

		var editor = attachment.ActionType switch
		{
			Prefab.Core.Models.ActionType.TerminalCommandAction terminal => CommandEditor(model, attachment, terminal),
			Prefab.Core.Models.ActionType.OpenInAppAction open => OpenInAppEditor(model, attachment, open),
			Prefab.Core.Models.ActionType.RevealInFinderAction => RevealNote(),
			_ => FileRuleNote(attachment.ActionType),
		};
		// The same top gap applies whichever editor or note the type selected.
		editor.Margin = new Microsoft.UI.Xaml.Thickness(0, 16, 0, 0);
		sections.Children.Add(editor);
	}

	/// The kinds an instance action holds, as tiles rather than a dropdown, because which one it holds is what the
	/// sheet is about and a pulled-down list would bury it behind a click. Terminal appears while the gate is lifted,
	/// or while this attachment already holds one; a file rule has no editor of its own and says where it lives instead.
	private Microsoft.UI.Xaml.Controls.Grid TypeChoice(StructureModel model, Prefab.Core.Models.NodeAction attachment)
	{
		var kind = attachment.ActionType;
		var tiles = new System.Collections.Generic.List<DesignSystem.PanelRowButton>();
		// Terminal stays listed while this attachment holds one, so its current type always has a
		// selected tile even after the gate is lowered.
		if (_settings.Current.TerminalCommandsEnabled || kind is Prefab.Core.Models.ActionType.TerminalCommandAction)
			Tile("Terminal", "\uE756", "Run a shell command", kind is Prefab.Core.Models.ActionType.TerminalCommandAction, NewCommand);
		Tile("Open App", "\uE7AC", "Open what was created in an app", kind is Prefab.Core.Models.ActionType.OpenInAppAction,
			() => new Prefab.Core.Models.ActionType.OpenInAppAction { BundleIdentifier = "", AppName = "" });
		Tile("Reveal", "\uE838", "Show what was created in Explorer", kind is Prefab.Core.Models.ActionType.RevealInFinderAction,
			() => new Prefab.Core.Models.ActionType.RevealInFinderAction());

		var grid = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 8 };
		// Each tile gets an equal star column, so two or three tiles split the width evenly,
		// whichever are present.
		for (int i = 0; i < tiles.Count; i++)
		{
			grid.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
			Microsoft.UI.Xaml.Controls.Grid.SetColumn(tiles[i], i);
			grid.Children.Add(tiles[i]);
		}
		return grid;

		void Tile(string name, string glyph, string detail, bool selected, Func<Prefab.Core.Models.ActionType> make)
		{
			var tile = Feature(name, glyph, detail, selected);
			// A tile installs a freshly made type only when the attachment holds a different one.
			// Clicking the tile of the type already held keeps its settings: the command text, label
			// and app.
			tile.Click += (_, _) =>
			{
				var made = make();
				if (attachment.ActionType?.GetType() == made.GetType())
					return;
				attachment.ActionType = made;
				model.Touch();
			};
			tiles.Add(tile);
		}
	}

	/// What the attachment runs for its own folder. The label is what the Actions list above reads, which is the whole
	/// reason this action was given its own rather than left sharing its automation's; the command follows the
	/// automation pane's own editor, kept mono because it is the one place a person is typing code.
	private Microsoft.UI.Xaml.Controls.StackPanel CommandEditor(
		StructureModel model, Prefab.Core.Models.NodeAction attachment, Prefab.Core.Models.ActionType.TerminalCommandAction action)
	{
		var label = new Microsoft.UI.Xaml.Controls.TextBox { Text = action.Command.Label, PlaceholderText = "Command name" };
		var command = DesignSystem.PaneFields.With(new Microsoft.UI.Xaml.Controls.TextBox
		{
			AcceptsReturn = true,
			Text = action.Command.Command,
			TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
			MinHeight = 80,
			IsSpellCheckEnabled = false,
		}, DesignSystem.PrefabFont.Mono);
		var carriesOn = new Microsoft.UI.Xaml.Controls.CheckBox { Content = "Continue on error", IsChecked = action.Command.ContinueOnError };
		// Every edit writes all three fields together, so whichever control fired, the stored
		// command matches what is on screen.
		void write()
		{
			EndsTheEcho(() =>
			{
				action.Command.Label = label.Text;
				action.Command.Command = command.Text;
				// An indeterminate checkbox is stored as false.
				action.Command.ContinueOnError = carriesOn.IsChecked ?? false;
				model.Touch();
			});
		}
		DesignSystem.PaneFields.WhenTyped(label, write);
		DesignSystem.PaneFields.WhenTyped(command, write);
		// CheckBox raises Checked and Unchecked separately, so both are needed to catch every
		// change.
		carriesOn.Checked += (_, _) => Quietly(write);
		carriesOn.Unchecked += (_, _) => Quietly(write);

		return new Microsoft.UI.Xaml.Controls.StackPanel
		{
			Spacing = 16,
			Children =
			{
				new DesignSystem.FormRow { Title = "Label", Content = label },
				new DesignSystem.FormRow { Title = "Command", Help = "e.g., npm install, git init, python -m venv .venv", Content = command },
				carriesOn,
			},
		};
	}
}
