/*
 * Centers a ContentDialog in its window after it opens. The Opened handler waits for the dialog to
 * get a XamlRoot and a measured size, then sets Translation to half the size difference on each
 * axis; failures are logged.
 */
using System.Numerics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// 让应用内 ContentDialog 显示在窗口正中间：打开后按窗口与对话框实测尺寸算出差值，
/// 用 Translation 平移到居中。
/// </summary>
internal static class ContentDialogCentering
{
    public static void CenterOnOpen(ContentDialog dialog)
    {
        dialog.Opened += async (_, _) =>
        {
            try
            {
                // Polls up to 12 times at 30 ms intervals, roughly 360 ms, and leaves the dialog
                // where it is if no size appears.
                for (var attempt = 0; attempt < 12; attempt++)
                {
                    await Task.Delay(30);
                    var root = dialog.XamlRoot;
                    if (root is null || dialog.ActualWidth <= 0 || dialog.ActualHeight <= 0)
                    {
                        continue;
                    }

                    // For a window 1000 wide and a dialog 600 wide, dx is 200; a dialog larger
                    // than the window is clamped to 0.
                    var dx = Math.Max(0, (root.Size.Width - dialog.ActualWidth) / 2);
                    var dy = Math.Max(0, (root.Size.Height - dialog.ActualHeight) / 2);
                    dialog.Translation = new Vector3((float)dx, (float)dy, 0);
                    return;
                }
            }
            catch (Exception error)
            {
                Logger.Write($"对话框居中失败：{error.Message}");
            }
        };
    }
}
