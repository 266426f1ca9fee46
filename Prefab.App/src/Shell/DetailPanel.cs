namespace Prefab.App.Shell;

/// <summary>The one screen the detail area shows (<see cref="ShellModel.Panel"/>).</summary>
public enum DetailPanel
{
    Loading,
    Library,
    Globals,
    Settings,
    TemplateEditor,
    Empty,
}
