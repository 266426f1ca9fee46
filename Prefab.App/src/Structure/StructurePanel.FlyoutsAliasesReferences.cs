using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Prefab.App.DesignSystem;
using Prefab.Core.Deploy;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Platform;

namespace Prefab.App.Structure
{
    public sealed partial class StructurePanel : UserControl
    {
        // ---- The other columns' flyouts --------------------------------------------------

#if OLDER_PICKERS
        // Older twins of TagMenu and IconMenu (StructurePanelFiles.cs), which the panel uses. They
        // call TagPickerFields, KnownTags and FolderTagChoices.Merged, which exist in no file here,
        // so they stay out of the build (README).
        /// <summary>
        /// Searching for a tag, the tags that match what is written, and a short path to making one
        /// in a chosen colour.
        /// </summary>
        Microsoft.UI.Xaml.Controls.Flyout TagPicker(Func<IReadOnlyList<FolderTag>> applied, Action<IReadOnlyList<FolderTag>> apply)
        {
            var search = PaneFields.With(new TextBox { Style = PaneFields.BareTextBoxStyle, PlaceholderText = "Add a tag…", VerticalAlignment = VerticalAlignment.Center }, PrefabFont.Callout);
            AutomationProperties.SetName(search, "Add a tag");

            var head = new Grid { ColumnSpacing = 6, Padding = new Thickness(12, 10, 12, 10) };
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            head.Children.Add(PanelParts.Glyph("\uE8EC", 11, "PrefabTextTertiaryBrush", 13));

            var prompt = PanelParts.Text(search.PlaceholderText, PrefabFont.Callout, "PrefabTextPlaceholderBrush", false);
            // The prompt sits in the same cell as the box, under it, so it must not take the
            // clicks meant for the field.
            prompt.IsHitTestVisible = false;
            Grid.SetColumn(prompt, 1);
            head.Children.Add(prompt);

            Grid.SetColumn(search, 1);
            head.Children.Add(search);

            var list = new StackPanel { Padding = new Thickness(4) };
            var newColour = FolderColor.None;

            // Typed characters search the tags below, and the prompt steps aside once there is text.
            PaneFields.WhenTyped(search, () =>
            {
                // The prompt is hidden rather than removed so it comes back as soon as the text is
                // cleared.
                prompt.Visibility = search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
                Fill(search.Text);
            });

            search.KeyDown += (_, e) =>
            {
                if (e.Key != Windows.System.VirtualKey.Enter) return;
                // Enter acts on the first row, which is the top matching tag when there is one,
                // otherwise the create row.
                var pill = list.Children.OfType<PanelRowButton>().FirstOrDefault();
                if (pill is not null) { pill.InvokeClick(); e.Handled = true; }
            };

            var content = new StackPanel
            {
                Width = 260,
                Children = { head, PanelParts.Hairline() },
            };

            var rows = new ScrollViewer
            {
                Content = list, Height = 220, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollMode = ScrollMode.Disabled, IsTabStop = false,
            };
            content.Children.Add(rows);

            var flyout = new Microsoft.UI.Xaml.Controls.Flyout
            {
                Content = content,
                Placement = FlyoutPlacementMode.Bottom,
                FlyoutPresenterStyle = FlushFlyoutStyle(),
            };

            // The caret to the field, and the pills laid once it is open.
            flyout.Opening += (_, _) => PaneFields.FocusOnOpen(search, null);
            // The rows are laid when the flyout opens, not when it is built, so they reflect the
            // tags applied and known at that moment.
            flyout.Opened += (_, _) => Fill(search.Text);
            return flyout;

            void Fill(string typed)
            {
                list.Children.Clear();
                var current = applied();
                // A null text counts as empty, and surrounding spaces are trimmed so " work "
                // finds and creates "work".
                var name = (typed ?? "").Trim();
                var known = KnownTags();

                foreach (var tag in TagPickerFields.Filter(FolderTagChoices.Merged(known), name))
                {
                    var label = TagPickerFields.Named(tag);

                    var face = new Grid { ColumnSpacing = 8 };
                    face.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    face.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    face.Children.Add(PanelParts.TagDot(tag.Colour, 10));

                    var text = PanelParts.Text(label, PrefabFont.Callout, "PrefabTextPrimaryBrush", false);
                    Grid.SetColumn(text, 1);
                    face.Children.Add(text);

                    // The loop variable is copied so each row's handler toggles its own tag rather
                    // than whatever the closure last saw.
                    var picked = tag;
                    var row = PanelParts.Row(face, label, null, current.Contains(tag), 30);
                    row.Click += (_, _) =>
                    {
                        // Reads the applied tags afresh on click, not the snapshot taken when the
                        // list was filled, so several toggles in one opening build on each other.
                        var now = applied();
                        // Clicking a tag already applied removes every equal entry; clicking one
                        // not applied appends it at the end.
                        apply(now.Contains(picked) ? now.Where(t => t != picked).ToArray() : now.Concat(new[] { picked }).ToArray());
                        // Refilling redraws every row so the ticked state follows the new set of
                        // applied tags.
                        Fill(search.Text);
                    };
                    list.Children.Add(row);
                }

                // The create row appears only when something is typed and no known tag has that
                // exact name, compared without regard to case, so "Work" and "work" never become
                // two tags.
                if (name.Length > 0 && !known.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    list.Children.Add(CreateRow(name, newColour, () =>
                    {
                        // The new tag takes the colour chosen at the moment of the click, which
                        // the swatches below may have changed since the row was drawn.
                        apply(applied().Concat(new[] { new FolderTag { Name = name, Colour = newColour } }).ToArray());
                        flyout.Hide();
                    }));

                    list.Children.Add(Swatches(newColour, colour =>
                    {
                        // The chosen colour lives for as long as the flyout object does, so it is
                        // still set the next time the picker is opened.
                        newColour = colour;
                        // Refilling redraws the create row's dot and the ringed swatch in the new
                        // colour.
                        Fill(search.Text);
                    }));
                }

                // Reached only when no tag matches and nothing new can be made: either the box is
                // empty with no tags to list, or the typed name matches a known tag that the
                // filter does not return.
                if (list.Children.Count == 0)
                {
                    var none = PanelParts.Text("No tag by that name", PrefabFont.Callout, "PrefabTextSecondaryBrush", false);
                    none.Padding = new Thickness(8, 10, 8, 10);
                    list.Children.Add(none);
                }
            }
        }

#endif

