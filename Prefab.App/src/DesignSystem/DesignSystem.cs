using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.UI.Text;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Prefab.App.DesignSystem;

/// <summary>
/// The head a search card and a settings page share:
/// the deciding tile, the title and the detail (each
/// rest label or, when editable, a field that opens on
/// a click), then the actions and the close button at
/// the edge. The face is a Control so a template can
/// change the arrangement at runtime.
/// </summary>
[Microsoft.UI.Xaml.Markup.ContentProperty(Name = nameof(Actions))]
public sealed class ContentHeader : Control
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(ContentHeader),
            new PropertyMetadata("", Changed));
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(ContentHeader),
            new PropertyMetadata("", Changed));
    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(ContentHeader),
            new PropertyMetadata("", Changed));
    public static readonly DependencyProperty IsEditableProperty =
        DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(ContentHeader),
            new PropertyMetadata(false, Changed));
    public static readonly DependencyProperty TitleLabelProperty =
        DependencyProperty.Register(nameof(TitleLabel), typeof(string), typeof(ContentHeader),
            new PropertyMetadata("Name", Changed));
    public static readonly DependencyProperty DescriptionPromptProperty =
        DependencyProperty.Register(nameof(DescriptionPrompt), typeof(string), typeof(ContentHeader),
            new PropertyMetadata("Add a description", Changed));
    public static readonly DependencyProperty ActionsProperty =
        DependencyProperty.Register(nameof(Actions), typeof(object), typeof(ContentHeader),
            new PropertyMetadata(null, Changed));
    public static readonly DependencyProperty CloseLabelProperty =
        DependencyProperty.Register(nameof(CloseLabel), typeof(string), typeof(ContentHeader),
            new PropertyMetadata("", Changed));
    public static readonly DependencyProperty CloseToolTipProperty =
        DependencyProperty.Register(nameof(CloseToolTip), typeof(string), typeof(ContentHeader),
            new PropertyMetadata("", Changed));

    public int MaxTitleLength { get; set; } = 50;
    public int MaxDescriptionLength { get; set; } = 100;

    private FrameworkElement? _tile;
    private FrameworkElement? _staticLines, _editableLines;
    private TextBlock? _titleText, _descriptionText;
    private Button? _titleButton;
    private TextBlock? _titleButtonText;
    private TextBox? _titleBox;
    private TextBlock? _titleNote;
    private Button? _descriptionButton;
    private TextBlock? _descriptionButtonText;
    private TextBox? _descriptionBox;
    private TextBlock? _descriptionNote;
    private FrameworkElement? _actions;
    private PrefabButton? _close;
    private bool _editingTitle, _editingDescription;
    private UIElement? _watched;
    private PointerEventHandler? _pressedAnywhere;

    public ContentHeader()
    {
        Loaded += (_, _) => WatchPresses(true);
        Unloaded += (_, _) => WatchPresses(false);
    }

    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
    public bool IsEditable { get => (bool)GetValue(IsEditableProperty); set => SetValue(IsEditableProperty, value); }
    public string TitleLabel { get => (string)GetValue(TitleLabelProperty); set => SetValue(TitleLabelProperty, value); }
    public string DescriptionPrompt { get => (string)GetValue(DescriptionPromptProperty); set => SetValue(DescriptionPromptProperty, value); }
    public object? Actions { get => GetValue(ActionsProperty); set => SetValue(ActionsProperty, value); }
    public string CloseLabel { get => (string)GetValue(CloseLabelProperty); set => SetValue(CloseLabelProperty, value); }
    public string CloseToolTip { get => (string)GetValue(CloseToolTipProperty); set => SetValue(CloseToolTipProperty, value); }

    /// <summary>Raised with a new title the moment the field closes.</summary>
    public event EventHandler<string>? TitleEdited;
    /// <summary>Raised with a new detail the moment the field closes.</summary>
    public event EventHandler<string>? DescriptionEdited;
    /// <summary>Raised when the close button is clicked.</summary>
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Why a typed title is refused, or null when it will
    /// be kept: empty is refused, and past the limit is
    /// refused rather than cut short. The title read out is
    /// the reason, so no second line is needed.
    /// </summary>
    public static string? TitleProblem(string title, int limit = 50)
    {
        // Length is checked before blankness, so an over-long run of spaces reports the limit
        // rather than a missing name.
        if (title.Length > limit)
            return $"{limit} characters at most";
        if (string.IsNullOrWhiteSpace(title))
            return "A name is needed";
        return null;
    }

    /// <summary>
    /// Why a typed description is refused, or null when it
    /// will be kept. The detail may be empty, so only too
    /// long is refused.
    /// </summary>
    public static string? DescriptionProblem(string description, int limit = 100)
        => description.Length > limit ? $"{limit} characters at most" : null;

    /// <summary>
    /// The count to show while a field has use in hand,
    /// which is only the last ten before the limit - so it
    /// never reads as a complaint. Null while plenty remains,
    /// which keeps the field one line deep most of the time.
    /// </summary>
    public static string? LengthNote(int count, int limit)
        => count >= limit - 10 ? $"{count}/{limit}" : null;

    /// <summary>
    /// Folds in a pending edit and collapses the fields, for
    /// a presentation that is about to be read again: the
    /// ordering strip refreshes once the rename or re-word
    /// settles. Returns whichever value the committing call
    /// should apply, or null.
    /// </summary>
    public (string? Title, string? Description) TakePendingEdits()
    {
        string? title = null, description = null;
        if (_editingTitle && _titleBox != null)
        {
            var text = _titleBox.Text.Trim();
            // Unlike CommitTitle, this sets neither Title nor raises TitleEdited; the caller
            // applies the returned value. A refused title is dropped and the field closes anyway.
            if (TitleProblem(text, MaxTitleLength) == null && text != Title)
                title = text;
            _editingTitle = false;
        }
        if (_editingDescription && _descriptionBox != null)
        {
            var text = _descriptionBox.Text.Trim();
            if (DescriptionProblem(text, MaxDescriptionLength) == null && text != Description)
                description = text;
            _editingDescription = false;
        }
        // Show runs once after both flags are cleared, so both fields collapse in a single pass.
        Show();
        return (title, description);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _tile = GetTemplateChild("Tile") as FrameworkElement;
        _staticLines = GetTemplateChild("StaticLines") as FrameworkElement;
        _editableLines = GetTemplateChild("EditableLines") as FrameworkElement;
        _titleText = GetTemplateChild("TitleText") as TextBlock;
        _descriptionText = GetTemplateChild("DescriptionText") as TextBlock;
        _titleButton = GetTemplateChild("TitleButton") as Button;
        _titleButtonText = GetTemplateChild("TitleButtonText") as TextBlock;
        _titleBox = GetTemplateChild("TitleBox") as TextBox;
        _titleNote = GetTemplateChild("TitleNote") as TextBlock;
        _descriptionButton = GetTemplateChild("DescriptionButton") as Button;
        _descriptionButtonText = GetTemplateChild("DescriptionButtonText") as TextBlock;
        _descriptionBox = GetTemplateChild("DescriptionBox") as TextBox;
        _descriptionNote = GetTemplateChild("DescriptionNote") as TextBlock;
        _actions = GetTemplateChild("ActionsPresenter") as FrameworkElement;
        _close = GetTemplateChild("CloseButton") as PrefabButton;

        if (_titleButton != null) _titleButton.Click += (_, _) => BeginTitle();
        if (_descriptionButton != null) _descriptionButton.Click += (_, _) => BeginDescription();
        if (_titleBox != null)
        {
            _titleBox.KeyDown += (_, args) => OnFieldKey(args, true);
            _titleBox.TextChanged += (_, _) => ShowNotes();
            // Losing focus commits without moving focus, since focus is already going somewhere
            // else.
            _titleBox.LostFocus += (_, _) => CommitTitle(false);
        }
        if (_descriptionBox != null)
        {
            _descriptionBox.KeyDown += (_, args) => OnFieldKey(args, false);
            _descriptionBox.TextChanged += (_, _) => ShowNotes();
            _descriptionBox.LostFocus += (_, _) => CommitDescription(false);
        }
        if (_close != null)
            _close.Click += (_, _) => CloseRequested?.Invoke(this, EventArgs.Empty);

        Show();
    }

    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs change)
        => ((ContentHeader)sender).Show();

    /// <summary>
    /// A press anywhere but on an open field closes it with
    /// what was typed - the same verb a press on rest already
    /// uses to reveal a field, so leaving that way settles
    /// the field the same way rather than asking the judge to
    /// leave first and find somewhere else to press. Return
    /// and Escape stay as they were. The watch rides the
    /// window's content, which is as far out a press can
    /// still be this control's business.
    /// </summary>
    private void WatchPresses(bool watch)
    {
        // Any earlier watch is removed first, so a reload or a second Loaded never leaves two
        // handlers on the same content.
        if (_watched != null && _pressedAnywhere != null)
        {
            _watched.RemoveHandler(UIElement.PointerPressedEvent, _pressedAnywhere);
            _watched = null;
        }
        // Unloading, or a root whose content is not a UIElement, leaves nothing watched.
        if (!watch || XamlRoot?.Content is not UIElement content) return;
        // The delegate is created once and kept, because RemoveHandler needs the same instance
        // that AddHandler was given.
        _pressedAnywhere ??= OnPressedAnywhere;
        // handledEventsToo is true so presses that buttons and other controls already handled
        // still reach this watch; without it a click on another button would leave the field open.
        content.AddHandler(UIElement.PointerPressedEvent, _pressedAnywhere, true);
        _watched = content;
    }

    private void OnPressedAnywhere(object sender, PointerRoutedEventArgs args)
    {
        // With no field open, every press in the window returns here at once.
        if (!_editingTitle && !_editingDescription) return;
        var origin = args.OriginalSource as DependencyObject;
        // A press inside the open box, including on its inner parts, is found by walking up the
        // visual tree, so the box stays open while the user places the caret.
        if (_editingTitle && !IsWithin(origin, _titleBox)) CommitTitle(false);
        if (_editingDescription && !IsWithin(origin, _descriptionBox)) CommitDescription(false);
    }

    private static bool IsWithin(DependencyObject? element, DependencyObject? ancestor)
    {
        while (element != null)
        {
            if (element == ancestor) return true;
            element = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(element);
        }
        return false;
    }

    private void BeginTitle()
    {
        if (_titleBox == null) return;
        _titleBox.Text = Title;
        _editingTitle = true;
        Show();
        FocusField(_titleBox);
    }

    private void BeginDescription()
    {
        if (_descriptionBox == null) return;
        _descriptionBox.Text = Description;
        _editingDescription = true;
        Show();
        FocusField(_descriptionBox);
    }

    /// <summary>
    /// Focus lands on the next dispatcher pass - the field has
    /// to be realized and visible before focus can reach it,
    /// which the same frame does not guarantee - and the whole
    /// line is selected, so typing replaces the old text.
    /// </summary>
    private void FocusField(TextBox field)
    {
        // TryEnqueue can return false when the queue is shutting down; in that case focus and
        // selection are skipped.
        DispatcherQueue.TryEnqueue(() =>
        {
            field.Focus(FocusState.Programmatic);
            field.SelectAll();
        });
    }

    private void OnFieldKey(KeyRoutedEventArgs args, bool title)
    {
        if (args.Key == Windows.System.VirtualKey.Enter)
        {
            args.Handled = true;
            if (title) CommitTitle(true); else CommitDescription(true);
        }
        else if (args.Key == Windows.System.VirtualKey.Escape)
        {
            args.Handled = true;
            if (title) _editingTitle = false; else _editingDescription = false;
            Show();
            (title ? _titleButton : _descriptionButton)?.Focus(FocusState.Programmatic);
        }
    }

    private void CommitTitle(bool returnFocus)
    {
        if (!_editingTitle || _titleBox == null) return;
        var text = _titleBox.Text.Trim();
        // A refused title keeps the field open and shows the reason instead of reverting, so what
        // was typed is not lost.
        if (TitleProblem(text, MaxTitleLength) != null)
        {
            ShowNotes(committing: true);
            return;
        }
        // The editing flag is cleared before Title is set, because setting Title runs Show through
        // Changed, and Show has to find the field closed.
        _editingTitle = false;
        // When the trimmed text equals the current title, nothing is set and no event is raised,
        // so opening and closing a field without changes is silent.
        if (text != Title)
        {
            Title = text;
            TitleEdited?.Invoke(this, text);
        }
        Show();
        if (returnFocus) _titleButton?.Focus(FocusState.Programmatic);
    }

    private void CommitDescription(bool returnFocus)
    {
        if (!_editingDescription || _descriptionBox == null) return;
        var text = _descriptionBox.Text.Trim();
        if (DescriptionProblem(text, MaxDescriptionLength) != null)
        {
            ShowNotes(committing: true);
            return;
        }
        _editingDescription = false;
        if (text != Description)
        {
            Description = text;
            DescriptionEdited?.Invoke(this, text);
        }
        Show();
        if (returnFocus) _descriptionButton?.Focus(FocusState.Programmatic);
    }

    private void Show()
    {
        // Show does nothing until every part it writes to exists, so property changes made before
        // the template is applied are only drawn by the Show call at the end of OnApplyTemplate.
        if (_tile == null || _staticLines == null || _editableLines == null || _titleText == null
            || _descriptionText == null || _titleButton == null || _titleButtonText == null
            || _titleBox == null || _descriptionButton == null || _descriptionButtonText == null
            || _descriptionBox == null || _actions == null || _close == null)
            return;

        _tile.Visibility = When(!string.IsNullOrEmpty(Glyph));
        // Empty is tested on the untrimmed property, so a description made only of spaces counts
        // as present here.
        var empty = string.IsNullOrEmpty(Description);

        _staticLines.Visibility = When(!IsEditable);
        _titleText.Text = Title;
        _descriptionText.Text = Description;
        _descriptionText.Visibility = When(!empty);

        _editableLines.Visibility = When(IsEditable);
        _titleButtonText.Text = Title;
        _titleButton.Visibility = When(!_editingTitle);
        _titleBox.Visibility = When(_editingTitle);
        _titleBox.PlaceholderText = TitleLabel;
        // The button's accessible name reads out both the label and the value, e.g. "Name,
        // Report", because the button shows only the value.
        AutomationProperties.SetName(_titleButton, TitleLabel + ", " + Title);
        AutomationProperties.SetName(_titleBox, TitleLabel);

        // An empty detail shows the prompt inside the control
        // rather than leaving the line blank.
        _descriptionButtonText.Text = empty ? DescriptionPrompt : Description;
        _descriptionButton.Visibility = When(!_editingDescription);
        _descriptionBox.Visibility = When(_editingDescription);
        _descriptionBox.PlaceholderText = DescriptionPrompt;
        AutomationProperties.SetName(_descriptionButton, "Description, " + (empty ? "None" : Description));
        AutomationProperties.SetName(_descriptionBox, "Description");
        ToolTipService.SetToolTip(_descriptionButton, empty ? "Add a Description" : "Edit Description");

        VisualStateManager.GoToState(this, empty ? "NoDescription" : "HasDescription", false);

        _actions.Visibility = When(Actions != null);
        _close.Content = CloseLabel;
        _close.Visibility = When(!string.IsNullOrEmpty(CloseLabel));
        // The close button sits 16 from the edge of the lines when there are no actions, and 12
        // when the actions come first.
        _close.Margin = new Thickness(Actions == null ? 16 : 12, 0, 0, 0);
        // With no tooltip given, the close label doubles as the tooltip.
        ToolTipService.SetToolTip(_close, string.IsNullOrEmpty(CloseToolTip) ? CloseLabel : CloseToolTip);

        ShowNotes();
    }

    private void ShowNotes(bool committing = false)
    {
        if (_titleNote != null && _titleBox != null)
        {
            // Only a commit trims before checking, so trailing spaces never show a refusal while
            // typing but still count toward the length shown.
            var text = committing ? _titleBox.Text.Trim() : _titleBox.Text;
            // The count uses the untrimmed length, so the note matches what is in the box, e.g.
            // "42/50" once 42 characters have been typed.
            Note(_titleNote, _editingTitle, _titleBox.Text.Length, MaxTitleLength, TitleProblem(text, MaxTitleLength));
        }
        if (_descriptionNote != null && _descriptionBox != null)
            Note(_descriptionNote, _editingDescription, _descriptionBox.Text.Length, MaxDescriptionLength,
                DescriptionProblem(_descriptionBox.Text, MaxDescriptionLength));
    }

    private void Note(TextBlock note, bool editing, int count, int limit, string? problem)
    {
        // A problem outranks the count; a title over the limit shows "50 characters at most"
        // rather than "51/50".
        var say = problem ?? LengthNote(count, limit);
        note.Text = say ?? "";
        // The note shows only while its field is open, even if the text left behind is refused.
        note.Visibility = When(editing && say != null);
        // The state name is built from the field and the outcome, e.g. "TitleRefused" or
        // "DescriptionCounted", so the template has to define all four names.
        VisualStateManager.GoToState(this,
            (ReferenceEquals(note, _titleNote) ? "Title" : "Description") + (problem == null ? "Counted" : "Refused"),
            false);
    }

    private static Visibility When(bool shown) => shown ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>What to show the sheet in, parsed from the argument it arrived with.</summary>
