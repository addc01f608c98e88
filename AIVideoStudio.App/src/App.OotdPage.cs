using Microsoft.UI.Dispatching;

namespace AIVideoStudio.App;

public partial class App
{
    /// <summary>The main window's UI queue, for work that finishes on a pool thread.</summary>
    public static DispatcherQueue MainWindowDispatcher => Window?.DispatcherQueue ?? DispatcherQueue.GetForCurrentThread();
}
