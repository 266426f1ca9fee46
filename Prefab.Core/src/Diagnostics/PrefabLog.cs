using System;

namespace Prefab.Core.Diagnostics;

public static class PrefabLog {
    /// <summary>
    /// Sink the host points at its logging facility.  Defaults to no-op.
    /// </summary>
    public static Action<string> Sink { get; set; } = _ => { };

    /// <summary>
    /// Every message gets the "Prefab: " prefix; a null Sink throws here.
    /// </summary>
    public static void Write(string message) => Sink("Prefab: " + message);

    /// <summary>
    /// Uses composite formatting, so literal braces in format must be doubled.
    /// </summary>
    public static void Write(string format, params object[] args) => Write(string.Format(format, args));
}
