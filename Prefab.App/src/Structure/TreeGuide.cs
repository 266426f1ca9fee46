/*
 * Turns whether a tree guide line continues into WinUI visibility, collapsing it otherwise.
 */
using Microsoft.UI.Xaml;

namespace Prefab.App.Structure;

public sealed record TreeGuide(bool Continues)
{
	public Visibility Line => Continues ? Visibility.Visible : Visibility.Collapsed;
}
