/*
 * Immutable record struct holding four integer counts, compared by value rather than reference.
 */
namespace Prefab.App.Structure;

public readonly record struct TemplateCounts(int Folders, int Files, int Placeholders, int Actions);
