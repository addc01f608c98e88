using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    private async Task RefreshGenerationReportAsync()
    {
        try
        {
            // Loops until the page's polling source is cancelled; the cancellation surfaces as
            // OperationCanceledException from the delay and ends the loop quietly.
            while (!polling.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(GenerationPollSeconds), polling.Token);
                // A run already in a finished state is not re-fetched, so polling costs nothing
                // while a completed batch is on screen.
                if (picker.SelectedItem is ComboBoxItem selectedRun &&
                    BatchText((JsonElement)selectedRun.Tag, "status") is "SUCCEEDED" or "COMPLETED_WITH_ERRORS")
                {
                    continue;
                }
                await RefreshOpenGenerationReportAsync();
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

#if false // second copies of the report's handlers: StartMatchBatch (StyleLibraryPage.MatchBatch.cs) hooks its refresh, more, sort, metric, filter, show-more and run picker itself
    private async void Refresh_Click(object sender, RoutedEventArgs e)
    {
        await RefreshOpenGenerationReportAsync();
    }

    private async void NextGenerationRuns_Click(object sender, RoutedEventArgs e)
    {
        more.IsEnabled = false;
        try
        {
            CheckSession();
            // The session is checked both before and after the await because the page may have
            // been left while the request was in flight.
            var page = await client.ListPageAsync(style.StyleId, offset, polling.Token);
            CheckSession();
            if (closed)
            {
                return;
            }
            // The offset advances by the rows received, duplicates included, so the next request
            // continues after this page on the server side.
            offset += page.Count;
            foreach (var row in page)
            {
                // Runs already in the picker, such as the one selected at open or added by
                // polling, are skipped by batch id so none appears twice.
                var alreadyShown = picker.Items.Cast<ComboBoxItem>().Any(
                    item => BatchText((JsonElement)item.Tag, "batch_id") == BatchText(row, "batch_id"));
                if (!alreadyShown)
                {
                    picker.Items.Add(new ComboBoxItem
                    {
                        Content = $"{BatchText(row, "batch_id")[..Math.Min(12, BatchText(row, "batch_id").Length)]} · {MatchState(BatchText(row, "status"))}",
                        Tag = row
                    });
                }
            }
            // A short page means the server has no more runs; a full page of PageSize (100) rows
            // keeps the button visible even if the next page turns out empty.
            more.Visibility = page.Count == GenerationRunPageSize
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!closed)
            {
                Status.Text = ex.Message;
            }
        }
        finally
        {
            // Re-enabling only while open avoids touching controls of a page that has been torn
            // down.
            if (!closed)
            {
                more.IsEnabled = true;
            }
        }
    }

    private void GenerationMetric_Changed(object sender, SelectionChangedEventArgs e)
    {
        // Changing the metric restarts the card list at the first ReportShowIncrement (12) items.
        showCount = ReportShowIncrement;
        if (displayed.ValueKind == JsonValueKind.Object)
        {
            RenderSelectedGenerationRun(displayed);
        }
    }

    private void GenerationGrade_Changed(object sender, SelectionChangedEventArgs e)
    {
        showCount = ReportShowIncrement;
        if (displayed.ValueKind == JsonValueKind.Object)
        {
            RenderSelectedGenerationRun(displayed);
        }
    }

    private void GenerationReportFilter_Changed(object sender, SelectionChangedEventArgs e)
    {
        showCount = ReportShowIncrement;
        if (displayed.ValueKind == JsonValueKind.Object)
        {
            RenderSelectedGenerationRun(displayed);
        }
    }

    private void ShowMoreGenerationResults_Click(object sender, RoutedEventArgs e)
    {
        // Each press reveals twelve more cards, for example 12, then 24, then 36.
        showCount += ReportShowIncrement;
        if (displayed.ValueKind == JsonValueKind.Object)
        {
            RenderSelectedGenerationRun(displayed);
        }
    }

    private async void GenerationRun_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A new run starts from the first twelve cards and is fetched fresh instead of drawn from
        // the stored Tag.
        showCount = ReportShowIncrement;
        await RefreshOpenGenerationReportAsync();
    }
