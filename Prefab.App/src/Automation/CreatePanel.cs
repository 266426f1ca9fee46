using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Prefab.App.DesignSystem;
using Prefab.Core.Deploy;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Prefab.App.Automation;

/// <summary>“When You Create”: where a template's files go -
/// <see cref="AutomationModel.Template"/>'s <c>DestinationPath</c> /
/// <c>DestinationIsFixed</c> – and the two bits of <c>Create</c>'s placeholder handling that sit
/// with it: whether a folder that already exists is built into rather than copied as “... 01”
/// (<c>UseExistingFolders</c>), and whether those values are there the next time the prompt
/// opens (<see cref="AutomationModel.RemembersValues"/>).</summary>
public sealed partial class CreatePanel
{
    public StackPanel View { get; }

    /// <summary>The folder picker the “Choose…” buttons run. Tests swap it for a fixed folder -
    /// asking the real <see cref="FolderPicker"/> suspends on a modal window no automated run
    /// dismisses.</summary>
    public CreatePanel(Func<AutomationModel?> model,
        Func<string?, Task<string?>>? chooseFolder = null)
    {
        _model = model;
        // Without an injected picker the real FolderPicker runs against the app window.
        _chooseFolder = chooseFolder ?? AskForFolderAsync;
        _existing.Toggled += delegate
        {
            // _filling is set while Show copies the model into the switches, so those programmatic
            // changes are not written back as edits.
            if (!_filling) _model()?.SetUseExistingFolders(_existing.IsOn);
        };
        _remember.Toggled += delegate
        {
            // A fresh store is handed over on every toggle rather than one kept by the panel.
            if (!_filling) _model()?.SetRemembersValues(_remember.IsOn, new VariableValueStore());
        };
        _reveal.Toggled += delegate
        {
            if (!_filling) _model()?.SetRevealInFinder(_reveal.IsOn);
        };

        var usingExisting = new FormRow
        {
            Title = "Use existing folders",
            Help = "Fill in folders already there - no numbered copies.",
            Layout = FormRowLayout.Trailing,
            Content = _existing,
        };
        ToolTipService.SetToolTip(usingExisting,
            "A folder that already exists is built into rather than copied as “Name 01”, all " +
            "the way down. Files already there are never touched.");
        _rememberRow = new() { Title = "Remember values", Layout = FormRowLayout.Trailing, Content = _remember };
        ToolTipService.SetToolTip(_rememberRow,
            "Off, the prompt starts from the defaults every time and nothing typed is kept. One " +
            "placeholder can also be switched off on its own, under its Advanced Settings.");
        var reveal = new FormRow { Title = "Show in Explorer", Help = "Shows the new folder in Explorer once it's created.", Layout = FormRowLayout.Trailing, Content = _reveal };

        _straightIn.Toggled += delegate
        {
            if (!_filling) _model()?.SetDestinationIsFixed(_straightIn.IsOn);
        };
        _straightInRow = new()
        {
            Title = "Create here without asking",
            Layout = FormRowLayout.Trailing,
            Content = _straightIn,
            Margin = new(0, 4, 0, 0),
            Visibility = Visibility.Collapsed,
        };

        var folderSection = new StackPanel { Spacing = 8, Children =
        {
            PaneFields.Line("Create in", PrefabFont.BodyStrong, "PrefabTextPrimaryBrush"),
            _folder,
            _straightInRow,
        } };

        View = new() { Children =
        {
            new SectionHeader { Title = "When You Create", Margin = new(0, 0, 0, 12) },
            folderSection,
            Divider(),
            usingExisting,
            Divider(),
            _rememberRow,
            Divider(),
            reveal,
        } };
    }

    /// <summary>Forgets what was drawn and asked for, and reads the library's remember setting
    /// again, so the next <see cref="Show"/> draws everything afresh.</summary>
    public void Reload()
    {
        _known = null;
        _asking = null;
        // A NUL string never equals any key DrawCreateIn builds ("none" or id/path/reachable), so
        // the next draw always rebuilds the folder row.
        _drawn = "\0";
        // Read once here, not on every Show, so the help text tracks the library setting only
        // after a Reload.
        _libraryRemembers = new VariableValueStore().IsRemembering;
    }

    public void Show(AutomationModel model)
    {
        var template = model.Template;
        _filling = true;
        try
        {
            // The three switches are set inside one _filling window; the finally clears it even if
            // a setter throws, otherwise every later toggle would be ignored.
            _existing.IsOn = template.UseExistingFolders;
            _remember.IsOn = model.RemembersValues;
            _reveal.IsOn = template.RevealInFinder;
        }
        finally
        {
            _filling = false;
        }
        _rememberRow.Help = _libraryRemembers
            ? "Start each field with what was typed last time."
            : "Off for every template, in Settings.";
        DrawCreateIn(template);
    }

