/*
 * Builds the About settings pane as a vertical stack of WinUI elements: a masthead with icon, name
 * and a copyable version, then sections of link rows, credit rows and local path rows. Every row
 * goes through Row, which puts a leading element in an auto-width column and an optional trailing
 * element right-aligned in the star column. The icon is returned at once as an empty fixed-size
 * Image and filled in later by a fire-and-forget decode, which collapses the image if the file
 * can't be read. The version string comes from the executing assembly's attributes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Prefab.App.DesignSystem;
using Prefab.Core;
using Prefab.Core.Diagnostics;
using Prefab.Platform;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using static Prefab.App.Settings.SettingsWording;

namespace Prefab.App.Settings;

/// <summary>
/// The About pane: the app's face - name, version, links, credits - and the paths on
/// this PC.
/// </summary>
public static class AboutPage
{
    /// <summary>
    /// How long the Copy button reads "Copied" before a one-shot timer sets it back to "Copy".
    /// </summary>
    private static readonly TimeSpan CopiedFor = TimeSpan.FromSeconds(1.2);
    private const double IconSide = 64;

    /// <summary>
    /// The version to show in the pane: the informational version without the build
    /// metadata after '+', or else the assembly version.
    /// </summary>
    public static string Version
    {
        get
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var informational = assembly
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion;
            if (!string.IsNullOrEmpty(informational))
            {
                // Only the part before the first '+' is kept: "1.4.0+abc" gives index 5 and
                // returns "1.4.0", while a string with no '+' is returned whole.
                var plus = informational.IndexOf('+');
                return plus >= 0 ? informational[..plus] : informational;
            }
            return assembly.GetName().Version?.ToString(3) ?? "-";
        }
    }

    /// <summary>
    /// Sections appear in the order they are added. The library and log paths are read once here,
    /// so the pane shows them as they were when it was built.
    /// </summary>
    public static UIElement Build()
    {
        var page = new StackPanel { Spacing = 24 };
        page.Children.Add(Masthead());
        page.Children.Add(PaneFields.Line("Prefab builds the folders and files you set up again and again, with the details filled in.", PrefabFont.Body, "PrefabTextSecondaryBrush"));

        page.Children.Add(SettingsParts.Section("Links", null, SettingsParts.Card(SettingsWording.Links.Select(LinkRow), dividerInset: SettingsParts.RowInset)));
        page.Children.Add(SettingsParts.Section("Credits", "Testers whose feedback shaped what Prefab does:", SettingsParts.Card(SettingsWording.Credits.Select(CreditRow), dividerInset: SettingsParts.RowInset)));
        page.Children.Add(SettingsParts.Section("Legal", null, PaneFields.Line("© 2026 Robin Marsh. All rights reserved.", PrefabFont.Callout, "PrefabTextTertiaryBrush")));
        page.Children.Add(SettingsParts.Section("On This PC", null, SettingsParts.Card(
            PathRow("Library", PrefabPaths.Root),
            PathRow("Log", new LogFile().Path))));

        return page;
    }

    // region Header

    private static Grid Masthead()
    {
        var name = PaneFields.Line("Prefab", PrefabFont.Display, "PrefabTextPrimaryBrush");
        // The same string is captured by the Copy handler, so the clipboard gets exactly what the
        // label shows.
        var versionText = VersionText(Version);
        var version = PaneFields.Line(versionText, PrefabFont.Callout, "PrefabTextSecondaryBrush");
        version.IsTextSelectionEnabled = true;
        version.VerticalAlignment = VerticalAlignment.Center;

        var copy = new PrefabButton
        {
            Role = PrefabButtonRole.Link, Size = PrefabButtonSize.Small, Content = "Copy", VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(copy, "Copy version");
        copy.Click += (_, _) =>
        {
            var package = new DataPackage();
            package.SetText(versionText);
            Clipboard.SetContent(package);
            copy.Content = "Copied";

            // The timer comes from the button's own DispatcherQueue, so Tick runs on the UI thread
            // where Content may be changed. Each click starts a separate timer, so after quick
            // repeated clicks the earliest tick sets the label back.
            var timer = copy.DispatcherQueue.CreateTimer();
            timer.Interval = CopiedFor;
            timer.IsRepeating = false;
            timer.Tick += (_, _) => copy.Content = "Copy";
            timer.Start();
        };

        var identity = new StackPanel
        {
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { name, new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { version, copy } } },
        };

        var masthead = new Grid { ColumnSpacing = 16 };
        masthead.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        masthead.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // With no icon, column 0 holds nothing and the identity block still sits in column 1.
        if (Icon() is { } icon) masthead.Children.Add(icon);
        Grid.SetColumn(identity, 1);
        masthead.Children.Add(identity);
        return masthead;
    }

    /// <summary>
    /// The app's icon, drawn at 64 px from the largest of the icon's own frames.
    /// Null when the icon file is missing.
    /// </summary>
    private static Image? Icon()
    {
        var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Prefab.ico");
        if (!System.IO.File.Exists(path)) return null;

        // The fixed size keeps the masthead's layout steady while the decode runs and before
        // Source is set.
        var image = new Image { Width = IconSide, Height = IconSide };
        // Decorative: the name beside it says what this is, so narration skips it.
        AutomationProperties.SetAccessibilityView(image, AccessibilityView.Raw);
        // The task is discarded: Icon returns at once, and ShowLargestAsync handles its own I/O,
        // access and COM failures.
        _ = ShowLargestAsync(image, path);
        return image;
    }

    private static async Task ShowLargestAsync(Image icon, string path)
    {
        try
        {
            using var stream = System.IO.File.OpenRead(path).AsRandomAccessStream();
            var decoder = await BitmapDecoder.CreateAsync(stream);

            // Frame 0 is the starting pick, and a frame replaces it only when strictly wider, so
            // among equal widths the earliest wins. For frames of 16, 48, 256 and 32 px the 256 px
            // frame is chosen.
            var largest = await decoder.GetFrameAsync(0);
            for (uint frame = 1; frame < decoder.FrameCount; frame++)
            {
                var candidate = await decoder.GetFrameAsync(frame);
                if (candidate.PixelWidth > largest.PixelWidth) largest = candidate;
            }

            // SoftwareBitmapSource accepts only BGRA8 with premultiplied or no alpha, so the frame
            // is converted to that format first.
            var bitmap = await largest.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            var source = new SoftwareBitmapSource();
            await source.SetBitmapAsync(bitmap);
            icon.Source = source;
        }
        catch (Exception error) when (error is System.IO.IOException or UnauthorizedAccessException or COMException)
        {
            // Only the icon is lost; the masthead stands without it.
            PrefabLog.Write("Could not draw the app's icon: " + error.Message);
            // Collapsing removes the empty 64 px box from layout, so the name and version keep
            // their place.
            icon.Visibility = Visibility.Collapsed;
        }
    }

    // region Rows

    private static Grid LinkRow((string Label, string Text, string Address) link)
    {
        var button = Link(link.Text, link.Address);
        // The accessible name joins the row's label and the link text, so narration gives both and
        // not only the button's content.
        AutomationProperties.SetName(button, link.Label + ", " + link.Text);
        return Row(PaneFields.Line(link.Label, PrefabFont.Body, "PrefabTextPrimaryBrush"), button);
    }

    private static Grid CreditRow((string Label, string? Address) credit)
    {
        // A credit with an address becomes a link button and one without becomes plain text.
        // Either way it is left-aligned and has no trailing element.
        FrameworkElement value = credit.Address is { } address
            ? Link(credit.Label, address)
            : PaneFields.Line(credit.Label, PrefabFont.Body, "PrefabTextPrimaryBrush");
        value.HorizontalAlignment = HorizontalAlignment.Left;
        return Row(value, null);
    }

    private static Grid PathRow(string label, string path)
    {
        // The path is selectable so it can be copied, and it is right-aligned to sit at the far
        // edge of the star column.
        var text = PaneFields.Line(path, PrefabFont.MonoSmall, "PrefabTextSecondaryBrush");
        text.IsTextSelectionEnabled = true;
        text.TextAlignment = TextAlignment.Right;
        AutomationProperties.SetName(text, label + ", " + path);
        return Row(PaneFields.Line(label, PrefabFont.Body, "PrefabTextPrimaryBrush"), text);
    }

    private static PrefabButton Link(string text, string address)
    {
        var button = new PrefabButton
        {
            Role = PrefabButtonRole.Link,
            Content = text,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Each button captures its own address, so every row opens its own link.
        button.Click += (_, _) => Links.Open(address);
        return button;
    }

    private static Grid Row(FrameworkElement leading, FrameworkElement? trailing)
    {
        // The leading column sizes to its content and the trailing column takes the remaining
        // width. When trailing is null, the star column stays empty.
        var row = new Grid { ColumnSpacing = 16, Margin = SettingsParts.RowPadding };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        leading.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(leading);
        if (trailing is not null)
        {
            trailing.HorizontalAlignment = HorizontalAlignment.Right;
            trailing.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(trailing, 1);
            row.Children.Add(trailing);
        }
        return row;
    }
}