        /// <summary>The presenter flush against the flyout's own edge.</summary>
        static Style FlushFlyoutStyle()
        {
            // Padding and min width are zeroed so the panel's own 260 or 320 width sets the
            // flyout's size, and the presenter's scrolling is turned off because each picker
            // scrolls its own list.
            var style = new Style(typeof(FlyoutPresenter));
            style.Setters.Add(new Setter(Microsoft.UI.Xaml.Controls.Control.PaddingProperty, new Thickness(0)));
            style.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 0d));
            style.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, 400d));
            style.Setters.Add(new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled));
            style.Setters.Add(new Setter(ScrollViewer.VerticalScrollModeProperty, ScrollMode.Disabled));
            return style;
        }

        // ---- Rows and rules --------------------------------------------------------------

        /// <summary>
        /// The row that makes a new tag - its colour dot and the name built up in the box,
        /// "Create “name”".
        /// </summary>
        static PanelRowButton CreateRow(string name, FolderColor colour, Action create)
        {
            var content = new Grid { ColumnSpacing = 8 };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            content.Children.Add(PanelParts.TagDot(colour, 10));

            var text = PanelParts.Text("Create “" + name + "”", PrefabFont.CalloutStrong, "PrefabTextPrimaryBrush", false);
            Grid.SetColumn(text, 1);
            content.Children.Add(text);

            var add = PanelParts.Glyph("\uE751", 9, "PrefabTextTertiaryBrush", 12);
            Grid.SetColumn(add, 2);
            content.Children.Add(add);

            var row = PanelParts.Row(content, "Create " + name, null, false, 30);
            row.Padding = new Thickness(8, 0, 8, 0);
            row.Click += (_, _) => create();
            return row;
        }

        /// <summary>
        /// The chip colours in a line, none first, with the chosen one ringed.
        /// </summary>
        static StackPanel Swatches(FolderColor chosen, Action<FolderColor> choose)
        {
            var line = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            // None comes first, ahead of the ordered chip colours, so a tag can be created with no
            // colour.
            foreach (var colour in new[] { FolderColor.None }.Concat(FolderTagChoices.ColourOrder))
            {
                var dot = PanelParts.TagDot(colour, 14);

                var mark = new Border
                {
                    Width = 20, Height = 20, CornerRadius = new CornerRadius(10),
                    BorderThickness = new Thickness(colour == chosen ? 1.5 : 0),
                    Child = dot,
                };
                dot.HorizontalAlignment = HorizontalAlignment.Center;

                Themed.Bind(mark, Border.BorderBrushProperty, "PrefabTextPrimaryBrush");
                var swatch = new ChipButton { Width = 20, Height = 20, Content = mark };

                var named = colour == FolderColor.None ? "No colour" : FolderTagChoices.ColourName(colour);
                AutomationProperties.SetName(swatch, named);
                // The selection is also given to assistive technology, since the ring alone is
                // only visual.
                AutomationProperties.SetItemStatus(swatch, colour == chosen ? "Selected" : "");
                ToolTipService.SetToolTip(swatch, named);
                swatch.Click += (_, _) => choose(colour);
                line.Children.Add(swatch);
            }

            return new StackPanel
            {
                Spacing = 4,
                Margin = new Thickness(8, 4, 8, 4),
                Children = { line, PanelParts.Text("Finder adopts this colour for the new tag", PrefabFont.Caption, "PrefabTextTertiaryBrush", false) },
            };
        }

        // ---- The folder's icon -----------------------------------------------------------

        Grid IconRow(StructureModel model, Func<TemplateNode> current)
        {
            var node = current();
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            row.Children.Add(PanelParts.Glyph("\uE8B7", 16, "PrefabDomainFolderBrush", 20));

            var icon = node.FolderIcon;
            var name = PanelParts.Text(icon is { Length: > 0 } ? FolderIconChoices.DisplayName(icon) : "None", PrefabFont.Callout, "PrefabTextSecondaryBrush", false);
            Grid.SetColumn(name, 1);
            row.Children.Add(name);

            var choose = PanelParts.Button("Choose…", "", PrefabButtonRole.Secondary, PrefabButtonSize.Small, null);
            AutomationProperties.SetName(choose, "Choose Icon");
            // The icon selected when the row was built marks the current one in the list.
            choose.Flyout = IconMenu(node.FolderIcon, chosen =>
            {
                // The node is read again at the time of choosing and copied before changing, so
                // the model receives a new node and the shown one is not edited in place.
                var changed = current().ShallowCopy();
                changed.FolderIcon = chosen;
                model.Replace(changed);
            });
            Grid.SetColumn(choose, 2);
            row.Children.Add(choose);

            return PanelParts.LabelledRow("Icon", 52, row, true);
        }

