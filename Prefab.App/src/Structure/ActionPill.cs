namespace Prefab.App.Structure;

/// <summary>
/// One pill in an action line, identified by the node it names so the pill knows whose row it
/// is editing.
/// </summary>
/// <param name="Id">The node the tag names.</param>
/// <param name="Name">The node's name, as it was when the tag was formed.</param>
/// <param name="Glyph">The node's kind glyph for the pill.</param>
/// <param name="IsLinked">False when the tag named a node that no longer exists.</param>
/// <param name="IsEnabled">False when the tag is disabled; the pill keeps its content.</param>
public sealed record ActionPill(Guid Id, string Name, string Glyph, bool IsLinked, bool IsEnabled, bool IsWatching = false,
    int Step = 1, int StepCount = 1)
{
    /// <summary>The pill's spoken name: its node's name, and whether it is off.</summary>
    public string Spoken => Name + " action"
        + (IsEnabled ? string.Empty : ", off");

    /// <summary>The pill's position in its line, for a screen reader.</summary>
    public string SpokenValue => $"Step {Step} of {StepCount}";

    /// <summary>
    /// Step is 1-based: the first pill cannot move left and the pill at StepCount cannot move
    /// right. The defaults of 1 and 1 mean neither move is possible.
    /// </summary>
    public bool CanMoveLeft => Step > 1;

    public bool CanMoveRight => Step < StepCount;
}
