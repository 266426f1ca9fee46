using System.Text.Json;
using System.Text.Json.Serialization;

// Validation rules: every field is optional, but unknown keys are captured in Extra
// for round-trip storage without losing data.

namespace Prefab.Core.Models;

public sealed class ValidationRules
{
    /// <summary>
    /// Each limit is optional; null means no limit, not zero.
    /// </summary>
    [JsonPropertyName("minLength")]
    public int? MinLength { get; set; }
    [JsonPropertyName("maxLength")]
    public int? MaxLength { get; set; }
    /// <summary>
    /// Doubles, so a bound like 0.5 survives a round trip.
    /// </summary>
    [JsonPropertyName("minValue")]
    public double? MinValue { get; set; }
    [JsonPropertyName("maxValue")]
    public double? MaxValue { get; set; }
    [JsonPropertyName("pattern")]
    public string? Pattern { get; set; }
    [JsonPropertyName("patternDescription")]
    public string? PatternDescription { get; set; }
    [JsonPropertyName("customMessage")]
    public string? CustomMessage { get; set; }
    /// <summary>
    /// Left as stored text; nothing here checks or expands it.
    /// </summary>
    [JsonPropertyName("outputTemplate")]
    public string? OutputTemplate { get; set; }

    // Round-trip preservation: unknown keys are kept in the extension dictionary
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
