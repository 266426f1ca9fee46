namespace Prefab.Core.Services;

/// <summary>Writes a Windows .lnk shortcut.</summary>
public interface IShortcutWriter
{
    /// <summary>Writes a shortcut at shortcutPath pointing at targetPath.</summary>
    Task WriteAsync(string shortcutPath, string targetPath, CancellationToken cancellationToken = default);
}
