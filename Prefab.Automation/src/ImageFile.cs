using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Iptc;
using MetadataExtractor.Formats.Xmp;
using Prefab.Core.Models;
using SkiaSharp;

namespace Prefab.Automation;

/// <summary>
/// Reading and rewriting pictures. SkiaSharp decodes, scales and encodes the pixels; MetadataExtractor
/// reads the metadata. An encoder writes pixels alone, so every file written here carries no
/// metadata, and the EXIF orientation is turned into the pixels first so the picture still stands
/// the right way up.
/// </summary>
public static class ImageFile
{
    /// <summary>The quality a resized or stripped picture is written back at, where its format is lossy.</summary>
    private const int RewriteQuality = 90;

    /// <summary>Fields that say who took a picture or with what; any GPS, IPTC or XMP field counts as well.</summary>
    private static readonly int[] IdentifyingTags =
    [
        ExifDirectoryBase.TagMake, ExifDirectoryBase.TagModel, ExifDirectoryBase.TagArtist, ExifDirectoryBase.TagCopyright,
        ExifDirectoryBase.TagCameraOwnerName, ExifDirectoryBase.TagBodySerialNumber,
    ];

    /// <summary>When the picture was taken, by the camera's clock; null for a file that records none.</summary>
    public static Task<DateTimeOffset?> CaptureDateAsync(string path) => Task.Run(() => Captured(Metadata(path)));

    /// <summary>Whether this machine has an encoder for the format.</summary>
    public static Task<bool> CanWriteAsync(ImageFormat format) => Task.Run(() =>
    {
        using var probe = new SKBitmap(1, 1);
        using var encoded = probe.Encode(Skia(format), RewriteQuality);
        return encoded is not null;
    });

