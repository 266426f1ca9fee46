using System.Runtime.InteropServices;
using Prefab.Core.Diagnostics;

namespace Prefab.App.Shell;

/// <summary>
/// A popup-menu entry the Tray can place: a command, a greyed heading, a submenu or a separator.
/// </summary>
public sealed record MenuEntry
{
    public string? Label { get; init; }
    public Action? Chosen { get; init; }
    public IReadOnlyList<MenuEntry>? Children { get; init; }
    public bool IsSeparator { get; init; }
    public bool IsChecked { get; init; }

    public static MenuEntry Separator { get; } = new() { IsSeparator = true };

    public static MenuEntry Heading(string label) => new() { Label = label };

    public static MenuEntry Command(string label, Action chosen) =>
        new() { Label = label, Chosen = chosen };

    public static MenuEntry Submenu(string label, IReadOnlyList<MenuEntry> children) =>
        new() { Label = label, Children = children };
}

/// <summary>
/// The system tray: a notification-area icon with a popup menu, both native Win32.
///
/// The icon is Shell_NotifyIcon, the menu is TrackPopupMenuEx, and the window is subclassed
/// so the icon's callback and the menu's commands arrive here.
///
/// After the menu closes a WM_NULL is posted to the window, the documented way to make the
/// menu dismiss properly when the user clicks elsewhere
/// (https://devblogs.microsoft.com/oldnewthing/20060626-00/?p=31193).
/// </summary>
public sealed class Tray : IDisposable
{
    /// <summary>Provides the menu each time it opens, so it always reflects the current library.</summary>
    public required Func<IReadOnlyList<MenuEntry>> Menu { get; init; }

    /// <summary>A double-click on the icon: bring the window forward.</summary>
    public required Action Activated { get; init; }

    // WM_USER + 1: messages from WM_USER up are the window's own to assign.
    // https://learn.microsoft.com/en-us/windows/win32/shell/notification-area
    const int WM_TRAY = 0x0401;
    const int WM_RBUTTONUP = 0x0205;
    const int WM_LBUTTONDBLCLK = 0x0203;

    // Lets the user choose a menu item with either mouse button.
    // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-trackpopupmenuex
    const uint TPM_RIGHTBUTTON = 0x0002;

    // Sent when a menu command is chosen; the low word of wParam is the item's id.
    // https://learn.microsoft.com/en-us/windows/win32/menurc/using-menus
    const int WM_COMMAND = 0x0111;

    const int NIM_ADD = 0;
    const int NIM_DELETE = 2;
    const int NIF_MESSAGE = 1 << 0;
    const int NIF_ICON = 1 << 1;
    const int NIF_TIP = 1 << 2;

    const uint MF_STRING = 0x0000;
    const uint MF_POPUP = 0x0010;
    const uint MF_SEPARATOR = 0x0800;
    const uint MF_GRAYED = 0x0001;
    const uint MF_CHECKED = 0x0008;

    const uint IMAGE_ICON = 1;
    const uint LR_LOADFROMFILE = 0x0010;
    const uint LR_DEFAULTSIZE = 0x0040;
    static readonly nint IDI_APPLICATION = 32512;

    readonly nint _window;
    readonly SUBCLASSPROC _subclass;
    NOTIFYICONDATA _icon;
    /// <summary>
    /// Index i holds the command whose menu id is i + 1; it is cleared and refilled on every Popup,
    /// so an id is only valid for the menu it came from.
    /// </summary>
    readonly List<Action> _commands = [];
    bool _shown, _disposed;

    public Tray(nint window, string tooltip)
    {
        _window = window;

        // Subclassing swaps wndproc and this delegate is what the window calls afterwards, so
        // it is a field for the tray's whole life: one the collector could take back while it
        // is still registered is a crash in the notification path.
        _subclass = Intercept;

        // A failed subclass leaves the menu inert and tells you nothing, so it is logged.
        // https://learn.microsoft.com/en-us/windows/win32/api/commctrl/nf-commctrl-setwindowsubclass
        if (!SetWindowSubclass(_window, _subclass, nint.Zero, nint.Zero))
            PrefabLog.Write("Prefab: could not subclass the window, so the tray menu will not open");

        // The tray's single icon uses uID 1; NIM_DELETE in Hide finds the same icon through this
        // struct.
        _icon = new NOTIFYICONDATA
        {
            cbSize = Marshal.SizeOf<NOTIFYICONDATA>(),
            hWnd = _window,
            uID = 1,
            uFlags = NIF_MESSAGE | NIF_ICON | NIF_TIP,
            uCallbackMessage = WM_TRAY,
            hIcon = LoadIcon(),
            szTip = tooltip
        };
    }

