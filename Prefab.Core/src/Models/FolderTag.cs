using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

public sealed class FolderTag
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }
    [JsonPropertyName("color")]
    public required FolderColor Color { get; set; }

    // Tags are keyed by name so a tag applied to every folder using the same word is
    // recorded once.
    public static bool SameName(string left, string right) =>
        string.Compare(left, right, StringComparison.InvariantCultureIgnoreCase) == 0;

    // Keeps the first non-empty name for each tag, filling in a colour it was missing.
    public static List<FolderTag> Normalise(IEnumerable<FolderTag> tags)
    {
        var kept = new List<FolderTag>();
        foreach (var tag in tags)
        {
            // Trimming before comparing keeps " work" and "work" from becoming two tags.
            var name = tag.Name.Trim();
            // Blank or whitespace-only names are dropped entirely.
            if (name.Length == 0) continue;
            var existing = kept.FirstOrDefault(saved => SameName(saved.Name, name));
            if (existing is null)
            {
                // A new tag is stored, so the caller's tags are left untouched, though Extra is
                // shared with the input tag.
                kept.Add(new FolderTag { Name = name, Color = tag.Color, Extra = tag.Extra });
                continue;
            }
            // Only a missing colour is filled in; a later tag never overwrites a colour already
            // set.
            if (existing.Color == FolderColor.None && tag.Color != FolderColor.None)
            {
                existing.Color = tag.Color;
            }
        }
        return kept;
    }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
