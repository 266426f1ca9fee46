using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>
/// Deploys a template to produce a prefab. The provider is for embedded templates.
/// </summary>
public interface ITemplateDeployer
{
    /// <summary>
    /// Deploys the template into targetDirectory using the given values; the provider resolves any
    /// embedded templates by id.
    /// </summary>
    Task<DeployResult> DeployAsync(Template template, string targetDirectory, IReadOnlyDictionary<string, string> values, Func<Guid, Template?>? provider = null, CancellationToken cancellationToken = default);
}
