/*
 * Checks that LogManager and Services.Logger append to one app.log under AppPaths.LocalDirectory,
 * tagged with level and origin and carrying the exception's type and message. It also checks that
 * CrashDiagnostics.Record writes a report into a crashes folder beside it.
 */
using AIVideoStudio.App;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Infrastructure;

public class LoggingTests
{
    [Fact]
    public void EntriesGoToTheLogOnThisMachineWithLevelAndOrigin()
    {
        // A fresh marker lets each assertion match only this run's lines, though the log file is
        // shared and keeps earlier entries.
        var marker = Guid.NewGuid().ToString("N");
        LogManager.LogException(new InvalidOperationException("boom " + marker), "保存失败 " + marker, "HistoryPage");
        Services.Logger.Write("普通 " + marker);

        Assert.Equal(Path.Combine(AppPaths.LocalDirectory, "logs", "app.log"), Services.Logger.FilePath);
        var text = File.ReadAllText(Services.Logger.FilePath);
        Assert.Contains($"[ERROR] [HistoryPage] 保存失败 {marker}", text);
        Assert.Contains("InvalidOperationException: boom " + marker, text);
        Assert.Contains("普通 " + marker, text);
    }

    [Fact]
    public void CrashRecordWritesAReportBesideTheLogAndTellsTheLog()
    {
        string? line = null;
        // The callback captures the line meant for the log, so the test can check that the line
        // names the report's path.
        var path = CrashDiagnostics.Record("测试", new InvalidOperationException("crash"), text => line = text, terminated: true, handled: false);

        Assert.Equal(Path.Combine(AppPaths.LocalDirectory, "crashes"), Path.GetDirectoryName(path));
        Assert.Contains("crash", File.ReadAllText(path!));
        Assert.Contains(path!, line);
    }
}
