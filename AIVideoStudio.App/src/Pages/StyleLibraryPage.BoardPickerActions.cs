using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace AIVideoStudio.App.Pages;

/// <summary>风格库 · 单品→搭配板：勾选多件云端素材/公共资源 → 合成白底搭配板。</summary>
public sealed partial class StyleLibraryPage : Page
{
    // The board picker's extraction, upload and delete handlers, on its state (PickerState).
    sealed partial class PickerState
    {
    private async void Preview_DoubleTapped(object sender, DoubleTappedRoutedEventArgs args)
    {
        if (!string.IsNullOrWhiteSpace(previewPath) && File.Exists(previewPath))
        {
            args.Handled = true;
            await ImageViewer.ShowAsync(XamlRoot, previewPath, string.IsNullOrWhiteSpace(name.Text) ? "白底搭配板" : name.Text);
        }
    }
    private async void Extract_Tapped(object sender)
    {
        if (extractConfirm.IsChecked != true) return;
        var locaPath = await FilePickerHelpers.PickImageAsync(AIVideoStudio.App.App.MainWindowHandle);
        if (string.IsNullOrWhiteSpace(locaPath)) return;
        extract.IsEnabled = false;
        upload.IsEnabled = false;
        var styleId = Guid.NewGuid().ToString();
        var photoId = Guid.NewGuid().ToString();
        var temporaryName = $"搭配板提取 · {DateTime.Now:MM-dd HH:mm}";
        SetBusy("正在建立临时风格并上传搭配图…");
        try
        {
            styleId = (await client.CreateAsync(temporaryName, "", ct)).StyleId;
            CheckSession();
            await client.UploadPhotoAsync(styleId, photoId, locaPath, ct);
            CheckSession();
            await client.EnsureAccessoryExtractionSupportAsync(ct);
            CheckSession();
            status.Text = "已提交抽离（约 50 分），等待云端生成候选单品…";
            await client.ExtractAccessoriesAsync(styleId, new[] { photoId }, Guid.NewGuid().ToString(), ct);
            CheckSession();
            StyleLibraryStyle? temporaryStyle = null;
            // Polls every 3 seconds for at most 100 attempts, about 300 seconds in all; if the
            // loop runs out, the latest fetched style is still read below and an empty item list
            // ends in the "nothing recognised" error.
            for (var attempt = 0; attempt < 100; attempt++)
            {
                await Task.Delay(TimeSpan.FromSeconds(3), ct);
                CheckSession();
                status.Text = $"正在等待抽离结果… 已等待 {(attempt + 1) * 3} 秒";
                temporaryStyle = await client.GetAsync(styleId, ct);
                var scannedPhoto = temporaryStyle.Photos.FirstOrDefault(v => string.Equals(v.PhotoId, photoId, StringComparison.Ordinal));
                // Items appearing while the photo is still GENERATING or RESULT_UNKNOWN are enough
                // to stop waiting; only a photo with no items keeps the loop going.
                if (scannedPhoto is { Items.Count: > 0 } && scannedPhoto.Status is "SUCCEEDED" or "GENERATING" or "RESULT_UNKNOWN")
                    break;
                // A failed photo aborts at once instead of waiting out the remaining attempts.
                if (scannedPhoto?.Status is "FAILED" or "PROCESSING_FAILED")
                    throw new InvalidOperationException(scannedPhoto.Error ?? "抽离失败。");
            }
            IReadOnlyList<StyleLibraryItem> extracted = temporaryStyle?.Photos.FirstOrDefault(v => string.Equals(v.PhotoId, photoId, StringComparison.Ordinal))?.Items ?? Array.Empty<StyleLibraryItem>();
            if (extracted.Count == 0)
                throw new InvalidOperationException("抽离完成但没有识别到鞋/内搭/包/配饰；可换一张搭配图再试。");
            status.Text = $"抽离到 {extracted.Count} 件单品，正在保存到我的搭配品…";
            await client.SaveAccessoriesAsync(styleId, extracted.Select(v => v.ItemId).ToArray(), ct);
            CheckSession();
            // The temporary style exists only to carry the photo through extraction, so failing to
            // delete it is logged and does not undo the saved items.
            try { await client.DeleteAsync(styleId, ct); }
            catch (Exception ex) { Services.Logger.Write($"抽离临时风格清理失败：{ex.Message}"); }
            CheckSession();
            // Drops the temporary style from the local list whether or not the cloud delete
            // succeeded, so it never shows in this page.
            _styles.RemoveAll(s => string.Equals(s.StyleId, styleId, StringComparison.Ordinal));
            _items = await client.AccessoriesAsync(ct);
            CheckSession();
            foreach (var item in extracted)
                selectedIds.Add(new BoardPick(item, null).Key);
            allPicks = PickCandidates();
            page = 1;
            // Changing the source index is expected to re-render picks through its own handler;
            // when it is already 0 no change fires, so picks are rendered here.
            if (source.SelectedIndex != 0) source.SelectedIndex = 0;
            else RenderPicks();
            RenderSelected();
            status.Text = $"已抽离并保存 {extracted.Count} 件搭配品，临时风格已自动隐藏。请点「预览白底板」。";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            status.Text = $"抽离失败：{ex.Message}";
        }
        finally
        {
            ClearBusy();
            // Re-enables extraction only if the confirmation box is still checked, since the user
            // may have cleared it during the run.
            extract.IsEnabled = extractConfirm.IsChecked == true;
            upload.IsEnabled = true;
        }
    }

