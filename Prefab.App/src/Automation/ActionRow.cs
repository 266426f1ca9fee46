using Microsoft.UI.Xaml;
using Prefab.Core.Models;

namespace Prefab.App.Automation;

/// <summary>One action as the design surface shows it: its name, what kind it is and what it does. It also holds
/// how many scripts reference the action. The list never keeps a second copy of what an action is called.</summary>
public sealed record ActionRow(ActionDefinition Definition, int UsageCount, bool IsGlobal = false)
{
    public Guid Id => Definition.Id;

    public string Name => Definition.Name;

    /// <summary>
    /// Kind, Detail and NotOnWindows are worked out from the definition each time they are read, so
    /// they follow any change to it.
    /// </summary>
    public string Kind => ActionSummary.Name(Definition);

    public string Detail => ActionSummary.Describe(Definition.ActionType);

    public bool NotOnWindows => ActionSummary.NotOnWindows(Definition.ActionType);

    /// <summary>
    /// An action no script references counts as unused.
    /// </summary>
    public bool IsUnused => UsageCount == 0;
}
