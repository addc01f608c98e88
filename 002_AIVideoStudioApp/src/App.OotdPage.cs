using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace AIVideoStudio.App;

public partial class App
{
    /// <summary>The main window's UI queue, for work that finishes on a pool thread.</summary>
    public static DispatcherQueue MainWindowDispatcher => Window?.DispatcherQueue ?? DispatcherQueue.GetForCurrentThread();

    /// <summary>Asks an OK/Cancel question over the main window and waits for the answer; true for OK.</summary>
    public static bool Confirm(XamlRoot root, string title, string message) =>
        MessageBox.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
}
