using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Import;

namespace Prefab.App.Dialogs;

/// <summary>How a folder becomes a template. Same 440pt card the template groups modal uses, so the two
/// flows open identically.</summary>
public static class ImportOptionsDialog {
    /// <summary>The same modal width the template groups dialog uses, so the two open identically.</summary>
    private const double Width = 440;
    /// <summary>The icon tile's side. The same tile the group editor uses for its icon.</summary>
    private const double TileSize = 40;

    /// <summary>The three content choices, in the order they read best: the whole folder, the structure, then the
    /// skeleton.</summary>
    public static readonly IReadOnlyList<(ImportContentMode Mode, string Title, string Message, string Glyph)> Modes = [
        (ImportContentMode.FoldersAndFiles, "Folders & Files",
         "Import folder structure with file contents", "\uE8C8"),
        (ImportContentMode.FoldersOnly, "Folders Only",
         "Import folder structure only, skip all files", "\uE8B7"),
        (ImportContentMode.FoldersWithEmptyFiles, "Folders & Empty Files",
         "Import folders and create empty placeholder files", "\uE7C3"),
    ];

    /// <summary>Returns the options, or <see langword="null"/> when cancelled. Nothing is imported unless this returns non-null.</summary>
    public static async Task<FolderImportOptions?> AskAsync(XamlRoot? root, string folderName) {
        // Without a host nothing can be asked; that reads to the caller as a cancel.
        if (root is null) {
            return null;
        }
        var dialog = new PrefabDialog(root, "Import Folder as Template", Width) { FootLine = true };
        dialog.Header = Header(folderName);

        // Item picker: one choice at a time, each card spanning the full width of the dialog.
        var stack = new StackPanel { Spacing = 8 };
        // Matches the card that starts checked. Only a card's Checked event changes it.
        var chosen = ImportContentMode.FoldersAndFiles;
        foreach (var (mode, title, message, glyph) in Modes) {
            // The shared GroupName puts all three cards in one group.
            var card = new ChoiceCard {
                Title = title, Message = message, Glyph = glyph, GroupName = "PrefabImportMode",
                IsChecked = mode == chosen,
            };
            // Each foreach pass gets its own mode, so every card's handler sets the mode of that
            // card.
            card.Checked += (_, _) => chosen = mode;
            stack.Children.Add(card);
        }

        // Unchecked by default, so an import leaves hidden files out unless this box is ticked.
        var hidden = Option("Include hidden files", "Hidden files, and files whose names start with a dot");

        var body = new StackPanel {
            Spacing = 20,
            Margin = new(20),
            Children = {
                new StackPanel { Spacing = 8, Children = { new SectionHeader { Title = "Import" }, stack } },
                new StackPanel { Spacing = 8, Children = { new SectionHeader { Title = "Options" }, hidden } },
            },
        };

        // Only vertical scrolling, so a tall body scrolls while the width stays at 440.
        dialog.Body = new ScrollViewer {
            Content = body,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            IsTabStop = false,
        };
        dialog.FootNote = PaneFields.Line("Folders such as node_modules and .git are skipped.",
            PrefabFont.Caption, "PrefabTextSecondaryBrush");
        dialog.AddButton("Import", PrefabButtonRole.Primary, isDefault: true);
        dialog.AddButton("Cancel", PrefabButtonRole.Secondary);

        // Any result other than the Import button counts as a cancel, including closing the
        // dialog.
        if (await dialog.ShowAsync() != "Import") {
            return null;
        }
        // Folder tags and icons are always kept. This dialog offers no choice for them.
        return new() {
            ContentMode = chosen,
            IncludeHiddenFiles = hidden.IsChecked == true,
            PreserveFolderTags = true,
            PreserveFolderIcons = true,
        };
    }

    private static Microsoft.UI.Xaml.Controls.Border Header(string folderName) {
        var icon = new Microsoft.UI.Xaml.Controls.Border {
            Width = TileSize, Height = TileSize, CornerRadius = new(Token(TokenCatalogue.Radii, "Card")),
            VerticalAlignment = VerticalAlignment.Top,
        };
        Themed.Bind(icon, Microsoft.UI.Xaml.Controls.Border.BackgroundProperty, "PrefabFillSelectedBrush");
        var glyph = new Microsoft.UI.Xaml.Controls.FontIcon { Glyph = "\uE8B5", FontSize = 18 };
        Themed.Bind(glyph, Microsoft.UI.Xaml.Controls.IconElement.ForegroundProperty, "PrefabAccentBrush");
        // The glyph is decoration. The heading beside it carries the meaning for screen readers.
        AutomationProperties.SetAccessibilityView(glyph, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        icon.Child = glyph;

        // The folder's path wraps beyond two lines rather than cutting off mid-name, like the window's title does.
        var copy = PrefabDialog.Heading("Import Folder as Template", folderName, PrefabFont.Heading);
        copy.VerticalAlignment = VerticalAlignment.Center;
        // The heading's second child is taken as the subtitle. If it is not a TextBlock, it keeps
        // its own wrapping and nothing throws.
        if (copy.Children.Count > 1 && copy.Children[1] is Microsoft.UI.Xaml.Controls.TextBlock subtitle) {
            subtitle.TextWrapping = TextWrapping.Wrap;
            subtitle.TextTrimming = TextTrimming.None;
        }

        var grid = new Microsoft.UI.Xaml.Controls.Grid {
            ColumnSpacing = Token(TokenCatalogue.Spacings, "Comfy"),
            Padding = new Microsoft.UI.Xaml.Thickness(Token(TokenCatalogue.Spacings, "Section")),
        };
        // The tile takes an Auto column and the text takes the rest, so the wrapping subtitle has
        // a bounded width.
        grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        grid.Children.Add(icon);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(copy, 1);
        grid.Children.Add(copy);

        // A bottom-only hairline separates the header from the body.
        var header = new Microsoft.UI.Xaml.Controls.Border { Child = grid, BorderThickness = new(0, 0, 0, 1) };
        Themed.Bind(header, Microsoft.UI.Xaml.Controls.Border.BackgroundProperty, "PrefabSurfacePanelBrush");
        Themed.Bind(header, Microsoft.UI.Xaml.Controls.Border.BorderBrushProperty, "PrefabStrokeHairlineBrush");
        return header;
    }

    /// <summary>A design token's value by its name in the catalogue.</summary>
    private static double Token(IReadOnlyList<(string Name, double Value)> tokens, string name) =>
        tokens.First(token => token.Name == name).Value;

    /// <summary>A checkbox carrying its own caption: a CheckBox's Content is its one label, so the detail has to
    /// live inside the box.</summary>
    private static CheckBox Option(string title, string detail) {
        var box = new CheckBox {
            Content = new StackPanel {
                Spacing = 2,
                Children = {
                    PaneFields.Line(title, PrefabFont.Body, "PrefabTextPrimaryBrush"),
                    PaneFields.Line(detail, PrefabFont.Caption, "PrefabTextSecondaryBrush"),
                },
            },
        };
        // Content is a panel, so the title becomes the accessible name and the detail becomes its
        // help text.
        AutomationProperties.SetName(box, title);
        AutomationProperties.SetHelpText(box, detail);
        return box;
    }
}
