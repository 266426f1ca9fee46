using System;
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using WinRT.Interop;

namespace Prefab.App.Shell;

/// <summary>
/// The window behind the shell: Mica as the material, content extended into
/// the title bar with a drag region, the inset target kept clear of the
/// window's own caption buttons, and those buttons painted in the app's
/// own colours.
/// </summary>
public static class WindowChrome
{
    /// <summary>
    /// Sizes and centres the window on its display's work area and sets how
    /// small it may be made.
    ///
    /// Sizes are in effective pixels. They are converted to the window's
    /// pixels here, and the floor re-converted when the rasterization scale
    /// changes.
    /// </summary>
    public static void Size(Window window, double minimumWidth, double minimumHeight, double width, double height)
    {
        var dpi = Scale(window);

        SetMinimum(window, minimumWidth, minimumHeight, dpi);

        var frame = Frame(window);
        var bounds = DisplayArea.GetFromWindowId(window.AppWindow.Id, DisplayAreaFallback.Nearest).WorkArea;
        // The requested client size is scaled and the frame added, then capped at the work area.
        // At 150% a 900 wide client with a 16 pixel frame asks for 1366 outer pixels.
        var outerWidth = Math.Min((int)Math.Round(width * dpi) + frame.Width, bounds.Width);
        var outerHeight = Math.Min((int)Math.Round(height * dpi) + frame.Height, bounds.Height);

        // Centres on the work area; when a side is capped it fills that side exactly.
        window.AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(
            bounds.X + (bounds.Width - outerWidth) / 2,
            bounds.Y + (bounds.Height - outerHeight) / 2,
            outerWidth,
            outerHeight));

        if (window.Content is not FrameworkElement root)
            return;

        // XamlRoot exists only once content has loaded, so the scale watch is attached then.
        root.Loaded += (_, _) =>
        {
            if (root.XamlRoot is not { } xaml)
                return;

            // XamlRoot.Changed also fires for size and visibility; keeping the last scale lets
            // only a real scale change reset the minimum.
            var last = xaml.RasterizationScale;

            xaml.Changed += (_, _) =>
            {
                if (xaml.RasterizationScale == last)
                    return;

                last = xaml.RasterizationScale;
                SetMinimum(window, minimumWidth, minimumHeight, last);
            };
        };
    }

    /// <summary>
    /// In the outer window's own pixels, where <see cref="OverlappedPresenter.PreferredMinimumWidth"/> is denominated.
    /// </summary>
    private static void SetMinimum(Window window, double width, double height, double scale)
    {
        // Only an overlapped presenter has a minimum size; other presenters are left alone.
        if (window.AppWindow.Presenter is not OverlappedPresenter presenter)
            return;

        var frame = Frame(window);
        // The minimum is the scaled client floor plus the frame, since the presenter measures the
        // outer window.
        presenter.PreferredMinimumWidth = (int)Math.Round(width * scale) + frame.Width;
        presenter.PreferredMinimumHeight = (int)Math.Round(height * scale) + frame.Height;
    }

    /// <summary>
    /// Border and caption thickness, as outer size minus client size, clamped at zero.
    /// </summary>
    private static Windows.Graphics.SizeInt32 Frame(Window window)
    {
        var outer = window.AppWindow.Size;
        var client = window.AppWindow.ClientSize;
        return new Windows.Graphics.SizeInt32(Math.Max(0, outer.Width - client.Width), Math.Max(0, outer.Height - client.Height));
    }

    /// <summary>
    /// The window's own display scale. Straight from the monitor rather than off
    /// the element's tree, which at window-size time may not have laid itself
    /// out yet.
    /// </summary>
    private static double Scale(Window window)
    {
        var dpi = GetDpiForWindow(WindowNative.GetWindowHandle(window));
        // 96 DPI is 100%, so 144 gives 1.5; a zero result falls back to 1.
        return dpi > 0 ? dpi / 96d : 1.0;
    }

    public static void Apply(Window window, UIElement dragRegion, FrameworkElement insetTarget)
    {
        // Without Mica support the backdrop stays as it is.
        if (MicaController.IsSupported())
        {
            window.SystemBackdrop = new MicaBackdrop { Kind = MicaKind.Base };
        }

        window.ExtendsContentIntoTitleBar = true;
        window.SetTitleBar(dragRegion);

        // Keep the target clear of the window's caption buttons, by however
        // wide they currently are; that changes with size and presenter.
        Inset(window, insetTarget);

        // Caption button width changes with size and presenter, so the inset is redone on those
        // changes only.
        window.AppWindow.Changed += (_, args) =>
        {
            if (args.DidSizeChange || args.DidPresenterChange)
                Inset(window, insetTarget);
        };

        if (window.Content is FrameworkElement root)
        {
            PaintCaptionButtons(window, root);
            root.ActualThemeChanged += (_, _) => PaintCaptionButtons(window, root);
            // Theme resources may not resolve before load, so the colours are applied now, on load
            // and on each theme change.
            root.Loaded += (_, _) => PaintCaptionButtons(window, root);
        }
    }

    /// <summary>
    /// The caption buttons' foreground, restated in the app's own theme tokens.
    /// </summary>
    private static void PaintCaptionButtons(Window window, FrameworkElement root)
    {
        var title = window.AppWindow.TitleBar;

        // TitleBar wants an opaque colour, not a brush, and the tokens may be
        // translucent. So each token is resolved against the panel surface
        // the buttons sit on.
        var surface = Themed.Brush(root, "PrefabSurfacePanelBrush");
        var rest = Over(Themed.Brush(root, "PrefabTextPrimaryBrush"), surface);

        title.ButtonForegroundColor = rest;
        title.ButtonHoverForegroundColor = rest;
        title.ButtonPressedForegroundColor = rest;
        title.ButtonInactiveForegroundColor = Over(Themed.Brush(root, "PrefabTextTertiaryBrush"), surface);
    }

    /// <summary>
    /// A colour in effect, for a token that may be translucent.
    /// </summary>
    private static Windows.UI.Color Over(Brush? text, Brush? surface)
    {
        // Anything but a solid brush falls back to black.
        if (text is not SolidColorBrush foreground)
            return Colors.Black;

        // Without a solid surface the text is blended over white.
        var backdrop = surface is SolidColorBrush s ? s.Color : Colors.White;

        // Both the colour's own alpha and the brush's opacity count.
        double alpha = foreground.Color.A / 255d * foreground.Opacity;

        // Plain alpha blend per channel. Alpha 0.5 of 255 over 0 gives 128.
        byte Mix(byte over, byte under) => (byte)Math.Round(over * alpha + under * (1 - alpha));

        // The result is always opaque because TitleBar takes a colour, not a brush.
        return Windows.UI.Color.FromArgb(
            0xFF,
            Mix(foreground.Color.R, backdrop.R),
            Mix(foreground.Color.G, backdrop.G),
            Mix(foreground.Color.B, backdrop.B));
    }

    /// <summary>
    /// The window's DPI, from its monitor.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint window);

    private static void Inset(Window window, FrameworkElement target)
    {
        // The element's scale, because that is the unit it measures its
        // own margin in.
        double scale = target.XamlRoot?.RasterizationScale ?? 1.0;
        if (scale <= 0)
            scale = 1.0;

        // RightInset is in window pixels; dividing gives effective pixels. A 138 inset at scale
        // 1.5 makes a margin of 92.
        double right = window.AppWindow.TitleBar.RightInset / scale;

        // Only the right margin is replaced; the other sides are kept as set.
        target.Margin = new Thickness(
            target.Margin.Left,
            target.Margin.Top,
            right,
            target.Margin.Bottom);
    }
}