    public void Show()
    {
        if (_shown)
            return;
        // An icon that failed to add stays unshown, so a later Show tries NIM_ADD again.
        _shown = Shell_NotifyIcon(NIM_ADD, ref _icon);
        // A refused icon leaves the menu unreachable for the rest of the session and nothing
        // else says why. https://learn.microsoft.com/en-us/windows/win32/api/shellapi/nf-shellapi-shell_notifyicona
        if (!_shown)
            PrefabLog.Write("Prefab: the notification area refused the icon");
    }

    public void Hide()
    {
        if (!_shown)
            return;
        // _shown becomes false even when the delete fails, so Hide never sends NIM_DELETE twice.
        Shell_NotifyIcon(NIM_DELETE, ref _icon);
        _shown = false;
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;

        // Leaving the icon in place after exit is how tray apps leave ghost icons behind.
        Hide();
        // Removed with the same delegate instance that was registered, which is why _subclass is a
        // readonly field and not a new delegate.
        RemoveWindowSubclass(_window, _subclass, nint.Zero);
        // Destroyed whether the icon came from LoadImage or LoadIconW; Dispose runs this at most
        // once because of _disposed.
        if (_icon.hIcon != nint.Zero)
            DestroyIcon(_icon.hIcon);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The icon shipped beside the app, loaded at the system's icon size; the stock
    /// application icon when it is missing or will not load.
    /// </summary>
    static nint LoadIcon()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Prefab.ico");
        if (File.Exists(path))
        {
            // Width and height 0 together with LR_DEFAULTSIZE load the icon at the system's
            // default icon size.
            var icon = LoadImage(nint.Zero, path, IMAGE_ICON, 0, 0, LR_LOADFROMFILE | LR_DEFAULTSIZE);
            if (icon != nint.Zero)
                return icon;
        }

        PrefabLog.Write($"Prefab: no tray icon at {path}, using the stock one");
        return LoadIconW(nint.Zero, IDI_APPLICATION);
    }

    /// <summary>
    /// WM_TRAY for the popup and the double-click, and WM_COMMAND for an id we assigned;
    /// everything else goes on to the window.
    /// </summary>
    nint Intercept(nint window, uint message, nint wParam, nint lParam, nint id, nint data)
    {
        switch (message)
        {
            // Only the low 16 bits of wParam carry the id, so ids above 65535 would wrap around;
            // ids that are not ours go to the default proc.
            case WM_COMMAND when Chosen(unchecked((int)(wParam.ToInt64() & 0xFFFF))) is { } command:
                command();
                return nint.Zero;
            // The callback message's lParam carries the mouse message, so a right-button release
            // opens the menu and a double-click activates.
            case WM_TRAY when (int)lParam == WM_RBUTTONUP:
                Popup();
                return nint.Zero;
            case WM_TRAY when (int)lParam == WM_LBUTTONDBLCLK:
                Activated();
                return nint.Zero;
            default:
                return DefSubclassProc(window, message, wParam, lParam);
        }
    }

    /// <summary>
    /// Ids start at 1 because 0 is what a dismissed menu returns; for example with 3 commands, id 2
    /// runs _commands[1].
    /// </summary>
    Action? Chosen(int id) =>
        id >= 1 && id <= _commands.Count ? _commands[id - 1] : null;

    void Popup()
    {
        // Cleared before Compose so the new menu's ids begin again at 1 and cannot point to
        // handlers from the previous menu.
        _commands.Clear();
        var menu = Compose(Menu());
        if (menu == nint.Zero)
            return;
        try
        {
            GetCursorPos(out var point);

            // Without this the menu does not close when you click elsewhere.
            // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-trackpopupmenu
            SetForegroundWindow(_window);
            TrackPopupMenuEx(menu, TPM_RIGHTBUTTON, point.X, point.Y, _window, nint.Zero);
            // Posted after TrackPopupMenuEx returns, while the window is still in the foreground,
            // so the next click elsewhere closes the menu.
            PostMessage(_window, 0x0000 /*WM_NULL*/, nint.Zero, nint.Zero);
        }
        finally
        {
            // DestroyMenu also destroys the submenus attached to it.
            DestroyMenu(menu);
        }
    }

