using System.IO.Compression;
using MetadataExtractor.Util;
using Prefab.Core.Files;

namespace Prefab.Automation;

/// <summary>
/// What a file is, read from its first bytes rather than its name, and the folder a sort by kind
/// puts it in.
/// </summary>
public static class FileKinds
{
    // The signatures of the archive formats a download is usually packed in.
    private static readonly byte[][] ArchiveSignatures =
    [
        [0x1F, 0x8B], "BZh"u8.ToArray(), "Rar!"u8.ToArray(), [0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C],
        [0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00], [0x28, 0xB5, 0x2F, 0xFD],
    ];

    // PDF, the old Office compound file, and RTF.
    private static readonly byte[][] DocumentSignatures =
        ["%PDF"u8.ToArray(), [0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1], @"{\rtf"u8.ToArray()];

    public static FileKind Of(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            // MetadataExtractor knows pictures, films and sounds by their first bytes.
            var mime = FileTypeDetector.DetectFileType(stream).GetMimeType() ?? string.Empty;
            if (mime.StartsWith("image/", StringComparison.Ordinal)) return FileKind.Image;
            if (mime.StartsWith("video/", StringComparison.Ordinal)) return FileKind.Video;
            if (mime.StartsWith("audio/", StringComparison.Ordinal)) return FileKind.Audio;

            stream.Position = 0;
            var head = new byte[8];
            var read = stream.ReadAtLeast(head, head.Length, throwOnEndOfStream: false);
            var start = head[..read];
            if (DocumentSignatures.Any(signature => start.AsSpan().StartsWith(signature))) return FileKind.Document;
            if (ArchiveSignatures.Any(signature => start.AsSpan().StartsWith(signature))) return FileKind.Archive;
            if (start.AsSpan().StartsWith("PK\u0003\u0004"u8))
            {
                // Word, Excel, PowerPoint and OpenDocument files are zips too; they carry a part
                // list (or a mimetype entry) that a plain zip does not.
                stream.Position = 0;
                using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
                return zip.GetEntry("[Content_Types].xml") is not null || zip.GetEntry("mimetype") is not null
                    ? FileKind.Document
                    : FileKind.Archive;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // Unreadable: judged by its name below.
        }

        // A file with no signature, plain text say, is known only by its name.
        return FileTypeRegistry.ForFileName(path).Category switch
        {
            FileTypeCategory.Document => FileKind.Document,
            FileTypeCategory.Archive => FileKind.Archive,
            _ => FileKind.Other,
        };
    }

    /// <summary>The folder a sort by kind puts files of this kind in.</summary>
    public static string FolderName(FileKind kind) => kind switch
    {
        FileKind.Image => "Images",
        FileKind.Document => "Documents",
        FileKind.Archive => "Archives",
        _ => kind.ToString(),
    };
}
