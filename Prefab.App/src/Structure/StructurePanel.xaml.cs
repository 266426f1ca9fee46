using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.App.Shell;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Prefab.Office;
using ParagraphStyle = Prefab.Office.ParagraphStyle;

namespace Prefab.App.Structure;

/// <summary>
/// The right-hand panel of Build: what the selected item is, and how nearly finished the file
/// will look.
/// </summary>
public sealed partial class StructurePanel : UserControl
{
    void FillPlaceholderSummary(Card summary, StructureModel model, TemplateNode node, string office,
        (IReadOnlyList<string> Referenced, ISet<string> Defined)? found)
    {
        StackPanel panel = new() { Spacing = 8 };
        // With no scan results the count falls back to 0. The header then reads "Placeholders"
        // rather than "No placeholders", so a missing scan isn't shown as an empty one.
        int referenced = found?.Referenced.Count ?? 0;
        Grid headerRow = new() { ColumnSpacing = 6 };
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        headerRow.Children.Add(PanelParts.Text(
            found is null ? "Placeholders" : referenced switch { 0 => "No placeholders", 1 => "1 placeholder", var n => $"{n} placeholders" },
            PrefabFont.BodyStrong, "PrefabTextPrimaryBrush"));
        TextBlock said = PanelParts.Text(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush", wraps: true);
        // Stays collapsed until the open callback reports some text, or a refresh of this entry has
        // left its note, so an empty message takes up no room under the chips.
        said.Text = _fileStatus is { } note && note.NodeId == node.Id ? note.Text : string.Empty;
        said.Visibility = Show.When(said.Text.Length > 0);
        // The test document is read from the app's own copy of the template file. Editing it here
        // visibly does nothing to the document, which left the hint below insisting the file was
        // wrong. As elsewhere in this view, the editor opens the document itself.
        PrefabButton? openHere = OpenIn(model, node, refreshes: true, said: text =>
        {
            said.Text = text ?? string.Empty;
            said.Visibility = Show.When(said.Text.Length > 0);
        });
        // The open button is optional. When it is shown it takes the auto-width column, and the
        // title keeps the star column.
        if (openHere is not null)
        {
            Grid.SetColumn(openHere, 1);
            headerRow.Children.Add(openHere);
        }
        panel.Children.Add(headerRow);

        // Without scan results the panel has only the header and the message line: no chips and no
        // hint.
        if (found is { } results)
        {
            if (results.Referenced.Count == 0)
            {
                // The doubled braces in the interpolated string print as literal braces, so the
                // hint reads {{client_name}}, as typed in the document.
                panel.Children.Add(PanelParts.Text(
                    $"Write {{{{client_name}}}} anywhere in the document in {office}, save it, then use Update from Source on the Info tab.",
                    PrefabFont.Callout, "PrefabTextSecondaryBrush", wraps: true));
            }
            else
            {
                FlowPanel chips = new();
                foreach (string key in results.Referenced)
                {
                    if (results.Defined.Contains(key))
                    {
                        // One of this template's own opens on the Placeholders tab.
                        if (model.Template.Variables.FirstOrDefault(variable => variable.Key == key) is { } own)
                        {
                            ChipButton show = new() { Content = new TokenChip { Key = key } };
                            AutomationProperties.SetName(show, $"Show {key} on the Placeholders tab");
                            show.Click += (_, _) => ShowPlaceholder?.Invoke(this, own.Id);
                            chips.Children.Add(show);
                        }
                        else chips.Children.Add(new TokenChip { Key = key });
                        continue;
                    }
                    StackPanel unresolved = new()
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 4,
                        Children =
                        {
                            new TokenChip { Key = key },
                            PanelParts.Glyph("\uE7BA", 9, "PrefabWarningBrush"),
                        },
                    };
                    // In the interpolated string, four braces give two literal braces around the
                    // key: client_name becomes "{{client_name}}".
                    ToolTipService.SetToolTip(unresolved, $"Nothing defines {{{{{key}}}}}, so it is left as written");
                    AutomationProperties.SetName(unresolved, $"{key} placeholder, not defined");
                    chips.Children.Add(unresolved);
                }
                panel.Children.Add(chips);
                // One warning for the whole list, however many placeholders are undefined, and
                // only when at least one is.
                if (results.Referenced.Any(key => !results.Defined.Contains(key)))
                    panel.Children.Add(PanelParts.Tip(InlineTipKind.Warning, "A placeholder nothing defines is left as it is when the document is created. Add it on the Placeholders tab, or as a global."));
            }
        }

        // Added last so messages from opening the document appear below the chips and the warning.
        panel.Children.Add(said);
        summary.Content = panel;
    }

