using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Prefab.App.DesignSystem;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Prefab.App.Automation;

/// <summary>A dialog that lists the applications installed on this PC alphabetically, with the programs that open
/// folders first. It also lets the user browse for a program anywhere else. It answers the question of <i>which
/// program opens it</i> rather than which kind of file it is.</summary>
public static class AppPicker
{
    private const int RowIcon = 28;

    /// <summary>Shows the chooser. Answers with the application the user picked or browsed to, and <c>null</c> if
    /// they cancelled or there is no root to show the dialog in.</summary>
    public static async Task<InstalledApp?> ChooseAsync(XamlRoot root)
    {
        if (root == null)
        {
            return null;
        }
        InstalledApp? chosen = null;
        IReadOnlyList<InstalledApp> apps = Array.Empty<InstalledApp>();
        var icons = new Dictionary<string, BitmapImage?>(StringComparer.OrdinalIgnoreCase);
        var search = new SearchField { PlaceholderText = "Search applications" };
        AutomationProperties.SetName(search, "Search applications");
        var openers = new PaneListSection { Title = "Opens folders", IsSelectable = false, Visibility = Visibility.Collapsed };
        var others = new PaneListSection { Title = "All applications", IsSelectable = false, Visibility = Visibility.Collapsed };
        var status = ActionFields.Note("Looking for applications…");
        status.Margin = new Thickness(16, 12, 16, 0);

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "Choose Application",
            SecondaryButtonText = "Browse…",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.None,
        };

        // Programs that open folders come first. Every other program follows alphabetically.
        void Fill()
        {
            var typed = search.Text.Trim();
            var matched = apps.Where(app => typed.Length == 0
                || app.Name.Contains(typed, StringComparison.CurrentCultureIgnoreCase)).ToList();
            var folders = matched.Where(app => app.OpensFolders).Select(Row).ToList();
            var programs = matched.Where(app => !app.OpensFolders).Select(Row).ToList();
            openers.SetRows(folders);
            openers.Visibility = folders.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            others.SetRows(programs);
            others.Visibility = programs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // An empty list and a search with no hits share one note; the text tells them apart by
            // whether any program was found at all.
            status.Text = apps.Count == 0 ? "No applications were found in the Start menu. Browse for one instead."
                : "No applications match “" + typed + "”";
            // The note shows only when nothing matches, and both sections hide themselves when
            // they are empty.
            status.Visibility = matched.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        PaneListRow Row(InstalledApp app)
        {
            var row = new PaneListRow { Id = app.Path, Title = app.Name };
            if (icons.TryGetValue(app.Path, out var icon) && icon != null)
            {
                row.Leading = Picture(icon);
            }
            // The same name three programs can share ("Word", "Word Viewer"): the path is how to tell them apart.
            ToolTipService.SetToolTip(row, app.Path);
            return row;
        }

        openers.RowInvoked += (section, row) =>
        {
            // The row's Id holds the program's path, so the choice is matched back to the program
            // by path, ignoring case as Windows paths do.
            chosen = apps.FirstOrDefault(app => string.Equals(app.Path, row.Id as string, StringComparison.OrdinalIgnoreCase));
            dialog.Hide();
        };
        others.RowInvoked += (section, row) =>
        {
            chosen = apps.FirstOrDefault(app => string.Equals(app.Path, row.Id as string, StringComparison.OrdinalIgnoreCase));
            dialog.Hide();
        };
        search.TextChanged += (box, typed) => Fill();
        dialog.Content = new StackPanel
        {
            Width = 400,
            Spacing = 8,
            Children =
            {
                search,
                new ScrollViewer
                {
                    Height = 380,
                    Margin = new Thickness(-8, 0, -8, 0),
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = new StackPanel { Spacing = 2, Children = { status, openers, others } },
                },
            },
        };

        dialog.Opened += async (_, _) =>
        {
            // Finding the programs runs off the UI thread; the dialog is already on screen with
            // the "Looking for applications…" note until Fill replaces it.
            apps = await Task.Run(InstalledApps.Find);
            Fill();
            // Icons are loaded after the list is shown, so the list does not wait for them. Each program's row is
            // looked up again by its path, so a list refilled while they arrive still gets its icons.
            foreach (var app in apps)
            {
                // Icons are fetched one at a time on the UI context, so a program whose icon fails
                // just keeps a bare row and the loop moves on.
                var icon = await IconAsync(app.Path, RowIcon);
                if (icon == null)
                {
                    continue;
                }
                // The icon is cached by path so that rows built by a later refill pick it up in
                // Row without loading it again.
                icons[app.Path] = icon;
                foreach (var section in new[] { openers, others })
                {
                    // The row is found in whichever section holds it now, because a search may
                    // have rebuilt both sections since the list was first filled.
                    var row = section.Rows.FirstOrDefault(row => app.Path.Equals(row.Id as string, StringComparison.OrdinalIgnoreCase));
                    if (row != null)
                    {
                        row.Leading = Picture(icon);
                    }
                }
            }
        };
        var result = await dialog.ShowAsync();
        // Cancel and a dialog hidden after a row was picked both land here; chosen stays null
        // unless a row was invoked.
        if (result != ContentDialogResult.Secondary)
        {
            return chosen;
        }

        // The user chose to browse instead: any .exe anywhere on the disk.
        return await BrowseAsync();
    }

