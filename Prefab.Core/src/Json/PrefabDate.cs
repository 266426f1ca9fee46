using System;
using System.Text.Json;
using System.Globalization;

namespace Prefab.Core.Json;

/// <summary>
/// A date held as seconds since 2001-01-01T00:00:00Z, as a double.
/// </summary>
public readonly struct PrefabDate : IEquatable<PrefabDate>
{
    /// <summary>
    /// The reference date the seconds count from — 2001-01-01T00:00:00Z.
    /// </summary>
    public static readonly DateTimeOffset AppleReferenceDate =
        new DateTimeOffset(2001, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Seconds since <see cref="AppleReferenceDate"/>.
    /// </summary>
    public double ReferenceSeconds { get; }

    public PrefabDate(double referenceSeconds)
    {
        ReferenceSeconds = referenceSeconds;
    }

    /// <summary>
    /// The date an absolute instant names.
    /// </summary>
    public static PrefabDate FromDateTimeOffset(DateTimeOffset value)
    {
        // A date one day after the reference gives 86400 seconds; one before it gives a negative
        // count.
        return new PrefabDate(referenceSeconds: (value - AppleReferenceDate).TotalSeconds);
    }

    public DateTimeOffset ToDateTimeOffset()
    {
        // AddSeconds throws for counts past DateTimeOffset's range.
        return AppleReferenceDate.AddSeconds(ReferenceSeconds);
    }

    /// <summary>
    /// The same date rounded down to the whole second.
    /// </summary>
    public PrefabDate TruncatedToSecond()
    {
        // Floor rounds toward minus infinity, so -0.5 becomes -1 and not 0.
        return new PrefabDate(Math.Floor(ReferenceSeconds));
    }

    public bool Equals(PrefabDate other)
    {
        // Double equality, so NaN never equals itself and 0 equals -0 while their hash codes may
        // differ.
        return ReferenceSeconds.Equals(other.ReferenceSeconds);
    }

    public override bool Equals(object? obj)
    {
        return obj is PrefabDate other && Equals(other);
    }

    public override int GetHashCode()
    {
        return ReferenceSeconds.GetHashCode();
    }

    public override string ToString()
    {
        return ToDateTimeOffset().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    }

    public static bool operator ==(PrefabDate left, PrefabDate right) => left.Equals(right);

    public static bool operator !=(PrefabDate left, PrefabDate right) => !left.Equals(right);
}
