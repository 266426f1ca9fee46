using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;
using Prefab.Office;
using Prefab.Platform;
using Button = Microsoft.UI.Xaml.Controls.Button;
using ComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;
using UserControl = Microsoft.UI.Xaml.Controls.UserControl;

namespace Prefab.App.Automation;

/// <summary>
/// The editable fields for whichever action is selected, shared by a rule's action pane and the
/// inspector a watched folder opens when an action is tapped in its flow.
/// </summary>
/// <remarks>
/// Each edit replaces the action the reader returned by <see cref="Build"/> gives back, and is
/// announced through <see cref="Fields.Announces"/> so the host can refresh what it shows.
/// </remarks>
public static class ActionFields
{
	/// <summary>
	/// What stands in for a real name in the renaming pattern's preview. The extension is real,
	/// since which extension the result gets is what catches a pattern that omits it.
	/// </summary>
	private const string SampleFile = "IMG_4821.HEIC";

	private static readonly IReadOnlyDictionary<string, string> SampleValues = new Dictionary<string, string>
	{
		["project_name"] = "Acme Rebrand",
		["client_name"] = "Acme",
		["date"] = "2026-08-23",
		["year"] = "2026",
	};

	/// <summary>Appends the fields for <paramref name="type"/> into <paramref name="into"/>.</summary>
	/// <returns>A reader for the action as the fields currently read it.</returns>
	public static Func<ActionType> Build(ActionType type, Panel into, ActionFieldsOptions? options = null)
	{
		// One session is shared by all the fields built for this action, so edits from different
		// fields build on one another.
		var form = new Form(type);
		// Without options the form behaves as for a one-off rule with default settings.
		var p = options ?? new ActionFieldsOptions();

		FrameworkElement fields = type switch
		{
			ActionType.TerminalCommandAction => Command(form, p),
			ActionType.OpenInAppAction => OpenIn(form, p),
			ActionType.RevealInFinderAction => Note("Shows this item in an Explorer window after creating."),
			ActionType.RenameFileAction => Rename(form, p),
			ActionType.ConvertImageAction => Convert(form),
			ActionType.MoveToSubfolderAction => Move(form),
			ActionType.ApplyFinderTagAction tag => Tag(tag),
			ActionType.SkipDuplicatesAction => Duplicates(form),
			ActionType.ResizeImageAction => Resize(form),
			ActionType.StripMetadataAction => Strip(form),
			ActionType.SortByKindAction =>
				Note("Files go into Images, Video, Audio, Documents, Archives or Other, by what the file actually is rather than its extension. The folders are made as they're needed."),
			_ => Note(ActionSummary.Describe(type)),
		};
		into.Children.Add(fields);

		// This wires the host's refresh to every later edit. Building the fields itself announces
		// nothing.
		Fields.Announces(into, form.Listen);
		// The reader is a closure over the session, so it keeps returning the latest action after
		// any number of edits.
		return () => form.Current;
	}

	/// <summary>What the renaming field's live preview reads, for a pattern as typed.</summary>
	/// <remarks>
	/// The counter always starts at 1 here. A pattern that cannot be resolved previews the sample
	/// name unchanged.
	/// </remarks>
	public static string RenamePreview(
		string pattern, string dateFormat = "", Func<DateTimeOffset>? now = null)
	{
		var clock = now ?? (() => DateTimeOffset.Now);
		string renamed;
		try
		{
			// The counter is fixed at 1 and every clock argument gets the same clock, so one
			// preview is stable for a given moment. For example, {{counter:3}} previews as 001.
			renamed = RenamePattern.Resolve(pattern, SampleFile, SampleValues, () => 1, clock, clock, dateFormat, clock);
		}
		catch (Exception ex) when (ex is FormatException or ArgumentException or InvalidOperationException)
		{
			// A half-typed pattern is common while typing, so these failures show the sample
			// unchanged instead of breaking the field. Other exception types still propagate.
			renamed = SampleFile;
		}

		// The preview always shows the sample name, an arrow and the result. For example,
		// "IMG_4821.HEIC → Acme Rebrand-001".
		return $"{SampleFile} → {renamed}";
	}

