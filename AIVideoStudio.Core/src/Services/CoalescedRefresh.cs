namespace AIVideoStudio.Core.Services;

/// <summary>
/// Folds a burst of refresh requests into one run: a run starts <paramref name="delay"/> after the
/// first request and after the previous run, and every request made before it starts waits for it.
/// </summary>
public sealed class CoalescedRefresh(TimeSpan delay)
{
    private readonly object _gate = new();
    private Func<Task>? _latest;
    private Task? _next;
    private Task _last = Task.CompletedTask;

    public Task RequestAsync(Func<Task> refresh, CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            _latest = refresh;
            if (_next is null) _last = _next = RunAsync(_last, cancellationToken);
            return _next.WaitAsync(cancellationToken);
        }
    }

    private async Task RunAsync(Task previous, CancellationToken cancellationToken)
    {
        await Task.Delay(delay, cancellationToken);
        // The previous run's failure was its own requesters' to see.
        await previous.ContinueWith(_ => { }, TaskScheduler.Default);
        Func<Task> refresh;
        lock (_gate)
        {
            refresh = _latest!;
            _next = null;
        }
        await refresh();
    }
}
