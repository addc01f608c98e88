using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage.Pickers;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.App.Platform.StyleShootV2;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class VoiceLibraryContext
    {
#if false // VoiceLibraryContext is a third copy of the my-voices list; ShowMyVoicesAsync (.MyVoicesDialog) is built
        internal async Task RefreshAsync(string selectedId)
        {
            JsonElement root;
            try
            {
                root = await client.SendAsync(HttpMethod.Get, "my-voices", null, lifetime.Token);
            }
            catch (Exception error) { configured = false; unavailableReason = error is OperationCanceledException ? "音色能力尚未确认，请点击刷新重试。" : error.Message; throw; }
            // A refresh can finish after the page closed or a newer refresh began, so stale
            // results are dropped before they touch the list or the flags.
            if (closed || !IsCurrent()) return;
            configured = WorkflowField(root, "cloneConfigured").ValueKind == JsonValueKind.True;
            // previewCent stays null unless the field is present and numeric.
            previewCent = WorkflowField(root, "previewCent") is var preview && preview.ValueKind == JsonValueKind.Number ? preview.GetInt32() : null;
            list.Items.Clear();
            // A missing or non-array "items" leaves the list empty. Each Tag holds a cloned
            // element so it stays usable after the response is gone.
            if (WorkflowField(root, "items") is { ValueKind: JsonValueKind.Array } items)
                foreach (JsonElement item in items.EnumerateArray())
                    list.Items.Add(new ComboBoxItem { Content = WorkflowText(item, "label"), Tag = item.Clone() });
            // Selection falls back from the requested id, to the previous match, to the first
            // item. It is null when the list is empty.
            list.SelectedItem = list.Items.OfType<ComboBoxItem>().FirstOrDefault(x => WorkflowText((JsonElement)x.Tag!, "id") == selectedId)
                ?? list.Items.OfType<ComboBoxItem>().FirstOrDefault(MatchesPrevious)
                ?? list.Items.OfType<ComboBoxItem>().FirstOrDefault();
            unavailableReason = configured ? "" : "后台尚未配置可提炼音色的 Qwen 接入。暂时只能本地提取和试听。";
        }
#endif
    }

#if false // second copy: ConfirmReferenceBackgroundHasNoPeopleAsync (.AccessoryRemoval.cs) finds the backgrounds with people before a shoot
    private static IReadOnlyList<string> BackgroundPlatesWithPeople(IReadOnlyList<string> backgrounds, string cache)
    {
        return StyleReferenceFaceBlur.BackgroundPlatesWithPeople(backgrounds, cache, Services.Logger.Write);
    }
#endif

#if false // second copy: BuildReferenceBatchJobAsync (.ReferenceJobBuilder.cs) matches the model path against the references with SamePath
    private static Func<string, bool> SameModelPath(string modelPath)
    {
        return path => IsSameModelPath(path, modelPath);
    }