    private async void Upload_Click(object sender, RoutedEventArgs args)
    {
        if (!upload.IsEnabled) return;
        var locaPath = await FilePickerHelpers.PickImageAsync(AIVideoStudio.App.App.MainWindowHandle);
        if (string.IsNullOrWhiteSpace(locaPath)) return;
        upload.IsEnabled = false;
        SetBusy("正在上传单品并自动命名…");
        try
        {
            // Item ids captured before the upload; any id absent from this set after refreshing is
            // treated as the new upload and selected.
            var before = _items.Select(i => i.ItemId).ToHashSet(StringComparer.Ordinal);
            // Falls back to ACCESSORY when no category item is selected or its Tag is not a
            // string.
            var category = (uploadCategory.SelectedItem as ComboBoxItem)?.Tag as string ?? "ACCESSORY";
            await client.CreateAccessoryAsync(locaPath, "", "", category, ct);
            CheckSession();
            _items = await client.AccessoriesAsync(ct);
            CheckSession();
            foreach (var item in _items.Where(i => !before.Contains(i.ItemId)))
                selectedIds.Add(new BoardPick(item, null).Key);
            allPicks = PickCandidates();
            page = 1;
            if (source.SelectedIndex != 0) source.SelectedIndex = 0;
            else RenderPicks();
            RenderSelected();
            status.Text = "单品已上传并选中，请点「预览白底板」。";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            status.Text = $"上传单品失败：{ex.Message}";
        }
        finally
        {
            ClearBusy();
            upload.IsEnabled = true;
        }
    }

#if false // second copy of a board's delete: a board card's 删除搭配板 is DeleteBoardFromCardAsync (StyleLibraryPage.BoardActions.cs)
    private async void ConfirmDelete(ContentDialog _, ContentDialogButtonClickEventArgs args)
    {
        // The deferral keeps the dialog open until the delete finishes; Complete in finally
        // releases it on success, failure or cancellation.
        var deferral = args.GetDeferral();
        try
        {
            var board = await client.DeleteBoardAsync(deleting.BoardId, ct);
            CheckSession();
            _boards.RemoveAll(i => string.Equals(i.BoardId, board.BoardId, StringComparison.Ordinal));
            // Clears the pending board if it is the one just deleted, so it is not referenced
            // afterwards.
            if (pendingGeneratedBoard?.BoardId == board.BoardId)
                pendingGeneratedBoard = null;
            status.Text = $"已删除「{board.Name}」。";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            status.Text = $"删除失败：{ex.Message}";
        }
        finally
        {
            deferral.Complete();
        }
    }
#endif
    }
}
