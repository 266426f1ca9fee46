/*
 * Code-behind that only loads this user control's markup through InitializeComponent.
 */
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.DesignSystem;

public sealed partial class SidebarSheet : UserControl
{
    public SidebarSheet() => InitializeComponent();
}
