using System.Diagnostics;
using System.Globalization;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AIVideoStudio.App.Controls;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private async Task PreviewAsync(string id) => await RunPreviewAsync(async () =>
    {
        // In sample mode, a loaded image whose source is a local file is shown directly and skips
        // the download path.
        var path = _demo && _images.TryGetValue(id, out var image) &&
            image.UriSource?.IsFile == true
                ? image.UriSource.LocalPath
                : await OriginalImageFileAsync(id);
        CheckIdentity();
        await ImageViewer.ShowAsync(XamlRoot, path);
    });

    private async Task<string> OriginalImageFileAsync(string id)
    {
        // One gate per id means concurrent previews of the same asset wait instead of writing the
        // same cache file at once. Gates are never removed, so the dictionary grows by one entry
        // per id opened.
        if (!_originalFileGates.TryGetValue(id, out var gate))
            _originalFileGates[id] = gate = new SemaphoreSlim(1, 1);
        await gate.WaitAsync(_lifetime.Token);
        try { return await OriginalImageFileCoreAsync(id); }
        catch (Exception error) when (error is not OperationCanceledException) { Services.Logger.Write($"云端预览失败：{error}"); throw; }
        finally { gate.Release(); }
    }

    private async Task<string> OriginalImageFileCoreAsync(string id)
    {
        // The garment, client, scope and output naming are captured up front. Every later await is
        // followed by CheckIdentity, so a switch of product or account during the download cannot
        // mix values from two products.
        CheckIdentity();
        var selectedGarment = _garment;
        var selectedClient = _client;
        var selectedScope = _scope;
        var token = _lifetime.Token;
        var outputRoot = App.ResolveOutputDirectory();
        var outputGroup = DetailProductGroupName;
        var outputProduct = Heading.Text;
        // Sample data has no server records, so there is nothing to fetch.
        if (_demo) throw new InvalidOperationException("此样例没有可打开的原图文件。");
        var record = _records.FirstOrDefault(item => Id(item) == id);
        // A default JsonElement means the record is not in the loaded list, so it is fetched by id
        // from the server.
        if (record.ValueKind != JsonValueKind.Object)
        {
            record = await selectedClient!.SendAsync(
                System.Net.Http.HttpMethod.Get,
                "garments/" + Uri.EscapeDataString(selectedGarment!) + "/records/" + Uri.EscapeDataString(id),
                null, token);
            CheckIdentity();
        }
        var asset = Payload(record);
        var contentType = Text(asset, "content_type");
        // Any content type not listed, including a missing one, is saved as .png.
        var extension = contentType switch
        {
            "image/jpeg" => ".jpg",
            "image/webp" => ".webp",
            "image/gif" => ".gif",
            "video/mp4" => ".mp4",
            _ => ".png"
        };
        var expectedHash = Text(asset, "sha256");
        var productPath = GarmentImageOutput.FilePath(outputRoot, outputGroup, outputProduct, record);
        // Videos always resolve to the output video path. Images go to the product output path
        // when there is one, else to the per-scope originals cache, so the same id can land in
        // different folders by type.
        var cachePath = extension == ".mp4"
            ? GarmentVideoOutput.FilePath(outputRoot, selectedGarment, id)
            : productPath is not null ? productPath
            : Path.Combine(AppPaths.RootDirectory, "garment-cache", selectedScope, "originals", id + extension);
        // A cached file is reused only when its SHA-256 matches the record's hash. A mismatched or
        // partial file falls through and is replaced.
        if (File.Exists(cachePath))
        {
            await using var existing = File.OpenRead(cachePath);
            var existingHash = Convert.ToHexString(await SHA256.HashDataAsync(existing, token));
            CheckIdentity();
            if (existingHash.Equals(expectedHash, StringComparison.OrdinalIgnoreCase)) return cachePath;
        }
        // Before downloading a video, the copy in the scope cache is tried. It counts only if its
        // hash verifies.
        if (extension == ".mp4" && await GarmentVideoOutput.CopyVerifiedAsync(
            Path.Combine(AppPaths.RootDirectory, "garment-cache", selectedScope, id + extension),
            cachePath, expectedHash, token))
        {
            CheckIdentity();
            return cachePath;
        }
        // Product images take the output path and are also passed the scope cache path. Other
        // images and unverified videos are downloaded straight to the cache path.
        if (extension != ".mp4" && productPath is not null)
            await GarmentImageOutput.GetAsync(cachePath, Path.Combine(
                    AppPaths.RootDirectory, "garment-cache", selectedScope, "originals", id + extension),
                expectedHash, ct => selectedClient!.DownloadAsync(selectedGarment!, id, ct),
                token);
        else await GarmentAssetCache.GetAsync(cachePath, expectedHash,
            ct => selectedClient!.DownloadAsync(selectedGarment!, id, ct), token);
        CheckIdentity();
        return cachePath;
    }

    private Task<string> CachedAssetFileAsync(string garment, JsonElement asset, CancellationToken? cancellationToken = null)
    {
        var client = _client!;
        var token = cancellationToken ?? _lifetime.Token;
        var payload = Payload(asset);
        var extension = Text(payload, "content_type") switch
        {
            "image/jpeg" => ".jpg",
            "image/webp" => ".webp",
            _ => ".png"
        };
        // The product output path is used only for the garment currently open. Assets of other
        // garments always go to the scope originals cache.
        var path = garment == _garment ? ProductImageOutputPath(asset) ??
                Path.Combine(AppPaths.RootDirectory, "garment-cache",
                    _scope, "originals", Id(asset) + extension)
            : Path.Combine(AppPaths.RootDirectory, "garment-cache",
                _scope, "originals", Id(asset) + extension);
        return GarmentAssetCache.GetAsync(path, Text(payload, "sha256"),
            token => client.DownloadAsync(garment, Id(asset), token), token);
    }

    private static Task<string> CachedThumbnailFileAsync(CloudGarmentClient client, string scope, string garment, JsonElement asset, CancellationToken ct)
        => GarmentThumbnailCache.GetAsync(Path.Combine(AppPaths.RootDirectory, "garment-cache", scope, "thumbnails"),
            garment, Id(asset), Text(Payload(asset), "sha256"), token => client.DownloadThumbnailAsync(garment, Id(asset), token), ct);

    private async Task SeedUploadedAssetAsync(string file, JsonElement asset)
    {
        CheckIdentity();
        var payload = Payload(asset);
        var extension = Text(payload, "content_type") switch
        {
            "image/jpeg" => ".jpg",
            "image/webp" => ".webp",
            _ => ".png"
        };
        // The upload is seeded into the cache under the asset's id. A later open can then reuse it
        // once its hash matches, instead of downloading it again.
        var path = Path.Combine(AppPaths.RootDirectory, "garment-cache",
            _scope, "originals", Id(asset) + extension);
        await GarmentVideoOutput.CopyVerifiedAsync(file, path,
            Text(payload, "sha256"), _lifetime.Token);
    }

    private async Task RunPreviewAsync(Func<Task> action)
    {
        try
        {
            CheckIdentity();
            await action();
        }
        catch (Exception exception) { Message(exception.Message, InfoBarSeverity.Error); }
    }

    private static void OpenSystemFile(string path)
    {
        if (!File.Exists(path))
            throw new FileNotFoundException("原图文件不存在，请刷新后重试。", path);
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }

