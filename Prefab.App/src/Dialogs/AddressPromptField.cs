using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Dialogs;

/// A postal address. A fixed country reads as just the three lines; otherwise a written country box
/// sits above them and the lines change with it. Held as one encoded line so the prompt can take it
/// through a template, an action or a test without a second shape.
public sealed class AddressPromptField : PromptField
{
    /// <summary>
    /// The parts the variable asks for; every Asks check and the decode in Write go by this list.
    /// </summary>
    private readonly IReadOnlyList<AddressPart> _asked;
    private readonly PostalCountry? _fixed;
    private readonly PostalCountry _home;
    private readonly CountryPicker? _countries;
    private readonly TextBox _street;
    private readonly TextBox _street2;
    private readonly TextBox _town;
    private readonly TextBox _region;
    private readonly TextBox _postcode;
    private readonly Grid _row = new() { ColumnSpacing = 6, RowSpacing = 2 };
    private readonly TextBlock _townCaption = Caption();
    private readonly TextBlock _regionCaption = Caption();
    private readonly TextBlock _postcodeCaption = Caption();

    // Every field reads as a caption, the same carriage a label gets. Secondary colour and no speech,
    // so the accessibility tree keeps the name only the field's: a line it redraws while you type is
    // not a second thing to hear.
    private static readonly TypeRole CaptionRole = new(PrefabFont.Badge.Size, PrefabFont.Caption.Weight, false);
    private const double CountryWidth = 230, TextInset = 11;

    public AddressPromptField(TemplateVariable variable, string? value) : base(variable)
    {
        _asked = AddressPlaceholders.AskedAddressParts(variable);
        // A stated country pins the field: no picker is built and Chosen never looks past it.
        _fixed = variable.AddressCountry is { } stated ? PostalAddress.CountryFor(stated) : null;
        // With no fixed country the home region orders the list and stands in for the chosen
        // country until one is read.
        _home = _fixed ?? PostalAddress.CountryFor(PostalAddress.HomeRegion);

        _street = Box("Street address", $"{variable.Label}, street");
        _street2 = Box("Flat, suite or building (optional)", $"{variable.Label}, flat, suite or building");
        _town = Box(null, variable.Label);
        _region = Box(null, variable.Label);
        _postcode = Box(null, variable.Label);

        var stack = new StackPanel { Spacing = 6 };
        if (_fixed is null)
        {
            // One choice per region: the reader's own region first, everything else alphabetical,
            // so a reader does not read past hundreds of other countries.
            var rest = PostalAddress.Countries.Where(country => country.Region != _home.Region)
                .OrderBy(country => country.Name, StringComparer.CurrentCulture);
            // The home country goes first so the picker's divider, drawn after index 0, falls
            // right below it.
            var sets = rest.Prepend(_home).ToList();
            var choices = new List<CountryChoice>();
            // Rest is left empty, so no option grows when the list opens; Spoken gives each option
            // the plain country name to announce.
            choices.AddRange(sets.Select(country => new CountryChoice(country.Region, $"{country.Flag}  {country.Name}", string.Empty, country.Name)));
            _countries = new CountryPicker(choices, hasHome: true, name: $"{variable.Label}, country");
            _countries.Box.Width = CountryWidth;// sized to the choices, never grows a wide field the whole
            _countries.Box.HorizontalAlignment = HorizontalAlignment.Left;// width of the field
            stack.Children.Add(_countries.Box);
        }
        var address = new StackPanel { Spacing = 6 };
        if (Asks(AddressPart.Street))
        {
            address.Children.Add(_street);
            address.Children.Add(_street2);
        }
        // Two auto rows, the boxes above and their captions below; Relabel fills them and only
        // ever rebuilds the columns.
        _row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        if (Asks(AddressPart.Town) || Asks(AddressPart.Postcode))
        {
            address.Children.Add(_row);
        }
        if (Asks(AddressPart.Town))
        {
            // The bottom padding leaves room for the caption row, which only appears when a town
            // is asked.
            address.Padding = new Thickness(0, 0, 0, 4);
        }
        stack.Children.Add(Ringed(address));
        View = stack;
        // Write runs before the handlers are attached, so filling in the starting value raises no
        // change.
        Write(value);

        foreach (var box in new[] { _street, _street2, _town, _region, _postcode })
        {
            box.WhenTyped(RaiseChanged);
        }
        if (_countries is not null)
        {
            // A new country can add or drop the region line and rename the others, so the row is
            // rebuilt before the change is reported.
            _countries.Changed += () => { Relabel(); RaiseChanged(); };
        }
    }

