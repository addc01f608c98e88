/*
 * Shows a modal garment-library dialog whose layout is built in code, wires its events to the
 * picker, and, once the user confirms, downloads the original of each ticked image and passes the
 * local paths to AddAssetPaths. The picker carries shared session state: a lifetime token, a
 * preview token linked to it, and a four-slot semaphore. Closing the dialog cancels only the
 * preview token, so the downloads that follow can still use the lifetime token.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage
{
    /// <summary>
    /// Opens the garment library picker (<see cref="ProductPicker"/>); the images ticked in it are
    /// downloaded into the picker's cache and added as assets.
    /// </summary>
    private async void OnPickLibraryAssets(object sender, RoutedEventArgs e)
    {
        var settings = Services.Settings;
        using var lifetime = new CancellationTokenSource();
        // As a linked child, this token is cancelled when the lifetime token is, but cancelling it
        // in Pick_Closed leaves lifetime.Token alive for the downloads.
        using var previews = CancellationTokenSource.CreateLinkedTokenSource(lifetime.Token);
        // Shared with the picker through its session and disposed when this method returns,
        // together with both token sources.
        using var gate = new SemaphoreSlim(4);
        var picker = new ProductPicker
        {
            Root = Path.Combine(AppPaths.RootDirectory, "ootd", "library"),
            Client = new CloudGarmentClient(Services.HttpClient, settings.CloudBaseUrl, settings.CloudAccountToken),
            Session = new ProductPickerSession { Lifetime = lifetime, Token = settings.CloudAccountToken, Gate = gate, Previews = previews },
            Group = new ComboBox { PlaceholderText = "全部分组", MinWidth = 160 },
            Style = new ComboBox { MinWidth = 160, IsEnabled = false },
            Search = new TextBox { PlaceholderText = "搜索商品", MinWidth = 180 },
            Products = new ListView { SelectionMode = ListViewSelectionMode.Single },
            Assets = new GridView { SelectionMode = ListViewSelectionMode.Multiple },
            MoreProducts = new Button { Content = "加载更多" },
            StatusText = new TextBlock { FontSize = 12, Opacity = 0.7, TextWrapping = TextWrapping.Wrap },
            Layout = new Grid { Width = 860, Height = 520, ColumnSpacing = 12, RowSpacing = 8 },
        };
        var filters = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { picker.Group, picker.Style, picker.Search } };
        var products = new Grid { RowSpacing = 6, RowDefinitions = { new RowDefinition(), new RowDefinition { Height = GridLength.Auto } } };
        products.Children.Add(picker.Products);
        products.Children.Add(picker.MoreProducts);
        Grid.SetRow(picker.MoreProducts, 1);
        // With an 860 width and 12 spacing, the 1:1.8 split gives about 303 for the product list
        // and 545 for the image grid.
        picker.Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        picker.Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });
        // The rows are filters, then both lists, then the status text; only the middle row
        // stretches.
        foreach (var height in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
            picker.Layout.RowDefinitions.Add(new RowDefinition { Height = height });
        picker.Layout.Children.Add(filters);
        picker.Layout.Children.Add(products);
        picker.Layout.Children.Add(picker.Assets);
        picker.Layout.Children.Add(picker.StatusText);
        Grid.SetColumnSpan(filters, 2);
        Grid.SetRow(products, 1);
        Grid.SetRow(picker.Assets, 1);
        Grid.SetColumn(picker.Assets, 1);
        Grid.SetRow(picker.StatusText, 2);
        Grid.SetColumnSpan(picker.StatusText, 2);
        // The primary button cancels and the secondary button commits; the commit button stays
        // disabled at a count of 0 until UpdateAdd enables it.
        picker.Dialog = new ContentDialog
        {
            Title = "从服装库选择", Content = picker.Layout, XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark,
            PrimaryButtonText = "取消", SecondaryButtonText = "加入所选 (0)", IsSecondaryButtonEnabled = false,
        };
        // A group change reloads both the styles and the products, while a style change reloads
        // only the products.
        picker.Group.SelectionChanged += picker.StyleFilter_SelectionChanged;
        picker.Style.SelectionChanged += picker.ProductFilter_SelectionChanged;
        picker.Search.TextChanged += picker.Search_TextChanged;
        picker.Products.SelectionChanged += picker.Products_SelectionChanged;
        picker.Assets.SelectionChanged += picker.Assets_SelectionChanged;
        picker.MoreProducts.Click += picker.MoreProducts_Click;
        // Opened starts the first load, and Closed cancels pending requests and previews.
        picker.Dialog.Opened += picker.Pick_Opened;
        picker.Dialog.Closed += picker.Pick_Closed;
        // Any result other than Secondary, including a dismissal, returns without downloading
        // anything.
        if (await picker.Dialog.ShowAsync() != ContentDialogResult.Secondary) return;

        var paths = new List<string>();
        var problems = new List<string>();
        // Each Tag holds the record JsonElement stored by ShowRecordImages; the images download
        // one at a time, in selection order.
        foreach (var record in picker.Assets.SelectedItems.OfType<GridViewItem>().Select(item => (JsonElement)item.Tag))
        {
            var id = ReadString(record, "record_id");
            try
            {
                // The garment and id together form the cache key under the originals folder; the
                // delegate supplies the actual fetch from the cloud client.
                paths.Add(await ImagePreviewService.DownloadOriginalAsync(Path.Combine(picker.Root, "originals"), picker.Garment + "/" + id,
                    lifetime.Token, token => picker.Client.DownloadAsync(picker.Garment, id, token)));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A failed image is recorded and the loop moves on, so the other images are still
                // added.
                problems.Add("图片下载失败：" + ex.Message);
            }
        }
        // The paths and the problem list are passed together, even when one of them is empty.
        AddAssetPaths(paths, problems);
    }
}
