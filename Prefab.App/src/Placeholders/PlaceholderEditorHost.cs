using System;
using System.Collections.Generic;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.App.Placeholders;

/// <summary>
/// Everything <see cref="PlaceholderEditor"/> needs from the page that owns the selection.
/// </summary>
public sealed class PlaceholderEditorHost
{
    /// <summary>The placeholder being edited.</summary>
    public required Func<TemplateVariable> Variable { get; init; }

    /// <summary>Apply an edit to the selected placeholder and persist it.</summary>
    public required Action<Action<TemplateVariable>> Change { get; init; }

    /// <summary>Renames the placeholder; returns whether anything was renamed.</summary>
    public required Func<string, bool> Rename { get; init; }

    /// <summary>The placeholders the template already defines.</summary>
    public required Func<IReadOnlyList<TemplateVariable>> Siblings { get; init; }

    /// <summary>The app's global placeholders.</summary>
    public IReadOnlyList<TemplateVariable> Globals { get; init; } = [];

    /// <summary>Where each placeholder is used.</summary>
    public required Func<IReadOnlyDictionary<string, IReadOnlyList<PlaceholderUsage>>> Usages { get; init; }

    /// <summary>Remove the selected placeholder and persist.</summary>
    public required Action Delete { get; init; }
}
