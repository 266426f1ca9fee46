namespace Prefab.Automation;

/// <summary>
/// Thrown when an image cannot be read or written.
/// </summary>
public sealed class ImagingException : Exception
{
    /// <summary>
    /// Carries only a message; the cause of the failure is not kept as an inner exception.
    /// </summary>
    public ImagingException(string message) : base(message) { }
}
