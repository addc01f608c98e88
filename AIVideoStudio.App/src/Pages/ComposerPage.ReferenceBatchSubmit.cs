/*
 * Builds the reference-photo batch from the page's selections, prices it, asks for confirmation
 * and hands the job list to ReferenceBatchPreparation for queuing. SubmitReferenceBatchAsync does
 * the planning and the dialog. When the plan has both replication and variation jobs it runs two
 * preparation passes and calls AwaitReferenceAnchorsAsync between them. The collector shares the
 * preparation's record and anchor dictionaries, so anchors it finds are counted on the stage text
 * and are available to the variation pass. ViewModel.IsSubmitting is set before the try block and
 * cleared only in its finally block.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Sends the checked reference photos for every selected, not-yet-submitted product through
    /// <see cref="ReferenceBatchPreparation"/>: plan, quote, confirm, then replication jobs first
    /// and, once their anchors are in, the variation jobs.
    /// </summary>
    private async Task SubmitReferenceBatchAsync()
    {
        // Repeated clicks during a running submission are ignored here, and the readiness failure
        // below returns before IsSubmitting is set.
        if (ViewModel.IsSubmitting) return;
        if (!ViewModel.ReferenceBatchInputsReady)
        {
            ViewModel.SubmitError = "参考图批量还没准备好：请检查参考图、目标款和当前拍摄模式。";
            return;
        }
        ViewModel.IsSubmitting = true;
        ViewModel.SubmitError = "";
        ViewModel.SubmitNotice = "";
        Services.Logger.Write($"参考图批量提交：点击开始生成 · {CrashDiagnostics.Memory()}");
        try
        {
            var submission = new ReferenceBatchSubmission
            {
                account = Services.Settings.CloudAccountToken ?? "",
                baseUrl = ReferenceBatchBaseUrl(),
                page = this,
                referenceBatchV2 = true
            };
            // When no item is selected, the fallback unit below is built from the current images
            // and has no matching entry in selections.
            var selections = ViewModel.PhotoBatchItems.Where(item => item.IsSelected && !item.Submitted).ToArray();
            var units = selections.Select(item => new PhotoBatchUnit(
                item.Name, item.Unit.Paths.ToArray(), item.Unit.CatalogSource, item.Unit.LookBoard)).ToList();
            if (units.Count == 0)
            {
                var current = ViewModel.AllImagePaths.Where(File.Exists).ToArray();
                if (current.Length == 0) { ViewModel.SubmitError = "请先选择要拍的商品或模特图。"; return; }
                units.Add(new("当前款", current));
            }
            var references = ViewModel.ReferenceBatchSelectedPaths.ToArray();
            // The empty check comes before the existence check, so an empty selection reports the
            // missing-choice message rather than a count of zero lost files.
            if (references.Length == 0) { ViewModel.SubmitError = "请至少勾选一张参考图。"; return; }
            var missing = references.Count(path => !File.Exists(path));
            if (missing > 0) { ViewModel.SubmitError = $"有 {missing} 张参考图文件已丢失，请重新选择参考图目录。"; return; }
            var plan = new PhotoReferenceBatchPlan(ViewModel.ImageReplicatePose, ViewModel.ReferenceBatchVariations, references.Length);
            // A replication job covers a chunk of at most 30 references; every other job covers one.
            var jobs = new List<ReferenceBatchJob>();
            // Each unit gets the same chunks. With 2 units, 10 references in one chunk,
            // replication on and 3 variations, each unit gets 1 job of 10 plus 10 jobs of 3, which
            // is 11 jobs and 40 images. The batch has 22 jobs and 80 images. With both off, each
            // reference gets one job of 1.
            for (var unitIndex = 0; unitIndex < units.Count; unitIndex++)
                foreach (var (chunk, chunkIndex) in plan.Chunk(references, 30).Select((chunk, index) => (chunk, index)))
                {
                    if (plan.ReplicateFirst)
                        jobs.Add(new(Guid.NewGuid().ToString("N"), units[unitIndex], unitIndex, chunk, chunkIndex, true, chunk.Count));
                    // Math.Max keeps Count at least 1 when variations are 0 and replication is
                    // off.
                    if (plan.Variations > 0 || !plan.ReplicateFirst)
                        foreach (var reference in chunk)
                            jobs.Add(new(Guid.NewGuid().ToString("N"), units[unitIndex], unitIndex, new[] { reference }, chunkIndex, false,
                                Math.Max(1, plan.Variations)));
                }
            // The billed image total is the sum of job counts, so replication and variation images
            // add up.
            var totalImages = jobs.Sum(job => job.Count);
            var settings = ViewModel.CaptureCatalogPhotoBatchSettings();
            // One 30-second budget is shared by both price lookups. When it runs out, the
            // OperationCanceledException catch below shows its message.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            ViewModel.SubmissionStage = "正在核对批量图片和费用…";
            var unitPrice = await Services.Billing.GetUnitPriceAsync("aiimage-shot", "image-2.5-sunburst", timeout.Token, settings.Photo.Resolution);
            // This check is repeated after the director quote and after the dialog, each time
            // before the flow continues.
            EnsureBatchSubmissionStillValid();
            // Prices are in cents. Post-processing adds 5 per image, so 80 images give 400, shown
            // as ¥4.00.
            var finishPrice = settings.Photo.PhotoFinish is { Enabled: true } ? totalImages * 5 : 0;
            // The director quote is requested only for creative version 1; any other version adds
            // 0.
            var directorPrice = settings.Photo.PhotoCreativeVersion == 1
                ? await PhotoDirectorPricing.QuoteAsync(jobs.Count, plan.PerReference, references.Length, settings.Photo.IdentitySource, timeout.Token)
                : 0;
            EnsureBatchSubmissionStillValid();
            var total = unitPrice.CostFor(totalImages) + finishPrice + directorPrice;
            // The width is the window width minus 120, kept between 240 and 640. A 1000-wide root
            // gives 640 and a 300-wide root gives 240.
            var details = new StackPanel { Spacing = 12, Width = Math.Max(240, Math.Min(640, XamlRoot.Size.Width - 120)) };
            details.Children.Add(new TextBlock
            {
                Text = $"{units.Count} 款 × {references.Length} 张参考图 × 每张 {plan.PerReference} 张 = {totalImages} 张\n"
                    + $"将拆成 {jobs.Count} 个任务（单任务最多 30 张）\n合计 ¥{total / 100m:0.00}，确认后开始生成。",
                TextWrapping = TextWrapping.Wrap
            });
            if (directorPrice > 0)
                details.Children.Add(new TextBlock { Text = $"含导演分析与编排 ¥{directorPrice / 100m:0.00}，失败或备用分析按实际结算。", TextWrapping = TextWrapping.Wrap });
            if (finishPrice > 0)
                details.Children.Add(new TextBlock { Text = $"含后期 {totalImages} 张 × 0.05 元 = ¥{finishPrice / 100m:0.00}；原图和后期图分别保存。", TextWrapping = TextWrapping.Wrap });
            var dialog = new ContentDialog
            {
                Title = "确认参考图批量拍照和费用", Content = details, XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark,
                PrimaryButtonText = "取消", SecondaryButtonText = $"确认生成 {totalImages} 张 · ¥{total / 100m:0.00}",
                DefaultButton = ContentDialogButton.None,
                PrimaryButtonStyle = (Style)Application.Current.Resources["GlassButtonStyle"],
                SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"]
            };
            dialog.Resources["ContentDialogMaxWidth"] = 720d;
            dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
            // Only the secondary confirm button proceeds; the primary button is the cancel.
            // Nothing has been registered or queued before this point.
            if (await dialog.ShowAsync() != ContentDialogResult.Secondary) return;
            EnsureBatchSubmissionStillValid();

            // Records are keyed by job Id with ordinal comparison, while anchors use a
            // case-insensitive comparer.
            var preparation = new ReferenceBatchPreparation
            {
                jobs = jobs.ToArray(),
                settings = settings,
                canUseClientShoot = CanUseReferenceBatchClientShoot,
                backgroundPaths = ViewModel.PhotoBackgroundPaths,
                template = JsonSerializer.Serialize(ViewModel.BuildJobRecord()),
                preparedRecords = new ConcurrentDictionary<string, JobRecord>(StringComparer.Ordinal),
                preparedUnits = new int[units.Count],
                selections = selections,
                anchors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                submission = submission
            };
            // Placeholder records are registered for every planned job before any preparation
            // starts.
            preparation.preparingJobs = preparation.jobs.Select(preparation.CreatePreparingRecord).ToArray();
            foreach (var record in preparation.preparingJobs) ViewModel.RegisterClientShootPreparing(record);
            ViewModel.BeginSubmissionProgress(jobs.Count);
            var entries = preparation.jobs.Select((job, index) => (job, index)).ToArray();
            var replications = entries.Where(entry => entry.job.Replicate).ToArray();
            var variations = entries.Where(entry => !entry.job.Replicate).ToArray();
            PhotoBatchPreparationLoop.Result result;
            // There are two phases only when both job kinds exist. Otherwise all jobs go through
            // one pass with an empty anchor.
            if (replications.Length > 0 && variations.Length > 0)
            {
                ViewModel.SubmissionStage = $"正在准备 {replications.Length} 个复刻任务…";
                // The replication pass passes an empty anchor for every job.
                var first = await preparation.PrepareAllAsync(_ => "", replications);
                ViewModel.SubmissionStage = $"复刻已入队 {first.Submitted} 个任务，正在等待锚图…";
                await AwaitReferenceAnchorsAsync(preparation, replications);
                ViewModel.SubmissionStage = $"锚图已就绪 {preparation.anchors.Count} 张，正在准备裂变任务…";
                // A variation with no anchor found gets an empty string and still goes ahead.
                var second = await preparation.PrepareAllAsync(job => preparation.AnchorFor(job) ?? "", variations);
                result = new(first.Submitted + second.Submitted, first.Failed + second.Failed);
            }
            else
            {
                ViewModel.SubmissionStage = $"正在准备 {entries.Length} 个任务…";
                result = await preparation.PrepareAllAsync(_ => "", entries);
            }
            // A partial failure is reported in the same notice rather than as SubmitError.
            ViewModel.SubmitNotice = $"已入队 {result.Submitted} 个参考图拍照任务"
                + (result.Failed > 0 ? $"，{result.Failed} 个任务未入队；已入队部分不会重复，未入队部分未创建任务。" : "，进度和结果请在任务历史查看。");
            App.ViewModel.StatusBar = ViewModel.SubmitNotice;
        }
        catch (OperationCanceledException error) { ViewModel.SubmitError = error.Message; }
        catch (Exception error) { ViewModel.SubmitError = $"参考图批量未完成：{error.Message}"; }
        finally { ViewModel.IsSubmitting = false; }
    }

    /// <summary>
    /// Waits until every queued replication job has finished and maps its outputs onto its
    /// references as anchors; after 30 minutes the variations go on with the anchors found.
    /// </summary>
    private static async Task AwaitReferenceAnchorsAsync(ReferenceBatchPreparation preparation, (ReferenceBatchJob, int)[] replications)
    {
        // found is the same dictionary as preparation.anchors, so anchors land directly where the
        // variation pass reads them. RunContinuationsAsynchronously keeps the awaiting code from
        // running inline inside the event handler that completes the source.
        var collector = new ReferenceAnchorCollector
        {
            records = preparation.preparedRecords,
            found = preparation.anchors,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)
        };
        // A replication that failed to queue has no record and is not waited for.
        var queued = replications.Where(collector.IsRecorded).Select(entry => entry.Item1).ToArray();
        // Only queued replications are indexed and waited for.
        collector.jobsById = queued.ToDictionary(job => job.Id, StringComparer.Ordinal);
        collector.pending = queued.Select(job => job.Id).ToHashSet(StringComparer.Ordinal);
        // When nothing was queued, the method returns without subscribing.
        if (collector.pending.Count == 0) return;
        // The handler is attached before the scan of current jobs, so an update arriving between
        // the two is not lost.
        Services.Runner.JobUpdated += collector.OnRecordChanged;
        try
        {
            // Replications that already finished before subscription are picked up from the
            // current job list.
            foreach (var record in Services.Runner.Jobs) collector.Observe(record);
            // WaitAsync throws TimeoutException after 30 minutes, and the catch below turns that
            // into a log entry instead of a failure.
            await collector.completion.Task.WaitAsync(TimeSpan.FromMinutes(30));
        }
        catch (TimeoutException)
        {
            // The anchors collected so far stay in place for the variation pass.
            Services.Logger.Write("参考图批量：等待复刻锚图超时，裂变任务按旧合同继续。");
        }
        finally { Services.Runner.JobUpdated -= collector.OnRecordChanged; }
    }
}