    /// <summary>
    /// A rough approximation of how the finished document will read. Paragraphs, lists and tables
    /// only, placeholders not yet filled in; page layout and imagery cannot be drawn at all, as the
    /// footnote says.
    /// </summary>
    static StackPanel DocumentText(IReadOnlyList<PreviewSection> sections)
    {
        StackPanel stack = new() { Spacing = 12 };
        foreach (PreviewSection section in sections)
        {
            StackPanel block = new() { Spacing = 6 };
            if (section.Title is { Length: > 0 } heading)
                block.Children.Add(new SectionHeader { Title = heading });

            StackPanel body = new() { Spacing = 8 };
            for (int index = 0; index < section.Blocks.Count; index++)
            {
                body.Children.Add(section.Blocks[index] switch
                {
                    PreviewBlock.Paragraph p => Paragraph(p.Value, isFirst: index == 0),
                    PreviewBlock.Table t => Table(t.Value),
                    _ => new Grid(),
                });
            }
            Border card = new()
            {
                Child = body,
                Padding = new Thickness(16, 12, 16, 12),
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
            };
            Themed.Bind(card, Border.BackgroundProperty, "PrefabSurfaceRaisedBrush");
            Themed.Bind(card, Border.BorderBrushProperty, "PrefabStrokeHairlineBrush");
            block.Children.Add(card);
            stack.Children.Add(block);
        }
        stack.Children.Add(PanelParts.Text(
            "Text, tables and basic formatting. Images, charts and page layout are not shown, and are copied through untouched.",
            PrefabFont.Caption, "PrefabTextTertiaryBrush", wraps: true));
        return stack;
    }

    static FrameworkElement Paragraph(PreviewParagraph paragraph, bool isFirst)
    {
        // Null for body text and list items. Levels beyond 2 all share one semi-bold body-size
        // style.
        int? heading = (paragraph.Style as ParagraphStyle.Heading)?.Level;
        TypeRole role = heading switch
        {
            1 => PrefabFont.Title,
            2 => PrefabFont.Heading,
            not null => new TypeRole(PrefabFont.Body.Size, Weight: 600),
            _ => PrefabFont.Callout,
        };
        // Line height is the role's size plus 6. A 14 pt role gives 20.
        TextBlock block = new TextBlock { TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true, LineHeight = role.Size + 6 }.With(role);
        foreach (PreviewRun run in paragraph.Runs)
            block.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run
            {
                Text = run.Text,
                FontWeight = run.IsBold ? FontWeights.Bold : block.FontWeight,
                FontStyle = run.IsItalic ? global::Windows.UI.Text.FontStyle.Italic : global::Windows.UI.Text.FontStyle.Normal,
            });
        Themed.Bind(block, TextBlock.ForegroundProperty, heading is null ? "PrefabTextSecondaryBrush" : "PrefabTextPrimaryBrush");
        PanelParts.Highlight(block, paragraph.Text);

        // Headings after the first block get 6 more above, to separate them from the text before.
        if (heading is not null && !isFirst)
            block.Margin = new Thickness(0, 6, 0, 0);

        if (paragraph.Style is not ParagraphStyle.ListItem item)
            return block;
        // Each indent level shifts the row 14 right: level 2 starts at 28.
        Grid row = new() { ColumnSpacing = 6, Margin = new Thickness(item.Indent * 14, 0, 0, 0) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        TextBlock bullet = PanelParts.Text("•", PrefabFont.Badge, "PrefabTextTertiaryBrush");
        bullet.VerticalAlignment = VerticalAlignment.Top;
        // A 3 nudge down, with top alignment, keeps the bullet level with the first line when the
        // item wraps.
        bullet.Margin = new Thickness(0, 3, 0, 0);
        row.Children.Add(bullet);
        Grid.SetColumn(block, 1);
        row.Children.Add(block);
        return row;
    }

