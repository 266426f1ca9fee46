namespace Prefab.App.Shell;

/// <summary>
/// What the shell can ask of the running window. <see cref="ShellDispatcher"/> calls it, the main
/// window carries it out.
/// </summary>
public interface IShellActions
{
    void BringToFront();

    Task DeployAsync(Guid templateId, string? targetPath, bool prompt,
        IReadOnlyDictionary<string, string>? supplied, string? requestId);

    Task OpenPathAsync(string path);
}
