using Microsoft.UI.Xaml;

namespace Prefab.App.Shell;

// `x:Bind` is compiled against `Visibility`, so no converter type may appear
// in a binding.
public static class Show
{
    public static Visibility When(bool condition) => condition ? Visibility.Visible : Visibility.Collapsed;
    public static Visibility Unless(bool condition) => condition ? Visibility.Collapsed : Visibility.Visible;
}
