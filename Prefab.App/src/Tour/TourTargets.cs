using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace Prefab.App.Tour;

/// <summary>Elements a tour step can point at, registered by id and held weakly so the tour
///          never keeps a page alive.</summary>
public static class TourTargets
{
    /// <summary>
    /// Ordinal keys: an id must match exactly. Registering an id again replaces the earlier
    /// element.
    /// </summary>
    static readonly Dictionary<string, WeakReference<FrameworkElement>> Known = new(StringComparer.Ordinal);

    public static void Register(string id, FrameworkElement element)
    {
        // A weak reference means a page that is unloaded without calling Forget can still be
        // collected; Locate then treats the id as gone.
        Known[id] = new WeakReference<FrameworkElement>(element);
    }

    public static void Forget(string id)
    {
        Known.Remove(id);
    }

    /// <summary>Where the element registered under <paramref name="id"/> sits, relative to
    ///          <paramref name="within"/>; null if it is unknown, gone, not laid out yet, or not
    ///          in the same tree.</summary>
    public static Rect? Locate(string id, UIElement within)
    {
        if (!Known.TryGetValue(id, out WeakReference<FrameworkElement>? reference))
        {
            return null;
        }
        if (!reference.TryGetTarget(out FrameworkElement? element))
        {
            return null;
        }
        // A zero size means the element is not laid out yet or is collapsed, and a zero rect would
        // give the tour nothing to point at.
        if (element.ActualWidth <= 0 || element.ActualHeight <= 0)
        {
            return null;
        }

        try
        {
            // TransformToVisual throws ArgumentException when the two elements are not in the same
            // visual tree; that case is reported as null like the others.
            Point origin = element.TransformToVisual(within).TransformPoint(new Point(0, 0));
            return new Rect(origin.X, origin.Y, element.ActualWidth, element.ActualHeight);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