    public static Task<ImageDescription> DescribeAsync(string path, CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        using var codec = Open(path);
        var metadata = Metadata(path);
        ushort? orientation = metadata.OfType<ExifIfd0Directory>().FirstOrDefault() is { } ifd0
            && ifd0.TryGetUInt16(ExifDirectoryBase.TagOrientation, out var turned) ? turned : null;
        var identifying = metadata.Any(directory =>
            directory is GpsDirectory or IptcDirectory or XmpDirectory ? directory.TagCount > 0 : IdentifyingTags.Any(directory.ContainsTag));
        return new ImageDescription((uint)codec.Info.Width, (uint)codec.Info.Height, Container(codec.EncodedFormat),
            orientation, identifying, Captured(metadata));
    }, cancellationToken);

    public static Task ConvertAsync(string source, string destination, ImageFormat format, double quality,
        CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        using var picture = Upright(source, out _);
        Save(picture, destination, Skia(format), (int)Math.Round(quality * 100));
    }, cancellationToken);

    /// <summary>Scales the picture down so its longer side is at most <paramref name="maxDimension"/> pixels.</summary>
    public static Task ResizeAsync(string source, string destination, int maxDimension, CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        using var picture = Upright(source, out var format);
        var scale = Math.Min(1d, (double)maxDimension / Math.Max(picture.Width, picture.Height));
        var size = picture.Info.WithSize(Math.Max(1, (int)Math.Round(picture.Width * scale)), Math.Max(1, (int)Math.Round(picture.Height * scale)));
        using var resized = picture.Resize(size, new SKSamplingOptions(SKCubicResampler.Mitchell))
            ?? throw new ImagingException($"{Path.GetFileName(source)} could not be resized.");
        Save(resized, destination, format, RewriteQuality);
    }, cancellationToken);

    /// <summary>Writes the picture again in its own format, without its metadata.</summary>
    public static Task StripMetadataAsync(string source, string destination, CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        using var picture = Upright(source, out var format);
        Save(picture, destination, format, RewriteQuality);
    }, cancellationToken);

    private static SKCodec Open(string path) =>
        SKCodec.Create(path) ?? throw new ImagingException($"{Path.GetFileName(path)} is not a picture this machine can read.");

    private static IReadOnlyList<MetadataExtractor.Directory> Metadata(string path)
    {
        try { return ImageMetadataReader.ReadMetadata(path); }
        catch (Exception ex) when (ex is ImageProcessingException or MetadataException or IOException or UnauthorizedAccessException) { return []; }
    }

    private static DateTimeOffset? Captured(IReadOnlyList<MetadataExtractor.Directory> metadata) =>
        metadata.OfType<ExifSubIfdDirectory>().FirstOrDefault() is { } exif && exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out var taken)
            ? new DateTimeOffset(DateTime.SpecifyKind(taken, DateTimeKind.Unspecified), TimeSpan.Zero)
            : null;

    /// <summary>The decoded pixels, turned as the EXIF orientation says, and the format they came in.</summary>
    private static SKBitmap Upright(string path, out SKEncodedImageFormat format)
    {
        using var codec = Open(path);
        format = codec.EncodedFormat;
        var decoded = SKBitmap.Decode(codec) ?? throw new ImagingException($"{Path.GetFileName(path)} could not be decoded.");
        var (w, h) = (decoded.Width, decoded.Height);
        // Where each orientation sends a pixel (x, y): the EXIF tag's values 2..8.
        SKMatrix? turn = codec.EncodedOrigin switch
        {
            SKEncodedOrigin.TopRight => new SKMatrix(-1, 0, w, 0, 1, 0, 0, 0, 1),
            SKEncodedOrigin.BottomRight => new SKMatrix(-1, 0, w, 0, -1, h, 0, 0, 1),
            SKEncodedOrigin.BottomLeft => new SKMatrix(1, 0, 0, 0, -1, h, 0, 0, 1),
            SKEncodedOrigin.LeftTop => new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1),
            SKEncodedOrigin.RightTop => new SKMatrix(0, -1, h, 1, 0, 0, 0, 0, 1),
            SKEncodedOrigin.RightBottom => new SKMatrix(0, -1, h, -1, 0, w, 0, 0, 1),
            SKEncodedOrigin.LeftBottom => new SKMatrix(0, 1, 0, -1, 0, w, 0, 0, 1),
            _ => null,
        };
        if (turn is null) return decoded;
        // The last four turn the picture on its side, so width and height trade places.
        var sideways = codec.EncodedOrigin >= SKEncodedOrigin.LeftTop;
        var upright = new SKBitmap(decoded.Info.WithSize(sideways ? h : w, sideways ? w : h));
        using (var canvas = new SKCanvas(upright))
        {
            canvas.SetMatrix(turn.Value);
            canvas.DrawBitmap(decoded, 0, 0, SKSamplingOptions.Default, null);
        }
        decoded.Dispose();
        return upright;
    }

    private static void Save(SKBitmap picture, string destination, SKEncodedImageFormat format, int quality)
    {
        using var encoded = picture.Encode(format, quality)
            ?? throw new ImagingException($"This machine has no encoder for {format}.");
        using var file = File.Create(destination);
        encoded.SaveTo(file);
    }

    private static SKEncodedImageFormat Skia(ImageFormat format) => format switch
    {
        ImageFormat.Jpeg => SKEncodedImageFormat.Jpeg,
        ImageFormat.Png => SKEncodedImageFormat.Png,
        _ => SKEncodedImageFormat.Heif,
    };

    /// <summary>The format as the Windows Imaging Component names its containers; empty for one it has no name for.</summary>
    private static Guid Container(SKEncodedImageFormat format) => format switch
    {
        SKEncodedImageFormat.Jpeg => new("19e4a5aa-5662-4fc5-a0c0-1758028e1057"),
        SKEncodedImageFormat.Png => new("1b7cfaf4-713f-473c-bbcd-6137425faeaf"),
        SKEncodedImageFormat.Gif => new("1f8a5601-7d4d-4cbd-9c82-1bc8d4eeb9a5"),
        SKEncodedImageFormat.Bmp => new("0af1d87e-fcfe-4188-bdeb-a7906471cbe3"),
        SKEncodedImageFormat.Webp => new("e094b0e2-67f2-45b3-b0ea-115337ca7cf3"),
        SKEncodedImageFormat.Heif => new("e1e62521-6787-405b-a339-500715b5763f"),
        _ => Guid.Empty,
    };
}
