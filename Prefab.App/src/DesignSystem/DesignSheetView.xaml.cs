/*
 * Builds a design sheet as a user control: a token section (spacing, radius, icon size, type and
 * colour tables), two grids comparing every button role in every interaction state, and a set of
 * other pages that are shown one at a time. The constructor takes the starting page and theme from
 * the request, builds the token and state content once, and then calls Show. Show only switches
 * which page and which tab are on and rewrites the heading. The page and theme handlers change the
 * two string fields and call Show again. Colour rows and the highlight sample are refreshed when
 * their elements load and whenever their theme changes.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.Library;
using Prefab.App.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Prefab.App.DesignSystem;
public sealed partial class DesignSheetView : UserControl
{
    /// <summary>
    /// The columns of the state grid, left to right. Disabled is expressed by clearing Enabled
    /// rather than by a forced state, so that column shows the control's own disabled look over a
    /// resting state.
    /// </summary>
    private static readonly (string Name, PrefabForcedState State, bool Enabled)[] States =
    [
        ("Rest", PrefabForcedState.None, true),
        ("Hover", PrefabForcedState.Hover, true),
        ("Pressed", PrefabForcedState.Pressed, true),
        ("Focus", PrefabForcedState.Focus, true),
        ("Disabled", PrefabForcedState.None, false)
    ];
    /// <summary>
    /// Factories rather than controls, because each of the five state columns needs its own
    /// instance and an element can have only one parent. Nine rows by five states gives 45 buttons
    /// per grid. The "Secondary, destructive" row sets no Role, so it takes whatever role
    /// PrefabButton starts with.
    /// </summary>
    private static readonly (string Name, Func<PrefabButton> Make)[] Rows =
    [
        ("Primary", () => new PrefabButton { Role = PrefabButtonRole.Primary, Glyph = "\uE8F4", Content = "Create…" }),
        ("Secondary", () => new PrefabButton { Role = PrefabButtonRole.Secondary, Glyph = "\uE8F4", Content = "Create…" }),
        ("Quiet", () => new PrefabButton { Role = PrefabButtonRole.Quiet, Glyph = "\uE8F4", Content = "Create…" }),
        ("Toolbar", () => new PrefabButton { Role = PrefabButtonRole.Toolbar, Glyph = "\uE8F4", Content = "Folder" }),
        ("Link", () => new PrefabButton { Role = PrefabButtonRole.Link, Content = "Edit Items…" }),
        ("Destructive", () => new PrefabButton { Role = PrefabButtonRole.Destructive, Content = "Delete" }),
        ("Secondary, destructive", () => new PrefabButton { IsDestructive = true, Glyph = "\uE74D", Content = "Remove" }),
        ("Quiet, destructive", () => new PrefabButton { Role = PrefabButtonRole.Quiet, IsDestructive = true, IconOnly = true, Glyph = "\uE74D", Content = "Delete" }),
        ("On", () => new PrefabButton { Role = PrefabButtonRole.Quiet, IsOn = true, IconOnly = true, Glyph = "\uE721", Content = "Find" })
    ];
    /// <summary>
    /// The page key, matched by Show against nine fixed strings; a value matching none of them
    /// collapses every page and turns every tab off.
    /// </summary>
    private string _page;
    /// <summary>
    /// The theme key; Show treats "light" and "dark" as tabs, and an empty string as "follow the
    /// application".
    /// </summary>
    private string _theme;
    public DesignSheetView(DesignSheetRequest request)
    {
        // Must run first, because every named element used below is created by the XAML.
        InitializeComponent();
        _page = request.Page;
        _theme = request.Theme;
        // The token tables and both state grids are built only here; later page or theme changes
        // never rebuild them.
        BuildTokens();
        BuildStates(StatesOnWindow);
        BuildStates(StatesOnPanel);
        Show();
        // The highlight is reapplied both when the sample loads and whenever its actual theme
        // changes, not just once.
        HighlightSample.Loaded += (_, _) => ShowHighlight();
        HighlightSample.ActualThemeChanged += (_, _) => ShowHighlight();
    }

    private void ShowHighlight()
    {
        // The sample text carries two double-brace placeholders, so the highlighter has more than
        // one span to mark.
        PlaceholderHighlight.Apply(HighlightSample,
            "{{client_name}} — {{project_name}} proofs",
            strong: true);
    }

    /// <summary>
    /// The clicked element's Tag must hold the page key as a string, or the cast throws.
    /// </summary>
    private void OnPage(object sender, RoutedEventArgs e) { _page = (string)((FrameworkElement)sender).Tag; Show(); }
    private void OnTheme(object sender, RoutedEventArgs e)
    {
        // As with pages, the Tag carries the theme key.
        _theme = (string)((FrameworkElement)sender).Tag;
        Themes.Apply(_theme, this);     // pin the whole sheet to what was asked
        Show();
    }
    /// <summary>
    /// The flag is flipped first, so the glyph is chosen from the new state.
    /// </summary>
    private void OnStar(object sender, RoutedEventArgs e) { LiveStar.IsOn = !LiveStar.IsOn; LiveStar.Glyph = LiveStar.IsOn ? "\uE735" : "\uE734"; }
    private void OnSheetStar(object sender, RoutedEventArgs e)
    {
        // The toggle runs first; the glyph and label that follow both read the new value.
        SheetStar.IsOn = !SheetStar.IsOn;
        SheetStar.Glyph = SheetStar.IsOn ? "\uE735" : "\uE734";
        SheetStar.Content = SheetStar.IsOn ? "Remove from Favourites" : "Add to Favourites";
    }
    private void Show()
    {
        // Exactly one page is visible when the key is one of the nine; each line is independent,
        // so a new page needs its own line here and a tab line below.
        TokensPage.Visibility = _page == "tokens" ? Visibility.Visible : Visibility.Collapsed;
        ButtonsPage.Visibility = _page == "buttons" ? Visibility.Visible : Visibility.Collapsed;
        ControlsPage.Visibility = _page == "controls" ? Visibility.Visible : Visibility.Collapsed;
        HeaderPage.Visibility = _page == "header" ? Visibility.Visible : Visibility.Collapsed;
        FramePage.Visibility = _page == "frame" ? Visibility.Visible : Visibility.Collapsed;
        PromptPage.Visibility = _page == "prompt" ? Visibility.Visible : Visibility.Collapsed;
        ChoicesPage.Visibility = _page == "choices" ? Visibility.Visible : Visibility.Collapsed;
        InspectorPage.Visibility = _page == "inspector" ? Visibility.Visible : Visibility.Collapsed;
        LibraryPage.Visibility = _page == "library" ? Visibility.Visible : Visibility.Collapsed;
        TokensTab.IsOn = _page == "tokens"; ButtonsTab.IsOn = _page == "buttons";
        ControlsTab.IsOn = _page == "controls"; HeaderTab.IsOn = _page == "header"; FrameTab.IsOn = _page == "frame";
        PromptTab.IsOn = _page == "prompt"; ChoicesTab.IsOn = _page == "choices";
        InspectorTab.IsOn = _page == "inspector"; LibraryTab.IsOn = _page == "library";
        // With an empty theme key both theme tabs are off.
        LightTab.IsOn = _theme == "light"; DarkTab.IsOn = _theme == "dark";
        // The heading says what the sheet is actually showing, because this window may have
        // been opened while the app was set to follow the system.
        var application = Application.Current.RequestedTheme == ApplicationTheme.Light ? "light" : "dark";
        // For example, theme "dark" in a light application gives "Prefab design sheet: tokens,
        // dark, in a light application"; an empty theme in the same application reads "light, in a
        // light application".
        var sheet = _theme.Length > 0 ? _theme : application;
        Heading.Text = $"Prefab design sheet: {_page}, {sheet}, in a {application} application";
    }
    // ---- State comparison ---------------------------------------------------------------
    // One real control per state, all side by side, in every role the app uses.
    // A sheet that shows a button in one state has hidden everything about the other four.
    private static void BuildStates(Grid table)
    {
        // Column 0 is a fixed 124-wide label column, which is why each state goes into column c +
        // 1.
        table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(124) });
        for (var c = 0; c < States.Length; c++)
        {
            table.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            table.Children.Add(At(Caption(States[c].Name), 0, c + 1));
        }
        // The single header row is row 0, so button row r lands in grid row r + 1.
        table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        for (var r = 0; r < Rows.Length; r++)
        {
            table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var label = Caption(Rows[r].Name);
            label.VerticalAlignment = VerticalAlignment.Center;
            table.Children.Add(At(label, r + 1, 0));

            for (var c = 0; c < States.Length; c++)
            {
                // A fresh button per cell from the row's factory, then pinned to the column's
                // state.
                var button = Rows[r].Make();
                button.ForcedState = States[c].State;
                button.IsEnabled = States[c].Enabled;
                // The forced-state samples are taken out of the tab order.
                button.IsTabStop = false;
                table.Children.Add(At(button, r + 1, c + 1));
            }
        }
    }

    // ---- Token tables ---------------------------------------------------------------------
    // Every row below is a copy of something already in the app.
    private void BuildTokens()
    {
        // Each token set becomes a titled group whose header accessory is the second argument.
        TokensA.Children.Add(Group("Spacing", "Spacing",
            TokenCatalogue.Spacings.Select(SpacingRow)));

        // Radii and icon sizes are wrapped in one horizontal Strip, so each appears as a single
        // row of samples rather than a vertical list.
        TokensA.Children.Add(Group("Radius", "Radius", [Strip(TokenCatalogue.Radii.Select(RadiusSample))]));
        TokensA.Children.Add(Group("Icon size", "IconSize", [Strip(TokenCatalogue.IconSizes.Select(IconSample))]));
        TokensA.Children.Add(Group("Type", "PrefabFont", TokenCatalogue.TypeRoles.Select(TypeRow)));

        // Groups are looked up by title; a duplicate title makes ToDictionary throw, and a title
        // missing from the catalogue makes the indexers below throw.
        var brushes = TokenCatalogue.Brushes.ToDictionary(group => group.Title);

        // Some groups are added twice: once on the window background (on null) and once inside a
        // panel painted with PrefabSurfacePanelBrush, so the same colours can be judged on both
        // surfaces.
        TokensB.Children.Add(ColourGroup(brushes["Surface"], Swatch.Fill, on: null));
        TokensB.Children.Add(ColourGroup(brushes["Text"], Swatch.Text, on: null));
        TokensB.Children.Add(ColourGroup(brushes["Text"], Swatch.Text, "PrefabSurfacePanelBrush"));
        TokensB.Children.Add(ColourGroup(brushes["Destructive"], Swatch.Fill, on: null));
        TokensB.Children.Add(ColourGroup(brushes["Stroke"], Swatch.Stroke, on: null));
        TokensB.Children.Add(ColourGroup(brushes["Stroke"], Swatch.Stroke, "PrefabSurfacePanelBrush"));

        TokensC.Children.Add(ColourGroup(brushes["Fill"], Swatch.Fill, on: null));
        TokensC.Children.Add(ColourGroup(brushes["Fill"], Swatch.Fill, "PrefabSurfacePanelBrush"));
        TokensD.Children.Add(ColourGroup(brushes["Domain"], Swatch.Fill, on: null));
        TokensD.Children.Add(ColourGroup(brushes["Domain"], Swatch.Fill, "PrefabSurfacePanelBrush"));
        TokensD.Children.Add(ColourGroup(brushes["Windows only"], Swatch.Fill, on: null));
    }
    /// <summary>
    /// The mac argument becomes the section header's Accessory text.
    /// </summary>
    private static StackPanel Group(string title, string mac, IEnumerable<UIElement> rows)
    {
        var body = new StackPanel { Spacing = 6 };
        body.Children.Add(new SectionHeader { Title = title, Accessory = mac });
        foreach (var row in rows) body.Children.Add(row);
        return body;
    }
    /// <summary>
    /// With no on key, the column sits directly in a group headed by the catalogue's title and Mac
    /// text; otherwise it is placed in a rounded border whose background is bound to that key, and
    /// the accessory reads "on the panel".
    /// </summary>
    private static StackPanel ColourGroup(TokenCatalogue.BrushGroup group, Swatch kind, string on)
    {
        var column = new StackPanel { Spacing = 4 };
        foreach (var key in group.Keys) column.Children.Add(ColourRow(key, kind));
        if (on is null) return Group(group.Title, group.Mac, [column]);

        var panel = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(8), Child = column };
        Themed.Bind(panel, Border.BackgroundProperty, on);
        return Group(group.Title, "on the panel", [panel]);
    }
    // One colour as the app draws it and as its own name reads. The value written below the
    // word is read off the resolved brush, so the row cannot drift from the theme file.
    private static Grid ColourRow(string key, Swatch kind)
    {
        var row = new Grid { ColumnSpacing = 8 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Starts empty; the Follow callback below writes the description into it.
        var value = Caption(string.Empty);
        value.VerticalAlignment = VerticalAlignment.Center;

        FrameworkElement sample;
        DependencyProperty property;
        switch (kind)
        {
            case Swatch.Text:   // a foreground has no rectangle, so it is read back IN the text
                sample = new TextBlock { Text = "Aa 123", VerticalAlignment = VerticalAlignment.Center }.With(PrefabFont.BodyStrong);
                property = TextBlock.ForegroundProperty;
                break;
            case Swatch.Stroke:
                sample = new Border { Height = 20, CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(1) };
                property = Border.BorderBrushProperty;
                break;
            default:
                sample = new Border { Height = 20, CornerRadius = new CornerRadius(6) };
                property = Border.BackgroundProperty;
                break;
        }
        // The same resolved brush is both painted and described, so the swatch and its text agree
        // each time the callback runs.
        Follow(sample, () =>
        {
            var brush = Themed.Brush(sample, key);
            sample.SetValue(property, brush);
            value.Text = Describe(brush);
        });

        // The displayed name strips a six-letter prefix and a five-letter suffix, e.g.
        // "PrefabTextPrimaryBrush" becomes "TextPrimary"; a key shorter than eleven characters
        // makes the range invalid and throws.
        var name = new TextBlock { Text = key["Prefab".Length..^"Brush".Length], VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis }.With(PrefabFont.Callout);
        Themed.Bind(name, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");

        row.Children.Add(At(sample, 0, 0));
        row.Children.Add(At(name, 0, 1));
        row.Children.Add(At(value, 0, 2));
        return row;
    }
    // "#RRGGBB", with the alpha and the opacity only when they are not the whole story.
    private static string Describe(Microsoft.UI.Xaml.Media.Brush brush)
    {
        var solid = brush as Microsoft.UI.Xaml.Media.SolidColorBrush;
        // Anything that is not a solid colour is described only by its type name.
        if (solid is null) return brush.GetType().Name;
        var color = solid.Color;
        // A fully transparent colour reads as "none", whatever its RGB.
        if (color.A == 0) return "none";
        var text = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        // For example, A 128, R 255, G 0, B 0 at opacity 0.5 gives "#FF0000 alpha 128 at 50%"; an
        // opaque colour at full opacity is just "#FF0000".
        if (color.A < 255) text += $" alpha {color.A}";
        if (solid.Opacity < 1) text += $" at {solid.Opacity * 100:0}%";
        return text;
    }
    private static Grid SpacingRow((string Token, double Size) token)
    {
        var row = new Grid { ColumnSpacing = 8 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var name = new TextBlock { Text = token.Token }.With(PrefabFont.Callout);
        Themed.Bind(name, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");
        // The bar's width is the token's size, so bar lengths compare the values directly; the
        // middle caption shows the size rounded to a whole number.
        var bar = new Border { Width = token.Size, Height = 12, HorizontalAlignment = HorizontalAlignment.Left };
        Themed.Bind(bar, Border.BackgroundProperty, "PrefabAccentBrush");
        row.Children.Add(At(name, 0, 0));
        row.Children.Add(At(Caption($"{token.Size:0}"), 0, 1));
        row.Children.Add(At(bar, 0, 2));
        return row;
    }
    private static StackPanel RadiusSample((string Token, double Radius) token)
    {
        var swatch = new Border { Width = 60, Height = 36, CornerRadius = new CornerRadius(token.Radius), BorderThickness = new Thickness(1) };
        Themed.Bind(swatch, Border.BackgroundProperty, "PrefabFillControlBrush");
        Themed.Bind(swatch, Border.BorderBrushProperty, "PrefabStrokeFieldBrush");
        // The caption joins the token name and its radius rounded to a whole number.
        return Labelled(swatch, $"{token.Token} {token.Radius:0}");
    }
    private static StackPanel IconSample((string Token, double Size) token)
    {
        // Only FontSize varies between samples; the fixed 32 height keeps the captions in the
        // strip aligned.
        var icon = new FontIcon { Glyph = "\uE8B7", FontSize = token.Size, Height = 32, HorizontalAlignment = HorizontalAlignment.Left };
        Themed.Bind(icon, Microsoft.UI.Xaml.Controls.IconElement.ForegroundProperty, "PrefabTextSecondaryBrush");
        return Labelled(icon, $"{token.Token} {token.Size:0}");
    }
    private static TextBlock TypeRow((string Role, TypeRole Role2) token)
    {
        // Only 500, 600 and 700 have names; every other weight, including lighter ones, is
        // labelled "regular".
        var weight = token.Role2.Weight switch
        {
            600 => "semibold",
            500 => "medium",
            700 => "bold",
            _ => "regular"
        };
        // The same TypeRole that supplies the size and weight in the text is passed to With for
        // the line itself.
        var line = new TextBlock { Text = $"{token.Role} {token.Role2.Size:0} {weight}" }.With(token.Role2);
        Themed.Bind(line, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");
        return line;
    }
    private static StackPanel Strip(IEnumerable<UIElement> items)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        foreach (var item in items) row.Children.Add(item);
        return row;
    }
    private static StackPanel Labelled(FrameworkElement sample, string label) =>
        new() { Spacing = 4, Children = { sample, Caption(label) } };
    private static TextBlock Caption(string text)
    {
        var value = new TextBlock { Text = text }.With(PrefabFont.Caption);
        Themed.Bind(value, TextBlock.ForegroundProperty, "PrefabTextTertiaryBrush");
        return value;
    }
    /// <summary>
    /// Returns the element it was given, so placement can be written inline inside Children.Add.
    /// </summary>
    private static T At<T>(T element, int row, int column) where T : FrameworkElement
    {
        Microsoft.UI.Xaml.Controls.Grid.SetRow(element, row);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(element, column);
        return element;
    }
    /// <summary>
    /// Selects which property the resolved brush is written to: background for Fill, border for
    /// Stroke, foreground for Text.
    /// </summary>
    private enum Swatch { Fill, Stroke, Text }

    private static void Follow(FrameworkElement element, Action apply)
    {
        // Runs once straight away so the value is set before the element loads, then again on each
        // load and each change of its actual theme.
        apply();
        element.Loaded += (_, _) => apply();
        element.ActualThemeChanged += (_, _) => apply();
    }
}
