using Microsoft.UI.Dispatching;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// 把 WinUI 的 DispatcherQueue 适配成 IUiDispatcher 接口，
/// 供需要切回 UI 线程的地方使用，这里做一次薄包装。
/// </summary>
internal sealed class DispatcherQueueUiDispatcher : IUiDispatcher
{
    private readonly DispatcherQueue _queue;

    public DispatcherQueueUiDispatcher(DispatcherQueue queue)
    {
        _queue = queue;
    }

    /// <summary>
    /// True when called on the queue's own thread; callers can then run directly instead of
    /// posting.
    /// </summary>
    public bool HasThreadAccess => _queue.HasThreadAccess;

    /// <summary>
    /// TryEnqueue's false result is ignored, so the action is dropped if the queue is shutting
    /// down.
    /// </summary>
    public void Post(Action action) => _queue.TryEnqueue(() => action());
}
