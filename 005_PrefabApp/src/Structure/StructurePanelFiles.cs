using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Shapes;
using Prefab.App.DesignSystem;
using Prefab.App.Shell;
using Prefab.Core.Models;
using Prefab.Office;
using Windows.System;
using TemplateTree = Prefab.Core.Placeholders.TemplateTree;

namespace Prefab.App.Structure;

// The structure panel's file refresh, document reader, tag line, tag menu and icon menu.
public sealed partial class StructurePanel
{
    // "Refresh from source" replaces this file with a newer copy from its source. The item stays
    // disabled while the refresh runs, and the outcome is reported when it is done.
    private MenuFlyoutItem RefreshSourceItem(
        SepiaPanel source,
        StructureModel model,
        Guid nodeId,
        TemplateNode node,
        Action<string> say)
    {
        MenuFlyoutItem update = new()
        {
            Text = "Refresh from source",
        };
        update.Click += async (_, _) =>
        {
            // Disabling before the await keeps a second click from starting another refresh of the
            // same file while the first is still running.
            update.IsEnabled = false;

            FileRefreshOutcome outcome = await source
                .RefreshFromSource(model, nodeId);

            // This runs back on the UI thread once the refresh has finished, so the item is
            // enabled again and the outcome is reported only after the outcome is known.
            update.IsEnabled = true;
            say(FileWords.Refreshed(outcome, FileWords.SourceName(node)));
        };
        return update;
    }

