using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace AIVideoStudio.App.Platform;

/// <summary>Keeps the owner window disabled while a window of its own is up, as a modal dialog would.</summary>
public static class Win32Modal
{
    /// <summary>Disables the owner; the handle it returns is what <see cref="End"/> enables again (0 without an owner).</summary>
    public static Task<nint> BeginAsync(Window? owner, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var handle = owner is null ? 0 : WindowNative.GetWindowHandle(owner);
        if (handle != 0) EnableWindow(handle, false);
        return Task.FromResult(handle);
    }

    public static void End(Window? owner, nint handle)
    {
        if (handle == 0) return;
        EnableWindow(handle, true);
        owner?.Activate();
    }

    [DllImport("user32.dll")]
    private static extern bool EnableWindow(nint window, bool enable);
}
