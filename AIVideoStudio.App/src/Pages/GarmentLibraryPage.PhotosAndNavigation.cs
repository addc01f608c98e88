/*
 * Runs the model-photo part of the garment page: checkbox multi-select, batch cover or trash
 * actions, per-photo cover toggles and uploads. It also moves between products through cached
 * previews, full refreshes, prev/next buttons, arrow keys and opening a product by id, and it is
 * the entry point for the Qianchuan import. Selection lives in _selectedModelPhotos and
 * _modelPhotoChecks, which the checkbox handlers keep in step, while UpdateModelSelectionTools
 * recomputes which buttons are usable. Async work captures _garment, _scope and _client before
 * awaiting and compares them again after each await, dropping the work if the page has moved on.
 * Product loads are keyed by _productViews requests, and the _recordRefresh semaphore serializes
 * the cached preview and the full refresh so they never apply records at the same time.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class GarmentLibraryPage
    {
        /// <summary>
        /// Returns early while ModelSelectionCount is null, so it can be called before the
        /// selection controls exist. Otherwise it recomputes every selection-related enabled state
        /// from the busy, demo, archived and trash flags.
        /// </summary>
        private void UpdateModelSelectionTools()
        {
            if (ModelSelectionCount is null) return;
            ModelSelectionCount.Text = $"已选 {_selectedModelPhotos.Count} 张";
            var ready = !_busy && !_demo && !_archived && _garment is not null && !_lookTrash;
            // Batch cover and delete need a writable, non-demo, non-trash garment and at least one
            // selected photo. Select-page only needs ids on the current page, so it stays usable
            // in demo mode.
            ModelBatchCover.IsEnabled = ModelBatchDelete.IsEnabled = ready && _selectedModelPhotos.Count > 0;
            ModelSelectPage.IsEnabled = !_busy && !_archived && !_lookTrash && _modelPageIds.Length > 0;
            ModelClearSelection.IsEnabled = !_busy && _selectedModelPhotos.Count > 0;
            ModelPreviewSize.IsEnabled = !_busy;
            foreach (var kv in _modelPhotoChecks)
            {
                kv.Value.IsEnabled = !_busy && !_archived;
            }
        }

        /// <summary>
        /// The initial IsChecked comes from the selection set, so a gallery re-render keeps earlier
        /// ticks. Registering under the id replaces any older box for that photo, so select-page
        /// and clear reach the box currently shown.
        /// </summary>
        private CheckBox CreateModelPhotoSelector(string id)
        {
            var check = new CheckBox
            {
                Content = "选择图片",
                IsChecked = _selectedModelPhotos.Contains(id),
                IsEnabled = !_busy && !_archived,
            };
            check.Checked += (_, _) =>
            {
                _selectedModelPhotos.Add(id);
                UpdateModelSelectionTools();
            };
            check.Unchecked += (_, _) =>
            {
                _selectedModelPhotos.Remove(id);
                UpdateModelSelectionTools();
            };
            _modelPhotoChecks[id] = check;
            return check;
        }

        /// <summary>
        /// Adds every id on the current page, including ones with no registered checkbox. Setting
        /// IsChecked on an unchecked box also raises Checked, which adds the id again and refreshes
        /// the tools.
        /// </summary>
        private void ModelSelectPageClick(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            foreach (var id in _modelPageIds)
            {
                _selectedModelPhotos.Add(id);
                if (_modelPhotoChecks.TryGetValue(id, out var check)) check.IsChecked = true;
            }
            UpdateModelSelectionTools();
        }

        private void ModelClearSelectionClick(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            // The set is emptied first, so each Unchecked fired by the loop below removes an id
            // that is already gone.
            _selectedModelPhotos.Clear();
            foreach (var check in _modelPhotoChecks.Values) check.IsChecked = false;
            UpdateModelSelectionTools();
        }

        private async void ModelPreviewSizeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Gallery is null || !_loaded) return;
            // SelectedIndex is -1 when nothing is selected, so the clamp maps that to 0 and
            // anything above 2 to 2.
            _modelPreviewSize = Math.Clamp(ModelPreviewSize.SelectedIndex, 0, 2);
            // Blanked here and after every other gallery change in this file before the gallery is
            // rendered again.
            _gallerySignature = "";
            await RunAsync(RenderGalleryAsync);
        }

        private async void ModelBatchCoverClick(object sender, RoutedEventArgs e) =>
            await ApplySelectedModelPhotosAsync(false);

        private async void ModelBatchDeleteClick(object sender, RoutedEventArgs e) =>
            await ApplySelectedModelPhotosAsync(true);

        /// <summary>
        /// Shared by batch cover and batch delete. Delete asks for confirmation before anything
        /// runs. Ids are copied to an array so removing finished ids from the set cannot disturb
        /// the loop.
        /// </summary>
        private async Task ApplySelectedModelPhotosAsync(bool delete)
        {
            if (_busy || _demo || _archived || _client is null || _garment is null || _selectedModelPhotos.Count == 0) return;
            var garment = _garment;
            var scope = _scope;
            var client = _client;
            var ids = _selectedModelPhotos.ToArray();
            if (delete)
            {
                var confirmed = await AppDialogs.ConfirmAsync(
                    $"删除选中的 {ids.Length} 张模特图？", "选中的图片将移入回收站，可恢复。",
                    "移入回收站", "取消");
                if (!confirmed) return;
            }
            await RunAsync(async () =>
            {
                int done = 0, failed = 0;
                // Requests go one at a time, and the context is checked before and after each one.
                // If the page switched garment, scope or client, the method returns without
                // reloading or reporting.
                foreach (var id in ids)
                {
                    CheckIdentity();
                    if (garment != _garment || scope != _scope || client != _client) return;
                    try
                    {
                        if (delete) await client.DeleteSourceAsync(garment, id, _lifetime.Token);
                        else await client.SetModelCoverAsync(garment, id, _lifetime.Token);
                        CheckIdentity();
                        if (garment != _garment || scope != _scope || client != _client) return;
                        done++;
                        _selectedModelPhotos.Remove(id);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        failed++;
                        Services.Logger.Write("模特图批量操作失败：" + id + " " + ex.Message);
                    }
                }
                _productCoverChanged = true;
                _productCoverImages.Clear();
                _gallerySignature = "";
                if (garment == _garment && scope == _scope && client == _client) await LoadRecordsAsync();
                // For example, 5 selected with 3 successes and 2 failures gives a warning that 3
                // were handled and 2 remain ticked. With no failures it shows a success.
                var message = $"{(delete ? "移入回收站" : "设为主图")} {done} 张" + (failed > 0 ? $"，{failed} 张未完成，保留勾选可重试。" : "。");
                Message(message, failed > 0 ? InfoBarSeverity.Warning : InfoBarSeverity.Success);
            });
        }

        private async void ModelCoverFilterClick(object sender, RoutedEventArgs e)
        {
            // Only acts on the tab at index 1. Toggling the filter resets to the first photo page
            // and jumps the scroll to the top without animation.
            if (_busy || _garment is null || _lookTrash || ContentTabs.SelectedIndex != 1) return;
            _modelCoverOnly = !_modelCoverOnly;
            _modelPhotoPage = 0;
            _gallerySignature = "";
            GalleryScroll.ChangeView(null, 0, null, true);
            await RunAsync(RenderGalleryAsync);
        }

        private Button CreateModelCoverButton(JsonElement asset)
        {
            // The payload flag is compared as the strings "true" or "True", so any other value
            // counts as not a cover.
            var selected = Text(Payload(asset), "model_cover") is "true" or "True";
            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            content.Children.Add(new SymbolIcon(selected ? Symbol.Favorite : Symbol.OutlineStar)
            {
                Width = 14,
                Height = 14,
            });
            content.Children.Add(new TextBlock { Text = selected ? "主图" : "设为主图", FontSize = 12 });
            var button = new Button
            {
                Content = content,
                IsEnabled = !_demo,
                Padding = new Thickness(6, 4, 6, 4),
                MinHeight = 32,
            };
            if (selected)
            {
                button.Foreground = button.BorderBrush = (Brush)Application.Current.Resources["BrandAccentBrush"];
                button.BorderThickness = new Thickness(1);
            }
            ToolTipService.SetToolTip(button, selected ? "详情页模块生成主图时优先使用；点击取消，可选多张" : "设为主图优先，可选多张，用于详情页模块生成主图");
            AutomationProperties.SetName(button, selected ? "取消主图优先" : "设为主图优先");
            // The context is captured when the button is built. The click handler compares it with
            // the live fields so a stale button does nothing.
            var garment = _garment;
            var client = _client;
            var scope = _scope;
            button.Click += async (s, e) =>
            {
                CheckIdentity();
                if (garment is null || client is null || garment != _garment || client != _client || scope != _scope || _busy || _demo) return;
                try
                {
                    await RunAsync(async () =>
                    {
                        var assetId = Id(asset);
                        await MarkBoardStaleAsync("修改主图优先设置", garment, scope);
                        CheckIdentity();
                        if (garment is null || client is null || garment != _garment || client != _client || scope != _scope) return;
                        // Sends !selected, so the request toggles relative to the state the button
                        // was rendered with, not a freshly read value. The board is marked stale
                        // before the change is saved.
                        await client.SetModelCoverAsync(garment, assetId, _lifetime.Token, !selected);
                        CheckIdentity();
                        if (garment != _garment || client != _client || scope != _scope) return;
                        _productCoverChanged = true;
                        _productCoverImages.Clear();
                        _gallerySignature = "";
                        await LoadRecordsAsync();
                        Message(selected ? "已取消主图优先。" : "已设为主图优先，可继续选择多张。", InfoBarSeverity.Success);
                    });
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) when (!CrossScopeMutationScope.IsReceiptUncertain(ex))
                {
                    Message("设置主图没能保存：" + ex.Message, InfoBarSeverity.Error);
                }
            };
            return button;
        }

        private async void UploadModelPhotosClick(object sender, RoutedEventArgs e)
        {
            if (_demo || _client is null || _garment is null || _lookTrash) return;
            await RunAsync(async () =>
            {
                var client = _client;
                var garment = _garment;
                var scope = _scope;
                var files = await AIVideoStudio.App.Platform.FilePickerHelpers.PickImagesAsync(App.MainWindowHandle);
                // Every picked file is validated before the first upload starts.
                foreach (var file in files) GarmentUploadLimits.ValidateFile(file, "PRODUCT_SOURCE");
                int uploaded = 0;
                foreach (var path in files)
                {
                    CheckIdentity();
                    if (garment != _garment || scope != _scope || client != _client) return;
                    await using var input = File.OpenRead(path);
                    // SHA-256 of the file contents as hex, so the same image always yields the
                    // same "custom-model:" key whatever its path. The stream is opened only for
                    // hashing, and the upload call gets the path.
                    var hash = Convert.ToHexString(await SHA256.HashDataAsync(input, _lifetime.Token));
                    var asset = await client.UploadAssetAsync(garment, path, "custom-model:" + hash, "MODEL_PHOTO", null, _lifetime.Token);
                    CheckIdentity();
                    if (garment != _garment || scope != _scope || client != _client) return;
                    await SeedUploadedAssetAsync(path, asset);
                    uploaded++;
                }
                // If nothing uploaded, or the context changed mid-batch, nothing is reloaded and
                // no message is shown.
                if (uploaded == 0) return;
                _productCoverChanged = true;
                _modelPhotoPage = 0;
                await LoadRecordsAsync();
                Message($"已上传 {uploaded} 张模特图，可点击星标设为主图。", InfoBarSeverity.Informational);
            });
        }

        /// <summary>
        /// Uses the current product view request's token, or _lifetime.Token when no request is
        /// current.
        /// </summary>
        private CancellationToken ProductReadToken => _productViews.Current?.Token ?? _lifetime.Token;

        /// <summary>
        /// Skips while busy. Cancellation is silent and other errors become an error message, so
        /// callers need no handlers of their own.
        /// </summary>
        private async Task RunNavigationAsync(Func<Task> action)
        {
            if (_busy) return;
            try
            {
                CheckIdentity();
                await action();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Message(ex.Message, InfoBarSeverity.Error); }
        }

        /// <summary>
        /// Caches the current view only when it is fully loaded: not demo, not loading, a current
        /// request exists and basic attributes have arrived. The product must also still be in
        /// _products. Active records and trashed boards are stored together in one list.
        /// </summary>
        private void RememberProductView()
        {
            if (_demo || _productViews.Loading || _productViews.Current is not { } request || !_basicAttributesLoaded) return;
            var product = _products.FirstOrDefault(p => Text(p, "garment_id") == request.Garment);
            if (product.ValueKind != JsonValueKind.Object) return;
            var attributes = JsonSerializer.SerializeToElement(new CachedBasicAttributes(_basicAttributes, _basicAttributeReport));
            _productViews.Store(request,
                new GarmentProductViewSnapshot(product, _records.Concat(_trashedBoards).ToList(),
                    attributes, _materialPackages.ToList()));
        }

        private async Task ShowCachedProductRecordsAsync(CloudGarmentClient client, GarmentProductViewLoading.Request request)
        {
            try
            {
                // The garment id is escaped so it stays a single path segment, for example "a/b"
                // becomes "a%2Fb".
                var cached = await client.ReadCachedListAsync(
                    "garments/" + Uri.EscapeDataString(request.Garment) + "/records?include_deleted=true",
                    request.Token);
                if (cached is null) return;
                await _recordRefresh.WaitAsync(request.Token);
                try
                {
                    // The cached list is applied only while the request is current and
                    // _productViews still reports Loading. Errors here are only logged, since this
                    // is just a preview.
                    if (!_productViews.IsCurrent(request) || !_productViews.Loading || client != _client) return;
                    CheckIdentity();
                    ApplyRecords(cached.Items.ToList());
                    await RenderRecordsAsync(false);
                }
                finally
                {
                    _recordRefresh.Release();
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Services.Logger.Write("商品缓存预览：" + ex.Message); }
        }

        private async Task RefreshProductViewAsync(CloudGarmentClient client, GarmentProductViewLoading.Request request)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // The snapshot is fetched before taking _recordRefresh, so the network wait does
                // not block the cached preview or other record writers.
                var snapshot = await GarmentProductViewSnapshot.LoadAsync(client, request.Garment, request.Token);
                await _recordRefresh.WaitAsync(request.Token);
                try
                {
                    if (!_productViews.IsCurrent(request) || client != _client) return;
                    CheckIdentity();
                    await ApplyProductViewAsync(snapshot, request);
                    // Checked again because applying the view awaits rendering, during which
                    // another product may have been requested.
                    if (!_productViews.IsCurrent(request)) return;
                    _productViews.Store(request, snapshot);
                    SetEnabled();
                    _timer.Start();
                    Services.Logger.Write($"商品切换资料刷新完成：{request.Garment} elapsed_ms={stopwatch.ElapsedMilliseconds} records={snapshot.Records.Count}");
                }
                finally
                {
                    _recordRefresh.Release();
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Services.Logger.Write("商品切换资料同步：" + ex);
                // The full error is always logged. The warning is shown only if the failed request
                // is still the current one.
                if (_productViews.IsCurrent(request))
                    Message("商品资料尚未同步完整，可继续浏览或切换商品，生成操作暂不可用。" + ex.Message,
                        InfoBarSeverity.Warning);
            }
        }

        private async Task ApplyProductViewAsync(GarmentProductViewSnapshot snapshot,
            GarmentProductViewLoading.Request request)
        {
            if (!_productViews.IsCurrent(request)) return;
            // A mismatched garment_id throws, and RefreshProductViewAsync turns that into its
            // warning.
            if (Text(snapshot.Product, "garment_id") != request.Garment)
                throw new InvalidOperationException("返回的商品资料与当前商品不一致。");
            ReplaceProduct(snapshot.Product);
            _archived = IsArchived(snapshot.Product);
            _targetScope = Scope(snapshot.Product);
            _detailGroupId = Text(snapshot.Product, "group_id");
            Heading.Text = Text(snapshot.Product, "name");
            Subtitle.Text = "分组 · " + ProductGroupName(snapshot.Product) +
                "   ·   商品 ID · " + request.Garment + "   ·   " + ScopeLabel(_targetScope) +
                (_archived ? "   ·   已删除，可恢复" : "   ·   团队共享");
            ApplyRecords(snapshot.Records.ToList());
            SetBasicAttributes(snapshot.Attributes);
            _basicAttributesLoaded = true;
            _materialPackages = snapshot.MaterialPackages.ToList();
            // Keeps the selected material package if it is still in the new list, otherwise takes
            // the first. For example, a previous "p2" with the list [p1, p3] becomes p1, and an
            // empty list gives null.
            if (_materialPackageId is null ||
                !_materialPackages.Any(p => Text(p, "package_id") == _materialPackageId))
                _materialPackageId = _materialPackages.Select(p => Text(p, "package_id")).FirstOrDefault();
            if (snapshot.Activity is { } activity) ApplyGroupActivity(activity, request.Garment);
            await RenderRecordsAsync(false);
            if (!_productViews.IsCurrent(request)) return;
            RenderCatalogPair();
            // Built from scope, garment and the serialized active and trashed records.
            _recordSyncSignature = _scope + ":" + request.Garment +
                JsonSerializer.Serialize(_records) + JsonSerializer.Serialize(_trashedBoards);
        }

        public async Task OpenForRefinementAsync(string garment)
        {
            try
            {
                // Polls up to 600 times at 50 ms, about 30 seconds, for the page to finish loading
                // and become idle. If it still isn't ready, it returns silently.
                for (var attempt = 0; attempt < 600 && (!_loaded || _busy); attempt++)
                    await Task.Delay(50);
                if (!_loaded || _busy || _lifetime.IsCancellationRequested) return;
                CheckIdentity();
                var product = _products.FirstOrDefault(row => Text(row, "garment_id") == garment);
                // A missing product yields a default JsonElement whose ValueKind is Undefined,
                // which leads to the warning.
                if (product.ValueKind != JsonValueKind.Object)
                {
                    Message("当前账号下未找到这款商品，请刷新商品库后查看。", InfoBarSeverity.Warning);
                    return;
                }
                await RunNavigationAsync(() => OpenProductAsync(product));
                Message("已打开批次商品，可在搭配方案中继续单品精修。", InfoBarSeverity.Informational);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Message("商品暂不能打开：" + ex.Message, InfoBarSeverity.Error);
            }
        }

        /// <summary>
        /// Left and Right are scoped to this page for previous and next product.
        /// </summary>
        private void InitializeProductShortcuts()
        {
            foreach (var key in new[] { Windows.System.VirtualKey.Left, Windows.System.VirtualKey.Right })
            {
                var accelerator = new KeyboardAccelerator { Key = key, ScopeOwner = this };
                accelerator.Invoked += ProductShortcutInvoked;
                KeyboardAccelerators.Add(accelerator);
            }
        }

        private async void ProductShortcutInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Ignored while loading, busy or already navigating, with no garment, with the
            // navigation panel hidden, or while any popup is open.
            if (!_loaded || _busy || _productShortcutNavigating || _garment is null || XamlRoot is null ||
                ProductNavigationPanel.Visibility != Visibility.Visible ||
                VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot).Count > 0) return;
            // Walks up from the focused element. If it or any ancestor is an editing, selection or
            // media control, the arrow key is left to that control and not marked handled.
            for (var focused = FocusManager.GetFocusedElement(XamlRoot) as DependencyObject; focused is not null;
                 focused = VisualTreeHelper.GetParent(focused))
            {
                if (focused is TextBox or PasswordBox or RichEditBox or ComboBox or AutoSuggestBox or
                    NumberBox or Slider or Selector or TabView or ToggleSwitch or MediaPlayerElement or ContentDialog)
                    return;
            }
            var next = sender.Key == Windows.System.VirtualKey.Right;
            if (!(next ? NextProductButton.IsEnabled : PreviousProductButton.IsEnabled)) return;
            args.Handled = true;
            // Blocks re-entry from held or repeated keys until the current navigation finishes.
            _productShortcutNavigating = true;
            try { await NavigateProductAsync(next); }
            finally { _productShortcutNavigating = false; }
        }

        /// <summary>
        /// Sort index 1 is passed as a flag, so neighbours follow the list order the user picked.
        /// </summary>
        private GarmentProductNavigation ProductNeighbours() =>
            GarmentProductNavigation.Select(_products, _garment ?? "", _detailGroupId, _archived,
                ProductSort?.SelectedIndex == 1);

        private void UpdateProductNavigation()
        {
            if (ProductNavigationPanel is null) return;
            ProductNavigationPanel.Visibility = _garment is null ? Visibility.Collapsed : Visibility.Visible;
            var navigation = ProductNeighbours();
            PreviousProductButton.IsEnabled = !_busy && navigation.Previous.HasValue;
            NextProductButton.IsEnabled = !_busy && navigation.Next.HasValue;
            // Position 0 means the current product was not found among its neighbours, so a
            // generic label replaces "3 / 10" style text.
            ProductNavigationCount.Text = navigation.Position > 0
                ? $"分组内 {navigation.Position} / {navigation.Count} 款"
                : "当前分组";
        }

        private async void PreviousProductClick(object sender, RoutedEventArgs e) => await NavigateProductAsync(false);

        private async void NextProductClick(object sender, RoutedEventArgs e) => await NavigateProductAsync(true);

        private async Task NavigateProductAsync(bool next)
        {
            if (_busy || _garment is null) return;
            var navigation = ProductNeighbours();
            if ((next ? navigation.Next : navigation.Previous) is not { } product) return;
            // The current tab index is carried over, so the neighbour opens on the same tab.
            var tab = ContentTabs.SelectedIndex;
            await RunNavigationAsync(() => OpenProductAsync(product, tab));
        }

        private async void QianchuanImportClick(object sender, RoutedEventArgs e) => await ShowQianchuanImportAsync();

        private async Task ShowQianchuanImportAsync()
        {
            if (_demo)
            {
                Message("这是本地只读预览，不能从千川导入商品。请在正常版本登录主号后使用。", InfoBarSeverity.Informational);
                return;
            }
            // _qianchuanDialogOpen guards against a second dialog and is reset in finally, even
            // when the dialog throws.
            if (_qianchuanDialogOpen) return;
            var token = Services.Settings.CloudAccountToken;
            if (string.IsNullOrEmpty(token))
            {
                Message("请先登录主账号。", InfoBarSeverity.Informational);
                return;
            }
            _qianchuanDialogOpen = true;
            try { await ShowQianchuanDialogAsync(token); }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Message("千川选品未完成：" + ex.Message, InfoBarSeverity.Error);
            }
            finally { _qianchuanDialogOpen = false; }
        }

        /// <summary>
        /// Tries the stored main account id first. Next it tries a token claim of kind "account"
        /// whose subject is non-empty and all digits. Last it uses the trimmed saved user id, or ""
        /// when none is saved.
        /// </summary>
        private static string DefaultQianchuanUserId()
        {
            if (Services.Settings.CloudMainAccountId is { } account) return account.ToString();
            var claim = CloudTokenClaims.Read(Services.Settings.CloudAccountToken);
            if (claim is { Kind: "account", Subject.Length: > 0 } &&
                claim.Subject.All(char.IsDigit)) return claim.Subject;
            return Services.Settings.QianchuanUserId?.Trim() ?? "";
        }

        private static string SafeFolder(string value)
        {
            // Every character that is not a letter, digit, '-' or '_' becomes '-', then edge
            // dashes are trimmed. For example, "My Shop!" becomes "My-Shop".
            var text = new string(value.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-').ToArray()).Trim('-');
            // An all-symbol input such as "!!!" trims to empty and becomes "shop". Longer results
            // are cut to 60 characters.
            return text.Length == 0 ? "shop" : text[..Math.Min(text.Length, 60)];
        }
    }
}
