using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage
{
#if false // second copies: the page builds these steps inline in BuildTaskActions (.TaskActions.cs), RenderDetail (.DetailPane.cs), RenderInlinePanel and OnHistoryRowSizeChanged (.ResultPanel.cs; the 8-column row no template builds); its filter runs through OnFilterChanged/ScheduleFilter, RenderList (HistoryPage.cs) and HistoryFilters.Matches
    private static bool IsStatusColumn(TextBlock child) => Grid.GetColumn(child) == 3;

    private static bool IsResultsScroller(ScrollViewer child) => child.Tag as string == "results";

    private static object MaterialSignature(JobMaterialGroup group)
        => new { group.Label, Paths = group.Tiles.Select(tile => tile.Path) };

    private static object AssetSignature(CloudJobAsset asset)
        => new { asset.Id, asset.FileName, asset.Status, asset.Error };

    private static string ActionText(HistoryAction action) => action.Text;

    private static bool IsInputAsset(CloudJobAsset a) => !HistoryEntry.IsOutput(a);

    private static bool IsImageOutput(HistoryEntry entry, CloudJobAsset a) => entry.IsImage && HistoryEntry.IsOutput(a);

    private static bool IsExistingImage(string item) => File.Exists(item) && ImageViewer.IsImagePath(item);

    private static bool HasUpstreamTask(ClientShootShot shot)
        => !string.IsNullOrWhiteSpace(shot.TaskId) && !shot.TaskId.StartsWith("relay_accept_", StringComparison.OrdinalIgnoreCase);

    private static bool HasCloudJob(LiveVideoItem i) => !string.IsNullOrWhiteSpace(i.CloudJobId);

    private static bool HasLocalOutput(LiveVideoItem i) => !string.IsNullOrWhiteSpace(i.OutputPath) && File.Exists(i.OutputPath);

    private static bool HasLocalStill(LiveVideoItem i) => !string.IsNullOrWhiteSpace(i.StillPath) && File.Exists(i.StillPath);

    private static bool SamePath(string item, string path) => string.Equals(item, path, StringComparison.OrdinalIgnoreCase);

    private void onFilterChanged(object? _, SelectionChangedEventArgs __)
    {
        var search = SearchBox.Text.Trim();
        var selectedKey = SelectedKey;
        // The current selection is kept only while its entry still exists in the full list, even
        // if the new filter hides it. Otherwise the first filtered entry is selected, or an empty
        // key when nothing matches.
        var hasSelection = !string.IsNullOrWhiteSpace(selectedKey) && _allEntries.Any(entry => entry.Key == selectedKey);
        // The date filter keeps the last 30 days at index 1 and the last 7 days at any later
        // index. The kind filter treats index 1 as images and any other nonzero index as
        // non-images.
        _filteredEntries = _allEntries.Where(j =>
            (search.Length == 0 || j.Title.Contains(search, StringComparison.OrdinalIgnoreCase) || j.Id.Contains(search, StringComparison.OrdinalIgnoreCase))
            && (DateFilter.SelectedIndex == 0 || j.Created >= DateTimeOffset.Now.AddDays(DateFilter.SelectedIndex == 1 ? -30 : -7))
            && (KindFilter.SelectedIndex == 0 || j.IsImage == (KindFilter.SelectedIndex == 1))
            && (StateFilter.SelectedIndex == 0
                || (StateFilter.SelectedIndex == 1 && j.Status is "生成中" or "上传素材" or "云端排队" or "running" or "pending")
                || (StateFilter.SelectedIndex == 2 && j.Status == "已完成")
                || (StateFilter.SelectedIndex == 3 && j.Status is "失败" or "已取消" or "failed" or "canceled")
                || (StateFilter.SelectedIndex == 4 && j.Local?.Status == JobStatus.Queued))).ToList();
        SelectedKey = hasSelection ? selectedKey : _filteredEntries.FirstOrDefault()?.Key ?? "";
        // Clearing the fingerprints makes RenderList redraw the list, detail and gallery instead
        // of reusing the previous render.
        _fingerprint = "";
        _detailFingerprint = "";
        _galleryFingerprint = "";
        RenderList();
    }

#endif

    /// <summary>A history row's right-tap menu: the actions of the entry the row shows (hooked per row in InitializeComponent).</summary>
    private void ShowTaskContextMenu(FrameworkElement panel, RightTappedRoutedEventArgs args)
    {
        var menu = new MenuFlyout();
        // The menu items are built from panel.DataContext when the menu opens, so they reflect the
        // entry currently bound to the panel.
        void Rebuild(object? _, object? __)
        {
            menu.Items.Clear();
            if (panel.DataContext is not HistoryEntry current)
            {
                return;
            }
            foreach (var action in BuildTaskActions(current))
            {
                var item = new MenuFlyoutItem { Text = action.Text };
                item.Click += (_, _) =>
                {
                    // The menu is hidden first and the action is queued at low priority, so it
                    // runs after the flyout has closed.
                    menu.Hide();
                    DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => action.Run());
                };
                menu.Items.Add(item);
            }
        }
        Rebuild(null, null);
        menu.ShowAt(panel, args.GetPosition(panel));
    }

