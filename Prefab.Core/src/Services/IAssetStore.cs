using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>Where imported file bytes are kept, named for their content.</summary>
public interface IAssetStore
{
    /// <summary>The stored copy's path, or null when there is none.</summary>
    string? PathFor(string assetId);

    bool Exists(string assetId);

    /// <summary>Stores a copy of the file and gives its id and size.</summary>
    Task<StoredAsset> StoreAsync(string sourcePath, CancellationToken cancellationToken = default);

    /// <summary>Writes the stored copy to the destination, replacing what is there.</summary>
    Task CopyToAsync(string assetId, string destinationPath, CancellationToken cancellationToken = default);

    /// <summary>Removes every stored copy not in the set; gives how many went.</summary>
    int CollectGarbage(ISet<string> referenced);

    /// <summary>The asset ids the templates' nodes point to.</summary>
    ISet<string> ReferencedAssetIds(IEnumerable<Template> templates);
}
