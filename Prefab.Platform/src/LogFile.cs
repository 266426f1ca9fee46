using System.Globalization;
using System.Text;
using Prefab.Core;
using Prefab.Core.Diagnostics;

namespace Prefab.Platform;

/// Keeps the few lines Prefab writes somewhere they can be found.
/// <remarks>
/// `PrefabLog` goes to whatever sink is installed; this adds a file beside it.
/// </remarks>
public sealed class LogFile
{
    /// One file, and bounded.
    public const long MaximumBytes = 2 * 1024 * 1024;

    private readonly string _path;
    private readonly Lock _gate = new();

    public LogFile(string? path = null) => _path = path ?? System.IO.Path.Combine(PrefabPaths.Root, "prefab.log");

    /// Where lines go. Stable across releases, so that "get the log" is an instruction that
    /// still works after an update.
    public string Path => _path;

    /// Routes `PrefabLog` here as well as to the sink already installed.
    public void Capture()
    {
        var existing = PrefabLog.Sink;
        PrefabLog.Sink = line =>
        {
            // The earlier sink runs first, so the line still reaches it even when writing the file
            // fails.
            existing(line);
            Write(line);
        };
    }

    /// Appends a timestamped line. Failure to write is silence, like everything else here: the
    /// log is not the thing that has gone wrong, so it must not be what reports it.
    public void Write(string line)
    {
        // The record is formatted outside the lock, so the lock covers only the file work.
        var record = string.Create(CultureInfo.InvariantCulture, $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff} {line}{Environment.NewLine}");
        lock (_gate)
        {
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_path)!);
                // Trimming happens before the append, so the file can briefly reach the limit plus
                // one record.
                Trim();
                File.AppendAllText(_path, record, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A log that cannot be written must not take the app down with it. The console
                // sink still saw the line.
            }
        }
    }

    // Once the file passes the limit, drops the older half and keeps the newer.
    private void Trim()
    {
        var current = new FileInfo(_path);
        if (!current.Exists || current.Length <= MaximumBytes)
        {
            return;
        }
        // Reads the whole file at once; the size limit keeps that to about 2 MB.
        var lines = File.ReadAllLines(_path);
        // Halving by line count, not bytes. A 10-line file keeps lines 5 to 9. The result may
        // still exceed the limit if the newer lines are the longer ones.
        File.WriteAllLines(_path, lines.Skip(lines.Length / 2), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
    }
}
