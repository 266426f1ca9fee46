using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Prefab.App.DesignSystem;
using Prefab.App.Shell;
using Prefab.Core.Assets;
using Prefab.Core.Files;
using Prefab.Core.Models;
using Prefab.Office;
using Prefab.Platform;
using Windows.System;
using TemplateTree = Prefab.Core.Placeholders.TemplateTree;

namespace Prefab.App.Structure;

// The structure panel's file sheet, file refresh, document reader, tag line, tag menu and icon menu.
public sealed partial class StructurePanel
{
    // "Refresh from source" replaces this file with a newer copy from its source. The item stays
    // disabled while the refresh runs, and the outcome is reported when it is done.
    private MenuFlyoutItem RefreshSourceItem(
        StructurePanel panel,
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

            FileRefreshOutcome outcome = await panel
                .RefreshFromSource(model, nodeId, FileWords.Refreshed(FileRefreshOutcome.Updated, FileWords.SourceName(node)));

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

        // Typing filters the list and, for a name nobody uses, offers the Create row and swatches.
        search.TextChanged += (_, _) => Render();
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
                    button.Click += (_, _) => Pick(symbol);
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

    // A file: its content or its document on one tab and what it is on the other, then its actions.
    // A file that is only copied has the Info tab alone.
    private void ShowFile(StructureModel model, TemplateNode node, NodeDetailKind kind)
    {
        var sections = Present(NodeHeader(model, node));
        var type = FileTypeRegistry.ForFileName(node.Name);
        var info = FileInfo(model, node, type);
        if (kind == NodeDetailKind.BinaryFile)
        {
            sections.Children.Add(info);
        }
        else
        {
            var first = kind == NodeDetailKind.EditableFile ? TextSheet(model, node) : DocumentPane(model, node, type);
            var tabs = new PrefabTabBar { Margin = new Thickness(0, 12, 0, 0) };
            tabs.Items.Add(new PrefabTab { Text = kind == NodeDetailKind.EditableFile ? "Content" : "Document" });
            tabs.Items.Add(new PrefabTab { Text = "Info" });
            void Choose()
            {
                first.Visibility = Show.When(_fileTab == 0);
                info.Visibility = Show.When(_fileTab == 1);
            }
            tabs.SelectionChanged += (_, _) =>
            {
                _fileTab = Math.Max(0, tabs.SelectedIndex);
                Choose();
            };
            tabs.SelectedIndex = _fileTab;
            Choose();
            sections.Children.Add(tabs);
            sections.Children.Add(first);
            sections.Children.Add(info);
        }
        AddActions(sections, model, node);
    }

    // A text file's content, typed here and saved on Save (Ctrl+S). The text being typed survives a
    // redraw of its own file while the file's content is unchanged, and text left unsaved comes back
    // when Cancel returns to the file.
    private StackPanel TextSheet(StructureModel model, TemplateNode node)
    {
        Guid id = node.Id;
        string current = node.FileContent ?? string.Empty;
        string newline = FileText.NewlineOf(current);
        string shown = _editing is (var editing, var was, var filled, var read) && editing == id
            ? FileText.Kept(FileText.Read(read(), was), filled, current)
            : _unsaved is (var held, var text) && held == id ? text
            : current;
        TextBox box = PaneFields.With(new TextBox
        {
            AcceptsReturn = true,
            Text = shown,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 240,
            IsSpellCheckEnabled = false,
        }, PrefabFont.Mono);
        AutomationProperties.SetName(box, "Content");
        _editing = (id, newline, current, () => box.Text);

        TextBlock counts = PanelParts.Text(string.Empty, PrefabFont.Caption, "PrefabTextTertiaryBrush");
        PrefabButton save = PanelParts.Button("Save", "\uE74E", PrefabButtonRole.Secondary, PrefabButtonSize.Small, "Save (Ctrl+S)");

        string Typed() => FileText.Read(box.Text, newline);

        void Count()
        {
            string typed = Typed();
            counts.Text = FileText.Lines(typed) + " · " + FileText.Characters(typed);
            save.IsEnabled = typed != (TemplateTree.Find(id, model.Nodes)?.FileContent ?? string.Empty);
        }

        void Keep()
        {
            EndsTheEcho(() => SaveText(model, id, Typed()));
            // The file now holds what the box holds.
            _editing = (id, newline, Typed(), () => box.Text);
            if (_unsaved is (var held, _) && held == id) _unsaved = null;
            Count();
        }

        box.WhenTyped(Count);
        save.Click += (_, _) => Keep();
        KeyboardAccelerator saving = new() { Key = VirtualKey.S, Modifiers = VirtualKeyModifiers.Control };
        saving.Invoked += (_, args) =>
        {
            args.Handled = true;
            Keep();
        };
        box.KeyboardAccelerators.Add(saving);
        Count();

        Grid foot = new() { ColumnSpacing = 8 };
        foot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        foot.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        foot.Children.Add(counts);
        Grid.SetColumn(save, 1);
        foot.Children.Add(save);
        return new StackPanel { Spacing = 8, Margin = new Thickness(0, 12, 0, 0), Children = { box, foot } };
    }

    // An Office file's document: a summary of its placeholders and a reading of the document itself.
    // With nothing attached there's nothing to read, and the pane offers to attach a file instead.
    private StackPanel DocumentPane(StructureModel model, TemplateNode node, FileTypeDefinition type)
    {
        StackPanel pane = new() { Spacing = 20, Margin = new Thickness(0, 12, 0, 0) };
        string office = FileWords.OfficeApp(type);
        string? path = node.FileAssetId is { Length: > 0 } assetId ? _assets?.PathFor(assetId) : null;
        // An asset id whose file is missing on disk is treated the same as no asset.
        if (path is null || !File.Exists(path))
        {
            PrefabButton attach = PanelParts.Button("Attach File…", "\uE723", PrefabButtonRole.Secondary, PrefabButtonSize.Regular);
            Guid nodeId = node.Id;
            attach.Click += async (_, _) => await ChooseAndAttach(model, nodeId);
            pane.Children.Add(new EmptyState
            {
                Glyph = "\uE8A5",
                Title = "No document yet",
                Message = $"This entry creates {node.Name}, but there is no {office} document behind it, so it would be created empty. Attach one and its placeholders are filled in every time the template is created.",
                Actions = attach,
                Margin = new Thickness(0, 32, 0, 32),
            });
            return pane;
        }

        Card summary = new();
        StackPanel reading = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 24, 0, 24),
            Children =
            {
                new ProgressRing { IsActive = true, Width = 16, Height = 16 },
                PanelParts.Text("Reading the document…", PrefabFont.Callout, "PrefabTextSecondaryBrush"),
            },
        };
        PrefabButton replace = PanelParts.Button("Replace File…", "\uE723", PrefabButtonRole.Secondary, PrefabButtonSize.Small,
            "Swap in a different file for this template entry");
        pane.Children.Add(summary);
        pane.Children.Add(replace);
        pane.Children.Add(reading);
        // Filled before the document is read, so the summary shows while it is being read.
        FillPlaceholderSummary(summary, model, node, office, null);
        _ = ShowDocument(pane, reading, summary, replace, model, node, path, office, NodeDetail.DefinedKeys(model.Template, _globals));
        return pane;
    }

    // A File entry's whole story: what kind of file it is, what it contains and where the file came
    // from, with the actions that refresh, open or replace it.
    private StackPanel FileInfo(StructureModel model, TemplateNode node, FileTypeDefinition type)
    {
        var panel = new StackPanel();
        var nodeId = node.Id;
        panel.Children.Add(PanelParts.Header("File"));

        var details = new StackPanel { Spacing = 8 };
        details.Children.Add(PanelParts.LabelledRow("Kind", 64, KindBadge(type.Category)));

        // Contents: the size of the bundled copy when there is one on disk.
        var empty = node.WillDeployEmpty;
        var size = node.FileAssetId is { Length: > 0 } assetId && _assets?.PathFor(assetId) is { } path && File.Exists(path)
            ? (long?)new FileInfo(path).Length : null;
        details.Children.Add(PanelParts.LabelledRow("Contents", 64, new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children =
            {
                PanelParts.Glyph(empty ? "\uE7BA" : "\uE7C3", 13, empty ? "PrefabWarningBrush" : "PrefabTextSecondaryBrush", 16),
                PanelParts.Text(FileWords.Contents(node, size), PrefabFont.Callout,
                    empty ? "PrefabWarningBrush" : "PrefabTextSecondaryBrush"),
            },
        }));

        var refreshable = FileWords.CanRefresh(node);
        if (FileWords.WasImported(node) && !refreshable)
        {
            details.Children.Add(PanelParts.LabelledRow("From", 64,
                PanelParts.Text("Not reachable from this PC", PrefabFont.Callout, "PrefabTextSecondaryBrush")));
            details.Children.Add(SourcePath(node));
        }
        if (refreshable)
        {
            // The file's own name rather than the generic word "Source": context the user already has.
            var open = PanelParts.Button(FileWords.SourceName(node) ?? string.Empty, "", PrefabButtonRole.Link, PrefabButtonSize.Regular,
                "Show in Explorer");
            open.Click += (_, _) => new WindowsShell().RevealInExplorer(node.FileSourcePath!);
            details.Children.Add(PanelParts.LabelledRow("From", 64, open));
            details.Children.Add(SourcePath(node));
        }
        panel.Children.Add(details);

        // Where the last refresh landed, next to the control that caused it. Kept per node, because this
        // panel is reused across selections.
        var status = PanelParts.Text(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush", wraps: true);
        // A status kept for another entry is dropped, so a message about one file never appears
        // under a different one when the panel is rebuilt for the new selection.
        if (_fileStatus is { } held && held.NodeId != nodeId) _fileStatus = null;
        status.Text = _fileStatus?.Text ?? string.Empty;
        status.Visibility = Show.When(status.Text.Length > 0);

        var actions = new StackPanel { Spacing = 8, Margin = new Thickness(0, 12, 0, 0) };
        if (refreshable)
        {
            var pull = PanelParts.Button("Update from Source", "\uE72C", PrefabButtonRole.Secondary, PrefabButtonSize.Regular,
                "Re-read this file from where it was imported");
            pull.Click += async (_, _) =>
            {
                // Disabled for the whole refresh so a second click can't start a second refresh
                // before the first finishes; the finally block turns it back on even when an error
                // is thrown.
                pull.IsEnabled = false;
                try
                {
                    var updated = $"Updated from {FileWords.SourceName(node)}.";
                    var outcome = await RefreshFromSource(model, nodeId, updated);
                    // Only say what actually happened.
                    var (message, colour) = outcome switch
                    {
                        FileRefreshOutcome.Updated => (updated, "PrefabTextSecondaryBrush"),
                        FileRefreshOutcome.Unchanged => ($"The source or template file is unchanged.", "PrefabTextSecondaryBrush"),
                        FileRefreshOutcome.NoSource => ("Nothing to update from.", "PrefabTextSecondaryBrush"),
                        _ => ("The source or template file can no longer be reached. Attach a new file or " +
                              "open a copy to edit instead.", "PrefabWarningBrush"),
                    };
                    // Recorded together with the node id, so the message can come back when this
                    // same entry's panel is rebuilt and nowhere else.
                    _fileStatus = (nodeId, message);
                    status.Text = message;
                    Themed.Bind(status, TextBlock.ForegroundProperty, colour);
                    status.Visibility = Show.When(message.Length > 0);
                }
                finally { pull.IsEnabled = true; }
            };
            actions.Children.Add(pull);
        }
        actions.Children.Add(status);

        var opened = PanelParts.Text(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush", wraps: true);
        opened.Visibility = Visibility.Collapsed;
        var openIn = OpenIn(model, node, refreshes: false, said: message =>
        {
            opened.Text = message ?? string.Empty;
            opened.Visibility = Visibility.Visible;
        });
        if (openIn is not null)
        {
            actions.Children.Add(openIn);
            actions.Children.Add(opened);
        }
        var replace = PanelParts.Button(node.HasFileAsset ? "Replace File…" : "Attach File…", "\uE723",
            PrefabButtonRole.Secondary, PrefabButtonSize.Regular,
            node.HasFileAsset
                ? "Swap in a different file for this template entry"
                : "Pick the file this entry should create - without one it's created empty");
        replace.Click += async (_, _) => await ChooseAndAttach(model, nodeId);
        actions.Children.Add(replace);
        panel.Children.Add(actions);

        panel.Children.Add(new Card
        {
            Margin = new Thickness(0, 16, 0, 0),
            Content = new StackPanel
            {
                Spacing = 4,
                Children =
                {
                    PanelParts.Text(FileWords.Headline(node, type), PrefabFont.BodyStrong, "PrefabTextPrimaryBrush"),
                    PanelParts.Text(FileWords.Summary(node, type), PrefabFont.Callout, "PrefabTextSecondaryBrush", wraps: true),
                },
            },
        });

        // Said only when it's actually true: file names are always fillable.
        if (!type.IsEditable && !FileWords.ResolvesPlaceholders(node))
        {
            var tip = PanelParts.Tip(InlineTipKind.Info,
                "Placeholders can't be used inside this kind of file. Placeholders in its name still work.");
            tip.Margin = new Thickness(0, 8, 0, 0);
            panel.Children.Add(tip);
        }
        return panel;
    }

    // The absolute path a node was imported from, right under the friendly name, selectable and
    // trimmed to two lines.
    private static TextBlock SourcePath(TemplateNode node)
    {
        var path = PanelParts.Text(node.FileSourcePath ?? string.Empty, PrefabFont.Caption, "PrefabTextTertiaryBrush", wraps: true);
        path.MaxLines = 2;
        path.TextTrimming = TextTrimming.CharacterEllipsis;
        path.IsTextSelectionEnabled = true;
        // The left margin of 72 lines the path up under the value column, past the 64-wide label
        // and its gap; the negative top margin pulls it close to the name above.
        path.Margin = new Thickness(72, -4, 0, 0);
        return path;
    }

    // What kind of file this is, as a glyph and the word for its group - word plus colour plus glyph,
    // so the badge still reads without the colour. Each kind has one colour for light mode and one for
    // dark mode, painted through PanelParts.Colour.
    private static Border KindBadge(FileTypeCategory category)
    {
        var (glyph, normal, dark) = category switch
        {
            FileTypeCategory.Document => ("\uE943", Windows.UI.Color.FromArgb(255, 0, 122, 255), Windows.UI.Color.FromArgb(255, 10, 132, 255)),
            FileTypeCategory.Data => ("\uE768", Windows.UI.Color.FromArgb(255, 255, 59, 48), Windows.UI.Color.FromArgb(255, 255, 69, 58)),
            _ => ("\uE7C3", Windows.UI.Color.FromArgb(255, 142, 142, 147), Windows.UI.Color.FromArgb(255, 142, 142, 147)),
        };
        var icon = new FontIcon { Glyph = glyph, FontSize = PrefabFont.Badge.Size, VerticalAlignment = VerticalAlignment.Center };
        var word = new TextBlock { Text = FileWords.CategoryName(category), VerticalAlignment = VerticalAlignment.Center }
            .With(PrefabFont.Badge);
        // Decorative next to the word: one announcement, not a glyph name then the word.
        AutomationProperties.SetAccessibilityView(icon, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        PanelParts.Colour(icon, IconElement.ForegroundProperty, normal, dark, 1);
        PanelParts.Colour(word, TextBlock.ForegroundProperty, normal, dark, 1);
        var badge = new Border
        {
            Height = 18,
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(6, 0, 6, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                Children = { icon, word },
            },
        };
        // The background uses the same hue at 0.14 opacity, so word and glyph at full strength
        // stay readable on their own tint.
        PanelParts.Colour(badge, Border.BackgroundProperty, normal, dark, 0.14);
        return badge;
    }

    // Brings a File entry up to date from where it was imported: the bundled copy through the asset
    // store when there is one, otherwise the text content read straight from the source file. The
    // updated note is kept for the entry before the model is replaced, so the sheet that replacement
    // draws shows it.
    private async Task<FileRefreshOutcome> RefreshFromSource(StructureModel model, Guid nodeId, string updated)
    {
        var node = TemplateTree.Find(nodeId, model.Nodes);
        // A node that has gone from the model, can't be refreshed, or has no source path all
        // report NoSource rather than failing.
        if (node is null || !FileWords.CanRefresh(node) || node.FileSourcePath is not { } source)
            return FileRefreshOutcome.NoSource;

        try
        {
            if (node.HasFileAsset)
            {
                if (_assets is not FileAssetStore store) return FileRefreshOutcome.Unavailable;
                var stored = await store.RefreshFromSourceAsync(node);
                if (stored is not { } fresh) return FileRefreshOutcome.Unavailable;
                // Unchanged bytes are no event: recording a difference the user never made would clutter
                // their edits.
                if (fresh.Id == node.FileAssetId) return FileRefreshOutcome.Unchanged;
                var copy = node.ShallowCopy();
                copy.FileAssetId = fresh.Id;
                // The size is clamped to int.MaxValue, so a source larger than about 2 GB shows as
                // int.MaxValue rather than wrapping to a negative number.
                copy.FileAssetSize = (int)Math.Min(fresh.Size, int.MaxValue);
                _fileStatus = (nodeId, updated);
                model.Replace(copy);
                return FileRefreshOutcome.Updated;
            }

            // Without a bundled asset, the refresh reads the source as text and compares it with
            // FileContent, where null counts as empty; an empty source therefore reports Unchanged
            // against a node with no content.
            if (!File.Exists(source)) return FileRefreshOutcome.Unavailable;
            var text = await File.ReadAllTextAsync(source);
            if (text == (node.FileContent ?? string.Empty)) return FileRefreshOutcome.Unchanged;
            var refreshed = node.ShallowCopy();
            refreshed.FileContent = text;
            // Cleared before the model is replaced, so an unsaved edit held by the panel can't be
            // written back over the text that was just refreshed.
            _unsaved = null;
            _fileStatus = (nodeId, updated);
            model.Replace(refreshed);
            return FileRefreshOutcome.Updated;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return FileRefreshOutcome.Unavailable;
        }
    }

    // Picks a file and attaches it to the entry: its bytes go to the asset store, and the entry
    // remembers where it came from.
    private async Task ChooseAndAttach(StructureModel model, Guid nodeId)
    {
        if (TemplateTree.Find(nodeId, model.Nodes) is not { NodeType: NodeType.File } || _assets is not { } assets) return;
        var path = await PickAnyFileAsync();
        if (path is null) return;
        try
        {
            var stored = await assets.StoreAsync(path);
            // Looked up again by id, because the model may have changed while the file was copied.
            if (TemplateTree.Find(nodeId, model.Nodes) is not { } node) return;
            var attached = node.ShallowCopy();
            attached.FileAssetId = stored.Id;
            attached.FileAssetSize = (int)Math.Min(stored.Size, int.MaxValue);
            attached.FileContent = null;
            attached.FileSourcePath = path;
            model.Replace(attached);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or AssetTooLargeException)
        {
            await MessageAsync("Could not attach the file", ex.Message);
        }
    }

    // The Open surface: when the imported original is on disk, an "Open in…" button whose flyout offers
    // Open, Open With and Show in Explorer for it, and with refreshes the way to bring changes back;
    // otherwise, when a document is bundled, a button that opens an editable copy. With neither there is
    // nothing to open - null. said is how launch failures are reported.
    private PrefabButton? OpenIn(StructureModel model, TemplateNode node, bool refreshes, Action<string?> said)
    {
        // The original is offered only when the node can refresh and its source file exists right
        // now; otherwise the panel falls back to opening a bundled copy, or to nothing.
        if (FileWords.CanRefresh(node) && node.FileSourcePath is { } original && File.Exists(original))
        {
            var open = new MenuFlyoutItem { Text = "Open" };
            var openWith = new MenuFlyoutItem { Text = "Open With…" };
            var reveal = new MenuFlyoutItem { Text = "Show in Explorer" };
            open.Click += (_, _) => Launch(original, null, said);
            // The Windows dialog for choosing a program, pointed at the file (rundll32 is how Explorer
            // does "Open with").
            openWith.Click += (_, _) => Launch("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {original}", said);
            reveal.Click += (_, _) => new WindowsShell().RevealInExplorer(original);
            var button = PanelParts.Button("Open in…", "\uE8A7", PrefabButtonRole.Secondary, PrefabButtonSize.Regular,
                "Open the original file. Use Update from Source afterwards to bring changes in.");
            var menu = new MenuFlyout { Items = { open, openWith } };
            if (refreshes) menu.Items.Add(RefreshSourceItem(this, model, node.Id, node, said));
            menu.Items.Add(new MenuFlyoutSeparator());
            menu.Items.Add(reveal);
            button.Flyout = menu;
            return button;
        }
        if (!node.HasFileAsset) return null;
        var copy = PanelParts.Button("Open a Copy…", "\uEDE1", PrefabButtonRole.Secondary, PrefabButtonSize.Regular,
            "Prefab has no original to open for this file, so this saves a copy you can edit");
        copy.Click += async (_, _) => await OpenFileAsync(node, said);
        return copy;
    }

    // Opens target through Explorer's own association (UseShellExecute). With arguments it runs a
    // program with them instead - rundll32's "Open with" dialog is the caller. Launch failures are
    // expected (no association, a vanished target) and reported as a message rather than swallowed.
    private static void Launch(string target, string? arguments, Action<string> say)
    {
        // UseShellExecute makes Windows pick the program by file association; without it, opening
        // a document path would fail because a document is not an executable.
        try { Process.Start(new ProcessStartInfo(target) { Arguments = arguments ?? string.Empty, UseShellExecute = true }); }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        { say($"Could not open it: {ex.Message}"); }
    }
}
