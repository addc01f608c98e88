/*
 * Handles the run-drafts button: it takes the currently filtered local entries that are not
 * external and that the view model says can be queued, starts each one in turn and reports how
 * many were accepted.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage
{
    async void OnRunDrafts(object sender, RoutedEventArgs e)
    {
        RunDraftsButton.IsEnabled = false;
        var queued = 0;
        try
        {
            var drafts = _filteredEntries?
                .Where(item => !item.IsExternal && item.Local is { } local && ViewModel.CanQueueDraft(local))
                .ToArray() ?? [];
            if (drafts.Length == 0)
            {
                ViewModel.StatusBar = "当前筛选没有未开始的本机任务";
                return;
            }
            foreach (var draft in drafts)
            {
                // StartPreparedJobAsync takes no job argument, so each draft is made the selected
                // job before it is started; background running is allowed only while background
                // mode is off.
                ViewModel.SelectedJob = draft.Local;
                if (await ViewModel.StartPreparedJobAsync(allowBackground: !ViewModel.BackgroundMode))
                    queued++;
            }
            ViewModel.StatusBar = queued == 0
                ? "没有外部任务可加入队列"
                : queued == drafts.Length
                    ? $"已加入 {queued} 个草稿"
                    : $"已加入 {queued} / {drafts.Length} 个草稿，其余需要先补齐资料";
        }
        finally
        {
            UpdateSelectedActions();
        }
    }
}