public sealed record DesignSheetRequest(string Page, string Theme, string? ApplicationTheme);

/// <summary>The design sheet's argument, so the app can open it before any window exists.</summary>
public static class DesignSheet
{
    public const string Switch = "--design-sheet";
    public static readonly IReadOnlyList<string> Pages =
        ["tokens", "buttons", "controls", "header", "frame", "prompt", "choices", "inspector", "library"];

    private static Window? _window;

    /// <summary>Reads the argument separately from showing the sheet, so the reading can be tested without a window.</summary>
    public static DesignSheetRequest? Parse(IReadOnlyList<string> arguments)
    {
        var at = -1;
        // The switch is matched without regard to case, and only its first occurrence counts.
        for (var i = 0; i < arguments.Count; i++)
            if (string.Equals(arguments[i], Switch, StringComparison.OrdinalIgnoreCase))
            {
                at = i;
                break;
            }
        if (at < 0) return null;

        // Without a page word the sheet opens on the first page, "tokens".
        var page = Pages[0];
        // An empty theme reaches Themes.Apply unchanged when no theme word follows the switch.
        var theme = "";
        string? look = null;
        // Only words after the switch are read, in lower case; unknown words are ignored, and a
        // later word of the same kind replaces an earlier one, so "dark light" ends light.
        foreach (var word in arguments.Skip(at + 1).Select(argument => argument.ToLowerInvariant()))
            if (word is "light" or "dark")
                theme = word;
            else if (word is "app=light" or "app=dark")
                look = word[4..];
            else if (Pages.Contains(word))
                page = word;
        return new DesignSheetRequest(page, theme, look);
    }

