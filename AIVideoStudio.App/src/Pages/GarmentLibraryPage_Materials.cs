/*
 * Drives the outfit-material tab: it lists the cloud material packages for the current garment,
 * starts paid outfit recognition and extraction, and finishes extracted white-background atlases
 * locally by cutting them into cells, uploading each cell and linking it back to its package item.
 * User actions enter through RunMaterialActionAsync, and package lists reload through
 * LoadMaterialPackagesAsync, which one semaphore serializes. Shared sets keyed by board id
 * (_materialRecognizing, _materialSubmitting) block concurrent jobs on one board. Sets keyed by
 * atlas id (_materialFinalizing, _materialSaveErrors) keep one background save per atlas and hold
 * failed ones until a retry. After each server call, CheckIdentity and a garment comparison drop
 * results that arrive after the user has switched products.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Maps a few fixed action labels to alternative button text; any other label is shown as
    /// given, wrapped and centred.
    /// </summary>
    private static TextBlock MaterialActionContent(string label)
        => new()
        {
            Text = label switch { "提取完成" => "查看搭配素材", "一键抽取搭配 · 50分" => "提取搭配素材 · 50分", "重试提取 · 免费" => "重试识别 · 免费", _ => label },
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            FontSize = 12
        };
    /// <summary>
    /// Returns an empty array for a non-object package or one without "items". Entries whose
    /// "deleted" text is "true", "True" or "1" are left out, and each kept entry is cloned so it
    /// stays usable after its JsonDocument is disposed.
    /// </summary>
    private static JsonElement[] MaterialEntries(JsonElement p)
        => p.ValueKind == JsonValueKind.Object && p.TryGetProperty("items", out var items)
            ? items.EnumerateArray().Where(i => Text(i, "deleted") is not ("true" or "True" or "1")).Select(i => i.Clone()).ToArray() : [];
    /// <summary>
    /// Any state not listed, including a missing one, falls through to the generic cloud-processing
    /// text.
    /// </summary>
    private static string MaterialState(JsonElement i) => Text(i, "state") switch
    {
        "SUCCEEDED" => "已完成",
        "DRAFT" => "待提取",
        "FAILED" => "失败，可重试",
        "LOCATING" => "白底已生成，正在定位素材",
        "LOCATION_FAILED" => "定位失败，可免费重试",
        "ATLAS_READY" => "正在裁剪保存（不收费）",
        "RESULT_UNKNOWN" => "结果待确认",
        _ => "云端处理中"
    };
    private static string MaterialCategoryLabel(string category)
        => category switch { "MODEL" => "模特", "UPPER" or "TOP" => "上装", "LOWER" or "BOTTOM" => "下装", "INNER" => "内搭", "SHOES" => "鞋履", "BAG" => "包袋", "ACCESSORY" => "配饰", "DRESS" or "FULL_BODY" => "连身服装", _ => "其他素材" };
    private static ComboBox MaterialCategoryPicker(string current)
    {
        // Normalises alias codes (UPPER→TOP, LOWER→BOTTOM, FULL_BODY→DRESS) so a package using the
        // alias still preselects the matching entry.
        current = current switch { "UPPER" => "TOP", "LOWER" => "BOTTOM", "FULL_BODY" => "DRESS", _ => current };
        var picker = new ComboBox { Header = "分类" };
        foreach (var category in MaterialCategories)
        {
            var item = new ComboBoxItem { Content = MaterialCategoryLabel(category), Tag = category };
            picker.Items.Add(item);
            if (category == current) picker.SelectedItem = item;
        }
        // A code that matches no category gets a fixed fallback index instead of an empty
        // selection.
        if (picker.SelectedItem is null) picker.SelectedIndex = 6;
        return picker;
    }
    private static string MaterialCategoryCode(ComboBox picker)
        => (picker.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "ACCESSORY";
    private void ClearMaterials()
    {
        _materialPackages.Clear(); _materialPackageId = null;
        _materialSignature = ""; _materialRenderedPackage = null;
        _materialBoardButtons.Clear(); _materialExtractionAction = null;
        _materialRecognitionFailed.Clear();
    }
    private Button MaterialButton(string label, Func<Task> action)
    {
        var button = new Button { Content = label, Style = (Style)Resources["GarmentSecondaryButton"] };
        // Every material button routes through RunMaterialActionAsync, so busy checks and error
        // reporting are the same for all of them.
        button.Click += async (_, _) => await RunMaterialActionAsync(action);
        return button;
    }
    private async Task RunMaterialActionAsync(Func<Task> action)
    {
        // While product data is still syncing, the action is skipped with an informational note
        // instead of running against a half-loaded product.
        if (_productViews.Loading)
        {
            Message("商品资料正在同步，可继续浏览或切换商品。", InfoBarSeverity.Informational);
            return;
        }
        try
        {
            CheckIdentity();
            await action();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            Message(error.Message, InfoBarSeverity.Error);
        }
    }
    private void ApplyMaterialsLayout()
    {
        if (MaterialsPanel == null) return;
        // The materials take the place of the gallery on the last tab.
        bool visible = ContentTabs.SelectedIndex == 3;
        RenderCatalogPair();
        MaterialsPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        GalleryScroll.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
        // ContentEmpty is only forced hidden here; when leaving the tab its visibility is left to
        // other code.
        if (visible) ContentEmpty.Visibility = Visibility.Collapsed;
        SourcePanel.Visibility = ActionPanel.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
        if (visible)
        {
            _styleDrawerOpen = false;
            StyleDrawerButton.Visibility = StyleDrawerBackdrop.Visibility = Visibility.Collapsed;
        }
        // On the materials tab the content moves to column 0 and spans all three columns, while
        // the source and action columns shrink to zero width. Otherwise it returns to column 1 and
        // ApplyDetailLayout restores the widths from the panel's current size.
        Grid.SetColumn(ContentPanel, !visible ? 1 : 0);
        Grid.SetColumnSpan(ContentPanel, visible ? 3 : 1);
        if (visible) { SourceColumn.Width = new(0); ActionColumn.Width = new(0); }
        else ApplyDetailLayout(DetailPanel.ActualWidth);
    }
    private async Task LoadMaterialPackagesAsync()
    {
        if (_garment is null) return;
        // Garment, client, product request and token are captured before waiting on
        // _materialRefresh. A load that started for one product can then recognise, by comparing
        // the captured request with ReadIdentity(), that the user has moved on, and return without
        // touching the list.
        string garment = _garment;
        var client = _client;
        var request = _productViews.Current;
        var ct = ProductReadToken;
        await _materialRefresh.WaitAsync(ct);
        try
        {
        if (request != ReadIdentity()) return;
        // Demo mode does not fetch; it re-renders whatever packages are already held in memory.
        if (!_demo)
        {
            var page = await client.MaterialPackagesAsync(garment, ct);
            CheckIdentity();
            if (request != ReadIdentity()) return;
            _materialPackages = [.. page.GetProperty("items").EnumerateArray().Select(x => x.Clone())];
            // An ATLAS_READY package (extracted, its cells not yet cut and saved) is finished in the
            // background, unless its last save failed: RetryMaterialSaveAsync clears that error and
            // reloads to start it again. _materialFinalizing keeps one run per atlas.
            foreach (var undelivered in _materialPackages.Where(p => Text(p, "state") == "ATLAS_READY"
                                                                     && !_materialSaveErrors.ContainsKey(Text(p, "atlas_asset_id"))))
                if (_materialFinalizing.Add(Text(undelivered, "atlas_asset_id"))) _ = FinishMaterialAtlasAsync(garment, undelivered);
        }
        // Keeps the selected package if it is still in the list, otherwise selects the first
        // package, or none for an empty list.
        if (_materialPackageId == null || !_materialPackages.Any(p => Text(p, "package_id") == _materialPackageId))
            _materialPackageId = _materialPackages.Select(p => Text(p, "package_id")).FirstOrDefault();
        await RenderMaterialsAsync();
        UpdateMaterialActions();
        }
        finally { _materialRefresh.Release(); }
    }
    /// <summary>
    /// Runs without being awaited, started from LoadMaterialPackagesAsync. On success it reloads
    /// the garment's records only if the same garment is still open.
    /// </summary>
    private async Task FinishMaterialAtlasAsync(string garment, JsonElement package)
    {
        try
        {
            await SaveAtlasCellsAsync(garment, package);
            CheckIdentity();
            if (_garment == garment) await LoadRecordsAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            Services.Logger.Write("素材裁剪保存失败：" + error);
            // The error is stored under the atlas id, and while it is stored
            // LoadMaterialPackagesAsync will not restart this atlas. That lets a failing save stop
            // instead of looping, until RetryMaterialSaveAsync removes the entry.
            _materialSaveErrors[Text(package, "atlas_asset_id")] = error.Message;
            Message("素材保存失败，可免费重试：" + error.Message, InfoBarSeverity.Warning);
            _materialSignature = "";
            if (_garment == garment) await RenderMaterialsAsync();
        }
        finally
        {
            // Removing the atlas id in finally, on success or failure, is what allows a later load
            // to start this atlas again.
            _materialFinalizing.Remove(Text(package, "atlas_asset_id"));
            UpdateMaterialActions();
        }
    }
    private async Task OpenMaterialsAsync(string board) => await RunMaterialActionAsync(async () =>
    {
        // If the board already has a package with visible entries, it is opened on the materials
        // tab without recognising or charging again.
        var existing = _materialPackages.LastOrDefault(p => Text(p, "board_id") == board);
        if (existing.ValueKind == JsonValueKind.Object && MaterialEntries(existing).Length > 0)
        { _materialPackageId = Text(existing, "package_id"); ContentTabs.SelectedIndex = 3; await LoadMaterialPackagesAsync(); return; }
        if (_demo) { Message("离线验收不调用识别、不收费。", InfoBarSeverity.Informational); return; }
        if (!await ConfirmOutfitExtractionAsync()) return;
        string current = board;
        // The demo check and the confirmation come before the board is added to
        // _materialRecognizing, so returning early leaves no busy flag behind. A second click
        // while recognition runs only shows a wait message.
        if (!_materialRecognizing.Add(current)) { Message("正在识别，请稍候。", InfoBarSeverity.Informational); return; }
        string garment = _garment!;
        UpdateMaterialActions();
        try
        {
            Message("正在识别可提取素材，识别不收费…", InfoBarSeverity.Informational);
            var package = await _client.PrepareMaterialsAsync(garment, current);
            CheckIdentity();
            // A garment switch during the call becomes a cancellation, which
            // RunMaterialActionAsync swallows; the catch below still marks the board as failed.
            if (_garment != garment) throw new OperationCanceledException();
            // Each board keeps at most one package locally: the old one is replaced by the fresh
            // result.
            _materialPackages.RemoveAll(p => Text(p, "board_id") == current);
            _materialPackages.Add(package); _materialPackageId = Text(package, "package_id"); ContentTabs.SelectedIndex = 3;
            _materialRecognitionFailed.Remove(current);
            await LoadMaterialPackagesAsync();
            var drafts = MaterialEntries(package).Where(i => Text(i, "state") == "DRAFT").ToArray();
            // Passing confirmed: true skips a second confirmation, because the user already
            // accepted the charge above.
            if (drafts.Length > 0) await SelectExtractionAsync(package, drafts, true);
            else Message(Text(package, "state") == "FAILED" ? "识别失败：" + Text(package, "error") : "识别仍在处理中，稍后可免费重试识别。", InfoBarSeverity.Warning);
        }
        catch { _materialRecognitionFailed.Add(current); throw; }
        finally { _materialRecognizing.Remove(current); UpdateMaterialActions(); }
    });
    private async Task RetryMaterialSaveAsync(JsonElement package)
    {
        _materialSaveErrors.Remove(Text(package, "atlas_asset_id"));
        _materialSignature = "";
        await LoadMaterialPackagesAsync();
    }
    /// <summary>
    /// Same guarded recognition as OpenMaterialsAsync, but it throws when the board is busy, uses
    /// the page lifetime token and returns the package for the caller to handle.
    /// </summary>
    private async Task<JsonElement> PrepareMaterialPackageAsync(string board)
    {
        if (!_materialRecognizing.Add(board)) throw new InvalidOperationException("正在识别，请稍候。");
        var garment = _garment!; UpdateMaterialActions();
        try
        {
            var package = await _client.PrepareMaterialsAsync(garment, board, _lifetime.Token);
            CheckIdentity(); if (_garment != garment) throw new OperationCanceledException();
            _materialPackages.RemoveAll(p => Text(p, "board_id") == board); _materialPackages.Add(package);
            _materialRecognitionFailed.Remove(board);
            return package;
        }
        catch { _materialRecognitionFailed.Add(board); throw; }
        finally { _materialRecognizing.Remove(board); UpdateMaterialActions(); }
    }
    private async Task RetryMaterialRecognitionAsync(JsonElement package)
    {
        if (_demo) { Message("离线验收不调用识别、不收费。", InfoBarSeverity.Informational); return; }
        if (!await ConfirmOutfitExtractionAsync()) return;
        Message("正在重试识别搭配素材 · 不收费", InfoBarSeverity.Informational);
        string garment = _garment!;
        // The board comes from the old package; the refreshed package returned by the server
        // replaces it and becomes the selection.
        var refreshed = await PrepareMaterialPackageAsync(Text(package, "board_id")); CheckIdentity();
        if (_garment != garment) return;
        _materialPackageId = Text(refreshed, "package_id"); await LoadMaterialPackagesAsync();
        var drafts = MaterialEntries(refreshed).Where(i => Text(i, "state") == "DRAFT").ToArray();
        if (drafts.Length > 0) await SelectExtractionAsync(refreshed, drafts, true);
        else Message(Text(refreshed, "state") == "FAILED" ? "识别失败：" + Text(refreshed, "error") : "识别仍在处理中，稍后可免费重试识别。", InfoBarSeverity.Warning);
    }
    private async Task SaveAtlasCellsAsync(string garment, JsonElement package)
    {
        // COORDINATES mode treats the atlas as a 1×1 grid and crops each item by its own
        // "crop_bbox"; otherwise the atlas is cut into grid_columns × grid_rows cells in
        // selected_item_ids order.
        bool coordinates = Text(package, "crop_mode") == "COORDINATES";
        int columns = coordinates ? 1 : package.GetProperty("grid_columns").GetInt32();
        int rows = coordinates ? 1 : package.GetProperty("grid_rows").GetInt32();
        var order = package.GetProperty("selected_item_ids").EnumerateArray().Select(x => x.GetString()!).ToArray();
        // The grid needs at least one row and column and enough cells for every selected id; for
        // example a 3×2 grid holds at most 6 items.
        if (!coordinates && (columns < 1 || rows < 1 || order.Length > columns * rows))
            throw new InvalidOperationException("白底图网格信息不完整，未拆分或重新扣费。");
        string atlas = Text(package, "atlas_asset_id");
        // The cache folder name is the hex SHA-256 of the atlas id, so every atlas gets its own
        // fixed-length folder under the scope.
        string cache = Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope,
                                    "materials", Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(atlas))));
        Directory.CreateDirectory(cache);
        string atlasFile = Path.Combine(cache, "atlas.png");
        // A cached atlas that no longer decodes is deleted so it is downloaded again below.
        if (File.Exists(atlasFile))
            using (var existing = SKBitmap.Decode(atlasFile))
                if (existing is null) File.Delete(atlasFile);
        if (!File.Exists(atlasFile))
        {
            var data = await _client.DownloadAsync(garment, atlas, _lifetime.Token);
            using var validation = SKBitmap.Decode(data) ?? throw new InvalidOperationException("白底图下载内容无效，可免费重试保存。");
            // The download is validated as an image, written to a unique temp file and then moved
            // over atlas.png. A partial write never appears under the final name, and the finally
            // removes any temp file left behind.
            string temporary = atlasFile + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try { await File.WriteAllBytesAsync(temporary, data, _lifetime.Token); File.Move(temporary, atlasFile, true); }
            finally { if (File.Exists(temporary)) File.Delete(temporary); }
        }
        using var bitmap = SKBitmap.Decode(atlasFile) ?? throw new InvalidOperationException("白底图无法解码，可免费重试保存。");
        // Only items still in ATLAS_READY are cut; items whose id is not in the selection order
        // are skipped.
        foreach (var item in MaterialEntries(package).Where(i => Text(i, "state") == "ATLAS_READY"))
        {
            CheckIdentity();
            string id = Text(item, "item_id"); int cell = Array.IndexOf(order, id);
            if (cell < 0) continue;
            // Multiplying before dividing keeps the cell edges exact. For example, cell 4 in a 3×2
            // grid of a 900×600 atlas gives left 1*900/3=300, top 1*600/2=300, right 600, bottom
            // 600.
            int left = cell % columns * bitmap.Width / columns;
            int top = cell / columns * bitmap.Height / rows;
            int right = (cell % columns + 1) * bitmap.Width / columns;
            int bottom = (cell / columns + 1) * bitmap.Height / rows;
            if (coordinates)
            {
                if (!item.TryGetProperty("crop_bbox", out var coordinate)) throw new InvalidOperationException("白底图坐标尚未就绪，请重试识别。");
                (left, top, right, bottom) = GarmentMaterialCrop.Bounds(bitmap.Width, bitmap.Height,
                    [.. coordinate.EnumerateArray().Select(x => x.GetDouble())]);
            }
            // The cell index names the file even in COORDINATES mode, where each id's position in
            // the order stays unique.
            string path = Path.Combine(cache, cell + ".png");
            using var subset = new SKBitmap(right - left, bottom - top, false);
            if (!bitmap.ExtractSubset(subset, new SKRectI(left, top, right, bottom)))
                throw new InvalidOperationException("白底素材裁剪失败，可免费重试保存。");
            // Coordinate crops get a white margin of 2% of the longer side, rounded up, with at
            // least 8 pixels. A 500×300 crop gets 10 pixels and becomes 520×320, while a 200-pixel
            // crop gets the minimum 8. Grid cells get no margin.
            int padding = coordinates ? Math.Max(8, (int)Math.Ceiling(Math.Max(subset.Width, subset.Height) * 0.02)) : 0;
            using (var padded = new SKBitmap(subset.Width + padding * 2, subset.Height + padding * 2, false))
            {
                using (var canvas = new SKCanvas(padded))
                {
                    canvas.Clear(SKColors.White);
                    canvas.DrawBitmap(subset, padding, padding);
                }
                using var image = SKImage.FromBitmap(padded);
                using var data = image.Encode(SKEncodedImageFormat.Png, 100);
                await File.WriteAllBytesAsync(path, data.ToArray(), _lifetime.Token);
            }
            // The upload key "atlas:<atlas>:<item id>" ties the asset to this atlas and item.
            // MODEL items are uploaded as MODEL_PHOTO and all others as OUTFIT_ITEM, linked to the
            // look, the board and the atlas.
            var asset = await _client.UploadLinkedAssetAsync(garment, path,
                "atlas:" + atlas + ":" + id, Text(item, "category") == "MODEL" ? "MODEL_PHOTO" : "OUTFIT_ITEM",
                Text(package, "look_id"), [Text(package, "board_id"), atlas], _lifetime.Token);
            CheckIdentity();
            // Uses Id(asset) when it yields text, otherwise the "asset_id" property.
            string linked = Id(asset); if (linked.Length == 0) linked = Text(asset, "asset_id");
            // The PATCH records the uploaded asset on the package item.
            await _client.SendAsync(HttpMethod.Patch, $"garments/{Uri.EscapeDataString(garment)}/material-packages/{Uri.EscapeDataString(Text(package, "package_id"))}/items/{Uri.EscapeDataString(id)}",
                JsonContent.Create(new { asset_id = linked }), _lifetime.Token);
        }
    }
    private async Task RetryMaterialLocationAsync(JsonElement package)
    {
        if (_demo) { Message("离线验收不调用识别、不收费。", InfoBarSeverity.Informational); return; }
        string garment = _garment!, board = Text(package, "board_id");
        // Reuses the board's recognition flag, so relocating cannot overlap a recognition on the
        // same board. A busy board returns silently.
        if (!_materialRecognizing.Add(board)) return; UpdateMaterialActions();
        try
        {
            Message("正在重新定位白底图素材 · 不重新出图、不扣费", InfoBarSeverity.Informational);
            // Resumes the atlas operation on the server rather than generating a new atlas.
            await _client.SendAsync(HttpMethod.Post, $"garments/{Uri.EscapeDataString(garment)}/operations/{Uri.EscapeDataString(Text(package, "atlas_operation_id"))}/resume", null, _lifetime.Token);
            CheckIdentity();
            if (_garment == garment) await LoadMaterialPackagesAsync();
        }
        finally { _materialRecognizing.Remove(board); UpdateMaterialActions(); }
    }
    /// <summary>
    /// The shared confirmation for the paid extraction; callers stop when it returns false.
    /// </summary>
    private Task<bool> ConfirmOutfitExtractionAsync()
        => MaterialConfirmAsync("一键抽取搭配 · 50分", "抽取这套搭配中全部可见人物与单品，整套合计50分。\n确认后识别搭配并生成白底图，本地裁剪保存不额外收费。", "确认抽取 · 50分");
    private async Task RetryMaterialExtractionAsync(string packageId)
    {
        // Reloads first so the retry is chosen from the server's current state, not a stale
        // package.
        await LoadMaterialPackagesAsync();
        var package = _materialPackages.FirstOrDefault(p => Text(p, "package_id") == packageId);
        if (package.ValueKind != JsonValueKind.Object || MaterialActionState(Text(package, "board_id")).Item2) return;
        if (Text(package, "state") == "SUCCEEDED") return;
        // Retries are tried in a fixed order: a failed local save is rerun, a failed location is
        // resumed, a failed package with no entries is recognised again, and anything else
        // resubmits its DRAFT and FAILED entries.
        if (Text(package, "state") == "ATLAS_READY" && _materialSaveErrors.ContainsKey(Text(package, "atlas_asset_id"))) await RetryMaterialSaveAsync(package);
        else if (Text(package, "state") == "LOCATION_FAILED") await RetryMaterialLocationAsync(package);
        else if (MaterialEntries(package).Length == 0 && Text(package, "state") == "FAILED") await RetryMaterialRecognitionAsync(package);
        else await SelectExtractionAsync(package, MaterialEntries(package).Where(i => Text(i, "state") is "DRAFT" or "FAILED").ToArray());
    }
    private async Task SelectExtractionAsync(JsonElement package, JsonElement[] items, bool confirmed = false)
    {
        // An empty selection submits nothing; it only reloads, which restarts pending atlas saves.
        if (items.Length == 0) { await LoadMaterialPackagesAsync(); Message("正在查询或免费拆分保存现有白底图，不重新生成、不扣费。", InfoBarSeverity.Informational); return; }
        // The ids sent are rebuilt from every entry of the package not marked as unrecognised
        // ("0", "false", "False"), not from the items passed in.
        items = [.. MaterialEntries(package).Where(i => Text(i, "recognized") is not ("0" or "false" or "False"))];
        var ids = items.Select(i => Text(i, "item_id")).ToArray();
        // A whole-outfit submission needs between 1 and 8 items.
        if (ids.Length is < 1 or > 8) { Message("识别素材数量异常，无法提交整套提取。", InfoBarSeverity.Warning); return; }
	        if (!confirmed && !await ConfirmOutfitExtractionAsync()) return;
	        if (_demo) { Message("离线验收不提交模型、不收费。", InfoBarSeverity.Informational); return; }
        // _materialSubmitting keeps one submission per board; a second attempt returns without a
        // message.
        string garment = _garment!, board = Text(package, "board_id"); if (!_materialSubmitting.Add(board)) return; UpdateMaterialActions();
        try
        {
            // A new GUID is generated for each submission and sent with the request.
            var result = await _client.ExtractMaterialsAsync(garment, Text(package, "package_id"), ids, Guid.NewGuid().ToString(), _lifetime.Token);
            CheckIdentity();
            if (_garment == garment) {
                _materialPackages.RemoveAll(p => Text(p, "board_id") == board);
                _materialPackages.Add(result);
                await LoadMaterialPackagesAsync();
                // Clearing _gallerySignature as well as reloading the packages ties the gallery to
                // the newly submitted result.
                _gallerySignature = "";
            }
        }
        finally { _materialSubmitting.Remove(board); UpdateMaterialActions(); }
        // Reached only when the submission did not throw, even if the garment changed meanwhile.
        Message("素材任务已提交，完成后自动显示；结果未确认的任务不会重复提交。", InfoBarSeverity.Informational);
    }
}
