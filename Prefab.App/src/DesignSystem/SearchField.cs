using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Prefab.App.DesignSystem;

/// <summary>
/// A search box: the text field (template part Box) with its placeholder and the keyboard
/// shortcut that focuses it shown as a hint. TextChanged reports each new text, typed or set.
/// Visual states Empty and Typed let the template hide the hint once something is typed.
/// </summary>
public sealed class SearchField : Control
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(SearchField), new PropertyMetadata(string.Empty, OnTextChanged));
    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(SearchField), new PropertyMetadata("Search"));
    public static readonly DependencyProperty ShortcutHintProperty = DependencyProperty.Register(
        nameof(ShortcutHint), typeof(string), typeof(SearchField), new PropertyMetadata(string.Empty));

    private TextBox? _box;

    public SearchField() => DefaultStyleKey = typeof(SearchField);

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string PlaceholderText { get => (string)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
    public string ShortcutHint { get => (string)GetValue(ShortcutHintProperty); set => SetValue(ShortcutHintProperty, value); }

    public event TypedEventHandler<SearchField, string>? TextChanged;

    /// <summary>Focuses the field with its text selected, so typing replaces the last search.
    /// False when it could not take focus (hidden, or not templated yet).</summary>
    public bool FocusSearch()
    {
        if (_box is null || !_box.Focus(FocusState.Keyboard)) return false;
        _box.SelectAll();
        return true;
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _box = GetTemplateChild("Box") as TextBox;
        if (_box is not null)
        {
            _box.Text = Text;
            _box.TextChanged += (_, _) => Text = _box.Text;
        }
        VisualStateManager.GoToState(this, Text.Length == 0 ? "Empty" : "Typed", false);
    }

    private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs change)
    {
        var field = (SearchField)sender;
        var text = (string?)change.NewValue ?? string.Empty;
        // Set from code, the box follows; typed, it already shows the text.
        if (field._box is { } box && box.Text != text) box.Text = text;
        VisualStateManager.GoToState(field, text.Length == 0 ? "Empty" : "Typed", false);
        field.TextChanged?.Invoke(field, text);
    }
}