#endif

    private sealed class PhotoBatchSubmission
    {
        public string account = "";
        public string baseUrl = "";
        public ComposerPage page = null!;
        public JobRecord[]? preparingJobs;

        internal void EnsureSameAccount()
        {
            // The check runs before and after every await in preparation. A job prepared under one
            // account or server is never queued under another. Throwing OperationCanceledException
            // leaves unsubmitted selections pending.
            if (account != Services.Settings.CloudAccountToken || baseUrl != PhotoBatchBaseUrl())
                throw new OperationCanceledException("账号已切换，未提交的任务保持待选状态。");
        }

#if false // second copy: ShootPhotoAsync's batch loop (.PhotoShoot.cs) reports its progress through its own callbacks
        internal void ReportPreparing(int current, int total)
        {
            page.ViewModel.SubmissionStage = $"正在准备 {current}/{total} 个任务…";
        }
#endif

#if false // second copy: ShootPhotoAsync's batch loop (.PhotoShoot.cs) reports its progress through its own callbacks
        internal void ReportProgress(int current, int total)
        {
            page.ViewModel.AdvanceSubmissionProgress(current);
        }
#endif
    }

    private sealed class PhotoBatchPreparation
    {
        public PhotoBatchSelection[] selections = null!;
        public bool productUnitsWithBuyerShow;
        public string[] buyerShowPhotos = null!;
        public CatalogPhotoBatchSettings settings = null!;
        public List<BuyerShowBatchWork> buyerShowWork = null!;
        public string[] batchJobIds = null!;
        public PhotoBatchUnit[] preparationUnits = null!;
        public bool styleMode;
        public bool buyerShowDesignAction;
        public bool buyerShowAutoStyle;
        public PhotoBatchSelection[] preparationSelections = null!;
        public bool useClientShootBatch;
        public StyleBatchIdentityPlan? styleIdentityPlan;
        public bool identityLook;
        public string identityLookPath = "";
        public string identityLookDescription = "";
        public IReadOnlyList<PhotoFraming> baseFramingPlan = null!;
        public StyleOutfitBatchShotLedger batchShotLedger = null!;
        public StyleShootV2RunCache v2RunCache = null!;
        public string template = "";
        public string[] references = null!;
        public PhotoBatchSubmission submission = null!;

#if false // second copy: ShootPhotoAsync (.PhotoShoot.cs) takes each work's selection inline
        internal PhotoBatchSelection SelectionFor(BuyerShowBatchWork work)
        {
            return selections[work.SelectionIndex];
        }
#endif

#if false // second copy: ShootPhotoAsync (.PhotoShoot.cs) counts each unit's photos with PhotoTaskOutputCount
        internal int PhotoCountFor(PhotoBatchUnit unit)
        {
            // Buyer-show units ask for 1 to 12 photos. For example, 0 paths gives 1 and 15 paths
            // gives 12.
            return unit.BuyerShow ? Math.Clamp(unit.Paths.Count, 1, 12) : productUnitsWithBuyerShow ? buyerShowPhotos.Length : settings.Photo.Count;
        }
#endif

#if false // second copy: ShootPhotoAsync (.PhotoShoot.cs) builds the batch's preparing records itself
        internal JobRecord CreatePreparingRecord(PhotoBatchUnit unit, int index)
        {
            // buyerShowWork can be shorter than the unit list, and later indices then have no work
            // entry.
            BuyerShowBatchWork? work = index < buyerShowWork.Count ? buyerShowWork[index] : null;
            // The image count follows the same rule as PhotoCountFor, but an explicit work entry
            // takes priority and its photo count is clamped to 1–12.
            return new JobRecord
            {
                Id = batchJobIds[index],
                CreatedAt = DateTimeOffset.Now,
                Title = $"批量拍照 {index + 1}/{preparationUnits.Length} · {unit.Name}",
                TaskKind = JobTaskKind.Image,
                ImageGenerationCount = work is not null ? Math.Clamp(work.Photos.Count, 1, 12) : unit.BuyerShow ? Math.Clamp(unit.Paths.Count, 1, 12) : productUnitsWithBuyerShow ? buyerShowPhotos.Length : settings.Photo.Count,
                WorkDirectory = Services.JobStore.GetWorkDirectory(batchJobIds[index]),
                Status = JobStatus.Preparing,
                StatusDetail = "等待准备",
                AspectRatioOverride = submission.page.ViewModel.ImageAspectRatioValue ?? settings.Photo.AspectRatio,
                ImageResolution = settings.Photo.Resolution,
                PhotoLineSet = submission.page.ViewModel.PhotoLineSetFor(settings.CaptureMode),
                ImageGenerationContractVersion = 2,
                PhotoCaptureMode = settings.CaptureMode,
                PhotoTextCompanions = submission.page.ViewModel.PhotoTextCompanions,
                ImageIdentitySource = settings.Photo.IdentitySource,
                ImageReplicatePose = !styleMode && settings.Photo.Replicate,
                PhotoFinish = settings.Photo.PhotoFinish,
                CatalogSource = unit.CatalogSource
            };
        }
#endif

        /// <summary>
        /// Three paths are tried in order: buyer-show work, client-side shoot, then a clone of the
        /// catalog template. Only the first path that applies runs.
        /// </summary>
        internal async Task PrepareAsync(int index, PhotoBatchUnit unit)
        {
            submission.EnsureSameAccount();
            BuyerShowBatchWork? work = index < buyerShowWork.Count ? buyerShowWork[index] : null;
            if (work is not null || unit.BuyerShow)
            {
                // CancellationToken.None means only the account checks can stop a preparation.
                // preparingJobs must already be set for this index.
                JobRecord buyerShowRecord = await submission.page.PrepareBuyerShowBatchRecordAsync(
                    index, unit, preparationUnits.Length, settings, batchJobIds[index], submission.preparingJobs![index], CancellationToken.None,
                    work?.Photos ?? (productUnitsWithBuyerShow ? buyerShowPhotos : null),
                    work?.Targets ?? (productUnitsWithBuyerShow ? unit.Paths : null),
                    work?.DesignAction ?? (productUnitsWithBuyerShow ? buyerShowDesignAction : default(bool?)),
                    work?.AutoStyle ?? (productUnitsWithBuyerShow ? buyerShowAutoStyle : default(bool?)));
                // Re-checked because the account may have changed during the await.
                submission.EnsureSameAccount();
                submission.page.ViewModel.QueuePhotoBatchRecord(buyerShowRecord, preparationSelections[index]);
                submission.preparingJobs[index].Status = JobStatus.Queued;
                submission.preparingJobs[index].StatusDetail = "已提交，等待生成";
                return;
            }
            if (useClientShootBatch)
            {
                JobRecord styleRecord = await submission.page.PrepareStyleBatchRecordAsync(
                    index, unit, preparationUnits.Length, settings, preparationSelections[index],
                    styleIdentityPlan?.FallbackModelPath, styleIdentityPlan?.FallbackModelId, styleMode,
                    identityLook, identityLookPath, identityLookDescription, baseFramingPlan, batchShotLedger,
                    batchJobIds[index], submission.preparingJobs![index], CancellationToken.None, v2RunCache);
                submission.EnsureSameAccount();
                submission.page.ViewModel.QueuePhotoBatchRecord(styleRecord, preparationSelections[index]);
                submission.preparingJobs[index].Status = JobStatus.Queued;
                submission.preparingJobs[index].StatusDetail = "已提交，等待生成";
                return;
            }
            (string, ProductFitEvidence, BuyerShowProductFacts) catalogEvidence = default;
            if (unit.CatalogSource is not null)
                catalogEvidence = await LoadCatalogEvidenceAsync(unit.CatalogSource, CancellationToken.None);
            submission.EnsureSameAccount();
            // Cloning and asset import run off the UI thread.
            JobRecord record = await Task.Run(() =>
            {
                JobRecord cloned = PhotoBatchDirectory.CloneTemplate(template, $"批量拍照 {index + 1}/{preparationUnits.Length} · {unit.Name}");
                cloned.CatalogSource = unit.CatalogSource;
                cloned.CatalogProductFacts = catalogEvidence.Item1 ?? "";
                cloned.CatalogFitEvidence = catalogEvidence.Item2?.AuthorEvidence ?? "";
                cloned.CatalogFitLock = catalogEvidence.Item2?.PromptLock ?? "";
                settings.Photo.Apply(cloned, 0);
                settings.Apply(cloned);
                // Cleared after both Apply calls, so any product index they set does not survive.
                cloned.ImageOutfitProductIndex = null;
                cloned.WorkDirectory = Services.JobStore.GetWorkDirectory(cloned.Id);
                if (settings.CaptureMode == PhotoCaptureMode.Model && settings.Photo.IdentitySource == ModelPhotoIdentitySource.Outfit)
                {
                    string identity = ModelPhotoBatchSettings.SelectOutfitIdentity(unit.Paths);
                    // IndexOf returns -1 when the identity path is not among the unit's paths, and
                    // that clamps to 0.
                    cloned.ImageOutfitIdentityIndex = Math.Max(0, Array.IndexOf(unit.Paths.ToArray(), identity));
                }
                ImageTaskAssets.Import(cloned, unit.Paths, references, Array.Empty<string>(), settings.Photo.AppearancePath, null, settings.Photo.Count, Services.Logger.Write, settings.Photo.Resolution, null);
                return cloned;
            });
            submission.EnsureSameAccount();
            submission.page.ViewModel.QueuePhotoBatchRecord(record, preparationSelections[index]);
        }

#if false // second copy: ShootPhotoAsync's batch loop (.PhotoShoot.cs) marks a failed unit and its record through ReportPhotoBatchFailure
        internal void ReportFailure(int index, Exception error)
        {
            Services.Logger.Write("批量拍照素材准备失败：" + error.Message);
            preparationSelections[index].SetError(error.Message);
            // preparingJobs may be null or shorter than the selections, so only an existing record
            // is marked failed.
            if (submission.preparingJobs is not null && index < submission.preparingJobs.Length)
            {
                JobRecord failed = submission.preparingJobs[index];
                failed.Status = JobStatus.Failed;
                failed.StatusDetail = "准备失败";
                failed.ErrorMessage = error.Message;
                failed.CompletedAt = DateTimeOffset.Now;
                submission.page.ViewModel.UpdateClientShootPreparing(failed);
            }
        }
#endif
    }

    private sealed partial class ReferenceBatchSubmission
    {
        public string account = "";
        public string baseUrl = "";
        public ComposerPage page = null!;
        public bool referenceBatchV2;

        internal void EnsureSameAccount()
        {
            if (account != Services.Settings.CloudAccountToken || baseUrl != ReferenceBatchBaseUrl())
                throw new OperationCanceledException("账号已切换，未提交的任务保持待选状态。");
        }

#if false // second copy: PrepareAllAsync (.ReferencePreparation.cs) reports the reference batch's progress through ReportProgress
        internal void ReportPreparing(int current, int totalJobs)
        {
            page.ViewModel.SubmissionStage = $"正在准备 {current}/{totalJobs} 个任务…";
        }
#endif
    }

    private sealed partial class ReferenceBatchPreparation
    {
        public ReferenceBatchJob[] jobs = null!;
        public CatalogPhotoBatchSettings settings = null!;
        public JobRecord[]? preparingJobs;
        public bool canUseClientShoot;
        public IReadOnlyList<string> backgroundPaths = null!;
        public string template = "";
        public ConcurrentDictionary<string, JobRecord> preparedRecords = null!;
        public int[] preparedUnits = null!;
        public int submissionCompleted;
        public PhotoBatchSelection[] selections = null!;
        public Dictionary<string, string> anchors = null!;
        public ReferenceBatchSubmission submission = null!;

        internal string TitleFor(int index, ReferenceBatchJob job)
        {
            // Replicate jobs are titled "复刻". Other jobs use the first reference's file name, so
            // References must not be empty. For example, the second of five jobs reads "参考图批量 2/5
            // · name · 裂变 a.jpg".
            string mode = job.Replicate ? "复刻" : "裂变 " + Path.GetFileName(job.References[0]);
            return $"参考图批量 {index + 1}/{jobs.Length} · {job.Unit.Name} · {mode}";
        }

        internal JobRecord CreatePreparingRecord(ReferenceBatchJob job, int index)
        {
            return new JobRecord
            {
                Id = job.Id,
                CreatedAt = DateTimeOffset.Now,
                Title = TitleFor(index, job),
                TaskKind = JobTaskKind.Image,
                ImageGenerationCount = job.Count,
                WorkDirectory = Services.JobStore.GetWorkDirectory(job.Id),
                Status = JobStatus.Preparing,
                StatusDetail = "等待准备",
                AspectRatioOverride = submission.page.ViewModel.ImageAspectRatioValue,
                ImageResolution = settings.Photo.Resolution,
                PhotoLineSet = submission.page.ViewModel.PhotoLineSetFor(PhotoCaptureMode.Model),
                ImageGenerationContractVersion = 2,
                ReferenceBatchContractVersion = submission.referenceBatchV2 && !job.Replicate ? 2 : 0,
                PhotoCaptureMode = PhotoCaptureMode.Model,
                PhotoTextCompanions = submission.page.ViewModel.PhotoTextCompanions,
                ImageIdentitySource = settings.Photo.IdentitySource,
                ImageReplicatePose = job.Replicate,
                PhotoFinish = settings.Photo.PhotoFinish,
                CatalogSource = job.Unit.CatalogSource
            };
        }

        internal void ReportProgress(int current, int totalJobs)
        {
            // Preparations may complete concurrently, so progress comes from an atomic shared
            // counter, and the current and totalJobs arguments are unused.
            submission.page.ViewModel.AdvanceSubmissionProgress(Interlocked.Increment(ref submissionCompleted));
        }

        internal string? AnchorFor(ReferenceBatchJob job)
        {
            // Only jobs with exactly one reference can have an anchor. Other jobs, or a reference
            // with no entry, get null.
            if (job.References.Count != 1 || !anchors.TryGetValue(job.References[0], out string? anchor))
                return null;
            return anchor;
        }
    }
}
