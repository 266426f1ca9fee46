/*
 * Holds the shell's state: template rows loaded from the store, the search text, the current
 * destination and selected template, and the sidebar and window layout. Refresh reads every
 * template, counts its nodes, sorts favourites first and then by name, ends loading and repairs
 * the selection. The section lists are rebuilt from All on every read and filtered by the trimmed
 * search text. Mutating members raise Changed only when something differs, and the layout setters
 * compare a before-and-after snapshot to decide this.
 */
using System.Collections;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.App.Shell;

public sealed class ShellModel
{
    private readonly TemplateStore templates;
    private string _search;
    private bool _startersExpanded;
    /// <summary>
    /// Stays 0 until the window reports a width, and IsCompact treats 0 as not compact.
    /// </summary>
    private double _windowWidth;
    private double _sidebarWidth;
    /// <summary>
    /// Remembers the template that was selected when the user left Templates, so Show can restore
    /// it on return.
    /// </summary>
    private Guid? _lastTemplateId;

    public const double DefaultSidebarWidth = 260;
    public const double MinimumSidebarWidth = 200;
    public const double MaximumSidebarWidth = 400;

    /// <summary>
    /// Width the content area needs beside the sidebar: with the default sidebar, 260 + 920 = 1180,
    /// and any narrower window is compact.
    /// </summary>
    public const double ContentNeeds = 920;
    public const double RailWidth = 44;

    /// <summary>
    /// Equals ContentNeeds plus RailWidth (920 + 44).
    /// </summary>
    public const double MinimumWindowWidth = 964;
    public const double MinimumWindowHeight = 600;
    public const double DefaultWindowWidth = 1280;
    public const double DefaultWindowHeight = 800;

    public ShellModel(TemplateStore templates)
    {
        this.templates = templates;

        _search = string.Empty;
        _startersExpanded = true;
        _sidebarWidth = DefaultSidebarWidth;

        All = [];
        // Panel reports Loading until the first Refresh clears this.
        IsLoading = true;
        IsSidebarWanted = true;
    }

    public IReadOnlyList<TemplateRow> All { get; private set; }
    public bool IsLoading { get; private set; }

    public event EventHandler? Changed;

