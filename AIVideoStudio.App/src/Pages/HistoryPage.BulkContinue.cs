/*
 * Provides bulk actions for the history list's image jobs, a dialog that asks for a rerun count,
 * and lazy loading of list thumbnails. Each async handler stores `_owner` before its first await
 * and compares it with `OwnerNow()` after each await, so it stops when the owner changes
 * mid-operation. Continuing jobs takes two passes: a plain continuation first, then an optional
 * paid retry for jobs that still have missing shots. Thumbnail loads go one at a time through
 * `_coverGate`, and the cover path is looked up in the cache, then local files, then the video
 * poster cache, then cloud assets.
 */
using System.Collections.Concurrent;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using PickerHelpers = AIVideoStudio.App.Platform.FilePickerHelpers;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    /// <summary>
    /// Each continuable job ends up counted as queued or uncertain, or goes to the retry list. For
    /// example, with three jobs where the first pass returns true, false with 2 missing shots, and
    /// false with 0, the result is queued 1, retryAnyway holds one job, and uncertain is 1.
    /// </summary>
    private async void OnContinueAll(object sender, RoutedEventArgs e)
    {
        var owner = _owner;
        var continuable = SelectedLocalJobs().Where(ViewModel.CanContinueHistory).ToArray();
        if (continuable.Length == 0) return;
        // The total only feeds the confirmation text, and it is read before the recheck below.
        var missing = continuable.Sum(j => j.MissingShotCount);
        if (!await ConfirmHistoryAsync(
            $"继续 {continuable.Length} 个图片任务",
            $"预计补生成 {missing} 张缺失图片，按当前价格计费。"
            + "会先核对原任务：已作废/未生成的才补，已有图片不重复扣费；仍有已扣费未取回的会单独提示。",
            "继续生成")
            || OwnerNow() != owner) return;
        int queued = 0, uncertain = 0;
        var retryAnyway = new List<JobItemViewModel>();
        var firstPass = new List<(JobItemViewModel Job, Task<bool> Made)>();
        foreach (var job in continuable)
        {
            // Each job's state is checked again because the confirmation's await may have
            // changed it.
            if (!ViewModel.CanContinueHistory(job)) { uncertain++; continue; }
            // Every job is started before any is awaited, so the runner runs them side by side.
            firstPass.Add((job, ViewModel.GenerateMissingImagesAsync(job)));
        }
        // All first-pass tasks have finished after this line, so reading `made.Result` below does
        // not block.
        await Task.WhenAll(firstPass.Select(pass => pass.Made));
        if (OwnerNow() != owner) return;
        foreach (var (job, made) in firstPass)
        {
            // A job that failed but still reports missing shots is offered the paid retry; one
            // with nothing missing is counted as not added.
            if (made.Result) queued++;
            else if (job.MissingShotCount > 0) retryAnyway.Add(job);
            else uncertain++;
        }
        // The second prompt only appears if the owner has not changed while the first pass ran.
        if (retryAnyway.Count > 0 && OwnerNow() == owner)
        {
            var residual = retryAnyway.Sum(j => j.MissingShotCount);
            if (await ConfirmHistoryAsync(
                $"还有 {retryAnyway.Count} 个任务含已扣费图片",
                $"这 {retryAnyway.Count} 个任务里共 {residual} 张缺失图片仍挂在旧任务上"
                + "（可能已扣费或仍在上游），本次先只续查、不重复扣费。"
                + "强制重新生成会按当前价格再次计费，已有图片不受影响。",
                "再次付费生成") && OwnerNow() == owner)
            {
                var secondPass = new List<Task<bool>>();
                foreach (var job in retryAnyway)
                {
                    // The job is checked again because the second confirmation awaited and its
                    // state may have changed.
                    if (!ViewModel.CanContinueHistory(job)) { uncertain++; continue; }
                    secondPass.Add(ViewModel.GenerateMissingImagesAsync(job, retry: true));
                }
                // `Task.WhenAll` returns results in the order of `secondPass`, but only the
                // success counts are used here.
                foreach (var made in await Task.WhenAll(secondPass))
                    if (made) queued++;
                    else uncertain++;
                if (OwnerNow() != owner) return;
            }
            else if (OwnerNow() != owner) return;
        }
        // The status bar gets the final tally once both passes are done; `uncertain` covers both
        // skipped jobs and failed ones.
        ViewModel.StatusBar = $"已将 {queued} 个任务加入执行队列"
            + (uncertain > 0 ? $"，{uncertain} 个未加入（缺少可续查的任务号）。" : "。");
        UpdateSelectedActions();
        ScheduleFilter();
    }

    // 只补当前筛选图片任务里缺失的图片，走现成的统一「补缺失图片」入队路径：
    // 已有图片保留、不整条重跑、不动视频或其他任务。新补的张数按当前价格计费，
    // 先确认一次，再按设置的最大同时执行数排队生成，不整组抢跑。
    private async void OnGenerateMissingAll(object sender, RoutedEventArgs e)
    {
        // External entries and rows without a local job are dropped, and only drafts that
        // `CanQueueDraft` accepts are kept.
        var owner = _owner;
        var missing = _filteredEntries
            .Where(j => !j.IsExternal && j.Local is not null)
            .Select(j => j.Local!)
            .Where(ViewModel.CanQueueDraft)
            .ToArray();
        // With nothing to queue, the list is still rendered again so its buttons match the current
        // state.
        if (missing.Length == 0) { RenderList(); return; }
        if (!await ConfirmHistoryAsync(
            $"补 {missing.Length} 个图片任务缺失张数",
            "只补当前筛选图片任务里缺失的图片，按设置的最大同时执行数排队；已有图片保留，不会整条重跑，也不包含视频或其他任务。"
            + "新补的张数按当前价格计费。已排队或有云端任务号的任务会跳过，已有云端任务请先查询结果。",
            "补缺失图片") || OwnerNow() != owner) return;
        // Queueing is left to the view model, which runs jobs up to the configured concurrency
        // limit.
        ViewModel.QueueDrafts(missing);
        _fingerprint = "";
        RenderList();
    }

    /// <summary>
    /// Returns null if another history action is open, if the dialog is cancelled, or if it fails;
    /// otherwise it returns the chosen count clamped to 1..`LocalPageSize`. `_historyActionBusy`
    /// blocks a second dialog, and the finally block clears it on every path.
    /// </summary>
    private async Task<int?> PromptRerunCountAsync(int original)
    {
        if (_historyActionBusy) return null;
        _historyActionBusy = true;
        UpdateSelectedActions();
        try
        {
        var shot = new NumberBox
        {
            Header = "生成张数",
            Value = Math.Clamp(original, 1, LocalPageSize),
            Minimum = 1,
            Maximum = 30,
            SmallChange = 1,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 8, 0, 0),
        };
        var panel = new StackPanel { Spacing = 8, Width = 360 };
        panel.Children.Add(new TextBlock
        {
            Text = "沿用原任务的素材和配置创建新任务，按当前价格重新计费；原任务和已生成结果保留。",
            TextWrapping = TextWrapping.Wrap,
        });
        panel.Children.Add(new TextBlock
        {
            Text = $"原任务 {original} 张。超过原任务张数时，多出的图片会循环复用原任务的构图/机位提示词。",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Opacity = 0.7,
        });
        panel.Children.Add(shot);
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "重新生成",
            Content = panel,
            PrimaryButtonText = "按此数量生成",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return null;
        // A cleared NumberBox reports NaN, which falls back to the original count; otherwise the
        // value is rounded, so 4.6 becomes 5.
        var parsed = double.IsNaN(shot.Value) ? original : (int)Math.Round(shot.Value);
        return Math.Clamp(parsed, 1, LocalPageSize);
        }
        catch (Exception error)
        {
            ViewModel.StatusBar = $"操作暂时无法打开，请关闭当前提示后重试：{error.Message}";
            return null;
        }
        finally
        {
            _historyActionBusy = false;
            UpdateSelectedActions();
        }
    }

    // 列表缩略图：后台懒加载，不阻塞 UI
    private async void OnListThumbnail(object? sender, RoutedEventArgs e)
    {
        // Handles thumbnail loads for recycled list items, so the same Image can show different
        // rows over time.
        if (sender is not Image { } img) return;
        if (img.DataContext is not HistoryEntry row) return;
        if (_life is null) return;
        // Removing the handler before adding it keeps exactly one subscription when Loaded fires
        // again for the same Image.
        img.DataContextChanged -= OnListThumbnailDataContextChanged;
        img.DataContextChanged += OnListThumbnailDataContextChanged;
        // The session values are copied before any await so that cloud calls use the values this
        // load started with.
        var owner = _owner; var token = _token; var root = _root; var child = _child;
        var ct = _life.Token;
        // The cache key includes the owner, so covers from different owners never mix.
        var key = owner + "|" + row.Id;
        try
        {
            // If the wait is cancelled, it throws before the inner try is entered, so `Release` is
            // only called after a successful wait.
            await _coverGate.WaitAsync(ct);
            try
            {
            // After the wait, the load stops if the owner changed, the page closed, the image
            // unloaded, or the image was reused for another row.
            if (OwnerNow() != owner || ct.IsCancellationRequested || !img.IsLoaded || !ReferenceEquals(img.DataContext, row)) return;
            if (img.Source is null)
            {
                string? path = _covers.GetValueOrDefault(key);
                // 没有缓存时：图片任务或图生视频任务先用记录的封面或第一个输出
                if (path is null && (row.IsImage || row.Local?.Record.TaskKind == JobTaskKind.ImageToVideo))
                    path = row.CoverPath ?? row.Outputs.FirstOrDefault();
                // 视频任务：取第一个输出的缓存海报
                if (path is null && row.Outputs.FirstOrDefault() is { } outRoot && !row.IsImage)
                    path = Platform.VideoThumbnailCache.CachedPosterPath(outRoot);
                // Falls back to the local record's source image, but only if that file exists on
                // disk.
                if (path is null)
                {
                    var src = row.Local?.Record.ImagePath;
                    if (src is not null && File.Exists(src)) path = src;
                }
                if (path is null && row.Cloud is { } c)
                {
                    // Cloud lookup is only tried when the owner is non-empty.
                    if (owner.Length > 0)
                    {
                        // When the row has no asset list, the job detail is fetched; its assets
                        // are copied into the `_remote` entry and the row's cloud record is
                        // replaced, with the prompt blanked.
                        if (c.Assets.Count == 0)
                        {
                            var detail = await _cloud.GetMyJobDetailAsync(root, token, child, row.Id, ct);
                            if (OwnerNow() != owner || ct.IsCancellationRequested) return;
                            detail.Prompt = "";
                            if (_remote.TryGetValue(row.Id, out var mapped)) mapped.Assets = detail.Assets;
                            row.Cloud = detail;
                            c = detail;
                        }
                        // 只取就绪的图片资产，按角色排序取第一张
                        var pick = c.Assets.Where(a => a.Status == "ready" && a.Kind == "image")
                            .OrderByDescending(a => a.Role.Contains("结果"))
                            .ThenByDescending(a => a.Role.Contains("模特") && !a.Role.Contains("参考"))
                            .FirstOrDefault();
                        // The download folder is named by a SHA-256 of the cache key plus the
                        // asset id, so a file that already exists is reused instead of downloaded
                        // again.
                        if (pick is not null)
                        {
                            // 缓存键带资产 id
                            var assetTag = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key + "|" + pick.Id)));
                            var dir = Path.Combine(AppPaths.RootDirectory, "history-covers", assetTag);
                            var local = Path.Combine(dir, Path.GetFileName(pick.FileName));
                            path = File.Exists(local) ? local
                                : await _cloud.DownloadAssetAsync(root, token, pick, dir, ct);
                            row.PreviewHint = HistoryEntry.IsOutput(pick) ? "生成结果预览" : "输入素材预览";
                        }
                    }
                }
                if (path is not null && OwnerNow() == owner && !ct.IsCancellationRequested)
                {
                    var loaded = await ImagePreviewFactory.LoadAsync(path, 320, ct);
                    // Everything is checked again after decoding, since the image may have been
                    // recycled while the file was loading.
                    if (loaded.Succeeded && OwnerNow() == owner && !ct.IsCancellationRequested
                        && img.IsLoaded && ReferenceEquals(img.DataContext, row))
                    {
                        var thumb = Converters.PathToImageConverter.ThumbnailSource(loaded);
                        // The path is cached only after a successful load, so failed paths are
                        // tried again next time.
                        _covers[key] = path;
                        row.CoverPath = path;
                        row.SetCover(thumb);
                        // 悬停提示显示预览来源：结果预览 / 输入素材预览
                        ToolTipService.SetToolTip(img, row.PreviewHint);
                    }
                }
            }
            }
            finally { _coverGate.Release(); }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("任务封面读取失败：" + ex.Message); }
    }
}
