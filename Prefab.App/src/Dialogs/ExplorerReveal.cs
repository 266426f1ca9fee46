/*
 * Reveals files in Explorer: Show drops and logs missing paths, groups the rest by parent folder,
 * and calls Select once per folder. Select turns the folder and its items into shell item ID
 * lists, opens one window with the items selected, and frees every list it parsed, even when the
 * shell call throws.
 */
using System.Runtime.InteropServices;
using Prefab.Core.Diagnostics;

namespace Prefab.App.Dialogs;

public static class ExplorerReveal {
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHParseDisplayName([MarshalAs(UnmanagedType.LPWStr)] string name,
        IntPtr context, out IntPtr list, uint attributesIn, out uint attributesOut);

    [DllImport("shell32.dll")]
    private static extern int SHOpenFolderAndSelectItems(IntPtr folder, uint count,
        [MarshalAs(UnmanagedType.LPArray)] IntPtr[] items, uint flags);

    [DllImport("shell32.dll")]
    private static extern IntPtr ILFindLastID(IntPtr list);

    [DllImport("shell32.dll")]
    private static extern void ILFree(IntPtr list);

    /// <summary>Opens a folder window for each folder, with the names highlighted. Missing paths are logged, and a
    /// shell failure is logged rather than thrown.</summary>
    public static void Show(IReadOnlyList<string> paths) {
        // GetFullPath makes GetDirectoryName return a real parent, so relative paths group with
        // absolute ones.
        var existing = paths.Where(Path.Exists).Select(Path.GetFullPath).ToList();
        foreach (var missing in paths.Where(path => !Path.Exists(path))) {
            PrefabLog.Write($"Nothing to reveal at {missing}");
        }

        // Explorer can only select items inside one folder, so each folder gets its own window.
        foreach (var group in existing.GroupBy(path => Path.GetDirectoryName(path) ?? path, StringComparer.OrdinalIgnoreCase)) {
            try {
                // Key is the parent folder, or the path itself for a drive root such as C:\, whose
                // GetDirectoryName is null.
                Select(group.Key, [.. group]);
            } catch (Exception error) when (error is COMException or ExternalException or IOException) {
                PrefabLog.Write($"Could not show {group.Key} in Explorer: {error.Message}");
            }
        }
    }

    private static void Select(string folder, IReadOnlyList<string> items) {
        var folderList = IntPtr.Zero;
        var itemLists = new List<IntPtr>();
        try {
            // A folder that will not parse throws here; Show catches the exception and logs it.
            Marshal.ThrowExceptionForHR(SHParseDisplayName(folder, IntPtr.Zero, out folderList, 0, out _));
            foreach (var item in items) {
                // An item that will not parse is left out, and the rest are still selected.
                if (SHParseDisplayName(item, IntPtr.Zero, out var list, 0, out _) == 0) {
                    itemLists.Add(list);
                }
            }
            // ILFindLastID points inside each full list rather than allocating, so only the full
            // lists are freed.
            var relative = itemLists.Select(ILFindLastID).ToArray();
            Marshal.ThrowExceptionForHR(SHOpenFolderAndSelectItems(folderList, (uint) relative.Length, relative, 0));
        } finally {
            foreach (var list in itemLists) {
                ILFree(list);
            }
            if (folderList != IntPtr.Zero) {
                ILFree(folderList);
            }
        }
    }
}
