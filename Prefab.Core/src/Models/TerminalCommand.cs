/*
 * Describes one shell command with a label, a continue-on-error flag and a timeout stored as a
 * double; all four are required and unknown keys go to Extra.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prefab.Core.Models;

public sealed class TerminalCommand
{
    [JsonPropertyName("command")]
    public required string Command { get; set; }
    [JsonPropertyName("label")]
    public required string Label { get; set; }
    [JsonPropertyName("continueOnError")]
    public required bool ContinueOnError { get; set; }
    [JsonPropertyName("timeout")]
    public required double Timeout { get; set; }
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
