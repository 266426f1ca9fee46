using Prefab.Core.Models;

namespace Prefab.App.Shell;

/// <summary>
/// One template as a row presents itself — name, description, and how many things it holds —
/// with the spoken summary a screen reader reads when a keyboard lands on it.
///
/// This is presentation state only: the template itself is the same object the editor and engine
/// read, so a rename shows here the next time the library is laid out.
/// </summary>
public sealed record TemplateRow(Template Template, int NodeCount)
{
    public Guid Id => Template.Id;
    public string Name => Template.Name;
    public string Description => Template.Description;

    /// <summary>True for templates seeded from the built-in library.</summary>
    public bool IsStarter => Template.StarterTemplateId is not null;

    /// <summary>True when the user has marked this template for the Favourites section.</summary>
    public bool IsFavourite => Template.IsFavorite;

    public bool HasDescription => Description.Length > 0;
    public bool HasNodes => NodeCount > 0;
    /// <summary>
    /// Formatted for the current culture, because this number is shown to the user.
    /// </summary>
    public string NodeCountText => NodeCount.ToString(System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// A word about a favourite's provenance: "Starter" for a favourite that is a starter
    /// template, empty otherwise.
    /// </summary>
    public string SidebarBadge => IsFavourite && IsStarter ? "Starter" : string.Empty;

    /// <summary>What a screen reader says once for the row, rather than the card's details in turn.</summary>
    public string Spoken
    {
        get
        {
            // Built in a fixed order of name, description, count and starter. A template with no
            // description, no nodes and no starter id is read as just its name.
            var spoken = Name;
            if (HasDescription)
            {
                spoken += $", {Description}";
            }
            if (HasNodes)
            {
                // With 1 node this reads ", 1 item"; with 3 it reads ", 3 items". A zero count is
                // left unspoken.
                spoken += NodeCount == 1 ? ", 1 item" : $", {NodeCount} items";
            }
            if (IsStarter)
            {
                spoken += ", starter template";
            }
            return spoken;
        }
    }

    /// <summary>
    /// What a screen reader says for one sidebar entry: the name, the provenance word where
    /// <see cref="SidebarBadge"/> has one, and the description.
    /// </summary>
    public string SidebarSpoken
    {
        get
        {
            var spoken = Name;
            // This is only non-empty for a starter that is also a favourite, so the sidebar speaks
            // "Starter" exactly where the badge shows.
            if (SidebarBadge.Length > 0)
            {
                spoken += $", {SidebarBadge}";
            }
            if (HasDescription)
            {
                spoken += $", {Description}";
            }
            return spoken;
        }
    }
}
