namespace AIVideoStudio.Core.Services;

/// <summary>
/// The previews of cloud job files downloaded for the history and subaccount views, under the
/// data folder; files unused for a week are removed in the background.
/// </summary>
public sealed class ManagementPreviewCache(string root, Action<string>? log = null)
{
    private static readonly TimeSpan KeepFor = TimeSpan.FromDays(7);
    private static readonly string[] Folders = ["history-preview", "history-covers"];

    public void ScheduleCleanup() => _ = Task.Run(Cleanup);

    private void Cleanup()
    {
        var cutoff = DateTime.UtcNow - KeepFor;
        foreach (var folder in Folders.Select(name => Path.Combine(root, name)).Where(Directory.Exists))
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                try
                {
                    if (File.GetLastAccessTimeUtc(file) < cutoff && File.GetLastWriteTimeUtc(file) < cutoff) File.Delete(file);
                }
                catch (Exception error) when (error is IOException or UnauthorizedAccessException)
                {
                    log?.Invoke($"预览缓存清理跳过 {file}：{error.Message}");
                }
            }
    }
}