#if false // second copy: GarmentLibraryPage.CloudLibraryCards.cs builds OpenLookWorkspaceAsync
    private async Task OpenLookWorkspaceAsync(string board, string title, bool photo)
        => await RunAsync(async () =>
        {
            var garment = _garment!;
            if (_client is not { } client)
                throw new InvalidOperationException("请先选择商品。");
            if (OutfitLookContext.FromGarment(_demo
                ? DemoAssetSeeder.LoadGarment(client.AppId, garment)
                : await client.GetGarmentAsync(garment)) is not { } context)
                throw new InvalidOperationException("这件商品的原始档案暂时不可用，请刷新后重试。");
            MainWindow.Current?.NavigateToOutfit(board, title, context, photo);
        }, true);
#endif

    private async Task FillVideoPosterAsync(Image image, TextBlock status, string id, string garment)
    {
        var request = _productViews.Current;
        var ct = ProductReadToken;
        try
        {
            await _posterGate.WaitAsync(ct);
            try
            {
                // The view may have changed while waiting on the gate. If so, this poster request
                // is dropped.
                if (!ReferenceEquals(_productViews.Current, request)) return;
                var path = GarmentVideoOutput.FilePath(App.ResolveOutputDirectory(), garment, id);
                // The output folder is checked first, then the scope cache. If neither holds the
                // video, nothing is downloaded and the user is prompted to click.
                if (!File.Exists(path))
                    path = Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, id + ".mp4");
                if (!File.Exists(path))
                {
                    status.Text = "点击加载并播放";
                    return;
                }
                // Poster creation runs off the UI thread. The view is checked again afterwards
                // before UI elements are touched.
                var poster = await Task.Run(() => GarmentVideoOutput.CreatePosterAsync(path, ct), ct);
                CheckIdentity();
                if (!ReferenceEquals(_productViews.Current, request)) return;
                if (poster is not null) image.Source = new BitmapImage(new Uri(poster));
                status.Text = poster is not null ? "点击播放" : "封面暂不可用 · 点击播放";
            }
            finally { _posterGate.Release(); }
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            // The error text is shown only if the same view is still current, so it cannot
            // overwrite a newer product's status.
            if (ReferenceEquals(_productViews.Current, request))
                status.Text = "封面暂不可用 · 点击播放";
            Services.Logger.Write("商品视频封面：" + exception.Message);
        }
    }

    private void DisposeVideoPlayers()
    {
        foreach (var player in _videoPlayers.Values) player.Dispose();
        _videoPlayers.Clear();
    }

    private void ShowLibrary()
    {
        // The view is remembered before being cancelled, and players are disposed before the
        // garment is cleared.
        RememberProductView();
        _productViews.Cancel();
        DisposeVideoPlayers();
        _timer.Stop();
        _garment = null;
        _archived = false;
        _selected.Clear();
        LibraryPanel.Visibility = Visibility.Visible;
        DetailPanel.Visibility = Visibility.Collapsed;
        BackButton.Visibility = Visibility.Collapsed;
        RenameButton.Visibility = DeleteButton.Visibility = RestoreButton.Visibility = Visibility.Collapsed;
        Heading.Text = "商品库";
        Subtitle.Text = "团队共享商品资料，搭配、模特图和视频归入同一商品。";
        UpdateProductNavigation();
    }

    private void BackClick(object sender, RoutedEventArgs e)
    {
        if (!_busy)
        {
            ShowLibrary();
            // Cover changes made in the detail view are only reflected in the grid after
            // returning, so the grid is re-rendered once here.
            if (_productCoverChanged)
            {
                _productCoverChanged = false;
                RenderProducts(false);
            }
        }
    }

    private async void ProductClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is FrameworkElement { Tag: JsonElement product })
            await RunNavigationAsync(() => OpenProductAsync(product));
    }

    private void SearchChanged(object sender, TextChangedEventArgs e)
    {
        // A new search resets the visible count to the first 30 items.
        _productDisplayLimit = 30;
        // This handler can fire during XAML initialization, before the list exists.
        if (ProductsList is not null) RenderProducts(false);
    }

    private async void RefreshClick(object sender, RoutedEventArgs e)
        => await RunAsync(InitializeAsync, false);

