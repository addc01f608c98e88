/*
 * Runs the batch video submit button. It captures the active account, provider and base URL,
 * rejects plans whose units come from another account, resolves the on-camera person identity and
 * checks per-unit image limits. It then gets a cost quote and asks the user to confirm. After
 * confirmation it builds, fills and prepares one job record per plan entry, in order. Each
 * record's images are copied into its work directory. A failing entry is counted and flagged
 * without stopping the rest, while cancellation ends the whole loop. The finally block always
 * clears the submission state and deselects the batch only if the user confirmed.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Text.Json;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using AppServices = AIVideoStudio.App.Services;
namespace AIVideoStudio.App.Pages;
public sealed partial class ComposerPage : Page
{
private async void Submit_Click(object sender, RoutedEventArgs e)
{
    // Returning here, rather than reporting an error, keeps a repeated click from starting a
    // second overlapping batch.
    if (ViewModel.IsSubmitting || !ViewModel.VideoBatchInputsReady) return;
    // These values are captured before the first await and re-checked through EnsureBatchContext
    // on every loop pass.
    var submittedAccount = AppServices.Settings.CloudAccountToken;
    var submittedProvider = AppServices.Settings.ActiveProviderId;
    var submittedBaseUrl = KlingBaseUrl();
    ViewModel.IsSubmitting = true;
    ViewModel.SubmitError = "";
    ViewModel.SubmitNotice = "";
    // The source is registered with the view model and unregistered in finally, which runs before
    // this using disposes it.
    using var submissionCancellation = new CancellationTokenSource();
    ViewModel.SetVideoBatchSubmission(submissionCancellation);
    // Stays false unless the confirm dialog returns Secondary; finally uses it to decide whether
    // to clear the batch selection.
    var confirmed = false;
    VideoBatchIdentity? identity = null;
    try
    {
        // This snapshot is indexed by each plan entry's UnitIndex inside the loop.
        var selected = ViewModel.VideoBatchItems.Where(x => x.IsSelected && !x.Submitted).ToArray();
        var batchPlan = ViewModel.CaptureVideoBatchPlan();
        if (batchPlan.Any(x => x.Unit.Account != submittedAccount || IsOtherAccountItem(x, submittedBaseUrl, submittedAccount)))
            throw new InvalidOperationException("搭配来自其他账号，请从当前商品库重新选择。");
        ViewModel.SubmissionStage = "正在确认各套搭配的出镜人物…";
        // Yielding lets the stage text render before the identity lookup starts.
        await Task.Yield();
        identity = await ViewModel.ResolveVideoBatchIdentityAsync(batchPlan, submissionCancellation.Token);
        // A null identity ends the submit with no error message, and finally still resets the
        // submitting state.
        if (identity is null)
        {
            return;
        }
        var template = ViewModel.CaptureVideoBatchTemplate(batchPlan[0].Unit.Paths.Count);
        var limits = AppServices.ActiveInputLimits;
        var imageLimit = ComposerViewModel.InputImageLimit;
        // A unit's images and the person image it is given together may not exceed imageLimit.
        if (batchPlan.Any(x => ExceedsImageLimit(x, identity, imageLimit)))
            throw new InvalidOperationException($"每套素材加人物头像最多 {imageLimit} 张，请减少该文件夹中的图片。");
        var templateJson = JsonSerializer.Serialize(template);
        using var quoteCancellation = CancellationTokenSource.CreateLinkedTokenSource(submissionCancellation.Token);
        // The quote stops on user cancellation or after 30 seconds. Either way an
        // OperationCanceledException reaches the outer handler.
        quoteCancellation.CancelAfter(TimeSpan.FromSeconds(30));
        ViewModel.SubmissionStage = "正在核对批量视频和费用…";
        var estimatedCost = await ViewModel.QuoteVideoBatchAsync(
            batchPlan, quoteCancellation.Token);
        // Re-checked after the await, because the identity may have changed while the quote was
        // pending.
        identity.ThrowIfChanged();
        if (!estimatedCost.BalanceSufficient)
            throw new InvalidOperationException($"余额不足，还差 ¥{estimatedCost.ShortfallCent / 100m:0.00}。");
        // The width is the window width minus 120, clamped to 240–640. For example, 1000 gives 640
        // and 300 gives 240.
        var panel = new StackPanel { Spacing = 12, Width = Math.Max(240, Math.Min(640, XamlRoot.Size.Width - 120)) };
        // Each line reads like "1. name → clip.mp4". An entry without a video path shows the 自导原创
        // label instead of a file name.
        var units = string.Join("\n", batchPlan.Select((x, i) => $"{i + 1}. {x.Unit.Name} → {(x.VideoPath is null ? "自导原创" : Path.GetFileName(x.VideoPath))}"));
        panel.Children.Add(new TextBlock { Text = $"{batchPlan.Count} 个视频任务\n预计分析与生成费用合计 ¥{estimatedCost.TotalCent / 100m:0.00}。按实际结果结算。", TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new ScrollViewer { MaxHeight = 300, Content = new TextBlock { Text = units, TextWrapping = TextWrapping.Wrap } });
        var confirmDialog = new ContentDialog
        {
            Title = "确认批量视频和费用", Content = panel, XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark,
            PrimaryButtonText = "取消", SecondaryButtonText = $"确认生成 {batchPlan.Count} 条 · 约¥{estimatedCost.TotalCent / 100m:0.00}",
            DefaultButton = ContentDialogButton.None,
            PrimaryButtonStyle = (Style)Application.Current.Resources["GlassButtonStyle"],
            SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"]
        };
        // Any result other than Secondary, including closing the dialog, leaves without submitting
        // and without clearing the selection.
        if (await confirmDialog.ShowAsync() != ContentDialogResult.Secondary) return;
        confirmed = true;
        identity.ThrowIfChanged();
        ViewModel.BeginSubmissionProgress(batchPlan.Count);
        var submitted = 0;
        var failed = 0;
        // Keep the heavy record work strictly sequential. We want to smooth
        // the spike of local extraction + analysis requests, not overlap it.
        for (var index = 0; index < batchPlan.Count; index++)
        {
            // Checked at the top of each pass, so a cancel stops new entries while leaving earlier
            // ones submitted.
            submissionCancellation.Token.ThrowIfCancellationRequested();
            identity.ThrowIfChanged();
            EnsureBatchContext(submittedAccount, submittedBaseUrl, submittedProvider);
            var pair = batchPlan[index];
            // Clamp keeps the index inside selected. For example, UnitIndex 5 with three selected
            // items maps to index 2.
            var selection = selected[Math.Clamp(pair.UnitIndex, 0, selected.Length - 1)];
            ViewModel.SubmissionStage = $"准备视频 {index + 1}/{batchPlan.Count}…";
            await Task.Yield();

            try
            {
                // Filesystem and JSON work can still stall on a large
                // local source, so keep it off the UI thread. The record
                // uses one shared render/prompt snapshot, but each row
                // independently decides whether its person reference
                // may drive this generation.
                var unitAppearance = identity.AppearanceFor(pair);
                // Every record is built from the same serialized template and differs only by its
                // plan entry, index and appearance.
                var record = SingleVideoBatchPlanner.CreateRecord(
                    templateJson, pair, index, batchPlan.Count, unitAppearance);
                // Respect the selected material's publication identity.
                // When that video is involved, analysis, prompt and Kling
                // generation keep the same person rather than silently
                // recasting a source-derived video as a reference image.
                if (identity.KeepsVideoPerson(pair))
                    record.PreserveVideoIdentity = true;
                // When no prepared reference video matches VideoId, the reference fields keep
                // whatever CreateRecord set.
                var prepared = ViewModel.ReferenceVideos.FirstOrDefault(x => x.Id == pair.VideoId);
                if (prepared is not null)
                {
                    record.PreparedReferenceVideoSha256 = prepared.Prepared.Sha256;
                    record.ReferenceWidth = prepared.Width;
                    record.ReferenceHeight = prepared.Height;
                    record.ReferenceSeconds = prepared.DurationSeconds;
                }
                record.WorkDirectory = AppServices.JobStore.GetWorkDirectory(record.Id);
                // Copies go to inputs/0_{n}{ext}, for example 0_2.png. Inputs is cleared first so
                // the list matches the copied files exactly, and overwrite lets a reused work
                // directory be refilled.
                await Task.Run(() =>
                {
                    Directory.CreateDirectory(record.WorkDirectory);
                    var folder = Path.Combine(record.WorkDirectory, "inputs");
                    Directory.CreateDirectory(folder);
                    record.Inputs.Clear();
                    for (var pathIndex = 0; pathIndex < pair.Unit.Paths.Count; pathIndex++)
                    {
                        var destination = Path.Combine(folder, $"0_{pathIndex}{Path.GetExtension(pair.Unit.Paths[pathIndex])}");
                        File.Copy(pair.Unit.Paths[pathIndex], destination, overwrite: true);
                        record.Inputs.Add(new InputRecord { Kind = InputKind.Image, LocalPath = destination, SortIndex = pathIndex });
                    }
                }, submissionCancellation.Token);
                identity.ThrowIfChanged();
                await ViewModel.PrepareVideoBatchRecordAsync(
                    record, selection, pair.VideoPath, submissionCancellation.Token,
                    identity.ThrowIfChanged);

                submitted++;
                ViewModel.AdvanceSubmissionProgress(index + 1);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it ends the whole batch instead of counting as one
                // failed entry.
                throw;
            }
            catch (Exception ex)
            {
                failed++;
                // The error is attached to that entry's selection so the user can see which one
                // failed.
                selection.SetError(ex.Message);
                AppServices.Logger.Write("批量视频准备失败：" + ex.Message);
                // Progress still advances on failure, so the counter reaches the batch total.
                ViewModel.AdvanceSubmissionProgress(index + 1);
            }
        }
        ViewModel.SubmitNotice = $"已提交 {submitted} 条视频任务（本批 {batchPlan.Count} 条）"
            + (failed > 0 ? $"，{failed} 条准备失败，请检查后重试。" : "，进度和结果请在任务历史查看。")
            + "本批选择已清空，修改后可重新勾选。";
        App.ViewModel.StatusBar = ViewModel.SubmitNotice;
    }
    catch (OperationCanceledException)
    {
        // Entries already prepared are not rolled back; only the remaining ones are skipped.
        ViewModel.SubmitError = "已停止准备后续任务，已入队的任务继续执行。";
    }
    catch (Exception ex)
    {
        ViewModel.SubmitError = $"批量视频未完成：{ex.Message}";
    }
    finally
    {
        // identity is null if submitting failed before resolution finished.
        identity?.Dispose();
        ViewModel.SetVideoBatchSubmission(null);
        ViewModel.IsSubmitting = false;
        // Deselecting only after confirmation means that cancelling at the dialog or failing
        // earlier keeps the user's choices.
        if (confirmed)
            ViewModel.SelectVideoBatch(false);
    }
}
}
