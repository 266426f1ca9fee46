/*
 * Runs a guided walkthrough as an ordered list of steps with a current index, raising Changed
 * whenever the shown step moves and Navigate when a step needs a different page. The step list is
 * built once, on first access to Steps. Steps with an OnEnter callback ask the host to switch
 * between the editor and library pages before their target is needed. Finishing or skipping stores
 * a completed flag through AppSettings, and Reset clears it. Hosts should subscribe to Navigate
 * before calling Start, because Start runs the first step's page switch straight away.
 */
using Prefab.Core.Services;

namespace Prefab.App.Tour;

public enum TourDestination
{
    Editor,
    Library
}

public sealed class TourManager
{
    private readonly AppSettings _settings;
    /// <summary>
    /// Zero-based position in Steps; Finish and Reset put it back to 0.
    /// </summary>
    private int _index;
    /// <summary>
    /// Null until Steps first builds the default list.
    /// </summary>
    private IReadOnlyList<TourStep>? _steps;

    public TourManager(AppSettings settings)
    {
        _settings = settings;
    }

    public event EventHandler? Changed;

    /// <summary>
    /// Raised by Go from inside step callbacks; the host is expected to switch to the named page.
    /// </summary>
    public event EventHandler<TourDestination>? Navigate;

    public IReadOnlyList<TourStep> Steps => _steps ??= DefaultSteps();

    public bool IsActive { get; private set; }

    public int Index => _index;

    /// <summary>
    /// Null while the tour is inactive, and also when the step list is empty.
    /// </summary>
    public TourStep? Current => IsActive && _index < Steps.Count ? Steps[_index] : null;

    /// <summary>
    /// False on the last step, which makes Next finish the tour there; with 12 steps, that is index
    /// 11.
    /// </summary>
    public bool HasNext => _index < Steps.Count - 1;

    public bool HasPrevious => _index > 0;

    /// <summary>
    /// One-based fraction: with 12 steps, index 0 gives 1/12 and index 11 gives 1.0.
    /// </summary>
    public double Progress => Steps.Count == 0 ? 0 : (double)(_index + 1) / Steps.Count;

    public bool HasCompleted
    {
        get => _settings.Current.HasCompletedTour;
        // Writes through an edit callback on AppSettings rather than holding the flag locally.
        set => _settings.Update(edited => edited.HasCompletedTour = value);
    }

