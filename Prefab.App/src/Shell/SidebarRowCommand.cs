namespace Prefab.App.Shell;

/// <summary>What a template row's menu asks of the window, in the menu's order.</summary>
public enum SidebarRowCommand
{
    Create,
    ToggleFavourite,
    Rename,
    Duplicate,
    CopyDeployLink,
    Export,
    Delete
}
