using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.Automation;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Structure;

/// <summary>Picks an action: create inline on this template, or reuse one of the template's
///          own definitions as a reusable item. A node can take either a definition or an
///          inline action, so the dialog returns the choice rather than making the caller tell
///          the two apart. Names the offering rules: an inline action belongs to its node
///          alone, a definition is shared by everything that uses it.</summary>
/// <remarks>
/// Takes a <see cref="XamlRoot"/> rather than a window; the dialog needs only its root.
/// </remarks>
static class ActionPickerDialog
{
    /// <summary>What was picked. An inline action need not exist yet; the dialog is the thing
    ///          that will create it.</summary>
    public readonly record struct Choice(ActionDefinition? Definition, bool CreateInline);

    /// <summary>Asks which action to add and returns the choice. A dismissed picker gives a
    ///          choice with no definition and no inline action.</summary>
    public static async Task<Choice> ShowAsync(XamlRoot? root, Template template,
        IReadOnlyList<ActionDefinition> globals)
    {
        // Without a root the dialog cannot be shown, so this returns the default choice, which
        // reads the same as a dismissed picker: no definition and no inline action.
        if (root is null) return default;

        // Set by a row's click handler before the dialog closes; it is checked after ShowAsync
        // returns and takes priority over whichever button result closed the dialog.
        ActionDefinition? chosen = null;
        // Declared before the rows are built so their click handlers can capture it; it stays null
        // until the ContentDialog is assigned further down, which the null-conditional Hide allows
        // for.
        ContentDialog? dialog = null;
        SearchField search = new() { PlaceholderText = "Search actions…" };
        AutomationProperties.SetName(search, "Search actions");

        StackPanel rows = new() { Spacing = 4, Margin = new Thickness(0, 8, 0, 8) };

        // Builds one clickable row: the tile, then the name and description in the star column,
        // then an Off badge in the last column when the definition is disabled.
        PanelRowButton Row(ActionDefinition definition, bool isGlobal)
        {
            Grid lead = new() { ColumnSpacing = 12 };
            lead.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            lead.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            lead.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            PaneTile tile = new() { Glyph = ActionGlyph.For(definition.ActionType), Size = 32 };
            // The shared domain tint, the same step the canvas's own action tiles take.
            Themed.Bind(tile, PaneTile.TintProperty, "PrefabDomainActionBrush");
            lead.Children.Add(tile);

            StackPanel name = new()
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { PanelParts.Text(definition.Name, PrefabFont.BodyStrong, "PrefabTextPrimaryBrush") }
            };
            if (isGlobal)
            {
                // A small world mark, so the person can see at a glance which ones are shared.
                FontIcon reach = PanelParts.Glyph("\uE774", 9, "PrefabTextTertiaryBrush", 12);
                ToolTipService.SetToolTip(reach, "Defined in Globals - edits apply everywhere it's used");
                name.Children.Add(reach);
            }

            StackPanel text = new()
            {
                Spacing = 2,
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    name,
                    PanelParts.Text(NodeActions.Describe(definition.ActionType), PrefabFont.Caption,
                        "PrefabTextTertiaryBrush", wraps: true)
                }
            };
            Grid.SetColumn(text, 1);
            lead.Children.Add(text);

            if (!definition.Enabled)
            {
                Badge off = new() { Text = "Off", VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(off, 2);
                lead.Children.Add(off);
            }

            // The spoken label carries the global marker too, because the world mark that shows it
            // is only a visual glyph with a tooltip.
            string label = NodeActions.Spoken(definition) + (isGlobal ? ", global" : string.Empty);
            PanelRowButton button = PanelParts.Row(lead, label);
            button.Padding = new Thickness(8);
            AutomationProperties.SetHelpText(button, "Adds this action");
            button.Click += (_, _) =>
            {
                // A row click records the definition and hides the dialog. The close result is
                // then ignored, because a chosen definition always wins.
                chosen = definition;
                dialog?.Hide();
            };
            return button;
        }

        // Rebuilds every row from scratch on each keystroke. NodeActions.Offered does the
        // filtering and splits the results into the template's own definitions and the shared
        // ones.
        void Refresh()
        {
            string query = search.Text.Trim();
            (IReadOnlyList<ActionDefinition> own, IReadOnlyList<ActionDefinition> shared) =
                NodeActions.Offered(template, globals, query);

            rows.Children.Clear();
            // Nothing to show gets an empty state instead of headers over an empty list. The
            // message only appears for an empty query, since a failed search needs no instruction.
            if (own.Count == 0 && shared.Count == 0)
            {
                rows.Children.Add(new EmptyState
                {
                    Glyph = "\uE945",
                    Title = query.Length == 0 ? "No actions defined" : "No matching actions",
                    Message = query.Length == 0
                        ? "Create actions in the Automation tab, or in Globals to reuse them everywhere."
                        : string.Empty,
                    Margin = new Thickness(0, 32, 0, 32)
                });
                // Returning here skips both group loops, so the empty state is the only child.
                return;
            }

            if (own.Count > 0)
            {
                // Only label the groups when there is a second one to contrast with; a list of
                // a single kind is unambiguous without a heading over it.
                if (shared.Count > 0)
                {
                    rows.Children.Add(new SectionHeader { Title = "This Template", Margin = new Thickness(8, 4, 0, 0) });
                }
                foreach (ActionDefinition definition in own)
                {
                    rows.Children.Add(Row(definition, isGlobal: false));
                }
            }

            if (shared.Count > 0)
            {
                // Globals always gets its header, even when it is the only group, so shared
                // definitions are always marked as shared.
                rows.Children.Add(new SectionHeader { Title = "Globals", Margin = new Thickness(8, 8, 0, 0) });
                foreach (ActionDefinition definition in shared)
                {
                    rows.Children.Add(Row(definition, isGlobal: true));
                }
            }
        }

        search.TextChanged += (_, _) => Refresh();
        // Fills the list once before the dialog opens, because TextChanged only fires on a later
        // edit.
        Refresh();

        StackPanel title = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                PanelParts.Glyph("\uE945", 13, "PrefabDomainActionBrush", 16),
                PanelParts.Text("Add Action", PrefabFont.Title, "PrefabTextPrimaryBrush")
            }
        };

        StackPanel content = new()
        {
            Width = 400,
            Children =
            {
                search,
                new Border { Height = 12 },
                PanelParts.Hairline(),
                new ScrollViewer
                {
                    Content = rows,
                    MaxHeight = 300,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollMode = ScrollMode.Disabled,
                    IsTabStop = false
                },
                PanelParts.Hairline()
            }
        };

        // There is no default button, so Enter in the search field does not create an inline
        // action by accident.
        dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = content,
            PrimaryButtonText = "Create Inline Action",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.None
        };

        ContentDialogResult result = await dialog.ShowAsync();

        if (chosen is not null)
        {
            return new Choice(chosen, CreateInline: false);
        }
        // Only the primary button asks for an inline action. Cancel, Escape and a light dismiss
        // all give an empty choice.
        return new Choice(null, CreateInline: result == ContentDialogResult.Primary);
    }
}
