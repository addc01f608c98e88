using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.Core.Services;

/// <summary>Fills a product card off the UI thread: its counts and its cover thumbnail (cached per account scope).</summary>
public static class CloudProductLoader
{
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined)
            ? field.ToString() : "";

    /// <param name="setCounts">Receives the product and its counts text.</param>
    public static async Task LoadProductCardAsync(string scope, CloudGarmentClient client, string garment, DispatcherQueue dispatcher,
        Image cover, TextBlock placeholder, Action<string, string> setCounts, CancellationToken ct)
    {
        var path = "garments/" + Uri.EscapeDataString(garment) + "/records";
        var records = (await client.ReadCachedListAsync(path, ct))?.Items ?? await client.ListAsync(path, ct);
        var assets = records.Where(x => Text(x, "kind") == "ASSET" && Text(x, "deleted") is not ("true" or "True" or "1")).ToList();
        int CountOf(string type) => assets.Count(x => Text(x, "asset_type") == type);
        var counts = $"搭配 {CountOf("LOOK_BOARD")}  ·  模特图 {CountOf("MODEL_PHOTO")}  ·  视频 {CountOf("VIDEO")}";
        dispatcher.TryEnqueue(() => setCounts(garment, counts));
        var coverAsset = GarmentDisplayCover.Select(assets);
        if (coverAsset.ValueKind != JsonValueKind.Object)
        {
            dispatcher.TryEnqueue(() => { cover.Source = null; placeholder.Visibility = Visibility.Visible; placeholder.Text = "待添加商品图片"; });
            return;
        }
        var id = Text(coverAsset, "record_id");
        var sha = coverAsset.TryGetProperty("payload", out var payload) ? Text(payload, "sha256") : "";
        var file = await GarmentThumbnailCache.GetAsync(Path.Combine(AppPaths.RootDirectory, "garment-cache", scope, "thumbnails"),
            garment, id, sha, token => client.DownloadThumbnailAsync(garment, id, token), ct);
        ct.ThrowIfCancellationRequested();
        dispatcher.TryEnqueue(() =>
        {
            if (ct.IsCancellationRequested || !cover.IsLoaded) return;
            cover.Source = new BitmapImage(new Uri(file)) { DecodePixelWidth = 560 };
            placeholder.Visibility = Visibility.Collapsed;
        });
    }
}
