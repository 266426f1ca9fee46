using System.Runtime.InteropServices;
using System.Text;

namespace Prefab.Platform;

/// Whether this process is an installed, packaged app.
public static class PackageIdentity
{
    /// `APPMODEL_ERROR_NO_PACKAGE`: the process has no package identity.
    private const int NoPackage = 15700;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFullName(ref uint length, StringBuilder? fullName);

    // Asks the system with an empty buffer; only the return code matters.
    private static bool Detect()
    {
        uint length = 0;
        var rc = GetCurrentPackageFullName(ref length, null);
        // Any return code other than the no-package error counts as packaged, including unexpected
        // failures.
        return rc != NoPackage;   // success (0) or ERROR_INSUFFICIENT_BUFFER both mean packaged
    }

    /// True when the platform gives this process an identity at all.
    public static bool IsPackaged { get; } = Detect();
}