#if OLDER_PICKERS
        static Microsoft.UI.Xaml.Controls.Flyout IconPicker(string selected, Action<string> choose)
        {
            var search = new SearchField { PlaceholderText = "Search icons", Margin = new Thickness(12) };
            AutomationProperties.SetName(search, "Search icons");

            var list = new StackPanel { Spacing = 12, Padding = new Thickness(12) };
            var flyout = new Microsoft.UI.Xaml.Controls.Flyout { Placement = FlyoutPlacementMode.Bottom, FlyoutPresenterStyle = FlushFlyoutStyle() };

            search.TextChanged += (_, text) => Fill(text);

            var content = new StackPanel { Width = 320, Children = { search, PanelParts.Hairline() } };
            var rows = new ScrollViewer
            {
                Content = list, Height = 320, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollMode = ScrollMode.Disabled, IsTabStop = false,
            };
            content.Children.Add(rows);
            flyout.Content = content;

            // The list is filled on Opening so it is ready when the flyout appears; focus waits
            // for Opened, when the field can take it.
            flyout.Opening += (_, _) => Fill("");
            flyout.Opened += (_, _) => search.Focus(FocusState.Programmatic);
            return flyout;

            void Fill(string typed)
            {
                list.Children.Clear();
                foreach (var icon in FolderIconChoices.Matching(typed ?? ""))
                {
                    var named = FolderIconChoices.DisplayName(icon);

                    var face = new Grid();
                    face.Children.Add(PanelParts.Text(named, PrefabFont.Callout, "PrefabTextPrimaryBrush", false));

                    var picked = icon;
                    // Only the icon equal to the one passed in when the picker was made is marked;
                    // choices since then are not reflected until the row is rebuilt.
                    var row = PanelParts.Row(face, named, null, icon == selected, 30);
                    row.Click += (_, _) =>
                    {
                        choose(picked);
                        // Choosing an icon closes the picker at once, unlike the tag picker, which
                        // stays open for more toggles.
                        flyout.Hide();
                    };
                    list.Children.Add(row);
                }
            }
        }