    public static void Open(DesignSheetRequest request)
    {
        var view = new DesignSheetView(request);
        // The window is kept in a static field so it stays reachable after Open returns; a second
        // Open replaces the reference.
        _window = new Window { Title = "Prefab design sheet", Content = view };
        Settings.Themes.Apply(request.Theme, view);
        view.Loaded += (_, _) =>
        {
            // The size is given in logical pixels and converted to device pixels, so 1480 by 900
            // at a scale of 1.5 becomes 2220 by 1350. The scale is read on Loaded because XamlRoot
            // is not set before then.
            var scale = view.XamlRoot?.RasterizationScale ?? 1;
            _window.AppWindow.Resize(new Windows.Graphics.SizeInt32((int)(1480 * scale), (int)(900 * scale)));
        };
        _window.Activate();
    }
}

/// <summary>Makes a type role and the role itself the same declaration instead of two copies that drift apart.</summary>
public static class TypeRoleExtensions
{
    public static TextBlock With(this TextBlock text, TypeRole role)
    {
        text.FontSize = role.Size;
        // Weight is passed straight into FontWeight, so a role's Weight is expected on the usual
        // 100 to 900 scale.
        text.FontWeight = new FontWeight(role.Weight);
        if (role.Monospaced)
            text.FontFamily = (FontFamily)Application.Current.Resources["PrefabFontFamilyMono"];
        return text;
    }
}