    private readonly Func<AutomationModel?> _model;
    private readonly Func<string?, Task<string?>> _chooseFolder;
    private readonly StackPanel _folder = new() { Spacing = 8 };
    private readonly ToggleSwitch _straightIn = ActionFields.Switch(false);
    private readonly ToggleSwitch _existing = ActionFields.Switch(false);
    private readonly ToggleSwitch _remember = ActionFields.Switch(true);
    private readonly ToggleSwitch _reveal = ActionFields.Switch(true);
    private readonly FormRow _straightInRow;
    private readonly FormRow _rememberRow;
    private string _drawn = "\0";
    private bool _filling;
    private bool _libraryRemembers = true;

    /// <summary>
    /// Last resolved folder for a template id and path; reused so a redraw keeps the answer Ask
    /// produced instead of guessing again.
    /// </summary>
    private (Guid, string, CreateInFolder)? _known;
    /// <summary>
    /// Guards Ask so repeated draws of the same template and path start it only once; a new
    /// template or path starts a new one.
    /// </summary>
    private (Guid, string)? _asking;          // the folder already asked for, so a redraw does not again

    private void DrawCreateIn(Template template)
    {
        // An empty DestinationPath counts as no destination, the same as null.
        var path = template.DestinationPath is { Length: > 0 } destination ? destination : null;
        var fixedIt = template.DestinationIsFixed ?? false;

        CreateInFolder? folder = null;
        if (path is not null)
        {
            if (_known is (var id, var known, var last) && id == template.Id && known == path)
            {
                // The cached reachability is kept; only IsFixed is refreshed because it can change
                // without the path changing.
                folder = last with { IsFixed = fixedIt };
            }
            else
            {
                // Until Ask reports back, a fully qualified path is assumed reachable and a
                // relative one is shown as gone.
                folder = new(path, fixedIt, IsReachable: System.IO.Path.IsPathFullyQualified(path));

                if (_asking is not (var who, var pathAsked) || who != template.Id || pathAsked != path)
                {
                    _asking = (template.Id, path);
                    Ask(template, path);
                }
            }
        }
        // "Create here without asking" only makes sense once a folder is chosen, so it hides when
        // there is none.
        _straightInRow.Visibility = folder is null ? Visibility.Collapsed : Visibility.Visible;
        _straightInRow.Help = fixedIt
            ? "Create goes straight in. Explorer still creates wherever you right-click."
            : "Create opens the folder picker here.";

        // Turning it off clears IsFixed only - DestinationPath deliberately stays, so turning
        // it back on again needs no new folder.
        _filling = true;
        try { _straightIn.IsOn = fixedIt; }
        finally { _filling = false; }

        // The key leaves IsFixed out, so flipping the switch updates the toggle and help text
        // without rebuilding the row.
        var shown = folder is null ? "none" : $"{template.Id}\n{folder.Path}\n{folder.IsReachable}";
        if (shown == _drawn) return;
        _drawn = shown;

        // Reaching this point means the id, path or reachability changed, so the old row or prompt
        // is replaced whole.
        _folder.Children.Clear();
        if (folder is not null)
        {
            _folder.Children.Add(FolderRow(CreateInSummary.For(folder)));
            return;
        }
        _folder.Children.Add(ActionFields.Note(
            "Create asks where, every time. Choose a folder to start there, or to go straight in."));
        var choose = new PrefabButton
        {
            Content = "Choose Folder…", Size = PrefabButtonSize.Small,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        choose.Click += async delegate { await ChooseAsync(); };
        _folder.Children.Add(choose);
    }

    /// <summary>Checks the folder off the UI thread - a sleeping disc or a network drive must not
    /// freeze the window - then keeps the answer in <see cref="_known"/> and draws it.</summary>
    private async void Ask(Template template, string path)
    {
        var folder = await Task.Run(template.DestinationFolder);
        // A later template or path, or a Reload, has asked again since; this answer is stale.
        if (folder is null || _asking != (template.Id, path)) return;
        _known = (template.Id, path, folder);
        if (_model() is { } model) DrawCreateIn(model.Template);
    }

    private Grid FolderRow(CreateInSummary summary)
    {
        var glyph = new FontIcon
        {
            Glyph = summary.IsThere ? "\uE8D5" : "\uE9CE", FontSize = 13, Width = 16,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Themed.Bind(glyph, IconElement.ForegroundProperty,
            summary.IsThere ? "PrefabDomainFolderBrush" : "PrefabWarningBrush");
        // The glyph is decoration; the name and detail text carry the meaning for screen readers.
        AutomationProperties.SetAccessibilityView(glyph, AccessibilityView.Raw);

        var name = PaneFields.Line(summary.Name, PrefabFont.Callout, "PrefabTextPrimaryBrush");
        name.TextWrapping = TextWrapping.NoWrap;
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        var label = new StackPanel
        {
            Spacing = 1, VerticalAlignment = VerticalAlignment.Center, Children = { name },
        };
        // A reachable root has an empty Detail and gets no second line; an unreachable folder
        // always shows the Gone text.
        if (summary.IsThere && summary.Detail.Length > 0)
        {
            label.Children.Add(new HeadTrimmedText(summary.Detail));
        }
        else if (!summary.IsThere)
        {
            label.Children.Add(PaneFields.Line(summary.Detail, PrefabFont.Caption, "PrefabTextSecondaryBrush"));
        }
        ToolTipService.SetToolTip(label, summary.FullPath);

        var choose = new PrefabButton
        {
            Content = "Change…", Size = PrefabButtonSize.Small, VerticalAlignment = VerticalAlignment.Center,
        };
        choose.Click += async delegate { await ChooseAsync(); };
        var ask = new PrefabButton
        {
            Role = PrefabButtonRole.Quiet, Size = PrefabButtonSize.Small, IconOnly = true,
            Glyph = "\uEA39", Content = "Ask Where Every Time", VerticalAlignment = VerticalAlignment.Center,
        };
        // Only the destination is cleared here; redrawing is left to the model's own change
        // handling.
        ask.Click += delegate { _model()?.ClearDestination(); };

        // Column 0 is the glyph's by default, so only the others are set.
        Grid.SetColumn(label, 1); Grid.SetColumn(choose, 2); Grid.SetColumn(ask, 3);
        var row = new Grid { ColumnSpacing = 8 };
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        // The star column takes what the auto-sized glyph and buttons leave, which is the width
        // HeadTrimmedText fits the path into.
        row.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.Children.Add(glyph); row.Children.Add(label); row.Children.Add(choose); row.Children.Add(ask);
        return row;
    }

    /// <summary>Fits one line into the width it is given by cutting characters off the start
    /// and putting an ellipsis in front, so the end of a long path stays readable.</summary>
    private sealed class HeadTrimmedText : Grid
    {
        private readonly string _whole;
        private readonly TextBlock _shown;
        private readonly TextBlock _measure;

        public HeadTrimmedText(string text)
        {
            _whole = text;
            _shown = PaneFields.Line(text, PrefabFont.Caption, "PrefabTextSecondaryBrush");
            _shown.TextWrapping = TextWrapping.NoWrap;
            // A separate hidden TextBlock measures candidates so the visible text changes only
            // once, when the fitting string is found.
            _measure = new TextBlock { TextWrapping = TextWrapping.NoWrap }.With(PrefabFont.Caption);
            Children.Add(_shown);
            // Fitting runs on size changes, so a narrower pane trims more and a wider one restores
            // characters.
            SizeChanged += (_, args) => Fit(args.NewSize.Width);
        }

        /// <summary>Never asks for more width than is available, so a long path leaves room for
        /// the buttons beside it.</summary>
        protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
        {
            var wanted = base.MeasureOverride(availableSize);
            // Under an infinite width the natural width is kept; the text cannot be trimmed
            // without a finite limit.
            return new(double.IsInfinity(availableSize.Width)
                    ? wanted.Width : Math.Min(wanted.Width, availableSize.Width), wanted.Height);
        }

        private void Fit(double width)
        {
            if (width <= 0) return;       // not arranged yet - the first non-zero width redraws it
            var shown = _whole;
            // Drops one more leading character per pass until it fits; this measures up to once
            // per character, so cost grows with path length. If nothing fits, the result is "…"
            // plus the last character.
            for (var cut = 1; Measured(shown) > width && cut < _whole.Length; cut++)
                shown = "…" + _whole[cut..];
            if (_shown.Text != shown) _shown.Text = shown;
        }

        /// <summary>The unconstrained width of <paramref name="text"/> in this line's font.</summary>
        private double Measured(string text)
        {
            _measure.Text = text;
            _measure.Measure(new(double.PositiveInfinity, double.PositiveInfinity));
            return _measure.DesiredSize.Width;
        }
    }

    private async Task ChooseAsync()
    {
        // The current destination is passed as a starting point; the injected chooser decides
        // whether to use it.
        var chosen = await _chooseFolder(_model()?.Template.DestinationPath);
        // A cancelled or empty choice leaves the destination unchanged.
        if (chosen is { Length: > 0 }) _model()?.SetDestination(chosen);
    }

    internal static async Task<string?> AskForFolderAsync(string? current)
    {
        // With no main window there is no handle to own the picker, so this counts as a cancel.
        if (App.Window is not { } window) return null;
        // A FolderPicker needs at least one FileTypeFilter entry; "*" lets every folder be picked.
        var picker = new FolderPicker { CommitButtonText = "Choose", FileTypeFilter = { "*" } };
        // In a WinUI 3 desktop app the picker has no window of its own and must be given the
        // owner's handle before it is shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));
        return (await picker.PickSingleFolderAsync())?.Path;
    }

    private static Rectangle Divider()
    {
        var rule = new Rectangle { Height = 1, Margin = new(0, 12, 0, 12) };
        Themed.Bind(rule, Shape.FillProperty, "PrefabStrokeHairlineBrush");
        return rule;
    }
}
