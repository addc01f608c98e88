/*
 * Builds a diagnostic zip: the save picker runs on the caller's thread, then a thread-pool thread
 * writes the job folder tree, app log, crash files and a report.txt summary, skipping absent
 * sources.
 */
using System.IO.Compression;
using System.Diagnostics;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.Core.Services;

/// <summary>Packs a job's local files, the app log and the crash reports into a zip that the user saves and sends to support.</summary>
public static class BugReportService
{
    /// <summary>Asks where to save the package; false when the user cancels.</summary>
    public static async Task<bool> ExportAsync(string jobId, string dataRoot)
    {
        var picker = new FileSavePicker { SuggestedFileName = $"诊断包-{jobId}-{DateTime.Now:yyyyMMdd-HHmmss}" };
        picker.FileTypeChoices.Add("诊断包", [".zip"]);
        // The picker needs an owner window handle; the current process's main window is used.
        InitializeWithWindow.Initialize(picker, Process.GetCurrentProcess().MainWindowHandle);
        var file = await picker.PickSaveFileAsync();
        if (file is null) return false;
        // Awaiting the background write passes any exception from Write back to the caller.
        await Task.Run(() => Write(file.Path, jobId, dataRoot));
        return true;
    }

    private static void Write(string zipPath, string jobId, string dataRoot)
    {
        using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
        var jobFolder = Path.Combine(dataRoot, "jobs", jobId);
        // Entry names keep the folder structure with forward slashes, so sub\a.png becomes
        // job/sub/a.png.
        if (Directory.Exists(jobFolder))
            foreach (var file in Directory.EnumerateFiles(jobFolder, "*", SearchOption.AllDirectories))
                zip.CreateEntryFromFile(file, "job/" + Path.GetRelativePath(jobFolder, file).Replace('\\', '/'));
        if (File.Exists(LogManager.Log.FilePath)) zip.CreateEntryFromFile(LogManager.Log.FilePath, "logs/app.log");
        var crashes = Path.Combine(AppPaths.LocalDirectory, "crashes");
        if (Directory.Exists(crashes))
            foreach (var file in Directory.EnumerateFiles(crashes))
                zip.CreateEntryFromFile(file, "crashes/" + Path.GetFileName(file));
        var entry = zip.CreateEntry("report.txt");
        // Declared after the archive, the writer is disposed first, so report.txt is flushed
        // before the zip closes.
        using var writer = new StreamWriter(entry.Open());
        writer.WriteLine($"任务：{jobId}\n版本：{UpdateService.CurrentVersion}\n数据目录：{dataRoot}\n{CrashDiagnostics.Memory()}");
    }
}
