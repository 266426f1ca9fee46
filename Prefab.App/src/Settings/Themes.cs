using Microsoft.UI.Xaml;

namespace Prefab.App.Settings;

/// <summary>
/// Applies the appearance preference: "light", "dark", or anything else for System.
/// </summary>
public static class Themes
{
    /// <summary>
    /// Sets the application's theme before anything has drawn. System leaves it as Windows has it.
    /// </summary>
    public static void ApplyAtStartup(string preference)
    {
        // Anything other than "light" or "dark" returns here and leaves the application theme as
        // it is, which is System.
        if (preference is not ("light" or "dark"))
        {
            return;
        }

        // This is the application-wide setting. Apply below sets it per element, and that can be
        // changed while the app runs.
        Microsoft.UI.Xaml.Application.Current.RequestedTheme = preference == "light" ? Microsoft.UI.Xaml.ApplicationTheme.Light : Microsoft.UI.Xaml.ApplicationTheme.Dark;
    }

    /// <summary>
    /// Onto <paramref name="element"/>, or the main window's content when none is given.
    /// </summary>
    public static void Apply(string preference, FrameworkElement? element = null)
    {
        // Does nothing when no element is given and the main window or its content does not exist
        // yet.
        if ((element ?? App.Window?.Content as FrameworkElement) is not { } target)
        {
            return;
        }

        target.RequestedTheme = preference switch
        {
            "light" => ElementTheme.Light,
            "dark" => ElementTheme.Dark,
            _ => ElementTheme.Default
        };
    }
}
