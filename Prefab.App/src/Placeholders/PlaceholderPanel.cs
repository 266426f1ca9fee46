using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.Placeholders;

/// <summary>
/// The reading pane's two placeholder sections. "Used In" lists the fields that
/// write the placeholder; "At The Prompt" shows how it behaves when created from
/// this template.
/// </summary>
public static partial class PlaceholderPanel
{
    /// <summary>
    /// How many usages are listed before the rest are only counted.
    /// </summary>
    public const int ShownUsages = 6;

    /// <summary>Anywhere the placeholder appears in a string, written the way an author writes it.</summary>
    [GeneratedRegex(@"\{\{[^{}]+\}\}")]
    private static partial Regex Written { get; }

    /// <summary>
    /// Splits a placeholder's path into the pieces that are code and the ones that are not,
    /// so the braces alone can be set in the mono face.
    /// </summary>
    public static IReadOnlyList<(string Text, bool IsPlaceholder)> Pieces(string name)
    {
        // Each match becomes a code piece and the text between or around matches a plain piece.
        // "Hi {{name}}!" gives ("Hi ", false), ("{{name}}", true), ("!", false). An empty name
        // gives an empty list.
        var pieces = new List<(string, bool)>();
        var at = 0;

        foreach (Match match in Written.Matches(name))
        {
            // Skips the empty plain piece when two placeholders touch or the name starts with one.
            if (match.Index > at)
            {
                pieces.Add((name[at..match.Index], false));
            }

            pieces.Add((match.Value, true));
            at = match.Index + match.Length;
        }

        // Keeps any text after the last match. With no matches, the whole name is one plain piece.
        if (at < name.Length)
        {
            pieces.Add((name[at..], false));
        }

        return pieces;
    }

    /// <summary>
    /// The trailing line once the list is cut, or null when it is not.
    /// </summary>
    public static string? More(int count) => count > ShownUsages ? $"and {count - ShownUsages} more" : null;

    public static StackPanel For(
        TemplateVariable variable,
        IReadOnlyList<PlaceholderUsage> usages,
        IReadOnlyList<TemplateVariable> siblings,
        IVariableResolver resolver)
    {
        return new StackPanel
        {
            Spacing = 24d,
            Children = { UsedIn(variable, usages), AtThePrompt(variable, siblings, resolver) },
        };
    }

    /// <summary>
    /// One row per field that writes the placeholder, or a way to copy it when
    /// nothing writes it yet.
    /// </summary>
    private static StackPanel UsedIn(TemplateVariable variable, IReadOnlyList<PlaceholderUsage> usages)
    {
        var panel = new StackPanel { Spacing = 6d };
        var header = new SectionHeader { Title = "Used In" };
        // The count badge appears only when there is at least one usage. The empty case shows the
        // copy button instead.
        if (usages.Count > 0)
        {
            header.Accessory = usages.Count.ToString(CultureInfo.CurrentCulture);
        }
        panel.Children.Add(header);

        if (usages.Count == 0)
        {
            // Computed once, so the copy, the button text and the restored text all use the same
            // braced form.
            var braced = PlaceholderWording.Braced(variable.Key);
            var copy = new PrefabButton
            {
                Size = PrefabButtonSize.Small,
                Glyph = "\uE8C8",
                Content = "Copy " + braced,
                HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Left,
            };

            copy.Click += (_, _) =>
            {
                PlaceholderEditor.Copy(braced);
                copy.Glyph = "\uE73E";
                copy.Content = "Copied";

                // A one-shot timer puts the button's glyph and text back 1.5 seconds after each
                // click.
                var timer = copy.DispatcherQueue.CreateTimer();
                timer.Interval = TimeSpan.FromSeconds(1.5);
                timer.IsRepeating = false;
                timer.Tick += (_, _) =>
                {
                    copy.Glyph = "\uE8C8";
                    copy.Content = "Copy " + braced;
                };
                timer.Start();
            };

            panel.Children.Add(new StackPanel
            {
                Spacing = 8d,
                Children =
                {
                    PaneFields.Line(PlaceholderWording.NotUsedYet(variable.Key), PrefabFont.Callout, "PrefabTextSecondaryBrush"),
                    copy,
                },
            });
            return panel;
        }

        // Only the first ShownUsages rows are built. The rest are counted by More.
        var rows = new StackPanel();
        foreach (var usage in usages.Take(ShownUsages))
        {
            rows.Children.Add(UsageRow(usage));
        }

        // Added only when the list was cut, at the same 24 height as a row.
        if (More(usages.Count) is { } more)
        {
            var line = PaneFields.Line(more, PrefabFont.Caption, "PrefabTextTertiaryBrush");
            line.Height = 24d;
            line.Padding = new Microsoft.UI.Xaml.Thickness(0d, 4d, 0d, 0d);
            rows.Children.Add(line);
        }

        panel.Children.Add(rows);
        return panel;
    }

    private static (string Glyph, string Brush) Icon(NodeType type) => type switch
    {
        NodeType.Folder => ("\uE8B7", "PrefabDomainFolderBrush"),
        NodeType.File => ("\uE7C3", "PrefabDomainFileBrush"),
        _ => ("\uE72D", "PrefabTextSecondaryBrush"),
    };

    private static Grid UsageRow(PlaceholderUsage usage)
    {
        var (glyph, brush) = Icon(usage.NodeType);

        // Recoloured on theme change too, so it does not settle on the opening theme.
        var icon = new FontIcon { Glyph = glyph, FontSize = 11d, Width = 14d, VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center };
        Themed.Bind(icon, Microsoft.UI.Xaml.Controls.IconElement.ForegroundProperty, brush);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);