	/// <summary>
	/// One shared editing session. Each field reads <see cref="Current"/> and writes back through
	/// <see cref="Change{TAction}"/>.
	/// </summary>
	private sealed class Form(ActionType type)
	{
		private Action? _edited;

		public ActionType Current { get; private set; } = type;

		/// <summary>
		/// Listeners are combined, not replaced, so every host hooked through Fields.Announces is
		/// called on each edit.
		/// </summary>
		public void Listen(Action edited) => _edited += edited;

		/// <summary>
		/// ActionEdits.Change is handed the action as it is now. An edit made from a stale copy
		/// would drop earlier edits.
		/// </summary>
		public void Change<TAction>(Func<TAction, TAction> change) where TAction : ActionType =>
			Replace(ActionEdits.Change(Current, change));

		public void Replace(ActionType next)
		{
			Current = next;
			// Current is replaced before listeners run, so a listener that reads the reader
			// returned by Build sees the edit it is being told about.
			_edited?.Invoke();
		}
	}

	private static StackPanel Command(Form form, ActionFieldsOptions options)
	{
		// Each builder casts Current to the type the switch chose. Current only ever holds that
		// same type through Change and the ActionEdits helpers.
		var command = ((ActionType.TerminalCommandAction)form.Current).Command;

		var text = new TextBox
		{
			AcceptsReturn = true,
			Text = command.Command,
			TextWrapping = TextWrapping.Wrap,
			MinHeight = 80,
			IsSpellCheckEnabled = false,
		};
		PaneFields.With(text, PrefabFont.Mono);
		// The whole command text is written on each change, so no partial edit has to be merged.
		PaneFields.WhenTyped(text, () => form.Replace(ActionEdits.CommandText(form.Current, text.Text)));

		var panel = new StackPanel { Spacing = 16 };
		panel.Children.Add(new FormRow
		{
			Title = "Command",
			Help = options.Watching ? string.Empty : "Placeholders like {{project_name}} are replaced with their values.",
			Content = text,
		});

		// Only for the watched folder - there the command acts once per file, and the file that
		// arrived is what it most wants.
		if (options.Watching)
		{
			var example = PaneFields.Line(@"copy ""{{file}}"" ""D:\Backup""", PrefabFont.MonoSmall, "PrefabTextPrimaryBrush");
			example.IsTextSelectionEnabled = true;
			panel.Children.Add(new StackPanel
			{
				Spacing = 4,
				Children =
				{
					Note("The file that arrived is {{file}} - quote it, as paths contain spaces:"),
					example,
					Note("{{file_name}} is just the name, and the usual placeholders work too. This is the one rule Prefab can't undo."),
				},
			});
		}

		// Absent once the caution is turned off in the settings.
		if (TerminalCommandCaution.IsShown(options.Settings ?? new AppSettings(null)))
			panel.Children.Add(Caution());

		var carryOn = Switch(command.ContinueOnError);
		carryOn.Toggled += (_, _) =>
			form.Replace(ActionEdits.CommandContinuesOnError(form.Current, carryOn.IsOn));
		panel.Children.Add(new FormRow
		{
			Title = "Keep going if this fails",
			Help = "The actions after it still run.",
			Layout = FormRowLayout.Trailing,
			Content = carryOn,
		});

		// A minimum of 1 keeps the box from going below one second. The spin buttons are hidden,
		// so values are typed.
		var timeout = new NumberBox { Value = command.Timeout, Minimum = 1, Width = 80, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Hidden };
		timeout.ValueChanged += (_, _) =>
		{
			// A cleared box reads back as NaN rather than as "no change", and writing that through
			// would leave the command with no usable timeout.
			if (!double.IsFinite(timeout.Value))
				return;

			// A value equal to the stored timeout writes nothing, so the host is not told of an
			// edit that changed nothing.
			if (timeout.Value == ((ActionType.TerminalCommandAction)form.Current).Command.Timeout)
				return;

			form.Replace(ActionEdits.CommandTimeout(form.Current, timeout.Value));
		};
		var unit = Note("seconds");
		unit.VerticalAlignment = VerticalAlignment.Center;
		panel.Children.Add(new FormRow
		{
			Title = "Timeout",
			Help = "The command is stopped if it runs longer than this.",
			Content = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				Spacing = 8,
				Children = { timeout, unit },
			},
		});
		// The name is set here because the visible "Timeout" title belongs to the row, not to the
		// box.
		AutomationProperties.SetName(timeout, "Timeout");