    /// <summary>The shell's image for the file at <paramref name="side"/> pixels. It is null for a path that is
    /// not there or cannot be read. It is <c>public</c> so that other pages can show the same icon at their own
    /// size.</summary>
    public static async Task<BitmapImage?> IconAsync(string path, int side)
    {
        // An empty, relative or missing path gives null here, before the storage API would throw
        // for it.
        if (path.Length == 0 || !Path.IsPathFullyQualified(path) || !File.Exists(path))
        {
            return null;
        }
        try
        {
            var file = await StorageFile.GetFileFromPathAsync(path);
            // The thumbnail is asked for at twice the side, so a 28-pixel row icon comes from a
            // 56-pixel image and stays sharp on high-DPI screens.
            using var thumbnail = await file.GetThumbnailAsync(Windows.Storage.FileProperties.ThumbnailMode.SingleItem, (uint)(side * 2));
            if (thumbnail == null)
            {
                return null;
            }
            var image = new BitmapImage();
            await image.SetSourceAsync(thumbnail);
            return image;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>A left icon never holds focus and is never worth an automation peer: a row's reading is its title.</summary>
    private static Image Picture(BitmapImage icon)
    {
        var image = new Image { Source = icon, Width = RowIcon, Height = RowIcon };
        // Raw keeps the icon out of the accessibility tree, so a screen reader reads only the
        // row's title.
        AutomationProperties.SetAccessibilityView(image, AccessibilityView.Raw);
        return image;
    }

    private static async Task<InstalledApp?> BrowseAsync()
    {
        if (App.Window is not { } window)
        {
            return null;
        }
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder,
            FileTypeFilter = { ".exe" },
        };
        // A desktop app's picker must be tied to a window handle before it can be shown, or
        // showing it fails.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(window));
        var file = await picker.PickSingleFileAsync();
        // A program browsed to is never taken to open folders.
        return file == null ? null : new InstalledApp(DisplayName(file.Path), file.Path, false);
    }

    /// <summary>The file's description, read from its own version resource, such as "Google Chrome" rather than
    /// "chrome.exe". If there is none, the product name is used, and after that the file name.</summary>
    public static string DisplayName(string path)
    {
        try
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            var name = info.FileDescription?.Trim();
            if (name is { Length: > 0 })
            {
                return name;
            }
            var product = info.ProductName?.Trim();
            if (product is { Length: > 0 })
            {
                return product;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
        // Reached when neither a description nor a product name is present, so "chrome.exe"
        // becomes "chrome".
        return Path.GetFileNameWithoutExtension(path);
    }
}
