/*
 * Keeps the garment library page in step with the cloud service and checks that the login has not
 * changed before actions run. RefreshAsync fetches product groups and paged products under a
 * one-at-a-time semaphore. It drops the results when the page, client, lifetime token or library
 * revision has moved on. RenderProducts turns the filtered, sorted list into cards, and each card
 * loads its cover and counts lazily through LoadProductCardAsync. CheckIdentity hashes the current
 * endpoint and account token and compares the result with _scope; on a mismatch ClearPrivateView
 * empties the cached lists and controls, and then CheckIdentity throws. RunAsync and
 * RunSubmissionAsync wrap actions with busy state, identity checks and status-bar messages.
 */
using System.Security.Cryptography;
using System.Text;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Shared;
using CommunityToolkit.Mvvm.ComponentModel;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.Storage.Pickers;
using SkiaSharp;
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using WinRT.Interop;
namespace AIVideoStudio.App.Pages;
public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Writes text to the shared status bar and adds a prefix to warnings and errors; every other
    /// severity shows the text unchanged. Nothing is shown when App.ViewModel is null.
    /// </summary>
    private void Message(string text, InfoBarSeverity severity = InfoBarSeverity.Informational)
    {
        if (App.ViewModel != null)
        {
            App.ViewModel.StatusBar = severity == InfoBarSeverity.Warning
                ? "注意：" + text
                : severity == InfoBarSeverity.Error
                    ? "错误：" + text
                    : text;
        }
    }
    /// <summary>
    /// Runs a refresh without letting its failure escape. Cancellation ends quietly. Other errors
    /// are logged, and unless the page lifetime was cancelled the user sees a warning that depends
    /// on whether a local product list is already on screen.
    /// </summary>
    private async Task SynchronizeLibraryAsync()
    {
        try
        {
            await RefreshAsync();
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception error)
        {
            Services.Logger.Write("商品库后台同步异常：" + error);
            if (!_lifetime.IsCancellationRequested)
            {
                Message(_products.Count > 0
                    ? "同步暂未完成，正在显示本地商品资料。"
                    : "商品加载失败，请稍后刷新。", InfoBarSeverity.Warning);
            }
        }
    }
    /// <summary>
    /// Verifies that the endpoint and account token still match the ones the loaded data belongs
    /// to; demo mode skips the check. The base URL comes first from the environment variable, then
    /// from settings, then from the built-in default.
    /// </summary>
    private void CheckIdentity()
    {
        if (_demo)
        {
            return;
        }
        var settings = Services.Settings;
        string baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL");
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            baseUrl = string.IsNullOrWhiteSpace(settings.CloudBaseUrl)
                ? "https://cloud.example:18444/cloud"
                : settings.CloudBaseUrl;
        }
        // The scope is the uppercase hex SHA-256 of the base URL, a newline and the token, cut to
        // its first ModelPhotoPageSize characters, so changing either the endpoint or the token
        // gives a different scope.
        string scope = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            baseUrl + "\n" + settings.CloudAccountToken))).Substring(0, ModelPhotoPageSize);
        // Private data is cleared before the throw, so callers that catch the exception still
        // leave no other account's products or records on screen.
        if (scope != _scope)
        {
            ClearPrivateView();
            throw new InvalidOperationException("登录身份已变化，请刷新商品库。");
        }
    }
    /// <summary>
    /// Resets the page to an empty library: it cancels product-view loading, gallery layout and
    /// model photo previews, drops caches, signatures, selection and drafts, and clears the image
    /// controls.
    /// </summary>
    private void ClearPrivateView()
    {
        _productViews.Cancel();
        CancelGalleryLayout();
        StopModelPhotoPreviews();
        ModelPhotoPagination.Visibility = Visibility.Collapsed;
        ClearBasicAttributes(); ResetStylingModel(true); ClearStyleGallery();
        _galleryCardsByKey.Clear(); _galleryCardVersions.Clear();
        _recordViewSignature = _gallerySignature = _recordSyncSignature = "";
        _galleryPreviews.Clear();
        _images.Clear(); _productCoverImages.Clear(); _records.Clear(); _products.Clear();
        _productGroups.Clear(); RenderGroupFilter(); _pending.Clear(); _directorDrafts.Clear(); _groupActivity.Clear(); _selected.Clear();
        ClearMaterials();
        SourceImage.Source = null;
        SourceThumbnails.Children.Clear(); Gallery.Children.Clear(); _cards.Clear(); StyleChoices.Children.Clear();
        // These calls run after _products has been cleared, so the list shows its empty state and
        // the buttons reflect that nothing is loaded.
        ShowLibrary(); RenderProducts(); SetEnabled();
    }

    /// <summary>
    /// Re-applies the styling preference and re-checks identity after a settings change. Demo mode
    /// ignores settings changes.
    /// </summary>
    private void SettingsChanged()
    {
        if (_demo)
        {
            return;
        }
        // The work is queued onto the page's dispatcher queue, where the controls can be touched.
        DispatcherQueue.TryEnqueue(() =>
        {
            RestoreStylingPreference();
            try
            {
                CheckIdentity();
            }
            catch (InvalidOperationException error)
            {
                // Cancelling the old lifetime stops in-flight loads tied to the previous identity.
                // A fresh source is created so that later operations receive a live token.
                _lifetime.Cancel();
                _lifetime = new CancellationTokenSource();
                ResetStylingModel(true);
                Message(error.Message, InfoBarSeverity.Warning);
            }
            SetEnabled();
        });
    }
    /// <summary>
    /// Runs one user action at a time with the activity indicator shown. Errors are reported to the
    /// status bar instead of being thrown. Pass checkIdentity false for actions that must run while
    /// the selected product is still loading or without the identity check.
    /// </summary>
    private async Task RunAsync(Func<Task> action, bool checkIdentity = true)
    {
        if (_busy)
        {
            Message("当前操作正在处理，请稍候。");
            return;
        }
        // While the selected product's views are still loading, identity-checked actions are
        // refused with a notice, but browsing stays possible.
        if (checkIdentity && _productViews.Loading && _garment != null)
        {
            Message("当前商品资料尚未同步完整，可继续浏览或切换商品。");
            return;
        }
        _busy = true; SetEnabled();
        Activity.IsActive = true; Activity.Visibility = Visibility.Visible;
        try
        {
            // Yielding lets the busy indicator and the disabled buttons render before the action
            // starts its work.
            await Task.Yield();
            // The identity check is skipped when no client is set.
            if (checkIdentity && _client != null)
            {
                CheckIdentity();
            }
            await action();
        }
        catch (OperationCanceledException)
        {
            // A cancellation caused by the page lifetime stays silent. Any other cancellation
            // means a request may or may not have been accepted, so the user is pointed to the
            // progress view.
            if (!_lifetime.IsCancellationRequested)
            {
                Message("请求结果尚未确认，请使用「查看生成进度」。", InfoBarSeverity.Warning);
            }
        }
        catch (Exception error)
        {
            Message(error.Message, InfoBarSeverity.Error);
        }
        finally
        {
            _busy = false; Activity.IsActive = false; Activity.Visibility = Visibility.Collapsed;
            SetEnabled();
        }
    }

    /// <summary>
    /// Submissions are counted instead of being gated by _busy, so several can be in flight at
    /// once. The identity check here is unconditional, and the record list is reloaded after each
    /// submission that completes.
    /// </summary>
    private async Task RunSubmissionAsync(Func<Task> action)
    {
        _activeSubmissions++;
        SetEnabled();
        try
        {
            CheckIdentity();
            await action();
            await LoadRecordsAsync();
        }
        catch (OperationCanceledException)
        {
            if (!_lifetime.IsCancellationRequested)
            {
                Message("请求结果尚未确认，请使用「查看生成进度」。", InfoBarSeverity.Warning);
            }
        }
        catch (Exception error)
        {
            Message(error.Message, InfoBarSeverity.Error);
        }
        finally
        {
            // The decrement sits in finally so that a failed submission still updates the enabled
            // state.
            _activeSubmissions--;
            SetEnabled();
        }
    }
    /// <summary>
    /// Reloads groups and products from the cloud and re-renders only when something changed. In
    /// demo mode it only re-renders the local list.
    /// </summary>
    private async Task RefreshAsync()
    {
        if (_demo)
        {
            RenderProducts();
            return;
        }
        // The client and token are captured once so that a swap of _client or _lifetime during the
        // awaits can be detected.
        var client = _client;
        var ct = _lifetime.Token;
        // Only one refresh runs at a time. Cancelling the lifetime abandons the wait with
        // OperationCanceledException, and the finally block is never reached, so no release
        // happens.
        await _libraryRefresh.WaitAsync(ct);
        try
        {
            // If _libraryRevision changes before the fetch ends, the fetched lists are discarded
            // instead of overwriting newer data.
            long revision = _libraryRevision;
            bool hadProducts = _products.Count > 0;
            // Groups and product pages are requested at the same time and awaited together below.
            var groups = client.ListAsync("garment-groups", ct);
            var products = client.ListPagesAsync("garments", 30,
                loaded =>
                {
                    // Progress is applied only while this page, client and token are still
                    // current. When products were already on screen, the revision must also be
                    // unchanged.
                    if (ReferenceEquals(PageInstance, this)
                        && ReferenceEquals(client, _client)
                        && !ct.IsCancellationRequested
                        && (!hadProducts || revision == _libraryRevision))
                    {
                        SetEnabled();
                        // An empty list shows the first page as soon as it arrives.
                        if (!hadProducts && _products.Count == 0 && revision == _libraryRevision) { CheckIdentity(); _products = loaded; RenderProducts(false); }
                    }
                }, ct, 100);
            await Task.WhenAll(groups, products);
            if (!ReferenceEquals(PageInstance, this) || !ReferenceEquals(client, _client)
                || ct.IsCancellationRequested || revision != _libraryRevision)
            {
                return;
            }
            CheckIdentity();
            // Changes are detected by comparing JSON serializations. For example, a renamed
            // product or reordered groups give different text and cause a re-render, while an
            // identical payload leaves the existing cards alone.
            bool changed = JsonSerializer.Serialize(_products) != JsonSerializer.Serialize(products.Result)
                || JsonSerializer.Serialize(_productGroups) != JsonSerializer.Serialize(groups.Result);
            _products = products.Result;
            _productGroups = groups.Result;
            // Clearing _modelPhotoProducts makes RenderProducts reload the model-photo filter,
            // which is why state index 2 re-renders even without changes.
            _modelPhotoProducts = null;
            if (changed || (ProductState?.SelectedIndex ?? 0) == 2)
            {
                RenderGroupFilter();
                RenderProducts();
            }
            // Records for the selected garment are reloaded only when its views are not in the
            // middle of loading.
            if (_garment != null && !_productViews.Loading)
            {
                await LoadRecordsAsync();
            }
        }
        finally
        {
            _libraryRefresh.Release();
        }
    }
    /// <summary>
    /// Rebuilds or extends the product card list from _products, applying the search text, the
    /// group filter, the model-photo state and the chosen sort.
    /// </summary>
    private void RenderProducts(bool append = false)
    {
        UpdateProductNavigation();
        // The model-photo state needs its product set first, so this render hands off to
        // LoadModelPhotoFilter and draws nothing.
        if (ProductState?.SelectedIndex == 2 && !_demo && _modelPhotoProducts == null)
        {
            LoadModelPhotoFilter(); return;
        }
        if (!append) ProductsList.Items.Clear();
        string query = SearchBox.Text.Trim();
        string groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        var query2 = _products.Where(p => MatchesProductFilter(p, groupId, query));
        if (ProductState?.SelectedIndex == 2) query2 = query2.Where(HasModelPhotos);
        // 名称 (index 1) sorts by name; otherwise updated_at is sorted as text, which follows time
        // order only if the values share one sortable format. Product navigation uses the same order.
        query2 = GarmentProductNavigation.Order(query2, ProductSort?.SelectedIndex == 1);
        var all = query2.ToList();
        // Take then Skip adds only the cards not yet present. With a limit of 60 and 30 cards
        // shown, items 31 to 60 of the filtered list are added. Append relies on the filter and
        // order being the same as in the earlier render.
        foreach (var product in all.Take(_productDisplayLimit).Skip(ProductsList.Items.Count))
        {
            Microsoft.UI.Xaml.Controls.StackPanel content;
            Image cover;
            TextBlock placeholder, counts;
            content = new StackPanel { Spacing = 10 };
            cover = new Image { Height = 240, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill };
            placeholder = new TextBlock
            {
                Text = "商品资料",
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = .6
            };
            var frame = new Grid
            {
                Height = 240,
                Background = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["SurfaceSolidBrush"]
            };
            frame.Children.Add(placeholder);
            frame.Children.Add(cover);
            content.Children.Add(frame);
            content.Children.Add(new TextBlock
            {
                Text = Text(product, "name"),
                FontSize = 16,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 2
            });
            content.Children.Add(new TextBlock
            {
                Text = "分组 · " + ProductGroupName(product),
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap
            });
            content.Children.Add(new TextBlock
            {
                Text = "ID · " + Text(product, "garment_id"),
                FontSize = 12,
                Opacity = .65,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            counts = new TextBlock
            {
                Text = "正在读取商品资产…",
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Opacity = .7
            };
            content.Children.Add(counts);
            content.Children.Add(new TextBlock
            {
                Text = ScopeLabel(Scope(product)) + "  ·  查看搭配与内容 →",
                FontSize = 13,
                Foreground = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["BrandAccentBrush"]
            });
            var card = new Border
            {
                Child = content,
                Tag = product,
                Width = 260,
                Margin = new Thickness(0, 0, 16, 16),
                Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["CardBorderStyle"]
            };
            card.Padding = new Thickness(12);
            // Each card owns a cancellation source. Loaded starts or restarts its asset load, and
            // Unloaded cancels it, so a card removed from the visual tree stops its requests.
            CancellationTokenSource cardLoad = null;
            card.Unloaded += (_, _) =>
            {
                cardLoad?.Cancel();
                cardLoad = null;
            };
            card.Loaded += (_, _) =>
            {
                cardLoad?.Cancel();
                cardLoad = new CancellationTokenSource();
                _ = LoadProductCardAsync(product, cover, placeholder, counts, cardLoad.Token);
            };
            ProductsList.Items.Add(card);
        }
        // For example, 30 cards out of 75 matches shows "已显示 30 / 75 件", while all 75 shown gives
        // "75 件商品".
        ProductCount.Text = ProductsList.Items.Count == all.Count
            ? $"{all.Count} 件商品"
            : $"已显示 {ProductsList.Items.Count} / {all.Count} 件";
        MoreProductsButton.Visibility = ProductsList.Items.Count < all.Count
            ? Visibility.Visible
            : Visibility.Collapsed;
        // The empty-state text is chosen from the search query first, then the deleted-products
        // state (index 1), and otherwise the library introduction.
        LibraryEmptyTitle.Text = query.Length > 0
            ? "没有找到匹配商品"
            : (ProductState?.SelectedIndex == 1 ? "没有已删除商品" : "建立你的商品内容库");
        LibraryEmptyDescription.Text = query.Length > 0
            ? "试试其他商品名称或数字 ID。"
            : (ProductState?.SelectedIndex == 1
                ? "删除的商品会出现在这里，可以恢复原数字 ID 和内容资产。"
                : "添加商品后，搭配方案、模特图和视频会归入同一个数字 ID，供团队共同使用。");
        LibraryEmpty.Visibility = ProductsList.Items.Count == 0
            ? Visibility.Visible : Visibility.Collapsed;
    }
    /// <summary>
    /// Fills one card's cover and asset counts from the garment's records, using cached records
    /// first and then the network. Failures are traced and never thrown.
    /// </summary>
    private async Task LoadProductCardAsync(JsonElement product, Image cover,
        TextBlock placeholder, TextBlock counts, CancellationToken ct,
        SemaphoreSlim loadGate = null)
    {
        // The gate limits how many cards load at once, and a caller may pass its own gate instead
        // of the shared one.
        var cardGate = loadGate ?? _productCardGate;
        var client = _client;
        string id = Text(product, "garment_id");
        string recordsPath = "garments/" + Uri.EscapeDataString(id)
            + "/records?include_deleted=true";
        bool shown = false;
        void Trace(string stage) =>
            Debug.WriteLine("商品卡片 " + id + "：" + stage);
        try
        {
            if (_demo)
            {
                await LoadProductCoverAsync(id, _catalogRecords.TryGetValue(id, out var records)
                    ? records : _records, cover, placeholder, counts, ct);
                return;
            }
            // The cache is read before entering the gate, so waiting cards do not hold a slot
            // while reading local data.
            var cached = await client.ReadCachedListAsync(recordsPath, ct);
            Trace("cache-read cached=" + (cached != null) + " sameClient="
                + ReferenceEquals(client, _client) + " gate=" + cardGate.CurrentCount);
            if (ct.IsCancellationRequested || !ReferenceEquals(client, _client))
            {
                return;
            }
            // A changed identity throws here; the catch below then shows the fallback text because
            // nothing was shown yet.
            CheckIdentity();
            if (cached != null)
            {
                // The gate is held only while the cached data is rendered and is released before
                // the network phase, so other cards can render their cache in between.
                await cardGate.WaitAsync(ct);
                try
                {
                    if (ct.IsCancellationRequested || !ReferenceEquals(client, _client)
                        || !cover.IsLoaded)
                    {
                        return;
                    }
                    await LoadProductCoverAsync(id, cached.Items, cover, placeholder,
                        counts, ct);
                    // The card counts as shown when a cover image was set or the placeholder shows
                    // the no-image text.
                    shown = cover.Source != null
                        || placeholder.Text == "待添加商品图片";
                    Trace("cache-filled");
                }
                finally
                {
                    cardGate.Release();
                }
                // A shown card whose cache passes IsFresh for one minute skips the network request
                // entirely.
                if (shown && cached.IsFresh(TimeSpan.FromMinutes(1)))
                {
                    return;
                }
            }
            Trace("network-queued gate=" + cardGate.CurrentCount);
            await cardGate.WaitAsync(ct);
            Trace("network-slot");
            try
            {
                if (ct.IsCancellationRequested || !cover.IsLoaded
                    || !ReferenceEquals(client, _client))
                {
                    return;
                }
                Trace("network-start");
                var latest = await client.ListAsync(recordsPath, ct);
                Trace("network-read");
                if (ct.IsCancellationRequested || !ReferenceEquals(client, _client))
                {
                    return;
                }
                CheckIdentity();
                // The card may have unloaded during the network call, so IsLoaded is checked again
                // before rendering.
                if (ct.IsCancellationRequested || !cover.IsLoaded)
                {
                    return;
                }
                await LoadProductCoverAsync(id, latest, cover, placeholder, counts, ct);
            }
            finally
            {
                cardGate.Release();
            }
        }
        catch (OperationCanceledException)
        {
            Trace("cancelled");
        }
        catch (Exception error)
        {
            Trace(error.ToString());
            // The fallback text is written only when nothing was shown, so cached content already
            // on the card is not replaced by an error hint.
            if (!shown && !ct.IsCancellationRequested && counts.IsLoaded)
                counts.Text = "资产暂未加载 · 点击进入查看";
        }
    }
    /// <summary>
    /// Raises the display limit by one page of 30 and appends only the new cards.
    /// </summary>
    private void MoreProductsClick(object sender, RoutedEventArgs e)
    {
        _productDisplayLimit += 30;
        RenderProducts(append: true);
    }
    /// <summary>
    /// A new sort resets the list to its first 30 and rebuilds it. The null check covers the event
    /// firing before ProductsList exists.
    /// </summary>
    private void ProductSortChanged(object sender, SelectionChangedEventArgs e)
    {
        _productDisplayLimit = 30;
        if (ProductsList != null)
        {
            RenderProducts();
        }
    }
}