    /// <summary>
    ///     Begins (or restarts) the walkthrough from the first step.
    /// </summary>
    public void Start()
    {
        _index = 0;
        IsActive = true;
        // Step 0 navigates to the editor, so restarting from the library page returns there first.
        Enter(0);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Next()
    {
        // On the last step, Next acts as Finish.
        if (!HasNext)
        {
            Finish();
            return;
        }

        Move(_index + 1);
    }

    public void Previous()
    {
        if (!HasPrevious)
        {
            return;
        }

        // A step that does not navigate shows on the page the last navigating step up to it
        // opened, so going back to a step on another page returns to that page first.
        int PageOf(int step) => Enumerable.Range(0, step + 1).LastOrDefault(at => Steps[at].OnEnter is not null);
        // Example: at index 8 (library_filters, which opens the library), PageOf(8) is 8 but
        // PageOf(7) is 0. Step 0's callback therefore reopens the editor before moving back to
        // step 7. If no step up to the index navigates, LastOrDefault yields 0.
        if (PageOf(_index - 1) != PageOf(_index))
        {
            Enter(PageOf(_index - 1));
        }

        Move(_index - 1);
    }

    /// <summary>
    /// Skipping also marks the tour completed, so it is not offered again.
    /// </summary>
    public void Skip() => Finish();

    /// <summary>
    ///     Ends the walkthrough and records it so it is not offered again.
    /// </summary>
    public void Finish()
    {
        HasCompleted = true;
        IsActive = false;
        _index = 0;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    ///     Clears the completed flag so the walkthrough is offered again.
    /// </summary>
    public void Reset()
    {
        HasCompleted = false;
        _index = 0;
        IsActive = false;
    }

    /// <summary>
    /// Raises Changed only after the index is updated, so handlers read the new Current.
    /// </summary>
    private void Move(int to)
    {
        // Move to the step first, so it (and the page behind it) exist by the
        // time its target is needed.
        Enter(to);
        _index = to;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Enter(int index)
    {
        // Out-of-range indexes are ignored, so Start on an empty list runs no callback.
        if (index < 0 || index >= Steps.Count)
        {
            return;
        }

        Steps[index].OnEnter?.Invoke();
    }

    private void Go(TourDestination destination) => Navigate?.Invoke(this, destination);

    /// <summary>
    /// Twelve steps. Only indexes 0, 8 and 11 navigate: to the editor, to the library, then back to
    /// the editor so the tour ends on the editor page. Every step between them shows on the page
    /// the last of these opened.
    /// </summary>
    private IReadOnlyList<TourStep> DefaultSteps() =>
    [
        new("sidebar",
            "Your Templates",
            "All your templates live here. Click one to select it, or use the search to find what you need.",
            "tour_sidebar",
            TooltipPlacement.Right,
            0,
            0,
            OnEnter: () => Go(TourDestination.Editor)),

        new("new_template",
            "Create Templates",
            "Click here to create a new template from scratch, or drag a folder onto the app to import an existing project structure.",
            "tour_new_template",
            TooltipPlacement.BottomRight,
            6,
            8,
            OnEnter: null),

        new("structure_tab",
            "Define Structure",
            "Build your folder and file hierarchy here. Add folders, files, and organize your template structure.",
            "tour_structure_tab",
            TooltipPlacement.Bottom,
            4,
            6,
            OnEnter: null),

        new("variables_tab",
            "Dynamic Placeholders",
            "Add variables like {{project_name}} that get filled in when you deploy. Use them in folder names, file names, and file contents.",
            "tour_variables_tab",
            TooltipPlacement.Bottom,
            4,
            6,
            OnEnter: null),

        new("actions_tab",
            "Automation",
            "Set up commands that run automatically after deployment - like opening in your editor, initializing git, or running npm install.",
            "tour_actions_tab",
            TooltipPlacement.Bottom,
            4,
            6,
            OnEnter: null),

        new("editor_panel",
            "Edit & Preview",
            "When you select a folder or file, its details appear here. You can rename items, set folder colors and icons, or edit file contents.",
            "tour_editor_panel",
            TooltipPlacement.Left,
            0,
            0,
            OnEnter: null),

        new("create_button",
            "Create Your Project",
            "Press Create and choose where to build it - Prefab makes the folders and files there. You can also create from the notification area icon, or by right-clicking a folder in Explorer.",
            "tour_create_button",
            TooltipPlacement.BottomRight,
            6,
            8,
            OnEnter: null),

        new("library_button",
            "Template Library",
            "Access your full template library here. Browse, filter, and organize all your templates in one place.",
            "tour_library_button",
            TooltipPlacement.TopRight,
            4,
            8,
            OnEnter: null),

        new("library_filters",
            "Filter & Search",
            "Use these filters to find templates quickly. Browse by favorites, recent, or starters. Tags help you organize by project type.",
            "tour_library_filters",
            TooltipPlacement.Bottom,
            0,
            0,
            OnEnter: () => Go(TourDestination.Library)),

        new("library_grid",
            "Template Gallery",
            "Your templates appear here as cards or a list. Click one to see its details, or right-click for more options.",
            "tour_library_grid",
            TooltipPlacement.Left,
            8,
            12,
            OnEnter: null),

        new("library_sidebar",
            "Quick Actions & Stats",
            "See your library at a glance - stats, quick actions, and tags. When you select a template, detailed info appears here.",
            "tour_library_sidebar",
            TooltipPlacement.Left,
            0,
            0,
            OnEnter: null),

        new("tour_complete",
            "You're All Set!",
            "You now know the essentials of Prefab. Create templates, add variables, set up automations, and deploy with a single click. Happy building!",
            "tour_completion",
            TooltipPlacement.Centre,
            0,
            0,
            OnEnter: () => Go(TourDestination.Editor))
    ];
}
