/*
 * Runs a style shoot from the studio page: the picked style tiles are filtered and re-resolved,
 * the target images are read for facts and set intent, and tiles with a background plate may first
 * go through ShootWithV2CoreAsync. The tiles gathered after that each get a ClientShoot job, one
 * at a time. Each job is registered as a preparing record, filled in by
 * ClientShootGenerator.PrepareAsync, merged into the final queued record, enqueued and awaited
 * before the next tile starts. The page fields _awaitingJob, _elapsedTimer, _identityModel,
 * _identityLookPreview and _resolvedOutfitIdentity are read or set along the way. A failure before
 * enqueue marks that preparing record failed, and the finally block always clears the busy state.
 */
using System.ComponentModel;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using System.Net.Http;
using System.Text.Json;
using Microsoft.UI.Xaml.Media.Animation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class StudioPage : Page
{
    /// <summary>
    /// The body of a style shoot. It resolves the picked style tiles and works out how the
    /// target images relate, then prepares, queues and waits for one ClientShoot job per tile, one
    /// tile after another.
    /// </summary>
    private async Task ShootWithContractCoreAsync(StudioStyleTile[] _picked)
    {
        var client = CreateStyleClient();
        // Returns silently, with no status message, when no style client can be created or the
        // requested image count is below one.
        if (client is null || _vm.ImageGenerationCount < 1) return;
        var catalogSource = _vm.CurrentCatalogSource;
        // Caps the per-job image count to 1..30, so a requested 45 becomes 30; the same count
        // feeds the framing plan, V2 and every PrepareAsync call.
        var count = Math.Clamp(_vm.ImageGenerationCount, 1, 30);
        var planned = _vm.BuildFramingPlan(count);
        // Tiles that are not ready for the current view model are dropped before any network
        // resolution is attempted.
        var selected = _picked.Where(t => t.IsReady(_vm)).ToArray();
        var valid = new System.Collections.Generic.List<StudioStyleTile>();
        foreach (var tile in selected)
        {
            // Each tile is resolved one after another with force set; only tiles whose resolution
            // reports success go on to the shoot.
            if (await ResolveStyleTileAsync(tile, client, force: true)) valid.Add(tile);
        }
        // Exits before any busy flag or timer is touched, so nothing has to be undone here.
        if (valid.Count == 0)
        {
            SetStyleStatus("没有可用的风格任务。");
            return;
        }
        var v2Targets = V2Targets();
        // Holds when an imported outfit exists and one product image's root path matches the
        // grouped outfit anchor path, ignoring case.
        var resolvedOutfitIdentity = _vm.HasImportedOutfit
            && _vm.ProductImagePaths.Any(path => string.Equals(
                StyleProviderSafety.RootImagePath(path), _vm.GroupedOutfitAnchorPath, StringComparison.OrdinalIgnoreCase));
        var localOutfitBoard = _vm.IsCompleteOutfitTarget || _vm.IsLookBoardTarget || _vm.IsWhiteBoardTarget;
        var completeOutfitTarget = localOutfitBoard || resolvedOutfitIdentity;
        // If at least one tile does not suggest a headless shot, an identity must be ensured
        // first; a false result aborts the whole shoot before any job is created.
        var headlessEligible = valid.Any(tile => !tile.SuggestedHeadless);
        if (headlessEligible && !await EnsureIdentityForShotAsync(v2Targets))
            return;
        // A complete outfit target needs no per-image facts.
        var targetFacts = completeOutfitTarget
            ? null
            : await LoadTargetFactsAsync();
        // Item1 of the facts is the target role; it defaults to UNKNOWN, including when facts were
        // skipped for a complete outfit target.
        var factRole = targetFacts?.Item1 ?? "UNKNOWN";
        // Set intent is analysed only for several targets, a complete outfit, or an UNKNOWN or SET
        // role; a single target with a known role like TOP skips it and intent stays null.
        var intent = v2Targets.Length > 1 || completeOutfitTarget || factRole == "UNKNOWN" || factRole == "SET"
            ? await AnalyzeTargetSetIntentAsync(v2Targets)
            : null;

        // Relies on the enum order: any mode at or below SeparateModels keeps V2 enabled, and a
        // null intent also allows it.
        var v2Supported = intent is null || intent.Mode <= TargetSetMode.SeparateModels;
        // Several targets without an analysed intent cannot be mapped to a primary image, so V2 is
        // turned off.
        if (v2Targets.Length > 1 && intent is null)
            v2Supported = false;
        // Direct mode means the target is used whole: either the intent asks to match identities
        // or the target is a complete outfit.
        var v2Direct = intent?.Mode == TargetSetMode.MatchIdentities || completeOutfitTarget;
        // The intent's primary role wins unless it is empty or UNKNOWN; otherwise SET for direct
        // mode, then the fact role, then UNKNOWN.
        var v2Role = intent?.PrimaryRole is { Length: > 0 } primaryRole && primaryRole != "UNKNOWN"
            ? primaryRole
            : v2Direct ? "SET" : targetFacts?.Item1 ?? "UNKNOWN";
        // PrimaryImage is 1-based: with three targets, 2 picks v2Targets[1]; 0 or 4 falls back to
        // the first target, or an empty string when there are none.
        var v2TargetPath = intent?.PrimaryImage is > 0 and int imageNumber && imageNumber <= v2Targets.Length
            ? v2Targets[imageNumber - 1]
            : v2Targets.FirstOrDefault() ?? "";
        // A non-blank intent description wins; otherwise the fact description (Item2), then a
        // fixed phrase chosen by direct mode.
        var v2TargetDescription = string.IsNullOrWhiteSpace(intent?.PrimaryDescription)
            ? targetFacts?.Item2 ?? (v2Direct ? "the complete outfit in the target reference"
                : "the target product")
            : intent.PrimaryDescription;
        var v2Companions = TargetSetIntentCompanions.Build(intent, v2Targets);
        // The target set's own extra model identity (multi-identity sets).
        var v2Identity = intent?.Mode == TargetSetMode.SeparateModels
            ? v2Targets.FirstOrDefault(path => intent.SecondaryImage == v2Targets.ToList().IndexOf(path) + 1)
            : null;
        // With an intent, the role string is passed on as the gender value; only without an intent
        // does the fact gender (Item3) take part.
        var v2Gender = intent is not null
            ? v2Role
            : targetFacts?.Item3 ?? v2Role;
        string? v2OutfitPath = null;
        IReadOnlyList<string>? v2OutfitRoles = null;
        IReadOnlyList<string>? v2OverriddenRoles = null;
        string? v2OutfitDescription = null;
        // In outfit-from-look mode, the outfit comes from a look reference image rather than the
        // target product.
        if (intent?.Mode == TargetSetMode.OutfitFromLook)
        {
            var stored = intent;
            // Only the first look reference flagged as an identity source is used.
            var lookReference = stored.LookReferences.FirstOrDefault(reference => reference.Identity);
            // A missing identity reference or an out-of-range image number disables V2 instead of
            // indexing outside v2Targets.
            if (lookReference is null || lookReference.Image < 1 || lookReference.Image > v2Targets.Length)
            {
                v2Supported = false;
            }
            else
            {
                // Image is 1-based, like PrimaryImage. Values outside 1..Length turn V2 off
                // above.
                v2OutfitPath = v2Targets[lookReference.Image - 1];
                // The reference's own supplied roles take precedence; the set-wide roles are used
                // only when it supplies none.
                v2OutfitRoles = lookReference.SuppliedRoles.Count > 0
                    ? lookReference.SuppliedRoles : stored.SuppliedRoles;
                v2OverriddenRoles = stored.OverriddenRoles;
                var overridden = v2OverriddenRoles.ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Overridden roles are removed case-insensitively: supplied [TOP, SHOES] with
                // overridden [shoes] leaves [TOP].
                v2OutfitRoles = v2OutfitRoles.Where(role => !overridden.Contains(role)).ToArray();
                // A look reference is not the target itself, so direct use of the whole target is
                // switched off.
                v2Direct = false;
                v2OutfitDescription = "look reference only. Use only the look-supplied outfit roles listed in OUTFIT LOCK; its pose is evidence only. Ignore its background and identity unless it is the identity source.";
            }
        }

        var v2Processed = new HashSet<StudioStyleTile>();
        // Only tiles with a background plate are candidates for the V2 path.
        var v2Tiles = valid.Where(HasStyleBackgroundPlate).ToArray();
        // V2 runs only when it is still supported, CanUseStyleShootV2 accepts the tiles, count and
        // role, and a target path was found.
        if (v2Tiles.Length > 0 && v2Supported
            && CanUseStyleShootV2(v2Tiles, count, v2Role)
            && !string.IsNullOrWhiteSpace(v2TargetPath))
        {
            // Whatever set ShootWithV2CoreAsync returns is what goes into the per-tile loop below
            // from the background-plate tiles.
            v2Processed.UnionWith(await ShootWithV2CoreAsync(v2Tiles, client, count,
                v2TargetPath, v2Role, v2Gender, v2TargetDescription,
                v2Companions,
                v2Direct,
                v2OutfitPath,
                v2OutfitRoles,
                v2OverriddenRoles,
                v2OutfitDescription,
                v2Identity, v2Targets, targetFacts?.Item4));
        }
        else
        {
            // When V2 is not taken, every background-plate tile is left for the per-tile loop.
            v2Processed.UnionWith(v2Tiles);
        }

        // Fact-line tiles are added in every case.
        v2Processed.UnionWith(valid.Where(IsFactLineTile));
        // Filtering valid keeps the user's original tile order; tiles with neither a background
        // plate nor a fact line are not shot here.
        var tiles = valid.Where(v2Processed.Contains).ToArray();
        if (tiles.Length == 0)
            return;

        // Busy state is set only once at least one tile is known to need a job; the finally block
        // resets it.
        _awaitingJob = true;
        _workingSince = DateTimeOffset.Now;
        _elapsedTimer.Start();
        RefreshAll();

        var submitted = new List<JobItemViewModel>();
        // Holds the most recent preparing record so the catch block can mark it failed if
        // preparation throws.
        JobRecord? preparing = null;
        // Reset per tile and set only after enqueue, so a job already queued is never marked
        // failed by the catch block.
        var submitPrepared = false;
        // Identity mode index 3 is what selects the random-model path used throughout the loop.
        var useHeadlessMode = _vm.ImageIdentityModeIndex == 3;
        try
        {
            // Tiles run strictly in sequence: each tile's job is awaited to completion before the
            // next tile is prepared.
            foreach (var tile in tiles)
            {
                PreviewStyleTile(tile);
                var direction = CreativeDirectionFor(tile);
                var productReferences = string.IsNullOrWhiteSpace(tile.ReferencePath)
                    ? Array.Empty<string>() : new[] { tile.ReferencePath };
                // Up to six current image paths serve as targets; with none, every tile is skipped
                // without a status message.
                var bridgeTargets = _vm.AllImagePaths.Take(6).ToArray();
                if (bridgeTargets.Length == 0)
                    continue;

                // Public style tiles hide their private inputs unless the settings show an admin
                // sign-in; only then is the preview path passed on.
                var hidePrivateSource = tile.Public is not null
                    && !CloudAdmin.IsSignedInAsAdmin(Services.Settings);
                var previewPath = hidePrivateSource ? tile.PreviewPath : null;
                // Outside headless mode, the appearance image becomes the editable identity when
                // it has a path.
                var editableIdentityPath = !useHeadlessMode
                    && _vm.HasAppearanceImage
                    && !string.IsNullOrWhiteSpace(_vm.AppearanceImage.Path)
                    ? _vm.AppearanceImage.Path : null;
                string? resolvedIdentityCrop = null;
                // Without an appearance image, the identity falls back to the cached outfit
                // identity or one found among the targets. A face-only crop is cached under
                // cache/photo-identity, and the whole crop is used when no face crop is returned.
                if (!useHeadlessMode && string.IsNullOrWhiteSpace(editableIdentityPath))
                {
                    resolvedIdentityCrop = _resolvedOutfitIdentity
                        ?? ModelPhotoBatchSettings.FindOutfitIdentity(bridgeTargets);
                    if (resolvedIdentityCrop is not null)
                        editableIdentityPath = HeadCrop.DeriveFaceOnly(
                            resolvedIdentityCrop, Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
                            Services.Logger.Write) ?? resolvedIdentityCrop;
                }
                // With no identity source at all, the tile is logged and skipped before any job
                // record or directory is created.
                if (!useHeadlessMode && string.IsNullOrWhiteSpace(editableIdentityPath))
                {
                    Services.Logger.Write(
                        $"风格拍摄：{tile.Name} 没有身份来源（摄影参考不能当身份），未提交；请选择模特头像后再拍。gate={(_resolvedOutfitIdentity is null ? "null" : Path.GetFileName(_resolvedOutfitIdentity))} targets={bridgeTargets.Length}");
                    SetStyleStatus("「" + tile.Name + "」没有身份：摄影参考不能作为身份，请先选择模特头像。");
                    continue;
                }
                // Fixed to false in this loop, so the checks on it below never change the outcome;
                // headless behaviour comes from useHeadlessMode.
                var headlessIdentity = false;
                // The library model is attached only when an editable identity exists and did not
                // come from an outfit crop.
                var selectedIdentity = editableIdentityPath is null || resolvedIdentityCrop is not null
                    ? null : _identityModel;
                // Holds when the editable identity is the same file as the identity look preview,
                // ignoring case.
                var reuseLookBehindEditableIdentity = !headlessIdentity
                    && _identityLookPreview is { } lookPreview
                    && !string.IsNullOrWhiteSpace(editableIdentityPath)
                    && string.Equals(editableIdentityPath, lookPreview.Path, StringComparison.OrdinalIgnoreCase);
                // Needs identity mode index 1 and an editable identity that is exactly the
                // appearance image path.
                var usesAppearanceImage = !reuseLookBehindEditableIdentity
                    && !headlessIdentity
                    && _vm.ImageIdentityModeIndex == 1
                    && _vm.HasAppearanceImage
                    && !string.IsNullOrWhiteSpace(_vm.AppearanceImage.Path)
                    && string.Equals(editableIdentityPath, _vm.AppearanceImage.Path, StringComparison.OrdinalIgnoreCase);
                var preserveIdentityGrooming = PhotoGroomingGenderPolicy.PreserveSelectedIdentityGrooming(
                    selectedIdentity?.Gender, reuseLookBehindEditableIdentity || usesAppearanceImage);
                // The style's makeup is dropped in headless mode, for the identity look, when the
                // identity's own grooming must be kept, or when style makeup is switched off.
                var makeupReference = useHeadlessMode || reuseLookBehindEditableIdentity || headlessIdentity
                    || preserveIdentityGrooming || !_useStyleMakeup
                    ? null : tile.MakeupPath;

                // The 32-character id without dashes names the work folder, both job records and
                // the seeds below.
                var jobId = Guid.NewGuid().ToString("N");
                RandomModelProfile? jobRandomIdentity = null;
                // In headless mode a random model profile is made per job; its seed text is
                // derived from the job id.
                if (useHeadlessMode)
                {
                    var preferredGender = GarmentStylingPreferences.GetGender(Services.Settings, null);
                    // Reference gender comes from the library style, else the public style, else
                    // an empty string; ResolveGender weighs it with the target description and the
                    // user's preferred gender.
                    var referenceGender = tile.Style is { } selectedStyle
                        ? StyleShootSelection.Of(selectedStyle).ReferencePersonGender
                        : tile.Public is { } selectedPublicStyle
                            ? StyleShootSelection.Of(selectedPublicStyle).ReferencePersonGender : "";
                    jobRandomIdentity = RandomModelProfile.Create($"{jobId}|random-identity",
                        RandomModelProfile.ResolveGender(referenceGender, v2TargetDescription, preferredGender));
                    Services.Logger.Write(FormattableString.Invariant(
                        $"风格拍摄场（新合同）：随机模特 {jobRandomIdentity.Summary}（seed={jobRandomIdentity.Seed}）"));
                }
                // This is the generator's scratch folder; it is separate from the JobStore work
                // directory set on the record.
                var workDirectory = Path.Combine(AppPaths.RootDirectory, "client-shoots", jobId);
                Directory.CreateDirectory(workDirectory);
                SetStyleStatus($"正在准备「{tile.Name}」· {count} 张…");
                // Identity source precedence: headless, then outfit identity crop, then selected
                // model, else none.
                var identitySource = useHeadlessMode
                    ? ModelPhotoIdentitySource.AIGeneratedHeadshot
                    : resolvedIdentityCrop is not null ? ModelPhotoIdentitySource.OutfitIdentity
                    : editableIdentityPath is not null ? ModelPhotoIdentitySource.SelectedModel
                    : ModelPhotoIdentitySource.None;
                // The preparing record is shown in the job list while PrepareAsync runs; its
                // output directory is left null until computed from the record itself.
                var preparingJob = new JobRecord
                {
                    Id = jobId,
                    Title = "拍摄 · " + tile.Name,
                    CatalogSource = catalogSource,
                    TaskKind = JobTaskKind.ClientShoot,
                    ImageGenerationCount = count,
                    ImageOutputDirectory = null,
                    WorkDirectory = Services.JobStore.GetWorkDirectory(jobId),
                    Status = JobStatus.Preparing,
                    StatusDetail = "正在准备「" + tile.Name + "」…",
                    AspectRatioOverride = _vm.ImageAspectRatioValue,
                    ImageResolution = _vm.ImageResolutionValue,
                    PhotoLineSet = _vm.PhotoLineSetFor(PhotoCaptureMode.ModelWorn),
                    ImageGenerationContractVersion = 2,
                    PhotoCaptureMode = PhotoCaptureMode.ModelWorn,
                    ImageIdentitySource = identitySource,
                    ImageOutfitIdentityIndex = Math.Max(0, _vm.ImageOutfitIdentityIndex),
                    RandomIdentityEnglish = jobRandomIdentity?.English ?? "",
                    RandomIdentitySummary = jobRandomIdentity?.Summary ?? "",
                    RandomIdentityGender = jobRandomIdentity?.Gender ?? "",
                    RandomIdentitySeed = jobRandomIdentity?.Seed ?? "",
                    PhotoStyleReference = tile.Reference,
                    PhotoFinish = Services.Settings.PhotoFinish?.Snapshot(),
                    ClientShoot = new ClientShootJobSpec
                    {
                        TargetPaths = bridgeTargets.ToList(),
                        CompleteOutfitTarget = _vm.IsCompleteOutfitTarget || _vm.IsLookBoardTarget,
                        LookBoardTarget = _vm.IsLookBoardTarget,
                        HidePrivateStyleInputs = hidePrivateSource,
                        PublicStylePreviewPath = previewPath,
                        StyleMakeupPath = makeupReference,
                        BodyReferencePath = tile.BodyReferencePath,
                        IdentityLook = reuseLookBehindEditableIdentity,
                        InputGroups = new List<ClientShootInputGroup>()
                    }
                };
                // The output folder is derived from the preparing record, so the record has to
                // exist before this call.
                var outputDirectory = MediaOutputDirectories.ForClientShootTask(
                    Services.ResolveOutputDirectory(), preparingJob);
                preparingJob.ImageOutputDirectory = outputDirectory;
                Directory.CreateDirectory(outputDirectory);
                Directory.CreateDirectory(preparingJob.WorkDirectory);
                // Stored before registration so a later exception in this tile can still find and
                // fail this record.
                preparing = preparingJob;
                submitPrepared = false;
                _vm.RegisterClientShootPreparing(preparingJob);

                // Library style and model ids only apply when the identity does not come
                // from a generated headshot, the identity look or the appearance image.
                var skipLibraryIds = useHeadlessMode || reuseLookBehindEditableIdentity || usesAppearanceImage;
                // Style id precedence: reference style id, then library style id, then public id.
                var styleId = skipLibraryIds
                    ? null
                    : tile.ReferenceStyleId ?? tile.Style?.StyleId ?? tile.Public?.PublicId;
                var modelId = skipLibraryIds ? null : selectedIdentity?.ModelId;
                // Evidence lists product references, the full-body reference, capture evidence and
                // action evidence in that order. Blank single paths are left out, and duplicates
                // are removed ignoring case, keeping the first occurrence.
                var evidenceReferences = productReferences
                    .Concat(string.IsNullOrWhiteSpace(tile.FullBodyReferencePath)
                        ? Array.Empty<string>() : new[] { tile.FullBodyReferencePath })
                    .Concat(string.IsNullOrWhiteSpace(tile.CaptureEvidencePath)
                        ? Array.Empty<string>() : new[] { tile.CaptureEvidencePath })
                    .Concat(tile.ActionEvidencePaths)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                // Positional call: each argument's meaning depends on its position in
                // PrepareAsync's parameter list, so inserting or moving one shifts every later
                // value. Cancellation is not supported here.
                var prepared = await ClientShootGenerator.PrepareAsync(
                    direction,
                    bridgeTargets,
                    "AUTO",
                    selectedIdentity,
                    editableIdentityPath,
                    selectedIdentity?.Gender,
                    productReferences,
                    workDirectory,
                    jobId,
                    message => SetStyleStatus(message),
                    CancellationToken.None,
                    null,
                    null,
                    tile.SuggestedCapture,
                    false,
                    false,
                    count,
                    planned,
                    tile.BackgroundPath,
                    tile.FullBodyReferencePath,
                    tile.BodyReferencePath,
                    evidenceReferences,
                    headlessIdentity,
                    _vm.IsCompleteOutfitTarget || _vm.IsLookBoardTarget,
                    _vm.IsLookBoardTarget,
                    false,
                    null,
                    resolvedIdentityCrop is not null,
                    resolvedIdentityCrop,
                    makeupReference,
                    makeupReference is null ? null : tile.MakeupDescription,
                    styleId,
                    modelId,
                    reuseLookBehindEditableIdentity || usesAppearanceImage,
                    reuseLookBehindEditableIdentity ? _identityLookPreview?.Description : null,
                    usesAppearanceImage,
                    usesAppearanceImage,
                    null,
                    tile.BodyMetrics,
                    null,
                    0,
                    StyleCompanionBinding.StableSeed(new[] { jobId }),
                    false,
                    null,
                    null,
                    null,
                    catalogSource,
                    false,
                    null,
                    0,
                    ViewModel.PhotoShotMix,
                    ViewModel.PhotoShotWalk,
                    ViewModel.PhotoShotHeight,
                    null,
                    tile.OriginalReferencePath,
                    true,
                    tile.HalfBodyHeroCrop,
                    false,
                    null,
                    false,
                    false,
                    false,
                    null,
                    jobRandomIdentity?.English,
                    jobRandomIdentity?.Seed,
                    false,
                    false,
                    false,
                    true,
                    true,
                    null,
                    null);

                // The scene reference may override the random model's gender.
                if (jobRandomIdentity is not null
                    && !string.IsNullOrWhiteSpace(prepared.RandomIdentityProfile)
                    && prepared.RandomIdentityProfile != jobRandomIdentity.English)
                {
                    // The profile is rebuilt with the same seed and the gender PrepareAsync
                    // returned, keeping the old gender if none came back; the preparing record is
                    // updated to match.
                    jobRandomIdentity = RandomModelProfile.Create(jobRandomIdentity.Seed,
                        prepared.RandomIdentityGender ?? jobRandomIdentity.Gender);
                    preparingJob.RandomIdentityEnglish = jobRandomIdentity.English;
                    preparingJob.RandomIdentitySummary = jobRandomIdentity.Summary;
                    preparingJob.RandomIdentityGender = jobRandomIdentity.Gender;
                    preparingJob.RandomIdentitySeed = jobRandomIdentity.Seed;
                    Services.Logger.Write(FormattableString.Invariant(
                        $"风格拍摄场（新合同）：场景参考性别覆盖档案 → {jobRandomIdentity.Summary}（seed={jobRandomIdentity.Seed}）"));
                }

                // Input groups come from the first prepared shot's references, or an empty list
                // when no shots were prepared.
                var inputGroups = ClientShootJobSpec.BuildInputGroupsFromReferences(
                    prepared.Shots.FirstOrDefault()?.References ?? Array.Empty<string>(),
                    bridgeTargets, productReferences, editableIdentityPath, tile.BackgroundPath, "风格参考",
                    previewPath, hidePrivateSource, null,
                    null, makeupReference, null, tile.BodyReferencePath, null);

                // The queued record's image count is the number of shots actually prepared, which
                // can differ from the requested count.
                var job = new JobRecord
                {
                    Id = jobId,
                    PhotoTextCompanions = "",
                    Title = "拍摄 · " + tile.Name,
                    PhotoStyleReference = tile.Reference,
                    TaskKind = JobTaskKind.ClientShoot,
                    ImageIdentitySource = identitySource,
                    RandomIdentityEnglish = jobRandomIdentity?.English ?? "",
                    RandomIdentitySummary = jobRandomIdentity?.Summary ?? "",
                    RandomIdentityGender = jobRandomIdentity?.Gender ?? "",
                    RandomIdentitySeed = jobRandomIdentity?.Seed ?? "",
                    ImageGenerationCount = prepared.Shots.Count,
                    ImageOutputDirectory = outputDirectory,
                    WorkDirectory = Services.JobStore.GetWorkDirectory(jobId),
                    Status = JobStatus.Queued,
                    StatusDetail = "等待拍摄",
                    AspectRatioOverride = _vm.ImageAspectRatioValue,
                    ImageResolution = _vm.ImageResolutionValue,
                    PhotoLineSet = _vm.PhotoLineSetFor(PhotoCaptureMode.ModelWorn),
                    PhotoFinish = Services.Settings.PhotoFinish?.Snapshot(),
                    StyleToneTargetPath = prepared.ToneTargetPath,
                    ClientShoot = new ClientShootJobSpec
                    {
                        Shots = prepared.Shots.Select(shot => new ClientShootShot
                        {
                            Prompt = shot.Prompt,
                            PromptPath = shot.PromptPath,
                            ReferencePaths = shot.References,
                            AspectRatio = shot.AspectRatio,
                            CameraAngle = shot.CameraAngle ?? ""
                        }).ToList(),
                        OutfitSubmission = prepared.OutfitSubmission,
                        CaptureLook = prepared.Capture,
                        WearingRole = prepared.WearingRole,
                        BaseLayer = prepared.BaseLayer,
                        TargetPaths = bridgeTargets.ToList(),
                        CompleteOutfitTarget = prepared.CompleteOutfitTarget,
                        LookBoardTarget = prepared.LookBoardTarget,
                        HidePrivateStyleInputs = hidePrivateSource,
                        PublicStylePreviewPath = previewPath,
                        StyleMakeupPath = prepared.MakeupPath,
                        IdentityLook = prepared.IdentityLook,
                        InputGroups = inputGroups
                    }
                };

                // The finished job data is merged into the already-registered preparing record;
                // that record, not job, is what gets enqueued and awaited.
                ApplyPreparedJob(preparingJob, job);

                // The work directory is created again here in case it was removed during
                // preparation.
                Directory.CreateDirectory(preparingJob.WorkDirectory);
                App.ViewModel.EnqueueClientShoot(preparingJob);
                // From here on the job belongs to the queue, so the catch block no longer marks it
                // failed.
                submitPrepared = true;

                // A null result means no finished job was found for this id; it is logged and not
                // tracked.
                var finished = await WaitForImageJobAsync(preparingJob.Id);
                if (finished is not null)
                {
                    submitted.Add(finished);
                    Services.Logger.Write(FormattableString.Invariant($"风格拍摄场（新合同）：已提交「{tile.Name}」{prepared.Shots.Count} 张，job={preparingJob.Id} capture={prepared.Capture} role={prepared.WearingRole} headless={headlessIdentity}"));
                }
                else
                {
                    Services.Logger.Write($"风格拍摄场（新合同）：「{tile.Name}」提交后未发现新任务。");
                }
            }

            if (submitted.Count > 0)
            {
                // Every finished job is tracked and the first one is selected; the status text
                // depends on whether one or several were submitted.
                foreach (var job in submitted) TrackJob(job);
                SelectJob(submitted[0]);
                App.ViewModel.StatusBar = submitted.Count <= 1
                    ? "已提交风格拍摄任务，成片会出现在下方舞台。"
                    : $"已提交 {submitted.Count} 个风格拍摄任务，成片会出现在任务历史。";
                SetStyleStatus(submitted.Count <= 1 ? string.Empty
                    : $"已提交 {submitted.Count} 个风格，成片在任务历史。");
            }
            else
            {
                SetStyleStatus("没有提交任何风格任务。");
            }
        }
        catch (Exception ex)
        {
            // Only a record still preparing and not yet queued is marked failed; an exception also
            // stops any remaining tiles.
            if (preparing is not null
                && !submitPrepared
                && preparing.Status == JobStatus.Preparing)
            {
                preparing.Status = JobStatus.Failed;
                preparing.StatusDetail = "准备失败";
                preparing.ErrorMessage = ex.Message;
                _vm.UpdateClientShootPreparing(preparing);
            }
            Services.Logger.Write($"风格拍摄场（新合同）提交失败：{ex}");
            App.ViewModel.StatusBar = "拍摄准备失败：" + ex.Message;
        }
        finally
        {
            // Runs on every exit path; the timer stops only if no other work keeps the page busy,
            // and the stage image is reloaded when there are no results to show.
            _awaitingJob = false;
            if (!IsWorking) _elapsedTimer.Stop();
            RefreshAll();
            if (_results.Count == 0) await ShowStageImageAsync();
        }
    }
}
