using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;

namespace Prefab.Automation;

/// <summary>
/// The mark a watched folder leaves on a file it has settled: which folder, under which rules, and
/// what the file was then. It lives on the file itself, so it travels with the file when a rule moves
/// it into a subfolder: an NTFS alternate data stream on Windows, a user extended attribute elsewhere.
/// </summary>
public static class ProcessedMarker
{
    private const string StreamName = "prefab.processed";
    private const string AttributeName = "user." + StreamName;

    /// <summary>The mark as written, or null when the file carries none.</summary>
    public static string? Read(string path)
    {
        if (OperatingSystem.IsWindows())
        {
            try { return File.ReadAllText(path + ":" + StreamName); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
        }

        var buffer = new byte[1024];
        var length = getxattr(path, AttributeName, buffer, (nuint)buffer.Length);
        return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
    }

    /// <summary>The rule fingerprint, content stamp and folder a mark holds; null when it is no mark.</summary>
    public static (string fingerprint, string content, Guid? folder)? Parse(string? marker)
    {
        var parts = marker?.Split('\n');
        if (parts is not { Length: 3 }) return null;
        return (parts[0], parts[1], Guid.TryParse(parts[2], out var folder) ? folder : null);
    }

    /// <summary>Marks the file as settled by this folder under its rules as they are now.</summary>
    public static void Write(string path, WatchedFolder folder)
    {
        var stamp = ContentStamp(path);
        // A file gone (a removed duplicate) has nothing to mark.
        if (stamp is null) return;
        var text = Fingerprint(folder) + "\n" + stamp + "\n" + folder.Id;
        // The mark is not an edit: the file keeps its modified time.
        var written = File.GetLastWriteTimeUtc(path);
        try
        {
            if (OperatingSystem.IsWindows())
                File.WriteAllText(path + ":" + StreamName, text);
            else if (setxattr(path, AttributeName, Encoding.UTF8.GetBytes(text), (nuint)Encoding.UTF8.GetByteCount(text), 0) != 0)
                throw new IOException($"error {Marshal.GetLastPInvokeError()}");
            File.SetLastWriteTimeUtc(path, written);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Without the mark the file is looked at again on the next sweep.
            PrefabLog.Write($"Could not mark {Path.GetFileName(path)} as done: {ex.Message}");
        }
    }

    /// <summary>Takes the mark off, so the file counts as new to every folder.</summary>
    public static void Clear(string path)
    {
        if (!OperatingSystem.IsWindows())
        {
            removexattr(path, AttributeName);
            return;
        }
        try { File.Delete(path + ":" + StreamName); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>Changes whenever the folder's active rules change.</summary>
    public static string Fingerprint(WatchedFolder folder) =>
        Convert.ToHexString(SHA256.HashData(PrefabJson.Write(folder.ActiveRules.ToList(), PrefabJson.AppGroup)))[..16];

    /// <summary>Changes whenever the file is written; null when there is no file.</summary>
    public static string? ContentStamp(string path)
    {
        var file = new FileInfo(path);
        return file.Exists ? $"{file.Length}:{file.LastWriteTimeUtc.Ticks}" : null;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern nint getxattr(string path, string name, byte[] value, nuint size);

    [DllImport("libc", SetLastError = true)]
    private static extern int setxattr(string path, string name, byte[] value, nuint size, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int removexattr(string path, string name);
}
