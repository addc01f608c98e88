using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The style detail (ShowDetail) names these for its reference photos, accessory candidates and
// "更多" menu; a click from an older render (another _detailVersion) is dropped.
public sealed partial class StyleLibraryPage
{
    void SelectReference(StyleLibraryPhoto reference) => _ = SelectOverviewSource(reference.PhotoId, _detailVersion, _lifetime.Token);

    Task EditReferenceAsync(int version, CancellationToken ct) =>
        version != _detailVersion || ct.IsCancellationRequested || _selected is not { } style ? Task.CompletedTask : EditSummary(style);

    Task MigrateLegacyStyleAsync(CancellationToken ct) => ct.IsCancellationRequested ? Task.CompletedTask : ExtractDialog(true, 4);

    Task AttachLegacyJobAsync() => _selected is { } style ? ShowRecipeBatchRecordsRecoverable(style) : Task.CompletedTask;

    Task DeleteExtractedAccessoryAsync(StyleLibraryItem item, int version, CancellationToken ct)
    {
        if (_selected is { } style) DeleteAccessory(Client, style, item, version, ct);
        return Task.CompletedTask;
    }

    Task OpenDetailImageViewerAsync(int version, CancellationToken ct) => ShowDetailPictureAsync(version, ct, "原图", style =>
        Client.OriginalPathAsync(style.StyleId, style.CardUploadedAt, null, style.CardPreviewPhotoId ?? _photoId, ct));

    Task ViewSourceReferencePhotoAsync(StyleLibraryItem item, int version, CancellationToken ct) => ShowDetailPictureAsync(version, ct, "来源照片", style =>
        style.Photos.FirstOrDefault(photo => photo.PhotoId == item.PhotoId) is { } photo
            ? Client.PhotoAsync(style.StyleId, photo, false, ct)
            : throw new InvalidOperationException("来源照片已不在此风格中。"));

    async Task ShowDetailPictureAsync(int version, CancellationToken ct, string what, Func<StyleLibraryStyle, Task<string>> download)
    {
        if (version != _detailVersion || _selected is not { } style) return;
        try
        {
            string path = await download(style);
            CheckSession();
            if (version == _detailVersion) await ImageViewer.ShowAsync(XamlRoot, path, style.Name);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = $"{what}未打开：{ex.Message}"; }
    }

    /// <summary>Saves the ticked unsaved candidates to "my accessories"; saving costs nothing.</summary>
    async Task SaveFromPhotoAsync(List<(CheckBox Check, StyleLibraryItem Item)> selections, int version, CancellationToken ct)
    {
        string[] ids = selections.Where(selection => selection.Check.IsChecked == true && !selection.Item.Saved)
            .Select(selection => selection.Item.ItemId).ToArray();
        if (version != _detailVersion || _selected is not { } style || ids.Length == 0) return;
        try
        {
            await Client.SaveAccessoriesAsync(style.StyleId, ids, ct);
            CheckSession();
            _items = await Client.AccessoriesAsync(ct);
            CheckSession();
            Status.Text = $"已保存 {ids.Length} 件到我的搭配品。";
            if (version == _detailVersion) await ShowDetailSafe();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "保存搭配品失败：" + ex.Message; }
    }

    /// <summary>Follows the photo's running job to its end without submitting it again, then redraws.</summary>
    async Task FindOriginalOutfitJobAsync(string jobId, int version, CancellationToken ct)
    {
        if (version != _detailVersion || _selected is not { } style) return;
        try
        {
            Status.Text = "正在查询原任务…";
            await Client.WaitStyleJobAsync(jobId, ct);
            CheckSession();
            UpdateStyle(await Client.GetAsync(style.StyleId, ct));
            CheckSession();
            Status.Text = "原任务已完成。";
            if (version == _detailVersion) await ShowDetailSafe();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "原任务暂未完成：" + ex.Message; }
    }
}
