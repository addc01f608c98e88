/*
 * Shows a confirmation dialog for the selected style, either for a paid style analysis or for an
 * accessory extraction, and then hands the confirmed request to `ExtractionSubmitState`. It
 * fetches the style again and reads any pending submission from the matching journal, so an
 * earlier request is confirmed again rather than created anew. From that it works out the depth
 * version, price, description text and photo checkboxes. The primary button writes a new journal
 * entry, prepares and runs the payment, records the user action and then calls `OnSubmitClick`.
 * After each await the code checks the cancellation token and calls `CheckSession`, so a closed
 * page or a changed session stops the flow.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// `analysis` chooses between style analysis and accessory extraction. The method returns at
    /// once if a dialog is already open, no style is selected or no client is set.
    /// </summary>
    private async Task ExtractAsync(StyleLibraryStyle? initialStyle, bool analysis)
    {
        // `_dialogOpen` blocks a second dialog from opening; the outer `finally` always clears it
        // again.
        if (_dialogOpen || _selected is null || _client is null) return;
        _dialogOpen = true;
        // The token and client are copied to locals so the lambdas below keep working after
        // `_client` is set to null in the recovery failure path.
        var ct = _lifetime.Token;
        var client = _client;
        try
        {
            CheckSession();
            var style = await client.GetAsync(_selected.StyleId, ct);
            ct.ThrowIfCancellationRequested(); CheckSession();
            // Refreshes the page with the freshly fetched style before the dialog is built from
            // it.
            UpdateStyle(style);
            // The legacy journal is read only for accessory extraction. If it holds an entry, that
            // entry takes priority, and the dialog switches to the legacy per-photo flow.
            var legacy = analysis ? null : await Journal.ReadAsync(style.StyleId, ct);
            var legacyPending = legacy is not null;
            // For example, analysis uses `AnalysisJournal`; accessory mode with a legacy entry
            // uses `Journal`; accessory mode without one uses `AccessoryJournal`.
            var journal = analysis ? AnalysisJournal : legacyPending ? Journal : AccessoryJournal;
            var pending = legacy ?? await journal.ReadAsync(style.StyleId, ct);
            // The accessory support check runs only for a new-style accessory request. Legacy and
            // analysis confirmations skip it.
            if (!analysis && !legacyPending)
            {
                await client.EnsureAccessoryExtractionSupportAsync(ct);
                ct.ThrowIfCancellationRequested(); CheckSession();
            }
            // A legacy request allows at most 8 photos; every other mode is limited by `PageSize`.
            var maxPhotos = legacyPending ? 8 : PageSize;
            // Analysis keeps the pending entry's depth version and uses `newAnalysisDepth` only
            // for a fresh request. Accessory extraction always records 3.
            var depthVersion = analysis ? pending?.DepthVersion ?? newAnalysisDepth : 3;
            var needsRefresh = StyleLightweightPresentation.Current(style) is not null || StyleLightweightPresentation.Applies(style) || style.AnalysisNeedsRefresh || style.Photos.Any(p => !string.IsNullOrWhiteSpace(p.Summary));
            // A forced refresh applies only to a new V5 analysis of a style that already has some
            // analysis output. In that case the price below is fixed at 50 cents.
            var forceRefresh = analysis && depthVersion == 5 && pending is null && needsRefresh;
            // Prices are in cents. Accessory mode is 0 here. A pending V4 or V5 entry must carry
            // its confirmed price, or the method throws. Older pending entries use the style's
            // pending or current analysis price. A new V5 request costs 50 when forced and the
            // lightweight quote otherwise; any other new depth uses the V4 quote.
            var analysisPrice = !analysis
                ? 0
                : pending is not null
                    ? pending.DepthVersion is 4 or 5
                        ? pending.ExpectedPriceCent ?? throw new InvalidOperationException("原分析请求缺少已确认费用，请保留记录核对。")
                        : style.PendingAnalysisPriceCent ?? style.AnalysisPriceCent
                    : depthVersion == 5 ? forceRefresh ? 50 : StyleLightweightQuote.ConfirmedPrice(style)
                    : StyleAnalysisV4Quote.ConfirmedPrice(style);
            StyleAnalysisV4Capabilities? analysisCapabilities = null;
            if (analysis && depthVersion == 5 && pending is null)
            {
                // Only the call's success matters here; its result is dropped. A failure goes to
                // the outer catch and is shown in `Status`.
                _ = await client.GetLightweightAnalysisSupportAsync(analysisPrice, ct);
                ct.ThrowIfCancellationRequested(); CheckSession();
            }
            if (analysis && depthVersion == 4 && pending is null)
            {
                // The capabilities chosen here control the method text and whether a retry preview
                // is requested.
                analysisCapabilities = await client.GetStyleAnalysisV4SupportAsync(analysisPrice, pending is not null, ct);
                ct.ThrowIfCancellationRequested(); CheckSession();
            }
            StyleAnalysisRetryPreview? retryPreview = null;
            // A retry preview is fetched only for a new sequential-flash request priced at exactly
            // 50 cents.
            if (analysisCapabilities?.IsSequentialFlash == true
                && pending is null
                && analysisPrice == 50)
            {
                retryPreview = await client.PreviewAnalysisRetryAsync(
                    style.StyleId, style.Photos.Select(p => p.PhotoId).ToArray(), ct);
                ct.ThrowIfCancellationRequested(); CheckSession();
                // The preview is dropped unless facts are saved, exactly one call remains and the
                // job id parses as a GUID.
                if (!retryPreview.FactsSaved || retryPreview.RemainingCalls != 1 || !Guid.TryParse(retryPreview.RetryFromJobId, out _))
                    retryPreview = null;
            }
            // A pending entry's retry job id takes priority over one found by the preview.
            var retryFromJobId = pending?.RetryFromJobId ?? retryPreview?.RetryFromJobId;

            // For V5 the sheet count rounds up to groups of four. For example, 9 photos gives (9 +
            // 3) / 4 = 3 sheets.
            var method = depthVersion == 5
                ? $"按实际数量合成 {(style.Photos.Count + 3) / 4} 张疏拼图，每页最多4张；Qwen3.8 Flash一次分析，关闭深度思考"
                : analysisCapabilities?.IsSequentialFlash == true
                ? "Qwen3.8 Flash分两步分析整组原图：先记录每张照片的完整事实，再依据这些事实提炼四个模块和22维风格；两步顺序完成，仅收一笔整组费用"
                : analysisCapabilities?.IsParallel == true
                    ? "两路Qwen3.8 Max并行分析：廓形与风格、摄影与逐图细节；合并校验后保存，仅收一笔整组费用"
                    : "整组Qwen3.8 Max分析";
            var body = new StackPanel { Spacing = 12, MinWidth = 320, MaxWidth = 480 };
            if (retryFromJobId is not null)
                body.Children.Add(Text(pending is not null
                    ? "原请求使用已保存的逐图事实。当前只查询原请求，不重新提交第二步。"
                    : "第一步已完成并保存。本次仅重试第二步整组提炼，继续使用原逐图事实；完整结果成功后整组结算一次 ¥0.50。", 15));
            // The maximum is at least 1, so a style with no photos still gives a valid range. The
            // value advances once per photo as previews load.
            var batchProgress = new ProgressBar { Minimum = 0, Maximum = Math.Max(1, style.Photos.Count), Height = 6, Visibility = Visibility.Visible };
            body.Children.Add(batchProgress);
            // Each mode and price case gets its own description. Cents are divided by 100 for
            // display, so 50 is shown as ¥0.50.
            body.Children.Add(analysis
                ? Text(pending is not null ? $"确认V{depthVersion}原请求 · 原确认费用{analysisPrice}分（¥{analysisPrice / 100m:0.00}）。沿用同一请求号、照片、版本和费用，不创建新的分析请求。"
                    : depthVersion == 5 ? (forceRefresh ? $"重新提取风格 · 整组共{analysisPrice}分（¥{analysisPrice / 100.0:0.00}）。会强制重新分析并保存新结果，不读取旧摘要；1至20张原图，{method}。"
                        : analysisPrice != 0 ? $"轻量风格提取 · 整组共{analysisPrice}分（¥{analysisPrice / 100.0:0.00}）。1至20张原图，{method}。保存整体风格、配色关系、廓形与穿法、关键元素、妆发气质及摄影语言，不按照片加价；已有详细分析保留。" : "整组轻量摘要可免费复用 · 0分。保持同一组原图；缓存失效时重新确认费用，不会自动改为收费。")
                    : analysisPrice != 0 ? $"V4风格提取 · 整组共{analysisPrice}分（¥{analysisPrice / 100.0:0.00}）。1至20张原图，{method}。保存核心特征、廓形、逐图摄影与来源证据，不按照片加价。已有V3分析不会自动升级，本次需确认新费用。"
                        : "V4分析缓存可免费复用 · 0分。保持同一组原图，读取已保存的廓形、摄影与来源证据；缓存失效会要求重新确认费用，不会自动改为收费。", 14)
                : Text(!legacyPending ? "只提取鞋、包、帽、袜等搭配品，不提取衣服。整组参考图一次提取，1至20张合成一张候选板，合计 ¥0.50，不按照片张数加价。先生成白底候选预览，再由你勾选保存；此操作不会修改风格分析。"
                    : "正在确认旧版原请求：每张照片 ¥0.50，沿用原请求号与原收费方式。确认完成后才可使用新版提取。", 14));
            if (pending is not null)
                body.Children.Add(Text("上次提交结果待确认。继续确认将查询同一请求，不创建新请求。", 14));
            // Only accessory mode offers recovery. It collects the distinct job ids of photos
            // whose post-processing failed and that have a job id.
            var recoverJobs = analysis ? Array.Empty<string>() : style.Photos
                .Where(photo => photo.Status is "PROCESSING_FAILED" && !string.IsNullOrWhiteSpace(photo.JobId))
                .Select(photo => photo.JobId!).Distinct(StringComparer.Ordinal).ToArray();
            Button? recoverButton = null;
            if (recoverJobs.Length > 0)
            {
                body.Children.Add(Text("有抽取任务已完成出图但后处理失败，可免费恢复原结果，不会重新提交或扣费。", 12));
                recoverButton = new Button { Content = "免费恢复原任务" };
                body.Children.Add(recoverButton);
            }
            var options = new List<(CheckBox Check, StyleLibraryPhoto Photo)>();
            foreach (var photo in style.Photos)
            {
                var pendingPhoto = analysis ? AnalysisPending(photo) : Pending(photo);
                // "Analysed" means different things by mode. For V5 it means the whole style has a
                // current lightweight presentation. For other analysis depths it means the photo
                // has a summary. For accessories it means the photo's status is `SUCCEEDED`.
                var analysed = analysis
                    ? depthVersion == 5
                        ? StyleLightweightPresentation.Current(style) is not null
                        : !string.IsNullOrWhiteSpace(photo.Summary)
                    : photo.Status is "SUCCEEDED";
                // Only new accessory requests let the user toggle photos. When pending, the
                // earlier photo ids are checked. Analysis checks every photo. Accessory mode
                // pre-checks photos that are neither pending nor already extracted.
                var check = new CheckBox
                {
                    Content = $"照片 {options.Count + 1} · {(analysis ? (pendingPhoto ? "分析中 / 待确认" : depthVersion == 5 ? (analysed ? "已纳入整组摘要" : "整组参考图") : analysed ? "已分析" : "待分析") : PhotoStatus(photo))}{(!analysis && legacyPending ? " · ¥0.50" : "")}",
                    IsEnabled = !analysis && pending is null && !pendingPhoto,
                    IsChecked = pending is not null ? pending.PhotoIds.Contains(photo.PhotoId) : analysis || !pendingPhoto && !analysed
                };
                var panel = new StackPanel { Spacing = 4 };
                var preview = new Microsoft.UI.Xaml.Controls.Image { Width = 95, Height = 110, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Left };
                panel.Children.Add(preview);
                panel.Children.Add(check);
                if (!analysis && analysed)
                    panel.Children.Add(Text(legacyPending ? "此为旧版原请求，按每张 ¥0.50 确认原费用。" : "再次提取整组参考图会重新计费 ¥0.50。", 12));
                if (pendingPhoto)
                    panel.Children.Add(Text("已有未决任务，请等待或查询原任务。", 12));
                body.Children.Add(panel);
                options.Add((check, photo));
                // Previews load one at a time inside the loop. Cancellation is rethrown, other
                // load errors are ignored, and the progress bar advances even when a load fails.
                try
                {
                    var path = await client.PhotoAsync(style.StyleId, photo, true, ct);
                    ct.ThrowIfCancellationRequested(); CheckSession();
                    preview.Source = await LocalBitmap.LoadAsync(path, 220, ct);
                }
                catch (OperationCanceledException) { throw; }
                catch { /* Local preview is best-effort only. */ }
                finally { batchProgress.Value = options.Count; }
            }

            // Both texts start empty and are filled in by `Update`.
            var fee = Text(string.Empty, 18);
            var message = Text(string.Empty, 14);
            body.Children.Add(fee);
            body.Children.Add(message);
            var dialog = Dialog(analysis ? "确认提取风格" : "确认提取搭配品", Scroll(body),
                pending is null ? "确认提取" : "确认原请求");
            // The recovery handler never resubmits or charges; it only asks the server to recover
            // jobs that already finished.
            if (recoverButton is not null)
                recoverButton.Click += async (_, _) =>
                {
                    // The time is captured before the request so recovered deliveries can be dated
                    // to this attempt.
                    var recoverAt = DateTimeOffset.UtcNow;
                    recoverButton.IsEnabled = false;
                    try
                    {
                        Recovered recovered; nint owner;
                        // With a completion window open, the callback recovery is started first.
                        // The folder-selection interruption then runs while it is pending, and the
                        // interruption is ended in `finally` even if the task fails.
                        if (_completionWindow is null) recovered = await client.RecoverCompletedAsync(recoverJobs, ct);
                        else
                        {
                            var task = client.RecoverCompletedCallbackAsync(recoverJobs, ct);
                            owner = await _completionWindow.BeginSelectSaveFolderForInterruptionAsync();
                            CheckSession();
                            try { recovered = await task; }
                            finally { _completionWindow.EndInterruption(owner); }
                        }
                        await _completionWindow!.ShowAfterHelperAsync(style.StyleId, recovered, recoverAt, polling => StartPolling(style.StyleId, polling));
                        message.Text = "已请求免费恢复；正在后台处理原结果，不会重新提交或扣费。";
                        StartTracking();
                    }
                    catch (ImageStyleSavePathException)
                    {
                        dialog.Hide();
                        _ = client.ApplyCompletedAsync(recoverJobs, ct);
                        var uncertain = recoverJobs.Select(job => new ProductionDelivery(style.StyleId, job, null, style.Name, recoverAt, null, null, ProductionDeliveryState.SaveFailed, SaveDeliveryOutcome.FolderPickerPending, "关闭后需双击或滑动确认恢复。")).ToArray();
                        _client = null; DetailProduction?.Stop(); Frame.GoBack();
                        // The continuation runs on the default scheduler, so showing the window is
                        // queued back onto the main window's dispatcher.
                        MainWindow.Current?.DispatcherQueue.TryEnqueue(() => _ = ProductionCenterWindow.EnsureOpenAsync(uncertain).ContinueWith(t => MainWindow.Current!.DispatcherQueue.TryEnqueue(() => ProductionCenterWindow.ShowExisting(t.Result)), TaskScheduler.Default));
                        await DetailProduction.CloseAfterSaveFailureAsync();
                    }
                    catch (Exception exception) { message.Text = "免费恢复失败：" + exception.Message; recoverButton.IsEnabled = true; }
                };
            foreach (var option in options)
            {
                option.Check.Checked += (_, _) => Update();
                option.Check.Unchecked += (_, _) => Update();
            }

            // Recomputes the fee text, primary button state and limit message from the current
            // checkboxes. With nothing checked, the fee line shows the previous limit message if
            // there is one.
            void Update()
            {
                var selected = options.Where(o => o.Check.IsChecked == true).Select(o => o.Photo).ToArray();
                if (pending is not null) fee.Text = $"费用 ¥{analysisPrice / 100m:0.00}，以下为上次的确定照片";
                else if (selected.Length == 0)
                {
                    fee.Text = message.Text.Length == 0 ? "请选择至少一张原图" : message.Text;
                }
                else fee.Text = analysis ? $"费用 ¥{analysisPrice / 100m:0.00}，1至20张仅一笔" : legacyPending ? $"费用 ¥{selected.Length * .5m:0.00}；旧版原请求" : "费用 ¥0.50，不按照片张数加价";
                // A new request needs 1 to maxPhotos photos; analysis also waits while a photo is still being analysed.
                dialog.IsPrimaryButtonEnabled = pending is not null || selected.Length > 0 && selected.Length <= maxPhotos && (!analysis || !style.Photos.Any(AnalysisPending));
                // The limit message is cleared once the selection is back within `maxPhotos`.
                message.Text = selected.Length <= maxPhotos ? "" : analysis ? "每个风格最多20张参考照片。" : $"每次最多提取{maxPhotos}张，请分批选择。";
            }

            Update();
            // These local flags are merged after the dialog closes with the matching flags that
            // `submitter` sets itself.
            bool submitted = false, submitting = false, quoteChanged = false;
            // Submits the paid request once the payment is through (OnSubmitClick).
            var submitter = new ExtractionSubmitState { page = this, analysis = analysis, forceRefresh = forceRefresh, legacy = legacyPending, journal = journal,
                retryFromJobId = retryFromJobId, analysisPrice = analysisPrice, depthVersion = depthVersion, style = style, client = client, maxPhotos = maxPhotos,
                batchProgress = batchProgress, message = message, dialog = dialog, options = options, ct = ct };
            // The deferral is completed at once. Closing is blocked only while `submitter` is
            // submitting and the page is still alive.
            dialog.Closing += (_, d) =>
            {
                // The dialog cannot close while the paid request is being submitted, unless the page closes.
                if (submitter.submitting && !ct.IsCancellationRequested) { d.Cancel = true; return; }
                if (submitting) return;
                var deferral = d.GetDeferral(); deferral.Complete();
            };
            dialog.PrimaryButtonClick += async (sender, args) =>
            {
                // Repeated clicks are ignored while a click is running or after submission. A new
                // request also needs at least one checked photo.
                if (submitted || submitting || pending is null && options.Count(o => o.Check.IsChecked == true) == 0) return;
                submitting = true;
                // The deferral keeps the dialog open until this handler finishes; setting
                // `args.Cancel` keeps it open afterwards.
                var deferral = args.GetDeferral();
                try
                {
                    // A new request is written before paying: the paid order is matched by its batch id.
                    if (pending is null)
                        await journal.WriteAsync(pending = new StyleExtractionSubmission(style.StyleId, options.Where(o => o.Check.IsChecked == true).Select(o => o.Photo.PhotoId).ToArray(),
                            Guid.NewGuid().ToString(), analysis ? depthVersion : 3, analysis ? analysisPrice : null, analysis ? retryFromJobId : null), ct);
                    // Analysis pays for the pending photo ids or all of the style's photos. The
                    // legacy flow passes only the style id. Accessory mode passes the pending ids,
                    // falling back to the checked photos.
                    var paymentUrl = analysis ? await client.PrepareImageStyleAnalysisPaymentAsync(
                        style.StyleId, pending?.BatchId,
                        (IReadOnlyList<string>?)pending?.PhotoIds
                        ?? style.Photos.Select(p => p.PhotoId).ToArray(),
                        pending?.DepthVersion ?? depthVersion, analysisPrice, retryFromJobId ?? pending?.RetryFromJobId, ct)
                        : legacyPending ? await client.PrepareImageStylePaymentAsync(style.StyleId, ct)
                        : await client.PrepareAccessoryAssistPaymentAsync(style.StyleId, pending?.BatchId,
                            (IReadOnlyList<string>?)pending?.PhotoIds
                            ?? options.Where(o => o.Check.IsChecked == true).Select(o => o.Photo.PhotoId).ToArray(), ct);
                    // After payment is prepared, the analysis journal is read again. If the entry
                    // is gone while the price is non-zero, or its price or depth no longer
                    // matches, the quote is treated as changed and the click stops before any
                    // payment is made.
                    var current = analysis ? await journal.ReadAsync(style.StyleId, ct) : null;
                    if (analysis && current is null ? analysisPrice != 0
                        : analysis && current is not null && (current.AnalysisPriceCent != analysisPrice || current.DepthVersion != depthVersion))
                    {
                        quoteChanged = true;
                        args.Cancel = true;
                        return;
                    }
                    // The payment window runs inside a Win32 modal scope, which is always ended in
                    // `finally`.
                    var owner = await Win32Modal.BeginAsync(MainWindow.Current, ct);
                    // Claiming pending gifts is started but not awaited.
                    try { await PaymentWindow.PayAsync(paymentUrl, ct); await client.RefreshEntitlementAsync(ct); _ = client.ClaimPendingGiftsCallbackAsync(ct); }
                    finally { Win32Modal.End(MainWindow.Current, owner); }
                    ct.ThrowIfCancellationRequested(); CheckSession();
                    // The user action is recorded only after payment and entitlement refresh
                    // succeed. Only then is the paid request submitted; the dialog closes once it is.
                    if (analysis) await AnalysisDepot.ForStyleAsync(style.StyleId).RecordUserActionAsync(ct);
                    else await AccessoryDepot.ForStyleAsync(style.StyleId).RecordUserActionAsync(ct);
                    ct.ThrowIfCancellationRequested(); CheckSession();
                    // The submitter receives the entry (possibly just created) so it submits under
                    // the same batch id that was paid for.
                    submitter.pending = pending;
                    submitter.OnSubmitClick(sender, args);
                }
                catch (OperationCanceledException) { return; }
                catch (PaymentCallbackTransactionException transaction)
                {
                    var title = transaction is DeferredPaymentCallbackException ? "正在确认回跳" : "正在确认支付回跳";
                    try { ct.ThrowIfCancellationRequested(); CheckSession(); } catch { return; }
                    dialog.Hide(); AccessoryDepot.ForStyleAsync(style.StyleId).PaymentCallbackPending();
                    await ShowResultAsync(title, ErrorText.Sentence(transaction.Message, "请使用同一页面主动查询；请求不会重复提交"), "支付回跳已中断", false);
                    if (analysis) AnalysisDepot.ForStyleAsync(style.StyleId).StartPolling();
                }
                catch (Exception exception) { dialog.Hide(); await ShowResultAsync("支付未完成", $"{ErrorText.Sentence(exception.Message)} 未提交提取。", "未提交", false); return; }
                finally { submitting = false; deferral.Complete(); }
            };
            // `ShowAsync` returns only once the dialog has closed, whether through submission,
            // hiding or the user.
            await dialog.ShowAsync();
            quoteChanged |= submitter.quoteChanged; submitted = submitter.submitted;
            // A changed quote refreshes the detail view and tells the user to reopen and confirm
            // the price again. Nothing paid is submitted automatically.
            if (quoteChanged) { await ShowDetailSafe(); Status.Text = "免费缓存已失效，请重新打开提取风格并确认费用；未自动提交收费分析。"; return; }
            // Closing without submitting leaves the page as it was.
            if (!submitted) return;
            await ShowDetailSafe();
            // Tracking starts so the saved request keeps being followed after the dialog closes.
            StartTracking();
            Status.Text = "提取请求已保存，离开页面仍会继续处理。";
        }
        catch (OperationCanceledException) { return; }
        catch (Exception exception) { Status.Text = exception.Message; }
        finally { _dialogOpen = false; }
    }
}
