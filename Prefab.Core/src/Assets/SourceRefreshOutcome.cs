namespace Prefab.Core.Assets;

/// <summary>What reading one file's original again came to.</summary>
public enum SourceRefreshOutcome
{
    /// <summary>The original had changed, and the template now holds the new content.</summary>
    Updated,
    /// <summary>The original was the same.</summary>
    Unchanged,
    /// <summary>The original is gone or could not be read.</summary>
    Unavailable,
    /// <summary>The original was on a Mac, out of reach here.</summary>
    OnAMac,
}
