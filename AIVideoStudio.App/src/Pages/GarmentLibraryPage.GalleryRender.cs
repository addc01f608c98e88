/*
 * Rebuilds the garment gallery for the selected tab (look boards, model photos or videos) in
 * either the live view or the trash view, reusing card elements whose data has not changed.
 * RenderGalleryAsync first builds a signature string from everything that affects the output and
 * returns early if it equals the last rendered one. Otherwise it creates or reuses one card per
 * pending generation task and one per asset, keyed by task key or record id and checked against a
 * per-card version string. Look boards are then reordered through BoardOrder and grouped by style.
 * Finally the Gallery panel's children are reconciled against the new card list and the scroll
 * offset is restored.
 */
using System.Collections.Concurrent;
using System.Runtime;
using System.Net.Http.Headers;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Platform.Windows;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Text.Json;
using Windows.Graphics.Display;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Creates XAML elements and mutates page fields (_cards, _galleryCardsByKey,
    /// _galleryCardVersions, _gallerySignature), so it has to run on the UI thread.
    /// </summary>
    private async Task RenderGalleryAsync()
    {
        // Any index other than 1 or 2 maps to LOOK_BOARD, including -1 when no tab is selected.
        var type = ContentTabs.SelectedIndex switch { 1 => "MODEL_PHOTO", 2 => "VIDEO", _ => "LOOK_BOARD" };
        // Read once so the whole render uses one trash mode; the flag applies to every tab, not
        // only look boards.
        var trash = _lookTrash;
        ModelCoverFilterButton.Visibility = type == "MODEL_PHOTO" && !trash ? Visibility.Visible : Visibility.Collapsed;
        // The label names the mode the button switches to: with the cover filter on, it offers
        // going back to all images.
        ModelCoverFilterLabel.Text = _modelCoverOnly ? "全部图片" : "主图";
        ModelCoverFilterIcon.Symbol = _modelCoverOnly ? Symbol.Favorite : Symbol.OutlineStar;
        DownloadModelPhotosButton.Visibility = ContentTabs.SelectedIndex == 1 && !trash ? Visibility.Visible : Visibility.Collapsed;
        UploadModelPhotosButton.Visibility = ContentTabs.SelectedIndex == 1 && !trash ? Visibility.Visible : Visibility.Collapsed;
        // The flag tells the selection tools whether multi-select is possible, which is only on
        // the live model photo tab.
        RefreshModelSelection(type == "MODEL_PHOTO" && !trash);
        // In trash the button returns to the current tab; otherwise it shows a trash count
        // filtered by garment only, so it counts trashed items of every asset type.
        LookTrashButton.Content = trash
            ? $"返回{(type == "VIDEO" ? "视频" : type == "MODEL_PHOTO" ? "模特图" : "搭配方案")}"
            : $"回收站 ({_trashedBoards.Count(x => Text(x, "garment_id") == _garment)})";
        // Assets must belong to the current garment and carry this tab's asset_type in their
        // payload; the trash view reads _trashedBoards instead of _records.
        var assets = (trash ? _trashedBoards : _records).Where(x => Text(x, "garment_id") == _garment && Text(Payload(x), "asset_type") == type).ToList();
        var modelContext = "";
        if (type == "MODEL_PHOTO")
        {
            // model_cover is compared as a string, so only "true" or "True" counts; any other
            // value is treated as not a cover.
            if (_modelCoverOnly && !trash) assets = assets.Where(a => Text(Payload(a), "model_cover") is "true" or "True").ToList();
            // Narrows the list to the current page, then records that page's ids before
            // UpdateModelSelectionTools runs.
            assets = ModelPhotoPage(assets);
            _modelPageIds = assets.Select(Id).ToArray();
            UpdateModelSelectionTools();
            // Context, page and revision go into the signature, so a page change forces a rebuild
            // even when the asset JSON matches.
            modelContext = $"{_modelPhotoContext}:{_modelPhotoPage}:{_modelPhotoRevision}";
        }
        else
        {
            // Other tabs hide model photo pagination and stop any running model photo previews.
            ModelPhotoPagination.Visibility = Visibility.Collapsed;
            StopModelPhotoPreviews();
        }
        // The signature concatenates serialized assets, material packages, STYLE/LOOK records and
        // board tasks, so a change to any serialized field triggers a rebuild.
        var signature = _garment + type + trash + System.Text.Json.JsonSerializer.Serialize(_materialPackages)
            + System.Text.Json.JsonSerializer.Serialize(assets) + modelContext
            + (_modelCoverOnly && !trash).ToString() + (type == "MODEL_PHOTO" ? _modelPreviewSize.ToString() : "-1")
            + System.Text.Json.JsonSerializer.Serialize(_records.Where(x => Text(x, "kind") is "STYLE" or "LOOK"))
            + System.Text.Json.JsonSerializer.Serialize(VisibleGenerationRequests().Where(x => x.Kind is "BOARD" or "CLIENT_BOARD"))
            + System.Text.Json.JsonSerializer.Serialize(_clientBoardTasks.Where(x => x.Kind == "CLIENT_BOARD"));
        // An unchanged signature leaves the existing cards, their loaded images and the scroll
        // position untouched.
        if (signature == _gallerySignature) return;
        // Captured before any child is removed, because removing children can change the offset.
        var oldOffset = GalleryScroll.VerticalOffset;
        // Copies are needed because the live dictionaries are cleared and refilled below; these
        // copies are the reuse pool, and any card not taken from them is dropped.
        var previousCards = new Dictionary<string, FrameworkElement>(_galleryCardsByKey);
        var previousVersions = new Dictionary<string, string>(_galleryCardVersions);
        _galleryCardVersions.Clear();
        _galleryCardsByKey.Clear();
        _cards.Clear();
        // Drops every material board button except those whose key starts with "product" (ordinal
        // match).
        foreach (var key in _materialBoardButtons.Keys.Where(k => !k.StartsWith("product", StringComparison.Ordinal)).ToArray()) _materialBoardButtons.Remove(key);
        ContentEmpty.Text = type switch { "MODEL_PHOTO" => "尚无模特图。每套搭配旁已预留生成图片入口。", "VIDEO" => "尚无视频。每套搭配旁已预留生成视频入口。", _ => "选择风格数量，分析后生成搭配图。" };
        // Placeholders come from server-side generation requests plus client board tasks of the
        // same asset type.
        var pendingCards = VisibleGenerationRequests().Where(x => x.Type == type).Concat(_clientBoardTasks.Where(x => x.Type == type)).ToArray();
        if (type == "LOOK_BOARD")
        {
            // When a client-side board task exists for a style, server BOARD requests for that
            // style are hidden so the style shows one placeholder. Example: client style A with
            // BOARD tasks A and B keeps only B; BOARD tasks with an empty style are kept.
            var clientStyles = pendingCards.Where(x => x.Kind == "CLIENT_BOARD" && !string.IsNullOrWhiteSpace(x.Style)).Select(x => x.Style).ToHashSet(StringComparer.Ordinal);
            if (clientStyles.Count > 0)
                pendingCards = pendingCards.Where(x => x.Kind != "BOARD" || string.IsNullOrEmpty(x.Style) || !clientStyles.Contains(x.Style)).ToArray();
        }
        // The trash view never shows placeholders.
        if (trash) { pendingCards = Array.Empty<PendingRequest>(); ContentEmpty.Text = "回收站为空"; }
        else if (type == "MODEL_PHOTO" && _modelCoverOnly) ContentEmpty.Text = "尚未设置主图。点击全部图片，再将需要的图片设为主图。";
        // The empty message shows only when there are neither assets nor placeholders.
        ContentEmpty.Visibility = assets.Count == 0 && pendingCards.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Registers the pending keys in BoardOrder so they have order entries when the cards are
        // sorted below.
        if (type == "LOOK_BOARD") BoardOrder.AddBatch(pendingCards.Select(x => x.Key));
        foreach (var task in pendingCards)
        {
            // A placeholder card is reused only if its garment, type and serialized task are
            // identical to the previous render and the old element still exists.
            var version = _garment + type + System.Text.Json.JsonSerializer.Serialize(task);
            _galleryCardVersions[task.Key] = version;
            // Retained cards are added in the current iteration order; their position in Gallery
            // is settled later.
            if (previousVersions.GetValueOrDefault(task.Key) == version && previousCards.TryGetValue(task.Key, out var retained))
            {
                _cards.Add(retained);
                _galleryCardsByKey[task.Key] = retained;
                continue;
            }
            // BOARD and CLIENT_BOARD tasks get a spinner placeholder; any other kind shows the
            // style board image when a STYLE record named after task.Style exists.
            var boardTask = task.Kind is "BOARD" or "CLIENT_BOARD";
            var board = _records.FirstOrDefault(x => Text(x, "kind") == "STYLE" && Text(x, "name") == task.Style);
            var lookRecord = _records.FirstOrDefault(x => Text(x, "kind") == "LOOK" && Text(x, "operation") == task.Operation);
            var styleId = boardTask ? task.Style : lookRecord.ValueKind == JsonValueKind.Object ? Text(Payload(lookRecord), "style_id") : "";
            var productName = _products.FirstOrDefault(x => Text(x, "garment_id") == _garment);
            // Falls back to a generic title when the garment has no product record.
            var garmentName = productName.ValueKind == JsonValueKind.Object ? Text(productName, "name") : boardTask ? "搭配图" : "搭配视频";
            // The suffix is added only for multi-variant tasks, e.g. VariantIndex 2 of
            // VariantCount 3 gives "搭配 2/3".
            if (boardTask && task.VariantCount > 1) garmentName += $" · 搭配 {task.VariantIndex}/{task.VariantCount}";
            var inner = new StackPanel { Spacing = 10 };
            if (boardTask)
            {
                var state = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                // Failed or paused tasks show a warning icon instead of the spinner.
                if (task.State != "FAILED" && !IsTaskPaused(task)) state.Children.Add(new ProgressRing { IsActive = true, Width = 30, Height = 30 });
                else state.Children.Add(new SymbolIcon(Symbol.Important));
                // Status text precedence: client board first, then failed, then paused, then
                // SUCCEEDED/IMAGE_RECEIVED via TaskStatus, and otherwise the generic in-progress
                // text.
                state.Children.Add(new TextBlock { Text = task.Kind == "CLIENT_BOARD" ? "客户端正在生成搭配图" : task.State == "FAILED" ? "搭配图生成失败" : IsTaskPaused(task) ? "续查已暂停 · 结果待确认" : task.State is "SUCCEEDED" or "IMAGE_RECEIVED" ? TaskStatus(task) : "正在生成搭配图", FontSize = 15, TextAlignment = TextAlignment.Center });
                if (task.State != "FAILED" && !IsTaskPaused(task))
                {
                    state.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 150, Height = 3 });
                    state.Children.Add(new TextBlock { Text = "完成后自动显示在搭配方案中", FontSize = 12, Opacity = .7, TextAlignment = TextAlignment.Center });
                }
                var placeholder = new Border { Height = 150, CornerRadius = new CornerRadius(10), Background = new SolidColorBrush(Windows.UI.Color.FromArgb(80, 80, 75, 105)), Child = state };
                inner.Children.Add(placeholder);
            }
            else if (board.ValueKind == JsonValueKind.Object)
            {
                // Starts from any cached image for the style, and AttachViewportImage defers
                // EnsureImageLoadedAsync until the image is needed. imageGarment pins the garment
                // of this render inside the lambda.
                var reference = new Image { Source = _images.GetValueOrDefault(task.Style), Height = 180, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                var imageGarment = _garment;
                AttachViewportImage(reference, () => EnsureImageLoadedAsync(board, imageGarment, reference));
                inner.Children.Add(reference);
            }
            // Only non-board tasks show their duration in seconds.
            inner.Children.Add(new TextBlock { Text = boardTask ? garmentName : garmentName + $" · {task.Seconds}秒", FontSize = 16, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            var progress = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            progress.Children.Add(new TextBlock { Text = task.Kind == "CLIENT_BOARD" ? "客户端生成中 · 完成后自动归档" : TaskStatus(task), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap });
            inner.Children.Add(progress);
            if (!string.IsNullOrEmpty(task.Error))
                inner.Children.Add(new TextBlock { Text = GarmentGenerationProgress.ErrorDetail(task.Error), TextWrapping = TextWrapping.Wrap, FontSize = 12 });
            // Client board tasks get no action row; they finish on their own.
            if (task.Kind != "CLIENT_BOARD")
            {
                var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                var detail = new Button { Content = task.State == "FAILED" ? "查看失败 / 手动重试" : "查看生成进度", Style = (Style)Resources["GarmentLookSecondaryAction"], HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 150 };
                detail.Click += (_, _) => ShowProgressDialog();
                actions.Children.Add(detail);
                var more = new MenuFlyout();
                if (task.State != "FAILED")
                {
                    var query = new MenuFlyoutItem { Text = "查询原任务（不重新生成）" };
                    // Polls the existing task again without submitting a new generation.
                    query.Click += async (_, _) => await PollRequestAsync(task);
                    more.Items.Add(query);
                    // Stopping is offered only while the task is still in _pending and not already
                    // paused.
                    if (!IsTaskPaused(task) && _pending.Any(x => x.Key == task.Key))
                    {
                        var stop = new MenuFlyoutItem { Text = "停止自动续查" };
                        stop.Click += async (_, _) => await PauseGenerationAsync(task);
                        more.Items.Add(stop);
                    }
                }
                else
                {
                    // The failed card's manual retry ("查看失败 / 手动重试") submits the request again under a new key.
                    var retry = new MenuFlyoutItem { Text = "手动重试" };
                    retry.Click += async (_, _) => await RetryRequestAsync(task);
                    more.Items.Add(retry);
                }
                // The separator is added only when other items precede it; removal refreshes the
                // page with this task's key.
                if (CanRemovePlaceholder(task))
                {
                    if (more.Items.Count > 0) more.Items.Add(new MenuFlyoutSeparator());
                    var remove = new MenuFlyoutItem { Text = task.State == "FAILED" ? "移除失败记录" : "移除占位" };
                    remove.Click += async (_, _) => await RefreshCurrentAsync(false, task.Key);
                    more.Items.Add(remove);
                }
                var menu = new Button { Content = new SymbolIcon(Symbol.More), Style = (Style)Resources["GarmentLookSecondaryAction"], HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 36, Padding = new Thickness(8) };
                AutomationProperties.SetName(menu, "更多任务操作");
                menu.Flyout = more;
                actions.Children.Add(menu);
                inner.Children.Add(actions);
            }
            var card = new Border { Child = inner, Style = (Style)Application.Current.Resources["CardBorderStyle"], Padding = new Thickness(12) };
            // The key in Tag is what the look board sort below uses to find the card's BoardOrder
            // entry.
            card.Tag = task.Key;
            if (!string.IsNullOrEmpty(task.Operation)) ToolTipService.SetToolTip(card, "任务编号：" + task.Operation);
            _galleryCardsByKey[task.Key] = card;
            _cards.Add(card);
        }
        foreach (var asset in assets)
        {
            var idName = Id(asset);
            var isLook = type == "LOOK_BOARD";
            // The parent LOOK record is found through the asset's parent_id.
            var look = _records.FirstOrDefault(x => Text(x, "kind") == "LOOK" && Id(x) == Text(asset, "parent_id"));
            var styleId = look.ValueKind == JsonValueKind.Object ? Text(Payload(look), "style_id") : "";
            var productName = _products.FirstOrDefault(x => Text(x, "garment_id") == _garment);
            var title = productName.ValueKind == JsonValueKind.Object ? Text(productName, "name") : type == "VIDEO" ? "商品视频" : "商品图片";
            // Custom uploads override the product title on the model photo tab.
            if (type == "MODEL_PHOTO" && Text(Payload(asset), "custom_upload") is "True" or "true") title = "自定义模特图";
            if (look.ValueKind == JsonValueKind.Object && Payload(look).TryGetProperty("variant_count", out var variantCount) && variantCount.GetInt32() > 1)
                title += $" · 搭配 {Text(Payload(look), "variant_index")}/{variantCount.GetInt32()}";
            // Raw asset and product JSON, plus preview size and revision for model photos, form
            // the reuse version, so a rename, an updated product or a resize rebuilds the card.
            var version = _garment + type + trash + asset.GetRawText() + (productName.ValueKind == JsonValueKind.Object ? productName.GetRawText() : "")
                + (type == "MODEL_PHOTO" ? _modelPreviewSize.ToString() : "-1")
                + (type == "MODEL_PHOTO" ? _modelPhotoRevision.ToString() : "");
            _galleryCardVersions[idName] = version;
            if (previousVersions.GetValueOrDefault(idName) == version && previousCards.TryGetValue(idName, out var retained))
            {
                _cards.Add(retained);
                _galleryCardsByKey[idName] = retained;
                continue;
            }
            FrameworkElement? cardRef = null;
            var box = new Border { Style = (Style)Application.Current.Resources["CardBorderStyle"], Padding = new Thickness(12) };
            cardRef = box;
            // Builds the card body; video cards call it at once, while other cards hand it to
            // AttachViewportContent so it runs later.
            StackPanel Content()
            {
                var panel = new StackPanel { Spacing = 10 };
                if (type == "VIDEO")
                {
                    // A poster button that LoadVideoPreview turns into the downloaded video when pressed.
                    var (frame, poster, loading) = (new Grid(), new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform }, new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Center });
                    var player = new MediaPlayerElement { AreTransportControlsEnabled = true, Visibility = Visibility.Collapsed };
                    var play = new Button { Content = poster, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };
                    frame.Children.Add(player); frame.Children.Add(play); frame.Children.Add(loading);
                    // LoadVideoPreview returns the loader that AttachViewportImage invokes for the
                    // poster.
                    AttachViewportImage(poster, LoadVideoPreview(idName, frame, poster, loading, player, play));
                    panel.Children.Add(frame);
                }
                else
                {
                    // Initial source comes from the image cache keyed by look_image_url.
                    var image = new Image { Height = 290, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, Source = _images.GetValueOrDefault(Text(asset, "look_image_url")) };
                    // Registered for every non-video asset, look boards included.
                    _modelPhotoImageViews[idName] = image;
                    var modelContext = type == "MODEL_PHOTO" ? _modelPhotoContext : "";
                    // Model photos load under the current garment; other assets use their own
                    // garment_id.
                    var imageGarment = type == "MODEL_PHOTO" ? _garment : Text(asset, "garment_id");
                    AttachViewportImage(image, () => EnsureImageLoadedAsync(asset, imageGarment, image, modelContext));
                    // _menuAsset is set before the shared preview handler runs so it knows which
                    // asset was tapped.
                    image.DoubleTapped += (sender, e) => { _menuAsset = idName; OnPreviewDoubleTapped(sender, e); };
                    panel.Children.Add(image);
                    if (type == "MODEL_PHOTO")
                    {
                        // A second, 72-pixel preview is shown only when the record has a
                        // preview_url.
                        if (!string.IsNullOrWhiteSpace(Text(asset, "preview_url")))
                        {
                            var preview = new Image { Height = 72, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, Source = _images.GetValueOrDefault(Text(asset, "preview_url")) };
                            var previewGarment = _garment;
                            AttachViewportImage(preview, () => EnsureImageLoadedAsync(asset, previewGarment, preview, modelContext));
                            panel.Children.Add(preview);
                        }
                        _modelPhotoImages[idName] = image;
                        // Marks the image as already loaded when the cached path equals the
                        // record's local_path.
                        if (_modelPhotoImagePaths.GetValueOrDefault(idName) == Text(asset, "local_path")) image.Tag = "loaded";
                    }
                    else cardRef = image;
                }
                var titleText = new TextBlock { Text = title, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
                // A pending rename title is applied only while updated_at and file_hash still
                // match the values stored at rename time, and it is consumed once.
                var recordVersion = Text(asset, "updated_at") + ":" + Text(asset, "file_hash");
                if (_renamedRecordVersions.GetValueOrDefault(idName) == recordVersion && _renamedTitles.TryGetValue(idName, out var renamedTitle))
                {
                    titleText.Text = renamedTitle;
                    _renamedTitles.Remove(idName);
                    _renamedRecordVersions.Remove(idName);
                }
                panel.Children.Add(titleText);
                // The card's actions; the handlers act on the card they are pressed on (_menuAsset).
                var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                void AddAction(string label, RoutedEventHandler click)
                {
                    // Every action button is disabled in demo mode.
                    var button = new Button { Content = label, IsEnabled = !_demo };
                    // Shared handlers read _menuAsset and _menuTitle, so these are set before the
                    // handler is called.
                    button.Click += (sender, e) => { _menuAsset = idName; _menuTitle = title; click(sender, e); };
                    actions.Children.Add(button);
                }
                // Runs the named action for this asset through RunAsync.
                async void GalleryAction(string action) => await RunAsync(() => RunGalleryActionAsync(action, idName));
                // Trashed look boards use the restore/purge handlers; other trashed items go
                // through RunGalleryActionAsync; live look boards get photo, video and delete;
                // model photos and videos get delete, and model photos also get a selector at the
                // top and a cover button.
                if (trash && isLook) { AddAction("恢复", OnRestoreClick); AddAction("永久删除", OnPurgeClick); }
                else if (trash) { AddAction("恢复", (_, _) => GalleryAction("restore")); AddAction("永久删除", (_, _) => GalleryAction("purge")); }
                else if (isLook) { AddAction("去拍照", ApplyPhotoClick); AddAction("生成视频", ApplyVideoClick); AddAction("删除当前搭配", OnDeleteClick); }
                else
                {
                    if (type == "MODEL_PHOTO") { panel.Children.Insert(0, CreateModelPhotoSelector(idName)); actions.Children.Add(CreateModelCoverButton(asset)); }
                    AddAction("删除", (_, _) => GalleryAction("delete"));
                }
                panel.Children.Add(actions);
                return panel;
            }
            if (type == "VIDEO") box.Child = Content();
            else AttachViewportContent(box, Content);
            // Asset cards are tagged with the parent LOOK id, not their own id, so BoardOrder
            // entries are looked up by look id.
            box.Tag = Text(asset, "parent_id");
            _galleryCardsByKey[idName] = box;
            _cards.Add(box);
        }
        if (type == "LOOK_BOARD")
        {
            // Tags in this set always take the retry-age branch of the sort below.
            var pendingKeys = pendingCards.Select(x => x.Key).ToHashSet();
            // Settled boards sort by when they were first seen. Pending, retrying or
            // still-containerised cards sort by retry age plus the current epoch time, which
            // places them after settled boards. Cards without a registered key sort last with
            // long.MaxValue.
            var orderedCards = _cards.OrderBy(card => card.Tag is string key && BoardOrder.TryGetValue(key, out var order)
                ? !pendingKeys.Contains(key) && _galleryCardsByKey.Values.Contains(card) && !_pendingContainers.Contains(card) ? (long)(order.FirstSeen / TimeSpan.FromMilliseconds(1)) : (long)((DateTimeOffset.UtcNow - order.RetryStartedAt).TotalMilliseconds + (DateTimeOffset.UtcNow - DateTimeOffset.UnixEpoch).TotalMilliseconds)
                : long.MaxValue).ToArray();
            // OrderBy is a stable sort, so cards with equal keys keep the build order.
            _cards.Clear(); _cards.AddRange(orderedCards);
            // The trash view clears the style grouping instead of rebuilding it.
            if (trash) ClearStyleGallery(); else GroupStyleGallery(assets, pendingCards);
        }
        else ClearStyleGallery();
        ArrangeGallery();
        var visibleCards = _cards.ToHashSet();
        // Iterates from the end so removals do not shift indices that are still to be visited.
        for (var index = Gallery.Children.Count - 1; index >= 0; index--)
            if (!visibleCards.Contains((FrameworkElement)Gallery.Children[index])) Gallery.Children.RemoveAt(index);
        // Only cards missing from Gallery are inserted; Math.Min clamps the index, e.g. index 5
        // with 3 children appends at position 3. Cards already present keep their place.
        for (var index = 0; index < _cards.Count; index++)
            if (!Gallery.Children.Contains(_cards[index]))
                Gallery.Children.Insert(Math.Min(index, Gallery.Children.Count), _cards[index]);
        // The offset is restored after layout because the new children change the extent.
        RestoreGalleryOffsetAfterLayout(oldOffset);
        // The signature is stored only after the rebuild completes, so the next call can skip
        // identical work.
        _gallerySignature = signature;
        // Large galleries (20 or more cards) log the total card count and how many keys were
        // reused from the previous render.
        if (_cards.Count >= 20) Services.Logger.Write($"搭配列表增量更新：{_cards.Count}项，复用{_galleryCardsByKey.Count(x => previousCards.ContainsKey(x.Key))}项。");
    }
}
