/*
 * Builds the editing pane for one placeholder out of WinUI controls. It keeps no copy of the
 * placeholder: every handler sends its change through Edit to the host's Change, and reads the
 * current state back with the host's Variable. Refresh updates the header, the type button, the
 * key line and the Advanced summary on every call. It rebuilds the type page and Advanced only
 * when the type differs from _shownType, so a box being typed in is not replaced. The Options,
 * Condition and Rules builders each keep local Draw, ShowFormat or Try closures that re-read the
 * host after each edit and redraw only their own part. The Advanced disclosure's open state is
 * read from and written to AppSettings.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.App.Globals;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;
using Windows.ApplicationModel.DataTransfer;

namespace Prefab.App.Placeholders;

/// <summary>
/// Edits the selected placeholder: its question and key, its type and what that type asks for -
/// options and default, date format, phone and address settings - and, under Advanced, when it is
/// asked, whether it is remembered, its hint and help, and its rules. Every edit goes through the
/// host; <see cref="Refresh"/> brings the lines that describe it up to date without rebuilding a box
/// somebody is typing in.
/// </summary>
public sealed class PlaceholderEditor
{
    /// <summary>
    /// After the constructor, each read goes through _host.Variable(), and every read site returns
    /// early or falls back to empty text when it yields null.
    /// </summary>
    readonly PlaceholderEditorHost _host;
    /// <summary>The key as it was when the editor opened, which renaming it is measured against.</summary>
    readonly string _originalKey;
    /// <summary>
    /// The key chip under the header title; Refresh sets it from the variable's current key.
    /// </summary>
    readonly TokenChip _headerKey = new();
    /// <summary>
    /// Kept as a field so ShowKey can mark the key as refused from both the key box's typing
    /// handler and Refresh.
    /// </summary>
    readonly KeyField _key;
    /// <summary>
    /// Holds the key's error and help lines, which ShowKey sets so that only one of them has text
    /// at a time.
    /// </summary>
    readonly FormRow _keyRow;
    /// <summary>
    /// Refresh sets its content and glyph from the variable's type; the constructor gives it its
    /// menu of types.
    /// </summary>
    readonly PrefabButton _type = new() { Size = PrefabButtonSize.Small, ShowsChevron = true, HorizontalAlignment = HorizontalAlignment.Left };
    /// <summary>
    /// Stays in the same place in Body; DrawTypePage clears it and fills it again for the current
    /// type.
    /// </summary>
    readonly StackPanel _typePage = new() { Spacing = 16 };
    /// <summary>
    /// DrawAdvanced clears and refills this panel, while Refresh writes the disclosure's summary
    /// line.
    /// </summary>
    readonly StackPanel _advancedBody = new() { Spacing = 16 };
    readonly Disclosure _advanced;
    /// <summary>The options a choice list left behind, until it becomes one again.</summary>
    List<string>? _stashed;
    /// <summary>The type the type page and Advanced were built for.</summary>
    VariableType? _shownType;
    /// <summary>Says again whether the default breaks the rules, where the type page has a default box.</summary>
    Action? _warnDefault;

    /// <summary>
    /// The order matters: the controls are built first, Body is assembled, and Refresh runs last.
    /// Because _shownType starts null, that first Refresh always draws the type page and Advanced
    /// and fills the header's title and glyph.
    /// </summary>
    public PlaceholderEditor(PlaceholderEditorHost host)
    {
        _host = host;
        var variable = host.Variable();
        // Captured once, so ShowKey can word the key's help against the opening key even after
        // several renames.
        _originalKey = variable.Key;

        Header = new PaneDetailHeader
        {
            TintKey = "PrefabDomainPlaceholderBrush",
            TileFillKey = "PrefabDomainPlaceholderFillBrush",
            SubtitleContent = _headerKey,
            Trailing = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    IconButton("Copy Placeholder", "\uE8C8", () => { if (_host.Variable() is { } current) Copy(PlaceholderWording.Braced(current.Key)); }),
                    IconButton("Delete Placeholder", "\uE74D", () => _host.Delete(), destructive: true),
                },
            },
        };

        var label = new TextBox { Text = variable.Label, PlaceholderText = "Client name" };
        // The box's text is read when the change runs, so each keystroke sends the whole current
        // label.
        label.WhenTyped(() => Edit(edited => edited.Label = label.Text));
        _key = new KeyField(variable.Key);
        _keyRow = new FormRow { Title = "Key", Content = _key.View };
        _key.Box.WhenTyped(() =>
        {
            // Renaming gets the raw box text, while ShowKey checks the trimmed text. ShowKey then
            // redraws the key line so the line follows each keystroke.
            _host.Rename(_key.Box.Text);
            ShowKey();
        });
        var names = new SideBySidePanel
        {
            Children =
            {
                new FormRow { Title = "Label", Help = "The question asked when you create.", Content = label },
                _keyRow,
            },
        };

        var typeMenu = new MenuFlyout();
        // Builds one menu item for every VariableType value, each showing the type's name, its
        // description and its glyph.
        foreach (var type in Enum.GetValues<VariableType>())
        {
            var item = new MenuFlyoutItem
            {
                Text = PlaceholderTypes.Name(type) + "  -  " + PlaceholderTypes.Describe(type),
                Icon = new FontIcon { Glyph = PlaceholderTypes.Glyph(type) },
            };
            // The ref to _stashed lets SetType keep a choice list's options when leaving Selection
            // and hand them back when Selection is chosen again. Each item's lambda captures its
            // own loop value of type.
            item.Click += (_, _) => Edit(edited => PlaceholderEdits.SetType(edited, type, ref _stashed));
            typeMenu.Items.Add(item);
        }
        _type.Flyout = typeMenu;
        // The button's content shows the current type's name, so the automation name says what the
        // button is for.
        AutomationProperties.SetName(_type, "Type");

        var required = new ToggleSwitch { IsOn = variable.IsRequired, Style = PaneFields.TrailingSwitchStyle };
        // The help is worded from the required state and is reworded after each toggle, once the
        // edit has been sent.
        var requiredRow = new FormRow { Title = "Required", Layout = FormRowLayout.Trailing, Help = PlaceholderWording.RequiredHelp(variable.IsRequired), Content = required };
        required.Toggled += (_, _) =>
        {
            Edit(edited => edited.IsRequired = required.IsOn);
            requiredRow.Help = PlaceholderWording.RequiredHelp(required.IsOn);
        };

        _advanced = new Disclosure
        {
            Title = "Advanced",
            Glyph = "\uE713",
            IsExpanded = new AppSettings().Current.PlaceholderAdvancedExpanded,
            Content = _advancedBody,
        };
        // Each open or close is saved straight away, so the next editor opens the same way.
        _advanced.ExpandedChanged += (_, open) => new AppSettings().Update(file => file.PlaceholderAdvancedExpanded = open);

        Body = new StackPanel
        {
            Spacing = 20,
            Children = { names, new FormRow { Title = "Type", Content = _type }, _typePage, requiredRow, _advanced },
        };
        Refresh();
    }

    /// <summary>The header above the fields: the question, its key, copy and delete.</summary>
    public PaneDetailHeader Header { get; }

    /// <summary>The fields under that header.</summary>
    public StackPanel Body { get; }

    /// <summary>Shows the placeholder as it now stands. The pages that belong to its type are built
    /// again only when the type has changed.</summary>
    public void Refresh()
    {
        // With no variable the controls are left as they were.
        if (_host.Variable() is not { } variable) return;
        // An empty label shows as "Untitled" rather than as a blank title.
        Header.Title = variable.Label.Length == 0 ? "Untitled" : variable.Label;
        Header.Glyph = PlaceholderTypes.Glyph(variable.Type);
        _headerKey.Key = variable.Key;
        _type.Content = PlaceholderTypes.Name(variable.Type);
        _type.Glyph = PlaceholderTypes.Glyph(variable.Type);
        // Rechecks the typed key against the current siblings, so a clash that arises elsewhere
        // shows up without typing.
        ShowKey();
        // For example, switching a Text placeholder to Date redraws both pages because Text
        // differs from Date. Typing in a Text default box leaves the type unchanged, so the box is
        // kept and so is its caret.
        if (_shownType != variable.Type)
        {
            _shownType = variable.Type;
            DrawTypePage(variable);
            DrawAdvanced(variable);
        }
        // This runs after any rebuild, so it points at the row on the page now shown. It is null
        // when the type page has no default box.
        _warnDefault?.Invoke();
        // A null summary leaves the disclosure with empty text and no warning.
        var summary = PlaceholderWording.AdvancedSummary(variable, _host.Siblings());
        _advanced.Summary = summary?.Text ?? string.Empty;
        _advanced.SummaryIsWarning = summary?.Broken ?? false;
    }

    /// <summary>Puts <paramref name="text"/> on the clipboard.</summary>
    public static void Copy(string text)
    {
        // Wraps the text in a DataPackage, the form the clipboard takes.
        var package = new DataPackage();
        package.SetText(text);
        Clipboard.SetContent(package);
    }

    /// <summary>
    /// The one path by which every edit in this editor reaches the host.
    /// </summary>
    void Edit(Action<TemplateVariable> change) => _host.Change(change);

    /// <summary>The key's line: why the typed key cannot be used, or what it costs and overrides.</summary>
    void ShowKey()
    {
        if (_host.Variable() is not { } variable) return;
        // Checks the trimmed box text, not the stored key, so the line describes what is typed
        // even if the host has not taken it.
        var problem = PlaceholderKeyCheck.Problem(_key.Box.Text.Trim(), variable.Id, _host.Siblings());
        // Marks the key field as refused exactly when a problem was found.
        _key.IsRefused = problem is not null;
        _keyRow.Error = problem ?? string.Empty;
        // With a problem the help is emptied and the error shows; without one the error is emptied
        // and the help describes the key's usages and globals.
        _keyRow.Help = problem is null ? PlaceholderWording.KeyHelp(variable, _originalKey, _host.Usages(), _host.Globals) : string.Empty;
    }

    // --- the type's own page ---------------------------------------------------------

    void DrawTypePage(TemplateVariable variable)
    {
        // Resetting _warnDefault here stops an earlier page's closure from writing to a row that
        // is no longer shown.
        _typePage.Children.Clear();
        _warnDefault = null;
        switch (variable.Type)
        {
            case VariableType.Selection:
                _typePage.Children.Add(Options(variable));
                break;
            case VariableType.Toggle:
                // A toggle's default is stored as the text "true" or "false", and IsYes reads that
                // stored text back.
                var ticked = new CheckBox { Content = "Starts ticked", IsChecked = PlaceholderWording.IsYes(variable.DefaultValue) };
                ticked.Checked += (_, _) => Edit(edited => edited.DefaultValue = "true");
                // Unticking stores "false" explicitly rather than clearing the default.
                ticked.Unchecked += (_, _) => Edit(edited => edited.DefaultValue = "false");
                _typePage.Children.Add(ticked);
                break;
            case VariableType.Date:
                _typePage.Children.Add(DateFormat(variable));
                break;
            case VariableType.Address:
                _typePage.Children.Add(Address(variable));
                break;
            // Every type without a case of its own lands here. Phone gets its own settings and
            // then a default box; the rest get only the default box.
            default:
                if (variable.Type == VariableType.Phone) _typePage.Children.Add(Phone(variable));
                _typePage.Children.Add(DefaultValue(variable));
                break;
        }
    }

    FormRow DefaultValue(TemplateVariable variable)
    {
        var box = new TextBox
        {
            Text = variable.DefaultValue,
            PlaceholderText = "None",
            AcceptsReturn = variable.Type == VariableType.MultilineText,
            TextWrapping = TextWrapping.Wrap,
        };
        var row = new FormRow { Title = "Default value", Content = box };
        // Reads the variable when invoked, so Refresh can re-check the default after any edit. The
        // error is empty when no rule is broken or when no variable is left.
        _warnDefault = () => row.Error = _host.Variable() is { } current ? PlaceholderWording.DefaultBreaksRules(current) ?? string.Empty : string.Empty;
        box.WhenTyped(() => Edit(edited => edited.DefaultValue = box.Text));
        return row;
    }

    /// <summary>A choice list's options, the one (or ones) it starts on, and whether several can be picked.</summary>
    StackPanel Options(TemplateVariable variable)
    {
        var heading = new SectionHeader { Title = "Options" };
        var help = PaneFields.Line(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush");
        var rows = new StackPanel { Spacing = 2 };
        var adding = new TextBox { PlaceholderText = "Add an option, then press Enter" };
        AutomationProperties.SetName(adding, "Add an option");
        var several = new ToggleSwitch { IsOn = variable.IsMultiple, Style = PaneFields.TrailingSwitchStyle };
        var joined = new TextBox { Text = variable.MultipleSeparator ?? string.Empty, PlaceholderText = ", " };
        var joinedRow = new FormRow { Title = "Joined with", Content = joined };

        // Rebuilds the heading count, the help, the visibility of the join row and every option
        // row from the current variable. Each row gets Draw as its redraw, because a move or
        // removal shifts the indexes of the others.
        void Draw()
        {
            if (_host.Variable() is not { } current) return;
            // A null option list counts as empty, so the heading shows a count of zero and no rows
            // are drawn.
            var options = current.Options ?? [];
            heading.Accessory = PlaceholderWording.OptionsCount(options.Count);
            help.Text = PlaceholderWording.OptionsHelp(current.IsMultiple);
            // The separator row shows only when several options can be picked.
            joinedRow.Visibility = current.IsMultiple ? Visibility.Visible : Visibility.Collapsed;
            joinedRow.Help = PlaceholderWording.JoinedWithHelp(current);
            rows.Children.Clear();
            for (var index = 0; index < options.Count; index++) rows.Children.Add(OptionRow(current, index, Draw));
        }

        // Enter adds the typed text as an option; other keys are left to the box.
        adding.KeyDown += (_, args) =>
        {
            if (args.Key != Windows.System.VirtualKey.Enter) return;
            // Marks Enter handled so the key goes no further.
            args.Handled = true;
            var typed = adding.Text;
            var added = false;
            // The typed text is captured before the edit. The result of AddOption is read back
            // through added right after Edit.
            Edit(edited => added = PlaceholderEdits.AddOption(edited, typed));
            // The box is cleared only when the option was added, so refused text stays for
            // correcting.
            if (added) adding.Text = string.Empty;
            Draw();
        };
        several.Toggled += (_, _) =>
        {
            // After the switch changes, the options are redrawn so the marks, help and separator
            // row match single or several picking.
            Edit(edited => PlaceholderEdits.SetAllowsMultiple(edited, several.IsOn));
            Draw();
        };
        joined.WhenTyped(() =>
        {
            // Each keystroke sets the separator, then redraws so the join help reflects it.
            Edit(edited => PlaceholderEdits.SetSeparator(edited, joined.Text));
            Draw();
        });
        // Draws the list once before the panel is shown.
        Draw();
        return new StackPanel
        {
            Spacing = 8,
            Children =
            {
                heading, help, rows, adding,
                new FormRow { Title = "Allow Several", Layout = FormRowLayout.Trailing, Help = PlaceholderWording.AllowSeveralHelp, Content = several },
                joinedRow,
            },
        };
    }

    /// <summary>One option: its default mark, its name, and the buttons that move and remove it.</summary>
    Grid OptionRow(TemplateVariable variable, int index, Action redraw)
    {
        // Only called from Draw's loop over this same list, so the index is in range and Options
        // is not null.
        var option = variable.Options![index];
        var isDefault = PlaceholderEdits.IsDefault(variable, option);
        // The glyph is picked from four combinations: several or one, and default or not.
        var glyph = variable.IsMultiple ? (isDefault ? "\uE73A" : "\uE739") : (isDefault ? "\uE735" : "\uE734");
        var row = new Grid { ColumnSpacing = 4, MinHeight = 28 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(IconButton(PlaceholderWording.DefaultMarkName(variable.IsMultiple, isDefault), glyph, () =>
        {
            // The default is toggled by the option's text, not by its index.
            Edit(edited => PlaceholderEdits.ToggleDefault(edited, option));
            redraw();
        }));
        var name = PaneFields.Line(option, PrefabFont.Body, "PrefabTextPrimaryBrush");
        name.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(name, 1);
        row.Children.Add(name);
        // The captured index stays correct because each click redraws the list with freshly built
        // rows.
        var up = IconButton("Move Up", "\uE70E", () => { Edit(edited => PlaceholderEdits.MoveOption(edited, index, -1)); redraw(); });
        var down = IconButton("Move Down", "\uE70D", () => { Edit(edited => PlaceholderEdits.MoveOption(edited, index, 1)); redraw(); });
        // For example, with three options, row 0 cannot move up and row 2 cannot move down; a lone
        // option can move neither way.
        up.IsEnabled = index > 0;
        down.IsEnabled = index < variable.Options.Count - 1;
        var tools = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                up, down,
                IconButton("Remove " + option, "\uE711", () => { Edit(edited => PlaceholderEdits.RemoveOption(edited, index)); redraw(); }),
            },
        };
        Grid.SetColumn(tools, 2);
        row.Children.Add(tools);
        return row;
    }

    /// <summary>A date's format, with today written in it and patterns to start from.</summary>
    FormRow DateFormat(TemplateVariable variable)
    {
        // The app-wide date format from settings; when it is empty the box's prompt falls back to
        // "yyyy-MM-dd".
        var settings = new AppSettings().Current.DateFormat;
        var box = new TextBox { Text = variable.DateFormat ?? string.Empty, PlaceholderText = settings.Length == 0 ? "yyyy-MM-dd" : settings };
        var row = new FormRow { Title = "Date format" };
        // Rebuilds the help from the current variable and the current time on each call.
        void Help() => row.Help = _host.Variable() is { } current ? PlaceholderWording.DateFormatHelp(current, settings, DateTimeOffset.Now) : string.Empty;

        var examples = new MenuFlyout();
        foreach (var format in PlaceholderWording.DateFormatExamples)
        {
            // Each example is written with the time at which the page was built.
            var item = new MenuFlyoutItem { Text = PlaceholderWording.DateFormatExample(format, DateTimeOffset.Now) };
            // Picking an example puts its pattern in the box rather than editing the variable
            // directly.
            item.Click += (_, _) => box.Text = format;
            examples.Items.Add(item);
        }
        var pick = new PrefabButton { Content = "Examples", Size = PrefabButtonSize.Small, ShowsChevron = true, Flyout = examples };
        var line = new Grid { ColumnSpacing = 8 };
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        line.Children.Add(box);
        Grid.SetColumn(pick, 1);
        line.Children.Add(pick);
        row.Content = line;

        box.WhenTyped(() =>
        {
            Edit(edited => PlaceholderEdits.SetDateFormat(edited, box.Text));
            Help();
        });
        // Fills the help before any typing happens.
        Help();
        return row;
    }

    /// <summary>How a phone number is written, and which country's numbers it reads.</summary>
    StackPanel Phone(TemplateVariable variable)
    {
        // The button starts on the style read from the variable.
        var style = new PrefabButton { Size = PrefabButtonSize.Small, ShowsChevron = true, Content = PhoneStyles.Name(PlaceholderEdits.PhoneStyleOf(variable)) };
        var styles = new MenuFlyout();
        // The examples are read when the menu opens, so they follow the country chosen below.
        styles.Opening += (_, _) =>
        {
            styles.Items.Clear();
            // When the variable is gone, the examples fall back to the home region.
            var region = _host.Variable() is { } current ? PlaceholderEdits.PhoneExampleRegion(current) : PhoneNumber.HomeRegion;
            foreach (var one in PhoneStyles.All)
            {
                var item = new MenuFlyoutItem { Text = PlaceholderWording.PhoneStyleItem(one, region) };
                item.Click += (_, _) =>
                {
                    // After the edit the button shows the chosen style's name, with no full
                    // redraw.
                    Edit(edited => PlaceholderEdits.SetPhoneStyle(edited, one));
                    style.Content = PhoneStyles.Name(one);
                };
                styles.Items.Add(item);
            }
        };
        style.Flyout = styles;

        var countryRow = new FormRow { Title = "Country", Help = PlaceholderWording.PhoneCountryHelp(variable) };
        var country = new PrefabButton { Size = PrefabButtonSize.Small, ShowsChevron = true };
        // A null region reads as chosen at the prompt, a region found in the list reads as its
        // item text, and an unknown region code is shown as it is.
        string Named(string? region) => region is null ? PlaceholderWording.ChosenAtThePrompt
            : PhoneNumber.Countries.FirstOrDefault(one => one.Region == region) is { } found ? PlaceholderWording.PhoneCountryItem(found) : region;
        void Chosen(string? region)
        {
            Edit(edited => edited.PhoneCountry = region);
            country.Content = Named(region);
            // The country help is reworded from the variable as it stands after the edit.
            if (_host.Variable() is { } current) countryRow.Help = PlaceholderWording.PhoneCountryHelp(current);
        }
        var countries = new MenuFlyout();
        var prompt = new MenuFlyoutItem { Text = PlaceholderWording.ChosenAtThePrompt };
        // The first item clears the country, leaving it to be chosen at the prompt.
        prompt.Click += (_, _) => Chosen(null);
        countries.Items.Add(prompt);
        countries.Items.Add(new MenuFlyoutSeparator());
        // Countries are listed by name, with case ignored under the current culture.
        foreach (var one in PhoneNumber.Countries.OrderBy(one => one.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            var item = new MenuFlyoutItem { Text = PlaceholderWording.PhoneCountryItem(one) };
            item.Click += (_, _) => Chosen(one.Region);
            countries.Items.Add(item);
        }
        country.Flyout = countries;
        country.Content = Named(variable.PhoneCountry);
        countryRow.Content = country;

        return new StackPanel
        {
            Spacing = 16,
            Children = { new FormRow { Title = "Written as", Help = PlaceholderWording.PhoneStyleHelp, Content = style }, countryRow },
        };
    }

    /// <summary>Which parts of an address are asked for, its country, and how its parts are written.</summary>
    StackPanel Address(TemplateVariable variable)
    {
        var parts = new StackPanel { Spacing = 2 };
        // Read once, only to set the starting ticks.
        var asked = variable.AskedAddressParts();
        foreach (var part in PlaceholderEdits.AddressParts)
        {
            var box = new CheckBox { Content = PlaceholderWording.AddressPartName(part), IsChecked = asked.Contains(part) };
            // One flag for each part. Putting the box back raises Checked or Unchecked again, and
            // the flag stops that from sending a second edit.
            var undoing = false;
            void Ask(bool on)
            {
                if (undoing) return;
                var done = false;
                // Whether SetAddressPart took the change is read right after Edit.
                Edit(edited => done = PlaceholderEdits.SetAddressPart(edited, part, on));
                // Asking for nothing but the country is refused, and the box goes back.
                if (done) return;
                undoing = true;
                box.IsChecked = !on;
                undoing = false;
            }
            box.Checked += (_, _) => Ask(true);
            box.Unchecked += (_, _) => Ask(false);
            parts.Children.Add(box);
        }

        var country = new PrefabButton { Size = PrefabButtonSize.Small, ShowsChevron = true };
        // Uses the same naming rule as the phone country, applied to the postal address list.
        string Named(string? region) => region is null ? PlaceholderWording.ChosenAtThePrompt
            : PostalAddress.Countries.FirstOrDefault(one => one.Region == region) is { } found ? PlaceholderWording.AddressCountryItem(found) : region;
        var countries = new MenuFlyout();
        // Each item, when clicked, stores its region and relabels the button. A null region means
        // chosen at the prompt.
        void Add(string text, string? region)
        {
            var item = new MenuFlyoutItem { Text = text };
            item.Click += (_, _) =>
            {
                Edit(edited => edited.AddressCountry = region);
                country.Content = Named(region);
            };
            countries.Items.Add(item);
        }
        Add(PlaceholderWording.ChosenAtThePrompt, null);
        countries.Items.Add(new MenuFlyoutSeparator());
        foreach (var one in PostalAddress.Countries.OrderBy(one => one.Name, StringComparer.CurrentCultureIgnoreCase))
            Add(PlaceholderWording.AddressCountryItem(one), one.Region);
        country.Flyout = countries;
        // The button starts on the variable's stored country.
        country.Content = Named(variable.AddressCountry);

        var usingIt = new StackPanel { Spacing = 4 };
        // Writes pairs of lines, each giving a shape built from the key and what it means.
        foreach (var (shape, meaning) in PlaceholderWording.AddressUsing(variable.Key))
        {
            usingIt.Children.Add(PaneFields.Line(shape, PrefabFont.MonoSmall, "PrefabTextPrimaryBrush"));
            usingIt.Children.Add(PaneFields.Line(meaning, PrefabFont.Caption, "PrefabTextSecondaryBrush"));
        }

        return new StackPanel
        {
            Spacing = 16,
            Children =
            {
                new FormRow { Title = "Asks for", Help = PlaceholderWording.AddressPartsHelp, Content = parts },
                new FormRow { Title = "Country", Help = PlaceholderWording.AddressCountryHelp, Content = country },
                new FormRow { Title = "Using it", Content = usingIt },
            },
        };
    }

    // --- Advanced: when, remembering, hint, help, rules ------------------------------

    void DrawAdvanced(TemplateVariable variable)
    {
        _advancedBody.Children.Clear();
        // The condition always comes first in Advanced.
        _advancedBody.Children.Add(Condition());

        var remembers = new ToggleSwitch { IsOn = PlaceholderEdits.Remembers(variable), Style = PaneFields.TrailingSwitchStyle };
        // Each toggle is sent through SetRemembers with the switch's state.
        remembers.Toggled += (_, _) => Edit(edited => PlaceholderEdits.SetRemembers(edited, remembers.IsOn));
        _advancedBody.Children.Add(new FormRow { Title = "Remember", Layout = FormRowLayout.Trailing, Help = PlaceholderWording.RememberHelp, Content = remembers });

        // The hint's help and prompt are worded for the type. Advanced is rebuilt when the type
        // changes, so this wording stays current.
        _advancedBody.Children.Add(Field("Hint", PlaceholderWording.HintHelp(variable.Type), variable.Placeholder,
            PlaceholderWording.HintPrompt(variable.Type), typed => Edit(edited => PlaceholderEdits.SetHint(edited, typed))));
        _advancedBody.Children.Add(Field("Help", "Shown under the field at the prompt.", variable.HelpText, "None",
            typed => Edit(edited => PlaceholderEdits.SetHelp(edited, typed))));

        // Rules are added only for types that TakesRules accepts.
        if (PlaceholderWording.TakesRules(variable.Type)) _advancedBody.Children.Add(Rules(variable));
    }

    /// <summary>Which placeholder's answer this one is asked for, and for which of its answers.</summary>
    StackPanel Condition()
    {
        var panel = new StackPanel { Spacing = 8 };

        // Rebuilds the whole panel, menu included, because the candidates and the controller
        // depend on the siblings read at each draw.
        void Draw()
        {
            panel.Children.Clear();
            if (_host.Variable() is not { } variable) return;
            var siblings = _host.Siblings();
            var condition = variable.ShowWhen;
            // Without a condition there is no controller to look up.
            var controller = condition is null ? null : PlaceholderWording.Controller(condition, siblings);

            var menu = new MenuFlyout();
            void Choose(string text, string key)
            {
                var item = new MenuFlyoutItem { Text = text };
                item.Click += (_, _) =>
                {
                    // Sends the siblings read at draw time along with the chosen key, then redraws
                    // so the value boxes match the new controller.
                    Edit(edited => PlaceholderEdits.SetConditionController(edited, key, siblings));
                    Draw();
                };
                menu.Items.Add(item);
            }
            // "Always" is sent as an empty key.
            Choose("Always", string.Empty);
            foreach (var candidate in PlaceholderWording.ConditionCandidates(variable, siblings))
                Choose(PlaceholderWording.CandidateName(candidate), candidate.Key);
            var pick = new PrefabButton
            {
                Size = PrefabButtonSize.Small,
                ShowsChevron = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                Flyout = menu,
                Content = controller is not null ? PlaceholderWording.CandidateName(controller)
                    : condition is not null ? PlaceholderWording.Braced(condition.Key) : "Always",
            };
            panel.Children.Add(new FormRow { Title = "Ask for it", Content = pick });

            // Value boxes are offered only for Selection and Toggle controllers; any other
            // controller gets only the help line.
            if (condition is not null && controller is { Type: VariableType.Selection })
            {
                panel.Children.Add(PaneFields.Line(PlaceholderWording.AnyOf(controller), PrefabFont.Caption, "PrefabTextSecondaryBrush"));
                foreach (var option in controller.Options ?? [])
                {
                    var box = new CheckBox { Content = option, IsChecked = condition.Values.Contains(option) };
                    // Each option's box adds or drops that one value from the condition.
                    box.Checked += (_, _) => Edit(edited => PlaceholderEdits.SetConditionValue(edited, option, true));
                    box.Unchecked += (_, _) => Edit(edited => PlaceholderEdits.SetConditionValue(edited, option, false));
                    panel.Children.Add(box);
                }
            }
            else if (condition is not null && controller is { Type: VariableType.Toggle })
            {
                var ticked = new CheckBox { Content = "When it is ticked", IsChecked = condition.Values.Contains("true") };
                // Ticked asks for the answer "true", and unticked asks for "false".
                ticked.Checked += (_, _) => Edit(edited => PlaceholderEdits.SetConditionAnswer(edited, "true"));
                ticked.Unchecked += (_, _) => Edit(edited => PlaceholderEdits.SetConditionAnswer(edited, "false"));
                panel.Children.Add(ticked);
            }

            // The help line turns to the warning colour when the condition is reported broken.
            var (line, broken) = PlaceholderWording.ConditionHelp(variable, siblings);
            panel.Children.Add(PaneFields.Line(line, PrefabFont.Caption, broken ? "PrefabWarningBrush" : "PrefabTextSecondaryBrush"));
        }

        Draw();
        return panel;
    }

    /// <summary>What an answer has to be: a format, a pattern, lengths or limits, the message, and a
    /// box to try a value against them.</summary>
    StackPanel Rules(TemplateVariable variable)
    {
        var rules = new StackPanel { Spacing = 12 };
        var custom = new StackPanel { Spacing = 12 };
        var trial = PaneFields.Line(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush");
        var sample = new TextBox { PlaceholderText = "Try a value" };

        // Checks the sample text against the current rules and colours the line as a warning only
        // when the value is refused.
        void Try()
        {
            if (_host.Variable() is not { } current) return;
            var (outcome, text) = PlaceholderWording.Trial(sample.Text, current);
            trial.Text = text;
            trial.Foreground = Themed.Brush(trial, outcome == PlaceholderWording.TrialOutcome.Refused ? "PrefabWarningBrush" : "PrefabTextSecondaryBrush");
        }

        // Every rule edit is followed by Try, so the trial line reflects the new rules.
        void Rule(Action<ValidationRules> change)
        {
            Edit(edited => PlaceholderEdits.SetRules(edited, change));
            Try();
        }

        var format = new PrefabButton { Size = PrefabButtonSize.Small, ShowsChevron = true, HorizontalAlignment = HorizontalAlignment.Left };
        void ShowFormat()
        {
            if (_host.Variable() is not { } current) return;
            // An empty choice shows "Any" and a preset id shows that preset's name; anything else
            // shows the own-pattern label.
            var choice = PlaceholderEdits.FormatChoice(current);
            format.Content = choice.Length == 0 ? "Any"
                : PlaceholderRules.Presets.FirstOrDefault(preset => preset.Id == choice)?.Name ?? "A pattern of my own";
            // The pattern fields show only when the choice equals CustomFormat.
            custom.Visibility = choice == PlaceholderEdits.CustomFormat ? Visibility.Visible : Visibility.Collapsed;
        }
        var formats = new MenuFlyout();
        void Format(string text, string choice)
        {
            var item = new MenuFlyoutItem { Text = text };
            item.Click += (_, _) =>
            {
                // After the edit the label and pattern fields are updated and the sample is tried
                // again.
                Edit(edited => PlaceholderEdits.SetFormatChoice(edited, choice));
                ShowFormat();
                Try();
            };
            formats.Items.Add(item);
        }
        // The menu runs "Any" first, then each preset, then the own pattern.
        Format("Any", string.Empty);
        foreach (var preset in PlaceholderRules.Presets) Format(preset.Name, preset.Id);
        Format("A pattern of my own", PlaceholderEdits.CustomFormat);
        format.Flyout = formats;

        var validation = variable.Validation;
        var note = PlaceholderWording.PatternNote(validation?.Pattern);
        // Declared first so the typing lambda can refer to its own row. It is assigned before any
        // typing can run.
        FormRow pattern = null!;
        // A broken starting pattern gets no help here; its note goes to the error instead.
        pattern = Field("Matching", note.Broken ? null : note.Text, validation?.Pattern, ".+", typed =>
        {
            Rule(rules => rules.Pattern = PlaceholderEdits.Text(typed));
            var (text, broken) = PlaceholderWording.PatternNote(typed);
            // A broken pattern moves the note to the error and empties the help; a sound one does
            // the reverse.
            pattern.Help = broken ? string.Empty : text;
            pattern.Error = broken ? text : string.Empty;
        });
        if (note.Broken) pattern.Error = note.Text;
        ((TextBox)pattern.Content).With(PrefabFont.Mono);
        custom.Children.Add(pattern);
        custom.Children.Add(Field("Described as", PlaceholderWording.DescribedAsNote(variable), validation?.PatternDescription, "a tracking number",
            typed => Rule(rules => rules.PatternDescription = PlaceholderEdits.Text(typed))));
        custom.Children.Add(Field("Write it as", PlaceholderWording.WriteItAsNote, validation?.OutputTemplate, "($1) $2-$3",
            typed => Rule(rules => rules.OutputTemplate = PlaceholderEdits.Text(typed))));

        rules.Children.Add(new SectionHeader { Title = "Rules" });
        rules.Children.Add(PaneFields.Line(PlaceholderWording.RulesHelp, PrefabFont.Caption, "PrefabTextSecondaryBrush"));
        if (PlaceholderWording.TypeRuleNote(variable.Type) is { } implied)
            rules.Children.Add(PaneFields.Line(implied, PrefabFont.Caption, "PrefabTextSecondaryBrush"));
        rules.Children.Add(new FormRow { Title = "Format", Content = format });
        rules.Children.Add(custom);

        // The two limit fields share this panel.
        var limits = new SideBySidePanel { MinimumWidth = 360 };
        // Number gets value limits, and every other type that takes rules gets length limits.
        if (variable.Type == VariableType.Number)
        {
            // Shown writes the stored limit as text, and Decimal or Whole read the typed text
            // back.
            limits.Children.Add(Field("At least", null, PlaceholderEdits.Shown(validation?.MinValue), "No minimum",
                typed => Rule(rules => rules.MinValue = PlaceholderEdits.Decimal(typed))));
            limits.Children.Add(Field("At most", null, PlaceholderEdits.Shown(validation?.MaxValue), "No maximum",
                typed => Rule(rules => rules.MaxValue = PlaceholderEdits.Decimal(typed))));
        }
        else
        {
            limits.Children.Add(Field("Shortest", null, PlaceholderEdits.Shown(validation?.MinLength), "No minimum",
                typed => Rule(rules => rules.MinLength = PlaceholderEdits.Whole(typed))));
            limits.Children.Add(Field("Longest", null, PlaceholderEdits.Shown(validation?.MaxLength), "No maximum",
                typed => Rule(rules => rules.MaxLength = PlaceholderEdits.Whole(typed))));
        }
        rules.Children.Add(limits);
        rules.Children.Add(Field("Message", "Said instead of the standard message when a value is refused.", validation?.CustomMessage, "None",
            typed => Rule(rules => rules.CustomMessage = PlaceholderEdits.Text(typed))));

        // Each keystroke in the sample box tries it again.
        sample.WhenTyped(Try);
        rules.Children.Add(new FormRow { Title = "Try it", Content = new StackPanel { Spacing = 4, Children = { sample, trial } } });
        // Sets the format label and runs a first trial once every field exists.
        ShowFormat();
        Try();
        return rules;
    }

    /// <summary>A labelled box whose typing is handed to <paramref name="typed"/>.</summary>
    static FormRow Field(string title, string? help, string? text, string prompt, Action<string> typed)
    {
        var box = new TextBox { Text = text ?? string.Empty, PlaceholderText = prompt };
        // Hands the whole box text over on each typing.
        box.WhenTyped(() => typed(box.Text));
        // A null help becomes empty text.
        return new FormRow { Title = title, Help = help ?? string.Empty, Content = box };
    }

    static PrefabButton IconButton(string name, string glyph, Action clicked, bool destructive = false)
    {
        var button = Structure.PanelParts.IconButton(name, glyph, PrefabButtonSize.Small, destructive, help: name);
        // Runs the given action on each click.
        button.Click += (_, _) => clicked();
        return button;
    }
}