    static StackPanel Table(PreviewTable table)
    {
        Grid grid = new();
        // Rows may have different lengths, so the grid gets as many columns as the widest row. A
        // table with no rows gets zero columns, and Max is never called on an empty list.
        int columns = table.Rows.Count == 0 ? 0 : table.Rows.Max(row => row.Count);
        for (int column = 0; column < columns; column++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bool isHeader = table.HasHeaderRow && rowIndex == 0;
            // Banding, the way a Word table is usually set: the header row, then each alternate
            // row, drawn quietly underneath.
            if (isHeader || rowIndex % 2 == 1)
            {
                // The band is added before the row's cells, so it is drawn beneath their text.
                Border band = new() { Opacity = isHeader ? 1 : 0.5 };
                Themed.Bind(band, Border.BackgroundProperty, "PrefabFillSubtleBrush");
                Grid.SetRow(band, rowIndex);
                // A row span must be at least one column, so a table whose rows are all empty
                // still gets a valid band.
                Grid.SetColumnSpan(band, Math.Max(1, columns));
                grid.Children.Add(band);
            }
            // A shorter row fills only its own cells, and the trailing columns in that row stay
            // blank.
            for (int cell = 0; cell < table.Rows[rowIndex].Count; cell++)
            {
                string value = table.Rows[rowIndex][cell];
                TextBlock text = new TextBlock
                {
                    Text = value,
                    TextWrapping = TextWrapping.Wrap,
                    MaxLines = 4,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxWidth = 200,
                    IsTextSelectionEnabled = true,
                    Margin = new Thickness(8, 5, 8, 5),
                }.With(isHeader ? new TypeRole(PrefabFont.Caption.Size, Weight: 600) : PrefabFont.Caption);
                Themed.Bind(text, TextBlock.ForegroundProperty, isHeader ? "PrefabTextPrimaryBrush" : "PrefabTextSecondaryBrush");
                PanelParts.Highlight(text, value);
                Grid.SetRow(text, rowIndex);
                Grid.SetColumn(text, cell);
                grid.Children.Add(text);
            }
        }
        Border framed = new()
        {
            Child = grid,
            CornerRadius = new CornerRadius(4),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        Themed.Bind(framed, Border.BorderBrushProperty, "PrefabStrokeFieldBrush");
        StackPanel stack = new() { Spacing = 6 };
        // A wide table scrolls rather than reaching under the panel beside it.
        stack.Children.Add(new ScrollViewer
        {
            Content = framed,
            HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            IsTabStop = false,
        });
        // Reads "1 more row" or "3 more rows". Nothing is added when no rows were dropped.
        if (table.OmittedRows > 0)
            stack.Children.Add(PanelParts.Text($"{table.OmittedRows} more {(table.OmittedRows == 1 ? "row" : "rows")} not shown.", PrefabFont.Caption, "PrefabTextTertiaryBrush"));
        return stack;
    }

    void ShowFolder(StructureModel model, TemplateNode node)
    {
        StackPanel sections = Present(NodeHeader(model, node));
        AddAppearance(sections, model, node);
        AddActions(sections, model, node);
        // Folders are where new items come from, so the way in is on the panel rather than only
        // behind a right-click.
        AddQuickAdd(sections, model);
    }

    /// <summary>
    /// A folder's tags and colour: a strip of coloured chips out front, with Add Tag at the end
    /// and Remove All Tags on a right-click.
    /// </summary>
    void AddAppearance(StackPanel sections, StructureModel model, TemplateNode node)
    {
        Guid nodeId = node.Id;
        sections.Children.Add(PanelParts.Header("Appearance", null));

        FlowPanel chips = new() { VerticalAlignment = VerticalAlignment.Center };
        TextBlock filledIn = PanelParts.Text("Placeholders in tag names are filled in when it is created.", PrefabFont.Caption, "PrefabTextTertiaryBrush", wraps: true);
        filledIn.Margin = new Thickness(60, 4, 0, 0);
        TextBlock onAMac = PanelParts.Text("Applied on a Mac. Windows keeps them, and says so when you create.", PrefabFont.Caption, "PrefabTextTertiaryBrush", wraps: true);
        onAMac.Margin = new Thickness(60, 4, 0, 0);

        PrefabButton add = PanelParts.Button("Add Tag", "\uE710", PrefabButtonRole.Secondary, PrefabButtonSize.Small);
        chips.Children.Add(add);

        MenuFlyoutItem removeAll = new() { Text = "Remove All Tags" };
        // The tag line keeps Add Tag last and reads the folder from the model on every change.
        add.Flyout = BindTagLine(nodeId, model, node, chips, filledIn, onAMac, removeAll);

        Grid tags = PanelParts.LabelledRow("Tags", 52, chips, top: true);
        // The whole row takes a right-click, so Remove All Tags is to hand off the chips as well
        // as on the button.
        tags.Background = new SolidColorBrush(Colors.Transparent);
        tags.ContextFlyout = new MenuFlyout { Items = { removeAll } };
        sections.Children.Add(tags);
        sections.Children.Add(filledIn);

        // The row is given a function for the node rather than the node itself, so it always reads
        // the current one, tags changed since included.
        Grid icons = IconRow(model, () => Prefab.Core.Placeholders.TemplateTree.Find(nodeId, model.Nodes) ?? node);
        icons.Margin = new Thickness(0, 8, 0, 0);
        sections.Children.Add(icons);
        sections.Children.Add(onAMac);
    }

    /// <summary>
    /// One tag: its colour dot and name, jointly one control. The dot is the flyout to change the
    /// colour, the name says what the tag is for, and the cross removes it; right-click offers
    /// the same colours and Remove Tag.
    /// </summary>
    static Border TagChip(FolderTag tag, Action<FolderTag, FolderColor> recolour, Action<FolderTag> remove)
    {
        ChipButton dot = new()
        {
            Content = PanelParts.TagDot(tag.Color, size: 8),
            Flyout = ColourMenu(colour => recolour(tag, colour)),
        };
        AutomationProperties.SetName(dot, $"{tag.Name} colour");
        ToolTipService.SetToolTip(dot, "Change this tag's colour");

        TextBlock name = PanelParts.Text(tag.Name, new TypeRole(PrefabFont.Caption.Size, Weight: 500), "PrefabTextPrimaryBrush");
        name.MaxWidth = 140;

        ChipButton cross = new() { Content = new FontIcon { Glyph = "\uE711", FontSize = PrefabFont.Badge.Size - 2 } };
        AutomationProperties.SetName(cross, $"Remove {tag.Name}");
        ToolTipService.SetToolTip(cross, $"Remove {tag.Name}");
        cross.Click += (_, _) => remove(tag);

        // Radius 11 is half the height of 22, so the chip is a full pill.
        Border chip = new() { Height = 22, CornerRadius = new CornerRadius(11), BorderThickness = new Thickness(1), Padding = new Thickness(4, 0, 2, 0) };
        chip.Child = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3, Children = { dot, name, cross } };
        Themed.Bind(chip, Border.BackgroundProperty, "PrefabSurfaceRaisedBrush");
        Themed.Bind(chip, Border.BorderBrushProperty, "PrefabStrokeHairlineBrush");

        MenuFlyoutItem removeItem = new() { Text = "Remove Tag" };
        removeItem.Click += (_, _) => remove(tag);
        // The right-click menu is built separately from the dot's flyout, and Remove Tag follows
        // the colours after a separator.
        MenuFlyout menu = ColourMenu(colour => recolour(tag, colour));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(removeItem);
        chip.ContextFlyout = menu;
        return chip;
    }

    /// <summary>
    /// No colour first, then each colour in the usual order.
    /// </summary>
    static MenuFlyout ColourMenu(Action<FolderColor> chosen)
    {
        MenuFlyout menu = new();
        // None comes first, then the colours in FolderTagChoices order.
        foreach (FolderColor colour in new[] { FolderColor.None }.Concat(FolderTagChoices.ColourOrder))
        {
            MenuFlyoutItem item = new() { Text = FolderTagChoices.ColourName(colour) };
            item.Click += (_, _) => chosen(colour);
            menu.Items.Add(item);
        }
        return menu;
    }
}
