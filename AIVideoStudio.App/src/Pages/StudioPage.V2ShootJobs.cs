/*
 * Runs the V2 style-shoot batch and tracks the resulting client-shoot jobs as task chips.
 * ShootWithV2CoreAsync works through the ready style tiles one at a time. For each tile it
 * resolves an identity image, prepares a job, compares it with existing jobs and enqueues it.
 * Tiles that could not be prepared are returned so the caller can shoot them the ordinary way.
 * LoadTargetFactsAsync and AnalyzeTargetSetIntentAsync query cloud services and return null on any
 * failure, so callers keep their hand-entered data. TrackJob, SelectJob and RestoreTaskStrip share
 * _trackedJobs, _taskChipById, _results and _elapsedTimer. ResubscribeTrackedJobs and
 * UnsubscribeTrackedJobs attach and detach the job change handlers.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Platform.StyleShootV2;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Windows.Graphics.Display;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

/// <summary>买家秀风格拍摄页面：商品素材、风格库与任务/结果区。</summary>
public sealed partial class StudioPage : Page
{
    private bool _identityAuto = true;
    private string _identityPreference = "auto";
    private readonly Dictionary<string, StyleShootReference> _styleReferenceCache = new(StringComparer.Ordinal);
    private HashSet<string> _publishedSourceStyleIds = new(StringComparer.Ordinal);
    private HashSet<string> _publishedReferenceShas = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// This semaphore lets at most four holders in at once.
    /// </summary>
    private readonly SemaphoreSlim _styleThumbnailGate = new(4);
    /// <summary>
    /// This is the user's switch for style-library makeup. When it is off, ShootWithV2CoreAsync
    /// logs that makeup follows the author's grooming instead.
    /// </summary>
    private bool _useStyleMakeup = true;

    public ObservableCollection<StudioTaskChip> TaskChips { get; } = new();

    /// <summary>
    /// Holds the tracked jobs, keyed by job Id with ordinal comparison. TrackJob fills this
    /// dictionary and _taskChipById together, so each tracked job has exactly one chip.
    /// </summary>
    private readonly Dictionary<string, JobItemViewModel> _trackedJobs = new(StringComparer.Ordinal);
    private readonly Dictionary<string, StudioTaskChip> _taskChipById = new(StringComparer.Ordinal);
    /// <summary>
    /// Ticks once a second to refresh the working text. SelectJob runs it only while the selected
    /// job is active.
    /// </summary>
    private readonly DispatcherTimer _elapsedTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Holds the output images of the selected job that existed on disk when it was selected.
    /// </summary>
    private IReadOnlyList<string> _results = Array.Empty<string>();
    private string _materialFingerprint = string.Empty;
    private readonly Dictionary<string, StagePreviewCacheEntry> _stagePreviews = new(StringComparer.OrdinalIgnoreCase);
    private readonly LinkedList<string> _stagePreviewOrder = new();

    public ObservableCollection<StudioMaterialTile> Materials { get; } = new();
    public ObservableCollection<StudioStyleTile> Styles { get; } = new();

    /// <summary>
    /// The composer view model must exist before InitializeComponent, presumably for bindings. If
    /// it does not, the constructor throws instead of building a page without it.
    /// </summary>
    public StudioPage()
    {
        _vm = App.ViewModel?.Composer ?? throw new InvalidOperationException("MainViewModel 尚未初始化。");
        ViewModel = _vm;
        InitializeComponent();
        // The handler is added with handledEventsToo set to true, so double taps reach it even
        // after a grid item has marked the event handled.
        StyleGrid.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler(OnStyleGridDoubleTapped), true);
        StyleGrid.ContainerContentChanging += OnStyleContainerChanging;
        _vm.EnableSubmissionFeedback = true;
        // A resolution index of 0 is raised to 1 on this page. Any other user choice is left
        // alone.
        if (_vm.ImageResolutionIndex == 0) _vm.ImageResolutionIndex = 1;
        if (_vm.IsProductPhoto) _vm.PhotoCaptureModeIndex = 0;
        _vm.PropertyChanged += OnComposerPropertyChanged;
        _elapsedTimer.Tick += (_, _) => UpdateWorkingText();
        ApplyPresetPathsFromEnvironment();
        ApplyPreviewResultsFromEnvironment();
    }

    /// <summary>
    /// Prepares and enqueues one V2 job per ready tile and returns the tiles to shoot through the
    /// non-V2 path. Tiles that are skipped as duplicates, time out or throw are reported in the
    /// status only and are not returned.
    /// </summary>
    private async Task<List<StudioStyleTile>> ShootWithV2CoreAsync(IReadOnlyList<StudioStyleTile> ready, CloudStyleLibraryClient client, int count, string productPath,
        string targetRole, string targetCategory, string productDescription,
        IReadOnlyList<StyleShootV2Companion>? userCompanions = null,
        bool? targetIsComplete = null,
        string? lookPath = null,
        IReadOnlyList<string>? lookSuppliedRoles = null,
        IReadOnlyList<string>? lookOverriddenRoles = null,
        string? lookAuthority = null,
        string? detailPath = null,
        IReadOnlyList<string>? productPaths = null,
        string? productFitLock = null)
    {
        // Without a product image on disk, nothing is attempted and the returned list is empty.
        if (string.IsNullOrWhiteSpace(productPath) || !File.Exists(productPath))
        {
            SetStyleStatus("V2：先添加商品图或整套图");
            return new List<StudioStyleTile>();
        }
        // 「随机素人表达」是明确的模型选择，不能落回当前页面的产品图/模特身份。
        bool wantsRandomIdentity = _vm.ImageIdentityModeIndex == 3;
        // A chosen appearance image takes priority over the identity resolved from the outfit.
        string? appearanceIdentity = _vm.HasAppearanceImage && !string.IsNullOrWhiteSpace(_vm.AppearanceImage.Path)
            ? _vm.AppearanceImage.Path
            : _resolvedOutfitIdentity;
        // A random identity needs no identity path. Otherwise ResolveV2IdentityPath returns null
        // for a missing file, which becomes empty and blocks the whole batch below.
        string identityPath = wantsRandomIdentity ? string.Empty : ResolveV2IdentityPath(appearanceIdentity) ?? string.Empty;
        if (!wantsRandomIdentity && string.IsNullOrWhiteSpace(identityPath))
        {
            SetStyleStatus("V2：没有身份来源，请先选模特或使用带人物的服装图");
            return new List<StudioStyleTile>();
        }

        // The look's grooming counts as already applied when the identity image and the look
        // preview are the same path, compared without case.
        var lookIdentity = _identityLookPreview?.Path;
        bool lookGroomingAlreadyApplied = !wantsRandomIdentity
            && !string.IsNullOrWhiteSpace(appearanceIdentity)
            && !string.IsNullOrWhiteSpace(lookIdentity)
            && string.Equals(appearanceIdentity, lookIdentity, StringComparison.OrdinalIgnoreCase);
        // 选择模型也不是「产品图里的人」。一旦用户主动指定模特，就不能因为当前图片
        // 临时等于 DNA look 而把性别/LOOK 和化妆 grooming 连锁跳过。
        bool modelOptionsApplied = !wantsRandomIdentity
            && !lookGroomingAlreadyApplied
            && _vm.ImageIdentityModeIndex == 1
            && _vm.HasAppearanceImage && !string.IsNullOrWhiteSpace(_vm.AppearanceImage.Path)
            && string.Equals(appearanceIdentity, _vm.AppearanceImage.Path, StringComparison.OrdinalIgnoreCase);
        // The gender policy decides whether the selected identity's own grooming must be kept. It
        // only does so when a look or the chosen model options were applied.
        bool editSelectedIdentityGrooming = !wantsRandomIdentity
            && PhotoGroomingGenderPolicy.PreserveSelectedIdentityGrooming(
                _identityModel?.Gender,
                lookGroomingAlreadyApplied || modelOptionsApplied);
        // Style makeup is used only if all five conditions hold. For example, if the user keeps
        // the switch on but supplies a lookPath, it is skipped and the first log message is
        // written.
        bool useStyleMakeup = !wantsRandomIdentity
                                && _useStyleMakeup
                                && lookPath is null
                                && !lookGroomingAlreadyApplied
                                && !editSelectedIdentityGrooming;
        if (!useStyleMakeup)
            Services.Logger.Write(_useStyleMakeup
                ? "风格拍摄V2：用户已指定身份/LOOK/妆发，跳过风格库固定妆发。"
                : "风格拍摄V2：用户取消使用风格妆发，按 author 妆发生成。");

        // _awaitingJob stays set for the whole batch. The outer finally clears it even if an
        // exception escapes the loop.
        _awaitingJob = true;
        RefreshAll();
        // A single run cache serves every tile in this batch, so preparation work is shared across
        // tiles.
        var runCache = new StyleShootV2RunCache();
        var fallbackStyles = new List<StudioStyleTile>();
        try
        {
            foreach (var tile in ready)
            {
                PreviewStyleTile(tile);
                // A private style wins over a public one. A tile with neither is skipped without
                // any status message.
                var styleSelection = tile.Style is { } privateStyle
                    ? StyleShootSelection.Of(privateStyle)
                    : tile.Public is { } publicStyle ? StyleShootSelection.Of(publicStyle) : null;
                if (styleSelection is null) continue;

                // The job Id is "v2-" plus a yyyyMMdd-HHmmss timestamp and the first six hex
                // characters of a GUID. Two tiles started in the same second therefore still get
                // distinct Ids.
                var jobId = $"v2-{DateTimeOffset.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..6]}";
                var title = $"风格拍摄V2 · {tile.Name}";
                RandomModelProfile? randomProfile = null;
                if (wantsRandomIdentity)
                {
                    var gender = GarmentStylingPreferences.GetGender(Services.Settings);
                    var identityGender = RandomModelProfile.ResolveGender(
                        styleSelection.ReferencePersonGender,
                        productDescription,
                        gender);
                    // The seed string contains the job Id, so each tile gets its own random model
                    // profile.
                    randomProfile = RandomModelProfile.Create($"{jobId}|random-identity", identityGender);
                    Services.Logger.Write($"风格拍摄V2：随机模特 {randomProfile.Summary}（seed={randomProfile.Seed}）");
                }
                var outputDirectory = Path.Combine(Services.ResolveOutputDirectory(), "style-v2", jobId);
                var workDirectory = Services.JobStore.GetWorkDirectory(jobId);
                SetStyleStatus($"V2 正在准备「{tile.Name}」…");
                // 单张风格准备卡死(远程解码/下载挂住)不能拖住整批 —— 单张兜底 3 分钟,超时这张
                // 不让任务排入。
                using var tileCts = new CancellationTokenSource(TimeSpan.FromMinutes(3));
                try
                {
                    // Resolving the reference and preparing the job share one three-minute token.
                    // A slow download during either step counts against the same budget.
                    var tileReference = await StyleShootPreparation.ResolveAsync(client, styleSelection, tileCts.Token);
                    var prepared = await StyleShootV2AppPreparer.PrepareAsync(
                        client,
                        _vm,
                        styleSelection,
                        tileReference,
                        identityPath,
                        productPath,
                        targetRole,
                        targetCategory,
                        productDescription,
                        jobId,
                        title,
                        outputDirectory,
                        workDirectory,
                        message => Services.Logger.Write($"风格拍摄V2：{message}"),
                        tileCts.Token,
                        true,
                        userCompanions: userCompanions,
                        targetIsCompleteOverride: targetIsComplete,
                        lookPath: lookPath,
                        lookSuppliedRoles: lookSuppliedRoles,
                        lookOverriddenRoles: lookOverriddenRoles,
                        lookAuthority: lookAuthority,
                        detailPath: detailPath,
                        runCache: runCache,
                        makeupPath: useStyleMakeup ? tile.MakeupPath : null,
                        makeupDescription: useStyleMakeup ? tile.MakeupDescription : null,
                        productPaths: productPaths,
                        randomIdentityProfile: randomProfile?.English,
                        randomIdentitySummary: randomProfile?.Summary,
                        randomIdentityGender: randomProfile?.Gender,
                        randomIdentitySeed: randomProfile?.Seed,
                        productFitLock: productFitLock);
                    // A missing job means readiness found blockers. The tile is added to the
                    // fallback list and its blocking reasons are logged, with a generic phrase if
                    // there are none.
                    if (prepared.Job is not { } job)
                    {
                        var reasons = string.Join("、", prepared.Readiness.BlockingReasons);
                        Services.Logger.Write(
                            $"风格拍摄V2：「{tile.Name}」不可拍（{(reasons.Length == 0 ? "未准备完成" : reasons)}），改用普通风格拍摄。");
                        SetStyleStatus($"「{tile.Name}」{DescribeV2Blockers(prepared.Readiness.BlockingReasons)}，改用普通风格拍摄…");
                        fallbackStyles.Add(tile);
                        continue;
                    }

                    job.CatalogSource = _vm.CurrentCatalogSource;
                    job.PhotoFinish = Services.Settings.PhotoFinish?.Snapshot();
                    // Private style inputs are hidden only for public styles when the user is not
                    // an admin. In that case the public preview path is the only style image
                    // attached to the job.
                    var hidePrivateInputs = tile.Public is not null
                        && !CloudAdmin.IsSignedInAsAdmin(Services.Settings);
                    job.ClientShoot.HidePrivateStyleInputs = hidePrivateInputs;
                    job.ClientShoot.PublicStylePreviewPath = hidePrivateInputs ? tile.PreviewPath : null;
                    // An equivalent earlier job, if one is found, may prevent this job from being
                    // enqueued.
                    var existing = ClientShootIdempotency.FindExisting(Services.JobList, job);
                    if (existing is not null)
                    {
                        // prepare 只生成搭配候选，不会产生任何新图片；这里必须先检查本地候选
                        // 是否仍存在，再用已有终态结果阻断入队。
                        var alreadyGenerated = existing.Status == JobStatus.Completed
                            && existing.ImageOutputPaths.Count(File.Exists)
                                >= Math.Max(1, existing.ImageGenerationCount);
                        // Any status below Completed, or Cancelling, counts as still processing.
                        // The completed check needs as many output files on disk as requested, and
                        // at least one. So a count of 0 needs one file and a count of 4 needs
                        // four.
                        var stillProcessing = existing.Status is < JobStatus.Completed or JobStatus.Cancelling;
                        // If none of the three conditions hold, the earlier job is treated as dead
                        // and the new job is enqueued again.
                        if (alreadyGenerated || stillProcessing || HasRecoverableClientShoot(existing))
                        {
                            SetStyleStatus(alreadyGenerated
                                ? $"V2：相同输入已生成过（{existing.Id}）；如需重拍请先换素材或风格"
                                : stillProcessing
                                    ? $"V2：相同输入已有任务正在处理（{existing.Id}）；请到任务历史查看"
                                    : $"V2：相同输入已有任务待续查（{existing.Id}）；请到任务历史查询已有图片");
                            continue;
                        }
                    }
                    App.ViewModel.EnqueueClientShoot(job);
                    // The summary shows the number of selected outfit items if there are any.
                    // Otherwise it says "look" when only a lookPath and no sheet was used, and
                    // "full set" in all other cases.
                    var outfitInfo = prepared.Outfit.Selected.Count > 0
                        ? $" · {prepared.Outfit.Selected.Count} 件搭配"
                        : (prepared.Outfit.SheetPath is null && lookPath is not null ? " · look 搭配" : " · 整套搭配");
                    SetStyleStatus($"V2 已入队：{job.ImageGenerationCount} 张" + outfitInfo);
                }
                catch (OperationCanceledException) when (tileCts.IsCancellationRequested)
                {
                    // Only this tile's own timeout is caught here. Any other cancellation passes
                    // both filters and leaves the method, after the outer finally has reset
                    // _awaitingJob.
                    var message = $"V2「{tile.Name}」准备超过 3 分钟，已停止；可重试或减少素材/搭配候选。";
                    Services.Logger.Write(message);
                    SetStyleStatus(message);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Any other error is logged with its full details and ends only this tile. The
                    // loop moves on to the next one.
                    Services.Logger.Write($"风格拍摄V2「{tile.Name}」失败：{ex}");
                    SetStyleStatus($"V2「{tile.Name}」失败：{ex.Message}");
                }
                finally
                {
                    // This optional random identity is for one V2 tile only. The remaining
                    // batch tiles keep their own shared model/product/outfit constraints.
                    randomProfile = null;
                }
            }
        }
        finally
        {
            _awaitingJob = false;
            RefreshAll();
        }
        // Only tiles whose preparation produced no job are returned here.
        return fallbackStyles;
    }

    /// <summary>非六视图的身份图改用脸/发特写；六视图身份图原样使用。</summary>
    private string? ResolveV2IdentityPath(string? source)
    {
        // Returns null when the source is empty or missing. The caller treats that as having no
        // identity source.
        if (string.IsNullOrWhiteSpace(source) || !File.Exists(source)) return null;
        if (!IsSixViewIdentity(source)) return FaceOnlyIdentity(source);
        return source;
    }

    /// <summary>
    /// Returns the path unchanged if it is already a face-only or six-view image. Otherwise it
    /// derives a face-and-hair crop into the photo-identity cache. If the crop fails, the original
    /// path is used.
    /// </summary>
    private string? FaceOnlyIdentity(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
        if (IsFaceOnlyIdentity(path) || IsSixViewIdentity(path)
            || HeadCrop.IsLikelySixViewSheet(path))
            return path;
        var faceOnly = HeadCrop.DeriveFaceOnly(
            path,
            Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
            message => Services.Logger.Write(message));
        if (!string.IsNullOrWhiteSpace(faceOnly) && File.Exists(faceOnly))
        {
            Services.Logger.Write("风格拍摄V2：身份图改用脸/发特写，避免原图的帽子、毛领和包被带进成片。");
            return faceOnly;
        }
        return path;
    }

    /// <summary>
    /// This is a six-view identity only if the path equals the recorded six-view path, compared
    /// without case.
    /// </summary>
    private bool IsSixViewIdentity(string path)
        => !string.IsNullOrWhiteSpace(_identitySixViewPath) &&
           string.Equals(_identitySixViewPath, path, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Slashes are normalized first, so Windows paths also match. The photo-identity segment is the
    /// same folder name that FaceOnlyIdentity gives as its cache, so a derived crop is likely
    /// recognized later and not cropped again.
    /// </summary>
    private static bool IsFaceOnlyIdentity(string path) =>
        path.Replace('\\', '/').Contains("/face-only/", StringComparison.OrdinalIgnoreCase)
        || path.Replace('\\', '/').Contains("/photo-identity/", StringComparison.OrdinalIgnoreCase);

    /// <summary>读取商品属性；失败时当作"无事实"，由调用方继续用手填描述。</summary>
    private async Task<(string Role, string ProductDescription, string? Category, string? ProductFitLock)?> LoadTargetFactsAsync()
    {
        // Returns null without a network call when there is no catalog source or no cloud token.
        var source = _vm.CurrentCatalogSource;
        if (source is null) return null;
        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token)) return null;
        // The base URL comes from the environment variable first, then from settings, then from
        // the built-in default.
        var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
                      ?? Services.Settings.CloudBaseUrl
                      ?? "https://cloud-api.example:18444/cloud";
        try
        {
            // The cloud lookup gets four seconds. A timeout goes to the cancellation catch and
            // returns null without logging.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4));
            var api = new CloudGarmentClient(Services.HttpClient, baseUrl, token);
            var root = await api.GetAttributesAsync(source.GarmentId, cts.Token);
            var facts = BuyerShowProductFacts.FromAttributes(root, source.ColorName);
            // Fields are read from a nested "attributes" object if one exists, otherwise from the
            // root.
            var attributes = root.TryGetProperty("attributes", out var nested) &&
                             nested.ValueKind == JsonValueKind.Object ? nested : root;
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(facts.Category)) parts.Add(facts.Category);
            if (facts.Colors.Count > 0) parts.Add(string.Join("/", facts.Colors));
            if (!string.IsNullOrWhiteSpace(facts.Fit)) parts.Add(facts.Fit);
            if (!string.IsNullOrWhiteSpace(facts.Length)) parts.Add(facts.Length);
            var features = Attr("features");
            if (features.Length > 0) parts.Add(features);
            var summary = Attr("summary");
            if (summary.Length > 0) parts.Add(summary);
            // Empty parts are dropped before joining, and the result is cut to 240 characters. If
            // every part is empty, the description is an empty string.
            var description = string.Join("，", parts.Where(part => !string.IsNullOrWhiteSpace(part))) is { Length: > 0 } text
                ? (text.Length > 240 ? text[..240] : text)
                : string.Empty;
            // The role is derived only from the category, because no explicit role is passed.
            var role = StyleShootV2TargetRole.Normalize(null, facts.Category);
            Services.Logger.Write($"风格拍摄V2：商品属性读取成功 role={role}，category={facts.Category}，描述={description}");
            // The fit lock is taken from the size-chart evidence. It stays null when there is no
            // such evidence.
            var fitLock = ProductFitEvidence.FromAttributes(root)?.PromptLock;
            if (!string.IsNullOrWhiteSpace(fitLock))
                Services.Logger.Write("风格拍摄V2：已带入商品尺码表 TARGET FIT LOCK。");
            return (role, description, facts.Category, fitLock);

            // Returns the trimmed string value of the property. Missing properties and values that
            // are not strings give an empty string.
            string Attr(string name) =>
                attributes.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
                    ? value.GetString()?.Trim() ?? string.Empty
                    : string.Empty;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"风格拍摄V2：商品属性读取失败，继续用手填描述：{ex.Message}");
            return null;
        }
    }

    private async Task<TargetSetIntent?> AnalyzeTargetSetIntentAsync(IReadOnlyList<string> targets)
    {
        // An empty target list returns null without contacting billing.
        if (targets.Count == 0) return null;
        try
        {
            var billing = new CloudBillingClient(
                Services.HttpClient, () => Services.Settings, message => Services.Logger.Write(message));
            // Both calls use CancellationToken.None, so unlike LoadTargetFactsAsync there is no
            // timeout here.
            var options = await billing.GetAnalysisOptionsAsync(CancellationToken.None);
            return await TargetSetIntentAnalyzer.AnalyzeAsync(
                Services.HttpClient, billing, options, Services.Settings.AnalysisOptionId, targets,
                message => Services.Logger.Write(message), CancellationToken.None);
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"风格拍摄V2：目标套图意图分析失败，回退现有逻辑：{ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Decides whether an existing job still holds shots that can be followed up. A job with no
    /// shots is never recoverable. A job with shots and a submitted shot, an unconfirmed submission
    /// or a submission task Id always is. Otherwise the job is recoverable only if some per-shot
    /// task Id is non-empty.
    /// </summary>
    private static bool HasRecoverableClientShoot(JobRecord record)
    {
        var spec = record.ClientShoot;
        if (spec?.Shots is not { Count: > 0 }
            || spec.HasSubmittedOrAuthorizedShot
            || record.ImageSubmissionUnconfirmed
            || !string.IsNullOrWhiteSpace(record.ImageSubmissionTaskId))
        {
            return spec?.Shots is { Count: > 0 };
        }
        return record.ImageShotTaskIds.Values.Any(id => !string.IsNullOrWhiteSpace(id));
    }

    /// <summary>
    /// Calling this more than once for the same job adds no second chip or handler. It does show
    /// the strip again each time.
    /// </summary>
    private void TrackJob(JobItemViewModel job)
    {
        var id = job.Record.Id;
        if (string.IsNullOrWhiteSpace(id)) return;
        if (!_trackedJobs.ContainsKey(id))
        {
            _trackedJobs[id] = job;
            job.PropertyChanged += OnJobPropertyChanged;
            var chip = new StudioTaskChip(job);
            _taskChipById[id] = chip;
            TaskChips.Add(chip);
        }
        if (TaskStrip is not null) TaskStrip.Visibility = Visibility.Visible;
    }

    private void SelectJob(JobItemViewModel job)
    {
        TrackJob(job);
        _job = job;
        // This is a snapshot. Files written later reach _results only through the refresh calls
        // below.
        _results = job.Record.ImageOutputPaths.Where(File.Exists).ToArray();
        _resultIndex = 0;
        // For an active job, elapsed time is counted from its creation. For a finished one the
        // clock starts now and the timer stays stopped.
        _workingSince = job.IsActive ? job.Record.CreatedAt : DateTimeOffset.Now;
        if (job.IsActive) _elapsedTimer.Start(); else _elapsedTimer.Stop();
        // Exactly the chip whose job Id matches is marked selected. All other chips are cleared.
        foreach (var chip in TaskChips) chip.IsSelected = string.Equals(chip.JobId, job.Id, StringComparison.Ordinal);
        RememberShotJob(job);
        RefreshAll();
        // Both refreshes are started without being awaited, so SelectJob returns at once.
        _ = RefreshFromJobAsync();
        _ = ShowStageImageAsync();
    }

    private void RefreshTaskChip(JobItemViewModel job)
    {
        if (_taskChipById.TryGetValue(job.Record.Id, out var chip)) chip.Refresh(job);
    }

    /// <summary>
    /// The button's Tag carries the job Id. Clicks on jobs that are no longer tracked do nothing.
    /// </summary>
    private void OnTaskChipClick(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string jobId } && _trackedJobs.TryGetValue(jobId, out var job))
            SelectJob(job);
    }

    /// <summary>
    /// Restores at most six image client-shoot jobs, the latest by creation time, keeping those
    /// that are active or match the remembered Id.
    /// </summary>
    private void RestoreTaskStrip()
    {
        var jobs = App.ViewModel?.Jobs;
        if (jobs is null) return;
        var remembered = ReadShotJobId();
        var recent = jobs
            .Where(job => job.Record.ClientShoot is not null && job.IsImageTask)
            // 只恢复活动中或上次记录的现场任务。
            .Where(job => job.IsActive || string.Equals(job.Id, remembered, StringComparison.Ordinal))
            .OrderBy(job => job.Record.CreatedAt)
            .TakeLast(6)
            .ToArray();
        foreach (var job in recent) TrackJob(job);
        // A job is auto-selected only when none is selected. The remembered job comes first,
        // otherwise the newest restored job.
        if (_job is not null || recent.Length == 0) return;
        SelectJob(recent.FirstOrDefault(job => string.Equals(job.Id, remembered, StringComparison.Ordinal))
            ?? recent[^1]);
    }

    /// <summary>
    /// Removing the handler before adding it keeps each job to one subscription. Removing a handler
    /// that was never added does nothing.
    /// </summary>
    private void ResubscribeTrackedJobs()
    {
        foreach (var job in _trackedJobs.Values)
        {
            job.PropertyChanged -= OnJobPropertyChanged;
            job.PropertyChanged += OnJobPropertyChanged;
            RefreshTaskChip(job);
        }
    }

    /// <summary>
    /// Only the handlers are detached. The tracked jobs and chips stay, so ResubscribeTrackedJobs
    /// can reattach them.
    /// </summary>
    private void UnsubscribeTrackedJobs()
    {
        foreach (var job in _trackedJobs.Values) job.PropertyChanged -= OnJobPropertyChanged;
    }
}
