using System.Collections.Generic;
using System.Linq;

namespace Prefab.App.Structure
{
    /// <summary>
    /// What the icon button offers: symbol names grouped by category, in the order they are shown.
    /// </summary>
    public static class FolderIconChoices
    {
        /// <summary>
        /// Shown in this order, both the categories and the symbols inside each one; Matching keeps
        /// the same order.
        /// </summary>
        public static IReadOnlyList<(string Category, IReadOnlyList<string> Symbols)> Categories { get; } =
        [
            ("People",
            [
                "person.fill", "person.2.fill", "person.3.fill",
                "figure.stand", "figure.walk", "figure.wave",
                "hand.raised.fill", "hand.thumbsup.fill",
            ]),
            ("Animals & Nature",
            [
                "hare.fill", "tortoise.fill", "dog.fill", "cat.fill", "bird.fill", "fish.fill",
                "leaf.fill", "tree.fill",
            ]),
            ("Food & Drink",
            [
                "cup.and.saucer.fill", "mug.fill", "takeoutbag.and.cup.and.straw.fill", "fork.knife",
                "carrot.fill", "birthday.cake.fill", "wineglass.fill", "waterbottle.fill",
            ]),
            ("Activity",
            [
                "figure.run", "sportscourt.fill", "basketball.fill", "football.fill", "tennisball.fill",
                "gamecontroller.fill", "paintpalette.fill", "music.note",
            ]),
            ("Travel & Places",
            [
                "airplane", "car.fill", "bus.fill", "tram.fill", "house.fill", "building.2.fill",
                "tent.fill", "mountain.2.fill",
            ]),
            ("Objects",
            [
                "desktopcomputer", "laptopcomputer", "iphone", "headphones", "camera.fill", "printer.fill",
                "tv.fill", "book.fill",
            ]),
            ("Symbols",
            [
                "star.fill", "heart.fill", "bolt.fill", "flame.fill", "checkmark.circle.fill",
                "xmark.circle.fill", "bell.fill", "flag.fill",
            ]),
            ("Work",
            [
                "briefcase.fill", "doc.fill", "folder.fill", "tray.full.fill", "archivebox.fill",
                "calendar", "clock.fill", "chart.bar.fill",
            ]),
        ];

        /// <summary>
        /// How a symbol is shown to the user: its dot-separated parts as words, without "fill",
        /// starting with a capital.
        /// </summary>
        public static string DisplayName(string symbol)
        {
            // Only a part that is exactly "fill" is dropped, so "mug.fill" becomes "Mug" and
            // "cup.and.saucer.fill" becomes "Cup and saucer".
            var trimmed = string.Join(' ', symbol.Split('.').Where(part => part != "fill"));
            // Guards an empty result, such as for the symbol "fill" alone, which would otherwise
            // fail on trimmed[0].
            return trimmed.Length == 0 ? trimmed : char.ToUpper(trimmed[0]) + trimmed[1..];
        }

        /// <summary>
        /// What a searchable menu shows as it is typed into: the categories with any symbol matching,
        /// each category only its own matches and in its own order — a category emptied by the search
        /// is left out. The match is on <see cref="DisplayName"/>, so "fork" finds <c>fork.knife</c>.
        /// </summary>
        public static IReadOnlyList<(string Category, IReadOnlyList<string> Symbols)> Matching(string search)
        {
            // Unlike the tag search, this one is not trimmed, so a search of only spaces is
            // matched as typed.
            if (search.Length == 0)
                return Categories;
            var matched = new List<(string Category, IReadOnlyList<string> Symbols)>();
            matched.AddRange(Categories
                .Select(entry => (entry.Category, (IReadOnlyList<string>)entry.Symbols
                    .Where(symbol => DisplayName(symbol).Contains(search, System.StringComparison.CurrentCultureIgnoreCase)).ToList()))
                .Where(entry => entry.Item2.Count > 0));
            return matched;
        }
    }
}
