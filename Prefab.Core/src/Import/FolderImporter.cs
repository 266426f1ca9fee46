using System.Text;
using Prefab.Core.Assets;
using Prefab.Core.Diagnostics;
using Prefab.Core.Files;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.Core.Import;

/// <summary>
/// Turns a folder on disk into template nodes: the folder itself, with its folders and files below
/// it. A text file's words are kept in the template; any other file is stored as an asset.
/// </summary>
public sealed class FolderImporter(IAssetStore assets)
{
    /// <summary>A text file larger than this is stored as an asset rather than kept as text.</summary>
    private const long MaxTextLength = 1_000_000;

    private static readonly UTF8Encoding StrictUtf8 = new(false, true);

    public async Task<FolderImportResult> ImportAsync(string folderPath, FolderImportOptions options, CancellationToken cancellationToken = default)
    {
        var root = new DirectoryInfo(folderPath);
        if (!root.Exists) throw new DirectoryNotFoundException($"There is no folder at {folderPath}");

        var counts = new Counts();
        var reports = new List<PrefabReport>();
        TemplateNode node = await FolderAsync(root, options, counts, reports, cancellationToken);
        PrefabLog.Write($"Imported {folderPath}: {counts.Folders} folder(s), {counts.Files} file(s)");
        return new FolderImportResult([node], new ImportStatistics(counts.Folders, counts.Files, counts.FilesSkipped, counts.FoldersSkipped), reports);
    }

    /// <summary>The file's text when it is UTF-8 throughout; null when it is not text or can't be read.</summary>
    public static async Task<string?> ReadAsUtf8Async(string path, CancellationToken cancellationToken = default)
    {
        try
        {
            byte[] bytes = await File.ReadAllBytesAsync(path, cancellationToken);
            // A NUL byte is valid UTF-8 but no text file holds one.
            if (Array.IndexOf(bytes, (byte)0) >= 0) return null;
            string text = StrictUtf8.GetString(bytes);
            return text.Length > 0 && text[0] == '\uFEFF' ? text[1..] : text;
        }
        catch (Exception reason) when (reason is DecoderFallbackException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private async Task<TemplateNode> FolderAsync(DirectoryInfo folder, FolderImportOptions options, Counts counts,
        List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        counts.Folders++;
        var node = NewNode(folder.Name, NodeType.Folder);
        IEnumerable<FileSystemInfo> entries;
        try
        {
            entries = folder.EnumerateFileSystemInfos().OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }
        catch (Exception reason) when (reason is IOException or UnauthorizedAccessException)
        {
            reports.Add(new PrefabReport(ReportKind.Warning, $"The contents of '{folder.Name}' could not be read: {reason.Message}"));
            return node;
        }

        foreach (FileSystemInfo entry in entries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            bool hidden = entry.Name.StartsWith('.') || entry.Attributes.HasFlag(FileAttributes.Hidden);
            if (entry is DirectoryInfo child)
            {
                // A link to a folder could lead back up the tree, so it is not followed; node_modules
                // and .git are skipped, as the import dialog tells the user.
                if ((hidden && !options.IncludeHiddenFiles) || child.LinkTarget is not null || child.Name is "node_modules" or ".git")
                {
                    counts.FoldersSkipped++;
                    continue;
                }
                node.Children.Add(await FolderAsync(child, options, counts, reports, cancellationToken));
            }
            else if (options.ContentMode == ImportContentMode.FoldersOnly || (hidden && !options.IncludeHiddenFiles))
            {
                counts.FilesSkipped++;
            }
            else if (await FileAsync((FileInfo)entry, options, reports, cancellationToken) is { } file)
            {
                counts.Files++;
                node.Children.Add(file);
            }
            else
            {
                counts.FilesSkipped++;
            }
        }
        return node;
    }

    private async Task<TemplateNode?> FileAsync(FileInfo file, FolderImportOptions options, List<PrefabReport> reports, CancellationToken cancellationToken)
    {
        var node = NewNode(file.Name, NodeType.File);
        node.FileSourcePath = file.FullName;
        if (options.ContentMode == ImportContentMode.FoldersWithEmptyFiles) return node;

        if (FileTypeRegistry.IsTextFile(file.Name) && file.Length <= MaxTextLength
            && await ReadAsUtf8Async(file.FullName, cancellationToken) is { } text)
        {
            node.FileContent = text;
            return node;
        }

        try
        {
            StoredAsset stored = await assets.StoreAsync(file.FullName, cancellationToken);
            node.FileAssetId = stored.Id;
            node.FileAssetSize = (int)Math.Min(stored.Size, int.MaxValue);
            return node;
        }
        catch (Exception reason) when (reason is IOException or UnauthorizedAccessException or AssetTooLargeException)
        {
            reports.Add(new PrefabReport(ReportKind.Warning, $"'{file.Name}' was left out: {reason.Message}"));
            return null;
        }
    }

    private static TemplateNode NewNode(string name, NodeType type) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        NodeType = type,
        Children = [],
        IsExpanded = true,
    };

    private sealed class Counts
    {
        public int Folders, Files, FilesSkipped, FoldersSkipped;
    }
}
