/*
 * Turns one product unit of a batch into a queued client-shoot job. It works out the style
 * references for the unit, refreshing them per unit in style mode and otherwise falling back to
 * the page's cached style fields. It then picks where the model's identity comes from, builds the
 * framing plan and the batch shot context, and loads catalog evidence for the unit. When a set of
 * conditions holds, it first tries the StyleShootV2 preparer and returns that job if it succeeds.
 * Otherwise it falls back to ClientShootGenerator.PrepareAsync and wraps the prepared shots in a
 * JobRecord. Progress is reported by changing preparing.StatusDetail and pushing it to the view
 * model, and cancellation is always rethrown rather than logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Platform.StyleShootV2;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// index is zero-based and total is the batch size, so log prefixes show index + 1 of total.
    /// The caller's preparing record is changed in place for status updates. It throws
    /// InvalidOperationException when style mode has no selection or no usable reference, when the
    /// unit has no images, or when no identity image can be found and no other identity route
    /// applies.
    /// </summary>
    private async Task<JobRecord> PrepareShootUnitAsync(
        ProductShootUnit unit, int index, int total, string jobId, bool styleMode,
        PhotographySettings settings, IReadOnlyList<PhotoFraming> baseFramingPlan,
        bool identityLook, string? identityLookPath, string? identityLookDescription,
        string? fallbackModelPath, string? fallbackModelId,
        JobRecord preparing, StyleShootV2RunCache? v2RunCache = null,
        StyleOutfitBatchShotLedger? batchShotLedger = null,
        CancellationToken cancellationToken = default)
    {
        // This logger is passed into the V2 helpers so their messages carry the unit's position in
        // the batch. For example, index 2 with total 5 gives the prefix "3/5".
        Action<string> v2ReferenceLog = message =>
            Services.Logger.Write($"批量拍照V2（{index + 1}/{total}）：{message}");

        // The selection comes from page state and is forced to null outside style mode, so later
        // code cannot pick up a stale style by accident.
        var styleSelection = styleMode ? _styleShootSelection : null;
        if (styleMode && styleSelection == null)
            throw new InvalidOperationException("批量按风格拍摄没有选中的风格。");

        preparing.StatusDetail = "正在读取风格参考…";
        ViewModel.UpdateClientShootPreparing(preparing);
        // A public style viewed by anyone who is not signed in as admin hides its private inputs.
        // The public preview path then stands in for them, both in the V2 input and in the input
        // groups built at the end.
        var hideStylePrivateInputs = styleMode && styleSelection!.IsPublic &&
            !CloudAdmin.IsSignedInAsAdmin(Services.Settings);
        var publicStylePreviewPath = hideStylePrivateInputs ? ViewModel.PhotoStylePreviewPath : null;

        // 服饰参考用商品图前几张
        var targetPaths = unit.Paths.Take(6).ToArray();
        // At most the first six product images are used as targets. An empty unit fails here,
        // before any client or network work starts.
        if (targetPaths.Length == 0)
            throw new InvalidOperationException($"「{unit.Name}」没有可用图片。");

        // 风格拍摄：每单刷新一次风格参考；刷新失败时沿用当前参考。
        StyleShootReference? styleShootReference = null;
        // The reference is resolved once per unit. If resolution fails or no client is available,
        // styleShootReference stays null, and each style field below falls back to the matching
        // cached _styleShoot* field. An OperationCanceledException is rethrown so that a cancelled
        // batch stops instead of continuing with the old reference.
        if (styleMode && styleSelection != null)
        {
            // When CreateStyleShootClient returns null, the refresh is skipped silently and the
            // same cached-field fallback applies.
            var client = CreateStyleShootClient();
            if (client != null)
            {
                try
                {
                    var resolvedReference = await StyleShootPreparation.ResolveAsync(
                        client, styleSelection, cancellationToken);
                    styleShootReference = resolvedReference;
                    Services.Logger.Write(
                        $"批量拍照（新合同 {index + 1}/{total}）：风格参考轮换 → {Path.GetFileName(styleShootReference.ReferencePath)}");
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception e)
                {
                    Services.Logger.Write(
                        $"批量拍照（新合同 {index + 1}/{total}）：风格参考轮换失败，沿用当前参考：{e.Message}");
                }
            }
        }

        // Background order: the user's own backgrounds win over style backgrounds, and style
        // backgrounds come from the view model or, if it has none, from the page's cached list.
        var backgroundPaths = ViewModel.PhotoStyleBackgroundPaths.Count > 0
            ? ViewModel.PhotoStyleBackgroundPaths
            : _styleShootBackgroundPaths;
        var userBackgroundPaths = ViewModel.PhotoBackgroundPaths;
        var backgroundReferencePaths = userBackgroundPaths.Count > 0 ? userBackgroundPaths : backgroundPaths;
        // In style mode, a refreshed reference whose file exists is used on its own. Otherwise the
        // view model's reference images are filtered to existing files, keeping one in style mode
        // and all of them in photography-reference mode.
        var styleReferencePaths =
            (styleMode &&
             !string.IsNullOrWhiteSpace(styleShootReference?.ReferencePath) &&
             File.Exists(styleShootReference.ReferencePath))
                ? new[] { styleShootReference.ReferencePath! }
                : ViewModel.StyleReferenceImages
                           .Select(item => item.Path)
                           .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
                           .Take(styleMode ? 1 : int.MaxValue)
                           .ToArray();
        // Each style attribute takes the refreshed reference's value first and the cached page
        // field second. Outside style mode they are null, false or empty, so no style-specific
        // data reaches a photography-reference shoot.
        var styleFullBodyPath = styleMode ? (styleShootReference?.FullBodyReferencePath ?? _styleShootFullBodyPath) : null;
        var styleBodyReferencePath = styleMode ? (styleShootReference?.BodyReferencePath ?? _styleShootBodyReferencePath) : null;
        var styleBodyMetrics = styleMode ? (styleShootReference?.BodyMetrics ?? _styleShootBodyMetrics) : null;
        var styleSuggestedCapture = styleMode
            ? (styleShootReference?.SuggestedCapture ?? _styleShootSuggestedCapture)
            : null;
        var styleSuggestedHeadless = styleMode && (styleShootReference?.SuggestedHeadless ?? _styleShootSuggestedHeadless);
        var styleActionEvidencePaths = styleMode
            ? (styleShootReference?.ActionEvidencePaths ?? _styleShootActionEvidencePaths ?? Array.Empty<string>())
            : Array.Empty<string>();
        var styleCaptureEvidencePath = styleMode
            ? (styleShootReference?.CaptureEvidencePath ?? _styleShootCaptureEvidencePath)
            : null;
        var styleMakeupPath = styleMode
            ? (styleShootReference?.MakeupPath ?? _styleShootMakeupPath)
            : null;
        var styleMakeupDescription = styleMode
            ? (styleShootReference?.MakeupDescription ?? _styleShootMakeupDescription)
            : null;

        // This check runs after the fallbacks, so style mode fails only when neither the refreshed
        // reference nor any view-model image points to an existing file.
        if (styleMode && styleReferencePaths.Length == 0)
            throw new InvalidOperationException("按风格拍摄缺少风格参考图，请重新选择风格。");

        // 创意摘要：按风格库选中的风格生成，或按摄影参考图生成。
        var direction = styleMode
            ? DirectionForSelection(styleSelection)
            : await DirectionForPhotographyReferenceAsync(cancellationToken);

        // The requested count is clamped to 1..30, so 0 becomes 1 and 45 becomes 30.
        var shotCount = Math.Clamp(settings.Photo.Count, 1, 30);

        // Any single source makes this true. The identityLook flag counts by itself, even without
        // an existing file, while the other sources need a real file on disk.
        var hasIdentityImage =
            identityLook ||
            (!string.IsNullOrWhiteSpace(identityLookPath) && File.Exists(identityLookPath)) ||
            (!string.IsNullOrWhiteSpace(fallbackModelPath) && File.Exists(fallbackModelPath)) ||
            (settings.Photo.IdentitySource == ModelPhotoIdentitySource.AnchoredConfirmed &&
             !string.IsNullOrWhiteSpace(settings.Photo.AppearancePath) && File.Exists(settings.Photo.AppearancePath));
        var virtualModel =
            settings.Photo.IdentitySource == ModelPhotoIdentitySource.RandomVirtual;
        // 无头风格图且没有任何身份图时，保留商品图自带的模特。
        bool productKeep = !virtualModel && styleMode && styleSuggestedHeadless && !hasIdentityImage;
        // productKeep means a headless style suggestion with no identity image and no virtual
        // model, so the model already in the product images is kept. Identity look is used only
        // when productKeep is false and its file exists.
        var useIdentityLook = identityLook && !productKeep &&
            !string.IsNullOrWhiteSpace(identityLookPath) && File.Exists(identityLookPath);
        // CurrentLook is treated as ProductImage for the rest of this method, including the source
        // stored on the job.
        var effectiveIdentitySource = settings.Photo.IdentitySource == ModelPhotoIdentitySource.CurrentLook
            ? ModelPhotoIdentitySource.ProductImage
            : settings.Photo.IdentitySource;
        string? identityModelPath = null;
        string? outfitIdentityPath = null;
        // Priority is virtual model first, then identity look, then anchored or product-derived
        // identity. When productKeep is true, both identity paths stay null on purpose.
        if (virtualModel)
        {
            identityModelPath = null;
            outfitIdentityPath = null;
            effectiveIdentitySource = ModelPhotoIdentitySource.RandomVirtual;
        }
        else if (useIdentityLook)
        {
            effectiveIdentitySource = ModelPhotoIdentitySource.AnchoredConfirmed;
            identityModelPath = identityLookPath;
        }
        else if (!productKeep)
        {
            // For an anchored source, AppearancePath is used if the file exists, otherwise
            // fallbackModelPath. If both are missing the path stays empty, and the check below
            // throws.
            if (effectiveIdentitySource == ModelPhotoIdentitySource.AnchoredConfirmed)
            {
                // 用户明确采用当前模特身份。服装图路径只决定商品，不能偷换真实模特。
                identityModelPath = !string.IsNullOrWhiteSpace(settings.Photo.AppearancePath) &&
                                 File.Exists(settings.Photo.AppearancePath)
                    ? settings.Photo.AppearancePath
                    : fallbackModelPath;
            }
            else
            {
                // 商品图身份也必须按完整头部裁切后派生。
                outfitIdentityPath = ModelPhotoBatchSettings.FindOutfitIdentity(targetPaths);
                // FindOutfitIdentity picks one of the target images. DeriveFaceOnly writes a head
                // crop under cache/photo-identity, and when it returns null the uncropped product
                // image is used instead.
                if (outfitIdentityPath != null)
                {
                    var derived = HeadCrop.DeriveFaceOnly(
                        outfitIdentityPath,
                        Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
                        msg => Services.Logger.Write(msg));
                    identityModelPath = derived ?? outfitIdentityPath;
                }
                else if (!string.IsNullOrWhiteSpace(fallbackModelPath))
                {
                    // When no product image has a usable person, the fallback model is used and
                    // the source switches to AnchoredConfirmed. This makes the anchor, model-id
                    // and job fields below treat the unit as an anchored shoot.
                    identityModelPath = fallbackModelPath;
                    effectiveIdentitySource = ModelPhotoIdentitySource.AnchoredConfirmed;
                }
            }
        }

        // 商品图本就带模特（productKeep）或待命模特图（虚拟模特）——都不缺。
        if (!productKeep && !virtualModel &&
            string.IsNullOrWhiteSpace(identityModelPath))
            throw new InvalidOperationException($"「{unit.Name}」的商品图没有人物，请先选择模特身份。");

        // Each job gets its own folder under client-shoots named by jobId. CreateDirectory does
        // nothing if the folder already exists, so a rerun of the same id reuses it.
        var workDir = Path.Combine(
            AppPaths.RootDirectory, "client-shoots", jobId);
        Directory.CreateDirectory(workDir);

        // A batch of more than one unit gets a per-unit framing plan derived from the base plan,
        // the index and the shot count. A single unit reuses the base plan and gets a null
        // context, so the batch ledger is not consulted.
        var framingPlan = total > 1
            ? StyleOutfitBatchShotPlans.ForUnit(
                baseFramingPlan, index, shotCount)
            : baseFramingPlan;
        var shotContext = total > 1
            ? new StyleOutfitBatchShotContext
            {
                UnitIndex = index,
                UnitCount = total,
                BaseFramingPlan = baseFramingPlan,
                FramingPlan = framingPlan,
                Ledger = batchShotLedger
            }
            : null;
        Services.Logger.Write(total <= 1
            ? $"批量拍照（新合同 1/1）：沿用景别 {string.Join(" / ", framingPlan)}。"
            : $"批量拍照（新合同 {index + 1}/{total}）：本单景别 {string.Join(" / ", framingPlan)}，动作/机位按单独立编排。");

        // Evidence order is style references, then full body, then capture evidence, then action
        // evidence, with the last three only in style mode. Duplicates are removed
        // case-insensitively, keeping the first occurrence.
        var evidencePaths = styleReferencePaths
            .Concat(styleMode && !string.IsNullOrWhiteSpace(styleFullBodyPath)
                ? new[] { styleFullBodyPath! }
                : Array.Empty<string>())
            .Concat(styleMode && !string.IsNullOrWhiteSpace(styleCaptureEvidencePath)
                ? new[] { styleCaptureEvidencePath! }
                : Array.Empty<string>())
            .Concat(styleMode ? styleActionEvidencePaths : Array.Empty<string>())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        preparing.StatusDetail = "正在分析风格和商品，生成逐单拍摄合同…";
        ViewModel.UpdateClientShootPreparing(preparing);
        // The fabric description, fit evidence and buyer-show facts loaded here feed both
        // random-gender resolution and the V2 target facts.
        var (productFabricDescription, productFitEvidence, buyerShowFacts) =
            await LoadCatalogEvidenceAsync(unit.CatalogSource, cancellationToken);

        // 随机虚拟模特：每单按任务 ID 派生一个独立档案，性别按用户意向→参考人物→偏好降级。
        RandomModelProfile? randomHuman = null;
        // A gender index of 1 forces female and 2 forces male. Any other value resolves the gender
        // from the brief's reference person, the fabric description and the stored preference. The
        // seed string is built from jobId, so the same job id gives Create the same input.
        if (virtualModel)
        {
            var preferredGender = GarmentStylingPreferences.GetGender(Services.Settings, null);
            var randomGender = ViewModel.RandomIdentityGenderIndex switch
            {
                1 => "FEMALE",
                2 => "MALE",
                _ => RandomModelProfile.ResolveGender(
                    direction.Brief?.ReferencePersonGender, productFabricDescription, preferredGender)
            };
            randomHuman = RandomModelProfile.Create(
                $"{jobId}|random-identity",
                randomGender);
            Services.Logger.Write(
                $"批量拍照（新合同 {index + 1}/{total}）：随机模特 {randomHuman.Summary}（seed={randomHuman.Seed}）");
        }

        // The anchor is set only for style-mode anchored shoots, which includes units switched to
        // AnchoredConfirmed by the fallback-model branch above.
        var anchor = styleMode &&
            effectiveIdentitySource == ModelPhotoIdentitySource.AnchoredConfirmed
                ? _styleIdentityModel
                : null;

        // 妆容跟随角色身份：身份图或锁定模特保留自身妆容时，不再套用风格图妆容。
        var archiveMakeup = PhotoGroomingGenderPolicy.PreserveSelectedIdentityGrooming(anchor?.Gender, useIdentityLook);
        // A style makeup path is assigned only in style mode with _useStyleMakeup on, and only
        // when neither the identity look nor the preserved identity grooming applies. Outside
        // style mode it is always null.
        var assignedMakeupPath = !(useIdentityLook || archiveMakeup) && (!styleMode || _useStyleMakeup)
            ? (styleMode ? styleMakeupPath : null)
            : null;

        // V2 is tried only when all of these hold: style mode, a freshly resolved reference (not
        // the cached fallback), a supplied run cache, a selection with a public or private part,
        // no productKeep, at most 10 shots, and no body reference. If any condition fails, the
        // code goes straight to the generator path.
        if (styleMode && styleShootReference != null && v2RunCache != null &&
            _styleShootSelection != null &&
            (_styleShootSelection.Public != null || _styleShootSelection.Private != null) &&
            !productKeep &&
            shotCount <= 10 &&
            string.IsNullOrWhiteSpace(styleBodyReferencePath))
        {
            var v2Client = CreateStyleShootClient();
            if (v2Client != null)
            {
                try
                {
                    var productFacts = StyleShootV2TargetFactsResolver.FromFacts(buyerShowFacts, productFabricDescription);
                    var v2IsAccessory = unit.LookBoard;
                    // Image-based intent analysis runs for several targets, look-board units, or
                    // missing or UNKNOWN-role facts. Otherwise the plan is built from catalog
                    // facts alone, which skips the analysis call.
                    var useSemanticTargetAnalysis =
                        targetPaths.Length > 1 ||
                        v2IsAccessory ||
                        productFacts == null ||
                        productFacts.Role == "UNKNOWN";
                    var targetIntent = useSemanticTargetAnalysis
                        ? await StyleShootV2TargetIntentAnalyzer.AnalyzeAsync(
                            targetPaths,
                            v2ReferenceLog,
                            cancellationToken)
                        : null;
                    var targetPlan = StyleShootV2TargetPlanBuilder.Build(
                        targetPaths,
                        v2IsAccessory,
                        targetIntent,
                        legacyRole: productFacts?.Role,
                        legacyCategory: productFacts?.Category,
                        legacyDescription: productFacts?.Description);
                    // V2 identity uses identityModelPath, or outfitIdentityPath when that is null.
                    var identityPath = StyleShootV2IdentityResolver.Resolve(
                        identityModelPath ?? outfitIdentityPath,
                        null,
                        v2ReferenceLog);

                    // V2 needs both a supported target plan and a resolved identity. Otherwise the
                    // reason is logged, falling back to identity-missing when the plan gives no
                    // reason, and the generator path runs.
                    if (targetPlan.Supported && !string.IsNullOrWhiteSpace(identityPath))
                    {
                        var requestedName = $"批量拍照 {index + 1}/{total} · {unit.Name}";
                        // This record exists only to compute the output directory the V2 job would
                        // use. It copies the id, title and count of the V2 request.
                        var requestedJob = new JobRecord
                        {
                            Id = jobId,
                            Title = requestedName,
                            ImageGenerationCount = shotCount
                        };
                        var requestedOriginalDirectory =
                            MediaOutputDirectories.ForClientShootTask(
                                Services.ResolveOutputDirectory(), requestedJob);
                        // Makeup is passed only when the target plan has no LookPath, and its
                        // description is passed only when a makeup path is actually passed.
                        var v2 = await StyleShootV2ComposerPreparer.PrepareAsync(
                            new StyleShootV2ComposerInput(
                                v2Client,
                                ViewModel,
                                styleSelection,
                                styleShootReference,
                                targetPlan,
                                targetPaths,
                                identityPath,
                                jobId,
                                requestedName,
                                requestedOriginalDirectory,
                                Services.JobStore.GetWorkDirectory(jobId),
                                unit.CatalogSource,
                                hideStylePrivateInputs,
                                publicStylePreviewPath,
                                userBackgroundPaths.Count > 0 ? userBackgroundPaths : null,
                                userBackgroundPaths.Count > 0 ? "用户背景" : null,
                                null,
                                userBackgroundPaths.Count > 0
                                    ? StyleShootV2BackgroundSource.UserBackground
                                    : StyleShootV2BackgroundSource.StyleReference,
                                index,
                                shotCount,
                                framingPlan,
                                ViewModel.ImageAspectRatioValue ?? settings.Photo.AspectRatio,
                                settings.Photo.Resolution,
                                ViewModel.PhotoLineSetFor(settings.CaptureMode),
                                null,
                                LookBoard: unit.LookBoard,
                                WhiteBoard: false,
                                MakeupPath: targetPlan.LookPath == null
                                    ? assignedMakeupPath
                                    : null,
                                MakeupDescription: targetPlan.LookPath == null &&
                                    assignedMakeupPath != null
                                    ? styleMakeupDescription
                                    : null,
                                RunCache: v2RunCache,
                                Log: v2ReferenceLog),
                            cancellationToken);
                        // The V2 job is returned unless the idempotency lookup finds a job with
                        // the same inputs whose status is at or below Completed, or is Paused. In
                        // that case the generator path builds a job under this jobId instead.
                        if (v2.Job is JobRecord v2Job)
                        {
                            var existingV2Job = ClientShootIdempotency.FindExisting(
                                Services.JobList, v2Job);
                            if (existingV2Job != null &&
                                (existingV2Job.Status <= JobStatus.Completed ||
                                 existingV2Job.Status == JobStatus.Paused))
                            {
                                Services.Logger.Write(
                                    $"批量拍照V2（{index + 1}/{total}）：相同输入已有任务 {existingV2Job.Id}，回退旧链路。");
                            }
                            else
                            {
                                Services.Logger.Write(
                                    $"批量拍照V2（{index + 1}/{total}）：V2 已准备 {v2Job.ImageGenerationCount} 张，"
                                    + $"{v2Job.ClientShoot?.Shots.FirstOrDefault()?.ReferencePaths.Length ?? 0} 张参考图。");
                                return v2Job;
                            }
                        }
                        else
                        {
                            // When V2 returns no job, its blocking reasons are joined for the log.
                            // If there are none, a generic "not ready" text is logged instead.
                            var v2Blocking = v2.Readiness.BlockingReasons.Count == 0
                                ? "未准备完成" : string.Join("、", v2.Readiness.BlockingReasons);
                            Services.Logger.Write(
                                $"批量拍照V2（{index + 1}/{total}）：V2 不可拍（{v2Blocking}），回退旧链路。");
                        }
                    }
                    else
                    {
                        Services.Logger.Write(
                            $"批量拍照V2（{index + 1}/{total}）：目标/身份不支持 V2"
                            + $"（{targetPlan.UnsupportedReason ?? "identity-missing"}），回退旧链路。");
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception v2Failure)
                {
                    Services.Logger.Write(
                        $"批量拍照V2（{index + 1}/{total}）准备失败，回退旧链路：{v2Failure}");
                }
            }
        }

        // A style identity model id is sent only for anchored style shoots without an identity
        // look. The anchor's ModelId is preferred, then fallbackModelId.
        var styleIdentityModelId = !useIdentityLook &&
            styleMode && effectiveIdentitySource == ModelPhotoIdentitySource.AnchoredConfirmed
                ? (_styleIdentityModel?.ModelId ?? fallbackModelId)
                : null;
        // The random identity is kept when a rerun identity exists or the user fixed a gender
        // (index 1 or 2).
        var keepRandomIdentity = ViewModel.HasRerunRandomIdentity ||
            ViewModel.RandomIdentityGenderIndex is 1 or 2;

        // The arguments are positional, and many are bare literals, so their order must match the
        // generator's signature exactly. The product-identity flag is true only for a ProductImage
        // source with a found outfit identity. The identity-look description is requested when it
        // is blank, and index and index + 1 are both passed.
        var prepared = await ClientShootGenerator.PrepareAsync(
            direction,
            targetPaths,
            "AUTO",          // 按商品自动判断布局，不再手填
            anchor,
            identityModelPath,
            randomHuman?.Gender ?? anchor?.Gender,
            styleReferencePaths,
            workDir,
            jobId,
            message => Services.Logger.Write($"批量拍照（新合同 {index + 1}/{total}）：{message}"),
            cancellationToken,
            null,
            null,
            styleMode ? styleSuggestedCapture : null,
            false,
            false,
            shotCount,
            framingPlan,
            backgroundReferencePaths.FirstOrDefault(),
            styleMode ? styleFullBodyPath : null,
            styleMode ? styleBodyReferencePath : null,
            evidencePaths,
            productKeep,
            unit.LookBoard,
            unit.LookBoard,
            false,
            productFabricDescription,
            !useIdentityLook &&
                effectiveIdentitySource == ModelPhotoIdentitySource.ProductImage &&
                outfitIdentityPath != null,
            useIdentityLook ? null : outfitIdentityPath,
            assignedMakeupPath,
            assignedMakeupPath == null ? null : styleMakeupDescription,
            useIdentityLook ? null : styleMode ? _styleShootSelection?.StyleId : null,
            styleIdentityModelId,
            useIdentityLook,
            useIdentityLook ? identityLookDescription : null,
            useIdentityLook && string.IsNullOrWhiteSpace(identityLookDescription),
            false,
            null,
            styleMode ? styleBodyMetrics : null,
            backgroundReferencePaths,
            index,
            index + 1,
            true,
            productFitEvidence?.AuthorEvidence,
            productFitEvidence?.PromptLock,
            null,
            unit.CatalogSource,
            true,
            ViewModel.PhotoTextCompanions,
            ViewModel.PhotoShotScriptIndex,
            ViewModel.PhotoShotMix,
            ViewModel.PhotoShotWalk,
            ViewModel.PhotoShotHeight,
            null,
            styleShootReference?.OriginalReferencePath ?? _styleShootOriginalReferencePath,
            styleMode,
            styleMode && (styleShootReference?.HalfBodyHeroCrop ?? _styleShootHalfBodyHeroCrop),
            false,
            shotContext,
            false,
            false,
            false,
            null,
            randomHuman?.English,
            randomHuman?.Seed,
            keepRandomIdentity,
            false,
            false,
            true,
            true,
            null,
            null);

        // When the generator returns a different random profile text, the profile is rebuilt from
        // the same seed with the generator's gender, or the original gender if none is given. This
        // keeps the job's random-identity fields in line with what was actually prepared.
        if (randomHuman != null &&
            !string.IsNullOrWhiteSpace(prepared.RandomIdentityProfile) &&
            prepared.RandomIdentityProfile != randomHuman.English)
        {
            randomHuman = RandomModelProfile.Create(
                randomHuman.Seed,
                prepared.RandomIdentityGender ?? randomHuman.Gender);
            Services.Logger.Write(
                $"批量拍照（新合同 {index + 1}/{total}）：场景参考性别覆盖档案 → {randomHuman.Summary}");
        }

        preparing.StatusDetail = "正在整理任务…";
        ViewModel.UpdateClientShootPreparing(preparing);
        // Input groups are built from the distinct references across every prepared shot, compared
        // case-insensitively, together with the target, style, identity, background, makeup and
        // body paths.
        var inputGroups = ClientShootJobSpec.BuildInputGroupsFromReferences(
            prepared.Shots
                .SelectMany(shot => shot.References)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray(),
            targetPaths,
            styleReferencePaths,
            identityModelPath,
            backgroundReferencePaths.FirstOrDefault(),
            styleMode ? "风格参考" : "摄影参考",
            publicStylePreviewPath,
            hideStylePrivateInputs,
            null,
            null,
            assignedMakeupPath,
            backgroundReferencePaths,
            styleMode ? styleBodyReferencePath : null,
            userBackgroundPaths);

        var jobName = $"批量拍照 {index + 1}/{total} · {unit.Name}";
        // ImageGenerationCount follows the prepared shots, which may differ from shotCount. The
        // outfit identity index uses Math.Max to turn a -1 lookup into 0. OutfitSubmission is
        // dropped for random-model jobs with more than one shot. The output directory starts null
        // because it is derived from this record below.
        var job = new JobRecord
        {
            Id = jobId,
            Title = jobName,
            TaskKind = JobTaskKind.ClientShootGenerate,
            ImageGenerationContractVersion = 2,
            ImageGenerationCount = prepared.Shots.Count,
            ImageOutputDirectory = null, // 落到成片分类目录
            WorkDirectory = Services.JobStore.GetWorkDirectory(jobId),
            Status = JobStatus.Queued,
            StatusDetail = "等待拍摄",
            AspectRatioOverride = ViewModel.ImageAspectRatioValue ?? settings.Photo.AspectRatio,
            ImageResolution = settings.Photo.Resolution,
            PhotoLineSet = ViewModel.PhotoLineSetFor(settings.CaptureMode),
            PhotoCaptureMode = settings.CaptureMode,
            PhotoStyleReference = styleMode ? settings.Style : null,
            ImageIdentitySource = effectiveIdentitySource,
            RandomIdentityEnglish = randomHuman?.English ?? "",
            RandomIdentitySummary = randomHuman?.Summary ?? "",
            RandomIdentityGender = randomHuman?.Gender ?? "",
            RandomIdentitySeed = randomHuman?.Seed ?? "",
            ImageOutfitIdentityIndex = effectiveIdentitySource == ModelPhotoIdentitySource.ProductImage &&
                    outfitIdentityPath != null
                ? Math.Max(0, Array.IndexOf(targetPaths, outfitIdentityPath))
                : 0,
            ImageReplicatePose = !styleMode && settings.Photo.Replicate,
            ImageAccessorySource = settings.Photo.AccessorySource,
            PhotoFinish = settings.Photo.PhotoFinish?.Snapshot(),
            StyleToneTargetPath = prepared.ToneTargetPath,
            PhotoBackgroundPaths = userBackgroundPaths.ToList(),
            PhotoTextCompanions = ViewModel.PhotoTextCompanions,
            PhotoShotScript = ViewModel.PhotoShotScriptIndex,
            CatalogSource = unit.CatalogSource,
            ImageFramingPlan = framingPlan.ToList(),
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
                OutfitSubmission = randomHuman != null && prepared.Shots.Count > 1
                    ? null
                    : prepared.OutfitSubmission,
                CaptureLook = prepared.Capture,
                WearingRole = prepared.WearingRole,
                BaseLayer = prepared.BaseLayer,
                TargetPaths = targetPaths.ToList(),
                CompleteOutfitTarget = prepared.CompleteOutfitTarget,
                LookBoardTarget = prepared.LookBoardTarget,
                HidePrivateStyleInputs = hideStylePrivateInputs,
                PublicStylePreviewPath = publicStylePreviewPath,
                StyleMakeupPath = prepared.MakeupPath,
                BodyReferencePath = styleMode ? styleBodyReferencePath : null,
                IdentityLook = prepared.IdentityLook,
                InputGroups = inputGroups
            }
        };

        // The output directory is computed from the finished record and then stored on it. Both
        // the output and work directories are created before returning, so the job can be queued
        // right away.
        var outputDirectory = MediaOutputDirectories.ForClientShootTask(
            Services.ResolveOutputDirectory(), job);
        job.ImageOutputDirectory = outputDirectory;
        Directory.CreateDirectory(outputDirectory);
        Directory.CreateDirectory(job.WorkDirectory);
        return job;
    }
}
