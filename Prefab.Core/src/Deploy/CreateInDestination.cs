using System.Threading;
using System.Threading.Tasks;
using Prefab.Core.Models;

namespace Prefab.Core.Deploy;

/// What a template's "Create in" names, decided the same way wherever a template
/// is created from.
///
/// The rules, in order:
///   no place is named          -> ask, with nothing shown
///   relative or not there      -> ask, naming the missing folder
///   the place is not Fixed     -> ask, opening in it
///   otherwise                  -> go straight in
public static class CreateIn
{
    /// What a template's "Create in" names, normalised so every window tells the
    /// same story: null when nothing is named, whether it is Fixed, and whether it
    /// could be followed as written (a relative name means a different folder
    /// depending on where the user is, so it never counts as reachable).
    /// Checking the folder may touch a network drive or a sleeping disc, which is
    /// why DecideAsync runs this off the UI thread.
    public static CreateInFolder? DestinationFolder(this Template template)
    {
        var destination = template.DestinationPath;
        if (destination is null || destination.Length == 0)
        {
            return null;
        }

        // An unset flag counts as not Fixed, so the user is asked.
        var isFixed = template.DestinationIsFixed ?? false;

        // A relative name can't be checked here: it is followed from wherever the user is.
        if (!System.IO.Path.IsPathFullyQualified(destination))
        {
            return new CreateInFolder(destination, isFixed, IsReachable: false);
        }

        // Trailing separators are trimmed so that "C:\x\" and "C:\x" give the same path and the
        // same last component.
        var path = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(destination));
        // This may block on a slow or network disc.
        var exists = System.IO.Directory.Exists(path);

        return new CreateInFolder(path, isFixed, exists);
    }

    /// The one decision every caller makes.
    public static CreateDestination Decide(Template template)
    {
        var folder = template.DestinationFolder();
        if (folder is null)
        {
            // Nothing named, so nothing to open.
            return new CreateDestination.Ask(null, null);
        }

        // A relative name or a missing folder is shown by its last part, and the dialog opens nowhere in particular.
        if (!folder.IsReachable)
        {
            // The name is shown so the user knows what is missing. Opening at a missing path would
            // fail, so OpenAt stays null.
            return new CreateDestination.Ask(null, LastComponent(folder.Path));
        }

        if (!folder.IsFixed)
        {
            // The folder exists but the choice is open, so the dialog starts there.
            return new CreateDestination.Ask(folder.Path, null);
        }

        return new CreateDestination.GoStraightIn(folder.Path);
    }

    /// Decide, off the UI thread. The folder is a check on a disc that may be spinning up or asleep, so the window is not frozen while this runs.
    public static Task<CreateDestination> DecideAsync(Template template, CancellationToken cancellationToken = default)
    {
        // The token only stops a run that has not started yet, because Decide itself does not
        // check it.
        return Task.Run(() => Decide(template), cancellationToken);
    }

    private static string LastComponent(string path)
    {
        // Trailing separators are removed so that "D:\jobs\" gives "jobs".
        var trimmed = path.TrimEnd('/', '\\');
        var slash = trimmed.LastIndexOfAny(['/', '\\']);
        var name = trimmed.Substring(slash + 1);
        // For a bare root such as "C:\", the trimmed name is empty, so the original path is shown
        // instead.
        return name.Length == 0 ? path : name;
    }
}

/// Where the folder the template names is, and what it is.
public sealed record CreateInFolder(string Path, bool IsFixed, bool IsReachable);

/// What Decide says to do. Consumers switch on the type.
public abstract record CreateDestination
{
    /// Go there, and stage the item inside it.
    public sealed record GoStraightIn(string Path) : CreateDestination;

    /// Ask - OpenAt is where the fallback dialog opens (null when the folder is relative or missing), and Message goes above it.
    public sealed record Ask(string? OpenAt, string? MissingFolder) : CreateDestination
    {
        public string? Message => MissingFolder is null
            ? null
            : "“" + MissingFolder + "”, where this template is set to go, isn't there - choose where to create it";
    }
}
