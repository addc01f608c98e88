using System.Runtime.InteropServices;

namespace AIVideoStudio.App;

/// <summary>
/// The system message box, owned by the main window: it blocks until answered, for a question that
/// must be settled before the code goes on.
/// </summary>
public static partial class MessageBox
{
    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image) =>
        (MessageBoxResult)MessageBoxW(App.MainWindowHandle, text, caption, (uint)button | (uint)image);

    [LibraryImport("user32.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int MessageBoxW(IntPtr owner, string text, string caption, uint type);
}
