using Prefab.App.Shell;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.App.Library;

/// <summary>
/// Everything the Library mode shows: the active section, the search and the tag narrow, the sorted rows,
/// and the inspected row. No interface is drawn in here.
/// </summary>
public sealed class LibraryModel
{
    /// <summary>The template store the library reads from.</summary>
    private readonly TemplateStore _templates;

    public LibraryModel(TemplateStore templates)
    {
        _templates = templates;
    }

    /// <summary>Raised when anything the Library window shows has moved.</summary>
    public event EventHandler? Changed;

    /// <summary>Rereads the template store: new templates, fresh tags, and a counted tag gone.</summary>
    public void Refresh()
    {
        // Drops the cached list so the next read of All goes back to the store; without it, new or
        // deleted templates never show.
        _all = _templates.All();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The recents filter's ceiling.</summary>
    public const int RecentCount = 10;

    private LibrarySection _section;
    private LibrarySort _sort;
    private LibraryLayout _layout;

    public LibrarySection Section
    {
        get => _section;
        set => Set(ref _section, value);
    }

    /// <summary>The working order the rows read in.</summary>
    public LibrarySort Sort
    {
        get => _sort;
        set => Set(ref _sort, value);
    }

    /// <summary>The library's layout.</summary>
    public LibraryLayout Layout
    {
        get => _layout;
        set => Set(ref _layout, value);
    }

    /// <summary>The filter text. Empty means no search, not a search for nothing.</summary>
    public string Search
    {
        get => _search;
        set => Set(ref _search, value ?? string.Empty);
    }

    /// <summary>The filter text with its spaces dropped from both ends, which is what a search means to find.</summary>
    public string SearchText => _search.Trim(' ');

    /// <summary>Whether any filter text is in the box at all, which names the search empty state.</summary>
    public bool IsSearching => SearchText.Length > 0;

    /// <summary>The one tag narrow, on top of the section: unheld by default.</summary>
    public string? Tag
    {
        get => _tag;
        set => Set(ref _tag, string.IsNullOrEmpty(value) ? null : value);
    }

    private string _search = string.Empty;
    private string? _tag;

    /// <summary>The row last confirmed for the preview.</summary>
    public Guid? InspectedId
    {
        get => _inspectedId;
        set => Set(ref _inspectedId, value);
    }

    private Guid? _inspectedId;

    /// <summary>
    /// Changes the section, clearing the tag narrow, and tells the window only when something moved.
    /// Counted tag rows keep showing across sections because their counts read the whole library.
    /// </summary>
    public void Choose(LibrarySection section)
    {
        // Returns early only when the section is unchanged and no tag narrow is held. Picking the
        // same section while a tag is held still clears the tag and raises Changed.
        if (_section == section && _tag == null)
        {
            return;
        }

        // Writes the fields directly rather than through Set, so a section change and a tag clear
        // raise one Changed between them, not two.
        _section = section;
        _tag = null;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Back to the default look.</summary>
    public void Reset()
    {
        // Layout is left as it was; only the section, sort, search, tag and inspected row go back
        // to their defaults.
        _section = LibrarySection.All;
        _sort = LibrarySort.Modified;
        _search = string.Empty;
        _tag = null;
        _inspectedId = null;
        // Raises Changed even when everything was already at its default.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Whether a section is the active filter, not counting a tag narrow.</summary>
    public bool IsLit(LibrarySection section) => _section == section && _tag == null;

    /// <summary>
    /// Every template, read once and reread by <see cref="Refresh"/>.
    /// </summary>
    private IReadOnlyList<Template> All => _all ??= _templates.All();

    /// <summary>
    /// Null until the first read of All, and set back to a fresh list by Refresh.
    /// </summary>
    private IReadOnlyList<Template>? _all;

    /// <summary>The user's own templates, without the shipped samples.</summary>
    private IEnumerable<Template> Own => All.Where(template => template.StarterTemplateId == null);

    /// <summary>The shipped samples.</summary>
    private IEnumerable<Template> Starters => All.Where(template => template.StarterTemplateId != null);

    /// <summary>The liked templates.</summary>
    private IEnumerable<Template> Favourites => All.Where(template => template.IsFavorite);

    /// <summary>
    /// Every tag any template carries, counted once per template, in ordinal order.
    /// </summary>
    public IReadOnlyList<(string Tag, int Count)> Tags =>
        [
            .. All
                .SelectMany(template => template.Tags.Distinct(StringComparer.Ordinal))
                .GroupBy(tag => tag, StringComparer.Ordinal)
                .Select(group => (group.Key, group.Count()))
                .OrderBy(entry => entry.Item1, StringComparer.Ordinal)
        ];

    /// <summary>The counted sections and tags.</summary>
    public LibraryCounts Counts => new(Own.Count(), Favourites.Count(), Starters.Count(), Tags.Count);

    /// <summary>The number of the user's own templates.</summary>
    public int OwnCount => Own.Count();

    public static readonly IReadOnlyList<LibrarySection> Sections =
    [
        LibrarySection.All,
        LibrarySection.Favourites,
        LibrarySection.Recent,
        LibrarySection.Starters
    ];

    public static readonly IReadOnlyList<LibrarySort> Sorts =
    [
        LibrarySort.Modified,
        LibrarySort.Created,
        LibrarySort.Name,
        LibrarySort.Items
    ];

    /// <summary>How many templates a section holds.</summary>
    public int CountFor(LibrarySection section) => section switch
    {
        LibrarySection.Favourites => Favourites.Count(),
        LibrarySection.Recent => Math.Min(RecentCount, Own.Count()),
        LibrarySection.Starters => Starters.Count(),
        _ => Own.Count()
    };

    /// <summary>The rows the active filter, search, and sort describe.</summary>
    public IReadOnlyList<TemplateRow> Rows
    {
        // Built anew on every read, so callers that read Rows and Empty in one pass filter and
        // sort the library twice.
        get
        {
            // The section picks the pool first, so Recent cuts to the ten newest own templates
            // before the tag and search run. A search can therefore find fewer than ten even when
            // older own templates match.
            IEnumerable<Template> pool = _section switch
            {
                LibrarySection.Favourites => Favourites,

                // The most recently changed of the user's own templates.
                LibrarySection.Recent => Own.OrderByDescending(template => template.UpdatedAt.ReferenceSeconds).Take(RecentCount),
                LibrarySection.Starters => Starters,
                _ => Own
            };

            // The tag match is ordinal and case-sensitive, while the search below ignores case
            // under the current culture.
            if (_tag != null)
            {
                pool = pool.Where(template =>
                    template.Tags.Contains(_tag, StringComparer.Ordinal));
            }

            if (IsSearching)
            {
                // Read once into a local so every row is tested against the same trimmed text.
                string search = SearchText;
                pool = pool.Where(template => Matches(template, search));
            }

            // Every sort except Name is newest- or largest-first. OrderBy is stable, so ties keep
            // the pool's order.
            IOrderedEnumerable<Template> ordered = _sort switch
            {
                LibrarySort.Created => pool.OrderByDescending(template => template.CreatedAt.ReferenceSeconds),
                LibrarySort.Name => pool.OrderBy(template => template.Name, StringComparer.CurrentCulture),
                LibrarySort.Items => pool.OrderByDescending(template => CountNodes(template.RootNodes)),
                _ => pool.OrderByDescending(template => template.UpdatedAt.ReferenceSeconds)
            };

            // Node counts are worked out again here for the row even when the Items sort has
            // already counted them.
            return [.. ordered.Select(template => new TemplateRow(template, CountNodes(template.RootNodes)))];
        }
    }

    /// <summary>The row the preview shows: the confirmed one, while it still exists.</summary>
    public TemplateRow? Inspected
    {
        get
        {
            // A confirmed id whose template has since left the store gives null rather than a
            // stale row.
            if (_inspectedId is Guid id &&
                All.FirstOrDefault(template => template.Id == id) is { } found)
            {
                return new TemplateRow(found, CountNodes(found.RootNodes));
            }

            return null;
        }
    }

    /// <summary>Which empty state the active rows need, or null while there are rows.</summary>
    public LibraryEmptyKind? Empty => Rows.Count switch
    {
        > 0 => null,
        _ when IsSearching => LibraryEmptyKind.Search,
        _ when _tag != null => LibraryEmptyKind.Tag,
        _ => _section switch
        {
            LibrarySection.Favourites => LibraryEmptyKind.Favourites,
            LibrarySection.Starters => LibraryEmptyKind.Starters,
            _ => LibraryEmptyKind.Templates
        }
    };

    /// <summary>Whether the title, the description, or a tag holds the search text.</summary>
    private static bool Matches(Template template, string search) =>
        template.Name.Contains(search, StringComparison.CurrentCultureIgnoreCase) ||
        template.Description.Contains(search, StringComparison.CurrentCultureIgnoreCase) ||
        template.Tags.Any(tag => tag.Contains(search, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>The template tree's size, nested rows counted as items.</summary>
    public static int CountNodes(IReadOnlyList<TemplateNode> nodes) =>
        nodes.Count + nodes.Sum(node => CountNodes(node.Children));

    /// <summary>How many nodes of one kind the tree holds, nested ones included, for the node-type counts.</summary>
    public static int CountNodes(IReadOnlyList<TemplateNode> nodes, NodeType kind) =>
        nodes.Sum(node => (node.NodeType == kind ? 1 : 0) + CountNodes(node.Children, kind));

    private void Set<T>(ref T field, T value)
    {
        // Equal values raise nothing, so assigning the same value again never redraws the window.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        // Changed is raised after the field is written, so handlers read the new value.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>Which templates the library shows.</summary>
public enum LibrarySection
{
    All,
    Favourites,
    Recent,
    Starters
}

/// <summary>
/// The working order the template rows read in. Name sorts A-Z and Items big-first.
/// </summary>
public enum LibrarySort
{
    Modified,
    Created,
    Name,
    Items
}

/// <summary>Which empty state the library's content area gets.</summary>
public enum LibraryEmptyKind
{
    /// <summary>The user's library is empty.</summary>
    Templates,

    /// <summary>No template is liked yet.</summary>
    Favourites,

    /// <summary>No starter templates are present.</summary>
    Starters,

    /// <summary>The search text matches nothing.</summary>
    Search,

    /// <summary>The one tag narrow holds nothing.</summary>
    Tag
}

/// <summary>How the rows are drawn; the settings store it as "grid" or "list".</summary>
public enum LibraryLayout
{
    Grid,
    List
}
