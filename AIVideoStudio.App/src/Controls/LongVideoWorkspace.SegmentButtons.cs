/*
 * Click handlers for the long-video workspace's segment tools: picking reference images, merging
 * the current segment with its neighbour, splitting it at the current time, and deleting a segment
 * after a confirmation dialog. Each edit goes through a Project method that reports failure
 * through an error string, which then replaces the footer status text. After a successful edit,
 * the handlers redraw the timeline and the related panels.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : Microsoft.UI.Xaml.Controls.UserControl
{
    private async void PickImage_Click(object sender, RoutedEventArgs e)
    {
        var picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, false);
        // If nothing usable was picked, the earlier selection in paths is kept. The status shows
        // any problems, or a plain "no image selected" message.
        if (picked.Paths.Count == 0)
        {
            imageStatus.Text = picked.Problems.Count > 0 ? "没有选上：" + string.Join("；", picked.Problems) : "没有选择图片。";
            return;
        }
        // A successful pick replaces the whole previous selection.
        paths = picked.Paths.ToList();
        imageStatus.Text = $"{paths.Count} 张参考图：" + string.Join("、", paths.Select(Path.GetFileName));
        // On a partial success, the problems for the rejected files appear on a new line below the
        // accepted file names.
        if (picked.Problems.Count > 0)
            imageStatus.Text += Environment.NewLine + string.Join("；", picked.Problems);
    }

    private void MergePrevious_Click(object sender, RoutedEventArgs e)
    {
        // This passes index - 1 where MergeNext passes index. On the first segment that value is
        // -1, and any rejection comes back through error.
        if (Project.MergeAdjacentSegments(index - 1, out var error))
        {
            FooterStatusText.Text = "已合并相邻分段；素材已去重，生成本段时会重新分析并编译提示词。";
            RenderTimeline();
            UpdateSegmentContext();
        }
        else FooterStatusText.Text = error;
    }

    private void MergeNext_Click(object sender, RoutedEventArgs e)
    {
        if (Project.MergeAdjacentSegments(index, out var error))
        {
            FooterStatusText.Text = "已合并相邻分段；素材已去重，生成本段时会重新分析并编译提示词。";
            RenderTimeline();
            UpdateSegmentContext();
        }
        else FooterStatusText.Text = error;
    }

    private void SplitHere_Click(object sender, RoutedEventArgs e)
    {
        // A split adds a segment, so the buttons and preview controls are refreshed as well as the
        // timeline.
        if (Project.SplitSegment(index, time, out var error))
        {
            FooterStatusText.Text = "已拆成两段；两段沿用原来的 look 和全部供给图，生成时各自重新分析。";
            RenderTimeline(); UpdateSegmentContext(); UpdateActionButtons(); UpdatePreviewControls();
        }
        else FooterStatusText.Text = error;
    }

    private async void DeleteSegment_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            Title = "删除分段",
            Content = new TextBlock
            {
                Text = $"第 {splitTarget.Index:000} 段（{splitTarget.Look}，{(splitTarget.End - splitTarget.Start):0.#} 秒）" +
                       "会从计划里移除，之后不会再生成，成片里也没有这段时间。",
                TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap
            },
            PrimaryButtonText = "删除", CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark
        };
        // Closing or cancelling the dialog aborts the delete.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        // The position is looked up from splitTarget by reference, not taken from index. If the
        // segment is no longer in the list, IndexOf returns -1.
        var segmentIndex = Project.Segments.IndexOf(splitTarget);
        if (Project.DeleteSegment(segmentIndex, out var error))
        {
            FooterStatusText.Text = "已删除这一段；成片里不会出现这段时间。";
            // The cleared context segment keeps the refreshes below from pointing at the removed
            // segment.
            _contextSegment = null;
            RenderTimeline(); UpdateSegmentContext(); UpdateActionButtons(); UpdatePreviewControls();
        }
        else FooterStatusText.Text = error;
    }
}
