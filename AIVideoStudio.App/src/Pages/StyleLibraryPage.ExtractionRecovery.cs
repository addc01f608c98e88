using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

// The free recovery of extraction jobs whose results were made but not post-processed
// (ExtractAsync's recover button): where the results are saved, and what the page does when
// saving fails and the results go to the production center.
public sealed partial class StyleLibraryPage : Page
{
    ExtractionCompletionWindow? _completion;
    ExtractionCompletionWindow _completionWindow => _completion ??= new(this);

    // The style detail's own production work, stopped when its results leave for the production center.
    DetailProductionScope DetailProduction => new(this);

    sealed class DetailProductionScope(StyleLibraryPage page)
    {
        // Detail loads still running drop their results.
        public void Stop() => page._detailVersion++;

        // Waits for the tracking loop, which ends once the page has been left.
        public async Task CloseAfterSaveFailureAsync()
        {
            if (page._tracking is { } tracking) await tracking;
            Services.Logger.Write("提取结果保存失败，已交给生产中心确认。");
        }
    }

    // Follows the style again while some of its photos still wait for a result.
    void StartPolling(string styleId, bool polling)
    {
        if (polling && _styles.Any(style => style.StyleId == styleId)) StartTracking();
    }

    // The folder is picked while the recovery is in flight, the main window waiting; the
    // recovered accessories' pictures are saved there, and a save that fails is a save-path
    // failure for the caller.
    sealed class ExtractionCompletionWindow(StyleLibraryPage page)
    {
        string? _folder;

        public async Task<nint> BeginSelectSaveFolderForInterruptionAsync()
        {
            var owner = await Win32Modal.BeginAsync(MainWindow.Current, CancellationToken.None);
            var picker = new FolderPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary };
            picker.FileTypeFilter.Add("*");
            InitializeWithWindow.Initialize(picker, App.MainWindowHandle);
            _folder = (await picker.PickSingleFolderAsync())?.Path;
            if (_folder is not null) return owner;
            EndInterruption(owner);
            throw new ImageStyleSavePathException("没有选择保存位置，恢复的结果未能保存。");
        }

        public void EndInterruption(nint owner) => Win32Modal.End(MainWindow.Current, owner);

        public async Task ShowAfterHelperAsync(string styleId, Recovered recovered, DateTimeOffset at, Action<bool> startPolling)
        {
            page.UpdateStyle(recovered.Style);
            if (page._selected?.StyleId == styleId) { page._selected = recovered.Style; await page.ShowDetailSafe(); }
            var photos = recovered.Style.Photos.Where(photo => photo.JobId is { } job && recovered.JobIds.Contains(job))
                .Select(photo => photo.PhotoId).ToHashSet(StringComparer.Ordinal);
            if (_folder is { } folder && page._client is { } client)
                foreach (var item in recovered.Style.LinkedItems.Where(item => photos.Contains(item.PhotoId)))
                {
                    var source = await client.AccessoryPhotoAsync(item, false, page._lifetime.Token);
                    try { File.Copy(source, Path.Combine(folder, item.ItemId + Path.GetExtension(source)), true); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    { throw new ImageStyleSavePathException("恢复的结果未能保存到所选位置：" + ex.Message, ex); }
                }
            page.Status.Text = $"已于 {at.ToLocalTime():HH:mm} 免费恢复 {recovered.JobIds.Count} 个任务的结果。";
            startPolling(recovered.Style.Photos.Any(TrackingPending));
        }
    }
}
