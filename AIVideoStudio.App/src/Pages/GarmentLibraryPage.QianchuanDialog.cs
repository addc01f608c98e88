using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Shared;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using mShared = AIVideoStudio.Shared;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    private async Task ShowQianchuanDialogAsync(string? token)
    {
        var client = new QianchuanPromotionClient(Services.HttpClient);
        // This is linked to the page lifetime, so leaving the page cancels requests. Disposal on
        // return also cancels cover downloads still running after the dialog closes.
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        var userId = new TextBox { Header = "主账号 ID", Text = DefaultQianchuanUserId(), PlaceholderText = "例如 1", MaxLength = 32, MinWidth = 160 };
        var reload = new Button { Content = "读取店铺", VerticalAlignment = VerticalAlignment.Bottom };
        var shopPicker = new ComboBox { Header = "店铺", HorizontalAlignment = HorizontalAlignment.Stretch, IsEnabled = false };
        var products = new StackPanel { Spacing = 8 };
        var scroll = new ScrollViewer { Content = products, MinHeight = 140, MaxHeight = 320, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var progress = new ProgressBar { IsIndeterminate = true, Height = 4, Visibility = Visibility.Collapsed };
        var status = new TextBlock { Text = "填写主账号 ID 后读取店铺；商品来自共享池里已保存的推广商品。", TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        // The width is the window width minus 140, clamped to 360..620. For example, a 900-wide
        // window gives 620 and a 450-wide window gives 360.
        var content = new StackPanel { Spacing = 10, Width = Math.Max(360, Math.Min(620, XamlRoot.Size.Width - 140)) };
        var account = new Grid { ColumnSpacing = 8 };
        account.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        account.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        account.Children.Add(userId);
        Grid.SetColumn(reload, 1);
        account.Children.Add(reload);
        content.Children.Add(account);
        content.Children.Add(shopPicker);
        content.Children.Add(scroll);
        content.Children.Add(progress);
        content.Children.Add(status);
        ContentDialog? dialog = null;
        SupplierImportPlan? preview = null;
#if false // a second copy of WireQianchuanImportDialog (.DialogWiring), which wires this dialog: it reads the shared pool and downloads the chosen products' pictures into the plan the import opens with
        var rows = new List<(CheckBox Check, QianchuanProduct Product)>();
        QianchuanSupplierImportPlan? plan = null;
        string planKey = "";
        bool busy = false;

        async Task<bool> LoadShopsAsync()
        {
            var accountId = userId.Text.Trim();
            progress.Visibility = Visibility.Visible;
            shopPicker.ItemsSource = null;
            shopPicker.IsEnabled = false;
            products.Children.Clear();
            rows.Clear();
            // Every reload empties `rows`, so the import button is disabled until a product is
            // checked again.
            dialog!.IsPrimaryButtonEnabled = false;
            status.Text = "正在读取千川店铺…";
            try
            {
                var shops = await client.ListShopsAsync(accountId, lifetime.Token);
                shopPicker.ItemsSource = shops;
                shopPicker.DisplayMemberPath = nameof(QianchuanShop.Name);
                if (shops.Count == 0)
                {
                    status.Text = "这个主账号没有可读取的推广店铺。";
                    return false;
                }
                shopPicker.SelectedIndex = 0;
                return true;
            }
            catch (Exception ex)
            {
                // The message depends on whether a plan was already produced earlier in this
                // dialog session.
                status.Text = plan is null
                    ? "读取千川店铺暂未完成，请确认登录状态。"
                    : $"选品已读取，真实服装暂不可用：{ex.Message}";
                return false;
            }
            finally
            {
                progress.Visibility = Visibility.Collapsed;
            }
        }

        async Task LoadProductsAsync()
        {
            // This is also reached when ItemsSource is cleared or replaced during a reload; with
            // no shop selected it returns without touching the list.
            if (shopPicker.SelectedItem is not QianchuanShop shop) return;
            progress.Visibility = Visibility.Visible;
            products.Children.Clear();
            rows.Clear();
            dialog!.IsPrimaryButtonEnabled = false;
            status.Text = "正在加载商品…";
            try
            {
                // Products are found in two steps: first the promotion asset IDs, then the
                // products for those IDs.
                var assetIds = await client.ListPromotionAssetIdsAsync(userId.Text.Trim(), shop.AccountId, lifetime.Token);
                var items = await client.ListProductsByAssetIdsAsync(userId.Text.Trim(), shop.AccountId, assetIds, lifetime.Token);
                foreach (var item in items)
                {
                    // Products without a name or cover are dropped before the title request, which
                    // saves one round-trip per skipped item.
                    if (string.IsNullOrWhiteSpace(item.Name) || string.IsNullOrWhiteSpace(item.CoverUrl)) continue;
                    var title = await client.GetProductTitleAsync(userId.Text.Trim(), shop.AccountId, item.ProductId, lifetime.Token);
                    // Items whose title lookup returns blank are left out, so `rows` only holds
                    // products that can be shown with both lines.
                    if (string.IsNullOrWhiteSpace(title)) continue;
                    var check = new CheckBox
                    {
                        IsChecked = QianchuanProductSelection.IsDefaultPrimary(title, item.Name),
                        Tag = title,
                        Margin = new Thickness(0, 0, 0, 2)
                    };
                    // Checking one row is enough to enable the import button, so there is no need
                    // to scan the other rows.
                    check.Checked += (_, _) => dialog.IsPrimaryButtonEnabled = true;
                    // Unchecking re-scans every row, so the import button stays enabled while any
                    // other product is still checked and turns off once none are.
                    check.Unchecked += (_, _) => dialog.IsPrimaryButtonEnabled = rows.Count > 0 && rows.Any(row => row.Check.IsChecked == true);

                    var detailButton = new Button
                    {
                        Content = "商品详情",
                        IsEnabled = item.DetailUrls.Count > 0,
                        Height = 44,
                        MinWidth = 96,
                        Padding = new Thickness(12, 4, 12, 4)
                    };
                    detailButton.Click += (_, _) =>
                    {
                        Launcher.OpenPath(string.Join(Environment.NewLine, item.DetailUrls));
                    };
                    ToolTipService.SetToolTip(detailButton, item.DetailUrls.Count > 0
                        ? "打开标题页、店铺、促销与主图字段"
                        : "详情关键字段尚未捕获");
                    ToolTipService.SetToolTip(check, "标记为本货盘主款；不标记时仍只下载真实套装");
                    var detail = new TextBlock
                    {
                        Text = $"ID {item.ProductId} · {(item.DetailUrls.Count > 0 ? "关键字段已匹配" : "关键字段未匹配")}",
                        FontSize = 11,
                        Opacity = 0.72
                    };
                    var details = new StackPanel { Children = { new TextBlock { Text = $"{item.Name}\n{title}", TextWrapping = TextWrapping.Wrap, MaxLines = 2 }, detail }, Spacing = 2 };
                    Grid.SetColumn(details, 1);
                    var actions = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        Spacing = 4,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    actions.Children.Add(check);
                    actions.Children.Add(new TextBlock { Text = "主款", FontSize = 10, Opacity = 0.55, HorizontalAlignment = HorizontalAlignment.Center });
                    actions.Children.Add(detailButton);
                    Grid.SetColumn(actions, 3);
                    var cover = new Image { Width = 56, Height = 56 };
                    var coverFrame = new Grid
                    {
                        Width = 56,
                        Height = 56,
                        Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.White),
                        CornerRadius = new CornerRadius(6),
                        Children =
                        {
                            cover,
                            new FontIcon { Glyph = "\uE91B", Opacity = 0 }
                        }
                    };
                    // Covers download without being awaited, so rows appear at once and images
                    // fill in later. The linked token stops pending downloads once this method
                    // returns.
                    _ = DownloadImageAsync(client, item.CoverUrl, cover, lifetime.Token);
                    Grid.SetColumn(coverFrame, 2);
                    var grid = new Grid { ColumnSpacing = 10 };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.Children.Add(details);
                    grid.Children.Add(coverFrame);
                    grid.Children.Add(actions);
                    products.Children.Add(new Border { Child = grid, Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(12, 255, 255, 255)), CornerRadius = new CornerRadius(6), Padding = new Thickness(8) });
                    rows.Add((check, item));
                }
                dialog.IsPrimaryButtonEnabled = rows.Any(row => row.Check.IsChecked == true);
                status.Text = rows.Count == 0 ? "没有读取到可用于服装校队的素材包。" : $"按{DetailUrlField.DisplayName}匹配到 {rows.Count} 件商品。";
            }
            catch (Exception ex)
            {
                status.Text = $"商品库读取失败：{ex.Message}";
            }
            finally
            {
                progress.Visibility = Visibility.Collapsed;
            }
        }

        reload.Click += async (_, _) =>
        {
            // One `busy` flag covers both handlers. Setting SelectedIndex inside LoadShopsAsync
            // raises SelectionChanged, and this guard stops that event from starting a second
            // product load while the first one runs.
            if (busy) return;
            busy = true;
            try { if (await LoadShopsAsync()) await LoadProductsAsync(); }
            finally { busy = false; }
        };
        shopPicker.SelectionChanged += async (_, _) =>
        {
            if (busy) return;
            busy = true;
            try { await LoadProductsAsync(); }
            finally { busy = false; }
        };
#endif

        dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = "千川选品 · 导入商品库",
            Content = content,
            PrimaryButtonText = "下载并核对",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false
        };
        // The dialog's own maximum is the window width less 32, capped at 700, so the 620-wide
        // content still fits on narrow windows.
        dialog.Resources["ContentDialogMaxWidth"] = Math.Min(700, XamlRoot.Size.Width - 32);
        WireQianchuanImportDialog(dialog, userId, reload, shopPicker, progress, products, status, client, lifetime, token ?? PreparedSupplierAssetsToken, (built, _) => preview = built);
