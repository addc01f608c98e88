using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.Json;

using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private async Task StartMatchBatch(StyleLibraryStyle style)
    {
        // The flag is set before the first await, so a second click while the report loads or is
        // shown returns here. The outer finally is the only place that clears it.
        if (_dialogOpen || _busy || _client is null) return;
        _dialogOpen = true;
        // The dialog lives in the page's report fields, which the report steps (StyleLibraryPage.Report.cs) read.
        this.style = style;
        var ownerToken = _lifetime.Token;
        client = MatchClient;
        journal = MatchJournal;
        // Polling is linked to the page lifetime, so leaving the page also stops it. Closing the
        // dialog cancels it directly.
        using var pollingSource = polling = CancellationTokenSource.CreateLinkedTokenSource(ownerToken);
        using var coverGate = reportCoverGate = new SemaphoreSlim(4, 4);
        reportCoverLoads = new List<Task>();
        reportCards = new Dictionary<string, (string ProductId, FrameworkElement Voucher)>();
        closed = false;
        refreshing = false;
        generationReport = default;
        generationMetric = "intrinsic_grade";
        generationGrade = "ALL";
        try
        {
            try
            {
                CheckSession();
                Status.Text = "正在读取匹配分析记录…";
                var reports = (await client.ListPageAsync(style.StyleId, 0, ownerToken)).ToList();
                CheckSession();
                // The offset counts only server rows, taken before any journal rows are added, so
                // later pages are not shifted by local entries.
                offset = reports.Count;
                // A full page of 100 means more batches may exist. A shorter page hides the load
                // button.
                var canLoadMore = reports.Count == 100;
                var localReports = await Task.Run(journal.Load, ownerToken);
                CheckSession();
                // Journal rows are kept only when they belong to this style, the current lineage and shop.
                // They are added at the top only if the server list lacks that batch id.
                foreach (var row in localReports.Where(IsCurrentStyleRun).Where(r => MatchHistoryRowIsOwn(r, traffic.CurrentLineageToken, _shop?.Id)))
                    if (!reports.Any(record => IsSameBatch(record, row)))
                        reports.Insert(0, row);

                picker = new ComboBox { Header = "分析批次", HorizontalAlignment = HorizontalAlignment.Stretch };
                foreach (var item in reports)
                    picker.Items.Add(new ComboBoxItem
                    {
                        Content = $"{BatchText(item, "batch_id")[..Math.Min(12, BatchText(item, "batch_id").Length)]} · {MatchState(BatchText(item, "status"))}",
                        Tag = item
                    });
                more = new Button { Content = "加载更早批次", Visibility = canLoadMore ? Visibility.Visible : Visibility.Collapsed };
                rows = new StackPanel { Spacing = 12 };
                overview = new StackPanel { Spacing = 7 };
                progress = new ProgressBar { Minimum = 0, Maximum = 1, Height = 4 };
                showCount = 12;
                nextResults = new Button { Content = "显示更多款式", Visibility = Visibility.Collapsed };
                displayed = default;
                // A value of -1 never matches a real index or count, so the first render always
                // runs.
                lastReport = ""; lastSort = -1; lastFilter = -1; lastMetric = -1; lastShowCount = -1;
                sort = new ComboBox { Header = "结果排序", HorizontalAlignment = HorizontalAlignment.Stretch };
                sort.Items.Add("原商品顺序");
                sort.Items.Add("款式契合度优先");
                sort.Items.Add("款式搭配后契合度优先");
                sort.SelectedIndex = 0;
                metric = new ComboBox { Header = "筛选依据", HorizontalAlignment = HorizontalAlignment.Stretch };
                foreach (var item in new[] { ("款式契合度", "intrinsic_grade"), ("款式搭配后契合度", "styling_grade"), ("颜色契合度", "color_intrinsic_grade"), ("颜色搭配后契合度", "color_styling_grade") })
                    metric.Items.Add(new ComboBoxItem { Content = item.Item1, Tag = item.Item2 });
                // Index 2 is the colour-fit grade, which matches the default described in the note
                // text below.
                metric.SelectedIndex = 2;
                filter = new ComboBox { Header = "筛选等级", HorizontalAlignment = HorizontalAlignment.Stretch };
                foreach (var item in new[] { ("全部", "ALL"), ("高", "HIGH"), ("中", "MEDIUM"), ("低", "LOW"), ("判断资料不足", "INSUFFICIENT"), ("失败或处理中", "PENDING") })
                    filter.Items.Add(new ComboBoxItem { Content = item.Item1, Tag = item.Item2 });
                filter.SelectedIndex = 0;
                // The form is the window width minus 120, clamped to the range 240 to 920. For
                // example, 800 gives 680, 300 gives 240 and 1200 gives 920.
                form = new StackPanel { Spacing = 14, Width = Math.Min(920d, Math.Max(240, XamlRoot.Size.Width - 120)) };
                form.Children.Add(ReportHeading(style.Name, 20));
                form.Children.Add(Text("商品风格匹配报告 · 对照款图查看结论，再展开详细依据", 13));
                form.Children.Add(picker);
                form.Children.Add(more);
                form.Children.Add(overview);
                form.Children.Add(progress);
                var controls = new Grid { ColumnSpacing = 12, RowSpacing = 10 };
                // From 580 wide, the three selectors share one row in equal columns. Narrower
                // forms stack them in three auto-height rows.
                if (form.Width >= 580)
                {
                    controls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    controls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    controls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    Grid.SetColumn(metric, 1);
                    Grid.SetColumn(filter, 2);
                }
                else
                {
                    for (var i = 0; i < 3; i++)
                        controls.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(metric, 1);
                    Grid.SetRow(filter, 2);
                }
                controls.Children.Add(sort);
                controls.Children.Add(metric);
                controls.Children.Add(filter);
                form.Children.Add(controls);
                refresh = new Button { Content = "刷新原批次" };
                form.Children.Add(refresh);
                form.Children.Add(rows);
                form.Children.Add(nextResults);

                form.Children.Add(Text("默认按颜色契合度筛选，报告仅展示符合条件的颜色。每个勾选颜色生成1张搭配，¥0.50/色；下一步查看颜色正面图及最终费用，确认后开始生成。历史未逐色结果需重新分析，关闭报告不会取消任务。", 13));
                if (reports.Count == 0) rows.Children.Add(Text("还没有匹配分析记录。", 14));
                reportDialog = MatchConfirmation("商品匹配分析报告", Scroll(form), "应用筛选结果生成搭配");
                // The primary button only closes the dialog. The secondary (generate) button
                // starts disabled.
                reportDialog.PrimaryButtonText = "关闭";
                reportDialog.IsSecondaryButtonEnabled = false;
                reportDialog.Resources["ContentDialogMaxWidth"] = 1000d;
                void ShowMatchReport(JsonElement row) { showCount = ReportShowIncrement; RenderSelectedGenerationRun(row); }
                void ReportContent(JsonElement row) => RenderSelectedGenerationRun(row);
                Task LivePollingAsync() => RefreshGenerationReportAsync();
                refresh.Click += async (_, _) =>
                {
                    // The refreshing flag drops clicks while a refresh is running. It is reset in
                    // finally even when the refresh fails.
                    if (picker.SelectedItem is not ComboBoxItem selected || selected.Tag is not JsonElement row || refreshing) return;
                    refreshing = true;
                    try
                    {
                        var oldBatch = BatchText(row, "batch_id");
                        CheckSession();
                        Status.Text = "正在隔离历史结果并重新提交匹配分析…";
                        var started = await client.StartMatchingAsync(new AIVideoStudio.Core.Models.StyleMatchStartRequest(await EnsureStyleStoredAsync(style, ownerToken), 0.78d, AddedProductCount: 0, MaxProducts: 0, DryRun: false), ownerToken);
                        CheckSession();
                        var state = await client.GetMatchingAsync(started.BatchId, ownerToken);
                        // Only a batch that has already succeeded replaces the report. Anything
                        // else is shown as a message and the old report stays selected.
                        if (state.Status != "succeeded") throw new InvalidOperationException("原商品池未变化，分析仍在处理中，请稍后再刷新。");
                        var reports = (await client.ListPageAsync(style.StyleId, 0, ownerToken)).ToList();
                        // The old batch is removed so its row cannot be matched as a duplicate or
                        // chosen as the replacement.
                        reports.RemoveAll(record => BatchText(record, "batch_id") == oldBatch);
                        var localReports = await Task.Run(journal.Load, ownerToken);
                        CheckSession();
                        foreach (var newRow in localReports.Where(IsCurrentStyleRun).Where(r => MatchHistoryRowIsOwn(r, traffic.CurrentLineageToken, _shop?.Id)))
                            if (!reports.Any(record => IsSameBatch(record, newRow)))
                                reports.Insert(0, newRow);
                        var replacement = reports.FirstOrDefault(record => BatchText(record, "batch_id") == started.BatchId);
                        // Retagging the selected item makes this picker entry point at the new
                        // batch rather than adding another entry.
                        if (replacement.ValueKind == JsonValueKind.Object)
                            selected.Tag = replacement;
                        else if (started.Products is not null && picker.Items.Count > 0)
                            picker.SelectedIndex = 0;
                        if (replacement.ValueKind == JsonValueKind.Object) ShowMatchReport(replacement);
                        Status.Text = "原10张照片已替换，历史图片和积分记录保留；旧报告不能继续选款。";
                    }
                    catch (Exception ex) when (ownerToken.IsCancellationRequested)
                    {
                        Status.Text = $"报告分析已保存，实时状态已停止：{ex.Message}";
                    }
                    catch (Exception ex) when (!ownerToken.IsCancellationRequested) { Status.Text = ex.Message; }
                    // A run picked meanwhile was skipped by the refreshing flag, so it is fetched now.
                    finally { refreshing = false; if (!closed && !ReferenceEquals(picker.SelectedItem, selected)) _ = RefreshOpenGenerationReportAsync(); }
                };
                more.Click += async (_, _) =>
                {
                    more.IsEnabled = false;
                    try
                    {
                        CheckSession();
                        Status.Text = "正在读取历史匹配分析…";
                        var newer = (await client.ListPageAsync(style.StyleId, offset, ownerToken)).ToList();
                        CheckSession();
                        // The offset grows by the rows received, so the next request continues
                        // after them.
                        offset += newer.Count;
                        var hasOlder = newer.Count == 100;
                        // Runs already in the picker (the one opened with, or added from the journal) are not listed twice.
                        foreach (var item in newer.Where(row => !picker.Items.Cast<ComboBoxItem>().Any(shown => BatchText((JsonElement)shown.Tag, "batch_id") == BatchText(row, "batch_id"))))
                            picker.Items.Add(new ComboBoxItem
                            {
                                Content = $"{BatchText(item, "batch_id")[..Math.Min(12, BatchText(item, "batch_id").Length)]} · {MatchState(BatchText(item, "status"))}",
                                Tag = item
                            });
                        more.Visibility = hasOlder ? Visibility.Visible : Visibility.Collapsed;
                        Status.Text = $"已载入 {picker.Items.Count} 条分析记录。";
                    }
                    catch (Exception ex) when (!ownerToken.IsCancellationRequested) { Status.Text = ex.Message; }
                    finally { if (!closed) more.IsEnabled = true; }
                };
                sort.SelectionChanged += (_, _) =>
                {
                    if (picker.SelectedItem is ComboBoxItem container && container.Tag is JsonElement row)
                        ShowMatchReport(row);
                };
                filter.SelectionChanged += (_, _) =>
                {
                    if (picker.SelectedItem is ComboBoxItem container && container.Tag is JsonElement row)
                        ShowMatchReport(row);
                };
                metric.SelectionChanged += (_, _) =>
                {
                    if (picker.SelectedItem is ComboBoxItem container && container.Tag is JsonElement row)
                        ShowMatchReport(row);
                };
                nextResults.Click += (_, _) =>
                {
                    // Each click adds 12 more results to the current report. The button stays
                    // hidden until rendering shows it again.
                    showCount += 12;
                    nextResults.Visibility = Visibility.Collapsed;
                    ReportContent(displayed);
                };
                picker.SelectionChanged += (_, _) =>
                {
                    // The run is shown at once, then fetched fresh (its journal entry acknowledged).
                    if (picker.SelectedItem is ComboBoxItem item && item.Tag is JsonElement selected) { ShowMatchReport(selected); _ = RefreshOpenGenerationReportAsync(); }
                };
                // Selecting the first item fires SelectionChanged, so the newest batch is shown on
                // open.
                if (picker.Items.Count > 0) picker.SelectedIndex = 0;
                var pollingTask = LivePollingAsync();
                // The apply button keeps the report shown with its filter (ReportDetails_Click); the
                // filtered colours are applied once the dialog has closed, below.
                reportDialog.SecondaryButtonClick += ReportDetails_Click;
#if false // a rebuild of the report, which the refresh button (刷新原批次) already does
                reportDialog.SecondaryButtonClick += (dialog, args) =>
                {
                    dialog.Hide();
                    // This waits in 50 ms steps until this method's finally has cleared
                    // _dialogOpen, so the rebuild starts only after the dialog has fully closed.
                    async Task rebuildAfterDialogCloses()
                    {
                        try
                        {
                            while (!closed && _dialogOpen) await Task.Delay(50);
                            Status.Text = "正在重新构建报告…";
                            var response = await client.StartMatchingAsync(
                                new AIVideoStudio.Core.Models.StyleMatchStartRequest(await EnsureStyleStoredAsync(style, ownerToken), 0.78d, AddedProductCount: 0, MaxProducts: 0, DryRun: false),
                                ownerToken);
                            // A response with no batch id would leave nothing to fetch, so it is
                            // treated as an error.
                            if (string.IsNullOrWhiteSpace(response.BatchId)) throw new InvalidOperationException("报告分析服务没有返回批次号。");
                            var detail = await client.GetMatchingAsync(response.BatchId, ownerToken);
                            if (response.Status != "succeeded" || detail.Status != "succeeded")
                                throw new InvalidOperationException("原商品池未变化且处理尚未完成，报告分析没有重新提交。");
                            CheckSession();
                            Status.Text = string.Equals(detail.Status, "succeeded", StringComparison.Ordinal)
                                ? "历史报告已保存，按刚完成的原商品池重建。"
                                : "报告分析已重新提交并保存，其他页面可关闭此窗口。";
                        }
                        catch (Exception) when (ownerToken.IsCancellationRequested) { }
                        catch (Exception ex) { Status.Text = ex.Message; }
                    }
                    // The selected report, metric and grade are kept so generation runs after the
                    // dialog has closed.
                    if (picker.SelectedItem is ComboBoxItem chosen && chosen.Tag is JsonElement chosenReport)
                    {
                        generationReport = chosenReport;
                        generationMetric = (metric.SelectedItem as ComboBoxItem)?.Tag as string ?? generationMetric;
                        generationGrade = (filter.SelectedItem as ComboBoxItem)?.Tag as string ?? generationGrade;
                    }
                };
#endif
                try
                {
                    await reportDialog.ShowAsync();
                }
                finally
                {
                    // Polling is stopped and awaited before the dialog state is left, so no poll
                    // writes to controls after the close.
                    closed = true;
                    polling.Cancel();
                    await pollingTask;
                }
                CheckSession(); Status.Text = "可重新打开匹配分析记录查看结果。";
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                if (!ownerToken.IsCancellationRequested) Status.Text = ex.Message;
            }
        }
        finally
        {
            // This repeats the inner finally for paths that fail before the dialog is shown.
            // Cancelling the source a second time has no further effect.
            closed = true;
            polling.Cancel();
            // Cover loads finish before _dialogOpen is cleared, so a new report cannot open while
            // old loads still touch their cards.
            await Task.WhenAll(reportCoverLoads);
            _dialogOpen = false;
        }
        // Generation starts only after the dialog flag is cleared, and only if generationReport
        // was filled with a JSON object. A cancelled lifetime skips it.
        if (generationReport.ValueKind == JsonValueKind.Object && !ownerToken.IsCancellationRequested)
        {
            Status.Text = "正在应用筛选颜色，读取商品和费用…";
            await ApplyStyleGroupAsync(style, generationReport, generationMetric, generationGrade);
        }
    }
}
