using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Prefab.App.ApplyLog;
using Prefab.App.Assets;
using Prefab.App.DesignSystem;
using Prefab.App.Drag;
using Prefab.App.Install;
using Prefab.App.Notifications;
using Prefab.App.Settings;
using Prefab.App.Shell;
using Prefab.App.TemplateMenu;
using Prefab.App.Updates;
using Prefab.App.Windowing;
using Prefab.Automation;
using Prefab.Core;
using Prefab.Core.Assets;
using Prefab.Core.Fields;
using Prefab.Core.Files;
using Prefab.Core.Files.Documents;
using Prefab.Core.Formats;
using Prefab.Core.Llm;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Recognition;
using Prefab.Core.Renderer;
using Prefab.Core.Services;
using Prefab.Core.Templates;
using Prefab.Core.Themes;
using Prefab.Core.Update;
using Prefab.Office;
using Prefab.Platform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.UI;
using IoPath = System.IO.Path;

namespace Prefab.App.Structure;

public sealed partial class StructurePanel : UserControl
{
    /// <summary>
    /// A File entry's whole story: what kind of file it is, what it contains and where the file came
    /// from, with the actions that refresh, open or replace it.
    /// </summary>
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
        var status = PanelParts.Text(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush",
            wrap: true);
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
                    var outcome = await RefreshFromSource(model, nodeId);
                    // Only say what actually happened.
                    var (message, colour) = outcome switch
                    {
                        FileRefreshOutcome.Updated => ($"Updated from {FileWords.SourceName(node)}.", "PrefabTextSecondaryBrush"),
                        FileRefreshOutcome.Unchanged => ($"The source or template file is unchanged.", "PrefabTextSecondaryBrush"),
                        FileRefreshOutcome.NoSource => ("Nothing to update from.", "PrefabTextSecondaryBrush"),
                        _ => ("The source or template file can no longer be reached. Attach a new file or " +
                              "open a copy to edit instead.", "PrefabWarningBrush"),
                    };
                    // Recorded together with the node id, so the message can come back when this
                    // same entry's panel is rebuilt and nowhere else.
                    _fileStatus = (nodeId, message);
                    status.Text = message;
                    status.Foreground = (Brush)Application.Current.Resources[colour];
                    status.Visibility = Show.When(message.Length > 0);
                }
                finally { pull.IsEnabled = true; }
            };
            actions.Children.Add(pull);
        }
        actions.Children.Add(status);

        var opened = PanelParts.Text(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush", wrap: true);
        opened.Visibility = Visibility.Collapsed;
        var openIn = OpenIn(model, node, small: false, message =>
        {
            opened.Text = message;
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
                    PanelParts.Text(FileWords.Summary(node, type), PrefabFont.Callout, "PrefabTextSecondaryBrush", wrap: true),
                },
            },
        });

        // Said only when it's actually true: file names are always fillable.
        if (!type.SupportsVariables && !FileWords.ResolvesPlaceholders(node))
        {
            var tip = PanelParts.Tip(InlineTipKind.Info,
                "Placeholders can't be used inside this kind of file. Placeholders in its name still work.");
            tip.Margin = new Thickness(0, 8, 0, 0);
            panel.Children.Add(tip);
        }
        return panel;
    }

    /// <summary>
    /// The absolute path a node was imported from, right under the friendly name, selectable and
    /// trimmed to two lines.
    /// </summary>
    private static TextBlock SourcePath(TemplateNode node)
    {
        var path = PanelParts.Text(node.FileSourcePath ?? string.Empty, PrefabFont.Caption, "PrefabTextTertiaryBrush", wrap: true);
        path.MaxLines = 2;
        path.TextTrimming = TextTrimming.CharacterEllipsis;
        path.IsTextSelectionEnabled = true;
        // The left margin of 72 lines the path up under the value column, past the 64-wide label
        // and its gap; the negative top margin pulls it close to the name above.
        path.Margin = new Thickness(72, -4, 0, 0);
        return path;
    }

    /// <summary>
    /// What kind of file this is, as a glyph and the word for its group - word plus colour plus glyph,
    /// so the badge still reads without the colour. Each kind has one colour for light mode and one for
    /// dark mode, painted through <see cref="PanelParts.Colour"/>.
    /// </summary>
    private static Border KindBadge(FileTypeCategory category)
    {
        var (glyph, normal, dark) = category switch
        {
            FileTypeCategory.Document => ("\uE943", Color.FromArgb(255, 0, 122, 255), Color.FromArgb(255, 10, 132, 255)),
            FileTypeCategory.Spreadsheet => ("\uE8D2", Color.FromArgb(255, 175, 82, 222), Color.FromArgb(255, 191, 90, 242)),
            FileTypeCategory.Presentation => ("\uE8A9", Color.FromArgb(255, 52, 199, 89), Color.FromArgb(255, 48, 209, 88)),
            FileTypeCategory.Email => ("\uE713", Color.FromArgb(255, 255, 149, 0), Color.FromArgb(255, 255, 159, 10)),
            FileTypeCategory.Drawing => ("\uE8A5", Color.FromArgb(255, 88, 86, 214), Color.FromArgb(255, 94, 92, 230)),
            FileTypeCategory.Notebook => ("\uE91B", Color.FromArgb(255, 255, 45, 85), Color.FromArgb(255, 255, 55, 95)),
            FileTypeCategory.Data => ("\uE768", Color.FromArgb(255, 255, 59, 48), Color.FromArgb(255, 255, 69, 58)),
            FileTypeCategory.Web => ("\uE7B8", Color.FromArgb(255, 162, 132, 94), Color.FromArgb(255, 172, 142, 104)),
            _ => ("\uE7C3", Color.FromArgb(255, 142, 142, 147), Color.FromArgb(255, 142, 142, 147)),
        };
        var icon = new FontIcon { Glyph = glyph, FontSize = PrefabFont.Badge.Size, VerticalAlignment = VerticalAlignment.Center };
        var word = new TextBlock { Text = FileWords.CategoryName(category), VerticalAlignment = VerticalAlignment.Center }
            .With(PrefabFont.Badge);
        // Decorative next to the word: one announcement ("Spreadsheet"), not a glyph name then the word.
        AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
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

    /// <summary>
    /// Brings a File entry up to date from where it was imported: the bundled copy through the asset
    /// store when there is one, otherwise the text content read straight from the source file.
    /// </summary>
    private async Task<FileRefreshOutcome> RefreshFromSource(StructureModel model, Guid nodeId)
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
            model.Replace(refreshed);
            return FileRefreshOutcome.Updated;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return FileRefreshOutcome.Unavailable;
        }
    }

    /// <summary>
    /// Picks a file and attaches it to the entry, then says what happened.
    /// </summary>
    private async Task ChooseAndAttach(StructureModel model, Guid nodeId)
    {
        // The node is looked up again by id because the model may have been replaced since the
        // panel was built.
        if (model.Find(nodeId) is not { } node || !FileWords.CanAttach(node)) return;

        var app = (App)Application.Current;
        var path = await app.OpenPath(PickerPurpose.AttachFile);
        if (path is null) return;
        try
        {
            var attached = node.ShallowCopy();
            attached.ApplyAttachment(IoPath.GetFileName(path), path, await File.ReadAllBytesAsync(path));
            // The asset is stored before the model is replaced, so the node never points at an
            // asset id that has not been written yet.
            if (_assets is FileAssetStore store) await store.StoreAsync(attached);
            model.Replace(attached);
            // Offered only when an editor exists, and said plainly: placeholders don't reach the real
            // document until then.
            var office = FileWords.OfficeApp(attached);
            // The richer toast, with its Open action, appears only when placeholders are resolved
            // and the editor's program exists on disk; otherwise a plain confirmation is shown.
            if (_assets is not null && FileWords.ResolvesPlaceholders(attached)
                && office is not null && File.Exists(office.Path))
            {
                app.Toasts.Show(new ToastRequest($"Attached {attached.FileSourceName}",
                    "Apply fills in its placeholders from Defaults; edit it in Word to choose what each one means.",
                    Severity: ToastSeverity.Info, Duration: TimeSpan.FromSeconds(8),
                    Actions: [new ToastAction($"Open in {office.Name}", false, () => OpenInOffice(attached))]));
            }
            else
            {
                app.Toasts.Show($"Attached {attached.FileSourceName}.");
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            await Tell("Could not attach the file", ex.Message);
        }
    }

    private async Task Tell(string title, string message)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = new TextBlock { Text = message, Style = (Style)Application.Current.Resources["BodyTextBlockStyle"], TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = "OK",
            RequestedTheme = ((App)Application.Current).ActualTheme,
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// The Open surface: when the imported original is on disk, an "Open in…" button whose flyout offers
    /// Open, Open With and Show in Explorer for it; otherwise, when a document is bundled, a button that
    /// opens an editable copy. With neither there is nothing to open - null. <paramref name="say"/> is
    /// how launch failures are reported.
    /// </summary>
    private PrefabButton? OpenIn(StructureModel model, TemplateNode node,
        bool small, Action<string> say)
    {
        var size = small ? PrefabButtonSize.Compact : PrefabButtonSize.Regular;
        // The original is offered only when the node can refresh and its source file exists right
        // now; otherwise the panel falls back to opening a bundled copy, or to nothing.
        if (FileWords.CanRefresh(node) && node.FileSourcePath is { } original && File.Exists(original))
        {
            var open = new MenuFlyoutItem { Text = "Open" };
            var openWith = new MenuFlyoutItem { Text = "Open With…" };
            var reveal = new MenuFlyoutItem { Text = "Show in Explorer" };
            open.Click += (_, _) => Launch(original, null, say);
            // The Windows dialog for choosing a program, pointed at the file (rundll32 is how Explorer
            // does "Open with").
            openWith.Click += (_, _) => Launch("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {original}", say);
            reveal.Click += (_, _) => new WindowsShell().RevealInExplorer(original);
            var button = PanelParts.Button("Open in…", "\uE8A7", PrefabButtonRole.Secondary, size,
                "Open the original file. Use Update from Source afterwards to bring changes in.");
            button.Flyout = new MenuFlyout { Items = { open, openWith, new MenuFlyoutSeparator(), reveal } };
            return button;
        }
        if (!node.HasFileAsset) return null;
        var copy = PanelParts.Button("Open a Copy…", "\uEDE1", PrefabButtonRole.Secondary, size,
            "Prefab has no original to open for this file, so this saves a copy you can edit");
        copy.Click += async (_, _) => await OpenACopy(node, say);
        return copy;
    }

    /// <summary>
    /// Opens <paramref name="target"/> through Explorer's own association (UseShellExecute). With
    /// arguments it runs a program with them instead - rundll32's "Open with" dialog is the caller.
    /// Launch failures are expected (no association, a vanished target) and reported as a message
    /// rather than swallowed.
    /// </summary>
    private static void Launch(string target, string? arguments, Action<string> say)
    {
        // UseShellExecute makes Windows pick the program by file association; without it, opening
        // a document path would fail because a document is not an executable.
        try { Process.Start(new ProcessStartInfo(target) { Arguments = arguments ?? string.Empty, UseShellExecute = true }); }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        { say($"Could not open it: {ex.Message}"); }
    }

    /// <summary>
    /// Saves the bundled document to <c>%TEMP%\Prefab\open\{id}\{name}</c> and opens it editable.
    /// </summary>
    private async Task OpenACopy(TemplateNode node, Action<string> say)
    {
        if (_assets is not FileAssetStore store)
        {
            say("There is no bundled document to open.");
            return;
        }
        try
        {
            await store.EnsureLoaded();
            var bytes = store.Resolve(node.FileAssetId);
            var name = IoPath.GetFileName(node.FileSourcePath);
            // A missing asset or a source path with no file name leaves nothing that can be
            // written or named, so the user gets the same message as when there is no store.
            if (bytes is null || string.IsNullOrEmpty(name))
            {
                say("There is no bundled document to open.");
                return;
            }
            // Per entry, so two attachments that share a file name can't overwrite each other's copy.
            var directory = IoPath.Combine(IoPath.GetTempPath(), "Prefab", "open", node.Id.ToString("N"));
            Directory.CreateDirectory(directory);
            var path = IoPath.Combine(directory, name);
            // Overwrites any copy left from an earlier open of the same entry, so each open starts
            // from the bundled bytes.
            await File.WriteAllBytesAsync(path, bytes);
            Launch(path, null, say);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or OutOfMemoryException or JsonException or InvalidDataException)
        { say($"Could not open a copy of the document: {ex.Message}"); }
    }

    /// <summary>
    /// A File entry's document: a summary of its placeholders and a preview of the document itself.
    /// With nothing bundled there's nothing to read, and the pane offers to attach a file instead.
    /// </summary>
    private ScrollViewer DocumentPane(StructureModel model, TemplateNode node, FileTypeDefinition type)
    {
        var pane = new StackPanel { Spacing = 20, Padding = new Thickness(16) };
        var office = FileWords.OfficeApp(type);
        var scroll = new ScrollViewer { Content = pane, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Disabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, IsTabStop = false };
        var path = node.FileAssetId is { Length: > 0 } assetId ? _assets?.PathFor(assetId) : null;
        // An asset id whose file is missing on disk is treated the same as no asset, so the attach
        // prompt is shown instead of a preview.
        if (path is null || !File.Exists(path))
        {
            // No document yet means a File entry is empty - attach one.
            var attach = PanelParts.Button("Attach File…", "\uE723", PrefabButtonRole.Secondary, PrefabButtonSize.Regular, null);
            attach.Click += async (_, _) => await ChooseAndAttach(model, node.Id);
            pane.Children.Add(new EmptyState
            {
                Glyph = "\uE8A5",
                Title = "No document yet",
                Message = $"This entry creates {node.Name}, but there is no {office} document behind it, so it would be created empty. Attach one and its placeholders are filled in every time the template is created.",
                Actions = attach,
                Margin = new Thickness(0, 32, 0, 32),
            });
            return scroll;
        }

        var summary = new Card();
        var reading = new StackPanel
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
        pane.Children.Add(summary);

        // The reading note is a placeholder about to be replaced by the document itself.
        pane.Children.Add(reading);

        // Filled before the preview loads, so the placeholder summary shows while the document is
        // still being read.
        FillPlaceholderSummary(summary, model, node, office, null);
        var defined = NodeDetail.DefinedKeys(model.Template, _globalPlaceholders);

        // A failed preview must never fault unobserved.
        async void ShowDocument()
        {
            try
            {
                var preview = await _renderHost.PreviewFileAsync(path);
                // The await can finish after the user has moved to another entry or the panel has
                // unloaded; building the preview then would put a stale document into a pane that
                // belongs to a different selection.
                if (!IsLoaded || !ReferenceEquals(_selected, node)) return;

                // The reading note is taken as the sign this pane is still in the visual tree;
                // once it has no panel parent the pane was replaced and nothing should be added to
                // it.
                if (reading.Parent is not Panel) return;

                var view = new WebView2 { VerticalAlignment = VerticalAlignment.Top, Source = new Uri(preview) };

                var toolbar = new Grid { ColumnSpacing = 6, Margin = new Thickness(0, 0, 0, -12) };
                toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                toolbar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                toolbar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Fills the toolbar with the placeholders the file holds as it stands now.
                void Refresh()
                {
                    try
                    {
                        // The placeholders are read again from the file each time, so the toolbar
                        // matches the document as it is now rather than as it was when the pane
                        // opened.
                        var spans = new DocumentFile(path).HostedPlaceholders().ToList();
                        // Each placeholder is listed once even when the document uses it in
                        // several places.
                        var used = spans.Select(span => span.Canonical).Distinct().ToList();
                        toolbar.Children.Clear();
                        toolbar.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        toolbar.ColumnDefinitions[1].Width = GridLength.Auto;
                        if (used.Count > 0)
                        {
                            toolbar.Children.Add(PanelParts.Text(
                                used.Count == 1 ? "This document uses:" : $"This document uses {used.Count} placeholders:",
                                PrefabFont.Caption, "PrefabTextSecondaryBrush", wrap: true));

                            Grid.SetColumn(toolbar.Children[0], 0);
                            var keys = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
                            foreach (var name in used)
                            {
                                var missing = NodeDetail.IsMissing(name, defined);
                                keys.Children.Add(new Card
                                {
                                    Padding = new Thickness(6, 2, 6, 2),
                                    Background = (Brush)Application.Current.Resources[missing ? "ErrorBackgroundBrush" : "SecondaryBackgroundBrush"],
                                    BorderBrush = (Brush)Application.Current.Resources[missing ? "ErrorBrush" : "TextSecondaryBrush"],
                                    BorderThickness = new Thickness(1),
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Content = PanelParts.Text((missing ? "{" : "") + name + (missing ? "}" : ""),
                                        PrefabFont.Caption, missing ? "PrefabErrorTextBrush" : "PrefabTextSecondaryBrush"),
                                });
                            }
                            toolbar.Children.Add(new ScrollViewer
                            {
                                Content = keys,
                                HorizontalScrollMode = ScrollMode.Auto,
                                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                            });
                            // The key chips go on a second row spanning both columns under the
                            // caption.
                            Grid.SetRow(toolbar.Children[1], 1);
                            Grid.SetColumnSpan(toolbar.Children[1], 2);
                        }
                        // Collapses to nothing for a document that has no placeholders at all.
                        toolbar.Visibility = Show.When(toolbar.Children.Count > 0);
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OutOfMemoryException or InvalidOperationException) { }
                }

                // The null-forgiving operator assumes every previewed document has an editor
                // program; a null office here would throw, and that exception is not among those
                // caught.
                var action = PanelParts.Button($"Open in {office!.Name}…", "\uE8A7", PrefabButtonRole.Secondary,
                    PrefabButtonSize.Compact, $"Open this file in {office.Name}, to add placeholders or make any other change");
                var toolRow = new Grid();
                toolRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                toolRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetColumn(toolbar, 1);
                toolRow.Children.Add(action);
                toolRow.Children.Add(toolbar);
                pane.Children.Add(toolRow);
                pane.Children.Add(view);
                Refresh();
                action.Click += async (_, _) =>
                {
                    var before = File.ReadAllBytes(path);
                    var outcome = await OpenInOffice(node);
                    switch (outcome)
                    {
                        // Compares the bundled file with its bytes from before the editor opened;
                        // a difference means the editor wrote to the bundle, so the user is told
                        // their edits are kept and the preview is rebuilt.
                        case FileOpenOutcome.Returned when File.ReadAllBytes(path) is { } returned &&
                            !returned.SequenceEqual(before):
                            ((App)Application.Current).Toasts.Show(new ToastRequest("Keeping your edits",
                                $"{office.Name} changed {node.Name}. The template may have changed on disk - anything changed there is not in the file, and nothing was overwritten.",
                                Severity: ToastSeverity.Warning));
                            // The old toolbar row and view are removed before ShowDocument adds
                            // fresh ones.
                            pane.Children.Remove(view);
                            view.Close();
                            pane.Children.Remove(toolRow);
                            ShowDocument();
                            break;
                        case FileOpenOutcome.Returned:
                            pane.Children.Remove(view);
                            view.Close();
                            pane.Children.Remove(toolRow);
                            ShowDocument();
                            break;
                        case FileOpenOutcome.Open:
                        default:
                            // While the document is still open elsewhere, the preview is taken
                            // down and the reading note comes back, so the pane never shows
                            // content that may be out of date.
                            pane.Children.Remove(view);
                            view.Close();
                            pane.Children.Remove(toolRow);
                            reading.Visibility = Visibility.Visible;
                            break;
                    }
                };

                // The reading note is hidden but stays in the pane, because the parent check above
                // relies on it.
                reading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                or OutOfMemoryException or InvalidDataException or System.Xml.XmlException)
            {
                if (IsLoaded && ReferenceEquals(_selected, node))
                {
                    reading.Visibility = Visibility.Collapsed;
                    AddDocumentNote(pane, "Too large or too complex to preview here.");
                }
            }
        }

        ShowDocument();
        return scroll;
    }
}
