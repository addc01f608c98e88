using Microsoft.UI.Dispatching;

namespace AIVideoStudio.Core.Services;

/// <summary>Content of a gallery card that is built only while the card is near the viewport and
/// released when it scrolls away, so long galleries hold few live panels.</summary>
public sealed class ViewportContent<T>(Func<T> create) where T : class
{
    public T? Value { get; private set; }

    /// <summary>Drops the built content; true when there was some to drop.</summary>
    public bool Release()
    {
        if (Value is null) return false;
        Value = null;
        return true;
    }

    /// <summary>Builds the content on a later, low-priority pass of the UI queue, so a fast scroll past
    /// the card builds nothing. False when the card has no visible height or is no longer wanted then.</summary>
    public async Task<bool> EnsureAsync(double visibleHeight, DispatcherQueue queue, Func<bool> wanted)
    {
        if (Value is not null) return true;
        if (visibleHeight <= 0) return false;
        var pass = new TaskCompletionSource();
        if (!queue.TryEnqueue(DispatcherQueuePriority.Low, pass.SetResult)) return false;
        await pass.Task;
        if (!wanted()) return false;
        Value ??= create();
        return true;
    }
}
