using Prefab.Core.Models;

namespace Prefab.App.Dialogs;

/// <summary>
/// One question the create dialog asks: the variable, the answer it starts with, the default that
/// Clear Fields goes back to, and whether the start was remembered from an earlier run.
/// </summary>
public sealed record PromptQuestion(TemplateVariable Variable, string Start, string Default, bool WasRemembered)
{
    public string Key => Variable.Key;
    public string Label => Variable.Label;
}

/// <summary>Why the answers can't be used yet, and the problem shown against each question's key.</summary>
public sealed record PromptRefusal(string Message, IReadOnlyList<KeyValuePair<string, string>> Problems);
