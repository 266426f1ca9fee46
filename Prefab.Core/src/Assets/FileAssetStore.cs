using System.Security.Cryptography;
using Prefab.Core.Diagnostics;
using Prefab.Core.Import;
using Prefab.Core.Services;

namespace Prefab.Core.Assets;

/// <summary>
/// Files tie their content to copies owned by Prefab, named for what they
/// hold. Adding the same bytes twice finds the copy already there rather than
/// keeping a second.
/// </summary>
public sealed class FileAssetStore : IAssetStore
{
    /// <summary>
    /// The cap is 100 MiB, 104,857,600 bytes; anything longer is refused before hashing or copying.
    /// </summary>
    public const long DefaultMaxAssetSize = 100L * 1024 * 1024;

    private readonly string _directory;

    public FileAssetStore(string? directory = null, long maxAssetSize = DefaultMaxAssetSize)
    {
        MaxAssetSize = maxAssetSize;
        // A null directory falls back to the shared assets folder, so tests can point the store
        // elsewhere.
        _directory = directory ?? PrefabPaths.AssetsDirectory;
    }

    public long MaxAssetSize { get; }

    public string Directory => _directory;

    public string? PathFor(string assetId)
    {
        // A malformed id never reaches Path.Combine, so it cannot name a path outside the folder
        // or any file StoreAsync did not write.
        if (!IsWellFormedId(assetId)) return null;

        var path = System.IO.Path.Combine(_directory, assetId);
        return File.Exists(path) ? path : null;
    }

    public bool Exists(string assetId) => PathFor(assetId) is not null;

    public long? SizeOf(string assetId)
    {
        var path = PathFor(assetId);
        return path is null ? null : new FileInfo(path).Length;
    }

    public async Task<StoredAsset> StoreAsync(string sourcePath, CancellationToken cancellationToken = default)
    {
        var info = new FileInfo(sourcePath);
        if (!info.Exists) throw new FileNotFoundException($"There is no file at {sourcePath}", sourcePath);

        // Checked before the folder is created or the file is read, so an oversized file leaves no
        // trace in the store.
        if (info.Length > MaxAssetSize)
            throw new AssetTooLargeException(System.IO.Path.GetFileName(sourcePath), info.Length, MaxAssetSize);

        System.IO.Directory.CreateDirectory(_directory);

        // The file is read twice, once to hash and once to copy; if it changes in between, the
        // copy can hold bytes other than those named.
        var id = await ComputeIdAsync(sourcePath, cancellationToken);
        var destination = System.IO.Path.Combine(_directory, id);

        // The id is the content's own identity, so a copy already there says
        // for certain that these are the same bytes.
        if (!File.Exists(destination))
            File.Copy(sourcePath, destination);

        // The size comes from before hashing, not from the stored copy.
        return new StoredAsset(id, info.Length);
    }

    /// <summary>
    /// Hashed rather than named by the file's own name because two different
    /// files can share one. The extension makes the store legible, and is kept
    /// because a program that opens a file chooses its program by it.
    /// </summary>
    public static async Task<string> ComputeIdAsync(string path, CancellationToken cancellationToken = default)
    {
        await using var stream = File.OpenRead(path);
        var digest = await SHA256.HashDataAsync(stream, cancellationToken);

        // Lower-cased so that "Photo.PNG" and "photo.png" with the same bytes give one id.
        // GetExtension takes only the part after the last dot, so "a.tar.gz" gives "gz".
        var extension = System.IO.Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
        // An extension IsWellFormedId would not accept is left off, so the id stays reachable.
        if (!extension.All(Char.IsAsciiLetterOrDigit)) extension = string.Empty;
        var id = Convert.ToHexString(digest).ToLowerInvariant();
        // For example, a file "Logo.SVG" gives 64 lowercase hex digits, then ".svg"; a file with
        // no extension gives only the 64 digits.
        return extension.Length == 0 ? id : $"{id}.{extension}";
    }

    public async Task CopyToAsync(string assetId, string destinationPath, CancellationToken cancellationToken = default)
    {
        var source = PathFor(assetId) ?? throw new FileNotFoundException($"Prefab has no stored copy of {assetId}");

        await using var reading = File.OpenRead(source);
        // File.Create replaces whatever is already at the destination.
        await using var writing = File.Create(destinationPath);
        await reading.CopyToAsync(writing, cancellationToken);
    }

