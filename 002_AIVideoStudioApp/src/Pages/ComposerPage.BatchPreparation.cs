using AIVideoStudio.App.Platform.StyleShootV2;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

// The photo and reference batch preparation sessions: the checks and reports their parts call.
public sealed partial class ComposerPage
{
    // A batch runs against the base URL its submission started with; the same resolution as at submit.
    private static string PhotoBatchBaseUrl() => CloudEndpointConfiguration.RequireConfiguredBaseUrl(Services.Settings.CloudBaseUrl);

    private static string ReferenceBatchBaseUrl() => PhotoBatchBaseUrl();

    private static bool IsSameModelPath(string path, string modelPath) =>
        string.Equals(Path.GetFullPath(path), Path.GetFullPath(modelPath), StringComparison.OrdinalIgnoreCase);

    private void EnsureBatchSubmissionStillValid()
    {
        // Leaving the page or a reset of the submission while a quote or dialog is pending stops the batch.
        if (!ViewModel.IsSubmitting || XamlRoot is null)
            throw new OperationCanceledException("批量任务已取消，未提交的任务保持待选状态。");
    }

    private Task<JobRecord> PrepareStyleBatchRecordAsync(int index, PhotoBatchUnit unit, int total,
        CatalogPhotoBatchSettings settings, PhotoBatchSelection selection, string? fallbackModelPath, string? fallbackModelId,
        bool styleMode, bool identityLook, string identityLookPath, string identityLookDescription,
        IReadOnlyList<PhotoFraming> baseFramingPlan, StyleOutfitBatchShotLedger batchShotLedger, string jobId,
        JobRecord preparing, CancellationToken cancellationToken, StyleShootV2RunCache? v2RunCache) =>
        PrepareShootUnitAsync(new ProductShootUnit(unit.Name, unit.Paths, unit.CatalogSource), index, total, jobId, styleMode,
            new PhotographySettings { CaptureMode = settings.CaptureMode, Photo = settings.Photo }, baseFramingPlan,
            identityLook, identityLookPath, identityLookDescription, fallbackModelPath, fallbackModelId,
            preparing, v2RunCache, batchShotLedger, cancellationToken);

    private sealed partial class ReferenceBatchSubmission
    {
        internal void EnsureCurrent() => EnsureSameAccount();

        internal void ReportProgress(int current, int total) => page.ViewModel.AdvanceSubmissionProgress(current);
    }

    private sealed partial class ReferenceBatchPreparation
    {
        internal void ReportUnitProgress(int index, int submitted)
        {
            // A unit is done once every one of its jobs has a queued record.
            for (var unit = 0; unit < selections.Length; unit++)
            {
                var selection = selections[unit];
                var total = jobs.Count(job => job.UnitIndex == unit);
                if (total > 0 && Volatile.Read(ref preparedUnits[unit]) >= total && !selection.Submitted)
                    submission.page.DispatcherQueue.TryEnqueue(() => { if (!selection.Submitted) selection.MarkSubmitted(); });
            }
        }
    }

    private sealed class CatalogProgressUpdate
    {
        public CatalogDialogSession Session = null!;
        public int completed;
        public int total;

        internal void Apply() => App.ViewModel.StatusBar = $"正在读取产品库图片 {completed}/{total}…";
    }

    private sealed partial class abc
    {
        public JobRecord record = null!;
        public VideoBatchPairScope ktd = null!;
        public string? unitAppearance;
    }

    // The batch pair a video batch job is imported from, and the limits of its batch.
    private sealed class VideoBatchPairScope
    {
        public SingleVideoBatchItem pair = null!;
        public VideoBatchLimitsScope ktb = null!;
    }

    private sealed class VideoBatchLimitsScope
    {
        public Services.InputLimits limits = null!;
    }
}