    // The document's text and its placeholder names are read on a background thread. A file that
    // cannot be read still gets its summary, with no names found in it, and an empty state instead
    // of the text.
    private Task ShowDocument(
        StackPanel pane,
        StackPanel reading,
        Card summary,
        ButtonBase attach,
        StructureModel model,
        TemplateNode node,
        string path,
        string office,
        ISet<string> defined)
    {
        attach.Click += async (_, _) => await ChooseAndAttach(model, node.Id);
        return Read();

        async Task Read()
        {
            // These start empty so that when one of the caught read errors is thrown, the code
            // below still runs with no sections and no names. The summary is then still filled in,
            // and the empty state is shown.
            IReadOnlyList<PreviewSection> sections = Array.Empty<PreviewSection>();
            IReadOnlyList<string> keys = Array.Empty<string>();
            try
            {
                (sections, keys) = await Task.Run(() =>
                {
                    IReadOnlyList<PreviewSection> read = OfficePreview.Read(path);
                    // Ordinal ordering makes the list of names come out the same on every machine,
                    // whatever its culture settings.
                    IReadOnlyList<string> found = [.. Office.PlaceholderKeys(path).Order(StringComparer.Ordinal)];
                    return (read, found);
                });
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
            {
            }

            // The "reading" indicator is removed only after the read is over, whether or not it
            // succeeded.
            pane.Children.Remove(reading);
            FillPlaceholderSummary(summary, model, node, office, (keys, defined));
            // This is also true when there are no sections at all, because All returns true for an
            // empty list, so an empty document gets the empty state too.
            if (sections.All(section => section.Blocks.Count == 0))
            {
                pane.Children.Add(new EmptyState
                {
                    Glyph = "\uE8A5",
                    Title = "No text to show",
                    Message = "Prefab could not read text out of this file. It will be created exactly as it is, which is what happened before.",
                    Margin = new Thickness(0, 32, 0, 32),
                });
                return;
            }
            pane.Children.Add(DocumentText(sections));
        }
    }

    // The folder's tag line: one chip per tag ahead of the last child, which stays, and the notes and
    // the "remove all" item that depend on whether there is anything to show. Changes are made to the
    // node as it is in the model now, not as it was when the line was built.
    private Flyout BindTagLine(
        Guid nodeId,
        StructureModel model,
        TemplateNode node,
        FlowPanel chips,
        TextBlock filledIn,
        TextBlock onAMac,
        MenuFlyoutItem removeAll)
    {
        // The node is looked up again on every use so that edits apply to its current state. The
        // node passed in is used only if the model no longer holds one with this id.
        TemplateNode Current() => TemplateTree.Find(nodeId, model.Nodes) ?? node;

        void Render()
        {
            IReadOnlyList<FolderTag> tags = Current().EffectiveTags;
            // Chips are removed from the front until one child is left, so the last child survives
            // every re-render.
            while (chips.Children.Count > 1)
            {
                chips.Children.RemoveAt(0);
            }
            for (int index = 0; index < tags.Count; index++)
            {
                // Inserting at the chip's own index keeps every chip ahead of the child that stays
                // at the end.
                chips.Children.Insert(index, TagChip(tags[index], Recolour, Remove));
            }
            filledIn.Visibility = Show.When(tags.Any(IsFilledIn));
            // The note also shows when the folder has an icon but no tags.
            onAMac.Visibility = Show.When(tags.Count > 0 || Current().FolderIcon is { Length: > 0 });
            removeAll.IsEnabled = tags.Count > 0;
        }

        void Apply(IReadOnlyList<FolderTag> tags)
        {
            Quietly(() =>
            {
                // The change goes through a copy that then replaces the model's node, so the node
                // object held by the model is not changed in place.
                TemplateNode updated = Current().ShallowCopy();
                updated.SetTags(tags);
                model.Replace(updated);
            });
            // The line is re-rendered after the model change so the chips reflect the tags just
            // set.
            Render();
        }

        void Recolour(FolderTag tag, FolderColor colour) =>
            Apply(FolderTagChoices.Recoloured(Current().EffectiveTags, tag, colour));

        void Remove(FolderTag tag) =>
            Apply(FolderTagChoices.Without(Current().EffectiveTags, tag));

        // An empty list clears every tag from the folder.
        removeAll.Click += (_, _) => Apply([]);
        Render();
        return TagMenu(() => Current().EffectiveTags, Apply);
    }

    // Tags offered from every template in the library and this one. Typing a name nobody uses offers
    // to create it, in a colour picked from the swatches; Enter creates it or toggles the tag of that
    // name.
    private Flyout TagMenu(
        Func<IReadOnlyList<FolderTag>> applied,
        Action<IReadOnlyList<FolderTag>> apply)
    {
        TextBox search = new();
        FolderColor newColour = default;
        TextBlock prompt = PanelParts.Text("Type a name to add a tag", PrefabFont.Caption, "PrefabTextTertiaryBrush");
        StackPanel list = new();
        Flyout flyout = new()
        {
            Content = new StackPanel
            {
                Spacing = 6,
                Children = { search, prompt, list },
            },
        };

        // The current template is appended to the library and then deduplicated by id. This way it
        // is offered even when it is not in the library, and counted once when it is. With no
        // library, only this template's tags are offered.
        IReadOnlyList<FolderTag> Offered() =>
            FolderTagChoices.Offered(
                (_library?.Invoke() ?? Array.Empty<Template>())
                    .Append(_model.Template)
                    .DistinctBy(template => template.Id));

        void Create()
        {
            string name = search.Text.Trim();
            if (name.Length == 0)
            {
                return;
            }
            FolderTag tag = new() { Name = name, Color = newColour };
            // A tag that is already applied is not added a second time. The text and colour are
            // still reset below.
            if (!FolderTagChoices.IsApplied(applied(), tag))
            {
                apply([.. applied(), tag]);
            }
            // The chosen colour is reset after each create, so the next new tag starts from the
            // default colour again.
            newColour = default;
            search.Text = string.Empty;
        }

        void ChooseColour(FolderColor colour)
        {
            newColour = colour;
            Render();
        }

        void Render()
        {
            IReadOnlyList<FolderTag> offered = Offered();
            IReadOnlyList<FolderTag> matching = FolderTagChoices.Matching(offered, search.Text);
            bool isNew = FolderTagChoices.IsNewName(offered, search.Text);
            IReadOnlyList<FolderTag> current = applied();
            prompt.Visibility = Show.When(search.Text.Length == 0);
            list.Children.Clear();
            if (isNew)
            {
                list.Children.Add(CreateRow(search.Text.Trim(), newColour, Create));
                list.Children.Add(Swatches(newColour, ChooseColour));
                Rectangle rule = PanelParts.Hairline();
                rule.Margin = new Thickness(6, 4, 6, 4);
                list.Children.Add(rule);
            }
            if (matching.Count == 0 && !isNew)
            {
                TextBlock none = PanelParts.Text("No matching tags", PrefabFont.Caption, "PrefabTextTertiaryBrush");
                none.Margin = new Thickness(8, 6, 8, 6);
                list.Children.Add(none);
            }
            foreach (FolderTag tag in matching)
            {
                bool on = FolderTagChoices.IsApplied(current, tag);
                Grid grid = new() { ColumnSpacing = 8 };
                grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                grid.Children.Add(PanelParts.TagDot(tag.Color, 10));
                TextBlock name = PanelParts.Text(tag.Name, PrefabFont.Callout, "PrefabTextPrimaryBrush");
                Grid.SetColumn(name, 1);
                grid.Children.Add(name);
                if (on)
                {
                    FontIcon check = PanelParts.Glyph("\uE73E", 10, "PrefabAccentBrush", 12);
                    Grid.SetColumn(check, 2);
                    grid.Children.Add(check);
                }
                PanelRowButton row = PanelParts.Row(grid, tag.Name, null, false, 28);
                row.Padding = new Thickness(8, 0, 8, 0);
                row.IsOn = on;
                row.Click += (_, _) =>
                {
                    // The applied tags are read again at click time, not taken from the list
                    // captured when this row was built.
                    apply(FolderTagChoices.Toggled(applied(), tag));
                    Render();
                };
                list.Children.Add(row);
            }
        }

        search.KeyDown += (_, args) =>
        {
            if (args.Key != VirtualKey.Enter)
            {
                return;
            }
            // Marking Enter as handled keeps the key from also reaching other handlers.
            args.Handled = true;
            IReadOnlyList<FolderTag> offered = Offered();
            if (FolderTagChoices.IsNewName(offered, search.Text))
            {
                Create();
            }
            else
            {
                // The typed text is trimmed before matching, as it is when a tag is created. When
                // nothing matches, nothing changes and the text is kept.
                FolderTag? match = offered.FirstOrDefault(tag => FolderTag.SameName(tag.Name, search.Text.Trim()));
                if (match is not null)
                {
                    apply(FolderTagChoices.Toggled(applied(), match));
                    search.Text = string.Empty;
                }
            }
            Render();
        };
        // Closing the menu discards a half-typed name and its chosen colour, so the menu opens
        // clean the next time.
        flyout.Closed += (_, _) =>
        {
            newColour = default;
            search.Text = string.Empty;
            Render();
        };
        // Focus moves to the search box on opening, so the user can type at once.
        flyout.Opened += (_, _) => search.Focus(FocusState.Programmatic);
        Render();
        return flyout;
    }

    // Icons in their sections, two to a row, with "No Icon" on top while nothing is typed. Picking
    // one closes the menu.
    private Flyout IconMenu(string? selected, Action<string?> choose)
    {
        Flyout flyout = new();
        SearchField search = new();
        StackPanel list = new();
        flyout.Content = new StackPanel
        {
            Spacing = 6,
            Children = { search, list },
        };

        void Pick(string? symbol)
        {
            flyout.Hide();
            choose(symbol);
        }

        void Render()
        {
            IReadOnlyList<(string Section, IReadOnlyList<string> Icons)> sections =
                FolderIconChoices.Matching(search.Text.Trim());

            list.Children.Clear();
            // "No Icon" appears only while the search is blank, so it never shows among the
            // filtered results.
            if (search.Text.Trim().Length == 0)
            {
                PanelRowButton none = PanelParts.Row(
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            PanelParts.Glyph("\uE733", 13, "PrefabTextSecondaryBrush", 16),
                            PanelParts.Text("No Icon", PrefabFont.Body, "PrefabTextPrimaryBrush")
                        }
                    },
                    "No Icon",
                    height: 32);

                // Both null and an empty symbol count as having no icon.
                none.IsChosen = selected is null or { Length: 0 };
                none.IsOn = none.IsChosen;
                none.Click += (_, _) => Pick(null);
                list.Children.Add(none);
            }
            foreach ((string section, IReadOnlyList<string> icons) in sections)
            {
                Grid grid = new()
                {
                    ColumnSpacing = 6,
                    RowSpacing = 2
                };
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });

