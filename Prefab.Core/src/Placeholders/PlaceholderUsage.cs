using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

/// <summary>One use of a placeholder: the node it belongs to, and where the name sits there.</summary>
public sealed record PlaceholderUsage(Guid NodeId, string Name, string Path, NodeType NodeType, IReadOnlyList<PlaceholderPlace> Places)
{
    /// <summary>The places as words, in the order they are listed (the popover shows this).</summary>
    public string PlacesText => string.Join(", ", Places.Select(Word));

    /// <summary>A place as the word the UI shows.</summary>
    public static string Word(PlaceholderPlace place) => place switch
    {
        PlaceholderPlace.Name => "Name",
        PlaceholderPlace.Inside => "Inside",
        PlaceholderPlace.Tag => "Tag",
        _ => throw new ArgumentOutOfRangeException(nameof(place)),
    };

    /// <summary>
    /// Every structure node that uses a variable, found in its name, in the file linked to it, or on its tags. Pass
    /// <paramref name="keysInAsset"/> to also count the placeholders inside a linked asset, such as an Office document.
    /// </summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<PlaceholderUsage>> Scan(
        IEnumerable<TemplateNode> nodes,
        Func<string /* assetId */, IEnumerable<string /* key */>>? keysInAsset = null)
    {
        // Keys are compared by exact characters, so two keys that differ only in case are counted
        // as separate variables.
        var found = new Dictionary<string, List<PlaceholderUsage>>(StringComparer.Ordinal);
        Walk(nodes, "");
        // The lists are handed out as read-only views on a fresh dictionary, so the lists
        // collected during the walk are not reachable from outside.
        return found.ToDictionary(entry => entry.Key, entry => (IReadOnlyList<PlaceholderUsage>)entry.Value, StringComparer.Ordinal);

        void Walk(IEnumerable<TemplateNode> current, string path)
        {
            foreach (var node in current)
            {
                // The path joins names with "/" from the top down, so a child of "Docs" named
                // "Letter" gets "Docs/Letter"; a top-level node's path is its own name.
                var nodePath = path.Length == 0 ? node.Name : path + "/" + node.Name;
                // Each place gets its own set, so a key written twice in a name still counts as
                // one use there.
                var inTheName = new HashSet<string>(PlaceholderPattern.KeysIn(node.Name), StringComparer.Ordinal);
                var inTheFile = new HashSet<string>(PlaceholderPattern.KeysIn(node.FileContent), StringComparer.Ordinal);

                // A linked file is where a placeholder is written in, so the keys it holds count as found too.
                if (keysInAsset is not null && node.FileAssetId is { Length: > 0 } assetId)
                    foreach (var key in keysInAsset(assetId))
                        inTheFile.Add(PlaceholderPattern.NormalisedKey(key));

                // Tags are read from EffectiveTags, so any tag that property yields is scanned
                // here as well as the node's own.
                var onTags = new HashSet<string>(node.EffectiveTags.SelectMany(tag => PlaceholderPattern.KeysIn(tag.Name)), StringComparer.Ordinal);

                // One entry per variable, carrying every place its name is found, so the UI counts places and not matches.
                foreach (var key in inTheName.Concat(inTheFile).Concat(onTags).Distinct(StringComparer.Ordinal).ToList())
                {
                    // Places are added in the order Name, Inside, Tag, and PlacesText keeps that
                    // order, so a key found in the file and on a tag reads "Inside, Tag".
                    var places = new List<PlaceholderPlace>();
                    if (inTheName.Contains(key)) places.Add(PlaceholderPlace.Name);
                    if (inTheFile.Contains(key)) places.Add(PlaceholderPlace.Inside);
                    if (onTags.Contains(key)) places.Add(PlaceholderPlace.Tag);

                    // The first node that uses a key creates its list, so a key that no node uses
                    // is never in the result and For returns an empty list for it.
                    if (!found.TryGetValue(key, out var usages)) found[key] = usages = new();
                    usages.Add(new PlaceholderUsage(node.Id, node.Name, nodePath, node.NodeType, places));
                }

                // Children are walked after their parent's entries are added, so each list is in
                // depth-first order.
                Walk(node.Children, nodePath);
            }
        }
    }

    /// <summary>The usages for one variable, by its placeholder key, so the UI asks in the same name a template uses for it.</summary>
    public static IReadOnlyList<PlaceholderUsage> For(string key, IReadOnlyDictionary<string, IReadOnlyList<PlaceholderUsage>> usages) =>
        usages.TryGetValue(PlaceholderPattern.NormalisedKey(key), out var found) ? found : Array.Empty<PlaceholderUsage>();

    /// <summary>The sentence the UI shows beside a variable.</summary>
    public static string CountText(int count) => count switch
    {
        0 => "Not used yet",
        1 => "Used in 1 place",
        _ => $"Used in {count} places",
    };
}
