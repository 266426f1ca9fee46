using Windows.ApplicationModel;

namespace Prefab.Platform;

/// <summary>
/// Start at sign-in. Packaged (MSIX identity): the host's StartupTask.
/// Not packaged (the build and the tests): the preference the
/// <see cref="ShellRegistration"/> already keeps.
/// </summary>
/// <param name="registration">The not-packaged preference store; unused when
/// packaged.</param>
public sealed class StartAtSignIn(ShellRegistration registration)
{
    /// <summary>The StartupTask id in Package.appxmanifest.</summary>
    public const string TaskId = "PrefabStartup";

    /// <summary>The switch's state right now.</summary>
    public async Task<SignInState> ReadAsync()
    {
        if (!PackageIdentity.IsPackaged)
        {
            return registration.StartsWithWindows ? SignInState.On : SignInState.Off;
        }
        return Describe((await StartupTask.GetAsync(TaskId)).State);
    }

    /// <summary>Flip it; returns the state it settles at (a refused request
    /// leaves the switch where it was).</summary>
    public async Task<SignInState> SetAsync(bool on)
    {
        if (!PackageIdentity.IsPackaged)
        {
            registration.StartsWithWindows = on;
            // The not-packaged preference is set directly and cannot be refused, so the requested
            // state is echoed back.
            return on ? SignInState.On : SignInState.Off;
        }
        StartupTask task = await StartupTask.GetAsync(TaskId);
        if (!on)
        {
            // Disabling needs no consent, so Off is reported without re-reading the task.
            task.Disable();
            return SignInState.Off;
        }
        // Enabling may be refused, so the result comes from the returned state. DisabledByUser
        // maps to BlockedByUser, which the user can only undo from Windows settings.
        return Describe(await task.RequestEnableAsync());
    }

    private static SignInState Describe(StartupTaskState state) => state switch
    {
        StartupTaskState.Enabled or StartupTaskState.EnabledByPolicy => SignInState.On,
        StartupTaskState.DisabledByUser => SignInState.BlockedByUser,
        _ => SignInState.Off,
    };
}
