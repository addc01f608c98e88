using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Each job's own log (logs/tasks/&lt;id&gt;.log under the data folder), and the debug bundle a user
/// sends to an administrator: the job's state, the app log and the version, with secrets blanked.
/// </summary>
public static class TaskDiagnostics
{
    // Unescaped, so the bundle reads as written and secrets inside it are found to blank.
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private static readonly object Gate = new();

    /// <summary>Appends the job's current state to its log.</summary>
    public static void RecordState(string root, JobRecord job)
    {
        var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss} [{job.Status}] {job.StatusDetail}"
            + (string.IsNullOrWhiteSpace(job.ErrorMessage) ? "" : " · " + job.ErrorMessage) + Environment.NewLine;
        var path = LogPath(root, job.Id);
        lock (Gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.AppendAllText(path, line);
        }
    }

    /// <summary>The end of the job's log, at most <paramref name="maxChars"/> characters.</summary>
    public static string ReadLog(string root, JobRecord job, int maxChars)
    {
        var path = LogPath(root, job.Id);
        string text;
        lock (Gate) text = File.Exists(path) ? File.ReadAllText(path) : "";
        return text.Length <= maxChars ? text : text[^maxChars..];
    }

    public static string Snapshot(JobRecord job) => JsonSerializer.Serialize(job, Options);

    /// <summary>
    /// Writes the debug bundle zip into <paramref name="directory"/> and returns its path. Every
    /// non-empty string of <paramref name="secrets"/> is blanked in the snapshot and the log.
    /// </summary>
    public static string Export(string directory, string jobId, string snapshot, string logPath, string version, IEnumerable<string> secrets)
    {
        var hidden = secrets.Where(secret => !string.IsNullOrEmpty(secret)).ToArray();
        string Redact(string text) => hidden.Aggregate(text, (current, secret) => current.Replace(secret, "***"));
        var path = Path.Combine(directory, $"AIVideoStudio-debug-{JobStore.SanitizeFileName(jobId)}-{DateTimeOffset.Now:yyyyMMdd-HHmmss}.zip");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(Redact(text));
        }
        Add("task.json", snapshot);
        Add("version.txt", version);
        if (File.Exists(logPath))
        {
            using var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            Add("app.log", reader.ReadToEnd());
        }
        return path;
    }

    private static string LogPath(string root, string jobId) => Path.Combine(root, "logs", "tasks", JobStore.SanitizeFileName(jobId) + ".log");
}
