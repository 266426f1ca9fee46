using Microsoft.UI.Text;
using Microsoft.UI.Xaml;

namespace Prefab.App.DesignSystem;

/// <summary>
/// One role in PrefabFont. Point size, weight and whether it's monospaced.
/// </summary>
public readonly record struct TypeRole(double Size, ushort Weight, bool Monospaced = false);

/// <summary>
/// The app's type roles, each a point size and a weight, with the two
/// monospaced roles marked as such.
/// </summary>
public static class PrefabFont
{
    /// <summary>
    /// Roles go from largest to smallest, except that the two monospaced roles come last.
    /// </summary>
    public static readonly TypeRole Display = new(22, 700);
    public static readonly TypeRole Title = new(17, 600);
    public static readonly TypeRole Heading = new(15, 600);
    public static readonly TypeRole Body = new(13, 400);
    public static readonly TypeRole BodyStrong = new(13, 500);
    public static readonly TypeRole Callout = new(12, 400);
    public static readonly TypeRole CalloutStrong = new(12, 500);
    public static readonly TypeRole Caption = new(11, 400);
    public static readonly TypeRole Overline = new(11, 600);
    public static readonly TypeRole Badge = new(10, 600);
    /// <summary>
    /// Same size and weight as Callout, but monospaced.
    /// </summary>
    public static readonly TypeRole Mono = new(12, 400, Monospaced: true);
    public static readonly TypeRole MonoSmall = new(11, 400, Monospaced: true);
}