    /// The caption thinner than the field and quieter than what is typed into it, so a filled line
    /// still reads apart from a field where only a name is missing. It never speaks: it duplicates the
    /// field's name, and the town/state pair would read as two fields alike in tone.
    private static TextBlock Caption()
    {
        // Starts empty; Relabel gives the caption its text.
        var label = PaneFields.Line(string.Empty, CaptionRole, "PrefabTextSecondaryBrush");
        label.TextWrapping = TextWrapping.NoWrap;
        label.TextTrimming = TextTrimming.CharacterEllipsis;// one line, trimmed where the window is narrow
        label.Margin = new Thickness(TextInset, 0, 0, 0);
        AutomationProperties.SetAccessibilityView(label, AccessibilityView.Raw);// the field speaks it, whether or not its text shows
        return label;
    }

    public override FrameworkElement View { get; }

    /// The freeform part, else the town line, else the postcode.
    public override Control FocusTarget => Asks(AddressPart.Street) ? _street : Asks(AddressPart.Town) ? _town : _postcode;

    public override IReadOnlyList<Control> Controls
    {
        get
        {
            var controls = new List<Control>();
            if (_countries is not null)
            {
                controls.Add(_countries.Box);
            }
            if (Asks(AddressPart.Street))
            {
                controls.AddRange(new[] { _street, _street2 });
            }
            if (Asks(AddressPart.Town))
            {
                controls.AddRange(new[] { _town, _region });
            }
            if (Asks(AddressPart.Postcode))
            {
                controls.Add(_postcode);
            }
            return controls;
        }
    }

    public override string Read()
    {
        var country = Chosen;
        var address = new PostalAddress { Country = country.Region };
        if (Asks(AddressPart.Street))
        {
            address.Street = _street.Text;
            address.Street2 = _street2.Text;
        }
        if (Asks(AddressPart.Town))
        {
            address.Town = _town.Text;
            // The region is kept only where the country has one, so text left over from a country
            // that had one is not encoded.
            if (country.RegionName is not null)
            {
                address.Region = _region.Text;
            }
        }
        if (Asks(AddressPart.Postcode))
        {
            address.Postcode = _postcode.Text;
        }
        return address.Encoded();
    }

    public override void Write(string? value)
    {
        // Chosen.Region is passed as the fallback country; the picker's current selection at that
        // point decides what an address with no country decodes to.
        var id = PostalAddress.Read(value, null, _asked, Chosen.Region);
        if (_countries is not null)
        {
            // The picker's setter ignores a region it has no row for, leaving the selection as it
            // was.
            _countries.Region = id.Country;
        }
        _street.Text = id.Street;
        _street2.Text = id.Street2;
        _town.Text = id.Town;
        _region.Text = id.Region;
        _postcode.Text = id.Postcode;
        Relabel();
    }

    private bool Asks(AddressPart part) => _asked.Contains(part);

    /// The country in force: the variable's, or the written one, else the reader's.
    private PostalCountry Chosen => _fixed ?? PostalAddress.CountryFor(_countries?.Region ?? _home.Region);

    /// The lines belong to the country: a flatter one has no county to speak of, a longer one calls its
    /// postcode what it is called there, so the row lays out for what must be asked. The postcode
    /// weighs a little more beside a town.
    private void Relabel()
    {
        var country = Chosen;
        // The region goes with the town: with the town not asked, no region line shows even where
        // the country names one.
        var hasRegion = Asks(AddressPart.Town) && country.RegionName is not null;
        var lines = new List<(TextBox Box, TextBlock Label, string Text, double Proportion)>();
        if (Asks(AddressPart.Town))
        {
            lines.Add((_town, _townCaption, country.TownName, 2));
        }
        if (hasRegion)
        {
            lines.Add((_region, _regionCaption, country.RegionName!, 1));
        }
        if (Asks(AddressPart.Postcode))
        {
            // Beside a town the columns run 2 : 1 : 1.2, so the postcode takes 1.2 / 4.2 of the
            // row, about 29%.
            lines.Add((_postcode, _postcodeCaption, country.PostcodeName, Asks(AddressPart.Town) ? 1.2 : 1));
        }
        _row.Children.Clear();
        // Cleared and rebuilt on every call, so switching country never leaves a column or caption
        // from the one before.
        _row.ColumnDefinitions.Clear();
        for (var index = 0; index < lines.Count; index++)
        {
            var (box, label, text, proportion) = lines[index];
            _row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(proportion, GridUnitType.Star) });
            box.PlaceholderText = text;
            // The accessible name follows the country's wording, for example "Delivery, postcode"
            // where the country calls it that.
            AutomationProperties.SetName(box, $"{Variable.Label}, {text}");
            Grid.SetColumn(box, index);
            _row.Children.Add(box);
            // Captions show only alongside a town; a postcode on its own keeps its placeholder and
            // no caption row.
            if (Asks(AddressPart.Town))
            {
                label.Text = text;
                Grid.SetColumn(label, index);
                Grid.SetRow(label, 1);
                _row.Children.Add(label);
            }
        }
    }
}