#if false // the rest of the second copy above
        dialog.PrimaryButtonClick += async (_, e) =>
        {
            var drafts = new List<QianchuanSupplierImportDraft>();
            // Ordinal de-duplication keeps a product listed twice from producing two drafts.
            var selectedProducts = new HashSet<string>(StringComparer.Ordinal);
            foreach (var (check, product) in rows)
            {
                // Checked products without a DetailUrl are skipped, so a draft always carries a
                // detail link.
                if (check.IsChecked != true || string.IsNullOrWhiteSpace(product.DetailUrl)) continue;
                if (!selectedProducts.Add(product.ProductId)) continue;
                var title = check.Tag as string ?? product.Name;
                drafts.Add(new QianchuanSupplierImportDraft(
                    product.Name,
                    title,
                    userId.Text.Trim(),
                    ((QianchuanShop)shopPicker.SelectedItem).AccountId,
                    product.ProductId,
                    product.DetailUrl,
                    product.CoverUrl,
                    product.DetailUrls));
            }
            using var drafting = new ReservedCaptureHandoff(client);
            async Task<QianchuanSupplierImportPlan> PlanAsync() =>
                (await PlanSupplierImportAsync(drafts, token ?? PreparedSupplierAssetsToken, drafting.FirstLaunch, lifetime.Token)).Plan;
            var deferral = e.GetDeferral();
            try { plan = await PlanAsync(); }
            catch (Exception ex)
            {
                plan = null;
                status.Text = $"导入计划生成失败：{ex.Message}";
                e.Cancel = true;
            }
            finally { deferral.Complete(); }
            // The key is computed from the same drafts and token that were used for planning, so
            // the later import dialog can match it to this plan.
            if (plan is not null) planKey = QianchuanSupplierImportPlan.Key(drafts, token ?? PreparedSupplierAssetsToken);
        };
        dialog.Opened += async (_, _) =>
        {
            // Setting the flag before the first load suppresses the SelectionChanged raised by the
            // initial shop selection, so products are loaded exactly once, by the explicit call
            // below.
            busy = true;
            try
            {
                if (await LoadShopsAsync()) await LoadProductsAsync();
            }
            finally
            {
                // This runs even when loading fails or finds no shops, so the button only reflects
                // what is actually checked.
                dialog.IsPrimaryButtonEnabled = rows.Any(row => row.Check.IsChecked == true);
                busy = false;
            }
        };
