/*
 * Coalesces rapid figure render requests. Request stamps each value with a rising version, keeps
 * only the newest as pending, cancels any render in progress and starts a background pump if none
 * is running. The pump waits until the interval since the last render start has passed, then takes
 * the pending value and renders it. It publishes the frame only if no newer request has arrived,
 * and reports a failure only if its version is still current. All shared fields are guarded by
 * _gate. Dispose bumps the version and cancels everything, so any later results are dropped.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Views;

/// <summary>Renders only the most recent request, waiting at least the given interval between render starts.</summary>
internal sealed class LatestFigureRenderer<T>(
    Func<T, CancellationToken, Task<MannequinFrame>> render,
    Func<long, T, MannequinFrame, Task> publish,
    Action<long, T, Exception> failed,
    TimeSpan interval) : IDisposable
{
    private readonly Func<T, CancellationToken, Task<MannequinFrame>> _render = render;
    private readonly Func<long, T, MannequinFrame, Task> _publish = publish;
    private readonly Action<long, T, Exception> _failed = failed;
    private readonly TimeSpan _interval = interval;
    private readonly object _gate = new();
    private readonly CancellationTokenSource _lifetime = new();
    private CancellationTokenSource? _active;
    /// <summary>
    /// Holds at most one request. A newer Request overwrites it, so intermediate values are never
    /// rendered.
    /// </summary>
    private (long Version, T Value)? _pending;
    private Task _worker = Task.CompletedTask;
    private bool _running;
    private bool _disposed;
    private long _version;
    /// <summary>
    /// A Stopwatch timestamp that stays 0 until the first render starts, so the first render has no
    /// throttle delay.
    /// </summary>
    private long _lastStart;

    internal long Request(T value)
    {
        long version;
        lock (_gate)
        {
            // After disposal no new version is issued, and IsCurrent reports false for whatever is
            // returned.
            if (_disposed) return _version;
            version = ++_version;
            _pending = (version, value);
            _active?.Cancel();
            // A running pump picks up the new pending value on its next loop, so no second worker
            // is started.
            if (_running) return version;
            _running = true;
            _worker = Task.Run(PumpAsync);
        }
        return version;
    }

    internal bool IsCurrent(long version)
    {
        lock (_gate) return !_disposed && version == _version;
    }

    internal async Task WhenIdleAsync()
    {
        // Loops because the pump may replace _worker with a fresh task when a request slipped in
        // as it finished. It returns only once no pump is running.
        for (;;)
        {
            Task worker;
            lock (_gate) worker = _worker;
            await worker.ConfigureAwait(false);
            lock (_gate) if (!_running) return;
        }
    }

    private async Task PumpAsync()
    {
        try
        {
            for (;;)
            {
                lock (_gate)
                    if (_disposed || _pending is null) return;
                if (_lastStart != 0)
                {
                    // For example, an interval of 100 ms with 30 ms elapsed since the last start
                    // gives a 70 ms wait. Cancelling the lifetime token ends the wait and the
                    // whole loop.
                    var delay = _interval - Stopwatch.GetElapsedTime(_lastStart);
                    if (delay > TimeSpan.Zero) await Task.Delay(delay, _lifetime.Token).ConfigureAwait(false);
                }
                (long Version, T Value) request;
                CancellationTokenSource active;
                lock (_gate)
                {
                    // Rechecked after the delay, because Dispose may have cleared the pending
                    // request in the meantime.
                    if (_disposed || _pending is null) return;
                    request = _pending.Value;
                    _pending = null;
                    // Linked to the lifetime token, so either a newer Request or Dispose cancels
                    // this render.
                    active = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
                    _active = active;
                    _lastStart = Stopwatch.GetTimestamp();
                }
                try
                {
                    // The frame is disposed once publishing completes, so publish must not hold on
                    // to it afterwards.
                    using var pixels = await _render(request.Value, active.Token).ConfigureAwait(false);
                    // Both checks are needed. The token shows this render was superseded, and
                    // IsCurrent also catches a newer version or disposal.
                    if (!active.IsCancellationRequested && IsCurrent(request.Version))
                        await _publish(request.Version, request.Value, pixels).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (active.IsCancellationRequested) { }
                catch (Exception ex)
                {
                    if (IsCurrent(request.Version)) _failed(request.Version, request.Value, ex);
                }
                finally
                {
                    // Cleared under the lock before disposal, so Request and Dispose never cancel
                    // an already disposed source.
                    lock (_gate) if (ReferenceEquals(_active, active)) _active = null;
                    active.Dispose();
                }
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        finally
        {
            lock (_gate)
            {
                // Restarts the pump if a request arrived after the loop's last check. That Request
                // saw _running as true and did not start a worker itself.
                _running = false;
                if (!_disposed && _pending is not null)
                {
                    _running = true;
                    _worker = Task.Run(PumpAsync);
                }
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            // Bumping the version makes any in-flight request non-current, so a render finishing
            // after disposal is neither published nor reported as failed.
            _version++;
            _pending = null;
            _active?.Cancel();
            // Cancelling the lifetime also cancels every linked render token and any pending
            // throttle delay.
            _lifetime.Cancel();
        }
    }
}
