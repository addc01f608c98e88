/*
 * Shows batch progress on screen. StartBatchProgressTracking creates an 8-second DispatcherTimer
 * once, whose Tick calls RefreshBatchProgressAsync, and also asks for a refresh right away.
 * RenderBatchProgress paints the stored snapshot counts onto each card and the open style's
 * button. Counts apply only when the snapshots belong to the current session.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// Shows the batch progress that RefreshBatchProgressAsync polls: on each style card and on the
// open style's progress button.
public sealed partial class StyleLibraryPage : Page
{
    void StartBatchProgressTracking()
    {
        if (_batchProgressTimer is null)
        {
            _batchProgressTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(8) };
            _batchProgressTimer.Tick += (_, _) => _ = RefreshBatchProgressAsync();
        }
        _ = RefreshBatchProgressAsync();
    }

    /// <summary>
    /// Snapshots from another session count as zero; otherwise the Active counts of all the style's
    /// batches are summed.
    /// </summary>
    int ActiveBatchItems(string styleId) => _batchProgressSession != _session ? 0
        : GroupStyleBatchProgress.ForStyle(_batchProgressSnapshots, styleId).Sum(batch => GroupStyleBatchProgress.From(batch).Active);

    void RenderBatchProgress()
    {
        // Cards with no style, or with no active items, get an empty status.
        foreach (var card in _allCards)
            card.BatchStatus = card.Style is { } style && ActiveBatchItems(style.StyleId) is > 0 and var active
                ? $"{GlobalBatchProgressPrefix}{active} 项" : "";
        // The button exists only after CreateBatchProgressButton has run for the open style.
        if (_batchProgressButton is not null && _selected is { } selected)
        {
            var active = ActiveBatchItems(selected.StyleId);
            _batchProgressButton.Content = StyleToolContent(active > 0 ? $"批量进度 {active}" : "批量记录", Symbol.List);
        }
    }

    Button CreateBatchProgressButton(StyleLibraryStyle style)
    {
        // The field keeps the newest button, and the immediate RenderBatchProgress gives it the
        // current count.
        _batchProgressButton = StyleToolButton("批量记录", Symbol.List, () => _ = ShowRecipeBatchRecordsRecoverable(style));
        ToolTipService.SetToolTip(_batchProgressButton, "查看这个风格的批量生成记录；已提交任务在后台继续。");
        RenderBatchProgress();
        return _batchProgressButton;
    }
}
