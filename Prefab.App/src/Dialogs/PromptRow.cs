using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Dialogs;

/// <summary>A field with its label, the hint that says what is wrong, and the marks that show it.</summary>
public sealed class PromptRow {
    private const double HelpGap = 3;

    private readonly TextBlock _note;
    private readonly FontIcon _mark;

    public PromptRow(TemplateVariable variable, PromptField field) {
        Variable = variable;
        Field = field;

        _mark = new FontIcon {
            Glyph = "\uEA39",
            FontSize = 13,
            Margin = new Thickness(0, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed,
        };
        Themed.Bind(_mark, Microsoft.UI.Xaml.Controls.IconElement.ForegroundProperty, "PrefabDestructiveBrush");
        // The mark is decorative. The refusal reaches a screen reader through the field's help
        // text.
        AutomationProperties.SetAccessibilityView(_mark, AccessibilityView.Raw);

        TextBlock label = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center }.With(PrefabFont.CalloutStrong);
        label.Inlines.Add(new Run { Text = variable.Label.Length > 0 ? variable.Label : "Untitled" });
        Themed.Bind(label, TextBlock.ForegroundProperty, "PrefabTextPrimaryBrush");
        if (!variable.IsRequired) {
            // A trailing run coloured from the label's theme, so it recolours with the theme.
            Run tag = new() { Text = " (optional)", FontWeight = new Windows.UI.Text.FontWeight(PrefabFont.Callout.Weight) };
            // The brush is looked up from the label's theme. Before the label is loaded, that can
            // resolve against the wrong theme, so it is set again on Loaded and on each theme
            // change.
            void Colour() => tag.Foreground = Themed.Brush(label, "PrefabTextSecondaryBrush");
            Colour();
            // Again once loaded and on every theme change.
            label.Loaded += (_, _) => Colour();
            label.ActualThemeChanged += (_, _) => Colour();
            label.Inlines.Add(tag);
        }

        // The traits live on the field's own box, so the label above it is kept out of the automation tree.
        AutomationProperties.SetAccessibilityView(label, AccessibilityView.Raw);

        StackPanel heading = new() {
            Orientation = Orientation.Horizontal,
            Children = { _mark, label },
        };

        _note = PaneFields.Line(string.Empty, PrefabFont.Caption, "PrefabTextSecondaryBrush");
        _note.Margin = new Thickness(0, HelpGap, 0, 0);
        field.View.Margin = new Thickness(0, 4, 0, 0);

        View = new StackPanel { Children = { heading, field.View, _note } };

        // Laid out once here, so help text shows before any problem is set.
        ShowNote();
        // Again once its theme is live, and whenever the theme changes.
        _note.Loaded += (_, _) => ColourNote();
        _note.ActualThemeChanged += (_, _) => ColourNote();
        // A row scrolls into view when its field takes focus.
        View.GotFocus += (_, _) => View.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false });
        field.Changed += () => {
            // A change only clears a shown problem. Edited is raised once per problem, not on
            // every keystroke.
            if (Problem is null)
                return;
            SetProblem(null);
            Edited?.Invoke();
        };
    }

    public TemplateVariable Variable { get; }
    public PromptField Field { get; }
    public FrameworkElement View { get; }

    public string? Problem { get; private set; }

    /// <summary>Raised when the user changes a field that showed a problem.</summary>
    public event System.Action? Edited;

    public bool IsHidden {
        get => View.Visibility == Visibility.Collapsed;
        set => View.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>Show why the last attempt was refused next to the field, in the wording the rules produce.</summary>
    public void SetProblem(string? message) {
        // An empty message counts as no problem, so "" and null behave the same.
        message = message is { Length: > 0 } ? message : null;
        // Repeating the same message does nothing, which keeps help text and marks from being
        // reset needlessly.
        if (message == Problem)
            return;
        Problem = message;

        _mark.Visibility = message is null ? Visibility.Collapsed : Visibility.Visible;
        Field.ShowProblem(message is not null);
        ShowNote();
        // Read next time the field takes focus, which is when it is reached.
        string helpText = message ?? (Variable.HelpText is { Length: > 0 } ? Variable.HelpText : string.Empty);
        AutomationProperties.SetHelpText(Field.FocusTarget, helpText);
    }

    /// <summary>The hint under the field: what is wrong while it is, otherwise whatever guidance the template gave.</summary>
    private void ShowNote() {
        // A problem takes the place of the help text. The note collapses when there is neither.
        string? text = Problem ?? (Variable.HelpText is { Length: > 0 } ? Variable.HelpText : null);
        _note.Text = text ?? string.Empty;
        _note.Visibility = text is null ? Visibility.Collapsed : Visibility.Visible;
        ColourNote();
    }

    /// <summary>Destructive while there is a problem, secondary guidance otherwise - re-resolved when the theme changes.</summary>
    private void ColourNote() =>
        _note.Foreground = Themed.Brush(_note, Problem is null ? "PrefabTextSecondaryBrush" : "PrefabDestructiveTextBrush");

    /// <summary>
    /// How a variable looks when a document is made from it, live, so the designer sees the control that will be asked for
    /// and not the text about it. Display only, so no tab stop.
    /// </summary>
    public static FrameworkElement Preview(TemplateVariable variable, VariableResolver? resolver = null) {
        resolver ??= new VariableResolver("", "");
        // The row is seeded with the resolved default, so the preview shows what a user would
        // first see.
        PromptField field = PromptField.For(variable, resolver.ResolvedDefault(variable), resolver);
        PromptRow row = new(variable, field);
        foreach (Control control in field.Controls)
            control.IsTabStop = false;
        return new PreviewHost {
            Content = row.View,
            IsHitTestVisible = false,
            IsTabStop = false,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Spoken = "How " + (variable.Label.Length > 0 ? variable.Label : "Untitled") + " looks when you create",
        };
    }

    /// <summary>
    /// Speaks the preview's description, then still hides the fields under it: the control under that is for reading
    /// the appearance, so none of it is offered a second time.
    /// </summary>
    private sealed class PreviewHost : ContentControl {
        public string Spoken { get; init; } = string.Empty;

        protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

        private sealed class Peer : FrameworkElementAutomationPeer {
            private readonly PreviewHost _host;

            public Peer(PreviewHost owner) : base(owner) => _host = owner;

            /// <summary>
            /// Reported as an image with no children, so a screen reader announces Spoken once and
            /// does not reach the input controls inside.
            /// </summary>
            protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Image;
            protected override string GetNameCore() => _host.Spoken;
            protected override IList<AutomationPeer> GetChildrenCore() => [];
        }
    }
}
