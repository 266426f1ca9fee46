using System.Globalization;

namespace Prefab.App.Structure;

/// <summary>Shared ordering for pane rows and drawer rows.</summary>
public static class NaturalOrder
{
    /// <summary>Alphabetical, numerically — so "Folder 10" doesn't fall between 1 and 2.</summary>
    public static IComparer<string> Comparer { get; } = Comparer<string>.Create((left, right) =>
        CultureInfo.CurrentCulture.CompareInfo.Compare(left, right,
            CompareOptions.IgnoreCase | CompareOptions.NumericOrdering));
}
