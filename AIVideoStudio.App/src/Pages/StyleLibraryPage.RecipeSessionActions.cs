/*
 * Handles the user actions in a recipe batch review dialog: reusing the recipe, refreshing,
 * retrying, stopping, approving the held remainder, and loading result and sample images. Every
 * action first checks the shared flags submitting, armed, stopArmed, loading and snapshotVerified,
 * plus IsActive, so only one operation runs at a time. Stop and approve each take two clicks. The
 * first click arms the action, stops the timer and locks the other controls, and the second sends
 * the request and resets the controls in finally. Image loads compare a per-item version number
 * before touching the UI, so results from superseded loads are dropped.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed partial class RecipeBatchSession
    {
        internal void ReuseRecipeClicked(object sender, RoutedEventArgs e)
        {
            // The single | operators evaluate every flag, and any busy or armed state blocks reuse
            // so the recipe cannot leave the dialog mid-operation.
            if (submitting | armed | stopArmed | loading || !IsActive())
            {
                return;
            }

            try
            {
                // A null deserialization result becomes an exception, so it reaches the same catch
                // as malformed JSON and the dialog stays open with the error text.
                var request = JsonSerializer.Deserialize<StylingBatchRequest>(current) ?? throw new InvalidOperationException("批次未返回完整配方。");
                page.SaveRecipeDefaults(request);
                // The flag is set before Hide so the outcome is already recorded when the dialog
                // closes.
                reuse = true;
                dialog.Hide();
            }
            catch (Exception ex)
            {
                message.Text = "配方暂不能复用：" + ex.Message;
            }
        }

        internal async void RefreshClicked(object sender, RoutedEventArgs e)
        {
            await RefreshAsync(true);
        }

        internal async void TimerTick(object sender, object e)
        {
            await RefreshAsync(false);
        }

        internal void RetryClicked(object sender, RoutedEventArgs e)
        {
            // Retry needs a verified snapshot, no operation in progress, and the workbench view of
            // the current batch reporting CanRetry.
            if (!snapshotVerified | loading | submitting | armed | stopArmed || !StylingBatchWorkbench.From(current).CanRetry || !IsActive())
            {
                return;
            }

            retry = true;
            dialog.Hide();
        }

        /// <summary>
        /// While a stop or approve request is in flight, any dialog button press is cancelled so
        /// the request finishes with the dialog still open.
        /// </summary>
        internal void DialogButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            if (submitting)
            {
                args.Cancel = true;
            }
        }

        internal void DialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (submitting)
            {
                args.Cancel = true;
            }
        }

        internal async void StopClicked(object sender, RoutedEventArgs e)
        {
            // Precedence groups this as (any busy flag) || (!stopArmed && !CanStop). Once
            // stopArmed is set, the confirming click proceeds even if CanStop has since become
            // false.
            if (!snapshotVerified | submitting | loading | armed || !stopArmed && !StylingBatchWorkbench.From(current).CanStop)
            {
                return;
            }

            if (!IsActive())
            {
                return;
            }

            // The first click only arms the stop. It hides approve and disables refresh and reuse,
            // so the confirming click acts on the batch state the user just saw.
            if (!stopArmed)
            {
                stopArmed = true;
                timer.Stop();
                approve.IsEnabled = false;
                approve.Visibility = Visibility.Collapsed;
                refresh.IsEnabled = false;
                reuseButton.IsEnabled = false;
                cancel.Visibility = Visibility.Visible;
                cancel.Content = "取消停止";
                stop.Label = "确认停止此批次";
                // Pending counts the items still in READY or HELD state, meaning those not yet
                // submitted, which are the ones a stop affects.
                var pending = StylingBatchReview.Items(current).Count(item => BatchText(item, "state") is "READY" or "HELD");
                message.Text = StylingBatchReview.IsFullWorkflow(current)
                    ? $"未提交的 {pending} 张将停止，已生成图片保留。已提交规划沿原请求结算，停止后不再接图片生成；已提交图片继续原任务查询。"
                    : $"未提交的 {pending} 张将停止。已生成图片保留，已提交任务继续完成。";
                UpdateActions();
                return;
            }

            submitting = true;
            stop.IsEnabled = false;
            cancel.IsEnabled = false;
            try
            {
                // The ct token cancels the request. OperationCanceledException is swallowed
                // without changing the message.
                await client.StopRecipeBatchAsync(batch, ct);
                page.CheckSession();
                message.Text = StylingBatchReview.IsFullWorkflow(current)
                    ? "已停止后续规划和出图。已生成图片保留，已提交规划继续原请求结算且不接生图，已提交图片继续查询。"
                    : "已停止未提交的图片。已生成图片保留，已提交任务继续完成。";
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // On failure the stop may or may not have taken effect on the server, so the
                // message asks the user to re-query the batch.
                message.Text = ex.Message + "；请续查原批次确认停止结果。";
            }
            finally
            {
                // Whether the call succeeds, fails or is cancelled, the armed state and button
                // labels are restored here before the refresh below.
                submitting = false;
                stopArmed = false;
                approve.Visibility = Visibility.Visible;
                cancel.IsEnabled = true;
                cancel.Visibility = Visibility.Collapsed;
                cancel.Content = "取消放行";
                stop.Label = "停止此批次";
                refresh.IsEnabled = true;
            }

            await RefreshAsync(false);
        }

        internal async void ApproveClicked(object sender, RoutedEventArgs e)
        {
            // Approval requires CanApprove over current and the set of displayed sample ids.
            // Samples are only added to that set when they load successfully.
            if ((!snapshotVerified || !StylingBatchReview.CanApprove(current, displayed)) | submitting | loading | stopArmed)
            {
                return;
            }

            if (!IsActive())
            {
                return;
            }

            if (!armed)
            {
                armed = true;
                timer.Stop();
                refresh.IsEnabled = false;
                cancel.Visibility = Visibility.Visible;
                reuseButton.IsEnabled = false;
                stop.IsEnabled = false;
                // The cost is cast to decimal before dividing, so cents keep their fraction. For
                // example, 1250 cents shows as ¥12.50.
                view.SetApprovalText($"确认放行余下 {BatchNumber(current, "held")} 张 · ¥{(decimal)BatchNumber(current, "remaining_cost_cent") / 100m:0.00}");
                message.Text = StylingBatchReview.IsFullWorkflow(current)
                    ? "你已看到全部指定样图。确认后只提交待放行余量的规划与图片，样图不重复收费。"
                    : "你已看到全部指定样图。确认后只提交待放行余量，样图不重复收费。";
                UpdateActions();
                return;
            }

            submitting = true;
            approve.IsEnabled = false;
            cancel.IsEnabled = false;
            try
            {
                // The sample_fingerprint from the current snapshot is sent with the approval,
                // tying it to the samples that were shown.
                await client.ApproveRecipeBatchAsync(batch, BatchText(current, "sample_fingerprint"), ct);
                page.CheckSession();
                message.Text = "已批准余量，请继续查看原批次进度。";
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                message.Text = ex.Message + "；请续查原批次确认放行结果。";
            }
            finally
            {
                submitting = false;
                // Clearing armed here means a failed or cancelled approval needs two fresh clicks
                // to retry.
                armed = false;
                cancel.IsEnabled = true;
                cancel.Visibility = Visibility.Collapsed;
                refresh.IsEnabled = true;
            }

            await RefreshAsync(false);
        }

        private async Task LoadResultImageAsync(JsonElement item, int version, Image image, TextBlock placeholder)
        {
            // Entered records whether WaitAsync succeeded. If the wait is cancelled, Release is
            // skipped so the semaphore count stays balanced.
            var entered = false;
            var id = GroupStyleSelection.Id(item);
            try
            {
                // resultGate limits how many result images load at once.
                await resultGate.WaitAsync(imageToken);
                entered = true;
                // The version is checked before and after the slow path and decode work. A newer
                // load for the same id makes this one return without touching the UI.
                if (closed || !resultVersions.TryGetValue(id, out var latest) || version != latest)
                {
                    return;
                }

                var path = await wte(item);
                page.CheckSession();
                // Results are decoded at 180, a smaller size than the 640 used for samples.
                var bitmap = await LocalBitmap.LoadAsync(path, 180, imageToken);
                page.CheckSession();
                if (closed || !resultVersions.TryGetValue(id, out latest) || version != latest)
                {
                    return;
                }

                image.Source = bitmap;
                placeholder.Visibility = Visibility.Collapsed;
                image.DoubleTapped += (_, _) => ShowPreview(path);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // The failure text is shown only if this load is still the latest for the id and
                // the dialog is open.
                if (!closed && resultVersions.TryGetValue(id, out var latest) && version == latest)
                {
                    placeholder.Text = "成图暂未加载";
                }
            }
            finally
            {
                if (entered)
                {
                    resultGate.Release();
                }
            }
        }

        private async Task LoadSampleImageAsync(JsonElement item, int version, Image image, TextBlock note, Button enlarge)
        {
            var id = GroupStyleSelection.Id(item);
            try
            {
                var path = await wte(item);
                page.CheckSession();
                var bitmap = await LocalBitmap.LoadAsync(path, 640, imageToken);
                page.CheckSession();
                if (closed || !sampleVersions.TryGetValue(id, out var latest) || latest != version)
                {
                    return;
                }

                image.Source = bitmap;
                // Adding the id to displayed is what lets CanApprove pass once every required
                // sample has actually rendered.
                displayed.Add(id);
                failedSamples.Remove(id);
                // imageFailed is recomputed from the remaining failures, so one success does not
                // hide another sample's failure.
                imageFailed = failedSamples.Count > 0;
                note.Visibility = Visibility.Collapsed;
                enlarge.IsEnabled = true;
                UpdateActions();
                // Passing true registers the handler for double taps the Button has already
                // handled, so the preview still opens.
                enlarge.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler((_, _) => ShowPreview(path)), true);
                image.DoubleTapped += (_, _) => ShowPreview(path);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (!closed && sampleVersions.TryGetValue(id, out var latest) && latest == version)
                {
                    // A failure is recorded only for the latest version, and UpdateActions then
                    // refreshes the buttons from the new state.
                    failedSamples.Add(id);
                    imageFailed = true;
                    note.Text = "样图读取失败：" + ex.Message + "。请刷新重试。";
                    UpdateActions();
                }
            }
        }
    }
}
