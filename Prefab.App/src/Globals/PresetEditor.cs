/*
 * Builds the editor for one ValuePreset: a header with duplicate and delete buttons, a name box,
 * and a list of rows, each holding a KeyField, a value box and a remove button. The name box and
 * every key and value box register Commit through WhenTyped. Commit sends the name and all rows,
 * in list order, to GlobalsModel.UpdatePreset under the preset's Id. _rows decides what is shown:
 * ShowRows rebuilds the panel from it and then refreshes the suggestion chips, which come from
 * UnusedKnownKeys given the keys typed so far. The list is never left empty, because both
 * construction and Remove put back one blank row.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Prefab.App.DesignSystem;
using Prefab.App.Structure;
using Prefab.Core.Models;

namespace Prefab.App.Globals;

/// <summary>
/// The Values pane's editor for one preset, a placeholder-to-value map.
/// Rows are typed placeholder/value beside a quiet remove; the add affordance
/// adds one below. Every keystroke commits to the model.
/// </summary>
sealed class PresetEditor
{
    /// <summary>
    /// The key column of each row grid is Auto-sized, so giving every KeyField this fixed width
    /// makes the value boxes of separate rows line up.
    /// </summary>
    const double KeyWidth = 200;

    readonly GlobalsModel _model;
    /// <summary>
    /// Only the Id is kept, not the preset itself, and Commit uses it to say which preset to
    /// update.
    /// </summary>
    readonly Guid _id;
    readonly TextBox _name;
    /// <summary>
    /// The order of this list is both the display order and the order the pairs are committed in.
    /// </summary>
    readonly List<Row> _rows = [];
    readonly StackPanel _rowsPanel = new StackPanel { Spacing = 8 };
    readonly FlowPanel _suggestions = new FlowPanel { Spacing = 2, LineSpacing = 2 };

    public PresetEditor(GlobalsModel model, ValuePreset preset, Action duplicate, Action delete)
    {
        _model = model;
        _id = preset.Id;

        Header = new PaneDetailHeader
        {
            Glyph = "\uE8EC",
            TintKey = "PrefabDomainPresetBrush",
            Trailing = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    IconButton("Duplicate Preset", "\uE8C8", duplicate),
                    IconButton("Delete Preset", "\uE74D", delete, destructive: true),
                },
            },
        };

        _name = new TextBox { Text = preset.Name, PlaceholderText = "Acme Inc" };
        _name.WhenTyped(Commit);

        // Ordinal order compares code points, so a key "Zeta" sorts before "alpha" because
        // uppercase letters come first.
        foreach (var (key, value) in preset.Values.OrderBy(pair => pair.Key, StringComparer.Ordinal))
            _rows.Add(MakeRow(key, value));
        // An empty preset still gets one blank row, so there is always a box to type the first key
        // into.
        if (_rows.Count == 0)
            _rows.Add(MakeRow(string.Empty, string.Empty));

        var add = new PrefabButton
        {
            Role = PrefabButtonRole.Link,
            Glyph = "\uE710",
            Content = "Add Value",
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        // ShowRows has to run before Focus, so the new key box is already in the visual tree when
        // it takes focus. Commit sends the new blank row along with the rest.
        add.Click += (_, _) =>
        {
            var row = MakeRow(string.Empty, string.Empty);
            _rows.Add(row);
            ShowRows();
            Commit();
            row.Key.Box.Focus(FocusState.Programmatic);
        };

        var values = new StackPanel
        {
            Spacing = 8,
            Children = { _rowsPanel, new StackPanel { Spacing = 6, Children = { add, _suggestions } } },
        };
        AutomationProperties.SetName(values, "Values");

        Body = new StackPanel
        {
            Spacing = 24,
            Children =
            {
                new FormRow
                {
                    Title = "Preset name",
                    Help = GlobalsWords.PresetNameHelp,
                    Content = _name,
                },
                new FormRow
                {
                    Title = "Values",
                    Help = GlobalsWords.ValuesHelp,
                    Content = values,
                },
            },
        };

        // ShowRows fills the rows and suggestions, and Show then sets the header from the preset
        // as it was passed in.
        ShowRows();
        Show(preset);
    }

    public PaneDetailHeader Header { get; }
    public StackPanel Body { get; }

    /// <summary>
    /// Reads the preset passed in, not the rows. A name of only spaces shows "New Preset", while
    /// any other name is shown untrimmed. Three values give the subtitle "3 values".
    /// </summary>
    public void Show(ValuePreset preset)
    {
        Header.Title = preset.Name.Trim().Length > 0 ? preset.Name : "New Preset";
        Header.Subtitle = GlobalsWords.ValueCount(preset.Values.Count);
    }

    void Commit()
    {
        // Keys and values are passed as typed, untrimmed and including blank rows, so any
        // trimming, dropping or merging of duplicates is left to UpdatePreset.
        _model.UpdatePreset(_id,
            _name.Text,
            _rows.Select(row => KeyValuePair.Create(row.Key.Box.Text, row.Value.Text)));
    }

    Row MakeRow(string key, string value)
    {
        var field = new KeyField(key);
        field.View.Width = KeyWidth;

        var box = new TextBox { Text = value, PlaceholderText = "Value" };
        // The value box's accessible name comes from the starting key, for example "Value for
        // client". The key handler below keeps it current.
        AutomationProperties.SetName(box, GlobalsWords.ValueName(key));

        var remove = new PrefabButton
        {
            Role = PrefabButtonRole.Quiet,
            Size = PrefabButtonSize.Small,
            IconOnly = true,
            Glyph = "\uE738",
            Content = "Remove Value",
            VerticalAlignment = VerticalAlignment.Center,
        };

        var view = new Grid { ColumnSpacing = 8 };
        view.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        view.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        view.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        view.Children.Add(field.View);
        Grid.SetColumn(box, 1);
        view.Children.Add(box);
        Grid.SetColumn(remove, 2);
        view.Children.Add(remove);

        var row = new Row(field, box, view);

        // A typed key renames the value box, commits, and then recomputes the suggestions, because
        // a key that has just been typed may remove a known key from the list.
        field.Box.WhenTyped(() =>
        {
            AutomationProperties.SetName(box, GlobalsWords.ValueName(field.Box.Text));
            Commit();
            ShowSuggestions();
        });
        // Suggestions depend only on keys, so a value edit just commits.
        box.WhenTyped(Commit);
        remove.Click += (_, _) => Remove(row);

        return row;
    }

    /// <summary>
    /// Row is a record, but all its members are reference types with reference equality, so Remove
    /// takes out this exact row. Removing the last row puts back a blank one before the rebuild and
    /// commit.
    /// </summary>
    void Remove(Row row)
    {
        _rows.Remove(row);
        if (_rows.Count == 0)
            _rows.Add(MakeRow(string.Empty, string.Empty));
        ShowRows();
        Commit();
    }

    /// <summary>
    /// The rebuild re-adds the same row views rather than new ones, so text typed into existing
    /// rows survives it.
    /// </summary>
    void ShowRows()
    {
        _rowsPanel.Children.Clear();
        foreach (var row in _rows)
            _rowsPanel.Children.Add(row.View);
        ShowSuggestions();
    }

    void ShowSuggestions()
    {
        // UnusedKnownKeys is given the raw typed keys, and its result decides both the chips and
        // whether the chip area shows at all.
        var keys = _model.UnusedKnownKeys(_rows.Select(row => row.Key.Box.Text));
        _suggestions.Children.Clear();
        // The chip area is collapsed when there are no keys, so it leaves no empty gap under the
        // add button.
        _suggestions.Visibility = keys.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        foreach (var key in keys)
        {
            // Quiet, plain list row - the suggestions ask nothing of the user, so they
            // are not outlined accent-select chips waiting to be clicked.
            var chip = new PanelRowButton
            {
                Content = new TokenChip { Key = key },
                Padding = new Thickness(4, 2, 4, 2),
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            AutomationProperties.SetName(chip, "Add " + key);
            ToolTipService.SetToolTip(chip, "Add " + key + " to this preset");
            // A foreach variable is fresh in each pass, so every chip's handler adds its own key.
            chip.Click += (_, _) => AddKey(key);
            _suggestions.Children.Add(chip);
        }
    }

    void AddKey(string key)
    {
        // Reuses the last row whose key is blank, counting spaces as blank, rather than adding
        // another empty row. Because that row is already in the panel, no rebuild is needed before
        // focusing its value box.
        var blank = _rows.LastOrDefault(row => row.Key.Box.Text.Trim().Length == 0);
        if (blank is not null)
        {
            blank.Key.Box.Text = key;
            blank.Value.Focus(FocusState.Programmatic);
            return;
        }

        // Otherwise a new row arrives with its key already filled. Focus moves to its value box,
        // since the value is the only thing left to type.
        var row = MakeRow(key, string.Empty);
        _rows.Add(row);
        ShowRows();
        Commit();
        row.Value.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Content holds the name, which serves as the label of an icon-only button. The click handler
    /// simply calls the action passed in.
    /// </summary>
    internal static PrefabButton IconButton(string name, string glyph, Action pressed, bool destructive = false)
    {
        var button = new PrefabButton
        {
            Role = PrefabButtonRole.Quiet,
            IconOnly = true,
            IsDestructive = destructive,
            Glyph = glyph,
            Content = name,
        };
        button.Click += (_, _) => pressed();
        return button;
    }

    /// <summary>
    /// Holds one row's key field, value box and the grid that lays them out.
    /// </summary>
    sealed record Row(KeyField Key, TextBox Value, Grid View);
}
