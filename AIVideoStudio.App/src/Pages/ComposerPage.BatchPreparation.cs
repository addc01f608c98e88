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

    /// <summary>
    /// Prepares and queues unit <paramref name="index"/> of a photo batch through the batch's preparation
    /// (buyer-show work, client shoot, or a clone of the catalog template). The batch's size, which
    /// only its titles show, is the buyer-show work, the job ids or the listed units, whichever it has.
    /// </summary>
    private Task SubmitPhotoBatchUnitAsync(int index, PhotoBatchUnit unit, PhotoBatchSelection selection,
        CatalogPhotoBatchSettings settings, string? template, string[] references, bool styleMode, bool identityLook,
        string identityLookPath, string identityLookDescription, StyleBatchIdentityPlan? styleIdentityPlan,
        List<BuyerShowBatchWork> buyerShowWork, bool buyerShowDesignAction, bool buyerShowAutoStyle, string[] buyerShowPhotos,
        IReadOnlyList<PhotoFraming> baseFramingPlan, StyleOutfitBatchShotLedger batchShotLedger, StyleShootV2RunCache? v2RunCache,
        string[]? batchJobIds, JobRecord[]? preparingJobs, string account, string baseUrl)
    {
        var total = Math.Max(index + 1, buyerShowWork.Count > 0 ? buyerShowWork.Count
            : batchJobIds?.Length ?? preparingJobs?.Length ?? ViewModel.PhotoBatchItems.Count);
        var units = new PhotoBatchUnit[total];
        var selections = new PhotoBatchSelection[total];
        units[index] = unit;
        selections[index] = selection;
        var preparation = new PhotoBatchPreparation
        {
            selections = selections,
            preparationSelections = selections,
            preparationUnits = units,
            productUnitsWithBuyerShow = !unit.BuyerShow && (buyerShowWork.Count > 0 || buyerShowPhotos.Length > 0),
            buyerShowPhotos = buyerShowPhotos,
            buyerShowWork = buyerShowWork,
            buyerShowDesignAction = buyerShowDesignAction,
            buyerShowAutoStyle = buyerShowAutoStyle,
            settings = settings,
            batchJobIds = batchJobIds!,
            useClientShootBatch = batchJobIds is not null,
            styleMode = styleMode,
            styleIdentityPlan = styleIdentityPlan,
            identityLook = identityLook,
            identityLookPath = identityLookPath,
            identityLookDescription = identityLookDescription,
            baseFramingPlan = baseFramingPlan,
            batchShotLedger = batchShotLedger,
            v2RunCache = v2RunCache!,
            template = template ?? "",
            references = references,
            submission = new PhotoBatchSubmission { account = account, baseUrl = baseUrl, page = this, preparingJobs = preparingJobs },
        };
        return preparation.PrepareAsync(index, unit);
    }

    private sealed partial class ReferenceBatchSubmission
    {
        internal void EnsureCurrent() => EnsureSameAccount();
    }

    private sealed partial class ReferenceBatchPreparation
    {
        internal void ReportUnitProgress(int index, int submitted)
        {
            // A unit is done once every one of its jobs has a queued record.
            for (var unit = 0; unit < selections.Length; unit++)
            {
                var selection = selections[unit];
                var total = jobs.Count(new UnitJobFilter { unitIndex = unit }.Matches);
                if (total > 0 && Volatile.Read(ref preparedUnits[unit]) >= total && !selection.Submitted)
                    submission.page.DispatcherQueue.TryEnqueue(() => { if (!selection.Submitted) selection.MarkSubmitted(); });
            }
        }
    }
}
