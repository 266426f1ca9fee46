namespace Prefab.Platform;

/// <summary>
/// The states of signing in, including one that the user blocked.
/// </summary>
public enum SignInState
{
    Off,
    On,
    BlockedByUser,
    /// <summary>Not known yet, while the state is being read.</summary>
    Asking
}
