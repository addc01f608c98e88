/*
 * Opens one garment product's detail view and keeps its records, style choices and gallery in step
 * with the server. OpenProductAsync resets the per-product state and switches panels. It then
 * applies a cached product view or shows a loading message, and starts background refreshes.
 * Record loads pass through a semaphore, get split into live records and trashed boards, and are
 * rendered by RenderRecordsAsync, which compares serialized signatures to skip rebuilding panels
 * when nothing visible changed. The garment, client, scope or view request are captured before
 * each await and rechecked afterwards, so a late result for a previously opened product is
 * dropped.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using System.Linq;
using System.Collections.Concurrent;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI;
using Windows.Storage.Streams;
using System.Net.Http;
using SkiaSharp;
using System.Text.Json;
using System.Security.Cryptography;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// contentTab picks the initial ContentTabs index; null opens the first tab.
    /// </summary>
    async Task OpenProductAsync(JsonElement p, int? contentTab = null)
    {
        RememberProductView();
        // The view request binds this open to the scope, garment id and page lifetime token; the
        // cached snapshot is looked up under the same scope and garment.
        var viewRequest = _productViews.Begin(_scope, Text(p, "garment_id"), _lifetime.Token);
        var cached = _productViews.Cached(_scope, viewRequest.Garment);
        // Outside demo mode, every field and image from the previous product is cleared so none of
        // it shows while the new product loads; demo mode skips this reset.
        if (!_demo)
        {
            _records = [];
            _trashedBoards = [];
            _materialPackages = [];
            _sourceLibraryRecords = [];
            _sourceLibraryGarment = null;
            _selectedSource = null;
            _recordViewSignature = _recordSyncSignature = "";
            SourceImage.Source = null;
            SourceThumbnails.Children.Clear();
            CatalogPrimaryImage.Source = null;
            ClearBasicAttributes();
            ClearMaterials();
        }
        _garment = Text(p, "garment_id");
        // 新商品打开后先禁用旧返图按钮；视图验证完成后再异步恢复。
        _directorAvailable = false;
        _detailGroupId = Text(p, "group_id");
        // 进入商品详情时立即重建状态对象，避免与上一商品/上一搭配方案共享字段。
        SetStyleSourceMode(true);
        SelectedLibraryStyleName.Text = "";
        SelectedLibraryStylePhoto.Source = null;
        SelectedLibraryStylePhoto.Visibility = Visibility.Collapsed;
        _archived = IsArchived(p); // 回收站商品优先展示为“可恢复”，不伪装成共享成员的可删除项。
        _targetScope = Scope(p);
        ResetCatalogPair();
        ResetStylingModel(true);
        Heading.Text = Text(p, "name");
        // For an archived product the subtitle ends with the recoverable notice instead of the
        // team-shared label.
        Subtitle.Text = $"分组 · {ProductGroupName(p)}   ·   商品 ID · {_garment}   ·   {ScopeLabel(_targetScope)}{(_archived ? "   ·   已删除，可恢复" : "   ·   团队共享")}";
        // 先切页面，避免等待生图记录时停留在旧列表。
        LibraryPanel.Visibility = Visibility.Collapsed;
        DetailPanel.Visibility = Visibility.Visible;
        _lookTrash = false;
        _trashedBoards.Clear();
        _modelCoverOnly = false;
        BackButton.Visibility = Visibility.Visible;
        // Without contentTab the first tab is selected.
        ContentTabs.SelectedIndex = contentTab ?? 0;
        RenameButton.Visibility = _archived ? Visibility.Collapsed : Visibility.Visible;
        DeleteButton.Visibility = _archived ? Visibility.Collapsed : Visibility.Visible;
        RestoreButton.Visibility = _archived ? Visibility.Visible : Visibility.Collapsed;
        SetEnabled();
        // Demo mode renders from the records it already holds and stores a snapshot with an empty
        // catalog pair state. It returns before any of the background refreshes below run.
        if (_demo)
        {
            // 演示与设计态不能进入需要有效登录态的基础属性接口。
            if (AttributeClient() is not null) await LoadBasicAttributesAsync();
            await RenderRecordsAsync(false);
            _productViews.Store(viewRequest, new GarmentProductViewSnapshot(p,
                [.. _records],
                JsonSerializer.SerializeToElement(new CatalogPairEnvelope<GarmentCatalogPairState>(new GarmentCatalogPairState())),
            [], null));
            SetEnabled();
            return;
        }
        // A cached snapshot is applied at once. Otherwise the detail panels are emptied, a loading
        // message is shown and cached records are read in the background.
        if (cached is not null)
        {
            await ApplyProductViewAsync(cached, viewRequest);
        }
        else
        {
            SourceThumbnails.Children.Clear();
            StyleChoices.Children.Clear();
            Gallery.Children.Clear();
            _cards.Clear();
            ContentEmpty.Text = "正在读取商品资料…";
            ContentEmpty.Visibility = Visibility.Visible;
            _ = ShowCachedProductRecordsAsync(_client, viewRequest);
        }
        // These refreshes run whether or not a cached view was found; the tasks are discarded, so
        // their results and failures are not observed here.
        _ = RefreshProductViewAsync(_client, viewRequest);
        _ = RefreshDirectorAvailabilityAsync(_garment, _client);
        _ = ReconcileLegacyBoardPlaceholdersAsync(_garment);
    }

    Task LoadRecordsAsync() => LoadRecordsAsync(false);

    /// <summary>
    /// _recordRefresh lets only one load run at a time. The wait honours the page lifetime token,
    /// and the release sits in finally so a failing load cannot block later ones.
    /// </summary>
    async Task LoadRecordsAsync(bool showCached)
    {
        await _recordRefresh.WaitAsync(_lifetime.Token);
        try { await LoadRecordsCoreAsync(showCached); }
        finally { _recordRefresh.Release(); }
    }

    /// <summary>
    /// Only deleted records whose asset_type is LOOK_BOARD, MODEL_PHOTO or VIDEO become trashed
    /// boards; other deleted records are dropped from both lists.
    /// </summary>
    void ApplyRecords(List<JsonElement> records)
    {
        _trashedBoards = records.Where(IsSourceDeleted)
            .Where(x =>
            {
                var asset = Payload(x);
                var type = Text(asset, "asset_type");
                return type is "LOOK_BOARD" or "MODEL_PHOTO" or "VIDEO";
            }).ToList();
        _records = records.Where(x => !IsSourceDeleted(x)).ToList();
        ReconcileArchivedBoards();
    }

    /// <summary>发现归档底片已承载同一原子请求时，收敛或清理旧占位卡。</summary>
    void ReconcileArchivedBoards()
    {
        // Matching looks through both live and trashed records, because a finished board may
        // already have been moved to the trash.
        if (_garment is null) return;
        var completed = new HashSet<string>();
        var archived = _records.Concat(_trashedBoards).ToArray();
        // Each visible BOARD or DIRECTOR_LOOK request for this garment that carries an operation
        // is checked for an archived board produced by that operation; a match binds the request
        // key to the board id.
        foreach (var info in VisibleGenerationRequests()
            .Where(x => x.Garment == _garment && x.Kind is "BOARD" or "DIRECTOR_LOOK")
            .Where(x => !string.IsNullOrEmpty(x.Operation))
            .ToArray())
        {
            var boardId = AIVideoStudio.Core.Services.CloudGarmentClient.FindArchivedBoardLook(
                _garment, info.Operation!, archived);
            if (boardId is null) continue;
            BoardOrder.BindResult(info.Key, boardId);
            completed.Add(info.Operation!);
        }
        if (completed.Count == 0) return;
        // The pending list is saved only when at least one entry was removed. Group activity drops
        // only BOARD entries, not DIRECTOR_LOOK ones.
        if (_pending.RemoveAll(x => x.Garment == _garment && x.Kind is "BOARD" or "DIRECTOR_LOOK" &&
                x.Operation is not null && completed.Contains(x.Operation)) > 0) SavePending();
        _groupActivity.RemoveAll(x => x.Garment == _garment && x.Kind == "BOARD" &&
            x.Operation is not null && completed.Contains(x.Operation));
    }

    async Task LoadRecordsCoreAsync(bool showCached = false)
    {
        if (_garment is null) return;
        // Values are captured before any await so that later checks compare against the product
        // this load started for.
        var garment = _garment; var client = _client; var request = _productViews.Current; var ct = ProductReadToken;
        if (!_demo)
        {
            // For example, garment "a b" gives "garments/a%20b/records?include_deleted=true";
            // deleted records are included so trashed boards can be built.
            var recordsPath = "garments/" + Uri.EscapeDataString(garment) + "/records?include_deleted=true";
            // The local cached list is read only when showCached is true, giving a quick first
            // render before the network fetch.
            var cached = showCached ? await client.ReadCachedListAsync(recordsPath, ct) : null;
            if (!IsProductStillCurrent(request)) return;
            if (cached is not null)
            {
                CheckIdentity();
                ApplyRecords(cached.Items);
                await RenderRecordsAsync(false);
            }
            try
            {
                JsonElement? activity = null;
                // A failed group activity fetch is only logged, and the record list is still
                // fetched; cancellation still propagates.
                try { activity = await client.GetGroupStyleActivityAsync(garment, ct); }
                catch (Exception ex) when (ex is not OperationCanceledException)
                { Services.Logger.Write($"分组搭配状态同步失败：{ex.Message}"); }
                var freshRecords = await client.ListAsync(recordsPath, ct);
                if (!IsProductStillCurrent(request)) return;
                CheckIdentity();
                ApplyRecords(freshRecords);
                if (activity.HasValue) ApplyGroupActivity(activity.Value, garment);
                ReconcileArchivedBoards();
            }
            catch (Exception ex)
            when (cached is not null && ex is not OperationCanceledException)
            {
                Services.Logger.Write($"商品详情后台同步异常：{ex}");
                Message("同步暂未完成，正在显示本地商品资料。", InfoBarSeverity.Warning);
                return;
            }
        }
        // The signature covers scope, garment and the full JSON of live and trashed records, so
        // any server-side change to any record marks the records as changed.
        var syncSignature = _scope + ":" + garment + JsonSerializer.Serialize(_records) + JsonSerializer.Serialize(_trashedBoards);
        var recordsChanged = syncSignature != _recordSyncSignature;
        // 记录变化时刷新已加载的基础属性。
        if (recordsChanged && _basicAttributesLoaded && !_demo)
        {
            await LoadBasicAttributesAsync();
            if (!IsProductStillCurrent(request)) return;
        }
        // Material packages are synchronized when records changed or the materials view is active.
        await RenderRecordsAsync(recordsChanged || MaterialsActive);
        // The signature is stored only after rendering finishes, so a render that throws is
        // retried as changed on the next load.
        _recordSyncSignature = syncSignature;
    }

    async Task RenderRecordsAsync(bool synchronize)
    {
        var garment = _garment; var client = _client; var scope = _scope;
        if (garment is null) return;
        LookTrashButton.Content = _lookTrash ? "返回搭配方案" : $"回收站 ({_trashedBoards.Count})";
        CheckIdentity();
        if (synchronize) await LoadMaterialPackagesAsync();
        // Loading material packages awaits, so rendering stops if the product, client or scope
        // changed meanwhile.
        if (_garment != garment || !ReferenceEquals(_client, client) || _scope != scope) return;
        // JSON 全文包含实时图像 URL；用于限定重绘，防止自动更新覆盖用户滚动位置。
        var viewSignature = _garment + JsonSerializer.Serialize(_records.Where(x =>
            Text(x, "kind") == "STYLE" || (Text(x, "kind") == "ASSET" &&
            (IsSource(Text(Payload(x), "asset_type")) || Text(Payload(x), "asset_type") == "OTHER")))) +
            (_basicAttributes.ValueKind == JsonValueKind.Object ? JsonSerializer.Serialize(_basicAttributes) : "") +
            JsonSerializer.Serialize(_basicAttributeReport);
        if (viewSignature == _recordViewSignature)
        {
            // 自动同步轮询没有改变单件信息时，不重建大网格；
            // 这避免滚入更多图片后周期性跳回顶部。
            await RenderGalleryAsync();
            SetEnabled();
            return;
        }
        _recordViewSignature = viewSignature;
        SourceImage.Source = null; SourceThumbnails.Children.Clear();
        RenderProductAttributes();
        await RenderSourceMaterialsAsync();
        RenderStyles(); await RenderGalleryAsync();
        SetEnabled();
    }
    static bool IsSource(string type) => type is "PRODUCT_SOURCE" or "WEAR_REFERENCE" or "DETAIL" or "SIZE_CHART" or "COMPOSITION_LABEL" or "MATERIAL_INFO";

    void RenderProductAttributes()
    {
        // 与风格面板一样，属性展示只采用最新分析批次；切换批次只影响下方结果。
        var styles = AIVideoStudio.Core.Services.CloudGarmentClient.LatestStyleBatch(_records);
        var scope = _targetScope;
        // AUTO resolves only when the latest batch names exactly one of the four scopes; a batch
        // with both UPPER and LOWER stays AUTO.
        if (scope is "AUTO")
        {
            var targets = styles.Select(x => Text(Payload(x), "target_scope")).Where(x => x is "UPPER" or "LOWER" or "FULL_BODY" or "SET").Distinct().ToArray();
            if (targets.Length == 1) scope = targets[0];
        }
        ProductTargetLabel.Text = "目标商品：" + (scope is "AUTO" ? "待识别" : ScopeLabel(scope));
        // At most two distinct compatibility texts are shown, in record order.
        string[] compatible = [.. styles.Select(x => Text(Payload(x), "garment_compatibility")).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().Take(2)];
        ProductAnalysisLabel.Text = compatible.Length == 0 ? "尚无分析属性，添加商品资料后可分析。" : $"分析属性\n{string.Join("\n\n", compatible)}";
        if (scope is "AUTO" && compatible.Length > 0) ProductAnalysisLabel.Text = $"当前分析未返回明确的上装／下装范围。\n\n{ProductAnalysisLabel.Text}";
    }

    /// <summary>
    /// Returns null for non-image content, a missing file or any exception. With includeOutput
    /// false, the output directory is skipped and only the cache is checked.
    /// </summary>
    string? LocalOriginalPath(JsonElement asset, string scope, bool includeOutput = true)
    {
        try
        {
            var type = Text(Payload(asset), "content_type");
            if (!type.StartsWith("image/", StringComparison.OrdinalIgnoreCase)) return null;
            // Content types other than jpeg, webp and gif, such as image/png or image/bmp, map to
            // .png.
            var ext = type switch { "image/jpeg" => ".jpg", "image/webp" => ".webp", "image/gif" => ".gif", _ => ".png" };
            // 优先使用生成目录中已有的同一原图，其次使用本地缓存。
            if (includeOutput)
            {
                var outputPath = GarmentImageOutput.FilePath(
                    App.ResolveOutputDirectory(), DetailProductGroupName, Heading.Text, asset);
                if (outputPath is not null && File.Exists(outputPath)) return outputPath;
            }
            // For example, a jpeg asset resolves to
            // RootDirectory/garment-cache/{scope}/originals/{id}.jpg.
            var path = Path.Combine(AIVideoStudio.Core.Services.AppPaths.RootDirectory, "garment-cache", scope, "originals", Id(asset) + ext);
            return File.Exists(path) ? path : null;
        }
        catch { return null; }
    }

    // 预览图只保留弱引用，并限制缓存条目数量。
    void RememberGalleryPreview(string key, BitmapImage image)
    {
        // At 256 or more entries, the first Count minus 255 keys in enumeration order are removed,
        // so after the add the cache holds at most 256; for example, 256 entries lose one and then
        // gain one.
        if (_galleryPreviews.Count >= 256)
            foreach (var stale in _galleryPreviews.Keys.Take(_galleryPreviews.Count - 255).ToArray())
                _galleryPreviews.Remove(stale);
        _galleryPreviews[key] = new(image);
    }

    void RenderStyles()
    {
        StyleChoices.Children.Clear();
        // Batch view index 1 shows every STYLE record; any other index shows only the latest
        // batch. Records are then grouped by StyleIdentity.
        var groups = (StyleBatchView.SelectedIndex == 1
            ? _records.Where(x => Text(x, "kind") == "STYLE").ToArray()
            : AIVideoStudio.Core.Services.CloudGarmentClient.LatestStyleBatch(_records))
            .GroupBy(StyleIdentity).ToArray();
        // Each group is shown by its newest record.
        var styles = groups.Select(group => group.OrderByDescending(CreatedAtValue).First()).ToArray();
        // Selections whose style is no longer shown are dropped.
        _selected.IntersectWith(styles.Select(Id));
        StyleChoicesHeading.Text = "3 · 出图风格";
        // 没有风格结果时显式告知，避免空白页被误认为加载失败。
        StyleResultStatus.Visibility = styles.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        StyleResultStatus.Text = "尚无风格结果，先分析风格或从风格库选择。";
        var generated = AIVideoStudio.Core.Services.CloudGarmentClient.GeneratedStyleIds(_records);
        _styleChoiceCards.Clear();
        // Cards are ordered newest first. A card is marked generated when any record in its group
        // has an id in the generated set, not only the record it displays.
        foreach (var style in styles.OrderByDescending(CreatedAtValue))
        {
            var group = groups.First(item => item.Key == StyleIdentity(style));
            StyleChoices.Children.Add(CreateStyleChoiceCard(
                style,
                group.Any(item => generated.Contains(Id(item)))));
        }
        UpdateStyleSelectionDisplay();
    }
    // 服务端创建风格与商品展示默认图会同时出现；用库内规范风格标识归为同一套风格。
    // 旧记录没有 style_id 时退回自身 Id，保持兼容且不推断不同名称。
    static string StyleIdentity(JsonElement style)
    {
        // Lookup order: style_reference.style_id, then item_policy_style_id, then the record's own
        // Id.
        var payload = Payload(style);
        var identity = "";
        if (payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("style_reference", out var reference) &&
            reference.ValueKind == JsonValueKind.Object)
            identity = Text(reference, "style_id");
        if (string.IsNullOrWhiteSpace(identity) && payload.ValueKind == JsonValueKind.Object)
            identity = Text(payload, "item_policy_style_id");
        return string.IsNullOrWhiteSpace(identity) ? Id(style) : identity;
    }

    /// <summary>
    /// A missing or unparseable created_at counts as 0, so such records sort as the oldest.
    /// </summary>
    static long CreatedAtValue(JsonElement style) => long.TryParse(Text(style, "created_at"), out var value) ? value : 0;

    void StyleBatchChanged(object sender, SelectionChangedEventArgs e)
    {
        // 初始化期间 Selector 可通知更改；此时页面子元素未必已经创建。
        if (StyleChoices is null) return;
        RenderStyles();
        SetEnabled();
    }

    /// <summary>
    /// Cards are placed row by row across the current column count.
    /// </summary>
    void ArrangeGallery()
    {
        var columns = GalleryColumns(GalleryScroll.ActualWidth);
        _galleryColumns = columns;
        Gallery.ColumnDefinitions.Clear();
        Gallery.RowDefinitions.Clear();
        for (var i = 0; i < columns; i++) Gallery.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        // Ceiling division; for example, 5 cards in 2 columns give 3 rows, and card index 4 lands
        // at row 2, column 0.
        var rows = (_cards.Count + columns - 1) / columns;
        for (var i = 0; i < rows; i++) Gallery.RowDefinitions.Add(new() { Height = GridLength.Auto });
        for (var i = 0; i < _cards.Count; i++)
        {
            Grid.SetColumn(_cards[i], i % columns);
            Grid.SetRow(_cards[i], i / columns);
        }
    }
    void GallerySizeChanged(object sender, SizeChangedEventArgs e)
    {
        // 拖拽分栏时只调整已经加载的照片大小，不回收视图、也不取消照片请求。
        foreach (var card in _styleGallery.Values)
            if (card.Main.Content is FrameworkElement host) SizeStyleGalleryImage(host);
        // A full rearrangement is queued only when the column count actually changes.
        if (GalleryColumns(e.NewSize.Width) != _galleryColumns) QueueGalleryArrangement();
    }
    /// <summary>
    /// Tab 0 allows 1 to 2 columns at 436 per column (width 900 gives 916/436 = 2). Tab 1 allows 1
    /// to 6 columns with 180, 280 or 420 per column by preview size (width 1000 at size 1 gives
    /// 1016/280 = 3). Other tabs use the 590 and 400 thresholds.
    /// </summary>
    int GalleryColumns(double width) => ContentTabs.SelectedIndex == 0
        // 保证大预览时右侧编辑栏仍有稳定宽度。
        ? Math.Clamp((int)((width + 16) / 436), 1, 2)
        : ContentTabs.SelectedIndex == 1
            // 拖拽会改变可用宽度；列数必须随现有尺寸档即时重算，不能缓存为一次性常量。
            ? Math.Clamp((int)((width + 16) / (_modelPreviewSize == 0 ? 180 : _modelPreviewSize == 2 ? 420 : 280)), 1, 6)
            : width >= 590 ? 3 : width >= 400 ? 2 : 1;

    void DetailSizeChanged(object sender, SizeChangedEventArgs e) => ApplyDetailLayout(e.NewSize.Width);

    /// <summary>
    /// Nothing is loaded when the image already has a source or the product changed. The gate
    /// limits concurrent preview loads, and the bitmap is assigned only if the same view is still
    /// current. Cancellation is ignored, while other exceptions reach the caller.
    /// </summary>
    async Task FillGalleryImageAsync(Image image, string id, string garment, bool sharp = false)
    {
        var request = _productViews.Current;
        var ct = ProductReadToken;
        if (image.Source is not null || _garment != garment) return;
        try
        {
            await _galleryImageGate.WaitAsync(ct);
            try
            {
                if (!IsProductStillCurrent(request)) return;
                var bitmap = await PreviewAsync(id, sharp);
                if (IsProductStillCurrent(request)) image.Source = bitmap;
            }
            finally { _galleryImageGate.Release(); }
        }
        catch (OperationCanceledException) { }
    }

    void ApplyDetailLayout(double width)
    {
        SourcePanel.Visibility = _sourcePanelCollapsed ? Visibility.Collapsed : Visibility.Visible;
        SourceExpandButton.Visibility = _sourcePanelCollapsed ? Visibility.Visible : Visibility.Collapsed;
        // The source column is 0 when collapsed, otherwise 290 at 1100 or wider, 220 at 760 or
        // wider, and 165 below.
        SourceColumn.Width = new(_sourcePanelCollapsed ? 0 : width >= 1100 ? 290 : width >= 760 ? 220 : 165);
        ApplyStylePanelLayout(width);
    }

    // 用户折叠原始资料时让生成画布取得这部分横向空间；UI 视图仍不发起数据写入。
    void SourcePanelCollapseClick(object sender, RoutedEventArgs e)
    {
        _sourcePanelCollapsed = true;
        ApplyDetailLayout(DetailPanel.ActualWidth);
        // The gallery width changes with the source column, so a rearrangement is queued.
        QueueGalleryArrangement();
    }

    // 重新展开原始资料栏；不修改数据。
    void SourcePanelExpandClick(object sender, RoutedEventArgs e)
    {
        _sourcePanelCollapsed = false;
        ApplyDetailLayout(DetailPanel.ActualWidth);
        QueueGalleryArrangement();
    }
}
