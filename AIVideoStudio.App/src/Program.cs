using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace AIVideoStudio.App;

/// <summary>The entry point that the XAML compiler generates for a WinUI 3 app.</summary>
public static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        WinRT.ComWrappersSupport.InitializeComWrappers();
        Application.Start(_ =>
        {
            var context = new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread());
            SynchronizationContext.SetSynchronizationContext(context);
            new App();
        });
    }
}
