/*
 * Receives files dropped from Explorer onto a window by subclassing its HWND for WM_DROPFILES.
 * Attach is called with a valid handle. After that, OnMessage collects the dropped paths and the
 * drop point and raises FilesDropped, passing every other message to the default subclass
 * procedure. Diagnostic messages are appended to dragdrop.log in the app base directory, and write
 * failures are ignored.
 */
namespace AIVideoStudio.App.Platform;

using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// 窗口 HWND 的拖拽落点。
/// </summary>
/// <remarks>
/// 往窗口本身挂 WM_DROPFILES 子类，包住整窗。坐标按窗口客户区左上角相对传出，未除缩放，
/// 调用方自己除以缩放。
/// </remarks>
internal static class WindowDropTarget
{
    private const int WM_DROPFILES = 0x0233;
    private const uint AllFiles = 0xFFFFFFFF;
    /// <summary>
    /// Keeps the delegate handed to native code reachable, so the garbage collector cannot collect
    /// it while the subclass is installed.
    /// </summary>
    private static SubclassProc? _proc;
    private static readonly nuint SubclassId = new(0xA1D1);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate nint SubclassProc(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nint data);

    /// <summary>落下的文件全路径，以及鼠标松开处相对窗口客户区左上角的坐标（未除缩放）。</summary>
    public static event Action<IReadOnlyList<string>, int, int>? FilesDropped;

    [DllImport("shell32.dll", SetLastError = true)] private static extern void DragAcceptFiles(nint hwnd, bool accept);
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)] private static extern uint DragQueryFile(nint hDrop, uint fileIndex, StringBuilder? fileName, uint size);
    [DllImport("shell32.dll")] private static extern void DragFinish(nint hDrop);
    [DllImport("shell32.dll")] [return: MarshalAs(UnmanagedType.Bool)] private static extern bool DragQueryPoint(nint hDrop, out POINT point);
    [DllImport("comctl32.dll", SetLastError = true)] private static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nint data);
    [DllImport("comctl32.dll")] private static extern nint DefSubclassProc(nint hwnd, uint message, nint wParam, nint lParam);

    [StructLayout(LayoutKind.Sequential)] private struct POINT { public int X; public int Y; }

    public static void Attach(nint hwnd)
    {
        if (hwnd == nint.Zero)
        {
            Log("没有窗口句柄，拖拽没装上");
            return;
        }

        try
        {
            _proc = OnMessage;
            // DragAcceptFiles registers the window as a drop target; without it the window never
            // receives WM_DROPFILES.
            DragAcceptFiles(hwnd, true);
            var ok = SetWindowSubclass(hwnd, _proc, SubclassId, nint.Zero);
            Log($"已挂上 WM_DROPFILES（hwnd={hwnd}，SetWindowSubclass={ok}）");
        }
        catch (Exception ex)
        {
            Log("装拖拽失败：" + ex.Message);
        }
    }

    private static nint OnMessage(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nint data)
    {
        if (message != WM_DROPFILES)
        {
            return DefSubclassProc(hwnd, message, wParam, lParam);
        }

        try
        {
            // Passing index 0xFFFFFFFF with a null buffer asks DragQueryFile for the file count
            // rather than a name.
            var count = DragQueryFile(wParam, AllFiles, null, 0);
            var paths = new List<string>();
            var buffer = new StringBuilder(1024);
            for (uint index = 0; index < count; index++)
            {
                buffer.Clear();
                // A zero return means no name was copied, so that entry is skipped; names longer
                // than the 1024-character buffer come back truncated.
                if (DragQueryFile(wParam, index, buffer, (uint)buffer.Capacity) > 0)
                {
                    paths.Add(buffer.ToString());
                }
            }

            Log($"WM_DROPFILES：收到 {paths.Count} 个文件（订阅者={FilesDropped is not null}）");
            DragQueryPoint(wParam, out var point);
            // Subscribers run synchronously on the window's message thread inside this handler,
            // and any exception they throw is logged below.
            FilesDropped?.Invoke(paths, point.X, point.Y);
        }
        catch (Exception ex)
        {
            Log("处理 WM_DROPFILES 出错：" + ex.Message);
        }
        finally
        {
            // Releases the drop handle whether or not handling succeeded.
            DragFinish(wParam);
        }

        // Returning zero marks the message as handled, so it is not passed further along the
        // subclass chain.
        return nint.Zero;
    }

    private static void Log(string message)
    {
        try
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "dragdrop.log"), $"{DateTime.Now:HH:mm:ss.fff} [Win32] {message}{Environment.NewLine}");
        }
        catch (Exception)
        {
        }
    }
}
