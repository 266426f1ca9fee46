using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>A chip — spec/md/Button.md §4.8: the typed-text transport chip
/// (md/ConversationView.md §4.13) and the state summary's panel-toggle chip
/// (md/StateSummary.md §4.9). A real Button, so hover, the pressed state,
/// keyboard activation, and its role ride the shared Button contract like
/// TextLinkButton; the chip's shape and check mark are its template.</summary>
public sealed class ChipButton : Button;
