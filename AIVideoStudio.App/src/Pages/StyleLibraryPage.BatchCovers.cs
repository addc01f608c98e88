using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // The product cover and asset counts of one batch row, read from the product's garment records
    // with the account's garment client (LoadCoverAsync does the reading and drawing).
    Task LoadBatchProductCoverAsync(JsonElement item, Image image, TextBlock placeholder, TextBlock counts, CancellationToken ct, SemaphoreSlim gate)
    {
        var garment = BatchText(item, "garment_id");
        if (garment.Length == 0) { placeholder.Text = "待添加商品图片"; return Task.CompletedTask; }
        var client = new CloudGarmentClient(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "",
            Path.Combine(AppPaths.RootDirectory, "garment-cache", _session), Services.Logger.Write);
        return LoadCoverAsync(DispatcherQueue, ct, image, counts, placeholder, _session, garment, gate, client, item);
    }
}