#endif

        // ---- The alias: what it opens, on screen -----------------------------------------

        /// <summary>
        /// What the alias opens - a folder or a file - whether it can be reached, and what happens
        /// to it on deploy.
        /// </summary>
        void ShowAlias(StructureModel model, TemplateNode node)
        {
            var fields = Present(NodeHeader(model, node));
            // An alias counts as reachable when its target exists on this machine as either a
            // directory or a file.
            var state = AliasWords.State(node, path => Directory.Exists(path) || File.Exists(path));
            // Only the node's id is kept for the menu handlers, so a pick is applied to whatever
            // node has that id when it arrives.
            var chosen = node.Id;

            fields.Children.Add(PanelParts.Header("Opens", null));

            var target = new StackPanel { Spacing = 8 };

            var path = node.AliasTargetPath;
            if (path is { Length: > 0 })
            {
                var reachable = state == AliasState.Reachable;
                var row = new Grid { ColumnSpacing = 8 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Reachable is said by the glyph and by its tone together, never by either one alone.
                var mark = PanelParts.Glyph(reachable ? "\uEC61" : "\uE7BA", 13, reachable ? "PrefabReachableBrush" : "PrefabWarningBrush", 16);
                mark.VerticalAlignment = VerticalAlignment.Top;
                mark.Margin = new Thickness(0, 1, 0, 0);
                AutomationProperties.SetAccessibilityView(mark, AccessibilityView.Content);
                AutomationProperties.SetName(mark, reachable ? "Reachable" : "Not reachable");
                row.Children.Add(mark);

                // A target chosen on a Mac is shown exactly as stored; any other is passed through
                // AliasWords.Shown first.
                var text = PanelParts.Text(state == AliasState.ChosenOnAMac ? path : AliasWords.Shown(path, null), PrefabFont.Mono, "PrefabTextPrimaryBrush", true);
                text.MaxLines = 2;
                text.TextTrimming = TextTrimming.CharacterEllipsis;
                text.IsTextSelectionEnabled = true;
                Grid.SetColumn(text, 1);
                row.Children.Add(text);

                target.Children.Add(row);
            }

            if (AliasWords.Warning(state) is { } hint)
            {
                target.Children.Add(PanelParts.Tip(InlineTipKind.Warning, hint));
            }

            var button = PanelParts.Button(AliasWords.ChooseLabel(state), "", PrefabButtonRole.Secondary, PrefabButtonSize.Small, null);
            // The accessible name says "Choose" only when there is no target yet, and "Change"
            // otherwise.
            AutomationProperties.SetName(button, state == AliasState.NothingChosen ? "Choose what the alias opens" : "Change what the alias opens");

            var folder = new MenuFlyoutItem { Text = "A Folder…" };
            var file = new MenuFlyoutItem { Text = "A File…" };

            // The picker's result is awaited before the node is looked up, so a cancelled pick
            // reaches ChooseTarget as null and changes nothing.
            folder.Click += async (_, _) => ChooseTarget(model, chosen, await PickFolderAsync());
            file.Click += async (_, _) => ChooseTarget(model, chosen, await PickAnyFileAsync());

            button.Flyout = new MenuFlyout { Items = { folder, file } };

            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { button } };

            // Reveal is offered only when the target exists, so Explorer is never asked to show a
            // missing path.
            if (state == AliasState.Reachable)
            {
                var opened = node.AliasTargetPath;
                if (opened is not null)
                {
                    var reveal = PanelParts.Button("Show in Explorer", "", PrefabButtonRole.Secondary, PrefabButtonSize.Small, null);
                    reveal.Click += (_, _) => new WindowsShell(null).RevealInExplorer(opened);
                    actions.Children.Add(reveal);
                }
            }

            target.Children.Add(actions);
            fields.Children.Add(target);

            fields.Children.Add(PanelParts.Header("On deploy", null));
            fields.Children.Add(PanelParts.Text("A shortcut with this name, opening what is chosen above. The name can use placeholders - {{client}} Shared, say. A shortcut already there is left alone.", PrefabFont.Callout, "PrefabTextSecondaryBrush", true));

            AddActions(fields, model, node);
        }

        static void ChooseTarget(StructureModel model, Guid nodeId, string path)
        {
            // A null path means the picker was dismissed; the node is left as it is.
            if (path is null) return;
            // If the node has been removed while the picker was open, the choice is dropped.
            if (TemplateTree.Find(nodeId, model.Nodes) is not { } node) return;
            var copy = node.ShallowCopy();
            AliasItems.ChooseAliasTarget(copy, path);
            model.Replace(copy);
        }

        // ---- Template reference: the template it builds ---------------------------------

        void ShowReference(StructureModel model, TemplateNode node)
        {
            var fields = Present(NodeHeader(model, node));

            // With no referenced id, or no provider, or a provider that finds nothing, the
            // template counts as missing and the warning below is shown.
            var template = node.ReferencedTemplateId is { } id ? _provider?.Invoke(id) : null;
            var chosen = node.Id;

            fields.Children.Add(PanelParts.Header("Builds", null));

            var pick = new StackPanel { Spacing = 8 };

            if (template is not null)
            {
                var build = PanelParts.Button(template.Name, "\uE8B7", PrefabButtonRole.Link, PrefabButtonSize.Regular, "Open this template");
                // The id is copied out so the click opens this template even if the variable is
                // reused.
                var opened = template.Id;
                // The link is disabled when nothing listens for OpenTemplate, so a click never
                // does nothing without a sign.
                build.IsEnabled = OpenTemplate is not null;
                build.Click += (_, _) => OpenTemplate?.Invoke(this, opened);
                pick.Children.Add(build);
                pick.Children.Add(PanelParts.Text("Its folders and files are created here, and its placeholders are asked for alongside this template's own.", PrefabFont.Callout, "PrefabTextSecondaryBrush", true));
            }
            else
            {
                pick.Children.Add(PanelParts.Tip(InlineTipKind.Warning, "The template this points at has been deleted. Creating from it will report this rather than skipping it silently - pick another one below."));
            }

            var button = PanelParts.Button(template is null ? "Choose Template…" : "Change Template…", "\uE8AB", PrefabButtonRole.Secondary, PrefabButtonSize.Small, null);
            button.Flyout = TemplateMenu(model, chosen);
            pick.Children.Add(button);
            fields.Children.Add(pick);

            AddActions(fields, model, node);
        }
    }
}
