using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>Built-in variables, value resolution, Windows-safe names, and the template's full key set.</summary>
public interface IVariableResolver
{
    /// <summary>Adds the built-in variables to the values. PARENTFOLDER is the folder containing the target.</summary>
    IReadOnlyDictionary<string, string> AddBuiltInVariables(IReadOnlyDictionary<string, string> values, string parentFolder);

    /// <summary>Substitutes the values dictionary into text.</summary>
    string Resolve(string text, IReadOnlyDictionary<string, string> values);

    /// <summary>
    /// The variable's default value, resolved to the text used when prompting.
    /// </summary>
    string ResolvedDefault(TemplateVariable variable);

    /// <summary>Resolves date-typed defaults of the variables as literal dates.</summary>
    IReadOnlyDictionary<string, string> ResolvingDateDefaults(IReadOnlyDictionary<string, string> values, IEnumerable<TemplateVariable> variables);

    /// <summary>Reports from the last call to ResolvingDateDefaults.</summary>
    IReadOnlyList<PrefabReport> DateReports { get; }

    /// <summary>The placeholder keys the template uses, with included templates found through the provider.</summary>
    ISet<string> UsedPlaceholderKeys(Template template, Func<Guid, Template?> provider);

    /// <summary>Every variable prompted for when deploying the template, including the global variables.</summary>
    IReadOnlyList<TemplateVariable> PromptVariables(Template template, Func<Guid, Template?> provider, IReadOnlyList<TemplateVariable> globals);

    /// <summary>Makes a name safe for Windows, reporting what was changed.</summary>
    string SanitiseForWindows(string name, out IReadOnlyList<PrefabReport> reports);
}