#if false // second copy: Edit (.ProductEdit.cs, which the rename button's EditClick runs) changes the name with the group and target scope
    private async void RenameClick(object sender, RoutedEventArgs e)
    {
        if (_demo || _garment is null) return;
        await RunAsync(async () =>
        {
            // The library revision and garment are captured before the dialog. If either changes
            // while it is open, the rename is dropped.
            var authority = _libraryRevision;
            var productAuthority = _garment!;
            if (!EditRequestAuthority.Accepts(_garment, productAuthority)) return;
            var product = _products.FirstOrDefault(item => Text(item, "garment_id") == productAuthority);
            if (product.ValueKind != JsonValueKind.Object) return;
            var name = await InputDialog.ShowAsync(XamlRoot, "商品名称", "同名提醒会在保存后显示，数字 ID 保持不变。",
                Text(product, "product_name"), 120, false, _ =>
                {
                    // The name is rejected if it is blank or matches another product's name,
                    // ignoring case and surrounding spaces. The product's own current name is
                    // allowed.
                    var trimmed = _.Trim();
                    return EditRequestAuthority.Accepts(_garment, productAuthority) &&
                        !string.IsNullOrWhiteSpace(trimmed) &&
                        !_products.Any(item => Text(item, "garment_id") != productAuthority &&
                            string.Equals(Text(item, "product_name").Trim(), trimmed,
                                StringComparison.OrdinalIgnoreCase));
                });
            CheckIdentity();
            if (authority != _libraryRevision || name is null ||
                !EditRequestAuthority.Accepts(_garment, productAuthority)) return;
            var updated = await _client!.RenameAsync(productAuthority, name.Trim());
            CheckIdentity();
            ReplaceProduct(updated);
            // The product is reopened only if it is still the one being viewed.
            if (_garment == updated.GetProperty("garment_id").GetString())
                await OpenProductAsync(updated);
            Message("商品信息已保存，拍摄和模特图像仍归这个商品。", InfoBarSeverity.Success);
        }, true);
    }
