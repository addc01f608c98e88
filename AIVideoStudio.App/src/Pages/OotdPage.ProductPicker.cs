using System;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage : Page, INotifyPropertyChanged
{
    private sealed partial class ProductPicker
    {

        internal async Task Load(bool reset = false)
        {
            // A reset always runs even while loading, since filter changes must restart from
            // offset 0; a plain "more" click is dropped while a load is in flight.
            if (Loading && !reset) return;
            // Each call takes a new version; a later call supersedes this one, and every UI write
            // below is skipped once the version moves on, so an older response cannot overwrite a
            // newer list.
            var version = ++LoadVersion;
            // Cancelling the previous request frees its slot; the older call then sees a stale
            // version and leaves status and loading untouched.
            ProductsRequest?.Cancel();
            // Linked to the session preview token so that closing the picker also aborts this
            // request, alongside the 30-second timeout.
            using var current = CancellationTokenSource.CreateLinkedTokenSource(Session.Previews.Token);
            try
            {
                ProductsRequest = current;
                current.CancelAfter(TimeSpan.FromSeconds(30));
                if (reset)
                {
                    Offset = 0; AllProducts.Clear(); Products.Items.Clear();
                    Records.Clear(); Assets.Items.Clear(); Garment = "";
                    // Bumping the epoch makes any in-flight image listing for the old selection
                    // discard its result.
                    SelectionEpoch++;
                    Dialog.IsSecondaryButtonEnabled = false;
                    Dialog.SecondaryButtonText = "加入所选 (0)";
                    StatusText.Text = "正在加载商品…";
                }
                Loading = true; MoreProducts.IsEnabled = false;
                var group_id = SelectedGroupId();
                var style_key = SelectedStyleKey();
                var keyword = Search.Text.Trim();
                // No style selected keeps the /garments path; a selected style
                // queries the style-scoped catalog.
                var path = style_key.Length > 0
                    ? $"garments/outfit-catalog/products?limit=30&offset={Offset}&group_id={Uri.EscapeDataString(group_id)}&style_key={Uri.EscapeDataString(style_key)}&search={Uri.EscapeDataString(keyword)}"
                    : $"garments?limit=30&offset={Offset}" + (group_id.Length > 0 ? "&group_id=" + Uri.EscapeDataString(group_id) : "");
                var page = await Client.SendAsync(HttpMethod.Get, path, null, current.Token);
                // Checked before the version test so that a session ended during the await throws
                // instead of filling a closed dialog.
                Session.ThrowIfStale();
                current.Token.ThrowIfCancellationRequested();
                if (version != LoadVersion) return;
                var items = page.GetProperty("items").EnumerateArray().Select(x => x.Clone()).ToArray();
                // The style catalog reports its own next offset; the plain garments path pages by
                // counting, e.g. offset 30 plus 30 items gives 60. Counting is done before
                // archived rows are filtered, so hidden items still advance the offset.
                if (style_key.Length > 0
                    && page.TryGetProperty("next_offset", out var nextOffset)
                    && nextOffset.TryGetInt32(out var pageOffset))
                    Offset = pageOffset;
                else
                    Offset += items.Length;
                AllProducts.AddRange(items.Where(p =>
                {
                    var archived = ReadString(p, "archived");
                    return archived != "1" && archived != "true" && archived != "True";
                }));
                RenderProducts();
                var hasMore = style_key.Length > 0
                    ? page.TryGetProperty("has_more", out var value) && value.ValueKind is JsonValueKind.True or JsonValueKind.False && value.GetBoolean()
                    : items.Length == 30;
                MoreProducts.Visibility = hasMore ? Visibility.Visible : Visibility.Collapsed;
                StatusText.Text = AllProducts.Count == 0
                    ? group_id.Length > 0 || style_key.Length > 0 ? "当前分组/风格没有符合条件的商品。" : "这个账号还没有可选商品。"
                    : "选择左侧商品，右侧勾选要用的图片。";
            }
            catch (OperationCanceledException)
            {
                // Only a timeout is reported; cancellation from closing the picker or from a newer
                // load stays silent.
                if (version == LoadVersion && !Session.Previews.IsCancellationRequested)
                    StatusText.Text = "读取商品超时，请重试。";
            }
            catch (Exception exception) { if (version == LoadVersion) StatusText.Text = exception.Message; }
            finally
            {
                // Clears the slot only if no newer load has already replaced it.
                if (ReferenceEquals(ProductsRequest, current)) ProductsRequest = null;
                // A superseded load must not re-enable the button, because the newer load still
                // owns the loading flag.
                if (version == LoadVersion) { Loading = false; MoreProducts.IsEnabled = true; }
            }
        }
        internal void ShowRecordImages(string garmentId)
        {
            Assets.Items.Clear();
            foreach (var record in Records)
            {
                var type = AssetTypeLabel(AssetType(record));
                var color = ReadString(Payload(record), "color_name");
                var image = new Microsoft.UI.Xaml.Controls.Image
                {
                    Width = 120, Height = 150,
                    Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
                };
                var labelText = string.IsNullOrWhiteSpace(color) ? type : type + " · " + color;
                var label = new Microsoft.UI.Xaml.Controls.TextBlock
                {
                    Text = labelText, FontSize = 12, TextWrapping = TextWrapping.Wrap, MaxWidth = 130
                };
                var panel = new Microsoft.UI.Xaml.Controls.StackPanel
                {
                    Width = 130, Spacing = 5, Margin = new Thickness(4)
                };
                panel.Children.Add(image); panel.Children.Add(label);
                var item = new Microsoft.UI.Xaml.Controls.GridViewItem { Content = panel, Tag = record };
                Assets.Items!.Add(item);

                // Images are fetched only when each tile is realized, and they share the session
                // token so that closing the picker stops pending downloads.
                item.Loaded += async (_, _) =>
                    await LoadThumbnailAsync(image, garmentId, record, Session.Previews.Token);
            }
        }
        internal async void Products_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The epoch guards against fast clicks: a listing that returns after another selection
            // is thrown away.
            var epoch = ++SelectionEpoch;
            Assets.Items.Clear(); Records.Clear();
            // Clearing comes before the type check, so deselecting also empties the image grid.
            if (Products.SelectedItem is not ListViewItem { Tag: JsonElement product }) return;
            Garment = ReadString(product, "garment_id");
            StatusText.Text = "正在加载图片…";
            try
            {
                var rows = await Client.ListAsync("garments/" + Uri.EscapeDataString(Garment) + "/records?kind=ASSET", Session.Previews.Token);
                Session.ThrowIfStale();
                if (epoch != SelectionEpoch) return;
                // Only these asset kinds can be picked; archived records and any other kind are
                // dropped.
                Records.AddRange(rows.Where(r => !IsDeleted(r)
                    && AssetType(r) is "PRODUCT_SOURCE" or "WEAR_REFERENCE" or "DETAIL" or "LOOK_BOARD" or "MODEL_PHOTO" or "OTHER"));
                ShowRecordImages(Garment);
                StatusText.Text = Records.Count == 0 ? "这个商品还没有可用图片。" : $"共 {Records.Count} 张，勾选后点右下角「加入所选」。";
            }
            catch (OperationCanceledException) { }
            catch (Exception exception) { if (epoch == SelectionEpoch) StatusText.Text = exception.Message; }
        }
        internal void UpdateAdd()
        {
            var count = Assets.SelectedItems.Count;
            Dialog.IsSecondaryButtonEnabled = count > 0;
            Dialog.SecondaryButtonText = $"加入所选 ({count})";
        }
        internal void Assets_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateAdd();
        internal async void StyleFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Do not let a slow/offline preset endpoint block loading products.
            // Firing both calls concurrently still guarantees the preset request starts first.
            var styles = LoadStylesAsync(SelectedGroupId());
            await Load(reset: true);
            await styles;
        }
        internal async void ProductFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the reload that a programmatic style-list change would otherwise
            // trigger.
            if (ChangingStyle) return;
            await Load(reset: true);
        }
        internal async void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Without a style, the search filters the rows already loaded on the client; with a
            // style, the server searches, so typing is debounced.
            if (SelectedStyleKey().Length == 0) { RenderProducts(); return; }
            SearchRequest?.Cancel();
            var current = CancellationTokenSource.CreateLinkedTokenSource(Session.Previews.Token);
            SearchRequest = current;
            // A 300 ms debounce: each keystroke cancels the pending delay, so only the last one
            // reaches Load.
            try { await Task.Delay(300, current.Token); await Load(reset: true); }
            catch (OperationCanceledException) { }
            finally { if (ReferenceEquals(SearchRequest, current)) SearchRequest = null; }
        }
        internal async void MoreProducts_Click(object sender, RoutedEventArgs e) => await Load();
        internal async void Pick_Opened(ContentDialog d, ContentDialogOpenedEventArgs e)
        {
            // The product request is started before the styles load so that the two overlap.
            var firstProducts = Load(reset: true);
            await LoadGroupsAsync();
            await firstProducts;
        }
        internal void Pick_Closed(ContentDialog d, ContentDialogClosedEventArgs e)
        {
            // Cancel pending work instead of auto-committing a selection
            // the user may not have reviewed.
            SearchRequest?.Cancel(); ProductsRequest?.Cancel(); StyleRequest?.Cancel(); Session.Previews.Cancel();
        }
    }

    private async Task<bool> ConfirmGeneration(int missing, int existing)
    {
        // A flat ¥0.50 per image, e.g. 3 missing images comes to ¥1.50. The decimal type keeps the
        // shown amount exact.
        var amount = missing * 0.50m;
        // The cancel text sits on the primary button and the confirm on the secondary, so only the
        // Secondary result means proceed; closing the dialog returns false.
        return await new ContentDialog
        {
            Title = "补齐搭配图",
            Content = new TextBlock { Text = $"有 {missing} 套搭配图还没生成（上次中断或失败），将按原方案补齐；已有 {existing} 张保留不动。\n预计 ¥{amount:0.00}（¥0.50/张）；失败只退失败那一张，不会重新规划搭配。", TextWrapping = TextWrapping.Wrap }, PrimaryButtonText = "取消", SecondaryButtonText = "开始补齐",
            DefaultButton = ContentDialogButton.Secondary, RequestedTheme = ElementTheme.Dark, XamlRoot = XamlRoot,
            SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            Resources = { ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                ["ContentDialogCornerRadius"] = new CornerRadius(16) },
        }.ShowAsync() == ContentDialogResult.Secondary;
    }

    private async Task<bool> ConfirmAddGeneration(int addCount, int existing)
    {
        var amount = addCount * 0.50m;
        return await new ContentDialog
        {
            Title = "新增搭配图", Content = new TextBlock { Text = $"将新增 {addCount} 套搭配方案，再出 {addCount} 张 2K 搭配图；已有 {existing} 张保留不动。\n新增图片预计 ¥{amount:0.00}（¥0.50/张）；某一张失败只退这一张，方案生成失败不产生图费。", TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = "取消", SecondaryButtonText = "开始生成", DefaultButton = ContentDialogButton.Secondary,
            RequestedTheme = ElementTheme.Dark, XamlRoot = XamlRoot,
            SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            Resources = { ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                ["ContentDialogCornerRadius"] = new CornerRadius(16) },
        }.ShowAsync() == ContentDialogResult.Secondary;
    }

    private async Task<bool> ConfirmBatchGeneration(int count)
    {
        var amount = count * 0.50m;
        return await new ContentDialog
        {
            Title = "生成搭配图", Content = new TextBlock { Text = $"将自动生成 {count} 套搭配方案（Qwen 分析，不额外收费），再出 {count} 张 2K 搭配图（3:4）。\n搭配图预计 ¥{amount:0.00}（¥0.50/张）；某一张失败只退这一张，方案生成失败不产生图费。", TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = "取消", SecondaryButtonText = "开始生成", DefaultButton = ContentDialogButton.Secondary,
            RequestedTheme = ElementTheme.Dark, XamlRoot = XamlRoot,
            SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            Resources = { ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                ["ContentDialogCornerRadius"] = new CornerRadius(16) },
        }.ShowAsync() == ContentDialogResult.Secondary;
    }

#if false // second copy: the asset card's Drop is OnAssetDrop (.VideoProjectAssets.cs), which holds a deferral
    private async void AssetsDrop_Drop(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.StorageItems)) return;
        var items = await e.DataView.GetStorageItemsAsync();
        // Only files that have a local path are kept; folders and virtual items with no path are
        // skipped.
        var paths = items.OfType<Windows.Storage.StorageFile>().Select(f => f.Path)
            .Where(path => !string.IsNullOrWhiteSpace(path)).ToList();
        if (paths.Count > 0) AddAssetPaths(paths, []);
    }
#endif
}
