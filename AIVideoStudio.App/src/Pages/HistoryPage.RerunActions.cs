using System.Security.Cryptography;
using System.Text;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Converters;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
#if false // second copies: BuildTaskActions (.TaskActions.cs) builds these actions inline
    private async void RerunAsNewFromHistory(JobItemViewModel job)
    {
        var owner = _owner;
        // Voice tasks return to the workbench after a confirmation, and the owner check skips the
        // rerun if the page changed while the dialog was open.
        if (job.Record.TaskKind == JobTaskKind.Voice)
        {
            if (await ConfirmHistoryAsync("重新制作视频", "将原素材和拍摄设置带回视频工作台，替换工作台当前输入。请核对当前报价后手动生成新视频；原任务和结果保留。口播、续写等原创内容需要重新确认方案。", "带入工作台")
                && OwnerNow() == owner)
                ViewModel.RerunAsNew(job);
            return;
        }

        // The prior image count is kept within 1 to LocalPageSize before it is offered as the
        // default in the count prompt.
        var currentCount = Math.Clamp(job.Record.ImageGenerationCount, 1, LocalPageSize);
        int? count = job.Record.TaskKind == JobTaskKind.Prompt
            ? await PromptRerunCountAsync(currentCount)
            : null;
        if (count.HasValue && OwnerNow() == owner)
            ViewModel.RerunAsNew(job, count);
    }

    private async void RecoverClientShoot(HistoryEntry entry, JobItemViewModel job) => await RecoverClientShootAsync(entry, job);

    private async void ShowTaskLog(JobItemViewModel diagnosticJob) => await ShowTaskLogAsync(diagnosticJob.Record);

    private async void ResumeFromHistory(HistoryEntry entry, JobItemViewModel job)
    {
        if (job.Record.ClientBoard != null) await ViewModel.RecoverClientBoardAsync(job);
        else await ViewModel.ResumeAsync(entry.IsExternal ? ViewModel.ImportForRecovery(job.Record) : job);
        _fingerprint = "";
        RenderList();
    }

    private async void RecoverImageShotsFromHistory(HistoryEntry entry, JobItemViewModel job)
    {
        await ViewModel.RecoverImageShotsAsync(entry.IsExternal ? ViewModel.ImportForRecovery(job.Record) : job);
        _fingerprint = "";
        RenderList();
    }

    private void OpenHistoryOutput(List<string> images, string output)
    {
        if (images.Count > 1)
        {
            ImageViewer.ShowAsync(XamlRoot, images, 0, null);
            return;
        }
        Launch(output, null);
    }

    private async void SaveMissingAssets(HistoryEntry entry, List<CloudJobAsset> missing)
    {
        var owner = _owner;
        foreach (var asset in missing)
        {
            // Stops saving the remaining assets once the page owner changes partway through the
            // sequential saves.
            if (OwnerNow() != owner) break;
            await SaveAsset(entry, asset, true);
        }
    }

    private async void ContinueLive(JobItemViewModel job, int liveStills)
    {
        var owner = _owner;
        var message = liveStills > 0
            ? $"会复用已经复刻好的 {liveStills} 张静帧，不再重复扣 ¥0.50/条；已完成的条数也不会重复提交。\n接下来的云端生成按每条 ¥5.00 计费。"
            : "这次会重新复刻参考图（¥0.50/条）并提交云端生成（¥5.00/条）。";
        if (await ConfirmHistoryAsync("继续生成 LIVE", message, "继续") && OwnerNow() == owner)
            ViewModel.Rerun(job);
    }

