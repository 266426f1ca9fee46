using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Services;

namespace Prefab.App.Onboarding;

/// <summary>
/// The starter templates Prefab ships: a few small ones for each persona. Each is known by its
/// starter id (<see cref="Template.StarterTemplateId"/>), which survives a rename, so the library
/// can tell which are already in it and which the person deleted (the store's deleted-starter list).
/// </summary>
public sealed class StarterTemplates
{
    sealed record Starter(string Id, Persona Persona, string Name, string Description, string[] Folders);

    static readonly Starter[] Shipped =
    [
        new("general.project", Persona.General, "Simple Project", "Docs, assets and a read-me", ["Documents", "Assets", "Archive"]),
        new("general.event", Persona.General, "Event", "Plans, bookings and photos for one occasion", ["Plans", "Bookings", "Photos"]),
        new("developer.app", Persona.Developer, "App Project", "Source, tests and docs", ["src", "tests", "docs"]),
        new("developer.library", Persona.Developer, "Library", "A package with samples", ["src", "tests", "samples", "docs"]),
        new("creative.shoot", Persona.Creative, "Client Shoot", "Captures, selects and exports for one client and one day", ["01 Captures", "02 Selects", "03 Exports"]),
        new("creative.design", Persona.Creative, "Design Job", "Brief, working files and deliverables", ["Brief", "Working Files", "Deliverables"]),
        new("writer.book", Persona.Writer, "Book", "Chapters, research and drafts", ["Chapters", "Research", "Drafts"]),
        new("writer.article", Persona.Writer, "Article", "Notes, drafts and images", ["Notes", "Drafts", "Images"]),
        new("professional.matter", Persona.Professional, "Matter Folder", "Correspondence, pleadings and billing for a new matter", ["Correspondence", "Pleadings", "Billing"]),
        new("professional.client", Persona.Professional, "Client Folder", "Contracts, invoices and meeting notes", ["Contracts", "Invoices", "Meeting Notes"]),
    ];

    /// <summary>New copies of the starters that come with a persona.</summary>
    public IReadOnlyList<Template> For(Persona persona) => [.. Shipped.Where(starter => starter.Persona == persona).Select(Build)];

    /// <summary>
    /// The persona's starters that are not in the library. Deleted ones are left to
    /// <see cref="RestoreDeleted"/>.
    /// </summary>
    public IReadOnlyList<Template> Offerable(Persona persona, TemplateStore store)
    {
        var present = Present(store);
        var deleted = store.DeletedStarterIds;
        return [.. For(persona).Where(template => !present.Contains(template.StarterTemplateId!) && !deleted.Contains(template.StarterTemplateId!))];
    }

    /// <summary>How many starters, of any persona, the person deleted and could have back.</summary>
    public int DeletedCount(TemplateStore store) => Deleted(store).Count();

    /// <summary>Puts every deleted starter back as it came, and forgets that they were deleted.</summary>
    public void RestoreDeleted(TemplateStore store)
    {
        foreach (var starter in Deleted(store).ToList()) store.Save(Build(starter));
        store.ForgetDeletedStarters();
    }

    IEnumerable<Starter> Deleted(TemplateStore store)
    {
        var present = Present(store);
        var deleted = store.DeletedStarterIds;
        return Shipped.Where(starter => deleted.Contains(starter.Id) && !present.Contains(starter.Id));
    }

    static HashSet<string> Present(TemplateStore store) =>
        store.All().Select(template => template.StarterTemplateId).OfType<string>().ToHashSet(StringComparer.Ordinal);

    static Template Build(Starter starter)
    {
        var now = PrefabDate.FromDateTimeOffset(DateTimeOffset.UtcNow);
        return new Template
        {
            Id = Guid.NewGuid(),
            Name = starter.Name,
            Description = starter.Description,
            Icon = "folder.fill",
            RootNodes = [.. starter.Folders.Select(name => new TemplateNode { Id = Guid.NewGuid(), Name = name, Children = [], IsExpanded = true })],
            Variables = [],
            PostCreationActions = [],
            CreatedAt = now,
            UpdatedAt = now,
            StarterTemplateId = starter.Id,
        };
    }
}
