using Prefab.Core.Models;

namespace Prefab.Core.Services;

/// <summary>
/// The caution that warns a reader before a terminal command they may run and cannot
/// take back.
///
/// Shown to everyone except a person who chose the Developer persona - a choice they
/// made themselves, whether they are a developer or not, which is not something the
/// application gets to judge.
/// </summary>
public static class TerminalCommandCaution
{
    /// <summary>
    /// The words themselves.
    /// </summary>
    public const string Text =
        "A command runs as you, with access to everything you can open. Only use one you " +
        "understand - a command copied off a website can delete files as easily as it makes them.";

    /// <summary>
    /// Whether a person with this persona should be shown the caution.
    /// </summary>
    public static bool IsShownFor(Persona persona)
    {
        // Any persona except Developer sees the caution, including whatever Parse returns for an
        // unrecognised setting.
        return persona != Persona.Developer;
    }

    /// <summary>Whether the caution should be shown right now.</summary>
    public static bool IsShown(AppSettings settings)
    {
        // Read from the current settings on each call, so a persona change applies the next time
        // the caution is checked.
        return IsShownFor(Personas.Parse(settings.Current.SelectedPersona));
    }
}
