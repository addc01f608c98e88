/*
 * Refreshes a batch-records dialog from the cloud batch endpoints and loads garment cover
 * thumbnails for the style library page. RefreshAsync fetches the selected batch, acknowledges it
 * in the journal and may resume it. It then fills the counters, progress bar, pager and up to 50
 * record cards, and each failed card carries a two-click retry that calls RefreshAsync again. The
 * closed, loading, retryArmed and retrySubmitting flags are shared by the refresh and the retry
 * handlers, and a refresh is refused while another refresh or a retry is under way. LoadCoverAsync
 * runs off the UI thread under a shared semaphore and sends every UI change through the
 * dispatcher, dropping it once the session or control is gone.
 */
using System.Text.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed partial class BatchRecordsSession
    {
        /// <summary>
        /// When continueBatch is true, ResumeBatchAsync is called after the acknowledgement, and
        /// its response replaces the plain batch body for everything shown.
        /// </summary>
        internal async Task RefreshAsync(bool continueBatch)
        {
            // Refreshing is refused while a retry is armed or submitting, so the rows holding that
            // retry's buttons are not rebuilt underneath it; past this line, finally resets
            // loading on every path.
            if (closed || loading || retryArmed || retrySubmitting) return;
            loading = true;
            // The continue button stays disabled until a body has been read; only
            // progress.CanContinue turns it back on below.
            dialog.IsSecondaryButtonEnabled = false;
            // The batch id is captured once, so the check after the awaits can tell whether the
            // user switched batches meanwhile.
            var batch = ((ComboBoxItem)picker.SelectedItem).Tag.ToString()!;
            try
            {
                // CheckSession is repeated after each network await, so its check also covers the
                // state after every call returns.
                context.owner.CheckSession();
                var body = await context.client.BatchAsync(batch, context.ct); context.owner.CheckSession();
                // The journal acknowledgement runs on the thread pool, off the UI thread, and it
                // always comes before any resume call.
                await Task.Run(() => context.journal.Acknowledge(batch), context.ct);
                if (continueBatch) { body = await context.client.ResumeBatchAsync(batch, context.ct); context.owner.CheckSession(); }
                // A late response for a batch that is no longer selected is dropped without
                // touching the dialog.
                if (closed || ((ComboBoxItem)picker.SelectedItem).Tag.ToString() != batch) return;
                // Active counts queued plus running, and it falls back to processing when the body
                // has no running field.
                int succeeded = BatchNumber(body, "succeeded"), failed = BatchNumber(body, "failed"), skipped = BatchNumber(body, "skipped"), planned = BatchNumber(body, "generate_count"), cost = BatchNumber(body, "cost_cent"), active = BatchNumber(body, "queued") + (body.TryGetProperty("running", out _) ? BatchNumber(body, "running") : BatchNumber(body, "processing"));
                // Only succeeded plus failed count as done; skipped does not. Example: planned
                // 120, succeeded 30 and failed 6 give "36 / 120 · 30%", with integer division
                // truncating. With planned 0 the bar maximum is 1 and the text shows only
                // "terminal / 0".
                statValues["succeeded"].Text = succeeded.ToString(); statValues["failed"].Text = failed.ToString(); statValues["running"].Text = active.ToString(); statValues["skipped"].Text = skipped.ToString(); statValues["planned"].Text = planned.ToString(); var progress = GroupStyleBatchProgress.From(body); int terminal = succeeded + failed; progressBar.Maximum = Math.Max(1, planned); progressBar.Value = Math.Min(progressBar.Maximum, terminal); progressText.Text = planned > 0 ? $"{Math.Min(terminal, planned)} / {planned} · {Math.Min(100, terminal * 100 / planned)}%" : $"{terminal} / 0"; planText.Text = $"计划 {planned} 张 · {cost} 分 · {BatchPersonSelector.Summary(body)}";
                // The timer runs only while progress.Active is above zero and is stopped
                // otherwise.
                summary.Text = progress.Notice; summary.Visibility = string.IsNullOrWhiteSpace(progress.Notice) ? Visibility.Collapsed : Visibility.Visible; dialog.SecondaryButtonText = progress.ButtonText; dialog.IsSecondaryButtonEnabled = progress.CanContinue; if (progress.Active > 0) timer.Start(); else timer.Stop();
                // Each page holds 50 items, so 101 items give (101 + 49) / 50 = 3 pages, and an
                // empty list still gives one page. The page is clamped so that a shrinking list
                // cannot leave it past the end.
                var elements = body.GetProperty("items").EnumerateArray().ToArray(); int pages = Math.Max(1, (elements.Length + 49) / 50); page = Math.Clamp(page, 0, pages - 1); pageLabel.Text = $"{page + 1} / {pages} 页"; previousPage.IsEnabled = page > 0; nextPage.IsEnabled = page + 1 < pages;
                // When Update returns false, the existing cards are kept and only the counters and
                // pager above change.
                if (!refreshState.Update(body, page)) return;
                rows.Children.Clear();
                foreach (var item in elements.Skip(page * 50).Take(50))
                {
                    var state = BatchText(item, "state");
                    // Any state not listed falls into the processing label and the purple colour;
                    // skipped items show their reason text instead of a fixed label.
                    string label = state switch { "SUCCEEDED" => "完成", "FAILED" => "失败", "SKIPPED" => BatchReason(BatchText(item, "reason")), "UNKNOWN" => "待确认", "READY" => "排队", _ => "处理中" };
                    var stateColor = state switch { "SUCCEEDED" => BatchHex("#4CD964"), "FAILED" => BatchHex("#FF6B6B"), "SKIPPED" => BatchHex("#A6A6A8"), "UNKNOWN" => BatchHex("#FFC857"), "READY" => BatchHex("#FFC857"), _ => BatchHex("#A087F0") };
                    string color = GroupStyleSelection.Color(item);
                    var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
                    titleRow.Children.Add(new Border { Width = 10, Height = 10, CornerRadius = new(5), Background = new SolidColorBrush(BatchColor(color)), VerticalAlignment = VerticalAlignment.Center });
                    titleRow.Children.Add(new TextBlock { Text = BatchText(item, "name"), FontSize = 14, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, MaxLines = 2, VerticalAlignment = VerticalAlignment.Center });
                    titleRow.Children.Add(BatchStatusPill(label, stateColor));
                    // Under the title sits the colour text, followed by the item's error when it
                    // has one.
                    var detail = new StackPanel { Spacing = 2 }; detail.Children.Add(Text(color, 12)); var error = BatchText(item, "error"); if (!string.IsNullOrEmpty(error)) detail.Children.Add(Text(error, 11));
                    var content = new StackPanel { Spacing = 4 }; content.Children.Add(titleRow); content.Children.Add(detail);
                    var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
                    if (state == "FAILED")
                    {
                        string id = GroupStyleSelection.Id(item);
                        var retry = new Button { Content = "重试 · ¥0.50", FontSize = 12, Padding = new(8, 4, 8, 4), MinHeight = 30 };
                        var cancel = new Button { Content = "取消", Visibility = Visibility.Collapsed, FontSize = 12, Padding = new(8, 4, 8, 4), MinHeight = 30 };
                        // Cancel disarms the pending confirmation and unlocks the picker, which
                        // lets refreshes run again.
                        cancel.Click += (_, _) => { retryArmed = false; picker.IsEnabled = true; retry.Tag = null; retry.Content = "重试 · ¥0.50"; cancel.Visibility = Visibility.Collapsed; };
                        retry.Click += async (_, _) =>
                        {
                            if (retrySubmitting || closed || context.ct.IsCancellationRequested) return;
                            // The first click only arms the retry: it locks the picker, blocks
                            // refreshes through retryArmed and relabels the button. The Tag flag
                            // makes the second click submit.
                            if (retry.Tag is not true) { retryArmed = true; picker.IsEnabled = false; retry.Tag = true; retry.Content = "确认重试 · ¥0.50"; cancel.Visibility = Visibility.Visible; return; }
                            // The flags flip before the await, so a refresh or another click
                            // during the call is refused.
                            retryArmed = false; retrySubmitting = true; picker.IsEnabled = false; cancel.Visibility = Visibility.Collapsed; retry.IsEnabled = false;
                            try { context.owner.CheckSession(); await context.client.RetryBatchItemAsync(batch, id, context.ct); context.owner.CheckSession(); }
                            catch (OperationCanceledException) { }
                            catch (Exception retryError) { if (!closed && !context.ct.IsCancellationRequested) summary.Text = retryError.Message + "；请查询原批次。"; }
                            finally { retrySubmitting = false; if (!closed) picker.IsEnabled = true; }
                            // The refresh runs after finally has cleared retrySubmitting, because
                            // RefreshAsync returns at once while that flag is set.
                            await RefreshAsync(false);
                        };
                        actions.Children.Add(retry);
                        actions.Children.Add(cancel);
                    }
                    var grid = new Grid { ColumnSpacing = 10 }; grid.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) }); grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto }); grid.Children.Add(content); grid.Children.Add(actions); Grid.SetColumn(actions, 1);
                    // The border is translucent red for failed items, translucent green for
                    // succeeded items and the theme stroke brush otherwise.
                    var card = new Border { Child = grid, Padding = new(10), CornerRadius = new(10), BorderThickness = new(1), Background = (Brush)Application.Current.Resources["SurfaceGlassBrush"], BorderBrush = state == "FAILED" ? new SolidColorBrush(Windows.UI.Color.FromArgb(95, 255, 107, 107)) : state == "SUCCEEDED" ? new SolidColorBrush(Windows.UI.Color.FromArgb(55, 76, 217, 100)) : (Brush)Application.Current.Resources["StrokeGlassBrush"] };
                    rows.Children.Add(card);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception error) { if (!closed) summary.Text = error.Message + "；保留原批次，不重复提交。"; }
            finally { loading = false; }
        }
    }

    /// <summary>
    /// Fills one garment card's asset counts and cover image.
    /// </summary>
    private async Task LoadCoverAsync(DispatcherQueue dispatcher, CancellationToken ct, Image cover, TextBlock counts, TextBlock placeholder, string scope, string garment, SemaphoreSlim gate, CloudGarmentClient client, JsonElement product)
    {
        // Entered records whether a gate slot was taken, so finally releases only a slot that this
        // call acquired.
        bool entered = false;
        try
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            entered = true;
            var records = await client.ListAsync("garments/" + Uri.EscapeDataString(garment) + "/records?include_deleted=true", ct).ConfigureAwait(false);
            // Only ASSET records that are not deleted are kept; deleted counts as set when its
            // text is True, true or 1.
            var assets = records.Where(r => BatchText(r, "kind") == "ASSET" && !(r.TryGetProperty("deleted", out var value) && value.ToString() is "True" or "true" or "1")).ToArray();
            int Count(string type) => assets.Count(r => BatchText(r.GetProperty("payload"), "asset_type") == type);
            var summary = $"搭配 {Count("LOOK_BOARD")}  ·  模特图 {Count("MODEL_PHOTO")}  ·  视频 {Count("VIDEO")}";
            // After ConfigureAwait(false) this code is off the UI thread, so every control update
            // goes through Post.
            Post(() => counts.Text = summary);
            var selected = GroupStyleSelection.SelectCover(product, assets);
            // When no cover is selected, the placeholder asks for a product image and nothing is
            // downloaded.
            if (selected.ValueKind != JsonValueKind.Object)
            {
                Post(() => placeholder.Text = "待添加商品图片");
                return;
            }
            var id = BatchText(selected, "record_id");
            // The thumbnail is cached under garment-cache/<scope>/thumbnails, keyed by garment,
            // record id and payload sha256; the cache downloads through the given delegate when it
            // needs to.
            var path = await GarmentThumbnailCache.GetAsync(
                Path.Combine(AppPaths.RootDirectory, "garment-cache", scope, "thumbnails"),
                garment,
                id,
                BatchText(selected.GetProperty("payload"), "sha256"),
                token => client.DownloadThumbnailAsync(garment, id, token),
                ct).ConfigureAwait(false);
            // Rendered completes when the image opens, fails, is skipped or throws.
            // RunContinuationsAsynchronously stops the awaiting code from resuming inline on the
            // UI thread inside those handlers.
            var rendered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!dispatcher.TryEnqueue(async () =>
            {
                // Even when skipped, rendered is completed so that the wait below cannot hang.
                if (ct.IsCancellationRequested || !cover.IsLoaded || scope != _session) { rendered.TrySetResult(); return; }
                try
                {
                    CheckSession();
                    // The stream is disposed when this lambda finishes, after SetSourceAsync has
                    // read it.
                    using var opened = File.OpenRead(path);
                    // Decoding at a width of 400 pixels bounds the memory each card's bitmap uses.
                    var bitmap = new BitmapImage { DecodePixelWidth = 400 };
                    bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bitmap.ImageOpened += (_, _) => { placeholder.Visibility = Visibility.Collapsed; rendered.TrySetResult(); };
                    bitmap.ImageFailed += (_, _) =>
                    {
                        // The cover is cleared only if this bitmap is still its source, so a newer
                        // image is not wiped.
                        if (cover.Source == bitmap) { cover.Source = null; placeholder.Text = "图片暂未加载"; }
                        rendered.TrySetResult();
                    };
                    cover.Source = bitmap;
                    await bitmap.SetSourceAsync(opened.AsRandomAccessStream());
                }
                catch (Exception) { rendered.TrySetResult(); }
            }))
            {
                // If the dispatcher refuses the work, completing here keeps the wait from blocking
                // forever.
                rendered.TrySetResult();
            }
            // Waiting for rendering holds the gate slot until the image is shown, so the semaphore
            // also limits concurrent decodes, not just downloads.
            await rendered.Task.WaitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            Post(() => { placeholder.Text = "图片暂未加载"; counts.Text = "资料加载失败，请重新打开后重试"; });
        }
        finally { if (entered) gate.Release(); }

        // Post runs an action on the UI thread only while the token is not cancelled, the cover is
        // loaded and scope still equals _session. An InvalidOperationException from CheckSession
        // or from the action is swallowed.
        void Post(Action action) => dispatcher.TryEnqueue(() =>
        {
            if (ct.IsCancellationRequested || !cover.IsLoaded || scope != _session) return;
            try { CheckSession(); action(); } catch (InvalidOperationException) { }
        });
    }
}
