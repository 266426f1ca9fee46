/*
 * Builds the editing pane for one action definition. The Header holds the name field, a usage
 * badge, an on switch, any caller-supplied controls and a delete button. The Body holds trigger
 * cards, optional which-files fields, action-type tiles and their parameter fields. Every edit is
 * sent as a mutation through the options' Update callback, and Show repaints the header from a
 * definition and its usage count. Before a trigger or type change, the focused choice panel is
 * stored in the static _refocus, and the constructor of a later editor restores that focus once
 * the panel loads.
 */
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Prefab.App.Automation;

public sealed class ActionEditorOptions
{
    /// <summary>
    /// Singular and plural nouns for UsageText; for example, a count of 3 gives "Used in 3 places".
    /// </summary>
    public (string One, string Other) UsageUnit { get; init; } = ("place", "places");
    public string UnusedHint { get; init; } = "Attach it to a folder or file in Structure";
    public IReadOnlyList<UIElement> HeaderActions { get; init; } = [];
    /// <summary>
    /// Takes a mutation to apply to the definition and a flag: trigger and action-type choices pass
    /// true, while typing, the switch and field edits pass false.
    /// </summary>
    public required Action<Action<ActionDefinition>, bool> Update { get; init; }
    public required Action Delete { get; init; }
    public AppSettings? Settings { get; init; }
}

public sealed class ActionEditor
{
    /// <summary>
    /// Shared by every editor: which choice panel ("cards" or "tiles") had focus, and with what
    /// state, before a change. Refocus uses it up once.
    /// </summary>
    static (string Panel, FocusState State)? _refocus;
    /// <summary>
    /// Header width at or above which the usage badge stays visible; a narrower header collapses
    /// it.
    /// </summary>
    const double RoomForUsage = 400;

    readonly ActionEditorOptions _options;
    readonly TextBox _name;
    readonly Badge _usage = new();

    public ActionEditor(ActionDefinition definition, ActionEditorOptions options)
    {
        _options = options;
        // Chooses the switch hint and is handed to the parameter fields and the type tiles.
        var watching = definition.Trigger.IsWatching;
        _name = PaneFields.With(new TextBox { Text = definition.Name, PlaceholderText = "Action name", Style = PaneFields.BareTextBoxStyle, MinHeight = 24 },
            PrefabFont.Title);
        AutomationProperties.SetName(_name, "Action name");
        PaneFields.WhenTyped(_name, () => options.Update(edited => { edited.Name = _name.Text; }, false));

        Header = BuildHeader(definition, watching);

        // Declared before it is assigned so the card callback can read this same panel when a card
        // is chosen.
        ChoicePanel? cards = null;
        cards = TriggerFields.Cards(definition, chosen => ChangeTrigger(chosen, Focus("cards", cards)));

        Body = new StackPanel { Spacing = 24 };
        Body.Children.Add(Group("When It Runs", cards));
        if (definition.Trigger is ActionTrigger.WhenFileAddedTrigger wheneverFileAdded)
        {
            // The reader only exists after WhichFiles returns, so the change callback reaches it
            // through this variable. The null-forgiving call relies on changes arriving after the
            // assignment below.
            Func<ActionTrigger>? read = null;
            var (whichFiles, whichFilesRead) = TriggerFields.WhichFiles(wheneverFileAdded,
                () => options.Update(edited => { edited.Trigger = read!(); }, false));
            read = whichFilesRead;
            Body.Children.Add(whichFiles);
        }

        var parameters = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
        // readType rebuilds the action type from the parameter fields; both the field subscription
        // and the tile chooser call it.
        var readType = ActionFields.Build(definition.ActionType, parameters,
            new ActionFieldsOptions { Watching = watching, Settings = options.Settings, AppChosen = TakeAppName });
        Fields.Subscribe(parameters, () => options.Update(edited => { edited.ActionType = readType(); }, false));

        ChoicePanel? tiles = null;
        // The discard starts ChooseAsync without awaiting it, so the tile click returns at once.
        tiles = ActionTypes.Tiles(definition.ActionType, watching, kind => _ = ChooseAsync(kind, tiles!, readType));
        Body.Children.Add(Group("What It Does", new StackPanel { Spacing = 12, Children = { tiles!, parameters } }));

        // Restores focus that an earlier editor stored, if there is any.
        Refocus(cards, tiles);
    }

