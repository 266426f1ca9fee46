using System.Collections.Generic;
using System.Linq;
using Prefab.Core.Models;
using Windows.UI;

namespace Prefab.App.Structure
{
    /// <summary>
    /// Which tags a folder chooser offers, how a menu narrows them by search, and how a folder's
    /// applied tags are toggled and recoloured.
    ///
    /// Tags are matched by name (<see cref="FolderTag.SameName"/>), so two spellings of one name are
    /// offered once. The colour tags are offered after the named ones, and never among them.
    /// </summary>
    public static class FolderTagChoices
    {
        /// <summary>The order the colour tags are offered in.</summary>
        public static IReadOnlyList<FolderColor> ColourOrder { get; } =
            [FolderColor.Red, FolderColor.Orange, FolderColor.Yellow, FolderColor.Green, FolderColor.Blue, FolderColor.Purple, FolderColor.Gray];

        /// <summary>The default tag names every chooser offers.</summary>
        public static IReadOnlyList<string> DefaultNames { get; } = ["Home", "Important", "Work"];

        /// <summary>What a colour is called.</summary>
        public static string ColourName(FolderColor colour) => colour switch
        {
            FolderColor.Gray => "Gray",
            FolderColor.Green => "Green",
            FolderColor.Purple => "Purple",
            FolderColor.Blue => "Blue",
            FolderColor.Yellow => "Yellow",
            FolderColor.Red => "Red",
            FolderColor.Orange => "Orange",
            _ => "No Colour",
        };

        /// <summary>
        /// The dot a colour menu draws for a colour. Null for <see cref="FolderColor.None"/>.
        /// </summary>
        public static Color? Dot(FolderColor colour) => colour switch
        {
            FolderColor.Gray => Color.FromArgb(255, 153, 153, 153),
            FolderColor.Green => Color.FromArgb(255, 89, 199, 89),
            FolderColor.Purple => Color.FromArgb(255, 173, 107, 214),
            FolderColor.Blue => Color.FromArgb(255, 64, 133, 245),
            FolderColor.Yellow => Color.FromArgb(255, 252, 209, 69),
            FolderColor.Red => Color.FromArgb(255, 240, 89, 89),
            FolderColor.Orange => Color.FromArgb(255, 245, 148, 64),
            _ => null,
        };

        /// <summary>
        /// The colour tags, in the order they are offered: one per colour in <see cref="ColourOrder"/>,
        /// named by <see cref="ColourName"/>.
        /// </summary>
        public static IReadOnlyList<FolderTag> ColourTags { get; } =
            ColourOrder.Select(colour => new FolderTag { Name = ColourName(colour), Color = colour }).ToArray();

        /// <summary>Whether this is one of the colour tags, matched by name.</summary>
        public static bool IsColourTag(FolderTag tag) =>
            ColourTags.Any(colour => FolderTag.SameName(colour.Name, tag.Name));

        /// <summary>
        /// Every tag offered, drawn from the templates' nodes and the defaults: the named ones first,
        /// sorted by <see cref="NaturalOrder"/>, then the colour ones.
        ///
        /// Duplicate-free by name — the name kept is the first spelling seen (templates first, then
        /// the defaults), and it takes the first colour any spelling carries.
        /// </summary>
        public static IReadOnlyList<FolderTag> Offered(IEnumerable<Template> templates)
        {
            // Named tags are gathered here; colour tags are kept out by AddName and appended once
            // at the end, so they never mix into the sorted part.
            var named = new List<FolderTag>();
            foreach (var template in templates)
                Add(template.RootNodes);
            // Defaults come after every template, so a template's spelling and colour win over a
            // default of the same name.
            foreach (var name in DefaultNames)
                AddName(new FolderTag { Name = name, Color = FolderColor.None });

            var offered = new List<FolderTag>();
            // Only the named tags are sorted; the colour tags keep the order of ColourOrder.
            offered.AddRange(named.OrderBy(tag => tag.Name, NaturalOrder.Comparer));
            offered.AddRange(ColourTags);
            return offered;

            void Add(IEnumerable<TemplateNode> nodes)
            {
                foreach (var node in nodes)
                {
                    foreach (var tag in node.EffectiveTags)
                        AddName(tag);
                    // Children are walked depth-first after the node's own tags, so a parent's
                    // spelling is seen before its descendants'.
                    Add(node.Children);
                }
            }

            void AddName(FolderTag tag)
            {
                // Blank or whitespace-only names are dropped, and so is any tag named like a
                // colour tag, even when its colour differs.
                if (IsColourTag(tag) || tag.Name.Trim().Length == 0)
                    return;
                // A later spelling of a name already kept only adds a colour; it never changes the
                // kept name.
                var kept = named.FirstOrDefault(kept => FolderTag.SameName(kept.Name, tag.Name));
                if (kept is null)
                {
                    // The name is stored trimmed, so "  Draft " and "Draft" both show as "Draft",
                    // and a copy is stored so the colour set below does not touch the source tag.
                    named.Add(new FolderTag { Name = tag.Name.Trim(), Color = tag.Color });
                    return;
                }
                // The first real colour wins: a later colour never replaces one already kept, and
                // a None never clears it.
                if (kept.Color == FolderColor.None && tag.Color != FolderColor.None)
                    kept.Color = tag.Color;
            }
        }

