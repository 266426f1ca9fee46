using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Prefab.Core.Json;

namespace Prefab.Core.Models;

/// <summary>
/// The operation an <see cref="Action"/> performs — a closed set, with one
/// case per operation, discriminated by its "type" key.
/// </summary>
/// <remarks>
/// Decoding through <see cref="Prefab.Core.Json.PrefabJson"/> dispatches <c>"type"</c> to
/// the matching case and keeps anything unrecognized in
/// <see cref="ExtraPayload"/>. Unknown tags round-trip via <see cref="UnknownAction"/>.
/// </remarks>
[JsonConverter(typeof(ActionTypeConverter))]
public abstract record ActionType
{
    /// <summary>Keys of the incoming payload that the case does not recognize, kept for round-tripping.</summary>
    public JsonObject? ExtraPayload { get; init; }

    /// <summary>
    /// The case's type tag, as written in the "type" key.
    /// </summary>
    public abstract string CaseName { get; }

    /// <summary>True for the cases that act on the files themselves.</summary>
    public virtual bool ActsOnFiles => false;

    /// <summary>
    /// Short human-readable description of the action.
    /// </summary>
    public virtual string Fingerprint => CaseName;

    // Polymorphic single-root round-trip.
    public ActionType DeepCopy() =>
        PrefabJson.Read<ActionType>(PrefabJson.Write(this, PrefabJson.AppGroup), PrefabJson.AppGroup);

    /// <summary>Run a terminal command (with optional parameters).</summary>
    public sealed record TerminalCommandAction : ActionType
    {
        /// <summary>
        /// This tag is what the converter writes under "type" and matches on when decoding, so
        /// changing it makes existing files decode as UnknownAction.
        /// </summary>
        public override string CaseName => "terminalCommand";

        public override string Fingerprint
        {
            // An empty or null label falls back to a fixed name, so the display text is never
            // blank; a label of "" and a missing label read the same.
            get { var s = Command.Label; return string.IsNullOrEmpty(s) ? "Terminal Command" : s; }
        }

        /// <summary>
        /// Fingerprint reads Command.Label, so Command must be set; required enforces that at
        /// construction.
        /// </summary>
        public required TerminalCommand Command { get; init; }
    }

    /// <summary>Open file(s) with a specific application.</summary>
    public sealed record OpenInAppAction : ActionType
    {
        /// <summary>
        /// Stored files carry this exact spelling; it is case-sensitive JSON data, not a display
        /// string.
        /// </summary>
        public override string CaseName => "openInApp";

        /// <summary>
        /// An empty AppName yields "Open in " with nothing after it; unlike the other cases there
        /// is no fallback.
        /// </summary>
        public override string Fingerprint => "Open in " + AppName;

        /// <summary>
        /// Only the name is shown; this identifier is the stored key for the app.
        /// </summary>
        public required string BundleIdentifier { get; init; }

        public required string AppName { get; init; }
    }

    /// <summary>Reveal the item in Finder.</summary>
    public sealed record RevealInFinderAction : ActionType
    {
        public override string CaseName => "revealInFinder";

        public override string Fingerprint => "Reveal in Finder";
    }

    /// <summary>Rename file(s) using a pattern.</summary>
    public sealed record RenameFileAction : ActionType
    {
        public override string CaseName => "renameFile";

        public override string Fingerprint => "Rename File";

        /// <summary>
        /// Rename, convert, move, tag, skip, resize, strip and sort report true; terminal, open and
        /// reveal keep the base false.
        /// </summary>
        public override bool ActsOnFiles => true;

        /// <summary>Rename pattern.</summary>
        public required string Pattern { get; init; }

        /// <summary>How to resolve an existing file at the target name.</summary>
        public required CollisionPolicy OnCollision { get; init; }
    }

    /// <summary>Convert image(s) to another format.</summary>
    public sealed record ConvertImageAction : ActionType
    {
        public override string CaseName => "convertImage";

        /// <summary>
        /// Reads the format's display name rather than its enum name, so renaming an enum member
        /// does not change this label.
        /// </summary>
        public override string Fingerprint => "Convert to " + To.DisplayName();

        public override bool ActsOnFiles => true;

