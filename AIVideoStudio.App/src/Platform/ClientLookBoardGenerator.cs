/*
 * Builds one client-side outfit board image for a garment in a saved style, then registers it in
 * the cloud as a look and archives it. GenerateAsync first reads the style record. It then
 * prepares the target product references: face masking when a library model is given, plus a
 * detail crop. Next it gathers style photos, background, grooming and capture look from the style
 * library, with local and public fallbacks. These inputs go to ClientStyleOutfitPreparation, whose
 * rendered board is sent to FirstFrameGenerator. Library read failures are logged and only weaken
 * the inputs, while every catch rethrows cancellation.
 */
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class ClientLookBoardGenerator
{
    /// <summary>
    /// Used only when neither the AIVIDEO_CLOUD_BASE_URL environment variable nor the saved
    /// CloudBaseUrl setting is present; both style library clients built in this class resolve
    /// their base URL in that same order.
    /// </summary>
    private const string FallbackCloudBaseUrl = "https://cloud.example:18444/cloud";

    /// <summary>
    /// Returns the local board path, the saved prompt path, the new look id, the archived asset id
    /// and the literal "reference". The three result callbacks fire in order: after the image
    /// exists, after the look record is created, and after the archive save. They are invoked with
    /// ?. while log is called directly, so log must not be null.
    /// </summary>
    public static async Task<ClientLookBoardResult> GenerateAsync(
        CloudGarmentClient garmentClient,
        CloudModelLibraryClient modelClient,
        string garmentId,
        string styleId,
        IReadOnlyList<string> targetFiles,
        IReadOnlyList<string> targetAssetIds,
        LibraryModel? model,
        string gender,
        string targetScope,
        int variantIndex,
        int variantCount,
        Action<string> log,
        Action<string> imageGenerated,
        Action<string> lookCreated,
        Action<string> archived,
        CancellationToken cancellationToken,
        string? cloudJobId = null,
        string? selectedColor = null)
    {
        // Both preconditions are checked before any network call, because the image generator
        // later needs Services.Billing.
        if (targetFiles.Count == 0)
        {
            throw new InvalidOperationException("没有可用的目标商品原图。");
        }
        if (Services.Billing is null)
        {
            throw new InvalidOperationException("云端计费未启用，无法在客户端生成搭配图。");
        }

        // If the record is not an object or has no payload, stylePayload stays default with an
        // Undefined kind, and every ReadString on it then returns null.
        var styleRecord = await garmentClient.GetRecordAsync(garmentId, styleId, cancellationToken);
        var stylePayload = styleRecord.ValueKind == JsonValueKind.Object && styleRecord.TryGetProperty("payload", out var payload)
            ? payload
            : default;
        // The first non-null candidate wins: item_policy_style_id, then style_id, then
        // style_reference.style_id, then the caller's styleId; for example a payload holding only
        // {"style_id":"s1"} gives "s1".
        var libraryStyleId = stylePayload.ValueKind == JsonValueKind.Object
            ? ReadString(stylePayload, "item_policy_style_id")
              ?? ReadString(stylePayload, "style_id")
              ?? (stylePayload.TryGetProperty("style_reference", out var reference) ? ReadString(reference, "style_id") : null)
              ?? styleId
            : styleId;
        var styleName = ReadString(stylePayload, "name");
        // This starting photo order is replaced by the library's hero ids only when the library
        // read succeeds and yields at least one id.
        var representativeStylePhotoIds = BoardStyleAnchor.RepresentativePhotoIds(stylePayload);
        var scope = BoardStyleScope.Normalize(targetScope);
        // In plate mode at most one style asset is kept, turned into a person-free plate with an
        // optional lower-body companion; otherwise up to two style photos serve as background and
        // lighting anchors.
        var useBackgroundPlate = BoardStyleScope.UsesBackgroundPlate(scope);
        // Blank facts are dropped before joining; for example a name "Urban" plus a character
        // "relaxed" gives "Style name: Urban\nrelaxed".
        var styleAnalysisFacts = new[]
        {
            string.IsNullOrWhiteSpace(styleName) ? null : $"Style name: {styleName}",
            ReadString(stylePayload, "style_character"),
            ReadString(stylePayload, "distinctness"),
            ReadString(stylePayload, "garment_compatibility")
        }.Where(value => !string.IsNullOrWhiteSpace(value));
        var styleAnalysisText = string.Join("\n", styleAnalysisFacts);
        // The raw lightweight_analysis JSON replaces the flat facts only when its nested analysis
        // is an object, the same path ResolveCaptureLook checks as its fallback.
        if (stylePayload.ValueKind == JsonValueKind.Object
            && stylePayload.TryGetProperty("style_reference", out var styleReference)
            && styleReference.ValueKind == JsonValueKind.Object
            && styleReference.TryGetProperty("lightweight_analysis", out var lightweight)
            && lightweight.ValueKind == JsonValueKind.Object
            && lightweight.TryGetProperty("analysis", out var analysis)
            && analysis.ValueKind == JsonValueKind.Object)
        {
            styleAnalysisText = lightweight.GetRawText(); // supersedes flat facts when available
        }
        // A resolved model path switches on target masking, head masks on style photos and a ban
        // on generated identity further down.
        var modelPath = model is null ? null : await ModelLibraryIdentity.ResolveAsync(modelClient, model, null, cancellationToken);
        var runDirectory = RunDirectoryName(cloudJobId);
        // Passing the same cloudJobId again reuses the same run folder under
        // client-boards/targets/{garmentId}.
        var boardDirectory = Path.Combine(AppPaths.RootDirectory, "client-boards", "targets", garmentId, runDirectory);
        Directory.CreateDirectory(boardDirectory);
        // At most six target images are used; the detail crop added below can raise the list to
        // seven.
        var targetFilesForGeneration = targetFiles.Take(6).ToList();
        var targetIdentityMasked = false;
        if (modelPath is not null)
        {
            // targetIdentityMasked is true only if at least one file was actually masked, and it
            // feeds the generic target facts.
            var maskResult = StyleReferenceFaceBlur.PrepareTargetReferences(
                targetFilesForGeneration, boardDirectory, null, needsHead: true, log);
            targetFilesForGeneration = maskResult.Paths.ToList();
            targetIdentityMasked = maskResult.MaskedCount > 0;
        }
        // The crop comes from the first, possibly masked, target file and is appended after the
        // other references.
        var targetDetailPath = targetFilesForGeneration.Count > 0
            ? TargetDetailCrop.Create(targetFilesForGeneration[0], boardDirectory)
            : null;
        if (!string.IsNullOrWhiteSpace(targetDetailPath))
        {
            targetFilesForGeneration.Add(targetDetailPath);
            log($"客户端搭配图：目标细节参考 {Path.GetFileName(targetDetailPath)} 已加入，用于印花/图案/结构保真。");
        }
        // Garment records are fetched once here and filtered for style aesthetic assets further
        // down.
        var garmentRecords = await garmentClient.ListAsync($"garments/{garmentId}/records", cancellationToken);
        StyleLibraryStyle? libraryStyle = null;
        PublicStyle? publicStyle = null;
        CloudStyleLibraryClient? styleLibraryClient = null;
        // The library read is best effort: a failure leaves libraryStyle null, which removes hero
        // ordering, full-body ranking and grooming sync. It also yields a hand-built
        // CreativeDirection. The client object may still exist after GetAsync throws, and that
        // allows the public-list fallback.
        try
        {
            // A missing account token is passed on as an empty string rather than stopping the
            // run.
            styleLibraryClient = new CloudStyleLibraryClient(
                Services.HttpClient,
                Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl ?? FallbackCloudBaseUrl,
                Services.Settings.CloudAccountToken ?? string.Empty,
                Path.Combine(AppPaths.RootDirectory, "style-library-cache"));
            libraryStyle = await styleLibraryClient.GetAsync(libraryStyleId, cancellationToken);
            var heroIds = StyleHeroPhoto.Ids(libraryStyle);
            if (heroIds is { Count: > 0 })
            {
                representativeStylePhotoIds = heroIds;
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            log($"搭配图：读取风格全身参考失败，回退代表图顺序：{exception.Message}");
        }
        // Library analysis wins over the stored payload analysis; a null result simply omits the
        // CaptureLook override.
        var captureLook = ResolveCaptureLook(libraryStyle, stylePayload);
        if (captureLook is { } resolvedCaptureLook)
        {
            log($"客户端搭配图：风格拍摄方式 capture={CaptureLookPolicy.JsonValue(resolvedCaptureLook)}（来自风格分析/照片）。");
        }
        // Grooming is resolved in this order: sync from the library when the style declares
        // grooming, then the local store by library style id. The public style's board is tried
        // only when the library style itself could not be read.
        StyleMakeupAsset? styleGrooming = null;
        if (libraryStyle is not null && styleLibraryClient is not null)
        {
            try
            {
                if (libraryStyle.Grooming is not null)
                {
                    styleGrooming = await StyleMakeupStore.SyncAsync(styleLibraryClient, libraryStyle, log, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                log($"搭配图：固定妆发同步失败，尝试本地：{exception.Message}");
            }
        }
        styleGrooming ??= StyleMakeupStore.Get(libraryStyleId);
        if (styleGrooming is null && libraryStyle is null && styleLibraryClient is not null)
        {
            try
            {
                publicStyle = (await styleLibraryClient.PublicListAsync(cancellationToken))
                    .FirstOrDefault(item => item.PublicId == libraryStyleId);
                // Public grooming is taken only when its Sha256 text is exactly 64 characters
                // long, the length of a hex SHA-256 digest.
                if (publicStyle?.Grooming is { Sha256.Length: 64 } publicGrooming)
                {
                    var board = await styleLibraryClient.PublicGroomingBoardAsync(publicStyle, false, cancellationToken);
                    styleGrooming = new StyleMakeupAsset(
                        libraryStyleId,
                        string.Empty,
                        board,
                        publicGrooming.Sha256,
                        publicGrooming.UpdatedAt,
                        publicGrooming.Description,
                        string.Empty);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                log($"搭配图：公共风格固定妆发读取失败：{exception.Message}");
            }
        }
        // Any grooming entry, from whichever source, is dropped when its file is not on disk.
        if (styleGrooming is not null && !File.Exists(styleGrooming.Path))
        {
            styleGrooming = null;
        }
        if (styleGrooming is null)
        {
            log("搭配图：这个风格没有固定妆发，使用 author 的 hair_makeup。");
        }
        else
        {
            log($"搭配图：固定妆发参考 {Path.GetFileName(styleGrooming.Path)} 已加入。");
        }
        // Full-body ids are ranked before representative ids, with duplicates removed ordinally;
        // for example full-body [b,c] and representative [a,b] give [b,c,a].
        var fullBodyPhotoIds = libraryStyle is null
            ? Array.Empty<string>()
            : BoardStyleAnchor.FullBodyPhotoIds(libraryStyle.Photos, representativeStylePhotoIds);
        var preferredStyleIds = fullBodyPhotoIds.Concat(representativeStylePhotoIds)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        if (fullBodyPhotoIds.Count > 0)
        {
            log($"搭配图：已按全身参考优先排序（{fullBodyPhotoIds.Count} 张候选）。");
        }
        // An asset qualifies when its kind is ASSET, its role is STYLE_AESTHETIC, and its
        // source_style_id either matches the library style id or is blank.
        var styleAssets = garmentRecords
            .Where(record => record.ValueKind == JsonValueKind.Object
                && ReadString(record, "kind") == "ASSET"
                && record.TryGetProperty("payload", out var payload)
                && ReadString(payload, "reference_role") == "STYLE_AESTHETIC"
                && (ReadString(payload, "source_style_id") == libraryStyleId
                    || string.IsNullOrWhiteSpace(ReadString(payload, "source_style_id"))))
            .ToArray();
        // Assets whose source_photo_id appears in the preferred list move forward, then one asset
        // is kept in plate mode and two otherwise.
        styleAssets = BoardStyleAnchor.Prioritize(
                styleAssets,
                record => record.ValueKind == JsonValueKind.Object
                    && record.TryGetProperty("payload", out var payload)
                    ? ReadString(payload, "source_photo_id")
                    : null,
                preferredStyleIds)
            .Take(useBackgroundPlate ? 1 : 2)
            .ToArray();
        var styleFiles = new List<string>();
        var companionStyleFiles = new List<string>();
        var styleAuthorImages = new List<string>();
        // Style files are stored under the caller's styleId, not the library id, within the same
        // run folder name.
        var styleDirectory = Path.Combine(AppPaths.RootDirectory, "client-boards", "styles", styleId, runDirectory);
        Directory.CreateDirectory(styleDirectory);
        // Prefer the current library background over the garment asset records.
        string? userBackground = useBackgroundPlate ? await ResolveStyleBackgroundAsync(libraryStyleId, log, cancellationToken) : null;
        // Quality gate: fall back to the garment-asset plate when the user background fails validation.
        if (!string.IsNullOrWhiteSpace(userBackground))
        {
            // Validation may return null, in which case the plate is built from the first
            // downloaded garment asset instead.
            userBackground = StyleReferenceFaceBlur.ValidateBackgroundPlate(userBackground, styleDirectory, log);
        }
        // Each asset is saved as {record_id}.jpg, and the first two raw files become author images
        // whatever the mode.
        foreach (var asset in styleAssets)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var styleAssetId = ReadString(asset, "record_id")
                ?? throw new InvalidOperationException("风格参考图编号缺失。");
            var bytes = await garmentClient.DownloadAsync(garmentId, styleAssetId, cancellationToken);
            var raw = Path.Combine(styleDirectory, styleAssetId + ".jpg");
            await File.WriteAllBytesAsync(raw, bytes, cancellationToken);
            if (styleAuthorImages.Count < 2) styleAuthorImages.Add(raw);
            if (useBackgroundPlate)
            {
                // Only the first plate is kept, and a validated user background takes precedence
                // over one prepared from the asset.
                if (styleFiles.Count == 0) styleFiles.Add(userBackground ?? StyleReferenceFaceBlur.PrepareBackgroundPlateVerified(raw, styleDirectory, log));
                // The lower-body companion is built once, from the first asset, and never for
                // LOWER scope.
                if (scope != "LOWER" && companionStyleFiles.Count == 0)
                {
                    var lowerPlate = StyleReferenceFaceBlur.PrepareLowerBodyReference(raw, styleDirectory);
                    if (!string.IsNullOrWhiteSpace(lowerPlate)) companionStyleFiles.Add(lowerPlate!);
                }
            }
            else
            {
                // With a model, the style photo's head is masked while the shoulders are kept;
                // without one, the raw photo is used.
                styleFiles.Add(model is null ? raw : StyleReferenceFaceBlur.PrepareHeadMask(raw, styleDirectory, keepShoulders: true, maskUpper: true));
            }
        }
        // Covers the case where no style asset matched but a validated user background exists.
        if (useBackgroundPlate && styleFiles.Count == 0 && userBackground is not null) styleFiles.Add(userBackground);
        if (styleFiles.Count == 0)
        {
            log($"客户端搭配图：style={styleId} 没有匹配的风格参考图，按已保存的风格文字生成，不使用其他风格的图片。");
        }
        else if (useBackgroundPlate)
        {
            log($"客户端搭配图：scope={scope}，目标商品层位锁定；风格参考只用{(userBackground is null ? "无人物背景色板" : "用户当前背景")} {Path.GetFileName(styleFiles[0])}，不提供任何同类叠穿商品。");
        }
        else
        {
            log($"客户端搭配图：scope={scope}，背景/光线锚点使用代表图 {Path.GetFileName(styleFiles[0])}，目标商品锁定为最外层可见商品。");
        }
        // The file count here includes the detail crop when one was added.
        var genericTargetFacts = ClientLookBoardPrompt.TargetFacts(
            targetFilesForGeneration.Count, model is not null, targetIdentityMasked, fusionOverride: false);
        // Attribute evidence is appended only when it is non-blank. Fit evidence is appended as
        // well, and it also fills the fit lock override.
        var evidence = await ProductAttributeEvidence.LoadAsync(garmentClient, garmentId, selectedColor, log, cancellationToken);
        var authorTargetFacts = string.IsNullOrWhiteSpace(evidence)
            ? genericTargetFacts
            : genericTargetFacts + "\n" + evidence;
        var productFit = await ProductFitEvidence.LoadAsync(garmentClient, garmentId, log, cancellationToken);
        if (productFit is not null) authorTargetFacts += "\n" + productFit.AuthorEvidence;
        // Stable outfit: the board and the later look photographs share one prepared outfit.
        if (styleAuthorImages.Count > 0)
        {
            // Generation proceeds only if at least one style photo was downloaded. Without a
            // library style, a minimal ReferenceStyle direction is built, flagged by whether a
            // public style was found and carrying that style's companions.
            var direction = libraryStyle is null
                ? new CreativeDirection(
                    libraryStyleId,
                    styleName ?? "Style",
                    CreativeDirectionKind.ReferenceStyle,
                    Array.Empty<ShootReferenceImage>(),
                    null,
                    null,
                    null,
                    null,
                    null,
                    default,
                    publicStyle is not null,
                    libraryStyleId,
                    StyleCompanionBinding.ItemsFromPublic(publicStyle?.Companions))
                : CreativeDirection.FromLibrary(libraryStyle);
            // Grooming and background authorities are each added only when their file exists at
            // this point.
            var authorities = new List<StyleOutfitAuthority>();
            if (styleGrooming is not null && File.Exists(styleGrooming.Path))
            {
                authorities.Add(new StyleOutfitAuthority(
                    "selected-grooming", "grooming",
                    ClientStyleOutfitPreparation.Image("selected-grooming", styleGrooming.Path, null)));
            }
            if (userBackground is not null && File.Exists(userBackground))
            {
                authorities.Add(new StyleOutfitAuthority(
                    "background-0", "background",
                    ClientStyleOutfitPreparation.Image("background-0", userBackground, null)));
            }
            // NewOutfitVariant combines index, count and run key; for example variant 2 of 4 for
            // job "job7" gives "2/4:job7", reused below as the variant key.
            var authorityOverrides = new Dictionary<string, string>
            {
                ["TargetScope"] = scope,
                ["BoardPurpose"] = "One complete coherent wearable look, same pieces and dressing states as its later photographs",
                ["CameraLensLock"] = "false",
                ["OutfitContinuityLock"] = "true",
                ["IdentityContinuityLock"] = "true",
                ["SavedStyleAnalysis"] = styleAnalysisText,
                ["GroomingFacts"] = styleGrooming?.Description ?? string.Empty,
                ["ProductFitEvidence"] = productFit?.AuthorEvidence ?? string.Empty,
                ["TargetFitLock"] = productFit?.PromptLock ?? string.Empty,
                ["NewOutfitVariant"] = $"{variantIndex}/{variantCount}:{cloudJobId ?? runDirectory}"
            };
            if (captureLook is { } captureValue)
            {
                authorityOverrides["CaptureLook"] = CaptureLookPolicy.JsonValue(captureValue);
            }
            // The first target asset id becomes the primary id, or empty when there is none, and
            // AssetIds carries the full list.
            var dress = new CatalogGenerationSource(
                garmentId,
                targetAssetIds.FirstOrDefault() ?? string.Empty,
                selectedColor ?? string.Empty,
                ClientStyleOutfitPreparation.AccountScope)
            { AssetIds = targetAssetIds.ToArray() };
            // allowGeneratedIdentity is true only when no library model path was resolved.
            var prepared = await ClientStyleOutfitPreparation.PrepareAsync(
                direction,
                targetFilesForGeneration,
                dress,
                modelPath,
                false,
                3,
                styleAuthorImages,
                authorities,
                authorityOverrides,
                authorTargetFacts,
                isLookBoard: false,
                variantKey: authorityOverrides["NewOutfitVariant"],
                log: log,
                ct: cancellationToken,
                allowGeneratedIdentity: string.IsNullOrWhiteSpace(modelPath));
            // The rendered board supplies the prompt text and the media list, each entry with a
            // Path and a Sha256.
            var bound = prepared.RenderBoard();
            var promptDirectory = Path.Combine(AppPaths.RootDirectory, "client-boards", garmentId);
            Directory.CreateDirectory(promptDirectory);
            // A fresh Guid in outfitId keeps the prompt and image files of repeated variants from
            // overwriting each other.
            var outfitId = $"{styleId}-{variantIndex}-{Guid.NewGuid():N}";
            var outfitPromptPath = Path.Combine(promptDirectory, outfitId + ".prompt.txt");
            await File.WriteAllTextAsync(outfitPromptPath, bound.Prompt, cancellationToken);
            var generator = new FirstFrameGenerator(Services.HttpClient, Services.Billing, log)
            {
                Resolution = "4K",
                ProviderId = "aiimage-shot",
                ModelId = "image-2.5-sunburst"
            };
            // The request id is cloudJobId when given, otherwise a new random id. The media hashes
            // are passed as idempotency fingerprints so that the same inputs can be recognised
            // again.
            var outfitImage = await generator.GenerateAsync(
                bound.Prompt,
                bound.Media.Select(m => m.Path).ToArray(),
                Path.Combine(promptDirectory, outfitId + ".jpg"),
                "9:16",
                cloudJobId ?? "client-board-" + Guid.NewGuid().ToString("N"),
                cancellationToken,
                idempotencyImageFingerprints: bound.Media.Select(m => m.Sha256).ToArray());
            imageGenerated?.Invoke(outfitImage);
            // The look record must exist before the upload, because the board upload is linked to
            // outfitLookId.
            var lookPayload = await garmentClient.CreateLookAsync(
                garmentId,
                styleId,
                "client-look:" + Guid.NewGuid().ToString("N"),
                targetAssetIds.ToArray(),
                variantIndex,
                variantCount,
                cancellationToken);
            var outfitLookId = ReadString(lookPayload, "record_id") ?? throw new InvalidOperationException("搭配记录编号缺失。");
            lookCreated?.Invoke(outfitLookId);
            var outfitBoard = await garmentClient.UploadClientBoardAsync(
                garmentId,
                outfitImage,
                "client-board:" + outfitId,
                outfitLookId,
                targetAssetIds.ToArray(),
                cancellationToken);
            var outfitAssetId = ReadString(outfitBoard, "record_id")
                ?? throw new InvalidOperationException("搭配图归档编号缺失。");
            // The archive ties the look, the uploaded asset, the image and the prepared outfit
            // together under the account scope.
            await StyleOutfitBoardArchive.SaveAsync(
                ClientStyleOutfitPreparation.CacheRoot,
                ClientStyleOutfitPreparation.AccountScope,
                garmentId,
                outfitLookId,
                outfitAssetId,
                outfitImage,
                prepared,
                cancellationToken);
            archived?.Invoke(outfitAssetId);
            log($"整套搭配与后续拍摄已关联：{prepared.OutfitHash}");
            return new ClientLookBoardResult(outfitImage, outfitPromptPath, outfitLookId, outfitAssetId, "reference");
        }
        // Reached only when no style photo was downloaded, even if a background or grooming
        // reference was available.
        throw new InvalidOperationException("缺少当前风格的摄影参考原图，请刷新风格后重新搭配。");
    }

    /// <summary>风格当前背景：按账户令牌经云端取回。没有当前背景或读取失败时返回 null，
    /// 由调用方回退；失败只记日志，不影响生成流程。</summary>
    private static async Task<string?> ResolveStyleBackgroundAsync(
        string libraryStyleId,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        // Both guards return null without a network call. Later failures go to Services.Logger
        // rather than the caller's log, and a second client and GetAsync are used, independent of
        // GenerateAsync.
        if (string.IsNullOrWhiteSpace(libraryStyleId)) return null;
        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token)) return null;
        try
        {
            var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl ?? FallbackCloudBaseUrl;
            var client = new CloudStyleLibraryClient(Services.HttpClient, baseUrl, token, Path.Combine(AppPaths.RootDirectory, "style-library-cache"));
            var style = await client.GetAsync(libraryStyleId, cancellationToken);
            var background = style.Background;
            if (background is null) return null;
            var path = await client.BackgroundAsync(libraryStyleId, background, cancellationToken);
            log($"客户端搭配图：使用风格当前背景 {Path.GetFileName(path)}（{background.Width}×{background.Height}）。");
            return path;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            Services.Logger.Write($"客户端搭配图：读取风格背景失败（{libraryStyleId}）：{exception.Message}");
            return null;
        }
    }

    /// <summary>
    /// 一次生成运行期目录名：有云 job id 时使用它（去除非法字符），
    /// 否则得到一次性目录。
    /// </summary>
    private static string RunDirectoryName(string? cloudJobId)
    {
        // Invalid file-name characters become '_', and leading or trailing spaces and dots are
        // trimmed. An empty result falls back to a new Guid, and the name is cut to 96 characters.
        // For example "..." trims to empty and so becomes a Guid.
        var raw = string.IsNullOrWhiteSpace(cloudJobId)
            ? Guid.NewGuid().ToString("N")
            : cloudJobId.Trim();
        var invalid = Path.GetInvalidFileNameChars();
        var sanitized = new string(raw.Select(value => invalid.Contains(value) ? '_' : value).ToArray()).Trim(' ', '.');
        if (sanitized.Length == 0) sanitized = Guid.NewGuid().ToString("N");
        return sanitized.Length <= 96 ? sanitized : sanitized[..96];
    }

    /// <summary>Capture look for the per-look outfit prompt: the style's current lightweight
    /// analysis and photo summaries, else the persisted style_reference analysis.
    /// null = unresolvable.</summary>
    private static CaptureLook? ResolveCaptureLook(StyleLibraryStyle? libraryStyle, JsonElement stylePayload)
    {
        // The current lightweight presentation of the library style is preferred, together with
        // the summaries of its photos.
        if (libraryStyle is not null)
        {
            var lightweightPayload = StyleLightweightPresentation.Current(libraryStyle);
            if (lightweightPayload is not null)
            {
                return CaptureLookPolicy.Resolve(
                    lightweightPayload.Analysis.CameraSignature,
                    libraryStyle.Photos.Select(photo => photo.Summary),
                    lightweightPayload.Analysis.Photography);
            }
        }
        if (stylePayload.ValueKind == JsonValueKind.Object
            && stylePayload.TryGetProperty("style_reference", out var reference)
            && reference.ValueKind == JsonValueKind.Object
            && reference.TryGetProperty("lightweight_analysis", out var lightweight)
            && lightweight.ValueKind == JsonValueKind.Object
            && lightweight.TryGetProperty("analysis", out var analysis)
            && analysis.ValueKind == JsonValueKind.Object)
        {
            try
            {
                // The stored fallback has no photo summaries, so null is passed for them, and
                // unreadable JSON leaves the result null.
                var decoded = JsonSerializer.Deserialize<StyleLightweightAnalysis>(analysis.GetRawText());
                if (decoded is not null)
                {
                    return CaptureLookPolicy.Resolve(decoded.CameraSignature, null, decoded.Photography);
                }
            }
            catch (JsonException)
            {
                // Unreadable stored analysis: leave the capture look unresolved.
            }
        }
        return null;
    }

    /// <summary>
    /// A direct string property wins. Otherwise the children record, asset and data are searched
    /// recursively in that order, and the first non-blank hit is returned. For example
    /// {"record":{"record_id":"r1"}} gives "r1", and a non-string value under the name is ignored.
    /// </summary>
    private static string? ReadString(JsonElement element, string name)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }
        if (element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
        {
            return value.GetString();
        }
        foreach (var nested in new[] { "record", "asset", "data" })
        {
            if (element.TryGetProperty(nested, out var child))
            {
                var result = ReadString(child, name);
                if (!string.IsNullOrWhiteSpace(result)) return result;
            }
        }
        return null;
    }
}
