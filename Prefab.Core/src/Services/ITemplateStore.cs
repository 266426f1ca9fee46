using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>Saves, loads, deletes, and finds templates.</summary>
public interface ITemplateStore
{
    /// <summary>
    /// The templates currently held in memory.
    /// </summary>
    IReadOnlyList<Template> Templates { get; }

    /// <summary>Raised after the templates change.</summary>
    event EventHandler? TemplatesChanged;

    /// <summary>
    /// Loads the stored templates.
    /// </summary>
    Task LoadAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Saves the template and raises TemplatesChanged.
    /// </summary>
    Task SaveAsync(Template template, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes the template with the given id.
    /// </summary>
    Task DeleteAsync(Guid templateId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Finds a template by id, or null if there is none.
    /// </summary>
    Template? Find(Guid templateId);

    /// <summary>Finds by id or by name.</summary>
    Template? Resolve(string idOrName);
}