        /// <summary>
        /// What a searchable menu shows as it is typed into: the offered tags whose name contains the
        /// search, ignoring case, in the order they were offered. An empty search shows them all.
        /// </summary>
        public static IReadOnlyList<FolderTag> Matching(IReadOnlyList<FolderTag> offered, string search)
        {
            var typed = search.Trim();
            // An empty or whitespace-only search returns the offered list itself, not a copy.
            if (typed.Length == 0)
                return offered;
            var matches = new List<FolderTag>();
            matches.AddRange(offered.Where(tag => tag.Name.Contains(typed, System.StringComparison.CurrentCultureIgnoreCase)));
            return matches;
        }

        /// <summary>
        /// Whether the search names a tag that is not offered yet — the case where a menu can offer
        /// to create it. A name already offered does not count as new.
        /// </summary>
        public static bool IsNewName(IReadOnlyList<FolderTag> offered, string search)
        {
            var typed = search.Trim();
            // A whitespace-only search is never new, and the name is compared trimmed, by the same
            // rule the chooser uses to merge tags.
            return typed.Length > 0 && !offered.Any(tag => FolderTag.SameName(tag.Name, typed));
        }

        /// <summary>Whether a tag is among the tags already applied, matched by name.</summary>
        public static bool IsApplied(IReadOnlyList<FolderTag> applied, FolderTag tag) =>
            applied.Any(mine => FolderTag.SameName(mine.Name, tag.Name));

        /// <summary>
        /// A tag toggled on or off: added at the end if it is not applied, removed if it is.
        /// </summary>
        public static IReadOnlyList<FolderTag> Toggled(IReadOnlyList<FolderTag> applied, FolderTag tag) =>
            IsApplied(applied, tag)
                ? Without(applied, tag)
                : [.. applied, tag];

        /// <summary>The tags applied, without one of them — matched by the name a tag is.</summary>
        public static IReadOnlyList<FolderTag> Without(IReadOnlyList<FolderTag> applied, FolderTag tag)
        {
            var kept = new List<FolderTag>();
            // Every applied tag with that name is removed, not just the first.
            kept.AddRange(applied.Where(mine => !FolderTag.SameName(mine.Name, tag.Name)));
            return kept;
        }

        /// <summary>
        /// The tags applied with <paramref name="tag"/>'s colour replaced, by name.
        ///
        /// A colour tag is replaced in place by the colour tag of the new colour, and dropped when
        /// there is none. Any other tag keeps its name and extra and takes the new colour.
        /// </summary>
        public static IReadOnlyList<FolderTag> Recoloured(IReadOnlyList<FolderTag> applied, FolderTag tag, FolderColor colour)
        {
            if (IsColourTag(tag))
            {
                // Null when no colour tag has that colour, such as for None; the matching applied
                // tag is then filtered out below instead of being replaced.
                var replacement = ColourTags.FirstOrDefault(candidate => candidate.Color == colour);
                // Each colour tag with the old name is replaced where it stood, so the order of
                // the other tags does not change.
                return [.. applied.Select(mine => FolderTag.SameName(mine.Name, tag.Name) ? replacement! : mine).OfType<FolderTag>()];
            }
            return
            [
                .. applied.Select(mine => FolderTag.SameName(mine.Name, tag.Name)
                    ? new FolderTag { Name = mine.Name, Color = colour, Extra = mine.Extra }
                    : mine),
            ];
        }
    }
}