    /// <summary>
    /// Nothing references the copies once their node has gone, so without this
    /// the folder would grow with every replaced file.
    /// </summary>
    public int CollectGarbage(ISet<string> referenced)
    {
        if (!System.IO.Directory.Exists(_directory)) return 0;

        var removed = 0;
        foreach (var path in System.IO.Directory.EnumerateFiles(_directory))
        {
            var id = System.IO.Path.GetFileName(path);
            // The set's own comparer decides matches; ReferencedAssetIds builds one that is
            // ordinal, matching the lowercase ids exactly.
            if (referenced.Contains(id)) continue;

            try
            {
                File.Delete(path);
                removed++;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // One copy lost to a file that is open elsewhere is not worth
                // failing the rest of the collection over.
                PrefabLog.Write($"Could not remove unused asset {id}: {exception.Message}");
            }
        }

        if (removed > 0)
            PrefabLog.Write($"Removed {removed} unused template file(s)");

        return removed;
    }

    /// <summary>
    /// The assets still pointed to, from every node of every template given.
    /// </summary>
    public ISet<string> ReferencedAssetIds(IEnumerable<Models.Template> templates)
    {
        // Ordinal because ids are compared as exact file names.
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var template in templates)
            Walk(template.RootNodes);
        return ids;

        void Walk(IEnumerable<Models.TemplateNode> nodes)
        {
            foreach (var node in nodes)
            {
                var id = node.FileAssetId;
                if (!string.IsNullOrEmpty(id)) ids.Add(id);
                // Recursion goes as deep as the tree does.
                Walk(node.Children);
            }
        }
    }

    /// <summary>
    /// Reads the node's source again and stores it.
    /// Returns null when the original is gone, cannot be read, or there is no
    /// source at all, so the caller reports that rather than overwriting what
    /// it has.
    /// </summary>
    public async Task<StoredAsset?> RefreshFromSourceAsync(
        Models.TemplateNode node,
        CancellationToken cancellationToken = default)
    {
        var source = node.SourceOnThisMachine();
        // Checked here so that a missing original returns null without throwing or logging.
        if (source is null || !File.Exists(source)) return null;

        try
        {
            return await StoreAsync(source, cancellationToken);
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or AssetTooLargeException)
        {
            PrefabLog.Write($"Could not refresh from {source}: {exception.Message}");
            return null;
        }
    }

    /// <summary>
    /// The text again, for a file that was brought in as text and is showing
    /// that text rather than a copy.
    /// </summary>
    public async Task<string?> RefreshTextFromSourceAsync(
        Models.TemplateNode node,
        CancellationToken cancellationToken = default)
    {
        var source = node.SourceOnThisMachine();
        if (source is null || !File.Exists(source)) return null;

        // A null result means the file could not be read as UTF-8 text; it is logged and passed on
        // as null.
        var text = await FolderImporter.ReadAsUtf8Async(source, cancellationToken);
        if (text is null)
            PrefabLog.Write($"Could not refresh from {source}: it could not be read as text");

        return text;
    }

    /// <summary>
    /// Whether an identifier has the shape StoreAsync gives one. Anything else
    /// cannot have come out of StoreAsync, so it is treated as absent rather
    /// than left to name a file the folder will never turn out to contain.
    /// </summary>
    internal static bool IsWellFormedId(string assetId)
    {
        // Empty is rejected before slicing, though the length check would also reject it.
        if (assetId.Length == 0) return false;

        var dot = assetId.IndexOf('.');
        // Everything before the first dot must be the 64-digit hash; further dots are allowed only
        // in the extension.
        var hash = dot < 0 ? assetId : assetId[..dot];
        var extension = dot < 0 ? string.Empty : assetId[(dot + 1)..];

        return hash.Length == 64
            && hash.All(Char.IsAsciiHexDigitLower)
            && extension.All(character => Char.IsAsciiLetterOrDigit(character) || character == '.');
    }
}

public sealed class AssetTooLargeException : Exception
{
    public AssetTooLargeException(string fileName, long size, long maxSize)
        : base($"{fileName} is {Describe(size)}, more than the {Describe(maxSize)} a template file may be")
    {
        FileName = fileName;
    }

    public string FileName { get; }

    private static string Describe(long bytes)
        => bytes < 1024 * 1024 ? $"{bytes / 1024.0:0.#} KB" : $"{bytes / 1048576.0:0.#} MB";
}
