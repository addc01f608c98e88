namespace AIVideoStudio.Core.Services;

/// <summary>
/// A blank-garment import that outlives the page showing it: its plan, the styles chosen, the run in
/// progress (one at a time) and how far it got. A session made from a scanned plan reports failures
/// as PrintFailed and stops as Stopped.
/// <see cref="Changed"/> is raised on the context the run was started from.
/// </summary>
public sealed class BlankImportSession : IDisposable
{
    private readonly bool _fromPlan;
    private CancellationTokenSource? _run;
    private SynchronizationContext? _context;

    public BlankImportSession(SupplierImportPlan plan)
    {
        Plan = plan;
        _fromPlan = true;
    }

    public event Action? Changed;

    public SupplierImportPlan? Plan { get; private set; }
    public BlankImportPhase Phase { get; private set; }
    /// <summary>The phase of the last run started, kept after it ends.</summary>
    public BlankImportPhase LastRunPhase { get; private set; }
    public bool Running => _run is not null;
    public BlankImportProgress Progress { get; private set; } = BlankImportProgress.None;
    public string Error { get; private set; } = "";
    public IReadOnlyList<SupplierImportStyle> SelectedStyles { get; private set; } = [];

    public void SetSelection(IEnumerable<SupplierImportStyle> styles)
    {
        SelectedStyles = styles.ToArray();
        Raise();
    }

    /// <summary>
    /// Runs <paramref name="work"/> in phase <paramref name="running"/>, then moves to
    /// <paramref name="done"/>; a failure or a stop sets its phase and is thrown on.
    /// </summary>
    public async Task StartAsync(BlankImportPhase running, BlankImportPhase done, Func<CancellationToken, Task> work)
    {
        if (Running) throw new InvalidOperationException("导入任务仍在运行，请稍后再试。");
        var run = new CancellationTokenSource();
        _run = run;
        _context = SynchronizationContext.Current;
        Phase = LastRunPhase = running;
        Error = "";
        Progress = BlankImportProgress.None;
        Raise();
        try
        {
            await work(run.Token);
            Phase = done;
        }
        catch (OperationCanceledException) when (run.IsCancellationRequested)
        {
            Phase = _fromPlan ? BlankImportPhase.Stopped : BlankImportPhase.Cancelled;
            throw;
        }
        catch (Exception error)
        {
            Phase = _fromPlan ? BlankImportPhase.PrintFailed : BlankImportPhase.Failed;
            Error = error.Message;
            throw;
        }
        finally
        {
            _run = null;
            run.Dispose();
            Raise();
        }
    }

    public void Update(BlankImportProgress progress)
    {
        Progress = progress;
        Raise();
    }

    public void Stop() => _run?.Cancel();

    public void Dispose()
    {
        Stop();
        Changed = null;
    }

    private void Raise()
    {
        if (Changed is not { } changed) return;
        if (_context is { } context && context != SynchronizationContext.Current) context.Post(_ => Changed?.Invoke(), null);
        else changed();
    }
}
