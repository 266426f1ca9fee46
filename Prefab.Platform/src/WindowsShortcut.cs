using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Prefab.Core.Services;

namespace Prefab.Platform;

// writes a shortcut through the shell's own link object rather than by writing the file itself
#pragma warning disable SYSLIB1054, SYSLIB1416, SYSLIB2051, SYSLIB2026
public sealed class WindowsShortcut : IShortcutWriter
{
    public const string Extension = ".lnk";

    public Task WriteAsync(string shortcutPath, string targetPath, CancellationToken cancellationToken = default) =>
        Task.Run(() =>
        {
            // A new link object for each write, released in the finally block even when the save
            // fails.
            IShellLinkW link = (IShellLinkW)new ShellLink();
            try
            {
                link.SetPath(targetPath);
                ((IPersistFile)link).Save(shortcutPath, fRemember: false);
            }
            finally
            {
                Marshal.FinalReleaseComObject(link);
            }
        }, cancellationToken);

    private const int StorageModeRead = 0;
    private const uint RawPath = 4; // SLGP_RAWPATH, the target exactly as it is stored whether or not its name is real

    // 32768 rather than MAX_PATH because a target written under the \\?\ form can be longer than that
    private const int MaxPath = 32768;

    // the target stored in a link, or null when the file cannot be read as one
    public static string? ReadTarget(string shortcutPath)
    {
        IShellLinkW link = (IShellLinkW)new ShellLink();
        try
        {
            ((IPersistFile)link).Load(shortcutPath, StorageModeRead);

            char[] target = new char[MaxPath];
            // Asks for the stored target as it is, without checking that the file exists.
            link.GetPath(target, target.Length, IntPtr.Zero, RawPath);

            // The text ends at the first nul; with no nul, the whole buffer is the text.
            int end = Array.IndexOf(target, '\0');
            string path = new(target, 0, end < 0 ? target.Length : end);

            // A link with no stored target reads as null, the same as one that could not be read.
            return path.Length == 0 ? null : path;
        }
        catch (Exception error) when (error is COMException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
        finally
        {
            Marshal.FinalReleaseComObject(link);
        }
    }

    /// <summary>
    /// The shell's link class, created through COM by this CLSID.
    /// </summary>
    [ComImport]
    [Guid("00021401-0000-0000-C000-000000000046")]
    [ClassInterface(ClassInterfaceType.None)]
    private class ShellLink;

    // the whole interface because COM methods are reached by position in the v-table, although only GetPath and SetPath are called here
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F9-0000-0000-C000-000000000046")]
    private interface IShellLinkW
    {
        void GetPath(
            [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] file,
            int capacity,
            // a WIN32_FIND_DATAW structure to fill in
            IntPtr findData,
            uint flags
        );

        void GetIDList(out IntPtr idList);
        void SetIDList(IntPtr idList);

        void GetDescription([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] name, int capacity);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);

        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] directory, int capacity);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string directory);

        void GetArguments([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] arguments, int capacity);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string arguments);

        void GetHotkey(out short hotkey);
        void SetHotkey(short hotkey);

        void GetShowCmd(out int showCommand);
        void SetShowCmd(int showCommand);

        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] iconPath, int capacity, out int iconIndex);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string iconPath, int iconIndex);

        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string relativePath, uint reserved);

        void Resolve(IntPtr window, uint flags);

        /// <summary>
        /// SetPath must stay after Resolve, because its place in this order is its place in the
        /// table.
        /// </summary>
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
    }
}
#pragma warning restore SYSLIB1054, SYSLIB1416, SYSLIB2051, SYSLIB2026
