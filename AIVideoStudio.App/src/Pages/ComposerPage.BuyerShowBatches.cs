using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

// Bringing buyer-show photo batches into the photo shoot (ImportPhotoBatches).
public sealed partial class ComposerPage
{
    /// <summary>Pulls the public batches first; when that fails the batches stored here are still offered.</summary>
    private async Task SyncPublicBuyerShowBatchesAsync()
    {
        try
        {
            await BuyerShowPhotoBatchCloudSync.SyncAsync(Services.HttpClient, Services.Settings, Services.Logger.Write, CancellationToken.None);
        }
        catch (Exception ex)
        {
            Services.Logger.Write("同步公共买家秀批次失败：" + ex.Message);
        }
    }

    private Task ShowNoBuyerShowBatchAsync() => BatchNeedsBuyerShowAsync();

    private static void StyleBatchDialog(ContentDialog dialog, double maxWidth)
    {
        dialog.Resources["ContentDialogMaxWidth"] = maxWidth;
        dialog.RequestedTheme = ElementTheme.Dark;
    }

    private static ImageSource BatchThumbnail(string path, int decodeWidth) =>
        new BitmapImage { DecodePixelWidth = decodeWidth, UriSource = new Uri(path) };

    /// <summary>One batch becomes the pending template: its photos are shot one by one, the first one lends the person.</summary>
    private void ApplyBuyerShowPhotoBatch(BuyerShowPhotoBatch batch)
    {
        var photos = batch.Photos.Where(File.Exists).Take(12).ToArray();
        ViewModel.ResetForBuyerShowTemplate();
        ViewModel.IsImageMode = true;
        ViewModel.IsPersonPhoto = true;
        ViewModel.Title = "买家秀 · " + batch.Name;
        ViewModel.ImageGenerationCount = photos.Length;
        ViewModel.BuyerShowFixedActionPaths = photos;
        ViewModel.SetAppearanceImagePath(photos[0], "照片批次人物");
        ViewModel.ImageIdentityModeIndex = 1;
        ViewModel.PendingBuyerShow = new BuyerShowPending(
            batch.Id, batch.Name, "", "casual", "photo", "", "3:4", "", "", photos.Length, "", "",
            AutoStyle: batch.AutoStyle, ActionMode: batch.ActionMode);
        App.ViewModel!.StatusBar = $"已引入「{batch.Name}」：{photos.Length} 张照片，请补商品图后开始生成。";
    }

    /// <summary>Several batches are planned per product × batch when the shoot is submitted.</summary>
    private void ApplyBuyerShowPhotoBatches(IReadOnlyList<BuyerShowPhotoBatch> batches)
    {
        ViewModel.ResetForBuyerShowTemplate();
        ViewModel.IsImageMode = true;
        ViewModel.IsPersonPhoto = true;
        ViewModel.BuyerShowPhotoBatches = batches.ToArray();
        App.ViewModel!.StatusBar = $"已引入 {batches.Count} 个照片批次，按商品 × 批次展开生成。";
    }

    private ShellPage? FindShell()
    {
        DependencyObject? candidate = this;
        while (candidate is not null and not ShellPage) candidate = VisualTreeHelper.GetParent(candidate);
        return candidate as ShellPage;
    }
}
