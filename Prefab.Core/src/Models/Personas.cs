using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

public static class Personas
{
    // The stored key
    public static string Key(Persona persona) => persona.ToString().ToLowerInvariant();

    // A key this build does not know comes back as General, not as nothing at all: a newer
    // build may add persona kinds, and an older one still has a starting-point blank.
    public static Persona Parse(string key) =>
        Enum.TryParse<Persona>(key, ignoreCase: true, out var persona) ? persona : Persona.General;

    /// <summary>
    /// Any value without its own arm, General included, shows as "General".
    /// </summary>
    public static string Name(Persona persona) => persona switch
    {
        Persona.Developer => "Developer",
        Persona.Creative => "Creative",
        Persona.Writer => "Writer",
        Persona.Professional => "Professional",
        _ => "General",
    };

    public static string Describe(Persona persona) => persona switch
    {
        Persona.Developer => "Code projects, repositories, commands that run after a folder is made",
        Persona.Creative => "Design assets, media projects, deliverables",
        Persona.Writer => "Drafts, chapters, research",
        Persona.Professional => "Clients, matters, dated folders",
        _ => "A straightforward project folder to start from",
    };

    // The order they are shown in, which is the order they are declared in.
    public static IReadOnlyList<Persona> All { get; } = Enum.GetValues<Persona>();
}