                for (int index = 0; index < icons.Count; index++)
                {
                    // A new row is added for every even index, so icons fill two columns. For
                    // example, index 5 goes to row 2, column 1.
                    if (index % 2 == 0)
                    {
                        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
                    }

                    string symbol = icons[index];
                    string name = FolderIconChoices.DisplayName(symbol);
                    bool current = symbol == selected;
                    PanelRowButton button = PanelParts.Row(
                        PanelParts.Text(
                            name,
                            PrefabFont.Callout,
                            current
                                ? "PrefabTextPrimaryBrush"
                                : "PrefabTextSecondaryBrush"),
                        name,
                        null,
                        true,
                        28);

                    button.IsChosen = current;
                    button.IsOn = current;
                    button.Click += (_, _) => choose(symbol);
                    Grid.SetColumn(button, index % 2);
                    Grid.SetRow(button, index / 2);
                    grid.Children.Add(button);
                }
                list.Children.Add(new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        new SectionHeader { Title = section },
                        grid
                    }
                });
            }
            // With a blank search, this message appears below "No Icon" when no sections come
            // back.
            if (sections.Count == 0)
            {
                list.Children.Add(PanelParts.Text(
                    "No icons match.",
                    PrefabFont.Callout,
                    "PrefabTextSecondaryBrush"));
            }
        }

        search.TextChanged += (_, _) => Render();
        // Clearing the search on close means the menu reopens with the full list.
        flyout.Closed += (_, _) =>
        {
            search.Text = string.Empty;
            Render();
        };
        flyout.Opened += (_, _) => search.FocusSearch();
        Render();
        return flyout;
    }
}