    public string Search
    {
        get => _search;
        set
        {
            if (_search == value)
            {
                return;
            }

            _search = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Trims only spaces, so a search of "   " is treated as no search.
    /// </summary>
    public string SearchText => _search.Trim(' ');
    public bool IsSearching => SearchText.Length > 0;

    public void Refresh()
    {
        // The key 0 sorts favourites ahead of the rest, and ties are ordered by name, ignoring
        // case.
        All =
        [
            .. templates.All()
                .Select(template => new TemplateRow(template, CountNodes(template.RootNodes)))
                .OrderBy(row => !row.IsFavourite ? 1 : 0)
                .ThenBy(row => row.Name, StringComparer.CurrentCultureIgnoreCase)
        ];

        IsLoading = false;
        // Runs after All is replaced so that a selected template that no longer exists falls back
        // to the first row.
        EnsureValidSelection();

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Matching sorts by name alone, so each section is alphabetical. A favourite starter appears
    /// only under Favourites.
    /// </summary>
    public IReadOnlyList<TemplateRow> Favourites => [.. Matching().Where(row => row.IsFavourite)];
    public IReadOnlyList<TemplateRow> UserTemplates =>
        [.. Matching().Where(row => !row.IsFavourite && !row.IsStarter)];
    public IReadOnlyList<TemplateRow> StarterTemplates =>
        [.. Matching().Where(row => !row.IsFavourite && row.IsStarter)];

    public bool StartersExpanded
    {
        get => _startersExpanded;
        set
        {
            if (_startersExpanded == value)
            {
                return;
            }

            _startersExpanded = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    // While searching, every matching starter stays in the one flat
    // alphabetical list so a result can never hide in a folded section.
    public bool StartersFoldable => !IsSearching;
    public bool ShowsStarterRows => StartersExpanded || IsSearching;

    // Searching filters every section flatly; otherwise each section is
    // present and `ShowsStarterRows` decides whether starters are listed.
    public IReadOnlyList<TemplateRow> VisibleRows =>
    [
        .. Favourites,
        .. UserTemplates,
        .. ShowsStarterRows ? StarterTemplates : [],
    ];

    /// <summary>
    /// Needs a non-empty All so that an empty library is not reported as a search with no results.
    /// </summary>
    public bool HasNoMatches => IsSearching && All.Count > 0 && !Matching().Any();

    private IEnumerable<TemplateRow> Matching()
    {
        // A row matches when its name, its description or any of its tags contains the text,
        // ignoring case.
        IOrderedEnumerable<TemplateRow> sorted = All.OrderBy(
            row => row.Name, StringComparer.CurrentCultureIgnoreCase);

        var text = SearchText;
        return string.IsNullOrEmpty(text)
            ? sorted
            : sorted.Where(row => row.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase)
                || row.Description.Contains(text, StringComparison.CurrentCultureIgnoreCase)
                || row.Template.Tags.Any(tag => tag.Contains(text, StringComparison.CurrentCultureIgnoreCase)));
    }

    public ShellDestination Destination { get; private set; }
    public Guid? SelectedTemplateId { get; private set; }

    public TemplateRow? Selected
    {
        get
        {
            if (SelectedTemplateId is not { } id)
            {
                return null;
            }

            // Null when the id is no longer in All.
            return All.FirstOrDefault(row => row.Id == id);
        }
    }

    public Guid? LitTemplateId => Destination == ShellDestination.Templates
        ? SelectedTemplateId
        : null;

    public DetailPanel Panel
    {
        get
        {
            if (IsLoading)
            {
                return DetailPanel.Loading;
            }

            // Templates, and any other value, shows the editor only when the selected id still
            // resolves to a row, and Empty otherwise.
            return Destination switch
            {
                ShellDestination.Library => DetailPanel.Library,
                ShellDestination.Globals => DetailPanel.Globals,
                ShellDestination.Settings => DetailPanel.Settings,
                _ when SelectedTemplateId is not null && Selected is not null => DetailPanel.TemplateEditor,
                _ => DetailPanel.Empty,
            };
        }
    }

    /// <summary>
    /// Example: with A selected, Show(Library) saves A and clears the selection, and
    /// Show(Templates) restores A. Moving from Library to Settings keeps the saved id, because it
    /// is saved only when leaving Templates.
    /// </summary>
    public void Show(ShellDestination destination)
    {
        if (destination != ShellDestination.Templates)
        {
            if (Destination == ShellDestination.Templates)
            {
                _lastTemplateId = SelectedTemplateId;
            }

            SelectedTemplateId = null;
        }

        Destination = destination;

        if (destination == ShellDestination.Templates && SelectedTemplateId is null)
        {
            if (_lastTemplateId is { } last && All.Any(row => row.Id == last))
            {
                SelectedTemplateId = last;
            }
            else
            {
                // The saved template is gone, so the first row is chosen, or none if All is empty.
                EnsureValidSelection();
            }
        }

        // Any navigation dismisses a floating sidebar.
        IsSidebarFloating = false;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Select(Guid templateId)
    {
        Destination = ShellDestination.Templates;
        // The id is not checked against All; Panel shows Empty if it matches no row.
        SelectedTemplateId = templateId;
        IsSidebarFloating = false;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void EnsureValidSelection()
    {
        if (Destination != ShellDestination.Templates)
        {
            return;
        }

        if (SelectedTemplateId is { } id && All.Any(row => row.Id == id))
        {
            return;
        }

        // Null when All is empty.
        SelectedTemplateId = All.FirstOrDefault()?.Id;
    }

    public double SidebarWidth
    {
        get => _sidebarWidth;
        set
        {
            // 150 becomes 200, 500 becomes 400, and NaN or infinity becomes 260.
            var clamped = ClampSidebarWidth(value);
            if (_sidebarWidth == clamped)
            {
                return;
            }

            // The snapshot is taken before the change so that ChangedLayout can tell whether
            // anything visible moved.
            var before = Layout;
            _sidebarWidth = clamped;
            ChangedLayout(before);
        }
    }

    public double WindowWidth
    {
        get => _windowWidth;
        set
        {
            if (_windowWidth == value)
            {
                return;
            }

            var before = Layout;
            _windowWidth = value;
            // Once the window is wide again, the floating flag is cleared so the sidebar does not
            // pop back up on the next shrink.
            if (!IsCompact)
            {
                IsSidebarFloating = false;
            }

            ChangedLayout(before);
        }
    }

    public bool IsSidebarWanted { get; private set; }
    public bool IsSidebarFloating { get; private set; }

    /// <summary>
    /// Example: sidebar 260 and window 1100 gives 1100 &lt; 1180, so the shell is compact.
    /// </summary>
    public bool IsCompact => _windowWidth > 0 && _windowWidth < _sidebarWidth + ContentNeeds;
    /// <summary>
    /// In compact mode the sidebar appears only while floating; otherwise it follows the user's
    /// preference.
    /// </summary>
    public bool IsSidebarShowing => IsCompact ? IsSidebarFloating : IsSidebarWanted;
    public bool ShowsRail => IsCompact || !IsSidebarWanted;

    /// <summary>
    /// Compact mode flips only the floating flag, so IsSidebarWanted survives a pass through a
    /// narrow window.
    /// </summary>
    public void ToggleSidebar()
    {
        if (IsCompact)
        {
            IsSidebarFloating = !IsSidebarFloating;
        }
        else
        {
            IsSidebarWanted = !IsSidebarWanted;
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void CloseFloatingSidebar()
    {
        if (!IsSidebarFloating)
        {
            return;
        }

        IsSidebarFloating = false;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public static double ClampSidebarWidth(double width) => double.IsFinite(width)
        ? Math.Clamp(width, MinimumSidebarWidth, MaximumSidebarWidth)
        : DefaultSidebarWidth;

    /// <summary>
    /// Each node counts itself plus all its descendants, and an empty list gives 0.
    /// </summary>
    public static int CountNodes(IReadOnlyList<TemplateNode> nodes) =>
        nodes.Sum(node => 1 + CountNodes(node.Children));

    private (bool Rail, bool Shown, bool Floating) Layout =>
        (ShowsRail, IsSidebarShowing, IsSidebarFloating);

    /// <summary>
    /// A width change that leaves the rail, visibility and floating state unchanged raises no
    /// Changed.
    /// </summary>
    private void ChangedLayout((bool Rail, bool Shown, bool Floating) before)
    {
        if (Layout != before)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
