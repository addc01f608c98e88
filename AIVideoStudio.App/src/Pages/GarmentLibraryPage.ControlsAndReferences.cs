/*
 * Keeps the garment library page's controls in step with its state, saves the pending-request
 * journal, and prepares wear-reference copies of product images. SetEnabled recomputes enabled
 * flags, captions, fee text and progress counts from fields such as _busy, _demo, _archived,
 * _garment, _pending and the selected styles, so it should be called after any of them changes.
 * SavePending writes _pending to disk through a temporary file. PrepareGarmentReferencesAsync
 * selects reference sources and, for each one, reuses an existing prepared copy whose local file
 * is still present, or else uploads the source and journals it as a WEAR_REFERENCE whose parent_id
 * is the source id.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.UI;
using WinRT.Interop;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Services;
using Windows.Storage;
using Windows.Storage.Pickers;
using SoftwareBitmap = Windows.Graphics.Imaging.SoftwareBitmap;
using Windows.Graphics.Imaging;
using System.IO.Compression;
using System.Net.Http;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Microsoft.UI.Xaml.Controls.Page
{
    void SetEnabled()
    {
        // Once the page lifetime is cancelled, no control is touched.
        if (_lifetime.IsCancellationRequested) return;
        // Most controls below are disabled while the page itself is busy or the product views are
        // still loading.
        var loading = _busy || _productViews.Loading;
        UpdateProductNavigation();
        // Everything after this uses the named controls; while AnalyzeButton is still null, only
        // product navigation is refreshed.
        if (AnalyzeButton is null) return;
        if (ModelCoverFilterButton is not null)
            ModelCoverFilterButton.IsEnabled = !loading && _garment is not null && !_lookTrash;
        if (DownloadModelPhotosButton is not null)
            DownloadModelPhotosButton.IsEnabled = !loading && !_demo && _garment is not null && !_lookTrash;
        if (UploadModelPhotosButton is not null)
            UploadModelPhotosButton.IsEnabled = !loading && !_demo && _garment is not null && !_lookTrash;
        UpdateModelSelectionTools();
        if (LookTrashButton is not null)
            LookTrashButton.IsEnabled = !loading && !_demo && _garment is not null;
        BasicAttributesButton.IsEnabled = !loading && _basicAttributesLoaded && !_archived;
        RenderCatalogPair();
        // The chained assignment gives all three controls the same value.
        CatalogPairMode.IsEnabled = CatalogChooseButton.IsEnabled = CatalogRemoveButton.IsEnabled = !loading && !_catalogChanging;
        UpdateGroupActivityNotice();
        UpdateMaterialActions();
        // Because && binds tighter than ||, styling is true when analysis is being prepared for
        // the current garment, or when the current garment has any pending ANALYSIS entry that has
        // not FAILED.
        bool styling = _garment is not null && _analysisPreparingGarment == _garment
            || _pending.Any(x => x.Garment == _garment && x.Kind == "ANALYSIS" && x.State != "FAILED");
        AnalyzeButton.Content = styling ? "分析中…" : "分析风格 · 20分";
        bool active = _pending.Any(x => x.Garment == _garment);
        // Analysis needs at least one ASSET record whose asset_type is PRODUCT_SOURCE,
        // WEAR_REFERENCE or DETAIL.
        AnalyzeButton.IsEnabled = !loading && !_demo && !_archived && !styling && CatalogReady &&
            _records.Any(x => Text(x, "kind") == "ASSET" && Text(Payload(x), "asset_type") is "PRODUCT_SOURCE" or "WEAR_REFERENCE" or "DETAIL");
        string[] styleSelection = SelectedBoardStyles();
        GenerateButton.IsEnabled = !loading && !_demo && !_archived && CatalogReady && styleSelection.Length > 0;
        // The director button shows, with a caption that says what it waits for.
        DirectorPlanButton.IsEnabled = _directorAvailable && !loading && !_demo && !_archived && CatalogReady
            && styleSelection.Length == 1 && SelectedStylingModel is not null;
        DirectorPlanButton.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        if (OpenDirectorPlanButton is not null)
            OpenDirectorPlanButton.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        // The caption reports the first unmet condition, checked in order: backend availability,
        // exactly one style, an outfit reference for that style, then a styling model. The
        // outfit-reference check changes only the caption, not IsEnabled.
        DirectorPlanButton.Content = !_directorAvailable ? "新版搭配等待后台更新"
            : styleSelection.Length != 1 ? "请选择 1 个风格规划搭配"
            : !HasDirectorOutfitReference(styleSelection[0]) ? "补充穿搭参考后规划 · 20分"
            : SelectedStylingModel is null ? "请先选择模特参考图"
            : "先看搭配方案 · 20分";
        OpenDirectorPlanButton.IsEnabled = !loading && !_demo && _directorDrafts.Any(x => x.Garment == _garment);
        int count = OutfitCount;
        // Each selected style yields OutfitCount images; for example, 2 styles and 3 outfits give
        // 6 images, shown as 300 points at 50 each.
        int total = styleSelection.Length * count;
        GenerateButton.Content = total <= 0 ? "请选择风格生成搭配" : $"生成搭配图 · {total * 50}分";
        FeeLabel.Text = total <= 0 ? "尚未选择风格" : $"共 {total} 张";
        StyleTotalFee.Text = total <= 0 ? "每张 50 分" : $"合计 {total * 50} 分";
        UpdateStyleSelectionDisplay();
        ChooseLibraryStyleButton.IsEnabled = !loading && !_demo && !_archived && !styling;
        LibraryModeButton.IsEnabled = ChooseLibraryStyleButton.IsEnabled;
        MoreStyleOptionsButton.IsEnabled = !loading;
        SelectAllStylesButton.IsEnabled = !loading && _styleChoiceCards.Count > 0;
        ToolTipService.SetToolTip(GenerateButton, "直接按当前风格生成全身搭配图；目标商品锁死，非目标单品按风格参考图廓形和配色提示词生成。每张50分。");
        // The recover button and progress text appear only while the current garment has at least
        // one pending entry.
        RecoverButton.Visibility = active ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed; RecoverButton.IsEnabled = !_demo;
        GenerationProgress.Visibility = active ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        var all = _pending.Where(x => x.Garment == _garment).ToArray();
        // Paused entries are counted whatever their state, so a paused entry that has also FAILED
        // appears in both the paused and failed figures.
        GenerationProgress.Text = $"进行中 {all.Count(x => x.State != "FAILED" && !IsTaskPaused(x))} 个 · 续查已暂停 {all.Count(IsTaskPaused)} 个 · 失败 {all.Count(x => x.State == "FAILED")} 个";
        StyleCount.IsEnabled = !loading && !styling;
        StyleChoices.IsHitTestVisible = !loading;
        UploadButton.IsEnabled = !loading && !_demo && !_archived && !styling;
        // Gender is locked once a styling model has been chosen.
        StylingGender.IsEnabled = !loading && !styling && _stylingModel is null;
        ProductColorChoice.IsEnabled = !loading && !styling;
        PickStylingModelButton.IsEnabled = ClearStylingModelButton.IsEnabled = !loading && !_demo && !_archived;
        AddButton.IsEnabled = !loading && !_demo;
        // Back and the product list depend only on _busy, so they stay usable while product views
        // are loading.
        BackButton.IsEnabled = !_busy;
        ProductsList.IsEnabled = !_busy;
        // Rename, delete and restore also wait until no submission is in flight.
        RenameButton.IsEnabled = DeleteButton.IsEnabled = RestoreButton.IsEnabled = !loading && !_demo && _activeSubmissions == 0;
        if (OutfitsPerStyle is not null) OutfitsPerStyle.IsEnabled = !loading;
        foreach (var group in _styleGallery.Values)
        {
            // A card's add button requires that no client board run is active on the card, and
            // that its selected item is either completed or matched by a visible BOARD request
            // with a style for that item's id.
            group.Add.IsEnabled = !loading && !_demo && !_archived && !IsClientBoardCardRunning(group)
                && group.Items.Any(x => x.Id == group.Selected && (x.Completed
                    || VisibleGenerationRequests().Any(task => task.Key == x.Id && task.Kind == "BOARD" && !string.IsNullOrEmpty(task.Style))));
            group.GroupGenerate.IsEnabled = !loading && !_demo && !_archived && group.Items.Any(x => x.Id == group.Selected && x.Completed);
            group.GroupProgress.IsEnabled = !loading && !_demo;
        }
        GroupStyleProgressButton.IsEnabled = !loading && !_demo && _client is not null;
    }
    /// <summary>
    /// Returns a snapshot array, so later changes to _selected do not affect callers holding it.
    /// </summary>
    string[] SelectedBoardStyles() => _selected.ToArray();

    void SavePending()
    {
        // The null-forgiving operator assumes JournalFile has a directory part.
        Directory.CreateDirectory(Path.GetDirectoryName(JournalFile)!);
        // The journal is written to a .new file first and then moved over the old one, so a
        // failure during the write leaves the previous journal in place.
        string temporary = JournalFile + ".new";
        File.WriteAllText(temporary, JsonSerializer.Serialize(_pending));
        File.Move(temporary, JournalFile, true);
    }

    /// <summary>
    /// This matches exactly what PrepareGarmentReferencesAsync journals for an uploaded source: a
    /// WEAR_REFERENCE asset carrying its source's id as parent_id.
    /// </summary>
    static bool IsPreparedReference(JsonElement record) => Text(record, "kind") == "ASSET"
        && Text(Payload(record), "asset_type") == "WEAR_REFERENCE"
        && !string.IsNullOrEmpty(Text(record, "parent_id"));

    /// <summary>
    /// Without arguments it uses the selected garment and _records, and it takes at most maximum
    /// sources; the returned ids follow source order.
    /// </summary>
    async Task<string[]> PrepareGarmentReferencesAsync(
        string? sourceGarment = null,
        List<JsonElement>? sourceRecords = null,
        int maximum = 8)
    {
        var ids = new List<string>();
        // Throws when neither an explicit garment nor a selected one is available.
        string garment = sourceGarment ?? _garment ?? throw new InvalidOperationException("请选择商品。");
        var records = sourceRecords ?? _records;
        // Each record is paired with a stable fingerprint of its id for selection, and only the
        // records are kept afterwards.
        var sources = SelectGarmentReferenceSources(
            records.Select(x => (x, (string?)AIVideoStudio.Core.Services.FileFingerprint.Stable(Id(x)))),
            maximum).Select(x => x.record).ToArray();
        if (sources.Length == 0)
            throw new InvalidOperationException("请先上传正面图/侧面图/背面图，或裁剪一个关键细节局部。");
        foreach (var source in sources)
        {
            string sourceId = Id(source);
            // LastOrDefault takes the last matching record in list order; it is reused only if it
            // is not deleted and its local file still exists.
            var prepared = records.LastOrDefault(x => IsPreparedReference(x)
                && Text(x, "parent_id") == sourceId && !IsSourceDeleted(x)
                && File.Exists(Local(Text(Payload(x), "local_path"))));
            // A default JsonElement has ValueKind Undefined, so Object means a prepared copy was
            // found.
            if (prepared.ValueKind == JsonValueKind.Object)
            {
                ids.Add(Id(prepared));
                continue;
            }
            string local = Local(Text(Payload(source), "local_path"));
            // An upload needs the source image on this machine; without it the whole preparation
            // stops.
            if (string.IsNullOrEmpty(local) || !File.Exists(local))
                throw new InvalidOperationException("商品原图不在当前机器上。请先整理或绑定图片本地路径。");
            var upload = await _client!.UploadImportedAssetAsync(garment, local, Text(Payload(source), "mime_type"));
            // Every journal value is serialized and parsed back into a JsonElement, and Clone
            // detaches it from its JsonDocument. The upload's attempt id is used both as
            // attempt_id and as idempotency_key.
            await _client.AppendJournalAsync("asset_import", upload.ids.First(), new Dictionary<string, JsonElement> {
                ["garment_id"] = JsonDocument.Parse(JsonSerializer.Serialize(garment)).RootElement.Clone(),
                ["attempt_id"] = JsonDocument.Parse(JsonSerializer.Serialize(upload.attemptId)).RootElement.Clone(),
                ["idempotency_key"] = JsonDocument.Parse(JsonSerializer.Serialize(upload.attemptId)).RootElement.Clone(),
                ["asset_type"] = JsonDocument.Parse("\"WEAR_REFERENCE\"").RootElement.Clone(),
                ["original_object_name"] = JsonDocument.Parse(JsonSerializer.Serialize(Text(Payload(source), "object_name"))).RootElement.Clone(),
                ["object_name"] = JsonDocument.Parse(JsonSerializer.Serialize(upload.upload.objectName)).RootElement.Clone(),
                ["sha256"] = JsonDocument.Parse(JsonSerializer.Serialize(upload.upload.sha256)).RootElement.Clone(),
                ["size_bytes"] = JsonDocument.Parse(JsonSerializer.Serialize(upload.upload.sizeBytes)).RootElement.Clone(),
                ["mime_type"] = JsonDocument.Parse(JsonSerializer.Serialize(upload.upload.mimeType)).RootElement.Clone(),
                ["parent_id"] = JsonDocument.Parse(JsonSerializer.Serialize(sourceId)).RootElement.Clone(),
                ["used_for_model_training"] = JsonDocument.Parse("false").RootElement.Clone(),
                ["local_path"] = JsonDocument.Parse(JsonSerializer.Serialize(local)).RootElement.Clone()
            });
            string preparedId = upload.ids.First();
            // When no explicit garment was passed, the new asset record is fetched and appended to
            // records, so a later call finds it as prepared instead of uploading again.
            if (sourceGarment is null)
                records.Add(await _client.GetAsync("/garment-assets/" + Uri.EscapeDataString(preparedId)));
            ids.Add(preparedId);
        }
        return ids.ToArray();
    }
}
