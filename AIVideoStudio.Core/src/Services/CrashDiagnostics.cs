using System.Diagnostics;

namespace AIVideoStudio.Core.Services;

/// <summary>Records crashes (a report file under crashes/ beside the log) and reports memory use for the log.</summary>
public static class CrashDiagnostics
{
    private static int _installed;

    /// <summary>Hooks unhandled and unobserved exceptions once per process.</summary>
    public static void Install(Action<string> log)
    {
        if (Interlocked.Exchange(ref _installed, 1) == 1) return;
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Record("AppDomain.UnhandledException", e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString()),
                log, terminated: e.IsTerminating, handled: false);
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Record("TaskScheduler.UnobservedTaskException", e.Exception, log, terminated: false, handled: true);
            e.SetObserved();
        };
    }

    /// <summary>Writes a crash report file and a log line; returns the report's path, or null when it could not be written.</summary>
    public static string? Record(string source, Exception error, Action<string>? log, bool terminated, bool handled)
    {
        var report = $"时间：{DateTime.Now:O}\n来源：{source}\n终止：{terminated}\n已处理：{handled}\n{Memory()}\n\n{error}\n";
        string? path = Path.Combine(AppPaths.LocalDirectory, "crashes", $"crash-{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt");
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, report);
        }
        catch (Exception writeError) when (writeError is IOException or UnauthorizedAccessException)
        {
            path = null;
        }
        log?.Invoke($"崩溃记录（{source}）：{error.GetType().Name}: {error.Message}" + (path is null ? "" : " → " + path));
        return path;
    }

    public static string Memory()
    {
        using var process = Process.GetCurrentProcess();
        return $"内存：工作集 {process.WorkingSet64 / 1048576} MB，托管堆 {GC.GetTotalMemory(false) / 1048576} MB";
    }
}