#endif

    /// <summary>Opens a result tile's picture: a live photo in its preview, else the gallery at that picture, a lone file by itself.</summary>
    private void OpenHistoryPreview(string path, List<string> gallery, int previewIndex)
    {
        if (TryOpenLivePhoto(path)) return;
        if (gallery.Count > 1)
        {
            var index = gallery.FindIndex(item => string.Equals(item, path, StringComparison.OrdinalIgnoreCase));
            // Opens at the clicked file when it is in the gallery, otherwise at the clamped
            // preview index, so an index out of range still opens a valid item.
            ImageViewer.ShowAsync(XamlRoot, gallery, index >= 0 ? index : Math.Clamp(previewIndex, 0, gallery.Count - 1), null);
            return;
        }
        Launch(path, null);
    }

    private void OpenHistoryPreviewOnKey(KeyRoutedEventArgs args, string path, List<string> gallery, int previewIndex)
    {
        if (args.Key is Windows.System.VirtualKey.Enter or Windows.System.VirtualKey.Space)
        {
            args.Handled = true;
            OpenHistoryPreview(path, gallery, previewIndex);
        }
    }

#if false // second copies: AttachLocalPreview (.TaskActions.cs) loads the tiles' previews; SaveAsset (.OutputFiles.cs) downloads the results

    private void AttachHistoryPreview(Microsoft.UI.Xaml.Controls.Image image, HistoryEntry entry, string path, bool video, bool allowVideoExtraction, SemaphoreSlim? gate)
    {
        CancellationTokenSource? previewLifetime = null;
        image.Unloaded += (_, _) => previewLifetime?.Cancel();
        image.DataContextChanged += (_, _) => previewLifetime?.Cancel();

        async Task LoadAsync()
        {
            // Bails out when a thumbnail is already set or the page lifetime is gone, so repeated
            // Loaded events never reload an image that is shown.
            if (image.Source != null || _life == null || _life.IsCancellationRequested) return;
            if (!EntryStillCurrent(image, entry)) return;
            // Only one load per image runs at a time; a newer Loaded cancels the earlier attempt
            // before linking a fresh token to the page lifetime.
            previewLifetime?.Cancel();
            var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_life.Token);
            previewLifetime = lifetime;
            var token = lifetime.Token;
            var owner = _owner;
            // Tracks whether the gate was actually acquired, because a cancelled WaitAsync must
            // not be followed by a Release that would over-count the semaphore.
            var entered = false;
            try
            {
                await (gate ?? _coverGate).WaitAsync(token);
                entered = true;
                // The container may have been recycled for another entry while this load waited on
                // the gate, so the check is repeated after entering.
                if (!EntryStillCurrent(image, entry)) return;
                var source = video
                    ? (allowVideoExtraction
                        ? await AIVideoStudio.App.Platform.VideoThumbnailCache.GetOrExtractAsync(path, token)
                        : AIVideoStudio.App.Platform.VideoThumbnailCache.CachedPosterPath(path))
                    : path;
                if (source == null) return;
                var preview = await ImagePreviewFactory.LoadAsync(source, 320, token);
                // Assigns the source only if the image is still loaded, the page owner is
                // unchanged and the entry still matches, so a late result cannot land on a reused
                // control.
                if (!token.IsCancellationRequested && image.IsLoaded && OwnerNow() == owner && EntryStillCurrent(image, entry) && preview.Succeeded)
                    image.Source = PathToImageConverter.ThumbnailSource(preview);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Services.Logger.Write($"历史图片预览失败：{ex.Message}"); }
            finally
            {
                if (entered) (gate ?? _coverGate).Release();
                // Clears the shared field only if it still points at this load, so a newer load's
                // source is not dropped when this one finishes.
                if (ReferenceEquals(previewLifetime, lifetime)) previewLifetime = null;
                lifetime.Dispose();
            }
        }

        image.Loaded += async (_, _) => await LoadAsync();
    }

    private async Task<string?> DownloadHistoryPreviewAsync(string key, string root, string token, CloudJobAsset asset, CancellationToken ct)
    {
        try
        {
            // The key is hashed into a fixed-length hex file name, which keeps arbitrary keys
            // valid as paths and makes repeated downloads of the same key reuse one file.
            var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)));
            return await _cloud.DownloadAssetAsync(root, token, asset, Path.Combine(AppPaths.RootDirectory, "history-preview", name), ct);
        }
        catch
        {
            return null;
        }
    }
#endif
}