		return panel;
	}

	/// <summary>
	/// The caution card at the head of a command action: a warning icon beside a caption-size body
	/// that wraps rather than truncates.
	/// </summary>
	public static Grid Caution()
	{
		var icon = new FontIcon
		{
			Glyph = "\uE7BA",
			Width = 16,
			Height = 16,
			VerticalAlignment = VerticalAlignment.Top,
		}
			.Sized(12);
		Themed.Bind(icon, IconElement.ForegroundProperty, "PrefabWarningBrush");
		// The icon is hidden from assistive technology. The message text next to it carries the
		// caution.
		AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);

		var message = Note("A command runs as you, with access to everything you can open. Only use one you understand - a command copied off a website can delete files as easily as it makes them.");
		Grid.SetColumn(message, 1);

		var grid = new Grid { ColumnSpacing = 8 };
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		grid.Children.Add(icon);
		grid.Children.Add(message);
		return grid;
	}

	private static FormRow OpenIn(Form form, ActionFieldsOptions options)
	{
		var icon = new Grid { Width = 32, Height = 32 };
		var name = PaneFields.Line(string.Empty, PrefabFont.BodyStrong, "PrefabTextPrimaryBrush");
		var none = PaneFields.Line("No app chosen", PrefabFont.BodyStrong, "PrefabTextTertiaryBrush");
		var path = PaneFields.Line(string.Empty, PrefabFont.MonoSmall, "PrefabTextTertiaryBrush");
		var choose = new PrefabButton { Size = PrefabButtonSize.Small, VerticalAlignment = VerticalAlignment.Center };

		name.TextWrapping = TextWrapping.NoWrap;
		name.TextTrimming = TextTrimming.CharacterEllipsis;
		path.TextWrapping = TextWrapping.NoWrap;
		path.TextTrimming = TextTrimming.CharacterEllipsis;

		void refresh()
		{
			var open = (ActionType.OpenInAppAction)form.Current;
			// Whether an app counts as chosen is judged by its name alone. An empty name shows "No
			// app chosen" even if a path is stored.
			var chosen = open.AppName.Length > 0;
			name.Text = open.AppName;
			name.Visibility = chosen ? Visibility.Visible : Visibility.Collapsed;
			none.Visibility = chosen ? Visibility.Collapsed : Visibility.Visible;

			path.Text = open.BundleIdentifier;
			path.Visibility = open.BundleIdentifier.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
			// The full path in a tooltip, since the line itself is shortened.
			ToolTipService.SetToolTip(path, open.BundleIdentifier.Length > 0 ? open.BundleIdentifier : null);

			choose.Content = chosen ? "Change…" : "Choose…";
			ShowIcon(icon, open.BundleIdentifier);
		}

		choose.Click += async (_, _) =>
		{
			// A null result means the dialog was cancelled. Nothing is changed or announced in
			// that case.
			var app = await AppPicker.ChooseAsync(choose.XamlRoot);
			if (app is null)
				return;

			// The picked path is stored in BundleIdentifier, and that is what the path line and
			// the icon lookup read.
			form.Change((ActionType.OpenInAppAction action) => action with { BundleIdentifier = app.Path, AppName = app.Name });
			// Refresh runs after the change, because it reads Current for the new name and path.
			refresh();

			// Only on a choice that was actually made, and only after the edit has landed - a cancel
			// announces nothing.
			options.AppChosen?.Invoke(app.Name);
		};
		// This first refresh fills the card from the action as it stands, and it starts the icon
		// fetch.
		refresh();

		var labels = new StackPanel
		{
			Spacing = 2,
			VerticalAlignment = VerticalAlignment.Center,
			Children = { name, none, path },
		};
		Grid.SetColumn(labels, 1);
		Grid.SetColumn(choose, 2);

		return new FormRow
		{
			Title = "Application",
			Help = "Opens the created item in this application.",
			Content = new Card
			{
				Content = new Grid
				{
					ColumnSpacing = 12,
					ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = GridLength.Auto } },
					Children = { icon, labels, choose },
				},
			},
		};
	}

	/// <summary>
	/// Shows <paramref name="path"/>'s real icon in <paramref name="into"/>, with a glyph standing
	/// in while the icon is fetched. When no icon comes back the glyph stays.
	/// </summary>
	private static async void ShowIcon(Grid into, string path)
	{
		var missing = new FontIcon { Glyph = "\uE7AC" }.Sized(28);
		Themed.Bind(missing, IconElement.ForegroundProperty, "PrefabTextTertiaryBrush");

		// The placeholder glyph goes in first and becomes the first child. The stale check below
		// depends on this.
		into.Children.Clear();
		into.Children.Add(missing);

		// Another refresh may run while this is awaited and put its own glyph in place.
		var icon = await AppPicker.IconAsync(path, 32);
		if (icon is null)
			return;

		// Skipped when a different glyph stands there now, so fetches that come back out of order
		// cannot draw one app's icon next to another app's name.
		if (into.Children.FirstOrDefault() != missing)
			return;

		into.Children.Clear();
		into.Children.Add(new Microsoft.UI.Xaml.Controls.Image { Source = icon, Width = 32, Height = 32 });
	}

	private static StackPanel Rename(Form form, ActionFieldsOptions options)
	{
		var rename = (ActionType.RenameFileAction)form.Current;
		// The date format the preview renders dates in.
		var dateFormat = (options.Settings ?? new AppSettings(null)).Current.DateFormat;

		var pattern = PaneFields.With(new TextBox
		{
			Text = rename.Pattern,
			PlaceholderText = "{{project_name}}-{{counter:3}}",
			IsSpellCheckEnabled = false,
		}, PrefabFont.Mono);

		var preview = PaneFields.Line(RenamePreview(rename.Pattern, dateFormat), PrefabFont.MonoSmall, "PrefabTextSecondaryBrush");
		preview.TextWrapping = TextWrapping.NoWrap;
		preview.TextTrimming = TextTrimming.CharacterEllipsis;

		PaneFields.WhenTyped(pattern, () =>
		{
			form.Change((ActionType.RenameFileAction edited) => edited with { Pattern = pattern.Text });
			// The preview is computed from the text typed, not read back from Current. Both carry
			// the same pattern.
			preview.Text = RenamePreview(pattern.Text, dateFormat);
		});

		var note = PaneFields.Line("↳", PrefabFont.Caption, "PrefabTextTertiaryBrush");
		// The arrow is only decoration, so screen readers skip it and read the preview straight
		// away.
		AutomationProperties.SetAccessibilityView(note, AccessibilityView.Raw);

		// The pattern above its own live preview.
		var sample = new StackPanel
		{
			Spacing = 6,
			Children =
			{
				pattern,
				new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { note, preview } },
			},
		};
		AutomationProperties.SetName(pattern, "Name pattern");

		// Segment 1 maps to Skip. Any other policy opens on segment 0, "Add a number".
		var collision = ChoicePanel.Segments(
			"If that name is taken",
			new[] { "Add a number", "Leave it alone" },
			rename.OnCollision == CollisionPolicy.Skip ? 1 : 0,
			index => form.Change((ActionType.RenameFileAction edited) => edited with { OnCollision = index == 1 ? CollisionPolicy.Skip : CollisionPolicy.RenameWithCounter }));

		return new StackPanel
		{
			Spacing = 16,
			Children =
			{
				new FormRow
				{
					Title = "Name pattern",
					Help = "Placeholders are filled from the template as it was created. {{original_name}} is the file's own name, and {{counter:3}} numbers each file 001, 002 and so on.",
					Content = sample,
				},
				new FormRow
				{
					Title = "If that name is taken",
					Content = collision,
				},
			},
		};
	}

	private static StackPanel Convert(Form form)
	{
		var current = (ActionType.ConvertImageAction)form.Current;
		var formats = Enum.GetValues<ImageFormat>();

		// The label reads the stored quality rather than the clamped slider value, so it can show
		// a number below 30 until the first move.
		var percent = PaneFields.Line(Percent(current.Quality), PrefabFont.Mono, "PrefabTextSecondaryBrush");
		percent.Width = 44;
		percent.TextAlignment = TextAlignment.Right;
		percent.VerticalAlignment = VerticalAlignment.Center;

		var quality = new Slider
		{
			Minimum = 30,
			Maximum = 100,
			Value = Math.Clamp(current.Quality * 100, 30, 100),
			VerticalAlignment = VerticalAlignment.Center,
		};
		AutomationProperties.SetName(quality, "Quality");

		quality.ValueChanged += (_, _) =>
		{
			// Ticks are a whole number of percent on the display; what the rule keeps is the
			// fraction that number names.
			var chosen = Math.Round(quality.Value) / 100d;
			// A tick is one whole percent, or 0.01 as a fraction, so anything closer than half of
			// that counts as the same position. This keeps a slider that has not really moved, or
			// one set on construction, from writing an edit. For example, 85 becomes 0.85, and a
			// stored 0.851 is treated as unchanged.
			if (Math.Abs(chosen - ((ActionType.ConvertImageAction)form.Current).Quality) < 0.005d)
				return;

			form.Change((ActionType.ConvertImageAction action) => action with { Quality = chosen });
			percent.Text = Percent(chosen);
		};

		Grid.SetColumn(percent, 1);

		var qualityRow = new FormRow
		{
			Title = "Quality",
			Content = new Grid
			{
				ColumnSpacing = 12,
				ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = GridLength.Auto } },
				Children = { quality, percent },
			},
		};

		var heic = Note("HEIC needs the HEIF Image Extensions from the Microsoft Store. Without them the rule says so rather than failing quietly.");

		void refreshFormat(ImageFormat to)
		{
			// PNG takes no quality setting, so its slider is hidden. The value stored stays as it
			// was.
			qualityRow.Visibility = to == ImageFormat.Png ? Visibility.Collapsed : Visibility.Visible;
			heic.Visibility = to == ImageFormat.Heic ? Visibility.Visible : Visibility.Collapsed;
		}

		// The segments follow the enum's declared order, so an index maps straight back through
		// formats.
		var outputFormat = ChoicePanel.Segments(
			"Convert to",
			formats.Select(choice => choice.DisplayName()).ToArray(),
			Array.IndexOf(formats, current.To),
			index =>
			{
				form.Change((ActionType.ConvertImageAction action) => action with { To = formats[index] });
				refreshFormat(formats[index]);
			});

		var panel = new StackPanel
		{
			Spacing = 16,
			Children =
			{
				new FormRow { Title = "Convert to", Content = outputFormat },
				heic,
				qualityRow,
				KeepOriginal(current.KeepOriginal, keep => form.Change((ActionType.ConvertImageAction action) => action with { KeepOriginal = keep })),
			},
		};
		// Visibility is set once here to match the stored format. After that, each choice updates
		// it.
		refreshFormat(current.To);
		return panel;
	}

	private static StackPanel Resize(Form form)
	{
		var resize = (ActionType.ResizeImageAction)form.Current;

		var pixels = PaneFields.Line(Pixels(resize.MaxDimension), PrefabFont.Mono, "PrefabTextSecondaryBrush");
		pixels.Width = 64;
		pixels.TextAlignment = TextAlignment.Right;
		pixels.VerticalAlignment = VerticalAlignment.Center;

		var size = new Slider
		{
			Minimum = 500,
			Maximum = 6000,
			StepFrequency = 100,
			Value = Math.Clamp(resize.MaxDimension, 500, 6000),
			VerticalAlignment = VerticalAlignment.Center,
		};
		AutomationProperties.SetName(size, "Longest edge");

		// Compared against the value last handled, so an unchanged position writes nothing.
		var shown = size.Value;
		size.ValueChanged += (_, _) =>
		{
			// The slider can raise ValueChanged without a new position. Comparing against the last
			// handled value keeps each edit to one real move.
			if (size.Value == shown)
				return;

			shown = size.Value;
			// With StepFrequency at 100 the positions are whole hundreds, such as 2400. Rounding
			// only turns the double into the int the rule stores.
			var chosen = (int)Math.Round(size.Value);
			form.Change((ActionType.ResizeImageAction action) => action with { MaxDimension = chosen });
			pixels.Text = Pixels(chosen);
		};

		Grid.SetColumn(pixels, 1);

		var panel = new StackPanel
		{
			Spacing = 16,
			Children =
			{
				new FormRow
				{
					Title = "Longest edge",
					Help = "Images already smaller than this are left exactly as they are.",
					Content = new Grid
					{
						ColumnSpacing = 12,
						ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = GridLength.Auto } },
						Children = { size, pixels },
					},
				},
			},
		};
		panel.Children.Add(KeepOriginal(resize.KeepOriginal, keep => form.Change((ActionType.ResizeImageAction action) => action with { KeepOriginal = keep })));
		return panel;
	}

	private static StackPanel Strip(Form form) =>
		new()
		{
			Spacing = 16,
			Children =
			{
				Note("Removes EXIF, GPS and IPTC data, keeping only what's needed to display the image. Useful before anything leaves the studio."),
				KeepOriginal(((ActionType.StripMetadataAction)form.Current).KeepOriginal, keep => form.Change((ActionType.StripMetadataAction action) => action with { KeepOriginal = keep })),
			},
		};

	private static FormRow Duplicates(Form form)
	{
		var current = ((ActionType.SkipDuplicatesAction)form.Current).Policy;

		var row = new FormRow { Title = "When a file is already here", Help = DuplicateHelp(current) };
		row.Content = ChoicePanel.Segments(
			"When a file is already here",
			new[] { "Move it aside", "Delete it" },
			current == DuplicatePolicy.Delete ? 1 : 0,
			index =>
			{
				// Only segment 1 means delete. Every other index moves files aside.
				var chosen = index == 1 ? DuplicatePolicy.Delete : DuplicatePolicy.MoveToDuplicatesFolder;
				form.Change((ActionType.SkipDuplicatesAction action) => action with { Policy = chosen });
				// The help text follows the choice, because the two policies keep the removed file
				// in different places.
				row.Help = DuplicateHelp(chosen);
			});

		return row;
	}

	private static FormRow Move(Form form)
	{
		var name = new TextBox
		{
			Text = ((ActionType.MoveToSubfolderAction)form.Current).Name,
			PlaceholderText = "References",
			IsSpellCheckEnabled = false,
		};
		PaneFields.WhenTyped(name, () => form.Change((ActionType.MoveToSubfolderAction action) => action with { Name = name.Text }));

		return new FormRow
		{
			Title = "Subfolder",
			Help = "Placeholders work here: {{date}} files by day, {{client_name}}/{{date}} two deep. Made if it isn't there yet.",
			Content = name,
		};
	}

	private static StackPanel Tag(ActionType.ApplyFinderTagAction action) =>
		new()
		{
			Spacing = 16,
			Children =
			{
				new FormRow
				{
					Title = "Tag",
					Help = "Added to each matching file on a Mac, alongside any tags it already has.",
					Content = new Badge { Text = action.Tag.Name.Length > 0 ? action.Tag.Name : "No tag chosen", HorizontalAlignment = HorizontalAlignment.Left },
				},

				// Shown always, because the same rule file is read on both systems.
				new InlineTip { Text = "Windows has no file tags, so this does nothing here. It is kept for the Mac." },
			},
		};

	private static StackPanel KeepOriginal(bool keep, Action<bool> set)
	{
		var toggle = Switch(keep);
		// The help is empty while keeping is off, because the warning below says what applies
		// then.
		var row = new FormRow
		{
			Title = "Keep the original",
			Help = keep ? "Kept inside Prefab, so this can be undone from the folder's menu." : string.Empty,
			Layout = FormRowLayout.Trailing,
			Content = toggle,
		};

		// Only shown while the original would actually be lost - with the toggle on there is nothing
		// to warn about.
		var warning = new InlineTip
		{
			Kind = InlineTipKind.Warning,
			Text = "Without it this can't be undone - the original is replaced.",
			Visibility = keep ? Visibility.Collapsed : Visibility.Visible,
		};

		toggle.Toggled += (_, _) =>
		{
			set(toggle.IsOn);
			row.Help = toggle.IsOn ? "Kept inside Prefab, so this can be undone from the folder's menu." : string.Empty;
			warning.Visibility = toggle.IsOn ? Visibility.Collapsed : Visibility.Visible;
		};
		return new StackPanel { Spacing = 8, Children = { row, warning } };
	}

	internal static ToggleSwitch Switch(bool on) => new() { IsOn = on, Style = PaneFields.TrailingSwitchStyle };

	/// <inheritdoc cref="PaneFields.Line"/>
	internal static TextBlock Note(string text) =>
		PaneFields.Line(text, PrefabFont.Callout, "PrefabTextSecondaryBrush");

	private static FontIcon Sized(this FontIcon icon, double size)
	{
		icon.FontSize = size;
		return icon;
	}

	/// <summary>
	/// The fraction is shown as a whole percent in the current culture. For example, 0.856 shows as
	/// "86%".
	/// </summary>
	private static string Percent(double quality) =>
		string.Create(CultureInfo.CurrentCulture, $"{(int)Math.Round(quality * 100)}%");

	/// <summary>
	/// For example, 2400 shows as "2400 px".
	/// </summary>
	private static string Pixels(int size) =>
		string.Create(CultureInfo.CurrentCulture, $"{size} px");

	internal static string DuplicateHelp(DuplicatePolicy policy) =>
		policy == DuplicatePolicy.Delete
			? "Compared byte for byte, not by name. A copy is kept inside Prefab so it can still be put back."
			: "Compared byte for byte, not by name. Duplicates go to a _Duplicates folder for you to look at.";
}

/// <summary>
/// What a host passes to <see cref="ActionFields.Build"/> to shape the fields it gets.
/// </summary>
public sealed class ActionFieldsOptions
{
	/// <summary>Raised once for an app genuinely picked in the Application field, with its display name.</summary>
	/// <remarks>
	/// Not raised for a cancelled dialog, nor when the field merely refreshes.
	/// </remarks>
	public Action<string>? AppChosen { get; init; }

	/// <summary>Whether the command action's form is built for a watched folder rather than a one-off rule.</summary>
	/// <remarks>
	/// In a watched folder the command acts once per file, so the form explains the
	/// <c>{{file}}</c> and <c>{{file_name}}</c> placeholders instead of the general placeholder help.
	/// </remarks>
	public bool Watching { get; init; }

	/// <summary>
	/// The application settings the form reads the renaming preview's date format and the command
	/// caution's visibility from. <c>null</c> uses default settings.
	/// </summary>
	public AppSettings? Settings { get; init; }
}
