/*
 * Checks that TaskDiagnostics.Export writes a zip holding the task snapshot as task.json, a copy
 * of the log and version.txt. Each given secret is replaced by *** in both the log and the task.
 */
using System.IO.Compression;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Jobs;

public class TaskDiagnosticsTests
{
    [Fact]
    public void TheDebugBundleHoldsTheTaskAndTheLogWithSecretsBlanked()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aivideo-diagnostics-tests", Guid.NewGuid().ToString("N"))).FullName;
        var log = Path.Combine(folder, "app.log");
        File.WriteAllText(log, "sign-in with token secret-token-123 ok");
        var job = new JobRecord { Id = "job/1", Title = "白T恤", Status = JobStatus.Failed, ErrorMessage = "token secret-token-123 rejected" };

        // The secret appears in both the log and the job's ErrorMessage, so one list has to cover
        // both entries.
        var bundle = TaskDiagnostics.Export(folder, job.Id, TaskDiagnostics.Snapshot(job), log, "1.5.2", ["secret-token-123", ""]);

        using var zip = ZipFile.OpenRead(bundle);
        // Each entry is read whole by name; an absent entry would throw on the null-forgiven
        // GetEntry result.
        string Read(string name) => new StreamReader(zip.GetEntry(name)!.Open()).ReadToEnd();
        Assert.Contains("白T恤", Read("task.json"));
        Assert.Equal("sign-in with token *** ok", Read("app.log"));
        Assert.DoesNotContain("secret-token-123", Read("task.json"));
        Assert.Equal("1.5.2", Read("version.txt"));
    }
}
