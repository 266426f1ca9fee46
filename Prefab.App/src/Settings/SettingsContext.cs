using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Prefab.App.Onboarding;
using Prefab.Core.Services;

namespace Prefab.App.Settings;

/// <summary>
/// Everything the Settings pages share. The pages are built in
/// <see cref="TrayHost.TrayView"/> and the voice controls there are
/// local to that file's partials, so a page reaches them through
/// these delegates rather than by being handed the host.
/// </summary>
/// <param name="AgentChanged">
/// Hands the running voice pipeline the agent and variables, and
/// starts the transcript source once a key arrives. Runs under Voice.
/// </param>
/// <param name="LibraryChanged">
/// The library's contents, nested order or pinned flags at this
/// alone have changed. Recells every button a consumer shows: the
/// launcher's own, opened again or not, and the groups a page of
/// buttons carries, which were drawn when the page was first built.
/// A change that does more, such as the layout choice, says so
/// itself.
/// </param>
internal sealed record SettingsContext(
    AppSettings Settings,
    VariableValueStore Values,
    TemplateStore Templates,
    StarterTemplates Starters,
    Func<Task> AgentChanged,
    Action LibraryChanged,
    Action<string> Redraw,
    Func<XamlRoot?> Root);
