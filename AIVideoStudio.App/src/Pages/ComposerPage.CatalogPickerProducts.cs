using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.Net.Http;
using System.Text.Json;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Text;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class CatalogPickerState
    {
        internal void RenderProducts()
        {
            ScrollViewer scroll = ComposerPage.FindDescendantScrollViewer(products);
            // The list is rebuilt from scratch, so the scroll offset is saved and put back after
            // layout. Otherwise every rebuild would jump to the top.
            double previousOffset = scroll?.VerticalOffset ?? 0;
            products.Items.Clear();
            foreach (JsonElement product in this.loaded)
            {
                Image image = new() { Width = 44, Height = 54, Stretch = Stretch.Uniform };
                // Header width follows the panel width, clamped to 180–280. For example, a width
                // of 816 gives 800 × 1.35 / 3.15 − 80 ≈ 263.
                Grid header = new() { Width = Math.Clamp((this.layout.Width - 16) * 1.35 / 3.15 - 80, 180, 280), ColumnSpacing = 10 };
                header.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                header.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
                header.Children.Add(image);
                TextBlock title = new()
                {
                    Text = ComposerPage.CatalogText(product, "name"),
                    FontSize = 14,
                    FontWeight = FontWeights.SemiBold,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255))
                };
                Grid.SetColumn(title, 1);
                header.Children.Add(title);
                ToolTipService.SetToolTip(header, ComposerPage.CatalogText(product, "name"));
                string gid = ComposerPage.CatalogText(product, "garment_id");
                StackPanel skuPanel = new() { Spacing = 4, Margin = new Thickness(12, 0, 0, 0) };
                var choices = CatalogSkuSelection.Choices(this.materialCache.GetValueOrDefault(gid) ?? []);
                Expander expander = new()
                {
                    Header = header,
                    Content = skuPanel,
                    IsExpanded = expandedProducts.Contains(gid),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                };
                // With no cache entry the colours have not been read yet, which is different from
                // a cached empty list, where the current style has no colours.
                if (!this.materialCache.ContainsKey(gid))
                {
                    skuPanel.Children.Add(new TextBlock { Text = "展开读取颜色…", FontSize = 12, Opacity = 0.7 });
                }
                else if (choices.Count == 0)
                {
                    skuPanel.Children.Add(new TextBlock { Text = "当前风格没有可选颜色", FontSize = 12, TextWrapping = TextWrapping.Wrap });
                }
                foreach (var sku in choices)
                {
                    Image cover = new() { Width = 38, Height = 46, Stretch = Stretch.Uniform };
                    Grid skuContent = new() { ColumnSpacing = 8, Width = Math.Max(160, header.Width - 12) };
                    skuContent.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                    skuContent.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
                    skuContent.Children.Add(cover);
                    int selectedCount = this.selectedBoards.Values.Count(r => CatalogSkuSelection.SkuKey(ComposerPage.CatalogText(r, "garment_id"), ComposerPage.CatalogText(r, "catalog_sku_color")) == sku.Key);
                    TextBlock skuText = new()
                    {
                        Text = sku.Color + " · " + sku.ImageCount + "张" + (selectedCount > 0 ? "\n已选 " + selectedCount + "张" : ""),
                        VerticalAlignment = VerticalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255))
                    };
                    Grid.SetColumn(skuText, 1);
                    skuContent.Children.Add(skuText);
                    ToggleButton skuItem = new()
                    {
                        Content = skuContent,
                        IsChecked = this.focusedSku == sku.Key,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Stretch
                    };
                    AutomationProperties.SetName(skuItem, ComposerPage.CatalogText(product, "name") + " · " + sku.Color);
                    skuItem.Click += (_, _) =>
                    {
                        focusedSku = sku.Key;
                        RenderProducts();
                        RenderAssets(true);
                    };
                    skuItem.Loaded += async (_, _) => await LoadThumbnailAsync(cover, sku.Cover, true);
                    skuPanel.Children.Add(skuItem);
                }
                expander.Expanding += async (_, _) => { expandedProducts.Add(gid); await LoadMaterialsAsync(product, this.selectionEpoch); };
                expander.Collapsed += (_, _) => expandedProducts.Remove(gid);
                ListViewItem item = new() { Content = expander, Tag = product };
                products.Items.Add(item);
                item.Loaded += async (_, _) => await LoadThumbnailAsync(image, product, false);
            }
            if (scroll is not null)
            {
                var d = this.session.page;
                // The offset is restored on a later dispatcher pass, so the new items are in place
                // before the scroll moves.
                d.DispatcherQueue.TryEnqueue(() => scroll.ChangeView(null, previousOffset, null, true));
            }
        }
        internal async System.Threading.Tasks.Task LoadStylesAsync(string gid)
        {
            this.session.styleRequest?.Cancel();
            using CancellationTokenSource request = CancellationTokenSource.CreateLinkedTokenSource(this.session.previews.Token);
            try
            {
                this.session.styleRequest = request;
                request.CancelAfter(TimeSpan.FromSeconds(30));
                // The flag stops the style SelectionChanged handler from starting a product reload
                // while the combo is refilled here.
                this.changingStyle = true;
                this.style.Items.Clear();
                this.style.Items.Add(new ComboBoxItem { Content = "全部风格", Tag = "" });
                this.style.SelectedIndex = 0;
                this.style.IsEnabled = false;
                this.changingStyle = false;
                try
                {
                    var styles = await this.client.GetOutfitCatalogStylesAsync(gid, request.Token);
                    this.session.EnsureCurrent();
                    request.Token.ThrowIfCancellationRequested();
                    // The group may have changed while the request ran; styles for a group that is
                    // no longer selected are dropped.
                    if (gid != this.SelectedGroupTag()) return;
                    foreach (JsonElement style in styles)
                        this.style.Items.Add(new ComboBoxItem { Content = ComposerPage.CatalogText(style, "name") + " · " + ComposerPage.CatalogText(style, "product_count") + "款", Tag = ComposerPage.CatalogText(style, "style_key") });
                }
                catch (OperationCanceledException) { }
                catch (Exception e) { Services.Logger.Write("商品库风格筛选读取失败：" + e.Message); }
                finally { if (ReferenceEquals(this.session.styleRequest, request)) { this.session.styleRequest = null; this.style.IsEnabled = true; } }
            }
            finally { request?.Dispose(); }
        }
        internal async System.Threading.Tasks.Task LoadProductsAsync(bool reset = false, bool everyPage = false, bool loadStyles = false)
        {
            if (this.loading && !reset) return;
            if (reset)
            {
                CancelMaterialRequests();
                this.session.request?.Cancel();
                // A bump in the selection epoch makes colour loads still in flight discard their
                // results, because the material cache they would fill has just been cleared.
                this.selectionEpoch++;
                this.materialCache.Clear();
                this.expandedProducts.Clear();
                this.focusedSku = "";
                this.offset = 0;
                this.loaded.Clear();
                RenderProducts();
                RenderAssets(true);
            }
            // Each load takes a new version number; a response whose number no longer matches was
            // superseded by a later reset or search, and it returns without touching the list or
            // the controls.
            int epoch = ++this.version;
            this.session.request = CancellationTokenSource.CreateLinkedTokenSource(this.session.previews.Token); var current = this.session.request;
            current.CancelAfter(TimeSpan.FromSeconds(30));
            string gid = SelectedGroupTag(), sid = SelectedStyleTag(), query = this.search.Text;
            // A group change reloads the style list, and this load ignores the old style, because
            // that style may not exist in the new group.
            if (loadStyles) { sid = ""; _ = LoadStylesAsync(gid); }
            this.loading = true;
            this.loadSucceeded = false;
            this.all.IsEnabled = this.more.IsEnabled = false;
            this.retry.Visibility = Visibility.Collapsed;
            UpdateSelectionSummary();
            this.status.Text = "正在读取分组和风格搭配…";
            try
            {
                string path; JsonElement result; JsonElement[] rows; bool hasMore;
                do
                {
                    // The first page is 30 rows so the list appears quickly; later pages, and
                    // every page when everyPage is set, ask for 100.
                    int limit = this.offset == 0 && !everyPage ? 30 : 100;
                    path = sid.Length > 0 ? "garments/outfit-catalog/products?limit=" + limit + "&offset=" + this.offset + "&group_id=" + Uri.EscapeDataString(gid) + "&style_key=" + Uri.EscapeDataString(sid) + "&search=" + Uri.EscapeDataString(query) : "garments?limit=" + limit + "&offset=" + this.offset + (gid.Length > 0 ? "&group_id=" + Uri.EscapeDataString(gid) : "");
                    result = await this.client.SendAsync(HttpMethod.Get, path, null, current.Token);
                    this.session.EnsureCurrent();
                    current.Token.ThrowIfCancellationRequested();
                    // The await may resume after a newer load started, so the version is checked
                    // again before its rows are added to the shared list.
                    if (epoch != this.version) return;
                    rows = result.GetProperty("items").EnumerateArray().Select(p => p.Clone()).ToArray();
                    this.loaded.AddRange(rows.Where(p => ComposerPage.CatalogText(p, "archived") is not ("1" or "true" or "True") && ComposerPage.CatalogText(p, "name").Contains(query, StringComparison.OrdinalIgnoreCase)));
                    // The style endpoint gives its own next offset, while the plain garment list
                    // advances by the rows received. Rows dropped by the archived or name filter
                    // still count toward the offset, so they are not fetched again.
                    this.offset = sid.Length > 0 ? result.GetProperty("next_offset").GetInt32() : this.offset + rows.Length;
                    // Without a style the server gives no has_more flag, so a full page is taken
                    // to mean more may follow. A last page of exactly the limit costs one extra
                    // request that returns no rows.
                    hasMore = sid.Length > 0 ? result.GetProperty("has_more").GetBoolean() : rows.Length == limit;
                    this.more.Visibility = hasMore ? Visibility.Visible : Visibility.Collapsed;
                } while (hasMore && (everyPage || (query.Length != 0 && this.loaded.Count < 30)));
                RenderProducts();
                this.loadSucceeded = true;
                this.status.Text = this.loaded.Count == 0 ? "当前分组没有符合条件的商品。" : $"已列出 {this.loaded.Count} 款；确认选用后才下载原图。";
            }
            catch (OperationCanceledException)
            {
                // The timeout message appears only for the current load and only while the
                // page-wide previews token is live. A cancel from closing the dialog or from a
                // newer load stays silent.
                if (epoch == this.version && !this.session.previews.IsCancellationRequested) { this.status.Text = "读取超时，请点击重新读取。"; this.retry.Visibility = Visibility.Visible; }
            }
            catch (Exception e)
            {
                if (epoch == this.version) { this.status.Text = e.Message; this.retry.Visibility = Visibility.Visible; }
            }
            finally
            {
                // Only the current load re-enables the buttons and clears the loading flag; a
                // superseded load must not unlock controls that a newer load has locked.
                if (epoch == this.version) { this.loading = false; this.all.IsEnabled = this.more.IsEnabled = true; UpdateSelectionSummary(); }
                // The shared request field is cleared only when it still points at this source, so
                // a newer request is never dropped.
                if (ReferenceEquals(this.session.request, current)) this.session.request = null; current.Dispose();
            }
        }
        internal async System.Threading.Tasks.Task LoadMaterialsAsync(JsonElement product, int epoch, CancellationToken external = default)
        {
            string gid = ComposerPage.CatalogText(product, "garment_id"), phase = "开始";
            // Colours already cached are not fetched again; the selection view is only refreshed.
            if (this.materialCache.ContainsKey(gid)) { RenderAssets(true); return; }
            // A second expand of the same product cancels the earlier read, so one product has at
            // most one read in flight.
            if (this.materialRequests.Remove(gid, out var previous)) previous.Cancel();
            using CancellationTokenSource request = CancellationTokenSource.CreateLinkedTokenSource(this.session.previews.Token, external);
            try
            {
                request.CancelAfter(TimeSpan.FromSeconds(30));
                this.materialRequests[gid] = request;
                ++this.materialLoading;
                UpdateSelectionSummary();
                bool entered = false;
                try
                {
                    // The gate limits how many product reads run at once. The flag records entry
                    // so that Release is called only when the wait succeeded.
                    await this.materialGate.WaitAsync(request.Token);
                    entered = true;
                    this.session.EnsureCurrent();
                    phase = "读取资料";
                    var records = this.materialClient.ListPagesAsync("garments/" + Uri.EscapeDataString(gid) + "/records", 100, null, request.Token, null);
                    var attributes = this.materialClient.GetAttributesAsync(gid, request.Token);
                    await Task.WhenAll(records, attributes);
                    var rows = await records;
                    var materialAttributes = await attributes;
                    phase = "验证资料";
                    this.session.EnsureCurrent();
                    request.Token.ThrowIfCancellationRequested();
                    // A reset or a product selection during the read bumps the epoch; the result
                    // then belongs to a stale selection and is not cached.
                    if (epoch != this.selectionEpoch) return;
                    this.materialCache[gid] = CatalogSkuSelection.Prepare(product, rows, materialAttributes, this.SelectedStyleTag().Length > 0).ToList();
                    phase = "显示资料";
                    RenderProducts();
                    RenderAssets(true);
                    this.status.Text = ComposerPage.CatalogText(product, "name") + "：请选择颜色 SKU，再勾选需要的图片。";
                }
                catch (OperationCanceledException)
                {
                    // The log tells a timeout apart from an account change by comparing the token
                    // captured with the current setting.
                    Services.Logger.Write($"商品选择器取消 {gid} phase={phase} timeout={request.IsCancellationRequested} accountChanged={this.session.token != Services.Settings.CloudAccountToken}");
                    if (!this.session.previews.IsCancellationRequested && epoch == this.selectionEpoch && this.selectedProducts.Contains(gid)) this.status.Text = this.session.token != Services.Settings.CloudAccountToken ? "账号已更新，请关闭后重新选择。" : "图片读取超时，请取消并重新选择该商品。";
                }
                catch (Exception e) { Services.Logger.Write($"商品选择器资料失败 {gid} phase={phase}: {e}"); if (epoch == this.selectionEpoch) this.status.Text = "图片读取失败：" + e.Message + "。取消并重新选择该商品可重试。"; }
                finally
                {
                    if (entered) this.materialGate.Release();
                    // The dictionary entry is removed only if it is still this request; a newer
                    // read for the same gid keeps its entry.
                    if (this.materialRequests.TryGetValue(gid, out var current) && ReferenceEquals(current, request)) this.materialRequests.Remove(gid);
                    --this.materialLoading;
                    UpdateSelectionSummary();
                }
            }
            finally { request?.Dispose(); }
        }
        internal void OnAssetsSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Rebuilding the image grid raises selection changes; they are ignored so the chosen
            // boards are not erased.
            if (this.rebuildingAssets) return;
            foreach (object o in args.RemovedItems)
            {
                if (((GridViewItem)o).Tag is JsonElement row)
                    this.selectedBoards.Remove(CatalogSkuSelection.ImageKey(row));
            }
            foreach (object o in args.AddedItems)
            {
                if (((GridViewItem)o).Tag is JsonElement row)
                {
                    // In single-colour mode, picking an image from another colour first clears
                    // images chosen under a different colour.
                    if (PrimaryModeSelected() && this.selectedBoards.Values.Any(r => CatalogSkuSelection.SkuKey(ComposerPage.CatalogText(r, "garment_id"), ComposerPage.CatalogText(r, "catalog_sku_color")) != focusedSku))
                        this.selectedBoards.Clear();
                    this.selectedBoards[CatalogSkuSelection.ImageKey(row)] = row;
                }
            }
            UpdateSelectionSummary();
            RenderProducts();
        }
