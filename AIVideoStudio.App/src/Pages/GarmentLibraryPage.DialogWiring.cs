using System.IO;
using System.Text.Json;
using System.Security.Cryptography;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
#if false // second copy: CreateModelCoverButton (.PhotosAndNavigation.cs) marks the preferred cover
    private RoutedEventHandler LinkSelectedModelHandler(JsonElement asset, bool selected)
    {
        // The page state is captured before the await so the checks below can tell whether the
        // user switched garment, scope or client while the request was in flight; a stale response
        // then leaves the current page untouched.
        var garment = _garment; var scope = _scope; var client = _client;
        return async (_, _) => await RunAsync(async () =>
        {
            CheckIdentity();
            if (garment == null || client == null || garment != _garment || scope != _scope || client != _client) return;
            // The flag passed is the inverse of the current mark, so the same handler both adds
            // and removes the preferred-cover mark.
            await client.SetModelCoverAsync(garment, Id(asset), _lifetime.Token, !selected);
            CheckIdentity();
            if (garment != _garment || scope != _scope || client != _client) return;
            // Cached cover images are cleared and flagged as changed so the reload below rebuilds
            // covers from the server instead of reusing the old set.
            _productCoverImages.Clear();
            _productCoverChanged = true;
            // The scroll offset is saved and restored after reloading so toggling a mark deep in
            // the gallery does not jump back to the top.
            var position = GalleryScroll.VerticalOffset;
            await LoadRecordsAsync();
            GalleryScroll.ChangeView(null, position, null, true);
            Message(
                selected ? "已取消此图的主图优先标记。" : "已加入主图优先，可继续标记其他模特图。",
                InfoBarSeverity.Informational);
        }, true);
    }
#endif

#if false // second copy: SaveBoardToStyleLibraryAsync (.CatalogCreation) wires the style-library dialog
    private void WireStyleLibraryDialog(ContentDialog dialog, ComboBox mode, TextBox name, ComboBox existing, CloudStyleLibraryClient client, string board, StyleLibraryStyle[] styles, Button button)
    {
        // Mode 0 creates a new style and needs a non-blank name; mode 1 adds to an existing style
        // and needs one selected.
        void UpdateSaveEnabled() => dialog.IsSecondaryButtonEnabled = mode.SelectedIndex == 0 ? !string.IsNullOrWhiteSpace(name.Text) : existing.SelectedIndex >= 0;
        mode.SelectionChanged += (_, _) =>
        {
            name.Visibility = mode.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
            existing.Visibility = mode.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
            UpdateSaveEnabled();
        };
        name.TextChanged += (_, _) => UpdateSaveEnabled();
        existing.SelectionChanged += (_, _) => UpdateSaveEnabled();
        dialog.SecondaryButtonClick += async (_, args) =>
        {
            // The deferral keeps the dialog open until the import finishes, so the result or error
            // can be shown before it closes.
            var deferral = args.GetDeferral();
            dialog.IsSecondaryButtonEnabled = false;
            dialog.IsPrimaryButtonEnabled = false;
            dialog.SecondaryButtonText = "正在保存…";
            try
            {
                CheckIdentity();
                var style = await client.ImportBoardAsync(_garment, board,
                    mode.SelectedIndex == 1 ? styles[existing.SelectedIndex].StyleId : null,
                    mode.SelectedIndex == 0 ? name.Text.Trim() : null,
                    _lifetime.Token);
                CheckIdentity();
                button.Content = "★ 已存入风格库";
                Message("已保存到风格库「" + style.Name + "」。可前往提取风格，分析后用于新款。", InfoBarSeverity.Success);
            }
            catch (Exception error)
            {
                // On failure the close is cancelled so the user can correct the input and retry in
                // the same dialog.
                args.Cancel = true;
                Message(error.Message, InfoBarSeverity.Error);
            }
            finally
            {
                dialog.IsPrimaryButtonEnabled = true;
                dialog.SecondaryButtonText = "保存到风格库";
                // Re-evaluated rather than set to true, so a blank name or empty selection still
                // leaves saving disabled after an error.
                UpdateSaveEnabled();
                deferral.Complete();
            }
        };
    }
