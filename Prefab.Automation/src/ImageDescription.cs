namespace Prefab.Automation;

/// <summary>
/// What can be known about an image without decoding its pixels: its size, its container, its
/// orientation, and the metadata it carries.
/// </summary>
/// <param name="PixelWidth">The width in pixels.</param>
/// <param name="PixelHeight">The height in pixels.</param>
/// <param name="ContainerFormat">The image's container format, as a code.</param>
/// <param name="Orientation">The EXIF orientation tag, 1..8; <c>null</c> if the container carries none.</param>
/// <param name="HasIdentifyingMetadata">Whether the metadata carries identifying fields.</param>
/// <param name="Captured">The camera's own clock reading for the moment of capture, if recorded.</param>
public readonly record struct ImageDescription(
    uint PixelWidth,
    uint PixelHeight,
    Guid ContainerFormat,
    ushort? Orientation,
    bool HasIdentifyingMetadata,
    DateTimeOffset? Captured);
