using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

public static class ImageFormatExtensions
{
    // The display word and the file extension differ: "JPEG" in the word,
    // "jpg" in the name.
    public static string DisplayName(this ImageFormat format) => format switch
    {
        ImageFormat.Jpeg => "JPEG",
        ImageFormat.Png => "PNG",
        ImageFormat.Heic => "HEIC",
        _ => throw new ArgumentOutOfRangeException(nameof(format)),
    };

    /// <summary>
    /// Throws on a value outside the three, so a new format must be added to both switches.
    /// </summary>
    public static string FileExtension(this ImageFormat format) => format switch
    {
        ImageFormat.Jpeg => "jpg",
        ImageFormat.Png => "png",
        ImageFormat.Heic => "heic",
        _ => throw new ArgumentOutOfRangeException(nameof(format)),
    };
}
