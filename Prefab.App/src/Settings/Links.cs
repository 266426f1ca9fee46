using System;
using Windows.System;

namespace Prefab.App.Settings;

/// <summary>
/// Sends a browser to an address.
/// </summary>
internal static class Links
{
    public static void Open(string address)
    {
        // Addresses that are not absolute URIs are dropped without a word.
        if (!Uri.TryCreate(address, UriKind.Absolute, out var uri))
        {
            return;
        }

        // The launch is not awaited; whether a browser opened is not reported.
        _ = Launcher.LaunchUriAsync(uri);
    }
}