#endif

    private async void DeleteClick(object sender, RoutedEventArgs e)
    {
        if (_demo || _garment is null) return;
        // No awaiting-confirmation task may be left pointing at a stopped product.
        if (_pending.Any(x => x.Garment == _garment)) { Message("这个商品还有待确认任务，请先确认任务结果再删除。", InfoBarSeverity.Warning); return; }
        await RunAsync(async () =>
        {
            var authority = _libraryRevision;
            var productAuthority = _garment!;
            if (!EditRequestAuthority.Accepts(_garment, productAuthority)) return;
            // The confirmation key includes the product and revision, so a decision applies only
            // to this product at this revision.
            if (await ConfirmContentDeletionAsync(XamlRoot,
                    "product-archive:" + productAuthority + ":" + _libraryRevision.ToString(CultureInfo.InvariantCulture),
                    "停用商品并隐藏图片？",
                    string.Format("停用不会删除档案；恢复它将使用同一个数字 ID，并回到{0}。",
                        Status.StatusText("ready"))) != ContentDeletionDecision.Delete) return;
            // The revision is checked again after the dialog, because the library may have changed
            // while it was open.
            if (authority != _libraryRevision || !EditRequestAuthority.Accepts(_garment, productAuthority)) return;
            CheckIdentity();
            var updated = await _client!.SetArchivedAsync(productAuthority, true);
            CheckIdentity();
            ReplaceProduct(updated);
            if (_garment == updated.GetProperty("garment_id").GetString())
                FillProductDialog(updated, RenameButton.Visibility, DeleteButton.Visibility, RestoreButton.Visibility);
            Message("商品已停用，可在“已停用”中恢复。", InfoBarSeverity.Success);
        }, true);
    }

    private async void RestoreClick(object sender, RoutedEventArgs e)
    {
        if (_demo || _garment is null) return;
        await RunAsync(async () =>
        {
            var restored = await _client!.SetArchivedAsync(_garment, false, _lifetime.Token);
            CheckIdentity();
            ReplaceProduct(restored);
            // This switches the filter back to active products, since the restored product is no
            // longer archived.
            ProductState.SelectedIndex = 0;
            await OpenProductAsync(restored);
            Message("商品已恢复，原数字 ID 和内容资产继续使用。", InfoBarSeverity.Informational);
        }, true);
    }

    private void ReplaceProduct(JsonElement product)
    {
        // Bumping the revision invalidates any rename or archive dialog that is still pending.
        _libraryRevision++;
        _products.RemoveAll(x => Text(x, "garment_id") == Text(product, "garment_id"));
        // The updated product replaces any existing entry with the same garment_id and moves to
        // the top.
        _products.Insert(0, product);
        RenderProducts(false);
        SynchronizeLibraryAsync();
    }

    private async void AddClick(object sender, RoutedEventArgs e)
    {
        await ShowProductImportSourceAsync(null);
    }

    private async void UploadClick(object sender, RoutedEventArgs e)
    {
        if (_garment is not null) await ShowProductImportSourceAsync(_garment);
    }

    private void CountChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        // A cleared box (NaN) returns to its default: 1 for outfits per style, otherwise 5.
        // Fractions are floored, for example 3.7 becomes 3.
        if (double.IsNaN(sender.Value)) sender.Value = sender == OutfitsPerStyle ? 1 : 5;
        else if (sender.Value != Math.Floor(sender.Value)) sender.Value = Math.Floor(sender.Value);
        // The value-changed event can fire before the generate button exists.
        if (GenerateButton is not null) SetEnabled();
    }
}
