/*
 * Prepares each job of a reference-image photo batch and queues its finished record, and supplies
 * small helper objects for the composer page's batch and catalog-dialog flows. PrepareAllAsync
 * hands the (job, index) entries to PhotoBatchPreparationLoop, which calls PrepareJobAsync for
 * each entry. Each call either builds a record from a photography creative direction or clones the
 * template for a replicate-style job, then stores it in preparedRecords and counts it against its
 * unit. ReferenceAnchorCollector gathers the output images of finished jobs as anchors until no
 * job is pending. CatalogDialogSession and CatalogPickerState hold the catalog dialog's
 * cancellation sources, mode flags and controls, and size the dialog to the window.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class ReferenceBatchPreparation
    {
        /// <summary>
        /// Builds one job's record and queues it; index points into preparingJobs, the placeholder
        /// shown while preparing, and anchorPath is passed only to the direction-based build.
        /// </summary>
        internal async Task PrepareJobAsync(ReferenceBatchJob job, int index, string anchorPath)
        {
            // EnsureCurrent throws if the submission has gone stale, so repeating it after every
            // await keeps a job from being queued for an abandoned submission.
            submission.EnsureCurrent();
            int count = job.Count;
            (string, ProductFitEvidence, BuyerShowProductFacts) catalogEvidence = default;
            // Without a catalog source the tuple stays default, so its facts and evidence are null
            // and the record fields below fall back to empty strings.
            if (job.Unit.CatalogSource is not null)
                catalogEvidence = await LoadCatalogEvidenceAsync(job.Unit.CatalogSource, CancellationToken.None);
            submission.EnsureCurrent();
            string title = TitleFor(index, job);
            JobRecord preparing = preparingJobs[index];
            // The second argument is true only for reference batch V2 jobs that are not
            // replicates.
            string? faceIdentity = submission.page.ReferenceFaceIdentity(
                job.References, submission.referenceBatchV2 && !job.Replicate);

            JobRecord record;
            // Non-replicate jobs take the photography path when canUseClientShoot is set;
            // replicate jobs, and every job when it is not set, go to the template path.
            if (!job.Replicate & canUseClientShoot)
            {
                preparing.StatusDetail = "正在分析 " + Path.GetFileName(job.References[0]) + " 的动作与摄影方向…";
                submission.page.ViewModel.UpdateClientShootPreparing(preparing);
                submission.page.ViewModel.SubmissionStage =
                    $"任务 {index + 1}/{jobs.Length}：正在分析 {Path.GetFileName(job.References[0])} 的动作与摄影方向…";
                // The direction comes from the job's references and feeds the contract build
                // together with the catalog facts and fit evidence.
                CreativeDirection direction = await submission.page.DirectionForPhotographyReferenceAsync(
                    job.References, CancellationToken.None, null);
                submission.EnsureCurrent();
                preparing.StatusDetail = "正在生成动作与拍摄合同…";
                submission.page.ViewModel.UpdateClientShootPreparing(preparing);
                submission.page.ViewModel.SubmissionStage =
                    $"任务 {index + 1}/{jobs.Length}：正在生成动作与拍摄合同…";
                record = await submission.page.BuildReferenceBatchJobAsync(
                    job, anchorPath, direction, settings, submission.referenceBatchV2, faceIdentity,
                    job.Id, CancellationToken.None, (catalogEvidence.Item1, catalogEvidence.Item2),
                    count, backgroundPaths, index, title);
            }
            else
            {
                preparing.StatusDetail = "正在准备复刻素材…";
                submission.page.ViewModel.UpdateClientShootPreparing(preparing);
                // A target person exists when FindOutfitIdentity finds an outfit identity among
                // the unit's paths; it rules out both per-reference and face identity.
                bool targetPerson = ModelPhotoBatchSettings.FindOutfitIdentity(job.Unit.Paths) != null;
                // Example: a replicate job with three references, identity source Auto and no
                // outfit identity gets per-reference identity, so the job settings below switch to
                // PerReference with no appearance path.
                bool perReferenceIdentity = job.Replicate
                    && job.References.Count > 1
                    && settings.Photo.IdentitySource != ModelPhotoIdentitySource.Specified
                    && settings.Photo.IdentitySource != ModelPhotoIdentitySource.Random
                    && !targetPerson;
                // Example: a non-replicate job with Auto identity and a detected reference face
                // becomes Specified, with the face path as its appearance.
                bool useFace = !perReferenceIdentity
                    && settings.Photo.IdentitySource == ModelPhotoIdentitySource.Auto
                    && faceIdentity != null
                    && !targetPerson;
                // A with-copy of the batch settings carries this job's count, replicate flag and
                // resolved identity, leaving the shared settings unchanged.
                CatalogPhotoBatchSettings jobSettings = settings with
                {
                    Photo = settings.Photo with
                    {
                        Count = count,
                        Replicate = job.Replicate,
                        IdentitySource = perReferenceIdentity
                            ? ModelPhotoIdentitySource.PerReference
                            : useFace ? ModelPhotoIdentitySource.Specified : settings.Photo.IdentitySource,
                        AppearancePath = perReferenceIdentity
                            ? null
                            : useFace ? faceIdentity : settings.Photo.AppearancePath
                    }
                };

                // Record construction, including asset import, runs on the thread pool, and the
                // awaited result becomes this job's record.
                record = await Task.Run(() =>
                {
                    JobRecord created = PhotoBatchDirectory.CloneTemplate(template, title);
                    created.Id = job.Id;
                    created.CreatedAt = DateTimeOffset.Now;
                    created.CatalogSource = job.Unit.CatalogSource;
                    created.CatalogProductFacts = catalogEvidence.Item1 ?? "";
                    created.CatalogFitEvidence = catalogEvidence.Item2?.AuthorEvidence ?? "";
                    created.CatalogFitLock = catalogEvidence.Item2?.PromptLock ?? "";
                    created.PhotoTextCompanions = submission.page.ViewModel.PhotoTextCompanions;
                    jobSettings.Photo.Apply(created, 0);
                    if (jobSettings.Photo.IdentitySource == ModelPhotoIdentitySource.Random)
                    {
                        string preferredGender = GarmentStylingPreferences.GetGender(Services.Settings, null);
                        // Gender index 1 forces female and 2 forces male; any other index resolves
                        // from the catalog product facts and the gender preference in settings.
                        string gender = submission.page.ViewModel.RandomIdentityGenderIndex switch
                        {
                            1 => "FEMALE",
                            2 => "MALE",
                            _ => RandomModelProfile.ResolveGender(catalogEvidence.Item1, preferredGender)
                        };
                        // The random profile is keyed on the job id plus a fixed suffix.
                        RandomModelProfile profile = RandomModelProfile.Create(created.Id + "|random-identity", gender);
                        created.RandomIdentityEnglish = profile.English;
                        created.RandomIdentitySummary = profile.Summary;
                        created.RandomIdentityGender = profile.Gender;
                        created.RandomIdentitySeed = profile.Seed;
                    }
                    // Per-reference identity is assigned here, again after Apply and again after
                    // Import, so the record ends with perReferenceIdentity whatever those calls
                    // write.
                    created.ImageIdentityPerReference = perReferenceIdentity;
                    // Replicate jobs get an empty framing plan; other jobs get a plan built for
                    // count shots.
                    created.ImageFramingPlan = job.Replicate
                        ? new List<PhotoFraming>()
                        : submission.page.ViewModel.BuildFramingPlan(count).ToList();
                    jobSettings.Apply(created);
                    created.ImageIdentityPerReference = perReferenceIdentity;
                    created.ImageOutfitProductIndex = null;
                    created.WorkDirectory = Services.JobStore.GetWorkDirectory(created.Id);
                    created.PhotoBackgroundPaths = backgroundPaths.ToList();
                    // Only standard capture with Auto identity records which unit path serves as
                    // the outfit identity.
                    if (settings.CaptureMode == PhotoCaptureMode.Standard
                        && jobSettings.Photo.IdentitySource == ModelPhotoIdentitySource.Auto)
                    {
                        string outfitIdentity = ModelPhotoBatchSettings.SelectOutfitIdentity(job.Unit.Paths);
                        // IndexOf returns -1 when the selected path is not among the unit's paths,
                        // and Math.Max turns that into index 0.
                        created.ImageOutfitIdentityIndex =
                            Math.Max(0, Array.IndexOf(job.Unit.Paths.ToArray(), outfitIdentity));
                    }
                    ImageTaskAssets.Import(created, job.Unit.Paths, job.References, Array.Empty<string>(),
                        jobSettings.Photo.AppearancePath, null, count, Services.Logger.Write,
                        jobSettings.Photo.Resolution, null);
                    created.ImageIdentityPerReference = perReferenceIdentity;
                    return created;
                });
                // Records from the template path carry contract version 0.
                record.ReferenceBatchContractVersion = 0;
                // The first matching case wins: per-reference, then target person, then a
                // Specified or Random batch source, then a detected face, otherwise headless;
                // Specified settings with a face found still yield "specified".
                record.ImageIdentitySourceKind = perReferenceIdentity ? "reference-per-shot"
                    : targetPerson ? "target-person"
                    : settings.Photo.IdentitySource == ModelPhotoIdentitySource.Specified ? "specified"
                    : settings.Photo.IdentitySource == ModelPhotoIdentitySource.Random ? "random"
                    : faceIdentity != null ? "reference-face"
                    : "headless";
            }

            submission.EnsureCurrent();
            record.StatusDetail = "已提交，等待生成";
            submission.page.ViewModel.QueueReferenceBatchRecord(record);
            // Several preparations write preparedRecords, each under its own job id.
            preparedRecords[job.Id] = record;
            // Interlocked keeps the per-unit prepared count exact when several jobs of one unit
            // finish together.
            Interlocked.Increment(ref preparedUnits[job.UnitIndex]);
        }

        /// <summary>
        /// Runs preparation for every entry through the shared loop, resolving each job's anchor
        /// path with anchorFor right before its PrepareJobAsync call.
        /// </summary>
        internal async Task<PhotoBatchPreparationLoop.Result> PrepareAllAsync(
            Func<ReferenceBatchJob, string> anchorFor,
            IReadOnlyList<(ReferenceBatchJob, int)> entries)
        {
            // The configured job limit is clamped to 1 through 8, so 0 runs one job at a time and
            // 12 runs eight.
            int concurrency = Math.Clamp(Services.Settings.MaxConcurrentJobs, 1, 8);
            return await PhotoBatchPreparationLoop.RunAsync(
                entries,
                (localIndex, entry) => PrepareJobAsync(entry.Item1, entry.Item2, anchorFor(entry.Item1)),
                ReportProgress,
                ReportUnitProgress,
                (localIndex, error) =>
                {
                    // The failure callback gets the entry's position in entries, which maps back
                    // to the job and its preparingJobs index; that placeholder is marked Failed
                    // with the error text and pushed to the view model.
                    Services.Logger.Write("参考图批量素材准备失败：" + error.Message);
                    (ReferenceBatchJob job, int index) = entries[localIndex];
                    JobRecord failed = preparingJobs[index];
                    failed.Status = JobStatus.Failed;
                    failed.StatusDetail = "准备失败";
                    failed.ErrorMessage = error.Message;
                    submission.page.ViewModel.UpdateClientShootPreparing(failed);
                    int unitIndex = job.UnitIndex;
                    // The unit's selection receives the error only when its index lies within
                    // selections.
                    if (unitIndex < selections.Length)
                        selections[unitIndex].SetError(error.Message);
                },
                null,
                default,
                concurrency);
        }
    }

    /// <summary>
    /// Waits for anchor jobs to end: records holds known records, jobsById the watched jobs,
    /// pending the ids not yet finished, found the reference-to-output map, and completion signals
    /// once pending is empty.
    /// </summary>
    private sealed class ReferenceAnchorCollector
    {
        public ConcurrentDictionary<string, JobRecord> records = null!;
        public Dictionary<string, ReferenceBatchJob> jobsById = null!;
        public Dictionary<string, string> found = null!;
        public HashSet<string> pending = null!;
        public TaskCompletionSource completion = null!;

        internal bool IsRecorded((ReferenceBatchJob, int) entry) => records.ContainsKey(entry.Item1.Id);

        internal void Observe(JobRecord record)
        {
            // Records of unknown jobs, and any status other than succeeded, failed or cancelled,
            // are ignored.
            if (!jobsById.TryGetValue(record.Id, out var job)
                || record.Status is not (JobStatus.Succeeded or JobStatus.Failed or JobStatus.Cancelled))
                return;
            // found doubles as the lock for pending, found and completion, so concurrent callers
            // update them together.
            lock (found)
            {
                // Removing from pending turns a repeated notification for the same job into a
                // no-op, so each job's outputs are mapped once.
                if (!pending.Remove(record.Id)) return;
                // Failed and cancelled jobs are mapped too, using whatever ImageOutputPaths they
                // carry.
                foreach (KeyValuePair<string, string> anchor in
                         ReferenceBatchAnchorMap.Map(job.References, record.ImageOutputPaths, null))
                    found[anchor.Key] = anchor.Value;
                // TrySetResult tolerates a completion that is already set.
                if (pending.Count == 0) completion.TrySetResult();
            }
        }

        internal void OnRecordChanged(JobRecord record) => Observe(record);
    }

    /// <summary>
    /// Selects the jobs that belong to one unit index.
    /// </summary>
    private sealed class UnitJobFilter
    {
        public int unitIndex;

        internal bool Matches(ReferenceBatchJob job) => job.UnitIndex == unitIndex;
    }

    /// <summary>
    /// Prefixes log lines with a one-based position within total, so index 2 of 5 shows as 3/5; the
    /// job variants add jobId.
    /// </summary>
    private sealed class BatchLogScope
    {
        public int index;
        public int total;
        public string jobId = "";

        internal void WritePlanning(string message)
            => Services.Logger.Write($"批量拍照V2（{index + 1}/{total}）：" + message);

        internal void WritePreparing(string message)
            => Services.Logger.Write($"批量拍照V2（{index + 1}/{total}）：" + message);

        internal void WriteJob(string message)
            => Services.Logger.Write($"批量拍照V2（{index + 1}/{total}，任务 {jobId}）：" + message);

        internal void WriteContractJob(string message)
            => Services.Logger.Write($"批量拍照（新合同 {index + 1}/{total}，任务 {jobId}）：" + message);
    }

    /// <summary>
    /// State of one catalog dialog: lifetime ends the whole session, token and baseUrl are the
    /// account and endpoint it started with, the flags pick the caller's mode, and the other
    /// sources cancel single requests.
    /// </summary>
    private sealed class CatalogDialogSession
    {
        public CancellationTokenSource lifetime = null!;
        public string? token;
        public string? baseUrl;
        public ComposerPage page = null!;
        public bool photography;
        public bool productVideo;
        public bool videoSources;
        public bool videoBatch;
        public SemaphoreSlim previewGate = null!;
        public CancellationTokenSource previews = null!;
        public CancellationTokenSource styleRequest = null!;
        public CancellationTokenSource request = null!;
        public CancellationTokenSource searchRequest = null!;
        public Action<IReadOnlyList<string>>? longVideoSink;

        /// <summary>
        /// Throws OperationCanceledException when the session was cancelled or when the cloud
        /// account token or base URL no longer matches what was captured.
        /// </summary>
        internal void EnsureCurrent()
        {
            lifetime.Token.ThrowIfCancellationRequested();
            // The base URL resolves from the environment variable, then settings, then a built-in
            // default, and must equal baseUrl exactly.
            if (token != Services.Settings.CloudAccountToken
                || baseUrl != (Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
                    ?? Services.Settings.CloudBaseUrl
                    ?? "https://studio-cloud.example:18444/cloud"))
                throw new OperationCanceledException();
        }

        /// <summary>
        /// The cancel button ends the whole session lifetime, while closing the dialog cancels only
        /// previews.
        /// </summary>
        internal void OnCancelClick(object sender, RoutedEventArgs e) => lifetime.Cancel();

        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => previews.Cancel();

        /// <summary>
        /// Progress can be reported from any thread; on the UI thread the update applies at once,
        /// otherwise it is queued to the dispatcher.
        /// </summary>
        internal void ReportProgress(int completed, int total)
        {
            var update = new CatalogProgressUpdate { Session = this, completed = completed, total = total };
            if (page.DispatcherQueue.HasThreadAccess)
            {
                update.Apply();
                return;
            }
            page.DispatcherQueue.TryEnqueue(update.Apply);
        }
    }

    private sealed partial class CatalogPickerState
    {
        public ComboBox category = null!;
        public ContentDialog dialog = null!;
        public Grid content = null!;
        public Dictionary<string, CancellationTokenSource> materialRequests = null!;
        public ComboBox mode = null!;
        public HashSet<string> selectedProducts = null!;
        public HashSet<string> selectedSkus = null!;
        public Dictionary<string, JsonElement> selectedBoards = null!;
        public ComboBox group = null!;
        public ComboBox style = null!;
        public TextBlock counts = null!;
        public bool loading;
        public int materialLoading;
        public Button all = null!;
        public Button allImages = null!;
        public Button clearImages = null!;
        public List<JsonElement> displayedBoards = null!;
        public Expander selectedPanel = null!;
        public StackPanel selectedList = null!;
        public string? focusedSku;
        public HashSet<string> expandedProducts = null!;
        public string root = "";
        public CloudGarmentClient client = null!;
        public bool rebuildingAssets;
        public GridView assets = null!;
        public int shown;
        public Dictionary<string, List<JsonElement>> materialCache = null!;
        public List<JsonElement> loaded = null!;
        public TextBlock currentSkuTitle = null!;
        public Button moreAssets = null!;
        public ListView products = null!;
        public Grid layout = null!;
        public int selectionEpoch;
        public bool changingStyle;
        public int offset;
        public int version;
        public TextBox search = null!;
        public bool loadSucceeded;
        public Button more = null!;
        public Button retry = null!;
        public TextBlock status = null!;
        public SemaphoreSlim materialGate = null!;
        public CloudGarmentClient materialClient = null!;
        public List<ToggleButton> tabs = null!;
        public int autoTrimmed;
        public string scope = "";
        public CatalogDialogSession session = null!;
        public Func<JsonElement, bool>? boardFilter;
        public Func<JsonElement, bool>? materialFilter;

        /// <summary>
        /// Keeps the dialog 32 px inside the window: a 1000×700 root gives a 968×668 limit and a
        /// 920×472 content grid, while a 200×200 root hits the 280×240 and 240×160 minimums.
        /// </summary>
        internal void FitDialogToWindow()
        {
            double width = Math.Max(280d, session.page.XamlRoot.Size.Width - 32d);
            double height = Math.Max(240d, session.page.XamlRoot.Size.Height - 32d);
            dialog.Resources["ContentDialogMaxWidth"] = width;
            dialog.Resources["ContentDialogMaxHeight"] = height;
            content.Width = Math.Max(240d, width - 48d);
            content.Height = Math.Max(160d, height - 196d);
        }

        internal void OnXamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs args) => FitDialogToWindow();

        /// <summary>
        /// Listens for root size changes only while the dialog is open; closing unsubscribes, so
        /// later resizes no longer refit it.
        /// </summary>
        internal void OnDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
            => session.page.XamlRoot.Changed += OnXamlRootChanged;

        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
            => session.page.XamlRoot.Changed -= OnXamlRootChanged;

        /// <summary>
        /// Cancels every outstanding material request but leaves the entries in the dictionary.
        /// </summary>
        internal void CancelMaterialRequests()
        {
            foreach (CancellationTokenSource materialRequest in materialRequests.Values)
                materialRequest.Cancel();
        }

        /// <summary>
        /// True only in single-video mode with the second mode item selected and neither
        /// photography nor product video active.
        /// </summary>
        internal bool SingleVideoModeSelected()
            => !session.photography
               && !session.productVideo
               && session.page.ViewModel.IsVideoSingle
               && mode.SelectedIndex == 1;

        internal bool PrimaryModeSelected() => !session.productVideo && mode.SelectedIndex == 0;

        /// <summary>
        /// Product video allows four product images, so three existing images leave 1 and six leave
        /// 0; otherwise the full reference capacity applies, unless video sources are added outside
        /// single-video mode, which subtracts the images already present.
        /// </summary>
        internal int RemainingCapacity()
        {
            if (!session.productVideo)
            {
                if (!session.videoSources || SingleVideoModeSelected())
                    return session.page.ViewModel.CatalogReferenceCapacity;
                return Math.Max(0, session.page.ViewModel.CatalogReferenceCapacity
                    - session.page.ViewModel.AllImagePaths.Count);
            }
            return Math.Max(0, 4 - session.page.ProductVideo.ProductImages.Count);
        }

        /// <summary>
        /// Derives the product and SKU sets from selectedBoards, so two boards of one product add a
        /// single product entry.
        /// </summary>
        internal void RebuildSelectionKeys()
        {
            selectedProducts.Clear();
            selectedSkus.Clear();
            foreach (JsonElement board in selectedBoards.Values)
            {
                string productId = CatalogText(board, "garment_id");
                selectedProducts.Add(productId);
                selectedSkus.Add(CatalogSkuSelection.SkuKey(productId, CatalogText(board, "catalog_sku_color")));
            }
        }

        /// <summary>
        /// Returns an empty string when no group item is selected or the item has no tag.
        /// </summary>
        internal string SelectedGroupTag()
            => (group.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
    }
}
