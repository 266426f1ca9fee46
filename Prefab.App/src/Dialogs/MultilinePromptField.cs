using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Dialogs;

/// <summary>A multi-line text value: reads storage's <c>\n</c> and keeps typed paragraphs.</summary>
public sealed class MultilinePromptField : PromptField {
    /// <summary>A few visible lines, so a paragraph is reachable without the modal filling a screen.</summary>
    private const double BoxHeight = 70;

    private readonly TextBox _box;

    public MultilinePromptField(TemplateVariable variable, string value) : base(variable) {
        _box = Box(variable.Placeholder, variable.Label);
        // Enter adds a line; Tab and the primary button move on - the rule the label states.
        _box.AcceptsReturn = true;
        _box.TextWrapping = TextWrapping.Wrap;
        // The height stays fixed, and longer text scrolls inside the box.
        _box.Height = BoxHeight;
        ScrollViewer.SetVerticalScrollBarVisibility(_box, ScrollBarVisibility.Auto);
        _box.Text = value;
        PaneFields.WhenTyped(_box, RaiseChanged);
        View = Ringed(_box);
    }

    public override FrameworkElement View { get; }
    public override Control FocusTarget => _box;
    public override IReadOnlyList<Control> Controls => [_box];

    // Re-encoding a plain line is the identity, so a value written back unedited is stored unchanged.
    public override string Read() => Lines(_box.Text);
    /// <summary>
    /// Write puts the value in as given. Read's Lines call turns CRLF into LF before lone CR, since
    /// the reverse order would turn "a\r\nb" into "a\n\nb" rather than "a\nb".
    /// </summary>
    public override void Write(string value) => _box.Text = value;

    /// <summary>Windows lines separate with CRLF and CR: storage is LF, and a path pasted from Explorer must compare equal.</summary>
    public static string Lines(string text)
        => text.Replace("\r\n", "\n").Replace('\r', '\n');
}
