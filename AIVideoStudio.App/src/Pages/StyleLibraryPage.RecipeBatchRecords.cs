/*
 * Shows a dialog of the batch-generation records for one style and lets the user continue a chosen
 * batch by retrying selected colours. Server batches and the local journal are merged into a
 * picker, and a BatchRecordsSession holds every control and handles refresh, paging and timer
 * polling. Each press of the secondary button hides the dialog, previews the continuation,
 * confirms a colour selection, submits it with a hashed key and shows the dialog again. On close
 * it goes on to the batch actions view or the style detail.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using AIVideoStudio.Core.Services;
using System.Text.Json;
using Microsoft.UI.Xaml.Input;
namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    /// <summary>
    /// Returns at once, with no message, while another dialog is open, the page is busy or no
    /// client is connected; _dialogOpen is set straight away so a second call in that window is
    /// refused.
    /// </summary>
    async Task ShowRecipeBatchRecordsRecoverable(StyleLibraryStyle style)
    {
        if (_dialogOpen || _busy || _client is not { } client) return;
        _dialogOpen = true;
        // The token and journal are read once here, so every later await and the session use the
        // same ones.
        var ct = _lifetime.Token; var journal = BatchJournal;
        try
        {
            // CheckSession is called again after each await, before its result is used.
            CheckSession();
            IReadOnlyList<System.Text.Json.JsonElement> server = await client.BatchesAsync(ct);
            CheckSession();
            // The journal is loaded on the thread pool; the token only stops the load from
            // starting if it is already cancelled.
            var local = await Task.Run(journal.Load, ct);
            CheckSession();
            var batches = GroupStyleBatchProgress.ForStyle(server, style.StyleId).ToList();
            // Only local entries for this style whose batch_id is absent from the server list are
            // added, at the front, so a server record wins over a journal entry for the same
            // batch.
            foreach (var item in local.Where(item => BatchText(item, "style_id") == style.StyleId))
                if (!batches.Any(b => BatchText(b, "batch_id") == BatchText(item, "batch_id")))
                    batches.Insert(0, item);
            // With nothing to show, the flag is cleared before handing over to the batch actions
            // view.
            if (batches.Count == 0) { _dialogOpen = false; await ShowBatchActionsAsync(style, null).ConfigureAwait(true); return; }

            var picker = new ComboBox { Header = "选择批次", HorizontalAlignment = HorizontalAlignment.Stretch };
            foreach (var batch in batches)
                picker.Items.Add(new ComboBoxItem { Content = $"{BatchText(batch, "group_name")} · {BatchNumber(batch, "generate_count")} 张 · {BatchText(batch, "batch_id").Substring(0, 8)}", Tag = BatchText(batch, "batch_id") });
            // The first batch reporting an active count above zero is preselected, else index 0,
            // which exists because the list is non-empty here.
            var active = batches.FindIndex(batch => GroupStyleBatchProgress.From(batch).Active > 0);
            picker.SelectedIndex = active >= 0 ? active : 0;
            Dictionary<string, TextBlock> statValues = new();
            Grid statGrid = new() { ColumnSpacing = 8 };
            // Five equal star columns, one for each metric card added below.
            for (var i = 0; i < 5; i++) statGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The dialog's state lives in its records session (BatchRecordsSession), which refreshes it.
            var records = new BatchRecordsSession { scope = new BatchRecordsScope { style = style, owner = this, client = client, ct = ct, journal = journal }, statValues = statValues, statGrid = statGrid, picker = picker };
            void MetricCard(string key, string label, string hex) => records.AddStat(key, label, hex);
            Task Refresh(bool continueBatch) => records.RefreshAsync(continueBatch);
            MetricCard("succeeded", "完成", "#4CD964");
            MetricCard("failed", "失败", "#FF6B6B");
            MetricCard("running", "处理中", "#FFC857");
            MetricCard("skipped", "跳过", "#A6A6A8");
            MetricCard("planned", "计划", "#A087F0");
            ProgressBar bar = new() { Minimum = 0, Maximum = 1, Height = 6 };
            TextBlock progressText = new() { FontSize = 12, HorizontalAlignment = HorizontalAlignment.Right, Opacity = .78 };
            Grid progressRow = new() { ColumnSpacing = 8 };
            progressRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            progressRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            progressRow.Children.Add(new TextBlock { Text = "生成进度", FontSize = 12, Opacity = .78, VerticalAlignment = VerticalAlignment.Center });
            progressRow.Children.Add(progressText); Grid.SetColumn(progressText, 1);
            TextBlock planText = new() { FontSize = 12, Opacity = .7, TextWrapping = TextWrapping.Wrap };
            TextBlock summary = new() { TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = .78 };
            StackPanel rows = new() { Spacing = 8 };
            Button refresh = new() { Content = "刷新进度／续查原任务" };
            Button history = new() { Content = "查看旧完整方案记录" };
            StackPanel actions = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
            actions.Children.Add(refresh); actions.Children.Add(history);
            StackPanel content = new() { Spacing = 12 };
            content.Children.Add(picker); content.Children.Add(statGrid); content.Children.Add(progressRow); content.Children.Add(bar); content.Children.Add(planText); content.Children.Add(summary); content.Children.Add(actions); content.Children.Add(rows);
            var scroller = Scroll(content);
            // The continue button starts disabled and with a count of zero.
            var dialog = MatchConfirmation($"批量生成记录 · {style.Name}", scroller, "继续生成（0）");
            dialog.PrimaryButtonText = "关闭";
            dialog.IsSecondaryButtonEnabled = false;
            // Widens the dialog by overriding the ContentDialogMaxWidth resource to 760.
            dialog.Resources["ContentDialogMaxWidth"] = 760d;
            // Opened fires on every ShowAsync, so each re-show after a continuation round
            // refreshes again.
            dialog.Opened += async (_, _) => await Refresh(false);
            records.scroller = scroller;
            dialog.Opened += records.OnOpened;
            history.Click += records.OpenHistory;
            var refreshState = new BatchRecordRefreshState();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
            var previousPage = new Button { Content = "上一页" }; var nextPage = new Button { Content = "下一页" };
            var pageLabel = Text("", 14);
            StackPanel pager = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
            pager.Children.Add(previousPage); pager.Children.Add(pageLabel); pager.Children.Add(nextPage);
            content.Children.Add(pager);
            records.progressBar = bar; records.progressText = progressText; records.planText = planText; records.summary = summary; records.rows = rows;
            records.dialog = dialog; records.timer = timer; records.pageLabel = pageLabel; records.previousPage = previousPage; records.nextPage = nextPage; records.refreshState = refreshState;
            // Keep the dialog open while a load, an armed retry or a retry submission is in flight.
            dialog.SecondaryButtonClick += records.OnButtonClick;
            picker.SelectionChanged += records.OnPickerChanged;
            previousPage.Click += records.OnPreviousPage;
            nextPage.Click += records.OnNextPage;
            // 刷新进度／续查原任务 goes on with the original batch; paging and polling only read it.
            refresh.Click += records.OnContinueBatch;
            timer.Tick += records.OnTimerTick;
            await Refresh(false);
            try
            {
                // Each Secondary result runs one continuation round and shows the dialog again;
                // any other result ends the loop.
                while (await dialog.ShowAsync() == ContentDialogResult.Secondary)
                {
                    // Polling stops and the session is marked closed while the dialog is hidden
                    // for the selection step.
                    timer.Stop(); records.closed = true;
                    var source = ((ComboBoxItem)picker.SelectedItem).Tag.ToString();
                    try
                    {
                        var selected = await client.PreviewContinuationAsync(source, ct);
                        CheckSession();
                        var selectedIds = new HashSet<string>(StringComparer.Ordinal);
                        // The selection dialog fills selectedIds with the chosen colours, and its
                        // Secondary result confirms them.
                        if (await BatchSelectionDialog(selected, selectedIds, true, true, BatchNumber(selected, "resume_count"), false).ShowAsync() == ContentDialogResult.Secondary)
                        {
                            CheckSession();
                            // Ordinal sorting makes the key independent of pick order: picking "b"
                            // then "a" gives ["a","b"], the same as picking "a" then "b".
                            var ids = selectedIds.OrderBy(x => x, StringComparer.Ordinal).ToArray();
                            var fingerprint = BatchText(selected, "fingerprint");
                            // The key is the uppercase hex of SHA-256 over the fingerprint
                            // followed by the JSON id array, 64 characters, so resubmitting the
                            // same selection for the same fingerprint yields the same key.
                            var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fingerprint + JsonSerializer.Serialize(ids))));
                            await client.ContinueBatchAsync(source, key, fingerprint, ids, ct);
                            CheckSession();
                            Status.Text = $"已继续原批次，重试 {ids.Length} 个颜色。";
                        }
                    }
                    catch (OperationCanceledException) { throw; } catch (Exception ex) { summary.Text = ex.Message + "；请查询原批次，勿重复提交。"; }
                    // The session reopens and is refreshed before the next ShowAsync.
                    records.closed = false; await Refresh(false);
                }
            }
            finally { records.closed = true; timer.Stop(); }
            _dialogOpen = false;
            // The history button's handler decides whether to go to batch actions; otherwise the
            // style detail is shown.
            if (records.openHistory) await ShowBatchActionsAsync(style, null).ConfigureAwait(true);
            else { CheckSession(); await ShowDetailSafe().ConfigureAwait(true); }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = ex.Message; }
        finally { _dialogOpen = false; RefreshBatchProgressAsync(); }
    }
}
