namespace AIVideoStudio.Core.Services;

/// <summary>
/// The supplier import's background job, one at a time, and what it last reported. A failure is
/// kept in <see cref="Error"/> rather than thrown. Stopping ends the wait for the job at once;
/// the job's own steps stop at their next check of their lifetime.
/// </summary>
public sealed class SupplierImportActivity
{
    private CancellationTokenSource? _run;

    public string Status { get; set; } = "";
    public string? Error { get; private set; }
    public bool Running { get; private set; }

    public async Task Run(Func<Task> work)
    {
        if (Running) return;
        using var run = new CancellationTokenSource();
        _run = run;
        Running = true;
        Error = null;
        try { await work().WaitAsync(run.Token); }
        catch (OperationCanceledException) { Status = "任务已停止，已保存的进度会保留。"; }
        catch (Exception error)
        {
            Error = error.Message;
            Status = "任务失败：" + error.Message;
        }
        finally
        {
            _run = null;
            Running = false;
        }
    }

    public void Stop() => _run?.Cancel();

    public void CancelRun()
    {
        Stop();
        Status = "任务已取消，已保存的进度会保留。";
    }

    /// <summary>Drops a progress line still shown as the status once the job is gone.</summary>
    public void RemoveProgress(string shown)
    {
        if (!Running && Status == shown) Status = "任务已停止，已保存的进度会保留。";
    }
}