    nint Compose(IReadOnlyList<MenuEntry> entries)
    {
        var menu = CreatePopupMenu();
        if (menu == nint.Zero)
            return nint.Zero;

        foreach (var entry in entries)
        {
            if (entry.IsSeparator)
            {
                AppendMenu(menu, MF_SEPARATOR, nint.Zero, null);
                continue;
            }

            var sub = entry.Children;
            // A submenu's items go into the same _commands list as the top level, so ids stay
            // unique across the whole tree.
            if (sub is { Count: > 0 })
            {
                // An empty list of children is not a submenu: such an entry falls through to
                // be a command or a greyed heading.
                var child = Compose(sub);
                AppendMenu(menu, MF_POPUP, child, entry.Label);
                continue;
            }

            // An entry with nothing to run is greyed; a command's id is its place in
            // _commands, counted from 1.
            if (entry.Chosen is not { } command)
            {
                AppendMenu(menu, MF_STRING | MF_GRAYED, nint.Zero, entry.Label);
                continue;
            }
            _commands.Add(command);
            // Its id is the new Count, so the first command gets 1, the second 2, matching Chosen.
            AppendMenu(menu, MF_STRING | (entry.IsChecked ? MF_CHECKED : 0),
                _commands.Count, entry.Label);
        }
        return menu;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct NOTIFYICONDATA
    {
        public int cbSize;
        public nint hWnd;
        public int uID;
        public int uFlags;
        public int uCallbackMessage;
        public nint hIcon;
        /// <summary>
        /// ByValTStr with a size of 128 cuts a longer tooltip to fit the fixed buffer, including
        /// its terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szTip;
    }

    struct POINT
    {
        public int X;
        public int Y;
    }

    delegate nint SUBCLASSPROC(nint window, uint message, nint wParam, nint lParam, nint id, nint data);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    static extern bool Shell_NotifyIcon(int message, ref NOTIFYICONDATA data);

    [DllImport("comctl32.dll", CharSet = CharSet.Unicode)]
    static extern bool SetWindowSubclass(nint window, SUBCLASSPROC callback, nint id, nint data);

    [DllImport("comctl32.dll", CharSet = CharSet.Unicode)]
    static extern bool RemoveWindowSubclass(nint window, SUBCLASSPROC callback, nint id);

    [DllImport("comctl32.dll", CharSet = CharSet.Unicode)]
    static extern nint DefSubclassProc(nint window, uint message, nint wParam, nint lParam);

    [DllImport("user32.dll")] static extern nint CreatePopupMenu();
    [DllImport("user32.dll")] static extern bool DestroyMenu(nint menu);
    [DllImport("user32.dll", EntryPoint = "AppendMenuW", CharSet = CharSet.Unicode)]
    static extern bool AppendMenu(nint menu, uint flags, nint item, string? text);
    [DllImport("user32.dll", EntryPoint = "AppendMenuW", CharSet = CharSet.Unicode)]
    static extern bool AppendMenu(nint menu, uint flags, int item, string? text);
    [DllImport("user32.dll")]
    static extern bool TrackPopupMenuEx(nint menu, uint flags, int x, int y, nint window, nint param);
    [DllImport("user32.dll")] static extern bool GetCursorPos(out POINT point);
    [DllImport("user32.dll")] static extern bool SetForegroundWindow(nint window);
    [DllImport("user32.dll", EntryPoint = "PostMessageW", CharSet = CharSet.Unicode)]
    static extern bool PostMessage(nint window, uint message, nint wParam, nint lParam);
    [DllImport("user32.dll", EntryPoint = "LoadImageW", CharSet = CharSet.Unicode)]
    static extern nint LoadImage(nint instance, string name, uint type, int width, int height, uint flags);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern nint LoadIconW(nint instance, nint name);
    [DllImport("user32.dll")] static extern bool DestroyIcon(nint icon);
}
