using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Prefab.Core.Json;

/// <summary>Marks a property whose key may be absent, and whose encoder output must follow the
/// keys that were <em>read</em>, not only what is set.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class AbsentMeansDefaultAttribute : Attribute;

/// <summary>Remembers which marked keys a reader saw, so that an object read from JSON is written
/// back without a marked key it lacked while that property still holds its default. Objects no
/// reader filled are written in full.</summary>
public static class AbsenceTracking
{
    /// <summary>Applies to object types that have at least one
    /// <see cref="AbsentMeansDefaultAttribute" /> property. The keys read are recorded per object,
    /// so a nested object of the same type keeps its own record.</summary>
    public static void Modifier(JsonTypeInfo typeInfo)
    {
        // Only object contracts can carry marked properties; converters for lists, values and
        // custom types are left alone.
        if (typeInfo.Kind != JsonTypeInfoKind.Object) return;
        List<JsonPropertyInfo> marked = [.. typeInfo.Properties.Where(property => property.AttributeProvider?.GetCustomAttributes(typeof(AbsentMeansDefaultAttribute), inherit: true).Length > 0)];
        if (marked.Count == 0) return;

        // Chains any earlier callback instead of replacing it, so other modifiers keep working.
        Action<object>? began = typeInfo.OnDeserializing;
        typeInfo.OnDeserializing = value =>
        {
            began?.Invoke(value);
            // A fresh record per read; an object read twice must not keep keys from the first
            // read.
            KeysRead.Remove(value);
            KeysRead.Add(value, new HashSet<string>(StringComparer.Ordinal));
        };

        foreach (JsonPropertyInfo property in marked)
        {
            string name = property.Name;
            Action<object, object?>? set = property.Set;
            // A property with no setter is never recorded as read, so it is dropped whenever it
            // holds its default.
            if (set is not null) property.Set = (target, value) =>
            {
                set(target, value);
                // Only objects being read have a record, so setting a property in code never marks
                // a key as seen.
                if (KeysRead.TryGetValue(target, out HashSet<string>? seenKeys)) seenKeys.Add(name);
            };

            // Decided per object at write time, so two nested objects of one type may emit
            // different keys.
            property.ShouldSerialize = (target, value) =>
                // An object no reader filled is written whole; a read one drops a marked key it
                // lacked while the value is still the type's default.
                !KeysRead.TryGetValue(target, out HashSet<string>? seenKeys) || seenKeys.Contains(name) || !IsAbsenceDefault(typeInfo.Type, property, value);
        }
    }

    // One default instance per type, made by its parameterless constructor; its property values
    // are the defaults a written value is compared with.
    private static readonly ConditionalWeakTable<object, HashSet<string>> KeysRead = new();
    /// <summary>
    /// Weak keys let the record and prototypes go away with their objects and types.
    /// </summary>
    private static readonly ConditionalWeakTable<Type, object> Prototypes = new();

    private static bool IsAbsenceDefault(Type owner, JsonPropertyInfo property, object? value)
    {
        // Needs a public parameterless constructor; a type with required members or none would
        // fail here.
        object prototype = Prototypes.GetValue(owner, static type => Activator.CreateInstance(type)!);
        // Defaults come from the initialisers, e.g. true for RevealInFinder and 0 for SortOrder.
        object? defaultValue = property.Get?.Invoke(prototype);

        // Empty collections count as equal to each other; other values compare by Equals.
        return Same(value, defaultValue);
    }

    /// <summary>
    /// Lists compare by count only when both are empty; a non-empty list is never equal to an empty
    /// default, and strings compare as values.
    /// </summary>
    private static bool Same(object? a, object? b) => (a, b) switch
    {
        (null, null) => true,
        (not null, null) or (null, not null) => false,
        (System.Collections.IEnumerable x, System.Collections.IEnumerable y) when x is not string && y is not string => (Count(x), Count(y)) is (0, 0),
        var (left, right) => left.Equals(right),
    };

    /// <summary>
    /// Non-collections are enumerated once just to count them.
    /// </summary>
    private static int Count(System.Collections.IEnumerable e) => e is System.Collections.ICollection c ? c.Count : e.Cast<object?>().Count();
}