#endif

    private void ReportDetails_Click(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Clone keeps the report usable after the JsonElement behind displayed is replaced by a
        // later refresh.
        generationReport = displayed.Clone();
        generationMetric = SelectedMetric();
        generationGrade = SelectedGrade();
        Status.Text = "正在准备应用筛选颜色…";
        BatchOperationProgress.Visibility = Visibility.Visible;
    }

    private string SelectedMetric()
    {
        // Assumes the metric and grade boxes always have a selection whose Tag is set; an empty
        // selection throws here.
        return ((ComboBoxItem)metric.SelectedItem).Tag.ToString()!;
    }

    private string SelectedGrade()
    {
        return ((ComboBoxItem)filter.SelectedItem).Tag.ToString()!;
    }

    private void RenderSelectedGenerationRun(JsonElement batch)
    {
        displayed = batch;
        var raw = batch.GetRawText();
        // Skips a full rebuild when neither the JSON nor any sort, filter, metric or page-size
        // input changed, so polling with no news does not redraw cards.
        if (lastReport == raw &&
            lastSort == sort.SelectedIndex &&
            lastFilter == filter.SelectedIndex &&
            lastMetric == metric.SelectedIndex &&
            lastShowCount == showCount)
        {
            return;
        }
        // Cached cards are kept only while the same batch stays on screen; switching batches drops
        // them so keys from another run cannot linger.
        var previousBatchId = lastReport.Length > 0
            ? BatchText(JsonSerializer.Deserialize<JsonElement>(lastReport), "batch_id")
            : "";
        if (BatchText(batch, "batch_id") != previousBatchId)
        {
            reportCards.Clear();
        }
        lastReport = raw;
        lastSort = sort.SelectedIndex;
        lastFilter = filter.SelectedIndex;
        lastMetric = metric.SelectedIndex;
        lastShowCount = showCount;
        rows.Children.Clear();
        overview.Children.Clear();
        var batchId = BatchText(batch, "batch_id");
        overview.Children.Add(ReportHeading(
            $"{MatchState(BatchText(batch, "status"))} · 本批次 {batchId[..Math.Min(12, batchId.Length)]}", 15));
        // Apply stays disabled until a run with items has been counted, so a report without items
        // never offers it.
        reportDialog.IsSecondaryButtonEnabled = false;
        if (!batch.TryGetProperty("items", out var items))
        {
            return;
        }
        var processed = items.EnumerateArray().Count(item => BatchText(item, "status") is "SUCCEEDED" or "FAILED");
        var chargedCents = items.EnumerateArray()
            .Where(item => BatchText(item, "status") == "SUCCEEDED" && !MatchFlag(item, "cached"))
            .Sum(item => BatchNumber(item, "price_cent"));
        var failed = items.EnumerateArray().Count(item => BatchText(item, "status") == "FAILED");
        // Amounts are in cents; 12345 cents displays as ¥123.45.
        overview.Children.Add(Text(
            $"已处理 {processed}/{items.GetArrayLength()} 款 · 失败 {failed} 款 · 已完成收费 ¥{(decimal)chargedCents / 100m:0.00} / 费用上限 ¥{(decimal)BatchNumber(batch, "total_price_cent") / 100m:0.00}", 13));
        // The maximum is at least 1 so an empty batch does not give the bar a zero range.
        progress.Maximum = Math.Max(1, items.GetArrayLength());
        progress.Value = processed;

        IEnumerable<JsonElement> visible = items.EnumerateArray().AsEnumerable();
        // The high-grade totals are counted before filtering, so they describe the whole batch
        // whatever filter is chosen.
        var intrinsicHigh = visible.Count(item => MatchGrade(item, "intrinsic_grade") == 3);
        var stylingHigh = visible.Count(item => MatchGrade(item, "styling_grade") == 3);
        overview.Children.Add(Text(
            $"款式契合度高 {intrinsicHigh} 款 · 款式搭配后契合度高 {stylingHigh} 款 · 各颜色结论见逐色结果", 13));
        visible = visible.Where(item => StyleMatchPresentation.Matches(item, SelectedMetric(), SelectedGrade()));
        // Index 0 keeps server order, 1 sorts by intrinsic grade and any other index by styling
        // grade.
        if (sort.SelectedIndex > 0)
        {
            visible = visible.OrderByDescending(
                item => MatchGrade(item, sort.SelectedIndex == 1 ? "intrinsic_grade" : "styling_grade"));
        }
        var shown = visible.ToArray();
        // Only successful items add colours, so the apply count never includes garments still
        // running or failed.
        var colorCount = shown
            .Where(item => BatchText(item, "status") == "SUCCEEDED")
            .Sum(item => StyleMatchPresentation.FilteredColors(item, SelectedMetric(), SelectedGrade()).Count);
        overview.Children.Add(Text($"当前筛选 {shown.Length} 款 · 符合条件的已分析颜色 {colorCount} 个", 13));
        reportDialog.IsSecondaryButtonEnabled = colorCount > 0;
        reportDialog.SecondaryButtonText = $"应用筛选颜色 · {colorCount} 色";

        foreach (var item in shown.Take(showCount))
        {
            // The key joins batch and garment ids; the signature also holds the item JSON and both
            // filters, so a card is rebuilt only when what it shows changed.
            var key = $"{BatchText(batch, "batch_id")}/{BatchText(item, "garment_id")}";
            var signature = $"{item.GetRawText()}/{SelectedMetric()}/{SelectedGrade()}";
            if (!reportCards.TryGetValue(key, out var entry) || entry.signature != signature)
            {
                entry = (signature, MatchReportCard(
                    item,
                    form.Width,
                    polling.Token,
                    reportCoverGate,
                    reportCoverLoads,
                    SelectedMetric(),
                    SelectedGrade()));
                reportCards[key] = entry;
            }
            rows.Children.Add(entry.card);
        }
        if (shown.Length == 0)
        {
            rows.Children.Add(Text("没有符合当前筛选条件的款式，可切换为“全部款式”。", 14));
        }
        // The button shows only while filtered items remain beyond the current page size.
        nextResults.Visibility = shown.Length > showCount ? Visibility.Visible : Visibility.Collapsed;
        nextResults.Content = $"显示更多款式 · 已显示 {Math.Min(showCount, shown.Length)}/{shown.Length} 款";
    }

    private async Task RefreshOpenGenerationReportAsync()
    {
        // The refreshing flag stops a poll tick, a click and a selection change from fetching at
        // the same time.
        if (closed || refreshing || picker.SelectedItem is not ComboBoxItem selected)
        {
            return;
        }
        refreshing = true;
        refresh.IsEnabled = false;
        // The item is captured before the await so the result can be compared with whatever is
        // selected when the fetch returns.
        var snapshot = (JsonElement)selected.Tag;
        try
        {
            CheckSession();
            var latest = await client.GetAsync(style.StyleId, BatchText(snapshot, "batch_id"), polling.Token);
            CheckSession();
            await Task.Run(() => journal.Acknowledge(BatchText(snapshot, "batch_id")), polling.Token);
            // If the user picked another run during the fetch, the stale result is dropped instead
            // of overwriting the new view.
            if (closed || !ReferenceEquals(picker.SelectedItem, selected))
            {
                return;
            }
            // Storing the latest JSON in the Tag lets the polling loop see a finished status and
            // stop fetching this run.
            selected.Tag = latest;
            RenderSelectedGenerationRun(latest);
        }
        catch (StyleLibraryRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            if (!closed && ReferenceEquals(picker.SelectedItem, selected))
            {
                rows.Children.Clear();
                rows.Children.Add(Text(
                    "云端尚未找到原批次。自动刷新只查询原批次，请稍后刷新；若持续未找到，请联系管理员核实提交记录。", 14));
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!closed && ReferenceEquals(picker.SelectedItem, selected))
            {
                Status.Text = ex.Message;
            }
        }
        finally
        {
            // Cleared in finally so a failed or cancelled refresh never blocks later ones.
            refreshing = false;
            if (!closed)
            {
                refresh.IsEnabled = true;
            }
            if (!closed && !ReferenceEquals(picker.SelectedItem, selected))
            {
                await RefreshOpenGenerationReportAsync();
            }
        }
    }

    private sealed partial class ReportCoverLoader
    {
        public bool loading;
        public Image image = null!;
        public CancellationToken ct;
        public StyleLibraryPage page = null!;
        public JsonElement item;
        public TextBlock placeholder = null!;
        public TextBlock counts = null!;
        public SemaphoreSlim gate = null!;
        public List<Task> loads = null!;

        internal void StartLoad(object sender, RoutedEventArgs e)
        {
            // Ignores repeated events while a load runs, once an image is set, or after the page's
            // token is cancelled.
            if (loading || image.Source is not null || ct.IsCancellationRequested)
            {
                return;
            }
            loading = true;
            // The task is kept in the shared list instead of being awaited here, so loads can be
            // tracked as a group.
            loads.Add(LoadPreviewAsync());
        }
    }
}
