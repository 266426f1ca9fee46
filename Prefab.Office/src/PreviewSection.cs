using System.Collections.Generic;

namespace Prefab.Office;

/// <summary>A numbered section of a document preview, with its title
/// and the content blocks it holds.</summary>
public sealed record PreviewSection(int Id, string Title, IReadOnlyList<PreviewBlock> Blocks);
