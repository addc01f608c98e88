/*
 * Applies an analyzed style to a garment group as a batch, either to the whole group or, when a
 * report object is passed, only to the colors that the report's filter keeps. It first checks each
 * batch recorded in the journal against the server and stops if any is still active or has UNKNOWN
 * items. Next it asks for a group, a person and a duplicate policy, and fetches a preview from the
 * server. In filtered mode it rebuilds that preview from the report rows, then passes the selected
 * SKUs to StartClientBoardBatch. The _dialogOpen and _busy flags block a second call while one is
 * running.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Passing a report whose ValueKind is not Object, including a default JsonElement, runs the
    /// whole-group path, and metric and grade are then used only by the filtered path.
    /// </summary>
    private async Task ApplyStyleGroupAsync(StyleLibraryStyle style, JsonElement report, string metric, string grade)
    {
        // This guard returns before the try block, so a rejected call leaves the flags and the
        // loading indicators untouched.
        if (_dialogOpen || _busy || _client is not { } client)
        { Status.Text = "当前页面仍在加载或已有操作进行中，请稍后再试。"; return; }
        bool filteredBatch = report.ValueKind == JsonValueKind.Object;
        _dialogOpen = true;
        BatchOperationProgress.Visibility = Visibility.Visible;
        LibraryLoading.IsActive = true;
        LibraryLoading.Visibility = Visibility.Visible;
        Status.Text = filteredBatch ? "正在准备应用筛选颜色…" : "正在准备批量应用…";
        // Yields once so the progress indicators and the status text can appear before the first
        // awaited request.
        await Task.Yield();
        var token = _lifetime.Token;
        var batchJournal = BatchJournal;
        try
        {
            CheckSession();
            if (style.Analysis.ValueKind != JsonValueKind.Object
                || style.Photos.Any(AnalysisPending))
                throw new InvalidOperationException("请先完成这个风格的整组分析，再批量应用。");
            // Loads journal records on a worker thread, and each later Mark call writes back to
            // the same captured journal.
            var records = await Task.Run(batchJournal.Load, token);
            CheckSession();
            foreach (var record in records.ToArray())
            {
                // A record without a batch_id cannot be queried, so it is skipped.
                string recordedId = BatchText(record, "batch_id"); if (recordedId.Length == 0) continue;
                JsonElement snapshot = default;
                bool missing = false;
                try
                {
                    snapshot = await client.BatchAsync(recordedId, token);
                    CheckSession();
                }
                catch (StyleLibraryRequestException exception)
                when (exception.StatusCode == HttpStatusCode.NotFound) { missing = true; }
                if (missing)
                {
                    await Task.Run(() => batchJournal.MarkMissingUnknown(recordedId), token);
                    continue;
                }
                // One active item, or one item in the UNKNOWN state, in any recorded batch stops
                // the flow before any new generation is created.
                var progress = GroupStyleBatchProgress.From(snapshot);
                bool unknown = snapshot.TryGetProperty("items", out var snapshotItems)
                    && snapshotItems.ValueKind == JsonValueKind.Array
                    && snapshotItems.EnumerateArray().Any(item => BatchText(item, "state") == "UNKNOWN");
                if (progress.Active > 0 || unknown)
                {
                    // The flag is cleared before the recovery view is shown, and the finally block
                    // still resets the loading UI after the return.
                    _dialogOpen = false;
                    await ShowRecipeBatchRecordsRecoverable(style);
                    Status.Text = "这个图组仍有未知结果的请求；先恢复到真实终态，才能创建新的生成。";
                    return;
                }
                // Only batches with no active or unknown items reach this call and are marked
                // covered.
                await Task.Run(() => batchJournal.MarkCovered(recordedId), token);
            }

            var garmentClient = new CloudGarmentClient(Services.HttpClient,
                BaseUrl, Services.Settings.CloudAccountToken ?? "");
            Status.Text = "正在读取商品分组…";
            var groups = await garmentClient.ListAsync("garment-groups", token);
            CheckSession();
            // Thrown errors here and below end in the general catch, which shows the message in
            // Status.
            if (groups.Count == 0) throw new InvalidOperationException("请先在商品库建立分组并添加商品。");
            ComboBox group = new() { Header = "选择商品分组", HorizontalAlignment = HorizontalAlignment.Stretch };
            foreach (var value in groups)
                group.Items.Add(new ComboBoxItem
                {
                    Content = BatchText(value, "name"),
                    Tag = BatchText(value, "group_id"),
                });
            group.SelectedIndex = 0;
            // In filtered mode the report fixes the group: its target group is preselected and
            // locked, and the flow fails if that group has disappeared.
            if (filteredBatch)
            {
                group.SelectedItem = group.Items.OfType<ComboBoxItem>()
                    .FirstOrDefault(item => string.Equals(item.Tag?.ToString(), ExportTargetGroupId(report), StringComparison.Ordinal))
                    ?? throw new InvalidOperationException("报告对应的分组已不存在，请重新分析当前分组。");
                group.IsEnabled = false;
            }
            var person = new BatchPersonSelector("FEMALE");
            ComboBox duplicate = new() { Header = "已有该风格搭配图的商品", HorizontalAlignment = HorizontalAlignment.Stretch };
            duplicate.Items.Add(new ComboBoxItem { Content = "跳过已生成", Tag = "SKIP" });
            duplicate.Items.Add(new ComboBoxItem { Content = "再生成一张，保留原图", Tag = "REGENERATE" });
            duplicate.SelectedIndex = 0;
            StackPanel panel = new() { Spacing = 12 };
            panel.Children.Add(Text(style.Name, 18));
            panel.Children.Add(group);
            panel.Children.Add(person.Panel);
            panel.Children.Add(duplicate);
            panel.Children.Add(Text(filteredBatch
                ? "仅应用报告中符合筛选条件的已完成颜色。每个勾选颜色生成1张，¥0.50/色；下一步查看对应颜色正面图并确认最终费用。"
                : "下一步勾选商品并确认费用。使用整组风格参考和当前搭配品设置，不重新分析风格。", 12));
            var dialog = MatchConfirmation(filteredBatch ? "应用筛选结果" : "批量应用风格",
                Scroll(panel), filteredBatch ? "查看商品和费用" : "选择商品颜色");
            dialog.Resources["SystemAccentColor"] = ((SolidColorBrush)Application.Current.Resources["BrandAccentBrush"]).Color;
            // Only the Secondary button continues. The person selector gets CheckSession so it can
            // check the session while its dialog is open.
            if (await person.ShowAsync(dialog, CheckSession) != ContentDialogResult.Secondary)
            { Status.Text = "已取消批量应用，未提交生成。"; return; }
            CheckSession();
            string groupId = ((ComboBoxItem)group.SelectedItem).Tag.ToString()!;
            string seededGender = person.Gender;
            var seededModel = person.Model;
            string duplicateMode = ((ComboBoxItem)duplicate.SelectedItem).Tag.ToString()!;
            Status.Text = "正在读取商品和费用…";
            JsonElement preview = await client.PreviewBatchWithPersonAsync(
                style.StyleId, groupId,
                duplicateMode, seededGender, seededModel, token);
            CheckSession();
            if (filteredBatch)
            {
                // The filtered cost below is hardcoded at 50 cents per color, so a preview quoting
                // any other unit price aborts.
                if (BatchUnitPrice(preview) != 50) throw new InvalidOperationException("当前报价已变化，请重新查看费用。");
                // Replaces the preview items with the report rows, each flagged as a default
                // color. Example: 3 rows across 2 garments, 2 of them with reason GENERATE, give
                // total 2, generate_count 2 and cost_cent 100. The checked block throws on
                // overflow.
                var rows = StyleMatchPresentation.GenerationItems(preview, report, metric, grade);
                var scoped = JsonNode.Parse(preview.GetRawText())!.AsObject();
                var rowsNode = new JsonArray();
                foreach (var row in rows)
                {
                    var value = JsonNode.Parse(row.GetRawText())!.AsObject();
                    value["is_default_color"] = true; rowsNode.Add(value);
                }
                int generateCount = rows.Count(row => BatchText(row, "reason") == "GENERATE");
                scoped["items"] = rowsNode;
                scoped["total"] = rows.Select(row => BatchText(row, "garment_id")).Distinct().Count();
                scoped["generate_count"] = generateCount;
                scoped["cost_cent"] = checked(generateCount * 50);
                preview = JsonSerializer.SerializeToElement(scoped);
            }
            // BatchSelectionDialog fills this set with the SKUs the user ticks, compared
            // ordinally.
            HashSet<string> selected = new(StringComparer.Ordinal);
            var selection = BatchSelectionDialog(preview, selected, filteredBatch);
            Status.Text = "商品和费用已读取，请在弹窗中勾选颜色并确认。";
            if (await selection.ShowAsync() != ContentDialogResult.Secondary) { Status.Text = "已取消批量应用，未提交生成。"; return; }
            CheckSession();
            // Ordinal sorting gives a stable SKU order no matter which order the user ticks them
            // in.
            string[] skus = selected.OrderBy(x => x, StringComparer.Ordinal).ToArray();
            if (skus.Length == 0) { Status.Text = "未选择商品颜色，未提交生成。"; return; }
            int unitPrice = BatchUnitPrice(preview);
            StartClientBoardBatch(style, preview, skus, seededGender, person.SelectedModel);
            // Estimate example: 4 SKUs at a unit price of 50 show as ¥2.00.
            Status.Text = $"已开始客户端批量生成 {skus.Length} 张（预估 ¥{skus.Length * unitPrice / 100m:0.00}），任务会出现在任务历史。";
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            Services.Logger.Write("批量应用风格失败：" + exception);
            // The message is written only while the page lifetime token is not cancelled.
            if (!token.IsCancellationRequested) Status.Text = exception.Message;
        }
        finally
        {
            // Runs for every exit from the try block and resets the flag and all indicators set at
            // the start.
            _dialogOpen = false;
            LibraryLoading.IsActive = false;
            LibraryLoading.Visibility = Visibility.Collapsed;
            BatchOperationProgress.Visibility = Visibility.Collapsed;
            RefreshBatchProgressAsync();
        }
    }
}
