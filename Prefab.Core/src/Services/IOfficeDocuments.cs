namespace Prefab.Core.Services;

/// <summary>Handles Word and Excel documents: placeholder keys, substitution, and starter files.</summary>
public interface IOfficeDocuments
{
    /// <summary>True for the extensions of an Office file the handler knows.</summary>
    bool Handles(string fileName);

    /// <summary>The keys that a Word or Excel template's placeholders reference. Empty for any other file, and on an unparseable file.</summary>
    ISet<string> PlaceholderKeys(string path);

    /// <summary>Copies an Office file to destinationPath with its placeholders substituted. Returns false if the file is not one it knows.</summary>
    Task<bool> SubstituteAsync(string sourcePath, string destinationPath, IReadOnlyDictionary<string, string> values, CancellationToken cancellationToken = default);

    /// <summary>Writes a starter document from text: a Word document for .docx, a spreadsheet for .xlsx, by filename.</summary>
    Task<bool> TryBuildAsync(string fileName, string text, string destinationPath, CancellationToken cancellationToken = default);
}