#endif

    private void WireQianchuanImportDialog(ContentDialog dialog, TextBox userId, Button reload, ComboBox shopPicker, ProgressBar progress, StackPanel products, TextBlock status, QianchuanPromotionClient client, CancellationTokenSource lifetime, string token, Action<SupplierImportPlan, string> accept)
    {
        // Guards the primary button against a second import starting while a shop, product or
        // image load is running.
        var busy = false;
        var loadingProducts = false;
        var rows = new List<(CheckBox Check, QianchuanProduct Product)>();
        void SetBusy(bool value)
        {
            busy = value;
            userId.IsEnabled = !value;
            reload.IsEnabled = !value;
            // The shop picker stays disabled while it is empty, since there is nothing to select.
            shopPicker.IsEnabled = !value && shopPicker.Items.Count > 0;
            progress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            // Importing is only possible once at least one product row has been loaded.
            dialog.IsPrimaryButtonEnabled = !value && rows.Count > 0;
        }
        void ShowError(Exception ex) => status.Text = ex switch
        {
            QianchuanApiException api when api.RetryAfterSeconds is int seconds => $"{api.Message}（约 {seconds} 秒后重试）",
            QianchuanApiException api => api.Message,
            System.Net.Http.HttpRequestException => "连不上千川接口：" + ex.Message,
            TaskCanceledException or OperationCanceledException => "读取超时或已取消，请稍后重试。",
            _ => ex.Message,
        };
        async Task LoadShopsAsync()
        {
            var user = userId.Text.Trim();
            if (user.Length == 0) { status.Text = "请填写主账号 ID。"; return; }
            SetBusy(true);
            status.Text = "正在读取店铺…";
            try
            {
                var shops = await client.GetShopsAsync(user, lifetime.Token);
                // Old rows are cleared only after the shop request succeeds, so a failed reload
                // keeps the previous list visible.
                shopPicker.Items.Clear();
                rows.Clear();
                products.Children.Clear();
                foreach (var shop in shops)
                    shopPicker.Items.Add(new ComboBoxItem { Content = $"{shop.DisplayName}（{shop.SelectedProductCount} 款）", Tag = shop });
                if (shops.Count == 0) { status.Text = "该主账号的共享池里还没有已保存的推广商品。"; return; }
                // Selecting the first shop raises SelectionChanged, which loads that shop's
                // products.
                status.Text = $"共 {shops.Count} 个店铺。";
                shopPicker.SelectedIndex = 0;
            }
            catch (Exception error) { ShowError(error); }
            finally { if (!loadingProducts) SetBusy(false); }
        }
        async Task LoadProductsAsync(QianchuanShop shop)
        {
            loadingProducts = true;
            SetBusy(true);
            status.Text = "正在读取「" + shop.DisplayName + "」的推广商品…";
            try
            {
                var collection = await client.GetAllProductsAsync(userId.Text.Trim(), shop.Id,
                    (loaded, total) => status.Text = $"正在读取「{shop.DisplayName}」的推广商品… {loaded}/{total}",
                    lifetime.Token);
                rows.Clear();
                products.Children.Clear();
                foreach (var product in collection.Products)
                {
                    var check = new CheckBox { IsChecked = true, Tag = product, VerticalAlignment = VerticalAlignment.Top };
                    var text = new StackPanel { Spacing = 2 };
                    text.Children.Add(new TextBlock { Text = product.Name, TextWrapping = TextWrapping.Wrap });
                    text.Children.Add(new TextBlock { Text = $"{product.CategoryName ?? "未分类"} · {product.ImageUrls().Count} 张图 · {product.StyleNo}", FontSize = 12, Opacity = .7, TextWrapping = TextWrapping.Wrap });
                    var row = new Grid { ColumnSpacing = 8 };
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    row.Children.Add(check);
                    Grid.SetColumn(text, 1);
                    row.Children.Add(text);
                    products.Children.Add(row);
                    rows.Add((check, product));
                }
                // When the collection is truncated, Total can exceed the loaded count; for example
                // a total of 500 with 200 loaded reports both numbers.
                status.Text = collection.Products.Count == 0
                    ? "这个店铺没有已保存的推广商品。"
                    : collection.Truncated
                        ? $"共 {collection.Total} 款，已加载前 {collection.Products.Count} 款；勾选要导入的商品。"
                        : $"共 {collection.Total} 款；勾选要导入的商品。";
            }
            catch (Exception error) { ShowError(error); }
            finally { loadingProducts = false; SetBusy(false); }
        }
        reload.Click += (_, _) => _ = LoadShopsAsync();
        shopPicker.SelectionChanged += (_, _) =>
        {
            if (shopPicker.SelectedItem is ComboBoxItem { Tag: QianchuanShop shop }) _ = LoadProductsAsync(shop);
        };
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            // The close is always cancelled first; the dialog closes only through the explicit
            // Hide after a successful import.
            args.Cancel = true;
            if (busy) return;
            var selected = rows.Where(row => row.Check.IsChecked == true).Select(row => row.Product).ToArray();
            if (selected.Length == 0) { status.Text = "请至少勾选一款商品。"; return; }
            if (shopPicker.SelectedItem is not ComboBoxItem { Tag: QianchuanShop shop }) { status.Text = "请先选择店铺。"; return; }
            SetBusy(true);
            status.Text = "正在下载商品图片…";
            try
            {
                // The environment variable overrides the configured base URL, and the scope
                // derived from it together with the token keeps downloads of different accounts in
                // separate folders.
                var accountScope = CatalogMediaSync.AccountScope(Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl, token);
                var folder = Path.Combine(AppPaths.RootDirectory, "qianchuan-import", accountScope, SafeFolder(shop.Id));
                var plan = await QianchuanImportPlan.BuildAsync(Services.HttpClient, folder, shop.DisplayName, selected, text => status.Text = text, lifetime.Token);
                // The source key combines the user ID and shop ID, so the same shop under another
                // main account counts as a different source.
                accept(plan, "qianchuan|" + userId.Text.Trim() + "|" + shop.Id);
                // Settings are changed on a clone and saved as a whole, so the live settings are
                // only replaced through SaveSettings.
                var settings = Services.Settings.Clone();
                settings.QianchuanUserId = userId.Text.Trim();
                Services.SaveSettings(settings);
                dialog.Hide();
            }
            catch (OperationCanceledException) { status.Text = "已取消。"; }
            catch (Exception error) { ShowError(error); }
            finally { SetBusy(false); }
        };
        dialog.Opened += (_, _) =>
        {
            // The shop list loads automatically on open only when a user ID is already filled in,
            // for example from saved settings.
            if (userId.Text.Trim().Length > 0) _ = LoadShopsAsync();
        };
    }

    /// <summary>
    /// Only top-level original assets count: derived records with a parent or source IDs, deleted
    /// sources, prepared references and display duplicates are excluded.
    /// </summary>
    private bool IsProductMaterialSource(JsonElement r) =>
        Text(r, "kind") == "ASSET" && !IsSourceDeleted(r) && !IsPreparedReference(r) && !IsDisplayDuplicate(r)
        && GarmentMaterialPresentation.IsProductMaterial(Text(Payload(r), "asset_type"), Text(Payload(r), "reference_role"))
        && Text(r, "parent_id").Length == 0 && !AttributeArray(r, "source_ids").Any();

    private int SourceDisplayOrder(JsonElement r) => GarmentMaterialPresentation.Order(SourceDisplayType(r));

