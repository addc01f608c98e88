/*
 * Runs the page's reference-image batch submission from the button click to the queued jobs. It
 * first checks the inputs and expands each selected product (or the current images) across chunks
 * of reference images into replicate and variation jobs. It then prices the batch and asks the
 * user to confirm in a dialog. On confirmation it registers placeholder history records and
 * prepares each job through PhotoBatchPreparationLoop. Replicate jobs can run first so their
 * anchor images can guide the variation jobs. Shared counters and a concurrent dictionary carry
 * per-job progress out of the preparation callbacks, and the IsSubmitting flag stops overlapping
 * submissions.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text.Json;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Reports problems through ViewModel.SubmitError and success through SubmitNotice and the
    /// status bar, and never throws to the caller; every exit through the try block clears
    /// IsSubmitting in finally.
    /// </summary>
    private async Task SubmitReferenceBatchAsync()
    {
        // A repeated click while a submission is running is ignored silently, leaving the running
        // submission's error and notice untouched.
        if (ViewModel.IsSubmitting)
        {
            return;
        }

        // This check runs before IsSubmitting is set, so returning here leaves the flag untouched
        // and does not need the finally block.
        if (!ViewModel.ReferenceBatchInputsReady)
        {
            ViewModel.SubmitError = "参考图批量还没准备好：请检查参考图、目标款和当前拍摄模式。";
            return;
        }
        ViewModel.IsSubmitting = true;
        ViewModel.SubmitError = "";
        ViewModel.SubmitNotice = "";
        Services.Logger.Write($"参考图批量提交：点击开始生成 · {CrashDiagnostics.Memory()}");
        string? account = Services.Settings.CloudAccountToken;
        string baseUrl = BillingBaseUrl();
        // Fixed to true here, so each V2-only branch below is taken whenever its other conditions
        // hold.
        var referenceBatchV2 = true;
        Services.Logger.Write("参考图批量：使用 V2 合同（裂变身份/角色图例/锚图复用）");
        try
        {
            // Items that are already Submitted are skipped, so resubmitting after a partial
            // failure does not queue the same product twice.
            var allSelections = ViewModel.PhotoBatchItems.Where(item => item.IsSelected && !item.Submitted).ToArray();
            var units = allSelections.Select(item => new PhotoBatchUnit(
                item.Name,
                item.Unit.Paths.ToArray(),
                item.Unit.CatalogSource,
                item.Unit.LookBoard)).ToList();
            // With nothing selected, the page's current images become one unit named as the
            // current item; that unit has no matching entry in allSelections, which the marking
            // loop at the end relies on.
            if (units.Count == 0)
            {
                var current = ViewModel.AllImagePaths.Where(File.Exists).ToArray();
                if (current.Length == 0) { ViewModel.SubmitError = "请先选择要拍的商品或模特图。"; return; }
                units.Add(new("当前款", current.ToArray(), null));
            }
            // Missing files are rejected with their count, not silently dropped, so the job count
            // and price shown later match the reference images actually used.
            var references = ViewModel.ReferenceBatchSelectedPaths;
            var missingReferences = references.Where(path => !File.Exists(path)).ToArray();
            if (references.Count == 0) { ViewModel.SubmitError = "请至少勾选一张参考图。"; return; }
            if (missingReferences.Length > 0) { ViewModel.SubmitError = $"有 {missingReferences.Length} 张参考图文件已丢失，请重新选择参考图目录。"; return; }
            var referenceBatch = references.ToArray();
            // The plan is built from the pose-replication toggle, the variation count per
            // reference, and the number of references, and it drives both the job expansion and
            // the displayed per-reference count.
            var referenceBatchPlan = new PhotoReferenceBatchPlan(
                ViewModel.ImageReplicatePose,
                ViewModel.ReferenceBatchVariations,
                referenceBatch.Length);
            // The chunks are requested with a size of 30, the same limit the confirmation text
            // gives as the maximum images per job; an empty result ends the submission with an
            // error.
            var referenceBatches = referenceBatchPlan.Chunk(referenceBatch, 30);
            if (referenceBatches.Count == 0)
            {
                ViewModel.SubmitError = "参考图目录为空，请重新选择。";
                return;
            }

            // For each unit and chunk, one replicate job covers the whole chunk, with a Count
            // equal to its size, when ReplicateFirst is set. When Variations is above zero, each
            // reference also gets its own variation job with Count equal to Variations. With
            // neither set, each reference gets one single-image job. Example: 2 units, 3
            // references in one chunk, replicate on and 2 variations give, per unit, 1 job of 3
            // plus 3 jobs of 2, so 8 jobs and 18 images in total.
            var jobs = new List<ReferenceBatchJob>();
            foreach (var (unit, unitIndex) in units.Select((unit, index) => (unit, index)))
            {
                foreach (var (batch, chunkIndex) in referenceBatches.Select((chunk, index) => (chunk, index)))
                {
                    if (referenceBatchPlan.ReplicateFirst)
                    {
                        jobs.Add(new ReferenceBatchJob(
                            Guid.NewGuid().ToString("N"),
                            unit,
                            unitIndex,
                            batch,
                            chunkIndex,
                            true,
                            batch.Count));
                    }
                    if (referenceBatchPlan.Variations > 0)
                    {
                        foreach (var referencePath in batch)
                        {
                            jobs.Add(new ReferenceBatchJob(
                                Guid.NewGuid().ToString("N"),
                                unit,
                                unitIndex,
                                new[] { referencePath },
                                chunkIndex,
                                false,
                                referenceBatchPlan.Variations));
                        }
                    }
                    else if (!referenceBatchPlan.ReplicateFirst)
                    {
                        foreach (var referencePath in batch)
                        {
                            jobs.Add(new ReferenceBatchJob(
                                Guid.NewGuid().ToString("N"),
                                unit,
                                unitIndex,
                                new[] { referencePath },
                                chunkIndex,
                                false,
                                1));
                        }
                    }
                }
            }
            var referenceBatchJobs = jobs.ToArray();
            // totalImages adds up every job's Count and is the image count used for pricing and
            // shown in the dialog.
            var totalImages = referenceBatchJobs.Sum(job => job.Count);
            Services.Logger.Write($"参考图批量：已选 {referenceBatch.Length} 张参考图，每张 {referenceBatchPlan.PerReference} 张，款 {units.Count}，合计 {totalImages} 张，任务 {referenceBatchJobs.Length} 个。");
            var settings = ViewModel.CaptureCatalogPhotoBatchSettings();
            var backgroundPaths = ViewModel.PhotoBackgroundPaths;
            // A batch-level identity image is looked for among the references only when the
            // identity source is Outfit; otherwise no face crop is tried.
            var sharedIdentity = settings.Photo.IdentitySource == ModelPhotoIdentitySource.Outfit
                ? ModelPhotoBatchSettings.FindOutfitIdentity(referenceBatch)
                : null;
            // When no face-only crop can be derived, the V2 branch yields null instead of falling
            // back to the whole identity image, so the dialog then shows the headless-style
            // explanation.
            var sharedHeadCrop = sharedIdentity == null
                ? null
                : HeadCrop.DeriveFaceOnly(
                    sharedIdentity,
                    Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
                    Services.Logger.Write) ?? (referenceBatchV2 ? null : sharedIdentity);
            if (sharedHeadCrop != null)
                Services.Logger.Write("参考图批量：参考图中检测到人脸；每个任务优先使用自己参考图的人脸（目标款有人物时仍用目标人物）。");
            else if (settings.Photo.IdentitySource == ModelPhotoIdentitySource.Outfit)
                Services.Logger.Write("参考图批量：批量级人脸检测没有结果；裂变任务会逐张确认参考图是否仍有可见头部，不再直接按无头处理。");
            // The current job record is serialized once as a template and deserialized again for
            // each job below, so every job starts from its own copy of the same settings.
            var recordTemplateJson = JsonSerializer.Serialize(
                ViewModel.BuildJobRecord(preferLocalPreview: true),
                (JsonSerializerOptions?)null);
            // One 30-second token covers both the unit-price lookup and the director quote, so the
            // two calls share that time budget.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            ViewModel.SubmissionStage = "正在核对批量图片和费用…";
            var unitPrice = await Services.Billing.GetUnitPriceAsync("aiimage-shot", "image-2.5-sunburst", timeout.Token,
                settings.Photo.Resolution);
            // Re-checked after each awaited step (price, quote, dialog) before the next step uses
            // the data gathered so far.
            EnsureSubmissionStillValid();
            // Amounts are in the smallest currency unit and are divided by 100 for display.
            // Post-processing costs 5 per image, so 18 images add 90, shown as ¥0.90.
            var directorPrice = settings.Photo.PhotoFinish is { Enabled: true } ? totalImages * 5 : 0;
            var directorPrice2 = settings.Photo.PhotoCreativeVersion == 1
                ? await PhotoDirectorPricing.QuoteAsync(
                    referenceBatchJobs.Length,
                    referenceBatchPlan.PerReference,
                    referenceBatch.Length,
                    settings.Photo.IdentitySource,
                    timeout.Token)
                : 0;
            EnsureSubmissionStillValid();
            // The grand total is the image cost for totalImages plus the post-processing charge
            // and the director quote. Each addend is zero when its feature is off.
            var total = unitPrice.CostFor(totalImages) + directorPrice + directorPrice2;
            // The dialog width tracks the window, 120 narrower, clamped to 240–640; an 800-wide
            // window gives 640, a 300-wide one gives 240.
            var details = new StackPanel { Spacing = 12, Width = Math.Max(240, Math.Min(640, XamlRoot.Size.Width - 120)) };
            details.Children.Add(new TextBlock
            {
                Text = $"{units.Count} 款 × {referenceBatch.Length} 张参考图 × 每张 {referenceBatchPlan.PerReference} 张 = {totalImages} 张\n"
                    + $"将拆成 {referenceBatchJobs.Length} 个任务（单任务最多 30 张）\n"
                    + $"合计 ¥{total / 100m:0.00}，确认后开始生成。",
                TextWrapping = TextWrapping.Wrap
            });
            details.Children.Add(new TextBlock
            {
                Text = sharedHeadCrop is not null
                    ? "目标款没有人物时，每个任务优先使用该任务参考图里的人脸；该参考图没有脸时按无头生成。参考图仍只提供动作与构图。"
                    : "目标款和参考图都没有检测到人脸：按无头风格生成，保留自然的脖子和肩部。",
                FontSize = 12, TextWrapping = TextWrapping.Wrap
            });
            details.Children.Add(new TextBlock { Text = $"首图复刻：{(ViewModel.ImageReplicatePose ? "开（每张参考图先出 1 张复刻）" : "关（只出裂变张数）")}", FontSize = 12 });
            if (directorPrice2 > 0)
                details.Children.Add(new TextBlock { Text = $"含导演分析与编排 ¥{directorPrice2 / 100m:0.00}，失败或备用分析按实际结算。", TextWrapping = TextWrapping.Wrap });
            if (directorPrice > 0)
                details.Children.Add(new TextBlock { Text = $"含后期 {totalImages} 张 × 0.05 元 = ¥{directorPrice / 100m:0.00}；原图和后期图分别保存。", TextWrapping = TextWrapping.Wrap });
            // The primary button is the cancel action and the secondary button confirms.
            // DefaultButton None means pressing Enter does not confirm the charge.
            var dialog = new ContentDialog
            {
                Title = "确认参考图批量拍照和费用",
                Content = details,
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                PrimaryButtonText = "取消",
                SecondaryButtonText = $"确认生成 {totalImages} 张 · ¥{total / 100m:0.00}",
                DefaultButton = ContentDialogButton.None,
                PrimaryButtonStyle = (Style)Application.Current.Resources["GlassButtonStyle"],
                SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"]
            };
            dialog.Resources["ContentDialogMaxWidth"] = 720.0;
            dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
            // Any result other than Secondary, including closing the dialog, returns without
            // creating jobs; finally still clears IsSubmitting.
            if (await dialog.ShowAsync() != ContentDialogResult.Secondary) return;
            EnsureSubmissionStillValid();
            // Client-shoot availability is read once after confirmation, and every preparation
            // callback uses that same value.
            var canUseClientShoot = CanUseReferenceBatchClientShoot;
            ViewModel.BeginSubmissionProgress(referenceBatchJobs.Length);
            ViewModel.SubmissionStage = referenceBatchJobs.Any(job => !job.Replicate)
                ? $"正在准备 {referenceBatchJobs.Length} 个任务：每个裂变任务会分析自己的参考图…"
                : $"正在准备 {referenceBatchJobs.Length} 个复刻任务…";
            // Each job's record comes from a fresh copy of the template, with an Id such as
            // client-batch-001-<guid> (index plus one, padded to three digits). Its shot context
            // is set to replicate or variation mode for that job's references. A single reference
            // fills ReferenceImagePath; a whole chunk leaves it null and uses ReferenceImagePaths.
            var preparingJobs = referenceBatchJobs.Select((job, jobIndex) => JsonSerializer.Deserialize<JobRecord>(
                        recordTemplateJson,
                        AppJson.Options)!
                    with
                    {
                        Id = $"client-batch-{jobIndex + 1:000}-{job.JobId}",
                        CreatedAt = DateTimeOffset.Now.ToString("O"),
                        Status = "准备中",
                        PreparationProgress = "进入队列",
                        Usage = "参考图批量 " + Path.GetFileName(job.Unit.Paths.FirstOrDefault())
                            + (!job.Replicate && job.Count > 1
                                ? $"+{job.Count}"
                                : string.Empty),
                        ShotContextJson = ViewModel.CaptureCreativeRequest(context =>
                            {
                                context.ShotMode = job.Replicate
                                    ? PhotoCreativeShotMode.ReplicateReference
                                    : PhotoCreativeShotMode.Variation;
                                context.ReferenceImagePath = job.References.Count == 1
                                    ? job.References[0]
                                    : null;
                                context.ReferenceImagePaths = job.References.ToArray();
                                context.ReferenceGroupCount = job.References.Count;
                                context.TargetImagePath = job.Unit.Paths.FirstOrDefault();
                            }).ToJson(),
                        BatchId = $"reference-{job.JobId}",
                        BatchIndex = jobIndex
                    })
                .ToArray();
            // Placeholders are registered before any network preparation, so every job appears in
            // history right away and later updates replace its record by position.
            foreach (var record in preparingJobs)
                ViewModel.RegisterClientShootPreparing(record);
            // preparedUnits counts the successful preparations per unit. preparedRecords keeps
            // each prepared record by JobId so the anchor wait can find the replicate jobs. Both
            // are written from inside the preparation callbacks.
            var preparedUnits = new int[units.Count];
            var preparedRecords = new ConcurrentDictionary<string, JobRecord>(StringComparer.Ordinal);
            var submissionCompleted = 0;
            // Runs the given indexed jobs through the preparation loop. oneGuardFor supplies an
            // optional per-job anchor path, and a null result means no creative guard is built for
            // that job.
            async Task<PhotoBatchPreparationLoop.Result> PrepareForBatch(
                (ReferenceBatchJob job, int index)[] selected,
                Func<ReferenceBatchJob, string?> oneGuardFor)
            {
                return await PhotoBatchPreparationLoop.RunAsync(
                    selected,
                    selected.Length,
                    async entry =>
                    {
                        var (job, jobIndex) = entry;
                        var unit = job.Unit;
                        // The unit counter is read before the awaits; it numbers the log line and
                        // the material namespace, and is written back as that value plus one on
                        // success.
                        var unitPrepared = Volatile.Read(ref preparedUnits[job.UnitIndex]);
                        var reference = job.References.Count == 1 ? job.References[0] : null;
                        var referenceFile = Path.GetFileName(reference);
                        var referenceDisplay = AppTextSanitizer.Clean(
                            Path.GetFileNameWithoutExtension(reference),
                            string.IsNullOrWhiteSpace(referenceFile) ? "参考图" : referenceFile);
                        Services.Logger.Write($"参考图批量：准备 {unitPrepared + 1}/{preparedUnits.Length} 款 - {unit.Name} / {referenceDisplay}");
                        PhotoCreativeContextGuard? guard = null;
                        try
                        {
                            // A guard is built only when an anchor path exists. The identity
                            // source decides whether it draws on the target or pipeline guard or
                            // on the reference or a generic model.
                            var perJobGuard = oneGuardFor(job);
                            guard = perJobGuard is null
                                ? null
                                : await PhotoCreativeContextGuard.CreateAsync(
                                    settings.Photo.PhotoCreativeVersion,
                                    settings.Photo.IdentitySource == ModelPhotoIdentitySource.Model
                                        ? PhotoCreativeContextSource.TargetOrPipelineGuard
                                        : PhotoCreativeContextSource.ReferenceOrGenericFemaleModel,
                                    new[] { perJobGuard ?? string.Empty },
                                    null,
                                    CancellationToken.None,
                                    settings.Photo.IdentitySource);
                            // A replicate job fails here when client shoot is unavailable, so only
                            // that job is left unqueued and not the batch. For AI-generated models
                            // with degraded multi-image billing it is only logged and continues.
                            if (job.Replicate && !canUseClientShoot)
                                throw new InvalidOperationException("参考图批量：普通写实无法保证复刻首图，请切到 UHD 写实或关闭首图复刻。");
                            else if (job.Replicate && settings.Photo.ModelSource == PhotoModelSource.AIGenerate
                                && CrashDiagnostics.BillingConfiguration().MultiImageDegraded)
                                Services.Logger.Write($"参考图批量复刻：{unit.Name} 远端实测为 1 张输出 + 参考声明；按 1 张完成处理，不重复请求、不垫付、不伪造。");

                            // Replicate jobs pass no unit but the chunk's references, while
                            // variation jobs pass the unit and no references; the creative guard,
                            // when present, rides along.
                            var prepared = await ClientShootJobPreparation.PreparePairedAsync(
                                baseUrl,
                                account,
                                settings.Photo.IsClientShoot,
                                job.Replicate ? null : job.Unit,
                                unit.CatalogSource,
                                settings,
                                backgroundPaths,
                                referenceBatchV2,
                                "Images",
                                job.Replicate ? job.References.ToArray() : null,
                                creativeGuard: guard);
                            // The prepared record overwrites the placeholder at the same index
                            // with provider ids, fingerprints and settings. Its material namespace
                            // is the unit's prepared ordinal and first file name, uppercased, for
                            // example "1:SHIRT.JPG".
                            var record = preparingJobs[jobIndex] with
                        {
                            ServerJobId = prepared.local.ProviderJobId,
                            DraftProviderJobId = prepared.local.DraftProviderJobId,
                            DraftProviderVideoUrl = prepared.local.DraftProviderVideoUrl,
                            ShotContextJson = prepared.local.ShotContextJson,
                            ClientSettingsJson = prepared.local.ClientSettingsJson,
                            ClientPreparationVersion = prepared.local.ClientPreparationVersion,
                            ClientPreparationInput = prepared.local.ClientPreparationInput,
                            ClientPreparationFingerprint = prepared.local.ClientPreparationFingerprint,
                            ClientSettingsFingerprint = prepared.local.ClientSettingsFingerprint,
                            ProviderJobIds = prepared.local.ProviderJobIds,
                            MaterialCommitNamespace = string.IsNullOrWhiteSpace(unit.Paths.FirstOrDefault())
                                    ? null
                                    : $"{unitPrepared + 1}:{Path.GetFileName(unit.Paths[0])}".ToUpperInvariant(),
                            CreatedAt = DateTimeOffset.Now.ToString("O"),
                            Status = job.Replicate ? "排队中" : "等待复刻",
                            PreparationProgress = "等待复刻锚图",
                        };
                            // Updated only after preparation succeeds, so failed jobs are not
                            // counted when the unit's selection is marked at the end.
                            preparedUnits[job.UnitIndex] = unitPrepared + 1;
                            preparedRecords[job.JobId] = record;
                            ViewModel.UpdateClientShootPrepared(record);
                            ViewModel.SubmissionCompleted = Interlocked.Increment(ref submissionCompleted);
                            // History is saved after each queued job, so queued jobs are already
                            // persisted if a later one fails.
                            await App.History.SaveAsync();
                            Services.Logger.Write($"参考图批量：{unit.Name} / {reference} 已入队");
                            return true;
                        }
                        catch (Exception localError)
                        {
                            // The error is logged with the unit and reference and then rethrown,
                            // so the loop's error handler also records it for this job.
                            Services.Logger.Write($"参考图批量：{unit.Name} / {reference} 未入队 - {localError.Message}");
                            throw;
                        }
                        finally
                        {
                            // The guard is disposed whether preparation succeeded or threw.
                            guard?.Dispose();
                        }
                    },
                    (_, error) => Services.Logger.WriteException(error));
            }
            var anchors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var indexedJobs = referenceBatchJobs.Select((job, index) => (job, index)).ToArray();
            var replicationJobs = indexedJobs
                .Where(entry => entry.job.Replicate).ToArray();
            var variationJobs = indexedJobs
                .Where(entry => !entry.job.Replicate).ToArray();
            PhotoBatchPreparationLoop.Result result;
            // The two-phase path needs both kinds of job; with only one kind, every job is
            // prepared in one pass without anchors.
            if (referenceBatchV2 && replicationJobs.Length > 0 && variationJobs.Length > 0)
            {
                var replicationResult = await PrepareForBatch(
                    replicationJobs,
                    _ => null);
                ViewModel.SubmissionStage = $"复刻已入队 {replicationResult.Submitted} 个任务，正在等待锚图…";
                // Waits for the queued replicate jobs' anchor images, looked up through
                // preparedRecords; jobs that failed to prepare are not in it.
                anchors = await AwaitReplicationAnchorsAsync(
                    replicationJobs,
                    preparedRecords);
                ViewModel.SubmissionStage = $"锚图已就绪 {anchors.Count} 张，正在准备裂变任务…";
                Services.Logger.Write($"参考图批量：复刻锚图已就绪 {anchors.Count}/{replicationJobs.Sum(entry => entry.job.References.Count)} 张" + (anchors.Count == 0 ? "，裂变将按旧合同继续。" : "。"));
                // A variation job's anchor key joins the catalog provider, model id, resource key
                // and its single reference with newlines, lowercased. A job with no matching
                // anchor gets null and so no guard.
                var variationResult = await PrepareForBatch(
                    variationJobs,
                    job => anchors.GetValueOrDefault(
                        (job.Unit.CatalogSource?.Provider + "\n" + job.Unit.CatalogSource?.ModelId + "\n" + job.Unit.CatalogSource?.ResourceKey + "\n" + job.References[0]).ToLowerInvariant()));
                // The phase results are added together so the notice below reports one combined
                // submitted count and one combined failed count.
                result = new PhotoBatchPreparationLoop.Result(
                    replicationResult.Submitted + variationResult.Submitted,
                    replicationResult.Failed + variationResult.Failed);
            }
            else
            {
                result = await PrepareForBatch(indexedJobs, _ => null);
            }
            // The loop also stops at allSelections.Length, so the fallback current-images unit,
            // which has no selection item, is never marked.
            for (var unitIndex = 0; unitIndex < units.Count && unitIndex < allSelections.Length; unitIndex++)
            {
                var unitJobs = referenceBatchJobs.Count(job => job.UnitIndex == unitIndex);
                var prepared = preparedUnits[unitIndex];
                // A unit with no queued job stays unsubmitted and can be resubmitted. A unit with
                // some queued jobs is marked submitted, and any shortfall is recorded as an error
                // on that item.
                if (prepared <= 0 || unitJobs <= 0) continue;
                ViewModel.MarkPhotoBatchSelectionSubmitted(allSelections[unitIndex]);
                if (prepared < unitJobs)
                    allSelections[unitIndex].SetError($"该款 {prepared}/{unitJobs} 个任务已入队，其余失败；已入队任务不会重复，失败部分未创建任务。");
            }
            // The notice always gives the submitted count; when some jobs failed it adds the
            // failed count and says that queued jobs will not repeat.
            ViewModel.SubmitNotice = $"已入队 {result.Submitted} 个参考图拍照任务"
                + (result.Failed > 0 ? $"，{result.Failed} 个任务未入队；已入队部分不会重复，未入队部分未创建任务。" : "，进度和结果请在任务历史查看。");
            App.ViewModel.StatusBar = ViewModel.SubmitNotice;
        }
        catch (OperationCanceledException error) { ViewModel.SubmitError = error.Message; }
        catch (Exception error) { ViewModel.SubmitError = $"参考图批量未完成：{error.Message}"; }
        finally { ViewModel.IsSubmitting = false; }
    }
}
