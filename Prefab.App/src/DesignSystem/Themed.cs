using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using Windows.UI.ViewManagement;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Applies a palette brush to an element and keeps it there when the
/// theme changes.
///
/// Brushes are looked up by key in the application's theme dictionaries
/// for the element's actual theme, or the high contrast dictionary when a
/// high contrast theme is on. Bind() sets the brush at once and again
/// whenever the element loads or its actual theme changes.
/// </summary>
public static class Themed
{
    /// <summary>
    /// Cache keyed by theme variant and resource key. It never expires, so later changes to the
    /// theme dictionaries are not seen for keys already found.
    /// </summary>
    private static readonly Dictionary<(string Variant, string Key), object> Found = [];

    /// <summary>
    /// Throws when the key is missing or the resource is not a Brush, so a mistyped key fails
    /// loudly instead of leaving the property empty.
    /// </summary>
    public static Brush Brush(FrameworkElement element, string key) =>
        Find(key, element.ActualTheme) as Brush ?? throw new KeyNotFoundException("No themed brush is called " + key + ".");

    public static void Bind(FrameworkElement element, DependencyProperty property, string key)
    {
        // Looks the brush up again on every call, so the current theme and high contrast setting
        // decide the result.
        void Apply() => element.SetValue(property, Brush(element, key));

        Apply();
        // Reapplied on Loaded because ActualTheme can differ once the element is in the tree.
        element.Loaded += (_, _) => Apply();
        // Handlers are never removed, so each Bind call on the same element adds another pair.
        element.ActualThemeChanged += (_, _) => Apply();
    }

    /// <summary>
    /// Finds a themed resource by key without a framework element.
    ///
    /// The application's resources and their merged dictionaries are
    /// searched, the last merged dictionary first, for a theme dictionary
    /// of the wanted variant holding the key. Each hit is cached by variant
    /// and key.
    /// </summary>
    public static object Find(string key, ElementTheme theme)
    {
        // Dark falls back to the Default dictionary. Light and high contrast have no fallback.
        foreach (var variant in HighContrast() ? HighContrastNames
            : theme == ElementTheme.Light ? LightNames
            : DarkNames)
        {
            // Checked per variant, so a Dark miss still tries the cache and search for Default.
            if (Found.TryGetValue((variant, key), out var hit))
                return hit;

            var value = Search(Microsoft.UI.Xaml.Application.Current.Resources, variant, key);
            if (value is not null)
            {
                Found[(variant, key)] = value;
                return value;
            }
        }

        return null;
    }

    private static object Search(ResourceDictionary dictionary, string theme, string key)
    {
        // A theme dictionary of this variant is checked before any merged child, so the parent's
        // entry wins.
        if (dictionary.ThemeDictionaries.TryGetValue(theme, out var value) && value is ResourceDictionary themed)
            if (themed.TryGetValue(key, out var hit))
                return hit;

        // Walks backwards so later merged dictionaries override earlier ones.
        for (var index = dictionary.MergedDictionaries.Count - 1; index >= 0; index--)
        {
            var child = Search(dictionary.MergedDictionaries[index], theme, key);
            if (child is not null)
                return child;
        }

        return null;
    }

    /// <summary>
    /// Whether a high contrast theme is in effect.
    /// </summary>
    private static bool HighContrast()
    {
        try
        {
            // Created once and reused. It is recreated only while it is still null, for example
            // after an earlier failure.
            return (Accessibility ??= new AccessibilitySettings()).HighContrast;
        }
        catch (Exception)
        {
            // No Windows API reachable.
            return false;
        }
    }

    private static AccessibilitySettings Accessibility;

    private static readonly string[] HighContrastNames = ["HighContrast"];
    private static readonly string[] LightNames = ["Light"];
    /// <summary>
    /// Order matters: Dark is searched before Default.
    /// </summary>
    private static readonly string[] DarkNames = ["Dark", "Default"];
}
