/*
 * Loads the garment library page either from a local JSON fixture or from the signed-in cloud
 * account, then serves gallery previews and guards a confirmation dialog. InitializeAsync takes
 * the fixture branch when an environment variable names a file: it fills products, groups, records
 * and images straight from JSON and sets _demo, so that PreviewAsync later returns those in-memory
 * images. Otherwise it derives a scope from the base URL and token, clears per-account state when
 * that scope changes, and builds a new client. It then shows the cached lists first and starts
 * synchronization in the background. PreviewAsync snapshots the garment, scope, client and view
 * request, and discards any result once one of them has changed during an await.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.System;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using CommunityToolkit.Mvvm.Input;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Platform.Windows;
using System.Runtime.InteropServices;
using Windows.UI.Core;
using Microsoft.UI.Dispatching;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    async Task InitializeAsync()
    {
        _libraryRevision++;
        var fixturePath = Environment.GetEnvironmentVariable("AIVIDEO_GARMENT_UI_FIXTURE");
        if (!string.IsNullOrWhiteSpace(fixturePath))
        {
            using var document = JsonDocument.Parse(await File.ReadAllTextAsync(fixturePath));
            _demo = true;
            var root = document.RootElement;
            // The viewport is given in logical pixels and scaled by RasterizationScale; for
            // example, width 1280 at scale 1.5 becomes 1920, and without a XamlRoot the scale is
            // 1. The presenter is restored first so the window leaves the maximized state before
            // resizing.
            if (root.TryGetProperty("viewport", out var viewport) && App.Window is { } window)
            {
                (window.AppWindow.Presenter as OverlappedPresenter)?.Restore();
                var scale = XamlRoot?.RasterizationScale ?? 1;
                window.AppWindow.Resize(new SizeInt32(
                    (int)(viewport.GetProperty("width").GetInt32() * scale),
                    (int)(viewport.GetProperty("height").GetInt32() * scale)));
            }
            else (App.Window?.AppWindow.Presenter as OverlappedPresenter)?.Maximize();
            // Each element is cloned so it stays valid after the using declaration disposes the
            // JsonDocument at the end of this branch.
            _products = root.GetProperty("products").EnumerateArray().Select(x => x.Clone()).ToList();
            if (root.TryGetProperty("groups", out var groups)) _productGroups = groups.EnumerateArray().Select(x => x.Clone()).ToList();
            RenderGroupFilter();
            _records = root.GetProperty("records").EnumerateArray().Select(x => x.Clone()).ToList();
            if (root.TryGetProperty("material_packages", out var packages)) _materialPackages = packages.EnumerateArray().Select(x => x.Clone()).ToList();
            // Each property of catalog_records becomes a key holding its array; a key already
            // present is overwritten.
            if (root.TryGetProperty("catalog_records", out var catalogs))
                foreach (var item in catalogs.EnumerateObject())
                    _catalogRecords[item.Name] = item.Value.EnumerateArray().Select(x => x.Clone()).ToList();
            if (root.TryGetProperty("pending", out var pending))
                _pending = JsonSerializer.Deserialize<List<PendingRequest>>(pending) ?? new();
            // Image ids map to URIs, and these bitmaps are what PreviewAsync returns in demo mode.
            foreach (var item in root.GetProperty("images").EnumerateObject()) _images[item.Name] = new BitmapImage(new Uri(item.Value.GetString()!));
            RenderProducts();
            // The first product opens unless START_LIBRARY is "1", which leaves the library list
            // showing.
            if (_products.Count > 0 && Environment.GetEnvironmentVariable("AIVIDEO_GARMENT_UI_START_LIBRARY") != "1")
                await OpenProductAsync(_products[0]);
            Message("离线界面验收样例 · 未连接云端 · 不生成、不收费", InfoBarSeverity.Informational);
            if (Environment.GetEnvironmentVariable("AIVIDEO_GARMENT_ATTRIBUTES_PREVIEW_OPEN") == "1" && AttributeClient() is not null)
            {
                if (App.Window is { } previewWindow) previewWindow.Title = "示例工作室 · 商品基础属性核对（本地试做）";
                await ShowBasicAttributesAsync();
            }
            // The replays run as discarded tasks, so initialization returns without waiting for
            // them.
            if (root.TryGetProperty("gallery_layout_replay", out var galleryReplay)) _ = ReplayGalleryLayoutAsync(galleryReplay.Clone());
            if (root.TryGetProperty("group_selection_replay", out var selectionReplay)) _ = ReplayGroupSelectionAsync(selectionReplay.Clone());
            if (root.TryGetProperty("completion_replay", out var completionReplay)) _ = ReplayBoardCompletionsAsync(completionReplay.Clone());
            if (root.TryGetProperty("product_import_preview", out var preview))
            {
                var single = preview.TryGetProperty("IsSingleProduct", out var singleFlag) && singleFlag.GetBoolean();
                _ = ShowSupplierImportAsync(null, single, null, JsonSerializer.Deserialize<SupplierImportPlan>(preview));
            }
            // Returning here keeps fixture mode away from settings, the token and the network
            // client.
            return;
        }
        var settings = Services.Settings;
        // The base URL is taken from the environment variable first, then from settings, then from
        // the built-in default.
        var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL");
        if (string.IsNullOrWhiteSpace(baseUrl)) baseUrl = settings.CloudBaseUrl;
        if (string.IsNullOrWhiteSpace(baseUrl)) baseUrl = "https://lab.example:18444/cloud";
        var token = settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            // The private view is cleared before throwing, so nothing from an earlier session
            // stays visible.
            ClearPrivateView();
            throw new InvalidOperationException("请先从左下角登录账号，再刷新商品库。");
        }
        // The scope is the SHA-256 of the base URL and token joined by a newline, as hex, cut to
        // its first ModelPhotoPageSize characters. Changing either the server or the token
        // therefore gives a different scope.
        var scope = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{baseUrl}\n{token}")))[..ModelPhotoPageSize];
        // On a scope change, images, records, pending requests and group activity from the
        // previous account are dropped, and the library view is shown.
        if (_scope != scope) { _images.Clear(); _productCoverImages.Clear(); _records.Clear(); _garment = null; _directorAvailable = false; _pending.Clear(); _groupActivity.Clear(); ShowLibrary(); }
        _scope = scope;
        _boardOrder = null;
        RememberProductView();
        _productViews.Cancel();
        _client = new(Services.HttpClient, baseUrl, token, Path.Combine(AppPaths.RootDirectory, "garment-cache", "metadata"), Services.Logger.Write);
        // When a garment is still open, a new view request is begun under the current scope and
        // refreshed with the new client in the background.
        if (_garment is not null)
        {
            var view = _productViews.Begin(_scope, _garment, _lifetime.Token);
            SetEnabled();
            _ = RefreshProductViewAsync(_client, view);
        }
        // The journal replaces _pending wholesale; a null deserialization gives an empty list.
        if (File.Exists(JournalFile)) _pending = JsonSerializer.Deserialize<List<PendingRequest>>(await File.ReadAllTextAsync(JournalFile)) ?? new();
        // Only InvalidOperationException is caught here: the drafts fall back to empty and
        // initialization continues with a warning.
        try { _directorDrafts = DirectorJournal.Read(); }
        catch (InvalidOperationException ex)
        {
            _directorDrafts = new();
            Services.Logger.Write("本地搭配方案记录读取失败，原文件保留：" + ex);
            Message("本地搭配方案记录无法读取，原文件已保留；商品库仍可使用。", InfoBarSeverity.Warning);
        }
        // Both cached lists are read in parallel, and the results keep the array order, so
        // local[0] holds garments and local[1] holds groups. A null result becomes an empty list.
        var local = await Task.WhenAll(new[] { "garments", "garment-groups" }.Select(path => _client.ReadCachedListAsync(path, _lifetime.Token)));
        CheckIdentity();
        _products = local[0]?.Items ?? new();
        _productGroups = local[1]?.Items ?? new();
        RenderGroupFilter();
        RenderProducts();
        // Cached data is rendered before synchronization starts, so the library appears without
        // waiting for the network.
        _ = SynchronizeLibraryAsync();
        // Unlike the fixture replays, this probe replay is awaited before initialization finishes.
        var probe = Environment.GetEnvironmentVariable("AIVIDEO_GROUP_SELECTION_PROBE");
        if (!string.IsNullOrWhiteSpace(probe))
        {
            using var document = JsonDocument.Parse(await File.ReadAllTextAsync(probe));
            await ReplayGroupSelectionAsync(document.RootElement.Clone());
        }
    }

    async Task<Microsoft.UI.Xaml.Media.Imaging.BitmapImage?> PreviewAsync(string id, bool sharp)
    {
        // In demo mode the lookup is by id only; sharp is ignored, and a missing id gives null.
        if (_demo) return _images.GetValueOrDefault(id);
        // These snapshots are compared after each await, so a preview finishing after a product,
        // account or view switch returns null instead of being remembered.
        var garment = _garment;
        var scope = _scope;
        var viewClient = _client;
        var viewRequest = _productViews.Current;
        var viewToken = ProductReadToken;
        var record = _records.FirstOrDefault(x => Id(x) == id);
        // A record that is not found is a default JsonElement whose ValueKind is Undefined, so it
        // also yields null.
        if (garment is null || viewClient is null || record.ValueKind != JsonValueKind.Object) return null;
        // The key includes the record's sha256, so a changed payload hash misses old entries. The
        // ":orig" suffix marks 800-pixel decodes of local originals, while the plain key holds
        // 400-pixel thumbnails.
        var localKey = scope + ":" + garment + ":" + id + ":" + Text(Payload(record), "sha256");
        // Retained entries can fail TryGetTarget, and in that case the image is loaded again
        // below.
        if (sharp && _galleryPreviews.TryGetValue(localKey + ":orig", out var localRetained) && localRetained.TryGetTarget(out var localBitmap)) return localBitmap;
        if (_galleryPreviews.TryGetValue(localKey, out var focusedRetained) && focusedRetained.TryGetTarget(out var focusedBitmap)) return focusedBitmap;
        try
        {
            // Failures decoding the local original, other than cancellation, are swallowed, and
            // the code falls back to the cached thumbnail.
            if (sharp && LocalOriginalPath(record, scope, true) is { } localOriginal)
            {
                try
                {
                    using var stream = File.OpenRead(localOriginal); using var random = stream.AsRandomAccessStream(); var bitmap = new BitmapImage { DecodePixelWidth = 800 };
                    await bitmap.SetSourceAsync(random); if (_garment != garment || _scope != scope || !ReferenceEquals(viewClient, _client) || (viewRequest is not null && !_productViews.IsCurrent(viewRequest))) return null;
                    RememberGalleryPreview(localKey + ":orig", bitmap); return bitmap;
                }
                catch (OperationCanceledException) { throw; } catch { }
            }
            var path = await CachedThumbnailFileAsync(viewClient, scope, garment, record, viewToken);
            // The thumbnail is checked twice, after the file is fetched and again after decoding,
            // because either await can outlast a view switch.
            if (_garment != garment || _scope != scope || !ReferenceEquals(viewClient, _client) || (viewRequest is not null && !_productViews.IsCurrent(viewRequest))) return null;
            using var stream2 = File.OpenRead(path); using var random2 = stream2.AsRandomAccessStream();
            var focused = new BitmapImage { DecodePixelWidth = 400 };
            await focused.SetSourceAsync(random2);
            if (_garment != garment || _scope != scope || !ReferenceEquals(viewClient, _client) || (viewRequest is not null && !_productViews.IsCurrent(viewRequest))) return null;
            RememberGalleryPreview(localKey, focused);
            return focused;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception exception) { Message("部分预览图加载失败：" + exception.Message, InfoBarSeverity.Warning); return null; }
    }

    async Task<bool> MaterialConfirmAsync(string title, object content, string button)
    {
        // A second call while a dialog is open returns false at once. The finally block clears the
        // flag even if ShowAsync throws, and only the Secondary result counts as confirmation.
        if (_materialDialogOpen) return false;
        _materialDialogOpen = true;
        try { return await ProductDialog(title, content, button).ShowAsync() == ContentDialogResult.Secondary; }
        finally { _materialDialogOpen = false; }
    }
}
