namespace Prefab.Core.Files;

/// <summary>What kind of file a name is.</summary>
public enum FileTypeCategory { Code, Markup, Data, Config, Document, Image, Media, Archive, Other }

/// <summary>How a file's content is held: as text, as bytes, or as a structured document.</summary>
public enum FileContentMode { Text, Binary, Structured }

/// <summary>One kind of file: its extensions, its name and icon, and how its content is held.</summary>
public sealed record FileTypeDefinition(string Identifier, string[] Extensions, string DisplayName, string Icon,
    FileTypeCategory Category, FileContentMode ContentMode)
{
    /// <summary>Whether the file's content can be written as text in the template.</summary>
    public bool IsEditable => ContentMode == FileContentMode.Text;
}
