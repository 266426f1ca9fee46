using System.Text.Json;

using Prefab.Core;
using Prefab.Core.Archive;
using Prefab.Core.Diagnostics;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.Platform;

/// <summary>
/// What the shell may know about a template without reading its whole body:
/// the file is named for its id, and the library is summarised from the
/// root's "id", "name" and "icon" properties rather than deserialising each
/// file.
/// </summary>
/// <param name="templatesDirectory">Defaults to the per-user library; the
/// tests point it at scratch space.</param>
/// <param name="resolver">The resolver that lists a template's prompts;
/// a plain one is made when none is given.</param>
/// <param name="globalPlaceholdersPath">Where the global placeholders are
/// read from; the library's default when null.</param>
public sealed class ShellTemplates(
    string? templatesDirectory = null,
    IVariableResolver? resolver = null,
    string? globalPlaceholdersPath = null)
{
    private readonly string _directory = templatesDirectory ?? PrefabPaths.TemplatesDirectory;

    /// <summary>
    /// Every readable template in the library, names as they appear on disk,
    /// ordered by name so the menu reads alphabetically. A template that
    /// can't be read is skipped and noted: the menu lists what works rather
    /// than failing on the library's worst file.
    /// </summary>
    public IReadOnlyList<ShellTemplate> List()
    {
        // A library that was never created lists as empty rather than as an error.
        if (!Directory.Exists(_directory))
        {
            return [];
        }

        // Only enumeration failures land here; per-file failures are absorbed inside Summarise.
        try
        {
            // Summarise returns null for unreadable files and OfType drops them. Ordinal ordering
            // makes "Zed" sort before "apple".
            return [.. Directory.EnumerateFiles(_directory, "*.json")
                .Select(Summarise)
                .OfType<ShellTemplate>()
                .OrderBy(template => template.Name, StringComparer.Ordinal)];
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            PrefabLog.Write($"Could not read the template library: {exception.Message}");
            return [];
        }
    }

    /// <summary>
    /// A whole template by id, or null when it can't be read (a stale menu
    /// entry, a file mid-write).
    /// </summary>
    public Template? Load(Guid id)
    {
        // Ids are written as upper-case "D" format, matching how library files are named; a
        // lower-case name would miss the file on a case-sensitive file system.
        string path = Path.Combine(_directory, id.ToString("D").ToUpperInvariant() + ".json");
        try
        {
            return !File.Exists(path)
                ? null
                : PrefabJson.Read<Template>(File.ReadAllBytes(path), PrefabJson.AppGroup);
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or JsonException)
        {
            PrefabLog.Write($"Could not read template {id}: {exception.Message}");
            return null;
        }
    }

    /// <summary>
    /// The request a template/file entry carries. The prompt flag is resolved
    /// here, once, at menu build rather than at every click.
    /// </summary>
    public DeployLink LinkFor(Guid templateId, string targetPath) => new()
    {
        TemplateId = templateId,
        TargetPath = targetPath,
        Prompt = NeedsPrompt(templateId),
    };

    /// <summary>
    /// Whether a deploy of this template has to ask before it can run:
    /// whenever its prompt list holds a required variable with no default.
    /// False when the template can't be read.
    /// </summary>
    public bool NeedsPrompt(Guid templateId)
    {
        Template? template = Load(templateId);
        if (template is null)
        {
            // An unreadable template deploys without asking, the same as one with nothing to ask.
            return false;
        }
        IReadOnlyList<TemplateVariable> placeholders =
            new GlobalPlaceholderLibrary(globalPlaceholdersPath).Placeholders;
        // Without an injected resolver, a plain one is built on every call with empty strings and
        // nulls, enough to list prompt variables.
        IVariableResolver variables = resolver ?? new VariableResolver("", "", null, null, null);
        // Load is passed so the resolver can pull in prompts from other templates this one refers
        // to; a referenced template that fails to load comes back null rather than throwing.
        return variables.PromptVariables(template, Load, placeholders)
            .Any(variable => variable.IsRequired && variable.DefaultValue.Length == 0);
    }

    private static ShellTemplate? Summarise(string path)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(path));
            JsonElement root = document.RootElement;
            // The checks short-circuit in order, so a missing "id" never reaches Guid.TryParse.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("id", out JsonElement id)
                || !Guid.TryParse(id.GetString(), out Guid guid)
                || !root.TryGetProperty("name", out JsonElement name)
                || name.GetString() is not { } label)
            {
                return null;
            }
            string? icon = root.TryGetProperty("icon", out JsonElement element) ? element.GetString() : null;
            // A template with no "icon", or an icon of JSON null, falls back to "folder.fill".
            return new ShellTemplate(guid, label, icon ?? "folder.fill");
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or JsonException or InvalidOperationException)
        {
            // One bad file (locked mid-sync, cut short) leaves the rest of the
            // library listed.
            PrefabLog.Write($"Skipping {Path.GetFileName(path)} in the template menu: {exception.Message}");
            return null;
        }
    }
}