        // Mono only for the placeholder's text, so its braces cannot be mistaken for
        // the sentence around them. A TextBlock takes one face for its whole run.
        var name = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, TextWrapping = TextWrapping.NoWrap, VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center }
            .With(PrefabFont.Callout);
        Themed.Bind(name, Microsoft.UI.Xaml.Controls.TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");

        var mono = new TextBlock().With(PrefabFont.MonoSmall);
        void SetName()
        {
            // Cleared first because this runs again on load and on theme change. Without it the
            // runs would pile up.
            name.Inlines.Clear();
            foreach (var (text, isPlaceholder) in Pieces(usage.Name))
            {
                var run = new Microsoft.UI.Xaml.Documents.Run { Text = text };
                if (isPlaceholder)
                {
                    // The mono TextBlock is never placed in the tree. It only supplies the mono
                    // size and family for the placeholder runs.
                    run.FontSize = mono.FontSize;
                    run.FontFamily = mono.FontFamily;
                    // The brush is resolved now, not bound. That is why SetName is rerun when the
                    // theme changes.
                    run.Foreground = Themed.Brush(name, "PrefabDomainPlaceholderTextBrush");
                }
                name.Inlines.Add(run);
            }
        }
        SetName();

        // Rebuilt on load and on theme change, so the placeholder colour follows the theme.
        name.Loaded += (_, _) => SetName();
        name.ActualThemeChanged += (_, _) => SetName();

        // Where the field sits.
        var places = PaneFields.Line(usage.PlacesText, PrefabFont.Caption, "PrefabTextTertiaryBrush");
        places.TextWrapping = TextWrapping.NoWrap;
        places.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center;

        // A transparent background, so the whole row carries the tooltip.
        var row = new Grid
        {
            Height = 24d,
            ColumnSpacing = 8d,
            Background = new SolidColorBrush(Colors.Transparent),
        };
        // Icon and places size to their content, and the name takes the rest. So a long name trims
        // with an ellipsis instead of pushing places out.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        row.Children.Add(icon);

        Grid.SetColumn(name, 1);
        row.Children.Add(name);

        Grid.SetColumn(places, 2);
        row.Children.Add(places);

        // The full path is shown as a tooltip and also given as help text for assistive
        // technology. The row itself shows only the name and places.
        ToolTipService.SetToolTip(row, usage.Path);
        // Gives assistive technology the whole name as one string instead of the separate runs.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(name, usage.Name);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(name, usage.Path);

        return row;
    }

    private static StackPanel AtThePrompt(TemplateVariable variable, IReadOnlyList<TemplateVariable> siblings, IVariableResolver resolver)
    {
        var panel = new StackPanel { Spacing = 6d };
        panel.Children.Add(new SectionHeader { Title = "At the Prompt" });

        // The prompt's label, marked when the field is optional.
        var label = new TextBlock
        {
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
        }.With(PrefabFont.CalloutStrong);
        Themed.Bind(label, Microsoft.UI.Xaml.Controls.TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");

        void SetLabel()
        {
            label.Inlines.Clear();
            // An empty label is shown as "Untitled" so the prompt never appears without a caption.
            label.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = variable.Label.Length == 0 ? "Untitled" : variable.Label });

            if (!variable.IsRequired)
            {
                label.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run
                {
                    Text = " (optional)",
                    FontWeight = new Windows.UI.Text.FontWeight(PrefabFont.Callout.Weight),
                    Foreground = Themed.Brush(label, "PrefabTextSecondaryBrush"),
                });
            }
        }
        SetLabel();
        label.Loaded += (_, _) => SetLabel();
        label.ActualThemeChanged += (_, _) => SetLabel();

        // A ghost, not a field: the create form's fields are interactive, these are not.
        var field = new Border
        {
            Child = PromptPreview.For(new PromptPreviewRequest(variable, resolver.ResolvedDefault(variable), resolver)),
            Margin = new Microsoft.UI.Xaml.Thickness(0d, 4d, 0d, 0d),
        };
        // Keeps the preview from taking pointer input, so it cannot be mistaken for a working
        // field.
        field.IsHitTestVisible = false;

        var cardContent = new StackPanel
        {
            Children = { label, field },
        };

        // Null or empty help adds no line and no extra margin.
        if (variable.HelpText is { Length: > 0 } help)
        {
            var helpText = PaneFields.Line(help, PrefabFont.Caption, "PrefabTextSecondaryBrush");
            helpText.Margin = new Microsoft.UI.Xaml.Thickness(0d, 3d, 0d, 0d);
            cardContent.Children.Add(helpText);
        }

        var card = new Border
        {
            Child = cardContent,
            Padding = new Microsoft.UI.Xaml.Thickness(12d),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(1d),
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(8d),
        };
        Themed.Bind(card, Border.BackgroundProperty, "PrefabSurfaceRaisedBrush");
        Themed.Bind(card, Border.BorderBrushProperty, "PrefabStrokeHairlineBrush");

        // Last, and real body text. This is the answer to what the section is about.
        var starts = PaneFields.Line(PlaceholderWording.StartsLine(variable, siblings), PrefabFont.Callout, "PrefabTextSecondaryBrush");
        starts.Margin = new Microsoft.UI.Xaml.Thickness(0d, 2d, 0d, 0d);

        // The card comes before the starts line, so that line is always last in the section.
        panel.Children.Add(card);
        panel.Children.Add(starts);

        return panel;
    }
}