        /// <summary>Target image format.</summary>
        public required ImageFormat To { get; init; }

        /// <summary>Output quality for lossy formats.</summary>
        public required double Quality { get; init; }

        /// <summary>Save the converted file alongside the original rather than replacing it.</summary>
        public required bool KeepOriginal { get; init; }
    }

    /// <summary>Move file(s) into a named subfolder.</summary>
    public sealed record MoveToSubfolderAction : ActionType
    {
        public override string CaseName => "moveToSubfolder";

        public override string Fingerprint
        {
            // An empty Name gives the generic "Move to Subfolder" instead of a bare "Move to ".
            get { var s = Name; return string.IsNullOrEmpty(s) ? "Move to Subfolder" : "Move to " + s; }
        }

        public override bool ActsOnFiles => true;

        /// <summary>Destination subfolder name.</summary>
        public required string Name { get; init; }
    }

    /// <summary>Tag file(s) with a Finder tag.</summary>
    public sealed record ApplyFinderTagAction : ActionType
    {
        public override string CaseName => "applyFinderTag";

        public override string Fingerprint
        {
            // An unnamed tag gives "Apply Finder Tag" instead of a bare "Tag ".
            get { var s = Tag.Name; return string.IsNullOrEmpty(s) ? "Apply Finder Tag" : "Tag " + s; }
        }

        public override bool ActsOnFiles => true;

        /// <summary>The Finder tag to apply.</summary>
        public required FolderTag Tag { get; init; }
    }

    /// <summary>Skip files already seen.</summary>
    public sealed record SkipDuplicatesAction : ActionType
    {
        public override string CaseName => "skipDuplicates";

        public override string Fingerprint => "Skip Duplicates";

        public override bool ActsOnFiles => true;

        /// <summary>How "already seen" is judged.</summary>
        public required DuplicatePolicy Policy { get; init; }
    }

    /// <summary>Resize image(s) to a maximum dimension.</summary>
    public sealed record ResizeImageAction : ActionType
    {
        /// <summary>
        /// Each case's tag must stay distinct from every other case's tag, or decoding cannot tell
        /// them apart.
        /// </summary>
        public override string CaseName => "resizeImage";

        /// <summary>
        /// Invariant culture keeps the number free of locale digit grouping: 2048 always reads
        /// "Resize to 2048px".
        /// </summary>
        public override string Fingerprint =>
            string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Resize to {MaxDimension}px");

        public override bool ActsOnFiles => true;

        /// <summary>
        /// The maximum dimension (width or height, whichever is larger) in pixels.
        /// </summary>
        public required int MaxDimension { get; init; }

        /// <summary>Save the resized file alongside the original rather than replacing it.</summary>
        public required bool KeepOriginal { get; init; }
    }

    /// <summary>Strip EXIF / metadata from image(s).</summary>
    public sealed record StripMetadataAction : ActionType
    {
        public override string CaseName => "stripMetadata";

        public override string Fingerprint => "Strip Metadata";

        public override bool ActsOnFiles => true;

        /// <summary>Save the stripped file alongside the original rather than replacing it.</summary>
        public required bool KeepOriginal { get; init; }
    }

    /// <summary>Sort file(s) into subfolders by file kind.</summary>
    public sealed record SortByKindAction : ActionType
    {
        public override string CaseName => "sortByKind";

        public override string Fingerprint => "Sort by Kind";

        public override bool ActsOnFiles => true;
    }

    /// <summary>
    /// An action whose type tag is not recognized by this version of the
    /// runtime. The converter produces it for unknown "type" tags and encodes
    /// it back as that tag plus the untouched payload, so the action survives
    /// a file written by a newer runtime. Carries no Fingerprint override: it
    /// names itself by its tag via <see cref="UnknownCaseName"/>.
    /// </summary>
    public sealed record UnknownAction : ActionType
    {
        /// <summary>The unrecognized type tag, preserved exactly as written.</summary>
        public required string UnknownCaseName { get; init; }

        /// <summary>
        /// The tag read from the file becomes CaseName, so re-encoding writes the same "type" value
        /// back and Fingerprint, which defaults to CaseName, shows that tag.
        /// </summary>
        public override string CaseName => UnknownCaseName;
    }
}
