/*
 * Settings that ActionEditor passes to ActionFields.Build for parameter fields.
 */
using Prefab.Core.Services;

namespace Prefab.App.Automation;

public sealed class ActionFieldsOptions
{
    public bool Watching { get; init; }
    public AppSettings? Settings { get; init; }
    public Action<string>? AppChosen { get; init; }
}
