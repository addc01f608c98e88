using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>选参考视频:只取选中的第一个文件并检查,在状态栏列出结果.</summary>
    private async Task PickSingleReferenceVideoAsync()
    {
        PickedFiles picked;
        try
        {
            picked = await FilePickerHelpers.PickVideoCheckedAsync(WindowHandle);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            App.ViewModel.StatusBar = ex.Message;
            return;
        }

        var problem = DescribeProblems(picked.Problems, string.Empty);
        // No usable file: keep the current video and report why, or that nothing was chosen.
        if (picked.Paths.Count == 0)
        {
            App.ViewModel.StatusBar = problem.Length > 0
                ? "参考视频没有换 —。" + problem
                : "没有选中任何视频。";
            return;
        }

        // Only the first picked file is used; extra selections are ignored.
        var path = picked.Paths[0];
        // Stop without touching the status bar when the path could not be set.
        if (!await SetVideoPathAndCheckAsync(path)) return;

        var info = ViewModel.Video.Info;
        if (info is not null)
        {
            App.ViewModel.StatusBar = (ViewModel.Video.IsValid
                ? $"已选择参考视频：{info.FileName}（{info.DurationDisplay}，{info.SizeDisplay}。"
                : "参考视频不符合要求，请看卡片内的提示。")
                + AppendProblem(problem);
        }
        else
        {
            App.ViewModel.StatusBar = AppendProblem(problem).Trim();
        }
    }

#if false // second copy: the clothing tiles' ✕ (Connect 206) removes a slot through OnRemovePhotoClothingTile (.WorkspaceLayout.cs)
    private void OnRemoveExtraImage(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not ExtraImageSlot slot) return;
        // The snapshot is taken before removal so undo restores the set including this slot.
        RememberImageSet();
        ViewModel.RemoveImageSlot(slot);
        App.ViewModel.StatusBar = "已移除一格。" + ViewModel.ImageCountText;
    }
#endif

    private void OnMoveExtraImageUp(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is ExtraImageSlot slot)
        {
            ViewModel.MoveImageSlot(slot, -1);
        }
    }

    private void OnMoveExtraImageDown(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is ExtraImageSlot slot)
        {
            ViewModel.MoveImageSlot(slot, 1);
        }
    }

    internal void RememberRemovedImage(string path)
    {
        _lastImageSnapshot = ViewModel.CurrentImagePathsSnapshot();
    }

    internal void RememberImageSet()
    {
        _lastImageSnapshot = ViewModel.CurrentImagePathsSnapshot();
    }

    private void OnUndoRemove(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        var snapshot = _lastImageSnapshot;
        // An empty snapshot counts as nothing to undo, so undo never clears every image.
        if (snapshot is null || snapshot.Count == 0) return;
        ViewModel.ReplaceImagePaths(snapshot);
        // Undo is single-level: the snapshot is consumed, so a second Ctrl+Z does nothing.
        _lastImageSnapshot = null;
        App.ViewModel.StatusBar = "已撤销：模特图放回去了。";
        args.Handled = true;
    }

    private static string DescribeProblems(IReadOnlyList<string> pickerProblems, string screeningText)
    {
        var parts = new List<string>();
        if (pickerProblems.Count > 0)
        {
            parts.Add("这些没能读进来 —— " + string.Join("；", pickerProblems));
        }

        if (!string.IsNullOrWhiteSpace(screeningText))
        {
            parts.Add(screeningText);
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Adds a leading space only when there is text, e.g. "x" becomes " x" and blank stays empty.
    /// </summary>
    private static string AppendProblem(string problem) =>
        string.IsNullOrWhiteSpace(problem) ? string.Empty : " " + problem;

    /// <summary>图片超过上限时提示一次,提示框打开期间不再重复弹出.</summary>
    private async void OnImageLimitExceeded(int dropped)
    {
        // The picker or view model can raise this off the UI thread; showing a dialog needs the UI
        // thread, so the call is re-posted to the dispatcher and the same checks run there.
        if (!DispatcherQueue.HasThreadAccess)
        {
            DispatcherQueue.TryEnqueue(() => OnImageLimitExceeded(dropped));
            return;
        }
        // Only one warning at a time: while a dialog is open, further overflows are dropped.
        // Without a XamlRoot there is nowhere to show the dialog.
        if (_imageLimitNoticeOpen || XamlRoot is null) return;
        _imageLimitNoticeOpen = true;
        try
        {
            await AppDialogs.ShowWarningAsync(
                $"图片最多 {ComposerViewModel.InputImageLimit} 张",
                $"本次有 {dropped} 张没有加入。请先移除不需要的图片，再继续添加。",
                null,
                null);
        }
        catch
        {
            // 对话框弹不出来也不影响主流程
        }
        finally
        {
            // Reset in finally so a failed or dismissed dialog never blocks later warnings.
            _imageLimitNoticeOpen = false;
        }
    }
}
