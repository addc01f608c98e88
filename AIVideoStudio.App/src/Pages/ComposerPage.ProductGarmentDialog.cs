/*
 * Runs a dialog for choosing a garment product and then one of its asset records, which are videos
 * or look boards depending on whether widget is a GarmentVideoPlaceholder, and returns a deferred
 * download of the chosen asset. Product pages, group filters and asset records come from
 * CloudGarmentClient, and local functions and event handlers share captured state such as offset,
 * loading, productVersion, records, assetCount and garment. A generation counter and linked
 * cancellation sources make late or superseded responses leave the shared state untouched.
 * Thumbnails load lazily when each item is loaded, pass through gate, and are cached as files
 * under a thumbs folder. Opening the dialog loads the groups first and then the first product
 * page.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Core;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class AccountScope {
    /// <summary>
    /// The asset itself is not downloaded here; the caller gets a delegate to invoke later, and
    /// dismissing the dialog or having no product selected throws OperationCanceledException
    /// instead of returning.
    /// </summary>
    async Task<Func<CancellationToken, Task<byte[]>>> SelectProductGarmentAsync()
    {
        var client = new CloudGarmentClient();
        var root = AVideoBranding.ProjectsDirectory(AVideoBranding.EnsurePortableStorage(AppContext.BaseDirectory));
        var allProducts = new List<JsonElement>();
        var products = new ListView { Width = 330, Height = 430 };
        var search = new TextBox { PlaceholderText = "筛选商品", Margin = new(8) };
        var layout = new Grid { Width = 860, ColumnSpacing = 12 };
        layout.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new() { Width = new(2, GridUnitType.Star) });
        layout.Children.Add(new StackPanel { Children = { search, products } });
        Grid.SetColumn((FrameworkElement)layout.Children[0], 0);
        var composer = new StackPanel { Spacing = 10 };
        composer.Children.Add(new TextBlock { Text = "先选商品，再选搭配图", FontWeight = FontWeights.SemiBold });
        var status = new TextBlock { Text = "正在加载分组商品…", Opacity = .8 };
        composer.Children.Add(status);
        var assets = new GridView { Height = 500 };
        var title = new TextBlock();
        var moreProducts = new Button { Content = "加载更多商品", Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Center };
        var moreAssets = new Button { Content = "分组加载更多搭配", Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Center };
        var groupPicker = new ComboBox { Width = 220, PlaceholderText = "全部分组" };
        groupPicker.Items.Add(new ComboBoxItem { Content = "全部商品", Tag = "" });
        composer.Children.Add(groupPicker);
        // garment follows the product currently shown; gidSelected and id are set only after
        // confirmation and are captured by the returned delegate.
        string garment = "", gidSelected = "", id = "";
        // offset counts raw items fetched, archived ones included, so the next page starts after
        // everything already received; productVersion numbers product requests.
        List<JsonElement> records = []; int assetCount = 0; int offset = 0; bool loading = false; int productVersion = 0;
        CancellationTokenSource? productRequest = null;
        var video = widget is GarmentVideoPlaceholder;
        async Task LoadCatalogThumbAsync(Image image, string gid, JsonElement? record, string version, CancellationToken ct)
        {
            var entered = false;
            try
            {
                // entered records whether the semaphore was actually acquired, because WaitAsync
                // can throw on cancellation and Release must then be skipped.
                await gate.WaitAsync(ct);
                entered = true;
                EnsureSameAccount();
                // Asset thumbnails are keyed by record id plus payload sha256, so changed content
                // gets a new file; product thumbnails use garment id plus updated_at, so garment
                // "abc" with version "v2" maps to thumbs/abc-v2.jpg.
                var key = record.HasValue
                    ? CatalogText(record.Value, "record_id") + "-" + CatalogText(CatalogPayload(record.Value), "sha256")
                    : gid + "-" + version;
                var path = Path.Combine(root, "thumbs", key + ".jpg");
                if (!File.Exists(path))
                {
                    var data = await client.DownloadThumbnailAsync(gid, record.HasValue ? CatalogText(record.Value, "record_id") : null, ct);
                    await GarmentVideoOutput.WriteAsync(path, data, ct);
                }
                // Checked again after a possible download so an image whose product selection was
                // replaced is not assigned.
                ct.ThrowIfCancellationRequested();
                EnsureSameAccount();
                image.Source = await LocalBitmap.LoadAsync(path, 320, ct);
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
            finally { if (entered) gate.Release(); }
        }
        // Items are rebuilt from allProducts using a case-insensitive substring match on name, and
        // empty search text matches every product.
        void RenderProducts()
        {
            products.Items.Clear();
            foreach (var p in allProducts.Where(p => CatalogText(p, "name").Contains(search.Text, StringComparison.OrdinalIgnoreCase)))
            {
                var image = new Image { Width = 44, Height = 54, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                // With layout.Width 860 the text width is 860 / 2.8 − 80 ≈ 227, and it never goes
                // below 70.
                var item = new ListViewItem { Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, Children = { image, new TextBlock { Text = CatalogText(p, "name"), MaxWidth = Math.Max(70, layout.Width / 2.8 - 80), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center } } }, Tag = p };
                products.Items.Add(item);
                item.Loaded += async (_, _) => await LoadCatalogThumbAsync(image, CatalogText(p, "garment_id"), null, CatalogText(p, "updated_at"), previews.Token);
            }
        }
        async Task LoadMoreProductsAsync(bool reset = false)
        {
            if (reset)
            {
                // Cancelling the in-flight request and bumping productVersion makes its late reply
                // be ignored, and clearing loading keeps the reload from being blocked.
                productRequest?.Cancel();
                productVersion++;
                loading = false;
                offset = 0;
                allProducts.Clear();
                products.Items.Clear();
                title.Text = "先选商品，再选搭配图";
                status.Text = "正在加载分组商品…";
            }
            // Prevents overlapping page loads from repeated clicks.
            if (loading) return;
            loading = true;
            moreProducts.IsEnabled = false;
            // Only a response whose generation is still the latest is applied.
            var generation = ++productVersion;
            productRequest = CancellationTokenSource.CreateLinkedTokenSource(previews.Token);
            var request = productRequest;
            try
            {
                var group = (groupPicker.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
                // An empty tag means all products with no group filter.
                var groupQuery = group.Length == 0 ? "" : "&group_id=" + Uri.EscapeDataString(group);
                var page = await client.SendAsync(HttpMethod.Get, $"garments?limit=30&offset={offset}{groupQuery}", ct: request.Token);
                EnsureSameAccount();
                if (generation != productVersion || request.IsCancellationRequested) return;
                // Clone lets the elements outlive the response document they were parsed from.
                var loaded = page.GetProperty("items").EnumerateArray().Select(x => x.Clone()).ToArray();
                offset += loaded.Length;
                // Products whose archived field is "1", "true" or "True" are dropped after offset
                // is advanced.
                allProducts.AddRange(loaded.Where(p => CatalogText(p, "archived") is not ("1" or "true" or "True")));
                RenderProducts();
                // A full page of 30 suggests more may exist, so the button shows; a page of 12
                // hides it.
                moreProducts.Visibility = loaded.Length == 30 ? Visibility.Visible : Visibility.Collapsed;
                status.Text = allProducts.Count == 0 ? "这个分组还没有可选商品。" : "选择左侧商品查看搭配。列表只加载缩略图。";
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { if (generation == productVersion) status.Text = ex.Message; }
            finally { if (generation == productVersion) { loading = false; moreProducts.IsEnabled = true; } }
        }
        search.TextChanged += (_, _) => RenderProducts();
        moreProducts.Click += async (_, _) => await LoadMoreProductsAsync();
        // Appends up to 24 records starting at assetCount, which also numbers labels from 1; with
        // 30 records the first call adds 24, and the next call adds 6 and hides the button.
        void AddAssets(CancellationToken ct)
        {
            foreach (var r in records.Skip(assetCount).Take(24))
            {
                var image = new Image { Width = 120, Height = 154, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                var panel = new StackPanel { Width = 130, Spacing = 5, Margin = new(4) };
                panel.Children.Add(image);
                panel.Children.Add(new TextBlock { Text = (video ? "搭配视频 " : "搭配图 ") + ++assetCount, FontSize = 12 });
                var item = new GridViewItem { Content = panel, Tag = r };
                assets.Items.Add(item);
                // Copied so that a later product switch does not change which garment these
                // thumbnails are fetched for.
                var gid = garment;
                item.Loaded += async (_, _) => await LoadCatalogThumbAsync(image, gid, r, "", ct);
            }
            moreAssets.Visibility = assetCount < records.Count ? Visibility.Visible : Visibility.Collapsed;
        }
        // Uses the current selection's token so extra batches are cancelled when the product
        // changes.
        moreAssets.Click += (_, _) => AddAssets(selection?.Token ?? previews.Token);
        products.SelectionChanged += async (_, _) =>
        {
            // Cancels the previous product's listing and thumbnail loads before starting a new
            // linked source.
            selection?.Cancel(); selection = CancellationTokenSource.CreateLinkedTokenSource(previews.Token);
            var ct = selection.Token;
            assets.Items.Clear();
            records.Clear();
            assetCount = 0;
            moreAssets.Visibility = Visibility.Collapsed;
            dialog.IsSecondaryButtonEnabled = false;
            // A cleared selection just leaves the emptied asset panel.
            if (products.SelectedItem is not ListViewItem { Tag: JsonElement p }) return;
            var g = CatalogText(p, "garment_id"); garment = g;
            title.Text = CatalogText(p, "name") + (video ? " · 搭配视频" : " · 搭配图");
            status.Text = "正在加载搭配…";
            try
            {
                var loaded = await client.ListAsync($"garments/{Uri.EscapeDataString(g)}/records?kind=ASSET", ct);
                ct.ThrowIfCancellationRequested();
                EnsureSameAccount();
                // Keeps records whose payload asset_type matches the mode and whose deleted flag
                // is not "1", "2", "true" or "True".
                records = loaded.Where(r => CatalogText(CatalogPayload(r), "asset_type") == (video ? "VIDEO" : "LOOK_BOARD")
                    && CatalogText(r, "deleted") is not ("1" or "2" or "true" or "True")).ToList();
                AddAssets(ct);
                status.Text = records.Count == 0 ? "这个商品还没有可用的" + (video ? "搭配视频。" : "搭配图。") : $"共 {records.Count} 个搭配，确认选用后才下载{(video ? "视频" : "原图")}。";
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex) { if (!ct.IsCancellationRequested) status.Text = ex.Message; }
        };
        // The confirm button stays disabled until an asset is selected.
        assets.SelectionChanged += (_, _) => dialog.IsSecondaryButtonEnabled = assets.SelectedItem is GridViewItem;
        // Changing the group reloads products from offset 0.
        groupPicker.SelectionChanged += async (_, _) => await LoadMoreProductsAsync(true);
        // A failed group load shows its message but still falls through to loading products.
        dialog.Opened += async (_, _) =>
        {
            try
            {
                var groups = await client.ListAsync("garment-groups", previews.Token);
                EnsureSameAccount();
                foreach (var g in groups) groupPicker.Items.Add(new ComboBoxItem { Content = CatalogText(g, "name"), Tag = CatalogText(g, "group_id") });
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex) { status.Text = $"分组暂未加载：{ex.Message}"; }
            await LoadMoreProductsAsync();
        };
        var picker = new Grid { ColumnSpacing = 16 };
        picker.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        picker.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        var right = new StackPanel { Spacing = 10 };
        right.Children.Add(title);
        right.Children.Add(new ScrollViewer { Height = 500, Content = assets });
        right.Children.Add(moreAssets);
        picker.Children.Add(new ScrollViewer { Content = composer });
        picker.Children.Add(right);
        Grid.SetColumn((FrameworkElement)picker.Children[1], 1);
        dialog.Content = picker;
        // The secondary button is the confirmation.
        var confirmed = await dialog.ShowAsync() == ContentDialogResult.Secondary;
        // Closing because previews was cancelled surfaces as cancellation.
        previews.Token.ThrowIfCancellationRequested();
        if (!confirmed || products.SelectedItem is not ListViewItem { Tag: JsonElement })
            throw new OperationCanceledException();
        // The garment at confirmation time is stored with the record id for the delegate.
        if (assets.SelectedItem is GridViewItem { Tag: JsonElement selectedAsset }) { gidSelected = garment; id = CatalogText(selectedAsset, "record_id"); }
        return ct => client.DownloadAsync(gidSelected, id, ct);
    }
    }
}
