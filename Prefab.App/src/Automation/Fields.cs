using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Controls;

namespace Prefab.App.Automation;

/// <summary>
/// Joins the fields built into a panel to the host that shows them: the builder announces how its
/// edits are listened to, and the host subscribes through the panel it handed in.
/// </summary>
public static class Fields
{
    /// <summary>Weak, so a panel dropped with its editor takes its listener with it.</summary>
    private static readonly ConditionalWeakTable<Panel, Action<Action>> Listeners = new();

    /// <summary>Called by the builder: <paramref name="listen"/> hooks a host to every later edit.</summary>
    public static void Announces(Panel panel, Action<Action> listen) => Listeners.AddOrUpdate(panel, listen);

    /// <summary>Called by the host: <paramref name="edited"/> runs after each edit made in the panel's fields.</summary>
    public static void Subscribe(Panel panel, Action edited)
    {
        // A panel no builder announced has no edits to tell of.
        if (Listeners.TryGetValue(panel, out var listen)) listen(edited);
    }
}
