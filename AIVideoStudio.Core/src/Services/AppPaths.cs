using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The app's folders. <see cref="LocalDirectory"/> stays on this machine (logs, the data-location record);
/// <see cref="RootDirectory"/> holds the user's data and can be moved to another folder at the next start.
/// AIVIDEO_DATA_ROOT points both at an isolated folder.
/// </summary>
public static class AppPaths
{
    private static string? _root;

    public static string LocalDirectory =>
        Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT") is { Length: > 0 } isolated
            ? Path.GetFullPath(isolated)
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AIVideoStudio");

    public static string RootDirectory => _root ??= DataLocation.Read().Root ?? LocalDirectory;

    /// <summary>Why the data-folder move scheduled for this start did not happen; null when it did or none was due.</summary>
    public static string? DataLocationError { get; private set; }

    public static string JobsDirectory => Path.Combine(RootDirectory, "jobs");
    public static string DownloadsDirectory => Path.Combine(RootDirectory, "downloads");
    public static string GarmentDownloads => Path.Combine(RootDirectory, "downloads", "garments");
    public static string StyleLibraryRoot => Path.Combine(RootDirectory, "style-library");
    public static string DefaultOutputDirectory => Path.Combine(RootDirectory, "output");
    public static string TempDir => Path.Combine(RootDirectory, "temp");
    public static string ClientBoardTemp => Path.Combine(TempDir, "client-board");
    public static string PrepareBgmDirectory => Path.Combine(TempDir, "bgm");
    public static string WebView2Directory => Path.Combine(LocalDirectory, "webview2");

    public static string LongVideoAnalysesDirectory() =>
        Directory.CreateDirectory(Path.Combine(RootDirectory, "long-video-analysis")).FullName;

    /// <summary>
    /// Runs at start, before anything opens a data file: copies the data folder to the scheduled new
    /// folder and switches to it. On failure the old folder stays in use and the reason is kept in
    /// <see cref="DataLocationError"/>. The old folder is left as it was, as a backup.
    /// </summary>
    public static void ApplyPendingDataLocation()
    {
        _root = null;
        DataLocationError = null;
        var record = DataLocation.Read();
        if (record.PendingRoot is not { } target) return;
        var current = record.Root ?? LocalDirectory;
        try
        {
            if (Directory.Exists(target) && Directory.EnumerateFileSystemEntries(target).Any())
                throw new IOException("目标文件夹不是空的。");
            CopyDirectory(current, target);
            record = record with { Root = Path.GetFullPath(target), PendingRoot = null };
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            DataLocationError = $"无法迁移到 {target}：{error.Message} 继续使用 {current}。";
            record = record with { PendingRoot = null };
        }
        DataLocation.Write(record);
    }

    private static void CopyDirectory(string source, string target)
    {
        Directory.CreateDirectory(target);
        if (!Directory.Exists(source)) return;
        foreach (var file in Directory.EnumerateFiles(source))
        {
            if (Path.GetFileName(file) == DataLocation.FileName) continue;
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        }
        foreach (var directory in Directory.EnumerateDirectories(source))
            CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
    }

    /// <summary>The record of where the data folder is and where it moves at the next start.</summary>
    public static class DataLocation
    {
        internal const string FileName = "data-location.json";

        internal sealed record Record(string? Root, string? PendingRoot);

        private static string FilePath => Path.Combine(LocalDirectory, FileName);

        public static string? PendingRoot => Read().PendingRoot;

        /// <summary>Records a move of <paramref name="currentRoot"/> to the empty folder <paramref name="target"/>, done at the next start.</summary>
        public static void Schedule(string currentRoot, string target)
        {
            var full = Path.GetFullPath(target);
            var root = Path.GetFullPath(currentRoot);
            if (string.Equals(full.TrimEnd(Path.DirectorySeparatorChar), root.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("新位置就是当前数据目录。");
            if (full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("新位置不能在当前数据目录里面。");
            if (Directory.Exists(full) && Directory.EnumerateFileSystemEntries(full).Any())
                throw new InvalidOperationException("请选择空文件夹。");
            Write(Read() with { PendingRoot = full });
        }

        public static void Cancel() => Write(Read() with { PendingRoot = null });

        internal static Record Read() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Record>(File.ReadAllText(FilePath)) ?? new(null, null) : new(null, null);

        internal static void Write(Record record) =>
            SettingsStore.WriteAtomic(FilePath, stream => JsonSerializer.Serialize(stream, record));
    }
}
