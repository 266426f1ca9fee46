using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>Reads and writes .prefab bundles: a zip with a manifest.json and the stored files under assets/.</summary>
public interface ITemplateArchive
{
    /// <summary>Current bundle format, written to manifest.json.</summary>
    int FormatVersion { get; }

    /// <summary>Writes templates to a bundle at destinationPath. The provider resolves embedded templates.</summary>
    Task ExportAsync(IReadOnlyList<Template> templates, string destinationPath, Func<Guid, Template?>? provider = null, CancellationToken cancellationToken = default);

    /// <summary>Reads a bundle.</summary>
    Task<ImportedArchive> ReadAsync(string sourcePath, CancellationToken cancellationToken = default);
}
