using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

/// <summary>An inline text link. A real Button, so hover, the
/// pressed state, keyboard activation, and its role ride the shared Button
/// contract rather than a hand-rolled translation.</summary>
public sealed class TextLinkButton : Button;
