/*
 * Names broad categories of files, with Other as a sixth kind.
 */
namespace Prefab.Automation;

public enum FileKind
{
    /// <summary>
    /// Image is first, so it has the value 0 and a default FileKind reads as Image, not Other.
    /// </summary>
    Image,
    Video,
    Audio,
    Document,
    Archive,
    Other
}