#if false // second copies: RenderSourceMaterialsAsync (.BoardCompletionReplay.cs) and RenderSourceLibraryGrid (.SourceImages.cs) do these inline
    private static bool HasTag(ComboBoxItem item, string tag) => item.Tag?.ToString() == tag;
#endif

    private bool MatchesSourceFilter(JsonElement r, string type, HashSet<string> covers, string color)
    {
        // An empty type means no type filter; "__covers" filters by membership in the cover set
        // rather than by display type.
        if (type.Length != 0 && !(type == "__covers" ? covers.Contains(Id(r)) : SourceDisplayType(r) == type)) return false;
        if (color.Length == 0) return true;
        // "__unassigned" matches sources with no colour assigned or the shared "通用"; any other
        // value must be among the source's colours.
        return color == "__unassigned"
            ? SourceColors(Id(r)).Length == 0 || SourceColors(Id(r)).Contains("通用")
            : SourceColors(Id(r)).Contains(color);
    }

#if false // second copies: RenderSourceMaterialsAsync (.BoardCompletionReplay.cs) and RenderSourceLibraryGrid (.SourceImages.cs) do these inline
    private bool IsSelectedSource(JsonElement r) => Id(r) == _selectedSource;

    private bool IsCurrentColorFront(JsonElement r) => Id(r) == CurrentColorFrontId();

    private void ShowMoreSources(object sender, RoutedEventArgs e)
    {
        // Each click reveals 12 more sources; for example a limit of 24 becomes 36.
        _sourceVisibleLimit += 12;
        RenderSourceLibraryGrid();
    }
#endif

    private RoutedEventHandler SourceButtonClickHandler(JsonElement record, Grid grid, JsonElement[] records) => (_, _) =>
    {
        _selectedSource = Id(record);
        SelectSourceColor(record);
        // Only the button styles are swapped in place instead of re-rendering the grid, which
        // keeps the grid's scroll position and other state.
        foreach (var button in grid.Children.OfType<Button>())
            button.Style = (Style)Resources[button.Tag?.ToString() == _selectedSource ? "StyleSourceButtonSelected" : "StyleSourceButton"];
        RefreshSourceSelectionPreview(records);
    };
}
