namespace Prefab.App.Shell;

/// <summary>Where the window is: the templates, or one of the screens the sidebar switches to.</summary>
public enum ShellDestination
{
    Templates,
    Library,
    Globals,
    Settings,
}
