/*
 * Handlers for the style detail view: reference thumbnail selection, accessory deletion, opening a
 * source photo and saving accessory candidates. Each handler gets the render version captured when
 * the view was built. It compares that version with _detailVersion before starting work and again
 * after any await that can outlast a re-render. Cancellation is ignored silently. Any other
 * failure is shown in Status.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The style detail (ShowDetail) names these for its reference photos, accessory candidates and
// "更多" menu; a click from an older render (another _detailVersion) is dropped.
public sealed partial class StyleLibraryPage
{
    void SelectReference(StyleLibraryPhoto reference) => _ = SelectOverviewSource(reference.PhotoId, _detailVersion, _lifetime.Token);

    Task DeleteExtractedAccessoryAsync(StyleLibraryItem item, int version, CancellationToken ct)
    {
        if (_selected is { } style) DeleteAccessory(Client, style, item, version, ct);
        return Task.CompletedTask;
    }

    /// <summary>
    /// If the candidate's source photo has left the style, the lambda throws and
    /// ShowDetailPictureAsync shows "来源照片未打开：…" instead of opening the viewer.
    /// </summary>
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
            // The selection may change while the download runs, so the version is checked again
            // before the viewer opens.
            if (version == _detailVersion) await ImageViewer.ShowAsync(XamlRoot, path, style.Name);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = $"{what}未打开：{ex.Message}"; }
    }

    /// <summary>Saves the ticked unsaved candidates to "my accessories"; saving costs nothing.</summary>
    async Task SaveFromPhotoAsync(List<(CheckBox Check, StyleLibraryItem Item)> selections, int version, CancellationToken ct)
    {
        // The selection counts only ticked candidates that are not already saved. With none, the
        // method returns without a call.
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
            // Status is still set when the render is stale; only the detail rebuild is skipped.
            if (version == _detailVersion) await ShowDetailSafe();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "保存搭配品失败：" + ex.Message; }
    }
}
