/*
 * Maps file names and extensions to file type definitions, so callers can get a type for a path
 * and ask whether its content should be handled as text or binary. A declared table of definitions
 * feeds a case-insensitive dictionary keyed by extension, which is built on the first lookup.
 * ForFileName reduces a path to its bare name and tries a two-part extension first. It then tries
 * the last extension, or the whole name when there is none, and hands that key to ForExtension,
 * which falls back to Unknown. IsTextFile and IsBinaryFile only test the content mode of that
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Prefab.Core.Files;

public static class FileTypeRegistry {
    /// <summary>
    /// Returned for any name or extension without an entry; its empty extension list keeps it out
    /// of the lookup dictionary, and it is not part of All.
    /// </summary>
    public static FileTypeDefinition Unknown { get; } = new("unknown", Array.Empty<string>(),
        "Unknown", "doc.fill", FileTypeCategory.Other, FileContentMode.Binary);

    /// <summary>
    /// Exposes the definition table in declaration order, without Unknown, and does not force the
    /// dictionary to be built.
    /// </summary>
    public static IReadOnlyList<FileTypeDefinition> All => Definitions;

    /// <summary>
    /// Resolves a path in up to three steps: a two-part extension such as "tar.gz", then the last
    /// extension, then the whole name when there is no extension. Dotfiles such as ".gitignore"
    /// resolve through their leading-dot extension, which ForExtension trims to "gitignore".
    /// </summary>
    public static FileTypeDefinition ForFileName(string fileName) {
        // Only the final path segment is inspected, so dots in directory names never count as
        // extension separators.
        var name = Path.GetFileName(fileName);
        var lastDot = name.LastIndexOf('.');
        // A dot at index 0 means the name is a dotfile with nothing before its only separator, so
        // it skips the compound check, as does a name with no dot at all.
        if (lastDot > 0) {
            // Searches backwards from just before the last dot; for "backup.tar.gz" the last dot
            // is at 10 and this finds the dot at 6.
            var secondLastDot = name.LastIndexOf('.', lastDot - 1);
            // A leading dot also counts here, so ".eslintrc.json" yields the compound
            // "eslintrc.json". That compound has no entry, so the name falls through and resolves
            // as JSON by its last extension.
            if (secondLastDot >= 0) {
                var compound = name[(secondLastDot + 1)..];
                // Only keys that themselves contain a dot, such as "tar.gz" and "tar.bz2", can
                // match a compound. A name like "jquery.min.js" therefore misses here and resolves
                // by "js".
                if (ByExtension.TryGetValue(compound, out var compoundType)) return compoundType;
            }
        }
        // Path.GetExtension returns an empty string for names without an extension, so those names
        // are looked up whole, letting entries such as "makefile" and "readme" match.
        var extension = Path.GetExtension(name);
        // For "Makefile" the extension is empty, so "Makefile" itself is looked up and matches the
        // "makefile" key case-insensitively. For "README.md" the key is ".md".
        return ForExtension(extension.Length == 0 ? name : extension);
    }

    /// <summary>
    /// Trim removes leading and trailing dots, so ".cs" and "cs" hit the same key. The dictionary's
    /// comparer makes ".CS" match as well, and any key without an entry returns Unknown.
    /// </summary>
    public static FileTypeDefinition ForExtension(string extension) =>
        ByExtension.GetValueOrDefault(extension.Trim('.'), Unknown);

    /// <summary>
    /// Names that resolve to Unknown report false here, since Unknown uses the Binary mode.
    /// </summary>
    public static bool IsTextFile(string fileName) => ForFileName(fileName).ContentMode == FileContentMode.Text;

    /// <summary>
    /// Structured formats such as Word or Excel documents count as binary alongside plain Binary
    /// types. Unknown names report true.
    /// </summary>
    public static bool IsBinaryFile(string fileName) => ForFileName(fileName).ContentMode is FileContentMode.Binary or FileContentMode.Structured;

    /// <summary>
    /// Lazy defers Build until the first lookup, and its default thread-safe mode runs Build once
    /// even when several threads ask at the same time. Building eagerly in this initializer would
    /// run before Definitions, which is declared later, is assigned.
    /// </summary>
    private static readonly Lazy<Dictionary<string, FileTypeDefinition>> Lookup = new(Build);

    /// <summary>
    /// Every lookup goes through this property, so the first call from ForFileName or ForExtension
    /// pays the cost of building the map.
    /// </summary>
    private static Dictionary<string, FileTypeDefinition> ByExtension => Lookup.Value;

    /// <summary>
    /// Flattens the table into one dictionary entry per listed extension, each pointing at its
    /// definition.
    /// </summary>
    private static Dictionary<string, FileTypeDefinition> Build() {
        // The ordinal, case-insensitive comparer matches "PNG" to "png" without depending on the
        // current culture.
        var map = new Dictionary<string, FileTypeDefinition>(StringComparer.OrdinalIgnoreCase);
        foreach (var definition in Definitions) {
            // The indexer overwrites rather than throws on a repeated key, so a later entry wins.
            // The R entry lists both "r" and "R", which collapse into a single key under this
            // comparer.
            foreach (var extension in definition.Extensions) map[extension] = definition;
        }
        return map;
    }

    /// <summary>
    /// Table order decides which entry wins when two entries list the same extension, and it is the
    /// order All reports. Extension-less entries such as "makefile", "dockerfile", "readme" and
    /// "license" are matched against whole file names by ForFileName.
    /// </summary>
    private static readonly FileTypeDefinition[] Definitions = {
        new("swift", new[] { "swift" }, "Swift", "swift", FileTypeCategory.Code, FileContentMode.Text),
        new("javascript", new[] { "js", "mjs", "cjs" }, "JavaScript", "curlybraces", FileTypeCategory.Code, FileContentMode.Text),
        new("typescript", new[] { "ts", "mts", "cts" }, "TypeScript", "curlybraces", FileTypeCategory.Code, FileContentMode.Text),
        new("jsx", new[] { "jsx" }, "React JSX", "curlybraces", FileTypeCategory.Code, FileContentMode.Text),
        new("tsx", new[] { "tsx" }, "React TSX", "curlybraces", FileTypeCategory.Code, FileContentMode.Text),
        new("python", new[] { "py", "pyw", "pyi" }, "Python", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("ruby", new[] { "rb", "rake", "gemspec" }, "Ruby", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("go", new[] { "go" }, "Go", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("rust", new[] { "rs" }, "Rust", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("java", new[] { "java" }, "Java", "cup.and.saucer.fill", FileTypeCategory.Code, FileContentMode.Text),
        new("kotlin", new[] { "kt", "kts" }, "Kotlin", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("csharp", new[] { "cs" }, "C#", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("cpp", new[] { "cpp", "cc", "cxx", "c++", "hpp", "hh", "hxx", "h++" }, "C++", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("c", new[] { "c", "h" }, "C", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("objectivec", new[] { "m", "mm" }, "Objective-C", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("php", new[] { "php", "phtml" }, "PHP", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("shell", new[] { "sh", "bash", "zsh", "fish", "ksh" }, "Shell Script", "terminal.fill", FileTypeCategory.Code, FileContentMode.Text),
        new("powershell", new[] { "ps1", "psm1", "psd1" }, "PowerShell", "terminal.fill", FileTypeCategory.Code, FileContentMode.Text),
        new("sql", new[] { "sql" }, "SQL", "cylinder.fill", FileTypeCategory.Code, FileContentMode.Text),
        new("lua", new[] { "lua" }, "Lua", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("perl", new[] { "pl", "pm" }, "Perl", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("r", new[] { "r", "R" }, "R", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("scala", new[] { "scala", "sc" }, "Scala", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("dart", new[] { "dart" }, "Dart", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("elixir", new[] { "ex", "exs" }, "Elixir", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("haskell", new[] { "hs", "lhs" }, "Haskell", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Code, FileContentMode.Text),
        new("html", new[] { "html", "htm", "xhtml" }, "HTML", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Markup, FileContentMode.Text),
        new("css", new[] { "css" }, "CSS", "paintbrush.fill", FileTypeCategory.Markup, FileContentMode.Text),
        new("scss", new[] { "scss", "sass" }, "SCSS", "paintbrush.fill", FileTypeCategory.Markup, FileContentMode.Text),
        new("less", new[] { "less" }, "Less", "paintbrush.fill", FileTypeCategory.Markup, FileContentMode.Text),
        new("markdown", new[] { "md", "markdown", "mdown", "mkd" }, "Markdown", "doc.richtext.fill", FileTypeCategory.Markup, FileContentMode.Text),
        new("xml", new[] { "xml", "xsd", "xsl", "xslt" }, "XML", "chevron.left.forwardslash.chevron.right", FileTypeCategory.Markup, FileContentMode.Text),
        new("svg", new[] { "svg" }, "SVG", "square.on.circle", FileTypeCategory.Markup, FileContentMode.Text),
        new("latex", new[] { "tex", "latex" }, "LaTeX", "doc.richtext.fill", FileTypeCategory.Markup, FileContentMode.Text),
        new("rst", new[] { "rst" }, "reStructuredText", "doc.richtext.fill", FileTypeCategory.Markup, FileContentMode.Text),
        new("json", new[] { "json", "jsonc", "json5" }, "JSON", "curlybraces.square", FileTypeCategory.Data, FileContentMode.Text),
        new("yaml", new[] { "yaml", "yml" }, "YAML", "list.bullet.indent", FileTypeCategory.Data, FileContentMode.Text),
        new("obsidian-base", new[] { "base" }, "Obsidian Base", "tablecells", FileTypeCategory.Data, FileContentMode.Text),
        new("obsidian-canvas", new[] { "canvas" }, "Obsidian Canvas", "rectangle.3.group", FileTypeCategory.Data, FileContentMode.Text),
        new("toml", new[] { "toml" }, "TOML", "list.bullet.indent", FileTypeCategory.Data, FileContentMode.Text),
        new("csv", new[] { "csv", "tsv" }, "CSV", "tablecells.fill", FileTypeCategory.Data, FileContentMode.Text),
        new("plist", new[] { "plist" }, "Property List", "list.bullet.rectangle.fill", FileTypeCategory.Data, FileContentMode.Text),
        new("env", new[] { "env" }, "Environment", "gearshape.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("ini", new[] { "ini", "cfg", "conf", "config" }, "Config", "gearshape.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("properties", new[] { "properties" }, "Properties", "gearshape.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("gitignore", new[] { "gitignore", "gitattributes", "gitmodules" }, "Git Config", "arrow.triangle.branch", FileTypeCategory.Config, FileContentMode.Text),
        new("dockerfile", new[] { "dockerfile" }, "Dockerfile", "shippingbox.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("makefile", new[] { "makefile", "mk" }, "Makefile", "hammer.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("editorconfig", new[] { "editorconfig" }, "EditorConfig", "gearshape.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("prettierrc", new[] { "prettierrc", "prettierignore" }, "Prettier Config", "gearshape.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("eslintrc", new[] { "eslintrc", "eslintignore" }, "ESLint Config", "gearshape.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("babelrc", new[] { "babelrc" }, "Babel Config", "gearshape.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("npmrc", new[] { "npmrc", "yarnrc" }, "npm Config", "shippingbox.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("lock", new[] { "lock" }, "Lock File", "lock.fill", FileTypeCategory.Config, FileContentMode.Text),
        new("plaintext", new[] { "txt", "text", "log" }, "Plain Text", "doc.text.fill", FileTypeCategory.Document, FileContentMode.Text),
        new("readme", new[] { "readme" }, "Readme", "doc.text.fill", FileTypeCategory.Document, FileContentMode.Text),
        new("license", new[] { "license", "licence" }, "License", "doc.text.fill", FileTypeCategory.Document, FileContentMode.Text),
        new("word", new[] { "docx", "doc" }, "Word Document", "doc.fill", FileTypeCategory.Document, FileContentMode.Structured),
        new("excel", new[] { "xlsx", "xls", "xlsm" }, "Excel Spreadsheet", "tablecells.fill", FileTypeCategory.Document, FileContentMode.Structured),
        new("powerpoint", new[] { "pptx", "ppt" }, "PowerPoint Presentation", "rectangle.on.rectangle.angled", FileTypeCategory.Document, FileContentMode.Structured),
        new("pdf", new[] { "pdf" }, "PDF Document", "doc.fill", FileTypeCategory.Document, FileContentMode.Binary),
        new("rtf", new[] { "rtf", "rtfd" }, "Rich Text", "doc.richtext.fill", FileTypeCategory.Document, FileContentMode.Binary),
        new("pages", new[] { "pages" }, "Pages Document", "doc.fill", FileTypeCategory.Document, FileContentMode.Binary),
        new("numbers", new[] { "numbers" }, "Numbers Spreadsheet", "tablecells.fill", FileTypeCategory.Document, FileContentMode.Binary),
        new("keynote", new[] { "key" }, "Keynote Presentation", "rectangle.on.rectangle.angled", FileTypeCategory.Document, FileContentMode.Binary),
        new("png", new[] { "png" }, "PNG Image", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("jpeg", new[] { "jpg", "jpeg" }, "JPEG Image", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("gif", new[] { "gif" }, "GIF Image", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("webp", new[] { "webp" }, "WebP Image", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("ico", new[] { "ico", "icns" }, "Icon", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("tiff", new[] { "tiff", "tif" }, "TIFF Image", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("bmp", new[] { "bmp" }, "BMP Image", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("psd", new[] { "psd" }, "Photoshop Document", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("ai", new[] { "ai" }, "Illustrator Document", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("sketch", new[] { "sketch" }, "Sketch Document", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("figma", new[] { "fig" }, "Figma Document", "photo.fill", FileTypeCategory.Image, FileContentMode.Binary),
        new("mp3", new[] { "mp3" }, "MP3 Audio", "waveform", FileTypeCategory.Media, FileContentMode.Binary),
        new("wav", new[] { "wav" }, "WAV Audio", "waveform", FileTypeCategory.Media, FileContentMode.Binary),
        new("aac", new[] { "aac", "m4a" }, "AAC Audio", "waveform", FileTypeCategory.Media, FileContentMode.Binary),
        new("mp4", new[] { "mp4", "m4v" }, "MP4 Video", "film.fill", FileTypeCategory.Media, FileContentMode.Binary),
        new("mov", new[] { "mov" }, "QuickTime Video", "film.fill", FileTypeCategory.Media, FileContentMode.Binary),
        new("avi", new[] { "avi" }, "AVI Video", "film.fill", FileTypeCategory.Media, FileContentMode.Binary),
        new("webm", new[] { "webm" }, "WebM Video", "film.fill", FileTypeCategory.Media, FileContentMode.Binary),
        new("zip", new[] { "zip" }, "ZIP Archive", "doc.zipper", FileTypeCategory.Archive, FileContentMode.Binary),
        new("tar", new[] { "tar", "tar.gz", "tgz", "tar.bz2" }, "TAR Archive", "doc.zipper", FileTypeCategory.Archive, FileContentMode.Binary),
        new("rar", new[] { "rar" }, "RAR Archive", "doc.zipper", FileTypeCategory.Archive, FileContentMode.Binary),
        new("7z", new[] { "7z" }, "7-Zip Archive", "doc.zipper", FileTypeCategory.Archive, FileContentMode.Binary),
        new("dmg", new[] { "dmg" }, "Disk Image", "opticaldiscdrive.fill", FileTypeCategory.Archive, FileContentMode.Binary),
        new("font", new[] { "ttf", "otf", "woff", "woff2", "eot" }, "Font", "textformat", FileTypeCategory.Other, FileContentMode.Binary),
        new("executable", new[] { "exe", "app", "dylib", "so", "dll" }, "Executable", "gearshape.2.fill", FileTypeCategory.Other, FileContentMode.Binary),
        new("sqlite", new[] { "sqlite", "sqlite3", "db" }, "SQLite Database", "cylinder.fill", FileTypeCategory.Data, FileContentMode.Binary)
    };
}
