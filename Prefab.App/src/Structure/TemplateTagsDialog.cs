/*
 * Edits a template's tag list in place. The text box and Add button append a trimmed tag that is
 * not already present, and each chip's remove button deletes its tag; after either change the
 * caller's callback runs and Repaint rebuilds every chip from the template's tags. The "No tags
 * yet" text sits in the same grid cell behind the scrolling chip panel and shows only while the
 * list is empty. FlowPanel places the chips left to right and wraps them onto new rows by width.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Windows.Foundation;

namespace Prefab.App.Structure;

/// <summary>The tags on a whole template, edited in one place. Chips flow onto as many rows as
/// the width needs, each with its own remove button.</summary>
internal static class TemplateTagsDialog
{
    public static async Task ShowAsync(XamlRoot root, Template template, Action changed)
    {
        var chips = new FlowPanel { Gap = 8 };
        var none = new TextBlock
        {
            Text = "No tags yet", HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        }.With(PrefabFont.Callout);
        Themed.Bind(none, TextBlock.ForegroundProperty, "PrefabTextTertiaryBrush");

        void Repaint()
        {
            chips.Children.Clear();
            foreach (var tag in template.Tags)
            {
                chips.Children.Add(Chip(tag, () =>
                {
                    // RemoveAll takes out every exact copy of the tag, and Repaint then rebuilds
                    // the chips so the removed one disappears.
                    template.Tags.RemoveAll(existing => existing == tag);
                    changed();
                    Repaint();
                }));
            }
            none.Visibility = template.Tags.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        var field = new TextBox { PlaceholderText = "Add tag…" };
        AutomationProperties.SetName(field, "Add tag");
        var add = new PrefabButton
        {
            Content = "Add", IsEnabled = false, VerticalAlignment = VerticalAlignment.Center,
        };

        bool Add()
        {
            var tag = field.Text.Trim();
            // Blank or exactly matching input adds nothing and leaves the typed text in the box.
            if (tag.Length == 0 || template.Tags.Contains(tag))
            {
                return false;
            }
            template.Tags.Add(tag);
            field.Text = string.Empty;
            changed();
            Repaint();
            return true;
        }
        // Whitespace-only text keeps Add disabled, the same test Add itself applies.
        field.TextChanged += (_, _) => add.IsEnabled = field.Text.Trim().Length > 0;
        // Focus goes back to the field so the next tag can be typed straight away.
        add.Click += (_, _) => { Add(); field.Focus(FocusState.Programmatic); };
        field.KeyDown += (_, args) =>
        {
            // Enter is marked handled only when there is text. An Enter on a duplicate is still
            // handled, even though Add then returns false.
            if (args.Key == Windows.System.VirtualKey.Enter && field.Text.Trim().Length > 0)
            {
                args.Handled = true;
                Add();
            }
        };

        var entry = new Grid { ColumnSpacing = 8 };
        entry.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        entry.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        entry.Children.Add(field);
        Grid.SetColumn(add, 1);
        entry.Children.Add(add);

        // Filling the chips before ShowAsync means the dialog opens showing the current tags.
        Repaint();
        var ask = new ContentDialog
        {
            XamlRoot = root,
            Title = "Edit Tags",
            Content = new StackPanel
            {
                Width = 320, Spacing = 16,
                Children = { entry, new Grid
                {
                    MinHeight = 120,
                    Children = { none, new ScrollViewer { Content = chips, MaxHeight = 220 } },
                } },
            },
            CloseButtonText = "Done",
            DefaultButton = ContentDialogButton.Close,
        };
        await ask.ShowAsync();
    }

    /// <summary>One tag with its own remove button.</summary>
    private static FrameworkElement Chip(string tag, Action remove)
    {
        var label = new TextBlock { Text = tag, VerticalAlignment = VerticalAlignment.Center }
            .With(PrefabFont.Callout);
        Themed.Bind(label, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");
        var removeButton = new PrefabButton
        {
            Role = PrefabButtonRole.Quiet, Size = PrefabButtonSize.Small, IconOnly = true,
            Glyph = "\uE711", Content = $"Remove {tag}",
        };
        removeButton.Click += (_, _) => remove();
        // The backing is a pill-shaped fill stretched behind the label so the fill and the
        // corners both follow the chip's real size.
        var backing = new Border
        {
            CornerRadius = new CornerRadius(ButtonMetrics.For(PrefabButtonSize.Small).Height / 2 + 1),
        };
        Themed.Bind(backing, Border.BackgroundProperty, "PrefabFillControlBrush");
        return new Grid
        {
            Children =
            {
                backing,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal, Spacing = 2,
                    Margin = new Thickness(10, 1, 2, 1),
                    Children = { label, removeButton },
                },
            },
        };
    }

    /// <summary>A panel that lines its children up and lets them wrap onto as many rows as the
    /// width needs, so chips are not cut off.</summary>
    private sealed class FlowPanel : Panel
    {
        public double Gap { get; set; }

        protected override Size MeasureOverride(Size available) => Lay(available.Width, false);
        /// <summary>
        /// Arrange reuses the desired sizes from the measure pass and reports the full final size
        /// it was given.
        /// </summary>
        protected override Size ArrangeOverride(Size final) { Lay(final.Width, true); return final; }

        /// <summary>
        /// The same pass serves measure and arrange. With width 100, Gap 8 and chips 50, 40 and 30
        /// wide: the first goes at x 0 and x becomes 58. The second fits, since 58 + 40 = 98, and x
        /// becomes 106. The third wraps to x 0 and y = rowHeight + 8, and used ends at 98.
        /// </summary>
        private Size Lay(double width, bool arrange)
        {
            double x = 0, y = 0, rowHeight = 0, used = 0;
            foreach (var child in Children)
            {
                if (!arrange)
                {
                    child.Measure(new Size(width, double.PositiveInfinity));
                }
                var size = child.DesiredSize;
                // The x > 0 test means a chip wider than the panel still starts its own row rather
                // than leaving an empty row above it.
                if (x > 0 && x + size.Width > width)
                {
                    x = 0;
                    y += rowHeight + Gap;
                    rowHeight = 0;
                }
                if (arrange)
                {
                    child.Arrange(new Rect(x, y, size.Width, size.Height));
                }
                x += size.Width + Gap;
                rowHeight = Math.Max(rowHeight, size.Height);
                // Taking off the trailing Gap counts only the width the chips themselves cover.
                used = Math.Max(used, x - Gap);
            }
            // With unbounded width the widest row is reported; otherwise it is clamped, because an
            // oversized chip can run past the width.
            return new Size(double.IsInfinity(width) ? used : Math.Min(used, width), y + rowHeight);
        }
    }
}