#if false // second copies: the page builds these steps inline in BuildTaskActions (.TaskActions.cs), RenderDetail (.DetailPane.cs) and RenderInlinePanel (.ResultPanel.cs)
    private bool IsUnsavedRemoteOutput(HistoryEntry entry, CloudJobAsset a)
        => HistoryEntry.IsOutput(a) && a.Status == "ready"
            && !HistoryResultFiles.MatchesLocal(entry.Local?.Record, a)
            && (!_saved.TryGetValue(FileKey(entry.Id, a.Id), out var saved) || !File.Exists(saved));

    private void OpenResultOnKey(List<string> paths, int resultIndex, HistoryEntry entry, KeyRoutedEventArgs args)
    {
        // Enter and Space open the result the way a click does. Marking the event handled keeps
        // other handlers from acting on the key.
        if (args.Key is VirtualKey.Enter or VirtualKey.Space)
        {
            args.Handled = true;
            OpenLocalResult(paths, resultIndex, entry.IsVideo);
        }
    }

    private async void SaveResult(HistoryEntry entry, CloudJobAsset asset) => await SaveAsset(entry, asset, false);

    private void OpenTaskFolder(string output) => RevealFile(output);

    private async void RequestCloudArchive(HistoryEntry entry, CloudManagedJob remote)
    {
        try
        {
            await _cloud.RequestArchiveAsync(_root, _token, remote.SubaccountId, remote.JobId, _life?.Token ?? default);
            // The cached detail read is dropped so that EnsureDetailAsync fetches the job again
            // after the archive request.
            _detailRead.Remove(entry.Id);
            await EnsureDetailAsync(entry);
        }
        catch (Exception ex)
        {
            ViewModel.StatusBar = $"查询结果失败，可重试：{ex.Message}";
        }
    }

    private void CancelTask(JobItemViewModel job) => ViewModel.Cancel(job);

    private async void ResumeClientBoardArchive(JobItemViewModel job)
    {
        try
        {
            await ClientBoardArchiveRecovery.ResumeAsync(job.Record, _life?.Token ?? default);
        }
        catch (Exception ex)
        {
            job.Record.Status = JobStatus.Failed;
            job.Record.ErrorMessage = ex.Message;
            job.Record.StatusDetail = "搭配图补归档失败";
        }
        finally
        {
            ViewModel.RefreshClientBoardJob(job.Record);
            _fingerprint = "";
            RenderList();
        }
    }

    private void RestoreMaterialToPhoto(JobItemViewModel job)
    {
        try
        {
            ViewModel.Composer.RestorePhotoForRerun(job.Record);
            ViewModel.RequestNavigation("shoot-photo");
        }
        catch (Exception ex)
        {
            ViewModel.StatusBar = $"历史素材未能带回：{ex.Message}";
        }
    }

    /// <summary>
    /// Asks for confirmation up to twice and re-checks the page owner after every await, so a
    /// result that arrives after the page has switched owner starts no further charges.
    /// </summary>
    private async void GenerateMissingImages(JobItemViewModel job)
    {
        var owner = _owner;
        var message = $"会先核对原任务：已作废或未生成的缺失图才补生成，已有的 {job.ImageShotsDone} 张不会重复扣费；生成按当前价格计费。";
        if (!await ConfirmHistoryAsync("生成缺失图片", message, "开始核对并生成") || OwnerNow() != owner)
        {
            return;
        }
        // A true result or a changed owner ends the flow. Otherwise the second confirmation
        // appears only while shots are still missing.
        if (await ViewModel.GenerateMissingImagesAsync(job, false) || OwnerNow() != owner)
        {
            return;
        }
        if (job.MissingShotCount == 0)
        {
            return;
        }
        var retry = $"还有 {job.MissingShotCount} 张的原任务可能已经扣过费或仍在上游，继续生成会对这些张再次计费；已取回的图片不会重复生成。";
        if (!await ConfirmHistoryAsync("仍要生成缺失图片", retry, "仍要生成") || OwnerNow() != owner)
        {
            return;
        }
        // The true argument runs generation again for shots whose earlier upstream task may
        // already have been charged, so it is reached only after the second confirmation.
        await ViewModel.GenerateMissingImagesAsync(job, true);
    }

    private async void DeleteTask(JobItemViewModel job) => await DeleteHistoryAsync([job]);

    private void ResumeLiveFromCloud(JobItemViewModel job) => ViewModel.ResumeLiveVideoFromCloud(job);
#endif
}
