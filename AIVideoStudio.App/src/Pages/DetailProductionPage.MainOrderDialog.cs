/*
 * Builds and runs a dialog for reordering a product's source main images separately for each
 * output size, then saves the chosen orders into the product facts. Two per-size maps are derived
 * up front: an automatic baseline and a working copy that starts from any saved order. Per-size
 * list panels and count labels are filled through RebuildMainOrderList, which edits the working
 * map in place and calls back into RefreshSummary. After the dialog closes, the working map is
 * written to the facts store, then to the optional export. Only after the save succeeds are the
 * in-memory state and the page status updated.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Text.Json;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private async Task EditMainImageOrderAsync(ProductState state)
    {
        // Bails out silently while another operation holds _busy or before the product's input and
        // facts are loaded.
        if (_busy || state.Input is null || state.Facts is null) return;
        var input = state.Input; var facts = state.Facts;
        var sourceFiles = DetailProductionMainImageSources.Resolve(input, facts);
        // No sources and exactly one source are split: the first only sets the row status, while
        // the second shows a message box since one image has no order to change.
        if (sourceFiles.Count == 0) { state.Status.Text = "目录里没有主图原图，暂时不能设置主图顺序。"; return; }
        if (sourceFiles.Count < 2) { await ShowMessageAsync("不能调整", "当前商品至少需要两张原始主图才能调整顺序。"); return; }
        // The automatic baseline is built from the same facts with MainImageOrders cleared, so any
        // saved manual order cannot leak into what "restore" resets to; it follows 主图设置's list order.
        var listOrder = DetailProductionMediaSettingsStore.ResolveMainImageOrder(_mediaSettings, input.Fingerprint, sourceFiles.Count);
        var automatic = DetailProductionMainImagePlan.Build(facts with { MainImageOrders = null }, input, sourceFiles, listOrder)
            .ToDictionary(order => order.Size, order => order.SourceFiles.ToList(), StringComparer.OrdinalIgnoreCase);
        // Unlike the baseline, this uses the facts as stored, so a previously saved manual order
        // is what the dialog opens with.
        var working = DetailProductionMainImagePlan.Build(facts, input, sourceFiles, listOrder)
            .ToDictionary(order => order.Size, order => order.SourceFiles.ToList(), StringComparer.OrdinalIgnoreCase);
        var lists = new Dictionary<string, StackPanel>(StringComparer.OrdinalIgnoreCase);
        var summary = new Dictionary<string, TextBlock>(StringComparer.OrdinalIgnoreCase);
        // Width follows the window, minus margin, kept within 720–1040; a 1000-wide root gives
        // 860, a 700-wide root gives the 720 floor.
        var root = new StackPanel { Spacing = 12, Width = Math.Clamp(XamlRoot!.Size.Width - 140, 720, 1040) };
        root.Children.Add(new TextBlock { Text = "1:1 和 3:4 分别排序，每个尺寸的第 1 张就是首图。双击图片可放大查看，并可左右切换；保存后写入商品事实 JSON 的 auto_listing.main_image_orders。", TextWrapping = TextWrapping.Wrap, FontSize = 12.5, Opacity = .78 });
        var grid = new Grid { ColumnSpacing = 16 }; grid.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) }); grid.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        // The counter assigns each size panel to the next grid column, so only the first two sizes
        // get their own defined column. RefreshSummary reads the shared working map, so it always
        // shows the current selection.
        var column = 0; void RefreshSummary(string key) => summary[key].Text = $"已选 {working[key].Count}/{sourceFiles.Count} 张";
        foreach (var size in MainImageComposer.OutputSizes)
        {
            var panel = new StackPanel { Spacing = 7 };
            var title = new TextBlock { Text = $"{size.Key} · {size.Width}×{size.Height}", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold };
            var count = new TextBlock { Text = "", FontSize = 11, Opacity = .6 }; summary[size.Key] = count;
            var list = new StackPanel { Spacing = 5 }; lists[size.Key] = list;
            var restore = new Button { Content = "恢复自动顺序", FontSize = 11.5 };
            // The baseline list is copied so later edits in the working map cannot change what the
            // next restore returns.
            ApplyButtonStyle(restore, "GlassButtonStyle"); restore.Click += (_, _) => { working[size.Key] = automatic[size.Key].ToList(); RefreshSummary(size.Key); RebuildMainOrderList(list, state.MainImages, sourceFiles, working, size.Key, input, RefreshSummary); };
            panel.Children.Add(title); panel.Children.Add(count);
            panel.Children.Add(new ScrollViewer { Content = list, MaxHeight = 600, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            panel.Children.Add(restore); Grid.SetColumn(panel, column++); grid.Children.Add(panel);
        }
        root.Children.Add(grid);
        root.Children.Add(new TextBlock { Text = "排序只影响主图生成，不改详情切片，也不会调用分析模型或扣费。保存后点「重新生成主图」应用。", TextWrapping = TextWrapping.Wrap, FontSize = 11.5, Opacity = .62 });
        // The initial fill runs only after every size has its label and list panel registered,
        // since both callbacks look them up by key.
        foreach (var key in working.Keys) RefreshSummary(key);
        foreach (var size in MainImageComposer.OutputSizes) RebuildMainOrderList(lists[size.Key], state.MainImages, sourceFiles, working, size.Key, input, RefreshSummary);
        // The content height tracks the window but never drops below 420; a 500-high root would
        // give 320, so 420 is used.
        var dialog = new ContentDialog { Title = $"主图顺序 · {state.TaskName}", Content = new ScrollViewer { Content = root, MaxHeight = Math.Max(420, XamlRoot!.Size.Height - 180), VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, PrimaryButtonText = "保存顺序", SecondaryButtonText = "全部恢复自动并保存", CloseButtonText = "取消", DefaultButton = ContentDialogButton.Primary, RequestedTheme = ElementTheme.Dark, XamlRoot = XamlRoot };
        dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
        dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
        dialog.Resources["ContentDialogMaxWidth"] = 1080d;
        var choice = await dialog.ShowAsync();
        // Cancel or dismissal leaves the facts untouched.
        if (choice == ContentDialogResult.None) return;
        if (choice == ContentDialogResult.Secondary) foreach (var key in working.Keys) working[key] = automatic[key].ToList();
        // Every size gets an entry tagged manual, even after the reset-all button.
        var orders = MainImageComposer.OutputSizes.Select(size => new DetailProductionMainImageOrder { Size = size.Key, SourceFiles = working[size.Key].ToArray(), Source = "manual" }).ToArray();
        var updated = facts with { MainImageOrders = orders };
        try
        {
            // The facts file is written first; state.Facts is swapped only once that save returns,
            // so a failed save leaves the old facts in memory.
            await DetailProductionFactsStore.SaveAsync(state.FactsPath, input, updated, _lifetime.Token);
            state.Facts = updated;
            // The export is rewritten only when an export path exists.
            if (!string.IsNullOrWhiteSpace(state.FactsExportPath)) await DetailProductionFactsExporter.RewriteAfterMainImagesAsync(state.FactsExportPath, input, updated, state.MainImages, _lifetime.Token);
            state.Status.Text = "主图顺序已保存；点「重新生成主图」应用新顺序。"; PageStatus.Text = "主图顺序已保存（1:1 与 3:4 各自独立）。"; state.RefreshVisuals(); UpdateActions();
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { state.Status.Text = $"主图顺序保存失败：{ex.Message}"; PageStatus.Text = $"主图顺序保存失败：{ex.Message}"; }
    }
}
