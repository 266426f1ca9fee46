using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>A chip: the typed-text transport chip
/// and the state summary's panel-toggle chip. A real Button, so hover, the pressed state,
/// keyboard activation, and its role ride the shared Button contract like
/// TextLinkButton; the chip's shape and check mark are its template.</summary>
public sealed class ChipButton : Button;
