using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>Reads and writes .prefabz bundles: a zip with a prefab.json index and one .md per template.</summary>
public interface ITemplateArchive
{
    /// <summary>Current bundle format, written to prefab.json.</summary>
    int FormatVersion { get; }

    /// <summary>Writes templates to a bundle at destinationPath. The provider resolves board includes.</summary>
    Task ExportAsync(IReadOnlyList<Template> templates, string destinationPath, Func<Guid, Template?>? provider = null, CancellationToken cancellationToken = default);

    /// <summary>Reads a bundle.</summary>
    Task<ImportedArchive> ReadAsync(string sourcePath, CancellationToken cancellationToken = default);
}
