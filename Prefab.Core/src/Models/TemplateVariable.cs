using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

public sealed class TemplateVariable
{
    /// <summary>
    /// The variable's id, a random <see cref="Guid" />.
    /// </summary>
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }

    /// <summary>
    /// The name used in the template's variable references.
    /// </summary>
    [JsonPropertyName("key")]
    public required string Key { get; set; }

    [JsonPropertyName("label")]
    public required string Label { get; set; }

    /// <summary>The WIRE spelling of the variable's type — a member overload can't share one
    /// property's name. <see cref="Type" /> is the part that reads and writes it.</summary>
    [JsonPropertyName("type")]
    [JsonRequired]
    public string TypeName { get; set; } = "text";

    [JsonIgnore]
    public VariableType Type
    {
        // An unknown type name parses to whatever VariableTypeNames gives it, while IsUnknownType
        // still reports it.
        get => VariableTypeNames.Parse(TypeName);
        set
        {
            // Setting the same type that an unknown name already parses to leaves the unknown
            // spelling in place.
            if (value != VariableTypeNames.Parse(TypeName)) TypeName = VariableTypeNames.Name(value);
        }
    }

    /// <summary>True when the type name is not one this build knows.</summary>
    [JsonIgnore]
    public bool IsUnknownType => !VariableTypeNames.IsKnown(TypeName);

    /// <summary>Absent means true.</summary>
    [JsonPropertyName("isRequired")]
    [AbsentMeansDefault]
    public bool IsRequired { get; set; } = true;

    [JsonPropertyName("options")]
    public List<string>? Options { get; set; }

    [JsonPropertyName("placeholder")]
    public string? Placeholder { get; set; }

    /// <summary>Always present in the wire format; may be "".</summary>
    [JsonPropertyName("defaultValue")]
    public required string DefaultValue { get; set; }

    [JsonPropertyName("helpText")]
    public string? HelpText { get; set; }

    [JsonPropertyName("validation")]
    public ValidationRules? Validation { get; set; }

    /// <summary>The variable's position; absent means 0.</summary>
    [JsonPropertyName("sortOrder")]
    [AbsentMeansDefault]
    public int SortOrder { get; set; }

    /// <summary>The date picker's format.</summary>
    [JsonPropertyName("dateFormat")]
    public string? DateFormat { get; set; }

    /// <summary>What decides whether the variable's own question is asked.</summary>
    [JsonPropertyName("showWhen")]
    public Condition? ShowWhen { get; set; }

    /// <summary>True = the answer holds several picks; absent = false, one only.</summary>
    [JsonPropertyName("allowsMultiple")]
    public bool? AllowsMultiple { get; set; }

    /// <summary>The joining string for several picks; absent or empty means ", ".</summary>
    [JsonPropertyName("multipleSeparator")]
    public string? MultipleSeparator { get; set; }

    /// <summary>True = keep the answer for the next deployment; absent = false.</summary>
    [JsonPropertyName("remembersValue")]
    public bool? RemembersValue { get; set; }

    /// <summary>The phone number's style and country.</summary>
    [JsonPropertyName("phoneStyle")]
    public string? PhoneStyle { get; set; }

    [JsonPropertyName("phoneCountry")]
    public string? PhoneCountry { get; set; }

    /// <summary>The address's country and the parts it is made of.</summary>
    [JsonPropertyName("addressCountry")]
    public string? AddressCountry { get; set; }

    [JsonPropertyName("addressParts")]
    public List<string>? AddressParts { get; set; }

    /// <summary>Members of the variable's JSON that no property holds, kept so they are written
    /// back.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = [];

    [JsonIgnore]
    public bool IsMultiple => Type == VariableType.Selection && AllowsMultiple is true;

    [JsonIgnore]
    public string Separator => string.IsNullOrEmpty(MultipleSeparator) ? ", " : MultipleSeparator!;

    /// <summary>A fresh copy with its own <see cref="Id" />; a copy keeping the original's id would be
    /// "the same variable twice".</summary>
    public TemplateVariable Duplicated(string key, string label, int sortOrder)
    {
        // Starts from a deep copy so options, validation and conditions are not shared with the
        // original.
        TemplateVariable copy = DeepCopy();
        // A new id keeps the duplicate distinct from the variable it came from.
        copy.Id = Guid.NewGuid();
        copy.Key = key;
        copy.Label = label;
        copy.SortOrder = sortOrder;
        return copy;
    }

    /// <summary>An independent copy — serialised and read back so nested, mutable values can't
    /// reach the original's.</summary>
    public TemplateVariable DeepCopy()
    {
        // Going through JSON copies Extra and every nested list as new objects; it also carries
        // the absence record, since the read copy sees only the keys the write emitted.
        byte[] data = PrefabJson.Write(this, PrefabJson.AppGroup);
        return PrefabJson.Read<TemplateVariable>(data, PrefabJson.AppGroup);
    }
}