#if false // second copy: OnAssetsSelectionChanged's own lambda is the colour check that is built
        internal bool IsOtherSku(JsonElement r)
        {
            return CatalogSkuSelection.SkuKey(ComposerPage.CatalogText(r, "garment_id"), ComposerPage.CatalogText(r, "catalog_sku_color")) != focusedSku;
        }
#endif
        internal void OnModeChanged(object sender, SelectionChangedEventArgs e)
        {
            CancelMaterialRequests();
            this.selectionEpoch++;
            this.selectedProducts.Clear();
            this.selectedSkus.Clear();
            this.selectedBoards.Clear();
            RenderProducts();
            RenderAssets(true);
        }
        internal void OnCategoryChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tab i matches category index i + 1; index 0 checks no tab.
            for (int i = 0; i < this.tabs.Count; i++) this.tabs[i].IsChecked = this.category.SelectedIndex == i + 1;
            RenderAssets(true);
        }
        internal void OnClearSelectionClick(object sender, RoutedEventArgs e)
        {
            this.selectedBoards.Clear();
            RebuildSelectionKeys();
            RenderProducts();
            RenderAssets(true);
        }
        internal void OnAllImagesClick(object sender, RoutedEventArgs e)
        {
            if (!this.allImages.IsEnabled) return;
            // This applies the same single-colour rule as picking an image one at a time.
            if (PrimaryModeSelected() && this.selectedBoards.Values.Any(r => CatalogSkuSelection.SkuKey(ComposerPage.CatalogText(r, "garment_id"), ComposerPage.CatalogText(r, "catalog_sku_color")) != focusedSku))
                this.selectedBoards.Clear();
            CatalogSkuSelection.SelectCategory(this.selectedBoards, this.displayedBoards, true);
            RenderAssets(true); RenderProducts();
        }
        internal void OnClearImagesClick(object sender, RoutedEventArgs e)
        {
            if (!this.clearImages.IsEnabled) return;
            CatalogSkuSelection.SelectCategory(this.selectedBoards, this.displayedBoards, false);
            RenderAssets(true); RenderProducts();
        }
        internal async void OnMoreClick(object sender, RoutedEventArgs e) => await LoadProductsAsync();
        internal void OnMoreAssetsClick(object sender, RoutedEventArgs e) => RenderAssets(false);
        internal async void OnRetryClick(object sender, RoutedEventArgs e) => await LoadProductsAsync(true, false, true);
        internal async void OnGroupChanged(object sender, SelectionChangedEventArgs e) { this.session.searchRequest?.Cancel(); await LoadProductsAsync(true, loadStyles: true); }
        internal async void OnStyleChanged(object sender, SelectionChangedEventArgs e) { if (!this.changingStyle) { this.session.searchRequest?.Cancel(); await LoadProductsAsync(true); } }
        internal async void OnSearchChanged(object sender, TextChangedEventArgs e)
        {
            this.session.searchRequest?.Cancel();
            using CancellationTokenSource request = CancellationTokenSource.CreateLinkedTokenSource(this.session.previews.Token);
            try
            {
                this.session.searchRequest = request;
                // Typing cancels the running load and bumps the version at once, so results for
                // the old text are dropped even before the 300 ms pause ends.
                this.session.request?.Cancel();
                ++this.version;
                this.loading = true;
                this.loadSucceeded = false;
                this.all.IsEnabled = this.more.IsEnabled = false;
                UpdateSelectionSummary();
                try
                {
                    // Each keystroke cancels the pending delay, so only a pause of 300 ms starts a
                    // reload.
                    await Task.Delay(300, request.Token);
                    await LoadProductsAsync(true);
                }
                catch (OperationCanceledException) { }
                finally { if (ReferenceEquals(this.session.searchRequest, request)) this.session.searchRequest = null; }
            }
            finally { request?.Dispose(); }
        }
        internal async void OnDialogOpenedLoadCatalog(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            using CancellationTokenSource groupRequest = CancellationTokenSource.CreateLinkedTokenSource(this.session.previews.Token);
            groupRequest.CancelAfter(TimeSpan.FromSeconds(30));
            // Products start loading at the same time as the group list, and they are awaited last
            // so that a group failure still lets the first page show.
            var firstProducts = LoadProductsAsync(true, false, true);
            try
            {
                foreach (JsonElement g in await this.client.ListAsync("garment-groups", groupRequest.Token))
                    this.group.Items.Add(new ComboBoxItem { Content = ComposerPage.CatalogText(g, "name"), Tag = ComposerPage.CatalogText(g, "group_id") });
                this.session.EnsureCurrent();
            }
            catch (OperationCanceledException)
            {
                if (!this.session.previews.IsCancellationRequested) this.status.Text = "读取分组超时，请关闭后重试。";
            }
            catch (Exception e) { this.status.Text = e.Message; }
            await firstProducts;
        }
    }
}
