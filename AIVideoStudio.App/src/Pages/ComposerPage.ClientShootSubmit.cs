/*
 * Turns the composer's photo-shoot settings into a queued client-shoot job, or returns false so
 * that nothing is started when this flow does not apply. The method first copies view-model and
 * page fields into locals and runs cheap checks that can return false before any state changes. It
 * then marks submission begun and, in style mode, may hand off to a style-shoot v2 client.
 * Otherwise it registers a Preparing JobRecord, runs ClientShootGenerator.PrepareAsync, and
 * rewrites the record as Queued before enqueueing it. Cancellation or failure after registration
 * updates that record, and the finally block resets IsPreparingSubmission from IsSubmitting.
 */
using System.IO;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.Effects;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.Graphics.Effects;
using WinRT.Interop;
using AdaptiveTrigger = Microsoft.UI.Xaml.AdaptiveTrigger;
using VisualStateManager = Microsoft.UI.Xaml.VisualStateManager;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Returns false only from the early checks, before any submission UI is begun. Every later
    /// exit returns true, because the click has been handled by a submit, a double-click guard, a
    /// cancel or a reported failure.
    /// </summary>
    private async Task<bool> TrySubmitClientShootAsync(CancellationToken cancellationToken)
    {
        // Declared outside the try and assigned only for a style-mode shoot with no pending buyer
        // show.
        CloudStyleLibraryClient? styleV2Client = null;
        // Product photos and photo batches are not handled here, so this returns before touching
        // the double-click timestamp.
        if (ViewModel.IsProductPhoto || ViewModel.HasPhotoBatch) return false;
        long submitTick = Environment.TickCount64;
        // Double-click guard: with a submission running, a click within 1200 ms of the last is
        // swallowed. Example: last tick 10,000 and now 10,800 gives 800 < 1200, so it returns
        // true; at 11,300 the gap is 1300 and it proceeds. When IsSubmitting is false the gap is
        // ignored.
        if (ViewModel.IsSubmitting && submitTick - Interlocked.Read(ref _lastClientShootSubmitTick) < 1200)
        {
            return true; // 已有任务正在进行或刚发出，静默拦掉"按钮还没刷新就再点一下"。
        }
        // Stored before the remaining early returns, so even a click that later returns false
        // restarts the 1200 ms window.
        Interlocked.Exchange(ref _lastClientShootSubmitTick, submitTick);
        // 供 MemoryLeak 日志分析。
        Services.Logger.Write("照片提交：点击开始生成 · " + Core.Services.CrashDiagnostics.Memory());
        var catalogSource = ViewModel.CurrentCatalogSource;
        var buyerShowPending = ViewModel.PendingBuyerShow;
        // Both buyer-show photo modes need SceneMode "photo". ActionMode "design" selects the
        // design path and any other value selects the photo set, so at most one of the two flags
        // is true.
        var buyerShowDesignAction = buyerShowPending is not null && buyerShowPending.SceneMode == "photo" && buyerShowPending.ActionMode == "design";
        var buyerShowPhotoSet = buyerShowPending is not null && buyerShowPending.SceneMode == "photo" && !buyerShowDesignAction;
        // A style reference alone does not enable style mode when either buyer-show photo mode is
        // active.
        var styleMode = ViewModel.HasPhotoStyleReference && !buyerShowPhotoSet && !buyerShowDesignAction;
        var buyerShowAutoStyle = buyerShowPending?.AutoStyle == true;
        // Only the two buyer-show photo modes read the fixed action paths: blank or missing files
        // are dropped and at most 12 are kept.
        var buyerShowPhotos = (buyerShowPhotoSet || buyerShowDesignAction)
            ? (ViewModel.BuyerShowFixedActionPaths ?? Array.Empty<string>()).Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path)).Take(12).ToArray()
            : Array.Empty<string>();
        var buyerShowLegacyStyling = ViewModel.BuyerShowStyling;
        // A fresh seed per click, consumed only by the buyer-show styling planner further down.
        var buyerShowSeed = Guid.NewGuid().ToString("N");
        if (buyerShowPending is not null) Services.Logger.Write("买家秀：强制拍照线路 C（Seedream）");
        var styleSelection = _styleShootSelection;
        var buyerShowModelGender = ViewModel.AppearanceModelGender;
        // Page fields are read once here, and the awaits below use these locals instead of the
        // fields.
        var (selectionMakeupPath, selectionMakeupDescription, useStyleMakeup, styleOriginalReferencePath, styleFullBodyPath, styleBodyReferencePath, styleCaptureEvidencePath, styleActionEvidencePaths, styleSuggestedCapture) =
            (_styleShootMakeupPath, _styleShootMakeupDescription, _useStyleMakeup, _styleShootOriginalReferencePath, _styleShootFullBodyPath, _styleShootBodyReferencePath, _styleShootCaptureEvidencePath, _styleShootActionEvidencePaths, _styleShootSuggestedCapture);
        // Style backgrounds from the view model win over the cached page list. User backgrounds
        // then override both. Example: no user backgrounds and two style backgrounds give an
        // effective list of those two, with the first as the single background.
        IReadOnlyList<string> styleBackgroundPaths = ViewModel.PhotoStyleBackgroundPaths.Count > 0
            ? ViewModel.PhotoStyleBackgroundPaths
            : _styleShootBackgroundPaths;
        IReadOnlyList<string> userBackgroundPaths = ViewModel.PhotoBackgroundPaths;
        IReadOnlyList<string> effectiveBackgroundPaths = userBackgroundPaths.Count > 0
            ? userBackgroundPaths
            : styleBackgroundPaths;
        var effectiveBackgroundPath = effectiveBackgroundPaths.FirstOrDefault();
        // Buyer-show photo modes start with no background. Only the SceneMode "new" branch can set
        // one later, and that mode never overlaps these two.
        if (buyerShowPhotoSet || buyerShowDesignAction)
        {
            effectiveBackgroundPaths = Array.Empty<string>();
            effectiveBackgroundPath = null;
        }
        // The outfit identity index is floored at 0, so a negative view-model value becomes 0.
        var (identityLookPreview, identityModel, outfitIdentityIndex, selectedCaptureLook, completeOutfitRequested, identityModeIdx) =
            (_identityLookPreview, _styleIdentityModel, Math.Max(0, ViewModel.ImageOutfitIdentityIndex), ViewModel.SelectedImageCaptureLook, ViewModel.IsCompleteOutfitTarget, ViewModel.ImageIdentityModeIndex);
        // Identity mode index 3 picks a random synthetic identity, which the identity-source
        // choice below maps to RandomSynthetic.
        var randomIdentity = identityModeIdx == 3 && !ViewModel.IsProductPhoto;
        // Style mode needs a selected style. Without one, this returns before any submission state
        // is begun.
        if (styleMode && styleSelection is null) return false;
        IReadOnlyList<PhotoFixedActionSource> fixedActions = Array.Empty<PhotoFixedActionSource>();
        // CanUseNormalShootContract fills fixedActions only outside style mode, so in style mode
        // the list stays empty. Either way, failure returns false, and the log line only records
        // that action-library matches exist.
        if (!styleMode && !CanUseNormalShootContract(out fixedActions))
        {
            if (ViewModel.CaptureLibraryActionMatchCount() > 0)
            {
                Services.Logger.Write("拍摄：动作库匹配张数大于 0，继续使用既有图片动作链路（新合同暂不接管动作库）。");
            }
            return false;
        }
        // 公开风格只露脸部参考和公开妆发颜色；衣服/包包等其他文件仍按私有处理。
        var hidePrivateStyleInputs = styleMode && styleSelection?.IsPublic == true && !CloudAdmin.IsSignedInAsAdmin(Services.Settings);
        var publicStylePreview = hidePrivateStyleInputs ? ViewModel.PhotoStylePreviewPath : null;
        var hasIdentitySource = identityLookPreview is not null
            || identityModel is not null
            || ViewModel.HasAppearanceImage;
        // Headless is never used for buyer-show photo modes or random identity. In style mode it
        // follows the style's suggestion, but only when no look preview, identity model or
        // appearance image exists. Otherwise it follows the page's plain-photo flag.
        var headless = !(buyerShowPhotoSet || buyerShowDesignAction)
            && !randomIdentity
            && (styleMode
                ? _styleShootSuggestedHeadless && !hasIdentitySource
                : _plainPhotoHeadless);
        // Accessory selections count only in style mode; other modes pass empty lists.
        var selectedAccessoryPaths = styleMode ? ViewModel.SelectedAccessoryPaths : Array.Empty<string>();
        var selectedAccessories = styleMode ? ViewModel.SelectedAccessories : Array.Empty<SelectedAccessoryImage>();
        var styleAccessoryPaths = styleMode ? ViewModel.ProductImagePaths.Where(EntrySessionHandoff.IsStyleReferenceObject) : Enumerable.Empty<string>();
        // Targets are existing files, deduplicated case-insensitively and capped at 6. Style mode
        // adds only product images that qualify as style reference objects, while normal mode adds
        // every product image. Example: four image paths plus four product paths with one shared
        // path give 7 distinct files, and only the first 6 are kept.
        var targets = styleMode
            ? ViewModel.AllImagePaths.Concat(styleAccessoryPaths).Where(File.Exists)
                .Distinct(StringComparer.OrdinalIgnoreCase).Take(6).ToArray()
            : ViewModel.AllImagePaths
                .Concat(ViewModel.ProductImagePaths).Where(File.Exists)
                .Distinct(StringComparer.OrdinalIgnoreCase).Take(6).ToArray();
        // Nothing to photograph: return false before the submission UI starts.
        if (targets.Length == 0) return false;
        var lookBoardTarget = ViewModel.IsLookBoardTarget;
        var whiteBoardTarget = ViewModel.IsWhiteBoardTarget;
        // A look is active when identity mode 1 is chosen, a look preview exists and the
        // appearance image is that same file (compared case-insensitively).
        var lookActive = !headless
            && ViewModel.ImageIdentityModeIndex == 1
            && identityLookPreview is { } identityLook
            && ViewModel.HasAppearanceImage
            && string.Equals(ViewModel.AppearanceImage.Path, identityLook.Path, StringComparison.OrdinalIgnoreCase);
        // Identity image lock applies when mode 1 has an existing appearance file that is not the
        // active look. It excludes lookActive, so at most one of the two is true.
        var identityImageLock = !lookActive
            && !headless
            && ViewModel.ImageIdentityModeIndex == 1
            && ViewModel.HasAppearanceImage
            && !string.IsNullOrWhiteSpace(ViewModel.AppearanceImage.Path)
            && File.Exists(ViewModel.AppearanceImage.Path);
        // The identity's own grooming is kept when a look is active, or in style mode when the
        // user turned off style makeup or the gender policy asks to keep it. In those cases the
        // style makeup path and description are both dropped.
        var preserveIdentityGrooming = lookActive || (styleMode && (!useStyleMakeup || PhotoGroomingGenderPolicy.PreserveSelectedIdentityGrooming(identityModel?.Gender, false)));
        var styleMakeupPath = preserveIdentityGrooming ? null : (styleMode ? selectionMakeupPath : null);
        var styleMakeupDescription = styleMakeupPath is null ? null : selectionMakeupDescription;
        // Logging only: it records whether fixed makeup is used, missing from the style, or turned
        // off by the user.
        if (styleMode && !lookActive && !identityImageLock)
        {
            var suggested = styleSelection;
            var hasFixedGrooming = suggested?.Public?.Grooming is not null || suggested?.Private?.Grooming is not null;
            var userDemotedFixedGrooming = !useStyleMakeup && !string.IsNullOrWhiteSpace(selectionMakeupPath);
            Services.Logger.Write(!string.IsNullOrWhiteSpace(styleMakeupPath)
                ? "拍照片页（新合同）：使用固定妆发 " + Path.GetFileName(styleMakeupPath) + "。"
                : !userDemotedFixedGrooming
                    ? $"拍照片页（新合同）：风格「{suggested?.Name}」{(hasFixedGrooming ? "声明了固定妆发但没有解析到色板" : "没有固定妆发")}，按 author 妆发继续。"
                    : "拍照片页（新合同）：用户取消使用风格「" + suggested?.Name + "」的固定妆发，按 author 妆发继续。");
        }
        var preparingText = styleMode ? "正在分析风格和商品，请稍候…" : "正在分析人物和服装，请稍候…";
        // In style mode the earlier check guarantees styleSelection is not null. Outside style
        // mode it may still be null at this point.
        var preparingTitle = DraftTitle(styleMode, styleSelection!, buyerShowPhotoSet, buyerShowDesignAction);
        // The requested count is clamped to 1–30, so 0 becomes 1 and 50 becomes 30.
        ViewModel.BeginClientShootSubmission(preparingText, Math.Clamp(ViewModel.ImageGenerationCount, 1, 30));
        // Raised here and recomputed from IsSubmitting in the finally block, whichever way the
        // method exits.
        App.ViewModel.IsPreparingSubmission = true;
        var feedback = ViewModel.BeginClientShootFeedback(preparingTitle);
        if (feedback is not null) feedback.Message = preparingText;
        DismissPrecheckFeedback();
        // These two locals decide what the catch blocks do. Only a job that was registered but not
        // yet enqueued gets marked Canceled or Failed.
        JobRecord? preparingJob = null;
        var enqueued = false;
        try
        {
            // Checked inside the try so the missing-photo case reaches the user through the
            // failure message and feedback.
            if ((buyerShowPhotoSet || buyerShowDesignAction) && buyerShowPhotos.Length == 0)
            {
                throw new VideoStudioException("这批照片已经不在本地，请重新选择照片。", "BuyerShowPhotosMissing");
            }
            // Style files are empty for a photo set and are the buyer photos for a design action.
            // Otherwise they are the existing style reference images, capped at one in style mode
            // and unlimited otherwise.
            var styleFiles = buyerShowPhotoSet ? Array.Empty<string>() : buyerShowDesignAction ? buyerShowPhotos.ToArray() : ViewModel.StyleReferenceImages
                .Select(item => item.Path)
                .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
                .Take(styleMode ? 1 : int.MaxValue)
                .ToArray();
            // The shooting direction comes from the selected style in style mode. Buyer-show modes
            // analyse up to three of their photos, and other modes run the default
            // photography-reference analysis.
            var direction = styleMode
                ? DirectionForSelection(styleSelection)
                : await ((buyerShowPhotoSet || buyerShowDesignAction) // 只看前 3 张做摄影方向，避免长段上传分析
                    ? DirectionForPhotographyReferenceAsync(buyerShowPhotos.Take(3).ToArray(), cancellationToken, styleFiles)
                    : DirectionForPhotographyReferenceAsync(cancellationToken));
            Services.Logger.Write("照片提交：开始准备人物与参考图 · " + Core.Services.CrashDiagnostics.Memory());
            var appearancePath = ViewModel.HasAppearanceImage && !string.IsNullOrWhiteSpace(ViewModel.AppearanceImage.Path)
                ? ViewModel.AppearanceImage.Path : null;
            // The reference photo becomes the identity only in buyer-show modes without random
            // identity. It also needs identity mode 2, no appearance image, or at least one buyer
            // photo that passes the size check.
            var referenceIdentity = (buyerShowPhotoSet || buyerShowDesignAction)
                && !randomIdentity
                && (identityModeIdx == 2 || string.IsNullOrWhiteSpace(appearancePath)
                    || buyerShowPhotos.Any(path => AIVideoStudio.Core.Services.ModelPhotoValidation.IsLargeEnough(path)));
            // When a photo set does not take identity from its reference photos, every fixed
            // action is copied with MaskFace set. That keeps faces in those photos from being
            // carried over.
            if (buyerShowPhotoSet && !referenceIdentity)
            {
                fixedActions = fixedActions.Select(action => action with { MaskFace = true }).ToArray();
            }
            // 摄影参考照片里的人永不当身份——只作光线/构图/情绪线索，不取身份。
            var modelPath = headless ? null : appearancePath;
            // For buyer-show identities, the first buyer photo is used only when the reference
            // supplies identity and no appearance image exists. The chosen photo is cropped to the
            // face in the cache folder, with the uncropped photo as fallback when the crop returns
            // null.
            if ((buyerShowPhotoSet || buyerShowDesignAction) && !randomIdentity && !headless)
            {
                var identityPhoto = referenceIdentity
                    ? (string.IsNullOrWhiteSpace(appearancePath) ? buyerShowPhotos[0] : appearancePath)
                    : appearancePath;
                if (!string.IsNullOrWhiteSpace(identityPhoto))
                {
                    modelPath = HeadCrop.DeriveFaceOnly(identityPhoto,
                        Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"), Services.Logger.Write) ?? identityPhoto;
                }
            }
            string? outfitPerson = null;
            // As a last identity source, this looks for a person already wearing the outfit among
            // the targets, again face-cropped with a fallback.
            if (!headless && !randomIdentity && string.IsNullOrWhiteSpace(modelPath))
            {
                outfitPerson = ModelPhotoBatchSettings.FindOutfitIdentity(targets);
                if (outfitPerson is not null)
                {
                    modelPath = HeadCrop.DeriveFaceOnly(outfitPerson, Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"), Services.Logger.Write) ?? outfitPerson;
                }
            }
            var count = Math.Clamp(ViewModel.ImageGenerationCount, 1, 30);
            // Math.Clamp throws when its minimum exceeds its maximum. The earlier missing-photo
            // check guarantees at least one buyer photo, so the bounds stay valid. Example: 10
            // requested with 4 photos gives 4.
            if (buyerShowPhotoSet || buyerShowDesignAction) count = Math.Clamp(count, 1, buyerShowPhotos.Length); // 组图按实际张数，不按 1–30。
            // A stored framing plan is reused only when its length equals the final count.
            // Example: a stored plan of 6 with a count of 4 is rebuilt with 4 entries. Buyer-show
            // photo modes use no plan.
            var framingPlan = (buyerShowPhotoSet || buyerShowDesignAction)
                ? null
                : ViewModel.BuyerShowFramingPlan is { Count: > 0 } frs && frs.Count == count
                    ? frs
                    : ViewModel.BuildFramingPlan(count);
            // Unless headless or random, an identity is mandatory by this point. Reference photos
            // alone never supply one outside the buyer-show branch above.
            if (!headless && !randomIdentity && string.IsNullOrWhiteSpace(modelPath))
                throw new InvalidOperationException("摄影参考不能作为身份，请先选择模特头像，或使用目标图里的人物。");
            // 买家秀场景卡：点开生成新场景时调用场景代理（成功才扣 ¥0.50）。
            if (buyerShowPending is { SceneMode: "new" } pending && !string.IsNullOrWhiteSpace(pending.ScenePrompt))
            {
                SetPrecheckMessage("正在生成新的场景（约 ¥0.50，已计入本次报价）…");
                var billing = Services.Billing;
                if (billing is null || !Services.CanUseCloudBilling)
                {
                    throw new VideoStudioException("请先登录账号后再生成新场景。", "BuyerShowSceneNotSignedIn");
                }
                var scenes = new BuyerShowScenePlateGenerator(Services.HttpClient, billing, message => Services.Logger.Write("买家秀场景：" + message));
                var scenePlate = await scenes.GenerateAsync(
                    BuyerShowScenePrompts.Build(pending.ScenePrompt, pending.Aspect, BuyerShowTones.PromptFor(pending.ToneKey, pending.TonePrompt)),
                    pending.Aspect,
                    new Progress<string>(message => SetPrecheckMessage(message)),
                    cancellationToken);
                userBackgroundPaths = new[] { scenePlate.Path };
                effectiveBackgroundPaths = userBackgroundPaths;
                effectiveBackgroundPath = scenePlate.Path;
                Services.Logger.Write($"买家秀新场景：{scenePlate.Path}（{scenePlate.ChargedCent} 分）");
            }
            // A public cover is sent only when private style inputs are hidden and a preview path
            // exists.
            var publicCoverInputs = string.IsNullOrWhiteSpace(publicStylePreview)
                ? Array.Empty<string>()
                : new[] { publicStylePreview };
            // A first set of input groups for the Preparing record. When private inputs are
            // hidden, only the public cover and the user's own backgrounds appear, never the
            // style's backgrounds. After preparation the groups are rebuilt from the references
            // the shots actually use.
            var inputGroups = ClientShootJobSpec.BuildInputGroups(
                targets,
                hidePrivateStyleInputs ? publicCoverInputs : styleFiles,
                modelPath,
                hidePrivateStyleInputs ? userBackgroundPaths.FirstOrDefault() : effectiveBackgroundPath,
                null,
                hidePrivateStyleInputs ? "风格参考（公共封面）" : styleMode ? "风格参考" : "摄影参考",
                hidePrivateStyleInputs ? (userBackgroundPaths.Count > 0 ? userBackgroundPaths : null) : effectiveBackgroundPaths,
                styleMode ? styleBodyReferencePath : null);
            // The job id also names the workspace and seeds the random identity and companion
            // binding.
            var jobId = Guid.NewGuid().ToString("N");
            var workspaceDirectory = Path.Combine(AppPaths.RootDirectory, "client-shoots", jobId);
            Directory.CreateDirectory(workspaceDirectory);
            var title = preparingTitle;
            // Identity source precedence: random identity, then a photo set whose reference
            // supplies identity, then the outfit wearer, then the model path, and finally the
            // first reference image. The last one covers headless shoots.
            var identitySource = randomIdentity ? ModelPhotoIdentitySource.RandomSynthetic
                : buyerShowPhotoSet && referenceIdentity ? ModelPhotoIdentitySource.FirstReferenceImage
                : outfitPerson is not null ? ModelPhotoIdentitySource.WearingIdentity : modelPath is not null ? ModelPhotoIdentitySource.AppearanceImage : ModelPhotoIdentitySource.FirstReferenceImage;
            // Only style shoots without a pending buyer show try the v2 client. When it reports
            // success, the method returns without creating a local job record. A missing client or
            // a false result continues to the local contract below.
            if (styleMode && buyerShowPending is null)
            {
                styleV2Client = CreateStyleShootClient();
                if (styleV2Client is not null)
                {
                    if (await TrySubmitStyleShootV2Async(styleV2Client, ViewModel, styleSelection, targets, modelPath, outfitPerson, userBackgroundPaths, styleMakeupPath, styleMakeupDescription, headless, completeOutfitRequested, lookBoardTarget, whiteBoardTarget, count, jobId, title, catalogSource, hidePrivateStyleInputs, publicStylePreview, selectedAccessoryPaths, selectedAccessories, feedback, cancellationToken, null, null, null, null, ViewModel.RandomIdentityGenderIndex))
                        return true;
                }
            }
            // The Preparing record is created before the slow steps so it can be registered and
            // later marked Canceled or Failed. Its ClientShoot spec has input groups but no shots
            // yet. Buyer shows are forced onto line set "C".
            preparingJob = new JobRecord
            {
                Id = jobId,
                CatalogSource = catalogSource,
                QianchuanSource = ViewModel.CurrentQianchuanSource,
                Title = title,
                TaskKind = JobTaskKind.ClientShoot,
                ImageGenerationCount = count,
                ImageOutputDirectory = null,
                WorkDirectory = Services.JobStore.GetWorkDirectory(jobId),
                Status = JobStatus.Preparing,
                StatusDetail = preparingText,
                AspectRatioOverride = ViewModel.ImageAspectRatioValue,
                ImageResolution = ViewModel.ImageResolutionValue,
                PhotoLineSet = buyerShowPending is not null ? "C" : ViewModel.PhotoLineSetFor(PhotoCaptureMode.Auto),
                ImageGenerationContractVersion = 2,
                PhotoCaptureMode = PhotoCaptureMode.Auto,
                PhotoTextCompanions = ViewModel.PhotoTextCompanions,
                ImageIdentitySource = identitySource,
                ImageOutfitIdentityIndex = Math.Max(0, ViewModel.ImageOutfitIdentityIndex),
                ImageReplicatePose = false,
                PhotoStyleReference = styleMode ? ViewModel.PhotoStyle : null,
                PhotoFinish = Services.Settings.PhotoFinish?.Snapshot(),
                PhotoBackgroundPaths = userBackgroundPaths.ToList(),
                ClientShoot = new ClientShootJobSpec
                {
                    TargetPaths = targets.ToList(),
                    CompleteOutfitTarget = ViewModel.IsCompleteOutfitTarget || lookBoardTarget || whiteBoardTarget,
                    LookBoardTarget = lookBoardTarget,
                    WhiteBoardTarget = whiteBoardTarget,
                    HidePrivateStyleInputs = hidePrivateStyleInputs,
                    PublicStylePreviewPath = publicStylePreview,
                    StyleMakeupPath = styleMakeupPath,
                    BodyReferencePath = styleMode ? styleBodyReferencePath : null,
                    IdentityLook = lookActive,
                    InputGroups = inputGroups,
                },
            };
            // The output directory is derived from the record itself, so it can only be computed
            // after the record exists.
            var outputDirectory = MediaOutputDirectories.ForClientShootTask(Services.ResolveOutputDirectory(), preparingJob);
            preparingJob.ImageOutputDirectory = outputDirectory;
            Directory.CreateDirectory(outputDirectory);
            Directory.CreateDirectory(preparingJob.WorkDirectory);
            // From here on, any exception leaves this registered record updated as Failed or
            // Canceled.
            ViewModel.RegisterClientShootPreparing(preparingJob);
            App.ViewModel.StatusBar = preparingText;
            var (catalogPrompt, catalogEvidence, targetFacts) = await LoadCatalogEvidenceAsync(catalogSource, cancellationToken);
            var effectiveAutoStyle = buyerShowAutoStyle;
            string? buyerShowCompanionSheet = null;
            IReadOnlyList<(string Path, string Role, string ProductImagePath)>? buyerShowCompanions = null;
            // Companion resolution returns its own auto-style flag, so this can switch auto
            // styling off when companions cannot be resolved.
            if ((buyerShowPhotoSet || buyerShowDesignAction) && effectiveAutoStyle)
            {
                (effectiveAutoStyle, buyerShowCompanionSheet, buyerShowCompanions) =
                    await ResolveBuyerShowCompanionsAsync(buyerShowPhotos, direction, catalogPrompt, targetFacts?.Category, buyerShowPending?.Name, workspaceDirectory, cancellationToken, targets, null, jobId);
            }
            if ((buyerShowPhotoSet || buyerShowDesignAction) && preparingJob is not null)
            {
                // Colour grading runs through Task.Run. A null profile leaves the job without a
                // grade profile.
                var gradeProfile = await Task.Run(() => BuyerShowGradeWriter.WriteIfMissing(workspaceDirectory, targetFacts, buyerShowPhotos), cancellationToken);
                Services.Logger.Write("买家秀调色：" + (gradeProfile is null ? "没有可读取的照片，不调色。" : $"已测得 {gradeProfile.Photos} 张照片的色调。"));
                if (gradeProfile is not null) preparingJob.BuyerShowGradeProfile = gradeProfile.ToJson();
            }
            RandomModelProfile? randomProfile = null;
            // A rerun reuses the stored seed, gender and profile, defaulting to a seed of job id
            // plus "|random-identity" and to "FEMALE". A new random identity takes gender index 1
            // as female and 2 as male. Any other index resolves the gender from the reference
            // person, then the buyer-show gender, the catalog prompt and the user setting.
            if (randomIdentity)
            {
                if (ViewModel.HasRerunRandomIdentity)
                {
                    randomProfile = new RandomModelProfile(string.IsNullOrWhiteSpace(ViewModel.RerunRandomIdentitySeed) ? jobId + "|random-identity" : ViewModel.RerunRandomIdentitySeed,
                        string.IsNullOrWhiteSpace(ViewModel.RerunRandomIdentityGender) ? "FEMALE" : ViewModel.RerunRandomIdentityGender,
                        ViewModel.RerunRandomIdentityProfile, ViewModel.RerunRandomIdentitySummary);
                }
                else
                {
                    var userGender = GarmentStylingPreferences.GetGender(Services.Settings, null);
                    var referenceGender = direction.Brief?.ReferencePersonGender;
                    if (RandomModelProfile.NormalizeReferenceGender(referenceGender) is null)
                        referenceGender = buyerShowPending?.Gender;
                    var requestedGender = ViewModel.RandomIdentityGenderIndex switch { 1 => "FEMALE", 2 => "MALE", _ => RandomModelProfile.ResolveGender(referenceGender, catalogPrompt, userGender) };
                    randomProfile = RandomModelProfile.Create(jobId + "|random-identity", requestedGender);
                }
                identitySource = ModelPhotoIdentitySource.RandomSynthetic;
                Services.Logger.Write($"随机模特：{randomProfile.Summary}（seed={randomProfile.Seed}）");
            }
            // "KIDS" on the pending buyer show always wins. Otherwise the random gender is used
            // first, then the page's model gender, then the pending gender, then an empty string.
            var buyerShowGender = !string.Equals(buyerShowPending?.Gender, "KIDS", StringComparison.OrdinalIgnoreCase)
                ? randomProfile?.Gender ?? (string.IsNullOrWhiteSpace(buyerShowModelGender) ? buyerShowPending?.Gender ?? "" : buyerShowModelGender)
                : "KIDS";
            // A styling plan is built only for a buyer-show entry that is neither style mode nor a
            // photo set. A blank direction falls back to the legacy styling text already on the
            // view model.
            string? buyerShowStyling = styleMode || buyerShowPending is null || buyerShowPhotoSet
                ? null
                : string.IsNullOrWhiteSpace(buyerShowPending.Direction)
                    ? buyerShowLegacyStyling
                    : BuyerShowStylingPlanner.Build(buyerShowPending.Direction, targetFacts ?? BuyerShowProductFacts.Empty, buyerShowGender, buyerShowSeed, buyerShowPending.StylingNotes);
            // Buyer-show metadata goes on the record, and any ActionMode other than "design" is
            // stored as "keep".
            if (preparingJob is not null && buyerShowPending is not null)
            {
                preparingJob.BuyerShowTemplateId = buyerShowPending.TemplateId;
                preparingJob.BuyerShowSceneMode = buyerShowPending.SceneMode;
                preparingJob.BuyerShowStylingPlan = buyerShowStyling;
                preparingJob.BuyerShowAutoStyle = effectiveAutoStyle;
                preparingJob.BuyerShowReferenceIdentity = referenceIdentity;
                preparingJob.BuyerShowActionMode = buyerShowDesignAction ? "design" : "keep";
                if (buyerShowCompanions is { Count: > 0 }) preparingJob.BuyerShowCompanionNames = string.Join("、", buyerShowCompanions.Select(item => item.Role + ":" + item.Path));
            }
            Services.Logger.Write("照片提交：进入作者/方案生成 · " + Core.Services.CrashDiagnostics.Memory());
            // A design action with resolved companions adds each companion's product image to the
            // accessory inputs, deduplicated case-insensitively.
            IReadOnlyList<string> shotInputPaths = buyerShowDesignAction && buyerShowCompanions is { Count: > 0 }
                ? selectedAccessoryPaths.Concat(buyerShowCompanions.Select(item => item.ProductImagePath)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
                : selectedAccessoryPaths;
            // Arguments are positional and many switch on mode. Buyer-show modes withhold the
            // background, catalog prompt and catalog evidence. An active look or identity lock
            // suppresses the style id and model id. Stage messages update the Preparing record and
            // feedback through ReportSingleShootStage.
            var prepared = await ClientShootGenerator.PrepareAsync(
                direction,
                targets,
                catalogSource?.TargetScope ?? "AUTO",
                styleMode ? identityModel : null,
                modelPath,
                randomProfile?.Gender ?? (styleMode ? identityModel?.Gender : null),
                styleFiles,
                workspaceDirectory,
                jobId,
                message => ReportSingleShootStage(message, preparingJob, feedback),
                cancellationToken,
                null,
                null,
                styleMode ? styleSuggestedCapture : !(buyerShowPhotoSet || buyerShowDesignAction) ? selectedCaptureLook : null,
                false,
                false,
                count,
                framingPlan,
                (buyerShowPhotoSet || buyerShowDesignAction) ? null : effectiveBackgroundPath,
                styleMode ? styleFullBodyPath : null,
                styleMode ? styleBodyReferencePath : null,
                (buyerShowPhotoSet || buyerShowDesignAction) ? buyerShowPhotos.Take(3).ToArray() : styleMode ? styleFiles.Concat(string.IsNullOrWhiteSpace(styleFullBodyPath) ? Array.Empty<string>() : new[] { styleFullBodyPath })
                    .Concat(string.IsNullOrWhiteSpace(styleCaptureEvidencePath) ? Array.Empty<string>() : new[] { styleCaptureEvidencePath })
                    .Concat(styleActionEvidencePaths)
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToArray() : styleFiles,
                headless,
                completeOutfitRequested || lookBoardTarget,
                lookBoardTarget,
                whiteBoardTarget,
                buyerShowPhotoSet || buyerShowDesignAction ? null : catalogPrompt,
                outfitPerson is not null,
                outfitPerson,
                styleMakeupPath,
                styleMakeupDescription,
                lookActive || identityImageLock ? null : styleMode ? styleSelection?.StyleId : null,
                lookActive || identityImageLock || identityModeIdx != 1 ? null : styleMode ? identityModel?.ModelId : null,
                lookActive || identityImageLock,
                lookActive ? identityLookPreview?.Description : null,
                identityImageLock,
                identityImageLock,
                null,
                styleMode ? _styleShootBodyMetrics : null, // 本地测量值原样进合同；空值保持视觉判断，不让 AI 替代测量。
                (buyerShowPhotoSet || buyerShowDesignAction) ? Array.Empty<string>() : effectiveBackgroundPaths,
                0,
                StyleCompanionBinding.StableSeed(new[] { jobId }),
                false,
                buyerShowPhotoSet || buyerShowDesignAction ? null : catalogEvidence?.AuthorEvidence,
                buyerShowPhotoSet || buyerShowDesignAction ? null : catalogEvidence?.PromptLock,
                fixedActions,
                catalogSource,
                false,
                ViewModel.PhotoTextCompanions,
                ViewModel.PhotoShotScriptIndex,
                ViewModel.PhotoShotMix,
                ViewModel.PhotoShotWalk,
                ViewModel.PhotoShotHeight,
                shotInputPaths,
                styleOriginalReferencePath,
                styleMode,
                styleMode && _styleShootHalfBodyHeroCrop,
                buyerShowDesignAction,
                null,
                _photoIdentityFaceMayBeCovered,
                false,
                false,
                buyerShowStyling,
                randomProfile?.English,
                randomProfile?.Seed,
                ViewModel.HasRerunRandomIdentity || ViewModel.RandomIdentityGenderIndex is 1 or 2,
                buyerShowPhotoSet,
                buyerShowDesignAction,
                referenceIdentity,
                !effectiveAutoStyle,
                buyerShowCompanionSheet,
                buyerShowCompanions?.Select(item => (item.Path, item.Role)).ToArray());
            // When preparation returns a different random profile, it is recreated with the same
            // seed and the returned gender (or the old gender if none is returned). The record
            // below then stores the new summary.
            if (randomProfile is not null && !string.IsNullOrWhiteSpace(prepared.RandomIdentityProfile) && prepared.RandomIdentityProfile != randomProfile.English)
            {
                randomProfile = RandomModelProfile.Create(randomProfile.Seed, prepared.RandomIdentityGender ?? randomProfile.Gender);
                Services.Logger.Write($"随机模特：场景参考性别覆盖档案 → {randomProfile.Summary}（seed={randomProfile.Seed}）");
            }
            Services.Logger.Write("照片提交：方案已生成，准备提交 · " + Core.Services.CrashDiagnostics.Memory());
            preparingJob.Title = title;
            // The queued count is the number of shots actually prepared, which can differ from the
            // requested count.
            preparingJob.ImageGenerationCount = prepared.Shots.Count;
            preparingJob.ImageOutputDirectory = outputDirectory;
            preparingJob.Status = JobStatus.Queued;
            preparingJob.StatusDetail = "等待拍摄";
            preparingJob.ImageIdentitySource = identitySource;
            if (randomProfile is not null)
            {
                preparingJob.RandomIdentityEnglish = randomProfile.English;
                preparingJob.RandomIdentitySummary = randomProfile.Summary;
                preparingJob.RandomIdentityGender = randomProfile.Gender;
                preparingJob.RandomIdentitySeed = randomProfile.Seed;
                // A random identity clears the appearance image so the job does not also carry a
                // real face.
                preparingJob.AppearanceImagePath = null;
            }
            preparingJob.ImageOutfitIdentityIndex = outfitIdentityIndex;
            preparingJob.StyleToneTargetPath = prepared.ToneTargetPath;
            // Input groups are rebuilt from the union of every shot's references, deduplicated
            // case-insensitively, so the record lists what was actually used.
            var jobInputGroups = ClientShootJobSpec.BuildInputGroupsFromReferences(
                prepared.Shots.SelectMany(shot => shot.References).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                targets, styleFiles, modelPath,
                effectiveBackgroundPath,
                styleMode ? "风格参考" : "摄影参考",
                publicStylePreview, hidePrivateStyleInputs,
                null, null,
                styleMakeupPath, effectiveBackgroundPaths,
                styleMode ? styleBodyReferencePath : null,
                userBackgroundPaths);
            // The whole spec is replaced. Outfit submission is dropped for random-identity jobs
            // with more than one shot.
            preparingJob.ClientShoot = new ClientShootJobSpec
            {
                Shots = prepared.Shots.Select(shot => new ClientShootShot
                {
                    Prompt = shot.Prompt,
                    PromptPath = shot.PromptPath,
                    ReferencePaths = shot.References,
                    AspectRatio = shot.AspectRatio,
                    CameraAngle = shot.CameraAngle ?? "",
                }).ToList(),
                OutfitSubmission = randomProfile is not null && prepared.Shots.Count > 1 ? null : prepared.OutfitSubmission,
                CaptureLook = prepared.Capture,
                WearingRole = prepared.WearingRole,
                BaseLayer = prepared.BaseLayer,
                TargetPaths = targets.ToList(),
                CompleteOutfitTarget = prepared.CompleteOutfitTarget,
                LookBoardTarget = prepared.LookBoardTarget,
                WhiteBoardTarget = prepared.WhiteBoardTarget,
                HidePrivateStyleInputs = hidePrivateStyleInputs,
                PublicStylePreviewPath = publicStylePreview,
                StyleMakeupPath = prepared.MakeupPath,
                BodyReferencePath = styleMode ? styleBodyReferencePath : null,
                IdentityLook = prepared.IdentityLook,
                InputGroups = jobInputGroups,
            };
            Directory.CreateDirectory(preparingJob.WorkDirectory);
            // Feedback is registered before enqueueing. The enqueued flag is set right after, so a
            // later exception cannot mark a job already in the queue as failed.
            ViewModel.RegisterClientShootFeedback(preparingJob.Id, feedback);
            App.ViewModel.EnqueueClientShoot(preparingJob);
            enqueued = true;
            ViewModel.BuyerShowStyling = null; // 文案已交任务，清掉避免下一条复用。
            ViewModel.BuyerShowFramingPlan = null; // 买家秀构图规划也清掉。
            ViewModel.PendingBuyerShow = null; // 买家秀待办条目清掉。
            var verb = styleMode ? "按风格拍摄" : "拍摄";
            App.ViewModel.StatusBar = $"已提交{verb} {prepared.Shots.Count} 张（{prepared.Capture}），可在任务历史查看。";
            ViewModel.CompleteClientShootSubmission($"{verb}已提交：{prepared.Shots.Count} 张已加入生成队列，完成后会出现在任务历史。无需重复提交。", feedback);
            Services.Logger.Write($"拍照片页（新合同）：已提交 {prepared.Shots.Count} 张，job={preparingJob.Id} capture={prepared.Capture} role={prepared.WearingRole}");
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation after enqueueing leaves the queued job alone. Either way the click
            // counts as handled.
            if (preparingJob is not null && !enqueued)
            {
                preparingJob.Status = JobStatus.Canceled;
                preparingJob.StatusDetail = "已取消";
                preparingJob.ErrorMessage = "已取消拍摄，没有提交任务。";
                ViewModel.UpdateClientShootPreparing(preparingJob);
            }
            ViewModel.FailClientShootSubmission("已取消拍摄，没有提交任务。", feedback);
            App.ViewModel.StatusBar = "已取消拍摄，没有提交任务。";
            return true;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("拍照片页（新合同）提交失败：" + ex);
            // An exception with an empty message is reported by its type name instead.
            var message = string.IsNullOrWhiteSpace(ex.Message) ? ex.GetType().Name : ex.Message;
            if (preparingJob is not null && !enqueued)
            {
                preparingJob.Status = JobStatus.Failed;
                preparingJob.StatusDetail = "准备失败";
                preparingJob.ErrorMessage = message;
                ViewModel.UpdateClientShootPreparing(preparingJob);
            }
            App.ViewModel.StatusBar = "拍摄准备失败：" + message;
            ViewModel.FailClientShootSubmission("拍摄准备失败：" + message, feedback);
            return true;
        }
        finally
        {
            // The App view model is checked for null before IsPreparingSubmission is recomputed
            // from IsSubmitting. This runs after a submit, a cancel, a failure or the v2 early
            // return.
            if (App.ViewModel is not null)
            {
                App.ViewModel.IsPreparingSubmission = ViewModel.IsSubmitting;
            }
        }
    }
}