    public PaneDetailHeader Header { get; }

    public StackPanel Body { get; }

    /// <summary>
    /// Disabled actions swap the action-domain tint and fill for tertiary text and plain control
    /// fill. A count of 0 shows "Not used yet" with the unused hint as its tooltip; any other count
    /// repeats the badge text as the tooltip.
    /// </summary>
    public void Show(ActionDefinition definition, int usageCount)
    {
        Header.Glyph = ActionGlyph.For(definition.ActionType);
        Header.Subtitle = ActionSummary.Name(definition);
        Header.TintKey = definition.Enabled ? "PrefabDomainActionBrush" : "PrefabTextTertiaryBrush";
        Header.TileFillKey = definition.Enabled ? "PrefabDomainActionFillBrush" : "PrefabFillControlBrush";
        _usage.Text = UsageText(usageCount, _options.UsageUnit);
        ToolTipService.SetToolTip(_usage, usageCount == 0 ? _options.UnusedHint : _usage.Text);
    }

    PaneDetailHeader BuildHeader(ActionDefinition definition, bool watching)
    {
        var turnOn = ActionFields.Switch(definition.Enabled);
        AutomationProperties.SetName(turnOn, "On");
        // Say what switching it off does for this kind of trigger
        const string enabledHint = "Off: files that arrive are left alone";
        const string firingHint = "Off: skipped when you create";
        var onHint = watching ? enabledHint : firingHint;
        ToolTipService.SetToolTip(turnOn, onHint);
        // Hint keyboard users too - ToolTip is pointer-only
        AutomationProperties.SetHelpText(turnOn, onHint);
        turnOn.Toggled += (_, _) => _options.Update(edited => { edited.Enabled = turnOn.IsOn; }, false);
        var onLabel = PaneFields.Line("On", PrefabFont.Callout, "PrefabTextSecondaryBrush");
        onLabel.VerticalAlignment = VerticalAlignment.Center;
        // Hidden from automation because the switch already carries the name "On".
        AutomationProperties.SetAccessibilityView(onLabel, AccessibilityView.Raw);

        var delete = new PrefabButton
        {
            Role = PrefabButtonRole.Quiet,
            IconOnly = true,
            IsDestructive = true,
            Glyph = "\uE74D",
            Content = "Delete Action",
        };
        delete.Click += (_, _) => _options.Delete();

        var trailing = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        trailing.Children.Add(_usage);
        trailing.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { onLabel, turnOn } });
        // Caller-supplied controls sit between the on switch and delete.
        foreach (var action in _options.HeaderActions) trailing.Children.Add(action);
        trailing.Children.Add(delete);

        var header = new PaneDetailHeader
        {
            TitleContent = NameField(_name),
            Trailing = trailing,
        };
        // Checked on every resize; for example, a width of 380 hides the badge and a width of 400
        // shows it.
        header.SizeChanged += (_, _) => _usage.Visibility = header.ActualWidth >= RoomForUsage ? Visibility.Visible : Visibility.Collapsed;
        return header;
    }

    // The slot is empty at rest, tinted on hover and filled on focus; its negative left
    // margin offsets its own padding
    static Border NameField(TextBox name)
    {
        var field = new Border
        {
            Padding = new Thickness(6, 0, 6, 0),
            Margin = new Thickness(-6, 0, 0, 0),
            CornerRadius = new CornerRadius(6),
            Child = name,
        };
        // Captured by the handlers below; in Paint, focus wins over hover.
        bool focused = false, hovering = false;
        name.GotFocus += (_, _) => { focused = true; Paint(); };
        name.LostFocus += (_, _) => { focused = false; Paint(); };
        field.PointerEntered += (_, _) => { hovering = true; Paint(); };
        field.PointerExited += (_, _) => { hovering = false; Paint(); };
        void Paint() => field.Background = focused ? Themed.Brush(field, "PrefabFillControlBrush")
            : hovering ? Themed.Brush(field, "PrefabFillQuietHoverBrush") : null;
        return field;
    }

    static StackPanel Group(string title, FrameworkElement content) => new()
    {
        Spacing = 12,
        Children = { new SectionHeader { Title = title, Kind = SectionHeaderKind.Heading }, content },
    };

    /// <summary>
    /// Stores the focus before calling Update, which passes true. Choosing a non-watching trigger
    /// while the action acts on files also resets the type to RevealInFinder, renaming it only if
    /// the name is untouched.
    /// </summary>
    void ChangeTrigger(ActionTrigger chosen, (string Panel, FocusState State)? focus)
    {
        _refocus = focus;
        _options.Update(edited =>
        {
            edited.Trigger = chosen;
            // An action that works on files needs a watching trigger, so without one it
            // falls back to revealing
            if (chosen.IsWatching || !edited.ActionType.ActsOnFiles) return;
            edited.ActionType = ActionKinds.DefaultType(ActionKind.RevealInFinder);
            if (ActionKinds.NameIsUntouched(edited.Name))
                edited.Name = ActionKinds.DefaultName(ActionKind.RevealInFinder);
        }, true);
    }

    /// <summary>
    /// OpenInApp opens an app picker first; any other kind that already matches the current type
    /// returns with nothing changed or stored.
    /// </summary>
    async Task ChooseAsync(ActionKind kind, ChoicePanel tiles, Func<ActionType> current)
    {
        // Which tile had focus, captured before the re-render takes it
        var focus = Focus("tiles", tiles);
        if (kind == ActionKind.OpenInApp)
        {
            var app = await AppPicker.ChooseAsync(tiles.XamlRoot);
            if (app is null)
            {
                // After a cancel, only the tile that matches the unchanged current type shows as
                // chosen.
                foreach (var choice in tiles.Children.OfType<ChoiceTile>())
                    choice.Show(choice.Tag is ActionKind k && ActionKinds.Matches(k, current()));
                return;
            }
            _refocus = focus;
            _options.Update(edited =>
            {
                var untouched = ActionKinds.NameIsUntouched(edited.Name);
                // An existing OpenInApp type is deep-copied with only its path and app name
                // replaced, so its other settings carry over; any other type becomes a fresh
                // OpenInApp.
                edited.ActionType = edited.ActionType.DeepCopy() is ActionType.OpenInAppAction open
                    ? open with { BundleIdentifier = app.Path, AppName = app.Name }
                    : new ActionType.OpenInAppAction { BundleIdentifier = app.Path, AppName = app.Name };
                if (untouched) edited.Name = "Open in " + app.Name;
            }, true);
            return;
        }

        if (ActionKinds.Matches(kind, current())) return;

        _refocus = focus;
        _options.Update(edited =>
        {
            edited.ActionType = ActionKinds.DefaultType(kind);
            if (ActionKinds.NameIsUntouched(edited.Name)) edited.Name = ActionKinds.DefaultName(kind);
        }, true);
    }

    // A name the user hasn't changed follows the chosen app
    void TakeAppName(string app)
    {
        // Leaves a name the user has edited alone.
        if (!ActionKinds.NameIsUntouched(_name.Text)) return;
        _name.Text = "Open in " + app;
    }

    /// <summary>
    /// Uses the first ChoiceButton whose state is not Unfocused. A keyboard-focused tile gives
    /// ("tiles", Keyboard); with no focused button, the result is null.
    /// </summary>
    static (string Panel, FocusState State)? Focus(string name, ChoicePanel set)
    {
        var chosen = set.Children.OfType<ChoiceButton>().Select(choice => choice.FocusState)
            .FirstOrDefault(found => found != FocusState.Unfocused);
        return chosen != FocusState.Unfocused ? (name, chosen) : null;
    }

    static void Refocus(ChoicePanel? cards, ChoicePanel? tiles)
    {
        // Cleared at once, so only one editor uses a stored focus.
        if (_refocus is not ({ } panel, var state)) return;
        _refocus = null;
        var target = panel == "cards" ? cards : tiles;
        // Waits for Loaded because the panel is not in the tree during construction; if Chosen is
        // null, nothing gets focus.
        target!.Loaded += (_, _) => target.Chosen?.Focus(state);
    }

    public static string UsageText(int count, (string One, string Other) unit) => count switch
    {
        0 => "Not used yet",
        1 => $"Used in 1 {unit.One}",
        _ => $"Used in {count} {unit.Other}",
    };
}
