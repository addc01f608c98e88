/*
 * Refreshes the group-style batch dialog from the server dashboard of the batch chosen in the
 * picker, rebuilding the counters, progress bar, plan line, notice and one card per item on each
 * call. Reads and retries go through remote.identity.DispatchAsync, with remote.CheckIdentity
 * before and after, and a result is dropped if the dialog closed or the selection changed
 * meanwhile. A failed item can be retried with two clicks; the paid retry is written to
 * remote.journal before it is sent. A retry whose billing outcome is ambiguous is marked unknown
 * and reconciled by reading the batch again.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private sealed partial class GroupStyleBatchDialog
    {
        /// <summary>
        /// With resume true the server is asked to resume the batch, unless the batch is still held
        /// locally as unresolved; then it is only read.
        /// </summary>
        private async Task RefreshGroupStyleBatchAsync(bool resume)
        {
            // Skips while a refresh is in flight, after close, or while a retry waits for its
            // second click, so a redraw cannot discard an armed confirmation.
            if (refreshing || closed || retryConfirmation) return; refreshing = true;
            // Kept disabled until the fetched progress below sets it, so the secondary action is
            // not pressed on stale state.
            if (progressDialog is not null) progressDialog.IsSecondaryButtonEnabled = false;
            try
            {
                string? batchId = (picker.SelectedItem as Microsoft.UI.Xaml.Controls.ComboBoxItem)?.Tag?.ToString();
                if (batchId is null) return; remote.CheckIdentity();
                // A batch in unresolved had a retry with an unknown billing result; it is read,
                // not resumed, until this read settles it.
                bool localUnknown = unresolved.Any(b => Text(b, "batch_id") == batchId);
                var dashboard = await remote.identity.DispatchAsync(remote.page._scope, ct => resume && !localUnknown ? remote.client.ResumeGroupStyleBatchAsync(batchId, ct) : remote.client.GetGroupStyleBatchAsync(batchId, ct));
                remote.CheckIdentity();
                // The successful read settles the entry: it is acknowledged and dropped locally,
                // so later refreshes may resume again.
                if (localUnknown) { remote.journal.Acknowledge(batchId); unresolved.RemoveAll(b => Text(b, "batch_id") == batchId); }
                // The await can outlast the dialog or a picker change; a stale dashboard is
                // discarded rather than drawn for another batch.
                if (closed || ((picker.SelectedItem as Microsoft.UI.Xaml.Controls.ComboBoxItem)?.Tag?.ToString() != batchId)) return;
                int succeeded = GroupCount(dashboard, "succeeded"), failed = GroupCount(dashboard, "failed"), skipped = GroupCount(dashboard, "skipped"), planned = GroupCount(dashboard, "generate_count"), cost = GroupCount(dashboard, "cost_cent");
                int running = dashboard.TryGetProperty("running", out _) ? GroupCount(dashboard, "running") : GroupCount(dashboard, "processing");
                statValues["succeeded"].Text = succeeded.ToString();
                statValues["failed"].Text = failed.ToString();
                // The running tile includes queued items: running 2 and queued 3 shows 5.
                statValues["running"].Text = (running + GroupCount(dashboard, "queued")).ToString();
                statValues["skipped"].Text = skipped.ToString();
                statValues["planned"].Text = planned.ToString();
                var progress = GroupStyleBatchProgress.From(dashboard);
                int processed = succeeded + failed + skipped;
                // A maximum of at least 1 keeps the bar valid when the plan is 0, and the value is
                // capped at the maximum.
                progressBar.Maximum = Math.Max(1, planned); progressBar.Value = Math.Min(progressBar.Maximum, processed);
                // With 10 planned and 4 processed this shows "4 / 10 · 40%"; an overshoot is
                // clamped to planned and 100%, and a plan of 0 avoids the division.
                progressText.Text = planned <= 0 ? $"{processed} / 0" : $"{Math.Min(processed, planned)} / {planned} · {Math.Min(100, processed * 100 / planned)}%";
                planText.Text = $"计划 {planned} 张 · {cost} 分 · 重试失败项按每张50分另行确认 · {BatchPersonSelector.Summary(dashboard)}";
                summary.Text = progress.Notice; summary.Visibility = string.IsNullOrWhiteSpace(progress.Notice) ? Visibility.Collapsed : Visibility.Visible;
                if (progressDialog is not null) { progressDialog.SecondaryButtonText = progress.ButtonText; progressDialog.IsSecondaryButtonEnabled = progress.CanContinue; }
                // Cards are rebuilt from scratch, so every refresh makes new buttons whose
                // handlers capture the current item.
                rows.Children.Clear();
                foreach (var item in dashboard.GetProperty("items").EnumerateArray())
                {
                    string state = Text(item, "state");
                    // Any state not listed is shown as processing; skipped items show the text
                    // GroupSkipReason gives for their reason.
                    string label = state switch { "SUCCEEDED" => "完成", "FAILED" => "失败", "SKIPPED" => GroupSkipReason(Text(item, "reason")), "UNKNOWN" => "待确认", "READY" => "排队", _ => "处理中" };
                    Windows.UI.Color color = state switch { "SUCCEEDED" => HexColor("#4CD964"), "FAILED" => HexColor("#FF6B6B"), "SKIPPED" => HexColor("#A6A6A8"), "UNKNOWN" => HexColor("#FFC857"), "READY" => HexColor("#FFC857"), _ => HexColor("#A087F0") };
                    string garment = GroupStyleSelection.Color(item);
                    var head = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
                    head.Children.Add(new Microsoft.UI.Xaml.Controls.Border { Width = 10, Height = 10, CornerRadius = new CornerRadius(5), Background = new SolidColorBrush(GroupColor(garment)), VerticalAlignment = VerticalAlignment.Center });
                    head.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = Text(item, "name"), FontSize = 14, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, MaxLines = 2, VerticalAlignment = VerticalAlignment.Center });
                    head.Children.Add(GroupStatusPill(label, color));
                    var meta = new StackPanel { Spacing = 2 };
                    meta.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = garment, FontSize = 12, Opacity = 0.7 });
                    if (Text(item, "error").Length > 0) meta.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = Text(item, "error"), TextWrapping = TextWrapping.Wrap, FontSize = 11, Opacity = 0.7 });
                    var text = new StackPanel { Spacing = 4 }; text.Children.Add(head); text.Children.Add(meta);
                    var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
                    var target = Text(item, "garment_id");
                    var open = new Microsoft.UI.Xaml.Controls.Button { Content = "查看搭配", IsEnabled = target.Length > 0, Style = (Style)remote.page.Resources["GarmentSecondaryButton"], FontSize = 12, Padding = new Thickness(8, 4, 8, 4), MinHeight = 30 };
                    // The identity check runs first, so a changed identity stops the navigation
                    // with a warning instead of closing the dialog.
                    open.Click += (_, _) => { try { remote.CheckIdentity(); openProduct = target; closed = true; progressDialog?.Hide(); } catch (Exception ex) { remote.page.Message(ex.Message, InfoBarSeverity.Warning); } }; actions.Children.Add(open);
                    if (state == "FAILED")
                    {
                        var garmentForRetry = GroupStyleSelection.Id(item);
                        var retryButton = new Microsoft.UI.Xaml.Controls.Button { Content = "重试 · 50分", Style = (Style)remote.page.Resources["GarmentSecondaryButton"], FontSize = 12, Padding = new Thickness(8,4,8,4), MinHeight=30 };
                        var cancelRetry = new Microsoft.UI.Xaml.Controls.Button { Content="取消", Visibility=Visibility.Collapsed, Style=(Style)remote.page.Resources["GarmentSecondaryButton"], FontSize=12, Padding=new Thickness(8,4,8,4), MinHeight=30 };
                        cancelRetry.Click += (_, _) => { retryConfirmation = false; picker.IsEnabled = true; retryButton.Tag = null; retryButton.Content = "重试 · 50分"; cancelRetry.Visibility = Visibility.Collapsed; };
                        retryButton.Click += async (_, _) =>
                        {
                            // The first click only arms the confirmation and locks the picker; the
                            // guard at the top skips refreshes until confirm or cancel.
                            if (!retryConfirmation) { retryConfirmation = true; picker.IsEnabled = false; retryButton.Tag = "confirm"; retryButton.Content = "确认重试50分"; cancelRetry.Visibility = Visibility.Visible; return; }
                            retryConfirmation=false; picker.IsEnabled=true; retryButton.Content="确认中…"; retryButton.IsEnabled=false; cancelRetry.IsEnabled=false;
                            // The journal entry is written before the request so an interrupted
                            // call stays on record, and it is acknowledged once a response
                            // arrives. A new batch_id in the response replaces the captured id and
                            // the picker item's Tag, so the refresh reads that batch. On an
                            // ambiguous billing error the batch is marked unknown and unresolved
                            // is reloaded; the refresh with resume true then finds it unresolved
                            // and reads it instead of resuming.
                            try { remote.CheckIdentity(); remote.journal.Record(new UnresolvedBatch{BatchId=batchId!,Operation=BatchOperation.GroupStyleRetry,Path="/api/v3/group-style-batches/{id}/retry",MutationKey=BatchJournal.MutationKeyFor(BatchOperation.GroupStyleRetry,batchId),ExpectedPrice=50,RequestSha256=BatchJournal.RequestShaOf(JsonSerializer.Serialize(new { batch_id = batchId, garment = garmentForRetry })),Scope=remote.page._scope,RecordedAt=DateTimeOffset.UtcNow}); var response = await remote.identity.DispatchAsync(remote.page._scope, ct => remote.client.RetryGroupStyleItemAsync(batchId, garmentForRetry, ct)); remote.CheckIdentity(); remote.journal.Acknowledge(batchId); var retried = Text(response, "batch_id"); if (!string.IsNullOrWhiteSpace(retried)) { batchId = retried; if (picker.SelectedItem is Microsoft.UI.Xaml.Controls.ComboBoxItem selected) selected.Tag = retried; picker.IsEnabled = false; } else { picker.IsEnabled=true; } await RefreshGroupStyleBatchAsync(false); }
                            catch (Exception ex) { if (IsAmbiguousBillingResult(ex)) { remote.journal.MarkUnknown(batchId!); unresolved = remote.journal.Unresolved.Select(b => BatchReconciliationClassifier.ForwardCompatibleJson(b.OriginalJson)).ToList(); retryConfirmation=false; picker.IsEnabled=false; remote.journal.Acknowledge(batchId!); await RefreshGroupStyleBatchAsync(true); remote.page.Message("服饰重试写入确认中：已暂停继续生成和取消，正在同批对账。", InfoBarSeverity.Warning); } else remote.page.Message(ex.Message, InfoBarSeverity.Error); }
                            finally { retryButton.IsEnabled=true; cancelRetry.IsEnabled=true; if(!retryConfirmation){retryButton.Content="重试 · 50分"; cancelRetry.Visibility=Visibility.Collapsed;} }
                        };
                        // The finally block above re-enables both buttons but keeps the confirm
                        // label while a confirmation is still armed.
                        actions.Children.Add(retryButton); actions.Children.Add(cancelRetry);
                    }
                    var row = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 10 };
                    row.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)});
                    row.ColumnDefinitions.Add(new ColumnDefinition{ Width = GridLength.Auto});
                    row.Children.Add(text); row.Children.Add(actions); Microsoft.UI.Xaml.Controls.Grid.SetColumn(actions,1);
                    // Failed and succeeded cards get tinted borders; other states use the shared
                    // StrokeGlassBrush.
                    var card = new Microsoft.UI.Xaml.Controls.Border { Child = row, Padding=new Thickness(10), CornerRadius=new CornerRadius(10), BorderThickness=new Thickness(1), Background=(Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["SurfaceGlassBrush"], BorderBrush=state=="FAILED"?new SolidColorBrush(Windows.UI.Color.FromArgb(95,255,107,107)):state=="SUCCEEDED"?new SolidColorBrush(Windows.UI.Color.FromArgb(55,76,217,100)):(Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["StrokeGlassBrush"] };
                    rows.Children.Add(card);
                }
            }
            catch (Exception ex)
            {
                // The error goes to the summary line unless the dialog is closed; the finally
                // clears refreshing so a later call can run after a failure.
                if (!closed) { summary.Text = ex.Message + "；保留原批次，可续查。"; summary.Visibility = Visibility.Visible; }
            }
            finally { refreshing = false; }
        }
    }
}
