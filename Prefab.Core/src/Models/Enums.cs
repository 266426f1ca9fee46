using System.Text.Json;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

/// <summary>Who the app is set up for. Stored lower-cased (<see cref="Personas.Key" />), so the
/// names are data; shown in declaration order.</summary>
public enum Persona { General, Developer, Creative, Writer, Professional }

/// <summary>A folder's colour, 0..7 on the wire.</summary>
[JsonConverter(typeof(FolderColorConverter))]
public enum FolderColor { None, Gray, Green, Purple, Blue, Yellow, Red, Orange }

/// <summary>What a placeholder asks for; spelled on the wire by <see cref="VariableTypeNames" />.</summary>
public enum VariableType { Text, MultilineText, Number, Date, Selection, Toggle, Email, Url, FilePath, Phone, Address }

/// <summary>What a tree node creates; spelled on the wire by <see cref="NodeTypeNames" />.</summary>
public enum NodeType { Folder, File, TemplateReference, Alias }

[JsonConverter(typeof(CamelCaseEnumConverter<ImageFormat>))]
public enum ImageFormat { Jpeg, Png, Heic }

/// <summary>What a rename does when the new name is taken.</summary>
[JsonConverter(typeof(CamelCaseEnumConverter<CollisionPolicy>))]
public enum CollisionPolicy { RenameWithCounter, Skip }

/// <summary>What happens to a file that is the same as one already there.</summary>
[JsonConverter(typeof(CamelCaseEnumConverter<DuplicatePolicy>))]
public enum DuplicatePolicy { MoveToDuplicatesFolder, Delete }

/// <summary>Writes an enum by its member name with a lower-case first letter.</summary>
public sealed class CamelCaseEnumConverter<T>() : JsonStringEnumConverter<T>(JsonNamingPolicy.CamelCase, allowIntegerValues: false) where T : struct, Enum;