#endif
        // If ShowAsync fails, for instance because another dialog is already open, the failure is
        // logged and nothing is imported.
        try { await dialog.ShowAsync(); }
        catch (Exception ex)
        {
            Services.Logger.Write($"千川选品对话框打开失败：{ex.Message}");
            return;
        }
        // The import dialog is opened only after this dialog has fully closed, because WinUI
        // allows one open ContentDialog at a time.
        if (preview is not null)
            await ShowSupplierImportAsync(null, false, null, preview, null, null);
    }

    private async Task ShowSupplierImportProgressAsync()
    {
        // The activity is captured once, so the timer and the stop button keep working on the same
        // instance even if the field changes while the dialog is open.
        var activity = _supplierImportActivity;
        if (activity is null)
        {
            Message("正在准备供应商资料，请稍候。", InfoBarSeverity.Informational);
            return;
        }
        // An existing dialog is re-shown instead of building a second one. If showing it throws
        // InvalidOperationException, which ShowAsync can do while another dialog is open, the
        // request is ignored.
        if (_supplierImportDialog is { } existing)
        {
            try { await existing.ShowAsync(); }
            catch (InvalidOperationException) { }
            return;
        }
        var status = new TextBlock { Text = activity.Status, TextWrapping = TextWrapping.Wrap, MinWidth = 320 };
        var progress = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = "供应商后台任务",
            Content = status,
            CloseButtonText = "关闭",
            SecondaryButtonText = "停止任务",
            IsSecondaryButtonEnabled = activity.Running
        };
        // Polling once a second keeps the status text and the stop button's enabled state in step
        // with the background task.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        timer.Tick += (_, _) =>
        {
            status.Text = activity.Status;
            progress.IsSecondaryButtonEnabled = activity.Running;
        };
        progress.SecondaryButtonClick += (_, e) =>
        {
            // Cancelling the click keeps the dialog open, so the user can see the status after
            // stopping.
            e.Cancel = true;
            // A second click after the run has ended does nothing.
            if (!activity.Running) return;
            activity.CancelRun();
            activity.RemoveProgress(status.Text);
            status.Text = activity.Status;
        };
        timer.Start();
        // The timer is stopped and the dialog forgotten however it closes, so it never keeps updating a
        // dialog that is gone.
        _supplierImportDialog = progress;
        try { await progress.ShowAsync(); } finally { timer.Stop(); _supplierImportDialog = null; }
    }
}
