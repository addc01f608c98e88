/*
 * Prepares style-outfit photo sessions. PrepareAsync either reuses an archived look board or
 * assembles a budget of at most ten reference images: person, targets, style references, auxiliary
 * images and companions. It then hands those inputs to the fast cloud observation preparer when an
 * observation author exists, or otherwise to the session planner under a ten-minute watchdog. Each
 * model call goes through a closure built by Author. That closure turns every image into a
 * hash-verified JPEG derivative via PrepareAnalysisImageAsync, reads routing options through a
 * shared 30-second cache, and pre-authorizes, calls and voids billing across at most three calls.
 * Two further entry points turn reference photos into a photography brief, cached on disk by
 * content hash, or into a buyer-show template recipe.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// All state here is static, so the routing cache and the per-hash semaphores are shared by every
/// caller in the process.
/// </summary>
public static class ClientStyleOutfitPreparation
{
    /// <summary>
    /// Purpose passed to ResolveForPurpose by the second author that CreateRuntime builds. That
    /// author becomes runtime.ObservationAuthor, and its presence switches PrepareAsync to the fast
    /// path.
    /// </summary>
    const string FastObservationPurpose = "fast-photo-observation";
    /// <summary>
    /// Substitute purpose for scene observations on attempts 1 and 4. When no route resolves for
    /// it, Author falls back to the observation purpose and then to the ordinary analysis route.
    /// </summary>
    const string FastScenePurpose = "fast-photo-scene";
    // Account analysis routing changes rarely, while a busy generation can start
    // many image preparations. Share the default configuration,
    // but never cache a routing failure.
    static readonly TimeSpan AnalysisConfigTtl = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Lock object for the four fields below. Both AnalysisOptionsSharedAsync and
    /// FinishAnalysisConfigFlight read and write those fields only while holding it.
    /// </summary>
    static readonly object AnalysisConfigGate = new();
    /// <summary>
    /// Base URL and subaccount token joined by a newline. Both the cached value and the in-flight
    /// task are reused only when this key matches the caller's key by ordinal comparison.
    /// </summary>
    static string AnalysisConfigKey = "";
    /// <summary>
    /// Fetch shared by concurrent callers with the same key. FinishAnalysisConfigFlight clears it
    /// whatever way the task ends.
    /// </summary>
    static Task<AnalysisOptionSet>? AnalysisConfigFlight;
    /// <summary>
    /// Last successful options. They are written only when a flight runs to completion, so a
    /// faulted or cancelled fetch leaves the previous value and timestamp untouched.
    /// </summary>
    static AnalysisOptionSet? AnalysisConfigValue;
    /// <summary>
    /// Time of the last successful fetch, compared against AnalysisConfigTtl. Example: a value
    /// stored 31 seconds ago is not returned and triggers a new flight.
    /// </summary>
    static DateTimeOffset AnalysisConfigAt;

    /// <summary>
    /// Root for every derived cache used here: analysis media, sessions, retrieval, photo briefs,
    /// usage receipts and the garment client's cloud cache.
    /// </summary>
    public static string CacheRoot => Path.Combine(AppPaths.RootDirectory, "style-outfit");
    // Flash outfit preflight may upload the same local orientation/recipe images to
    // multiple compatible providers. Serialize work per immutable file hash and keep
    // one shared private derivative for every provider attempt.
    static readonly System.Collections.Concurrent.ConcurrentDictionary<string, SemaphoreSlim> AnalysisGates =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Partition key for caches and sessions, built as base URL, account and subaccount joined by
    /// '|'.
    /// </summary>
    public static string AccountScope
    {
        get
        {
            // Read at each access, so a changed login produces a different scope on the next call.
            var settings = Services.Settings;
            // Uses the main account id when it is set. Otherwise it uses the uppercase hex SHA-256
            // of the account token's UTF-8 bytes (an absent token hashes as an empty string), so
            // the raw token itself is not placed in the scope.
            var account = settings.CloudMainAccountId?.ToString() ??
                Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(settings.CloudAccountToken ?? "")));
            // Example: with main account id 42 and no subaccount, the result is the base URL, then
            // "42", then "main", separated by '|'.
            return string.Join("|", BaseUrl, account, settings.CloudSubaccountId?.ToString() ?? "main");
        }
    }

    /// <summary>
    /// Precedence: environment variable first, then the saved setting, then a built-in default. It
    /// is re-read on every access, so a changed environment value applies to later runtimes.
    /// </summary>
    static string BaseUrl => Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ??
        Services.Settings.CloudBaseUrl ?? "https://studio-cloud.example:18444/cloud";
    /// <summary>
    /// Flow: validate the framing plan, then try the look-board archive. Otherwise check identity,
    /// hash the targets, style references and auxiliary images, and fit them into the ten-image
    /// budget. Remaining slots go to user companions first, then to style-library companions or
    /// catalog retrieval. The result goes to the fast observation preparer or the
    /// ten-minute-guarded planner.
    /// </summary>
    public static async Task<StyleOutfitPreparedSession> PrepareAsync(
        CreativeDirection direction, IReadOnlyList<string> targets, CatalogGenerationSource? source, string identityPath,
        bool headless, int count, IReadOnlyList<string> stylePaths,
        IReadOnlyList<StyleOutfitAuthority> auxiliary, IReadOnlyDictionary<string, string> constraints,
        string targetFacts, bool isLookBoard, string variantKey, Action<string> log, CancellationToken ct,
        string? originalBoardPath = null, ClientStyleOutfitRuntime? runtime = null, bool allowGeneratedIdentity = false,
        IReadOnlyList<string>? accessoryFiles = null, StyleOutfitBatchShotContext? batchShotPlan = null,
        string? generatedIdentityProfile = null, IReadOnlyList<string>? shotStyleSourceIds = null)
    {
        // Validated before anything else, so a count outside 1–30 or a mismatched plan throws
        // before any archive read or network call.
        IReadOnlyList<PhotoFraming> framingPlan = ReadFramingPlan(constraints, count);
        // When no runtime is supplied, one is built from a snapshot of the current settings,
        // including both authors.
        runtime ??= CreateRuntime(log);
        var scope = runtime.AccountScope;
        var cache = runtime.CacheDirectory; var author = runtime.Author;
        // The archive is consulted only for look boards that have a catalog source. It is keyed by
        // cache, scope, source asset id and the original board path, or the first target when no
        // original path is given.
        if (isLookBoard && source != null)
        {
            var archived = await StyleOutfitBoardArchive.LoadAsync(
                cache, scope, source.AssetId, originalBoardPath ?? targets[0], ct);
            if (archived != null)
            {
                // The person check runs only when a person is used and an identity path was given;
                // a headless request skips it.
                if (!headless && !string.IsNullOrWhiteSpace(identityPath))
                {
                    // A missing or unparseable IdentityFromTarget constraint counts as false.
                    var targetIdentity = constraints.TryGetValue("IdentityFromTarget", out var raw) &&
                        bool.TryParse(raw, out var value) && value;
                    // Boards saved with a generated identity match only when IdentityFromTarget is
                    // true. Other boards match when the current identity file's SHA-256 equals the
                    // archived hash, ignoring case.
                    var archivedPersonMatches = archived.Inputs.GeneratedIdentity
                        ? targetIdentity
                        : Hash(identityPath).Equals(
                            archived.Inputs.IdentitySha256, StringComparison.OrdinalIgnoreCase);
                    if (!archivedPersonMatches)
                        throw new InvalidOperationException("此搭配图已绑定其他人物，请先为当前人物重新搭配。");
                }
                // Headless mode must equal the archived mode in both directions, even when no
                // identity path is given.
                if (headless != archived.Inputs.Headless)
                    throw new InvalidOperationException("当前人物模式与这张搭配图不一致，请重新搭配后拍摄。");
                // Auxiliary choices are wearing logistics, not visual garments
                // already contained in the archived board. Keep the frozen look
                // they produced, but refuse a changed background/hair/body anchor.
                foreach (var authority in auxiliary)
                {
                    // A null saved list is treated as empty. Each requested auxiliary image must
                    // then find a saved entry with the same Id, Role and image hash. Extra saved
                    // entries are allowed, and an empty request passes.
                    var saved = archived.Inputs.Auxiliary ?? Array.Empty<StyleOutfitAuthority>();
                    if (!saved.Any(candidate => candidate.Id == authority.Id &&
                            candidate.Role == authority.Role &&
                            candidate.Image.Sha256.Equals(
                                authority.Image.Sha256, StringComparison.OrdinalIgnoreCase)))
                        throw new InvalidOperationException(
                            "本次指定的背景、妆发或身体参考与搭配图的冻结方案不同，请先用这些设置重新搭配。");
                }
                // The archived inputs are rebuilt for the requested count. Current constraints
                // override archived keys through Merge, and the framing plan comes from this
                // request.
                var inputs = archived.CreatePhotoInputs(count) with
                {
                    CaptureConstraints = Merge(archived.Inputs.CaptureConstraints, constraints),
                    RequirePhotographyPlan = true,
                    FramingPlan = framingPlan
                };
                log("复用这张搭配图的整套商品、颜色、穿着状态和素材编号，只编排本次镜头。");
                // Goes straight to the session planner with the archive's identity path. This
                // skips the budget, companion and catalog steps below, since the board's garments
                // are already frozen.
                return await new StyleOutfitSessionPreparation().PrepareAsync(
                    inputs, archived.IdentityPath, JsonSerializer.Serialize(
                        direction, StyleOutfitAuthoring.JsonOptions),
                    Path.Combine(cache, "sessions"), scope, author, ct, false);
            }
            // Reached only when a look board has a source but no archive; preparation continues on
            // the fresh path.
            log("旧搭配图没有结构化会话记录，按整套视觉商品锁定，不重选搭配品。");
        }
        // Whitespace-only profiles are treated as absent; others are trimmed.
        var suppliedGeneratedProfile = string.IsNullOrWhiteSpace(generatedIdentityProfile)
            ? null : generatedIdentityProfile.Trim();
        // Generated identity applies only to non-headless shoots. It needs either a supplied
        // profile, or permission together with an empty identity path. Example:
        // allowGeneratedIdentity true and identityPath "" gives a generated identity.
        var generatedIdentity = !headless && (suppliedGeneratedProfile != null ||
            (allowGeneratedIdentity && string.IsNullOrWhiteSpace(identityPath)));
        // Without a generated identity, a non-headless shoot needs an identity file that exists on
        // disk.
        if (!headless && !generatedIdentity && (string.IsNullOrWhiteSpace(identityPath) || !File.Exists(identityPath)))
            throw new InvalidOperationException("请先选择拍摄人物；风格参考不能代替人物身份。");
        // Hashing reads each whole file now. Ids are "target-0", "target-1" and so on, in the
        // order of targets.
        var targetImages = targets.Select((path, i) => Image("target-" + i, path)).ToArray();
        // Without a catalog garment id, the product id comes from the content hash of the first
        // target image.
        var productId = source?.GarmentId ?? "uploaded-product:" + targetImages[0].Sha256;
        // Style paths are filtered to existing files and deduplicated by path ignoring case, not
        // by content. Ids are assigned after filtering.
        var references = stylePaths.Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select((p, i) => Image("style-" + i, p)).ToArray();
        if (references.Length == 0) throw new InvalidOperationException("风格拍摄缺少可用的摄影参考，请重新选择风格。");
        // On the fast path only the first style reference is kept, unless more than one shot style
        // source id was supplied.
        if (runtime.ObservationAuthor is { } && shotStyleSourceIds is not { Count: > 1 })
            references = FirstStyleReferenceOnly(references, log);
        // Trimming is attempted only with two or more auxiliary images; a single one is checked by
        // the slot test below.
        if (auxiliary.Count > 1)
        {
            // Ten images, minus one for the person unless headless, minus targets and references.
            // Example: person, two targets and one reference leave 6 auxiliary places.
            var maximumAuxiliary = 10 - (headless ? 0 : 1) - targetImages.Length - references.Length;
            if (auxiliary.Count > maximumAuxiliary)
            {
                // A preview/catalog search may return more than one representation
                // of a moodboard. Preserve one actual image of each auxiliary
                // type (pose, background and hair/makeup each remain useful)
                // before rejecting the whole generation for evidence we can still
                // safely split into higher-priority generation calls.
                var uniqueByRole = auxiliary.GroupBy(a => a.Role, StringComparer.OrdinalIgnoreCase)
                    .SelectMany(group => group.Take(1)).ToArray();
                if (uniqueByRole.Length < auxiliary.Count)
                    log($"参考图预算：辅助参考 {auxiliary.Count} 张只保留各类型第一张（{uniqueByRole.Length} 张）。");
                auxiliary = uniqueByRole;
            }
        }
        // Slots left for companions. Example: person, one target, one reference and two auxiliary
        // images leave 10 − 1 − 1 − 1 − 2 = 5. A negative value throws, and the message reports 10
        // − slots as the current total.
        var slots = 10 - (headless ? 0 : 1) - targetImages.Length - references.Length - auxiliary.Count;
        if (slots < 0) throw new InvalidOperationException($"参考图超过十张上限（当前 {10 - slots} 张），请减少风格参考、背景板或目标图后重试。");

        // Companions need a non-blank ItemId and a 64-character hash, the length of hex SHA-256.
        // Duplicates by ItemId keep their first occurrence.
        var styleItems = (direction.Companions ?? Array.Empty<StyleLibraryItem>())
            .Where(i => !string.IsNullOrWhiteSpace(i.ItemId) && i.Sha256.Length == 64)
            .GroupBy(i => i.ItemId).Select(g => g.First()).ToArray();
        // Style companions are used only outside look boards, with at least one free slot and at
        // least one valid item.
        var styleCompanions = !isLookBoard && slots > 0 && styleItems.Length > 0;
        // “My outfit” — the person already chose real owned companions.  Keep
        // them through the shoot even when the style also ships reference items.
        var userCompanions = accessoryFiles == null
            ? Array.Empty<string>()
            : accessoryFiles.Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        // The catalog is used only when no style companions apply and there is no observation
        // author, so the fast path does not read the catalog.
        var useCatalog = !isLookBoard && slots > 0 && !styleCompanions &&
            runtime.ObservationAuthor is null;

        // 风格参考/风格库给出的搭配品是用户挑好的，靠前；商品库第三照片
        // 可能已经没货，只当兜底。每种原图只下载一次，按内容去重计入这十张。
        var catalog = useCatalog ? new StyleOutfitCatalogIndex(runtime.Catalog, cache, scope) : null;
        // The cached snapshot is refreshed when it is absent or older than 15 minutes.
        StyleOutfitCatalogSnapshot? snapshot = useCatalog ? await catalog!.ReadCachedAsync(ct) : null;
        if (useCatalog && (snapshot is null || DateTimeOffset.UtcNow - snapshot.SavedAt > TimeSpan.FromMinutes(15)))
        {
            log("读取商品库已有廓形、版型、长度和颜色资料（不批量下载原图）…");
            snapshot = await catalog!.RefreshAsync(ct);
        }
        // Runs even without the catalog. With a null snapshot, TargetEvidence yields unverified
        // lineage and the metadata-unavailable uncertainty. The returned images may carry a view
        // taken from a matching catalog source.
        var evidence = TargetEvidence(source, targetImages, targetFacts, isLookBoard, snapshot);
        targetImages = evidence.Images;
        // The selected target product is always first in the product list.
        var products = new List<StyleOutfitProduct>
        {
            new(productId, "Selected actual product", targetImages, evidence.Facts, true)
        };
        // Seeded with every image already in the budget, so a companion whose content repeats a
        // target, reference or auxiliary image is skipped.
        var usedHashes = targetImages.Concat(references).Concat(auxiliary.Select(a => a.Image))
            .Select(image => image.Sha256).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // User intent (uploaded companions) precedes inventory.
        var userCompanionCount = 0;
        // User companions take slots before any style or catalog item. A content duplicate is
        // skipped without using a slot, and the counter rises only on success, so ids stay
        // consecutive.
        foreach (var file in userCompanions)
        {
            if (slots <= 0) break;
            var image = Image("user-companion-" + userCompanionCount, file);
            if (!usedHashes.Add(image.Sha256)) continue;
            products.Add(new StyleOutfitProduct("user-companion:" + image.Sha256,
                "用户指定搭配品", new[] { image }, "{}", false, StyleOutfitProductOrigin.Supplied));
            userCompanionCount++;
            slots--;
        }
        if (userCompanionCount > 0)
            log($"我的搭配中心：已锁定 {userCompanionCount} 件真实搭配品，不再让风格库同角色替换。");
        // The direction, constraints and variant key, serialized once and passed to whichever
        // preparer runs below.
        var evidenceJson = JsonSerializer.Serialize(new { direction, constraints, variantKey },
            StyleOutfitAuthoring.JsonOptions);
        if (styleCompanions)
        {
            // The target's role comes from attributes.category in the evidence facts. It stays
            // null when parsing raises JsonException.
            string? targetRole = null;
            try
            {
                using var targetEvidence = JsonDocument.Parse(evidence.Facts);
                var root = targetEvidence.RootElement;
                if (root.TryGetProperty("attributes", out var attributes) &&
                    attributes.TryGetProperty("category", out var category))
                    targetRole = StyleCompanionBinding.RoleForCategory(category.GetString());
            }
            catch (JsonException) { }
            // The seed input combines the variant key and product id, or uses the product id
            // alone. Different variant keys can therefore select different companions for the same
            // product.
            var seedInput = string.IsNullOrWhiteSpace(variantKey)
                ? productId : variantKey + "|" + productId;
            var seed = string.IsNullOrWhiteSpace(seedInput)
                ? 0 : StyleCompanionBinding.StableSeed(seedInput);
            // A single garment locks its own role. Several target images must
            // instead cover every uploaded angle; never lock a role or drop sibling views.
            var lockedRole = targetImages.Length > 1 ? null : targetRole;
            // Takes at most 7 minus the user companions. Example: 2 user companions allow up to 5
            // style items, still limited by the slot checks in the loop.
            var selected = slots >= 1
                ? StyleCompanionBinding.SelectForShoot(styleItems, lockedRole, seed, evidence.Facts)
                    .Take(Math.Max(0, 7 - userCompanionCount)).ToList()
                : new List<(StyleLibraryItem Item, string Role)>();
            if (slots <= 0 && styleItems.Length > 0)
                log("参考图预算：其余参考已占满十张，本次不加搭配品附件。");
            // The logged count is capped by the remaining slots, because the loop stops when slots
            // reach zero.
            log($"风格搭配品：从风格库 {styleItems.Length} 件里本地选取 {Math.Min(selected.Count, Math.Max(0, slots))} 件，不扫描商品库。");
            var client = runtime.StyleLibrary;
            // Each selected item is downloaded and hashed. A missing file, a hash different from
            // the item's catalogued SHA-256, or any exception skips that item and the loop
            // continues.
            foreach (var (item, _) in selected)
            {
                if (slots == 0) break;
                try
                {
                    // Public styles fetch through the library style id, or the direction id when
                    // that is null; private styles use the account's accessory endpoint.
                    var file = direction.IsPublic
                        ? await client.PublicAccessoryPhotoAsync(
                            direction.LibraryStyleId ?? direction.Id, item, false, ct)
                        : await client.AccessoryPhotoAsync(item, false, ct);
                    if (string.IsNullOrWhiteSpace(file) || !File.Exists(file)) continue;
                    var image = Image("style-item-" + item.ItemId, file);
                    // Only the exact catalogued pixels are attached, so a changed remote image is
                    // dropped rather than sent under the item's identity.
                    if (!image.Sha256.Equals(item.Sha256, StringComparison.OrdinalIgnoreCase))
                    {
                        log("风格搭配品原图已变化，已跳过（" + item.Name + "）。");
                        continue;
                    }
                    products.Add(new StyleOutfitProduct(item.ItemId, item.Name, new[] { image },
                        JsonSerializer.Serialize(item), false, StyleOutfitProductOrigin.Supplied));
                    slots--;
                }
                catch (Exception ex)
                {
                    log("风格搭配品读取失败（" + item.Name + "）：" + ex.Message);
                }
            }
        }
        else if (useCatalog)
        {
            // Failed entries are only logged; retrieval still runs on the rest of the snapshot.
            if (!snapshot!.IsComplete)
                log($"商品库有 {snapshot.Failures.Length} 款资料暂不可用，本次不把它们当作已排除的候选。");
            // The retrieval context omits camera-only constraint keys and sorts the rest
            // ordinally, so camera settings and dictionary order do not change its serialization.
            // The identity hash is empty for headless or generated people.
            var authorJson = JsonSerializer.Serialize(new
            {
                direction,
                TargetContract = evidence.Facts,
                TargetIdentitySha256 = headless || generatedIdentity ? "" : Hash(identityPath),
                TargetHeadless = headless,
                TargetGeneratedIdentity = generatedIdentity,
                RetrievalConstraints = constraints
                    .Where(p => !CameraOnlyConstraints.Contains(p.Key))
                    .OrderBy(p => p.Key, StringComparer.Ordinal)
                    .ToDictionary(p => p.Key, p => p.Value)
            }, StyleOutfitAuthoring.JsonOptions);
            // Targets come before references, matching the order used in the budget.
            var orderedTargetAndReferenceImages = targetImages.Concat(references).ToArray();
            // Four catalog garments are the most one ten-image call carries.
            var fastCandidates = await new StyleOutfitCatalogRetrieval().RetrieveAsync(
                snapshot!, new[] { productId }, Math.Min(4, slots), authorJson,
                orderedTargetAndReferenceImages, Path.Combine(cache, "retrieval"), scope, author, ct);
            foreach (var entry in fastCandidates)
            {
                if (slots == 0) break;
                // Each candidate resolves to at most one image. Slots fall by the number actually
                // resolved, so a candidate without an image still becomes a product but uses no
                // slot.
                var sourceImages = (await catalog!.ResolveAsync(entry, ct)).Take(1)
                    .Select(resolved => Image(
                        "catalog-" + resolved.Source.AssetId,
                        resolved.Path,
                        resolved.Source.View.ToLowerInvariant())).ToArray();
                products.Add(new StyleOutfitProduct(
                    entry.ProductId, entry.ProductName, sourceImages,
                    JsonSerializer.Serialize(new
                    {
                        color = entry.Color,
                        attributes = entry.SavedAttributes,
                        report = entry.SavedReport,
                        colorFacts = entry.ColorFacts,
                        uncertainty = entry.Uncertainty
                    }), false));
                slots -= sourceImages.Length;
            }
        }
        else if (!isLookBoard && slots > 0)
            log("风格没有可用搭配品：不扫描商品库，按大模型兜底。");

        // The client may only select/extract/validate exact original pixels.  Every
        // observation, retrieval, material assertion and inventory generation is
        // delegated to cloud-service's expected-hash contract.
        var fastInputs = new StyleOutfitInputs(direction.LibraryStyleId ?? direction.Id,
            headless || generatedIdentity ? "" : Hash(identityPath), references,
            products, count, Array.Empty<StyleOutfitStatePermission>(), true, null, null,
            auxiliary, constraints, headless, null, generatedIdentity, null,
            true, true, true, framingPlan, false, suppliedGeneratedProfile ?? "",
            shotStyleSourceIds);
        // With an observation author, unsupported inputs throw
        // StyleOutfitFastPathUnavailableException here instead of falling through to the planner.
        if (runtime.ObservationAuthor is { } observationAuthor)
        {
            var unsupported = StyleOutfitFastPreparation.UnsupportedReason(fastInputs);
            if (unsupported != null)
                throw new StyleOutfitFastPathUnavailableException("fast_unsupported", unsupported);
            try
            {
                return await StyleOutfitFastPreparation.PrepareAsync(fastInputs, identityPath, evidenceJson,
                    Path.Combine(cache, "sessions"), scope, observationAuthor, log, ct, batchShotPlan);
            }
            catch (StyleOutfitFastPlanException ex) when (IsRetryableFastPlanFailure(ex.Code))
            {
                // One fingerprinted schema/contract defect in generated JSON is not
                // a provider outage or a reason to degrade to the legacy planner.
                // Retry the complete cloud-owned chain once with fresh context.
                log("快速搭配合同校验失败（" + ex.Code + "），自动重新分析一次…");
                // The second attempt has no handler, so any failure from it propagates to the
                // caller.
                return await StyleOutfitFastPreparation.PrepareAsync(fastInputs, identityPath, evidenceJson,
                    Path.Combine(cache, "sessions"), scope, observationAuthor, log, ct, batchShotPlan);
            }
        }
        log("按实际商品图片检查廓形与穿着关系，再决定原色搭配或改色，编排整组拍摄…");
        // The linked source ends the planner after ten minutes while still honouring the caller's
        // token.
        using var watchdog = CancellationTokenSource.CreateLinkedTokenSource(ct);
        watchdog.CancelAfter(TimeSpan.FromMinutes(10));
        try
        {
            return await new StyleOutfitSessionPreparation().PrepareAsync(
                fastInputs, headless || generatedIdentity ? "" : identityPath, evidenceJson,
                Path.Combine(cache, "sessions"), scope, author, watchdog.Token, true);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Raised only when the watchdog fired; cancellation by the caller's own token passes
            // through unchanged.
            throw new StyleOutfitPreparationException("outfit_preparation_timeout",
                "生成拍摄方案超过 10 分钟没有完成。请检查网络、代理/VPN 或安全软件（如 360）后重试；本次尚未提交出图。", null);
        }
    }

    /// <summary>
    /// Hashes the file at call time, so the image records the bytes present at that moment.
    /// </summary>
    public static StyleOutfitImage Image(string id, string path, string? view = null) => new(id, Hash(path), path, view);
    /// <summary>
    /// Returns uppercase hex; comparisons elsewhere ignore case.
    /// </summary>
    static string Hash(string path) => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));

    /// <summary>
    /// The FramingPlan key is matched ignoring case. Missing, blank or literal "null" values give
    /// Automatic for every shot. Otherwise the value must be a JSON array of exactly count defined
    /// values. Example: count 3 with a two-entry array throws, as does any number outside the enum.
    /// </summary>
    static IReadOnlyList<PhotoFraming> ReadFramingPlan(IReadOnlyDictionary<string, string> constraints, int count)
    {
        if (count is < 1 or > 30) throw new InvalidOperationException("拍摄张数须为 1–30 张。");
        var raw = constraints.FirstOrDefault(pair => pair.Key.Equals("FramingPlan", StringComparison.OrdinalIgnoreCase)).Value;
        if (string.IsNullOrWhiteSpace(raw) || raw.Trim() == "null")
            return Enumerable.Repeat(PhotoFraming.Automatic, count).ToArray();
        try
        {
            var plan = JsonSerializer.Deserialize<PhotoFraming[]>(raw, StyleOutfitAuthoring.JsonOptions);
            if (plan is not null && plan.Length == count &&
                plan.All(framing => Enum.IsDefined(framing)))
                return plan;
        }
        catch (JsonException) { }
        throw new InvalidOperationException("景别分配与拍摄张数不一致或包含无效景别，请重新打开景别设置后应用。");
    }

    /// Choose the bounded image actually sent to a visual provider.
    /// Never let a provider attempt re-create or race a large preview.
    public static async Task<string> PrepareAnalysisImageAsync(
        StyleOutfitMediaBinding binding, string analysisRoot, CancellationToken ct = default)
    {
        // Flow: verify the source hash, freeze a copy under a directory named by that hash, then
        // reuse a validated published preview or build one in staging and move it into place. Each
        // step either returns a validated preview path or throws.
        ct.ThrowIfCancellationRequested();
        // The bytes are read once and reused for the frozen copy and the derivative, so both come
        // from the contents that matched the binding's hash.
        var bytes = await File.ReadAllBytesAsync(binding.Path, ct).ConfigureAwait(false);
        var sha = Convert.ToHexString(SHA256.HashData(bytes));
        if (!sha.Equals(binding.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("搭配分析素材已变化，请重新选择。");
        // Full paths normalise spellings of the same directory, and the gate dictionary ignores
        // case, so equivalent paths share one semaphore.
        var directory = Path.GetFullPath(Path.Combine(analysisRoot, sha));
        // The semaphore serialises work within this process; races with other processes are
        // settled by the atomic moves below. Gates stay in the dictionary once added.
        var gate = AnalysisGates.GetOrAdd(directory, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(directory);
            // The frozen copy keeps the source extension, lowercased.
            var frozen = Path.Combine(directory, "source" + Path.GetExtension(binding.Path).ToLowerInvariant());
            // The folder name encodes the transform version together with the
            // "jpeg-q88-max2048-v2" label checked in the receipt. Changing the transform needs
            // both updated.
            var published = Path.Combine(directory, "preview-v2-2048");
            var preview = Path.Combine(published, "preview.jpg");
            // The copy is written to a unique temporary file and published without overwriting;
            // the finally block removes the temporary file if a failure or a lost race left it
            // behind.
            if (!File.Exists(frozen))
            {
                // Another process/provider may have completed while we waited.
                var temporary = frozen + "." + Guid.NewGuid().ToString("N") + ".tmp";
                try
                {
                    await File.WriteAllBytesAsync(temporary, bytes, ct).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    Publish(temporary, frozen);
                }
                finally { if (File.Exists(temporary)) File.Delete(temporary); }
            }
            // The frozen copy is re-hashed on every call, so a damaged cached copy throws instead
            // of being used.
            if (!Hash(frozen).Equals(sha, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("搭配分析原图缓存校验失败。");
            // An existing preview is validated, not rebuilt; a failed validation throws.
            if (Directory.Exists(published))
            {
                ValidateAnalysisReceipt(published, sha, "jpeg-q88-max2048-v2");
                return preview;
            }
            // A unique staging folder per attempt keeps concurrent builders from writing into each
            // other's files.
            var staging = Path.Combine(directory, "preview-" + Guid.NewGuid().ToString("N") + ".tmp");
            Directory.CreateDirectory(staging);
            var temporaryPreview = Path.Combine(staging, "preview.jpg");
            try
            {
                // The derivative is validated after being written to staging and before its
                // receipt is created, so an invalid image is never published.
                var derivative = CreateAnalysisDerivative(bytes);
                await File.WriteAllBytesAsync(temporaryPreview, derivative, ct).ConfigureAwait(false);
                ValidateAnalysisImage(derivative);
                // The receipt binds the source hash, the transform label and the preview hash;
                // ValidateAnalysisReceipt checks all three.
                var receipt = new AnalysisDerivativeReceipt(sha,
                    "jpeg-q88-max2048-v2", Convert.ToHexString(SHA256.HashData(derivative)));
                await File.WriteAllTextAsync(Path.Combine(staging, "manifest.json"),
                    JsonSerializer.Serialize(receipt), ct).ConfigureAwait(false);
                // This is the last cancellation check before publishing. After the move, a race
                // lost to another publisher is tolerated only if the published folder exists, and
                // the winner is then validated.
                ct.ThrowIfCancellationRequested();
                // The SHA-256 in the directory name is the object's primary key.
                // A race simply proceeds with the winner after validation.
                try { Directory.Move(staging, published); }
                catch (IOException) when (Directory.Exists(published)) { }
                ValidateAnalysisReceipt(published, sha, "jpeg-q88-max2048-v2");
                return preview;
            }
            finally
            {
                // After a successful move the staging folder no longer exists; otherwise it is
                // removed recursively.
                if (Directory.Exists(staging)) Directory.Delete(staging, true);
            }
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Scales so the longest edge is at most 2048 and never enlarges. Example: 4000×3000 gives
    /// scale 0.512 and 2048×1536. Each side is at least 1 pixel, resampling uses Mitchell cubic,
    /// and the output is JPEG at quality 88.
    /// </summary>
    static byte[] CreateAnalysisDerivative(byte[] bytes)
    {
        using var source = SkiaSharp.SKBitmap.Decode(bytes) ??
            throw new InvalidOperationException("搭配分析原图无法解码，请重新选择可读取的图片。");
        const double MaxEdge = 2048;
        var scale = Math.Min(1.0, MaxEdge / Math.Max(source.Width, source.Height));
        using var resized = scale >= 1.0 ? source.Copy()
            : source.Resize(new SkiaSharp.SKImageInfo(
                Math.Max(1, (int)Math.Round(source.Width * scale)),
                Math.Max(1, (int)Math.Round(source.Height * scale))),
                new SkiaSharp.SKSamplingOptions(SkiaSharp.SKCubicResampler.Mitchell));
        if (resized is null) throw new InvalidOperationException("搭配分析预览缩放失败。");
        using var image = SkiaSharp.SKImage.FromBitmap(resized);
        using var data = image.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 88) ??
            throw new InvalidOperationException("搭配分析预览编码失败。");
        return data.ToArray() ??
            throw new InvalidOperationException("搭配分析预览编码失败。");
    }

    /// <summary>
    /// Moves without overwriting. A collision with an existing destination is accepted, and the
    /// caller then verifies that destination's hash.
    /// </summary>
    static void Publish(string temporary, string destination)
    {
        try
        {
            File.Move(temporary, destination, false);
        }
        catch (IOException) when (File.Exists(destination))
        {
            // A concurrent process beat us; keep and verify its object.
        }
    }

    /// <summary>
    /// Stored as manifest.json using default serializer options, so property names keep their
    /// PascalCase spelling.
    /// </summary>
    sealed record AnalysisDerivativeReceipt(string SourceSha256, string Transform, string PreviewSha256);

    /// <summary>
    /// Requires both files and a parseable manifest. The source and preview hashes must match
    /// ignoring case, the transform label must match exactly, and the preview must then pass the
    /// size check.
    /// </summary>
    static void ValidateAnalysisReceipt(string directory, string sourceSha, string transform)
    {
        var preview = Path.Combine(directory, "preview.jpg");
        var manifest = Path.Combine(directory, "manifest.json");
        if (!File.Exists(preview) || !File.Exists(manifest))
            throw new InvalidOperationException("搭配分析预览缓存缺少完整来源校验记录，请检查缓存后重试。");
        AnalysisDerivativeReceipt? receipt;
        try
        {
            receipt = JsonSerializer.Deserialize<AnalysisDerivativeReceipt>(File.ReadAllText(manifest));
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException("搭配分析预览来源校验记录无效。", ex);
        }
        var bytes = File.ReadAllBytes(preview);
        if (receipt is null || !receipt.SourceSha256.Equals(sourceSha, StringComparison.OrdinalIgnoreCase) ||
            receipt.Transform != transform || !receipt.PreviewSha256.Equals(
                Convert.ToHexString(SHA256.HashData(bytes)), StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("搭配分析预览与原图或处理版本的校验记录不一致，请检查缓存后重试。");
        ValidateAnalysisImage(bytes);
    }

    /// <summary>
    /// Shares the 2048 limit with CreateAnalysisDerivative. The image must decode with both sides
    /// at least 1 and the longest edge at most 2048.
    /// </summary>
    static void ValidateAnalysisImage(byte[] bytes)
    {
        using var bitmap = SkiaSharp.SKBitmap.Decode(bytes);
        if (bitmap is null || bitmap.Width < 1 || bitmap.Height < 1 ||
            Math.Max(bitmap.Width, bitmap.Height) > 2048)
            throw new InvalidOperationException("搭配分析预览缓存无效或尺寸超限，请检查缓存后重试。");
    }

    /// <summary>
    /// Narrows the catalog entries for the source garment by colour, then by claimed asset ids,
    /// then by supplied image hashes. It records for each supplied image how it was verified and
    /// returns the images with verified views plus a JSON facts document.
    /// </summary>
    static (StyleOutfitImage[] Images, string Facts) TargetEvidence(
        CatalogGenerationSource? source, StyleOutfitImage[] supplied, string? savedFacts,
        bool completeVisualTarget, StyleOutfitCatalogSnapshot? snapshot)
    {
        // Without a source or snapshot this list is empty, so every narrowing step does nothing
        // and every image is recorded as unverified.
        var entries = source != null && snapshot != null
            ? snapshot.Entries.Where(e => e.ProductId == source.GarmentId).ToArray()
            : Array.Empty<StyleOutfitCatalogEntry>();
        // A product may be the same physical garment in more than one listed
        // colour. Never name every possible colour once a supplied source image
        // already identifies the original photograph.
        var selected = string.IsNullOrWhiteSpace(source?.ColorName)
            ? entries : entries.Where(e => CatalogColorIdentity.Equivalent(e.Color, source!.ColorName)).ToArray();
        // A legacy multi-source saved look may already contain several views of
        // one exact variant. Its presence must not veto the already chosen
        // original-photo colour; instead, prefer an entry that shares its
        // original photograph and fall back to the saved color if no row in
        // this snapshot exposes that source id (for example, an unshared
        // single-garment look).
        var claimedIds = source?.AssetIds is { Length: > 0 } ids ? ids
            : string.IsNullOrWhiteSpace(source?.AssetId) ? Array.Empty<string>()
            : new[] { source.AssetId! };
        // Ids absent from every entry are ignored. Ids found in entries narrow the selection, and
        // an empty intersection throws. Example: colour filter leaves {A} but the claimed id
        // appears only in entry B, so the method throws.
        foreach (var id in claimedIds)
        {
            var matching = entries.Where(e => e.Sources.Any(s => s.AssetId == id)).ToArray();
            if (matching.Length > 0)
            {
                selected = selected.Intersect(matching).ToArray();
                if (selected.Length == 0)
                    throw new InvalidOperationException("所选商品颜色与已保存的原图来源不一致，请重新选择商品图片。");
            }
        }
        // Supplied image hashes narrow the selection the same way, and an empty intersection
        // throws.
        foreach (var image in supplied)
        {
            var matching = entries.Where(e => e.Sources.Any(s =>
                s.Sha256.Equals(image.Sha256, StringComparison.OrdinalIgnoreCase))).ToArray();
            if (matching.Length > 0)
            {
                selected = selected.Intersect(matching).ToArray();
                if (selected.Length == 0)
                    throw new InvalidOperationException("当前商品原图属于其他已保存颜色，请重新选择商品图片。");
            }
        }
        // Source files selected in the UI are separate JPEG/WebP copies from the
        // cloud. Public CDN previews cannot authenticate the object identity, so
        // reconstruct source_id/source_sha from the verified receipt actually
        // served to this account. View hints remain metadata, not proof.
        var lineage = new List<object>();
        // Per image: look for an exact hash match among the selected entries' sources, then fall
        // back to the source whose id matches the claimed id at the same index, searching all
        // entries. Only an exact match sets the view and marks the join as exact original bytes.
        var images = supplied.Select((image, index) =>
        {
            var exact = selected.SelectMany(e => e.Sources.Select(s => (Entry: e, Source: s)))
                .FirstOrDefault(s => s.Source.Sha256.Equals(image.Sha256, StringComparison.OrdinalIgnoreCase));
            var claimedSource = index < claimedIds.Length
                ? entries.SelectMany(e => e.Sources).FirstOrDefault(s => s.AssetId == claimedIds[index])
                : null;
            var verified = exact.Source ?? claimedSource;
            lineage.Add(new
            {
                supplied_asset_id = image.Id,
                supplied_sha256 = image.Sha256,
                source_id = verified?.AssetId,
                source_sha = verified?.Sha256,
                verified_view = verified?.View,
                join = exact.Source == null ? "unverified_supplied_reference" : "exact_original_bytes"
            });
            return image with { View = exact.Source?.View.ToLowerInvariant() };
        }).ToArray();
        // One remaining entry supplies attributes, report and colour facts. Several entries give
        // an ambiguity marker, and none gives the metadata-unavailable note.
        var singleSelectedEntry = selected.Length == 1 ? selected[0] : null;
        var uncertainty = singleSelectedEntry?.Uncertainty
            ?? (selected.Length > 1
                ? new[] { "selected_color_variant_ambiguous" }
                : new[] { "Selected source metadata is unavailable; supplied images remain the actual visual evidence." });
        return (images, JsonSerializer.Serialize(new
        {
            selected_source = source,
            supplied_images = savedFacts,
            complete_visual_target = completeVisualTarget,
            attributes = singleSelectedEntry?.SavedAttributes,
            report = singleSelectedEntry?.SavedReport,
            color_facts = singleSelectedEntry?.ColorFacts,
            uncertainty,
            source_lineage = lineage
        }));
    }

    /// <summary>
    /// Values from the second dictionary override the first. With a null first, the result copies
    /// the second. Keys are compared ordinally, so keys differing only by case are both kept.
    /// </summary>
    static IReadOnlyDictionary<string, string> Merge(
        IReadOnlyDictionary<string, string>? first, IReadOnlyDictionary<string, string> second)
    {
        var merged = first?.ToDictionary(k => k.Key, k => k.Value) ?? new Dictionary<string, string>();
        foreach (var pair in second) merged[pair.Key] = pair.Value;
        return merged;
    }

    /// <summary>
    /// The codes for which PrepareAsync reruns the fast preparation once.
    /// </summary>
    static bool IsRetryableFastPlanFailure(string code) => code is
        "fast_plan_invalid" or "fast_observation_invalid" or
        "fast_target_pieces_invalid" or "fast_generated_person_invalid";

    /// <summary>
    /// The keys requested here are the ones ParsePhotographyBrief reads. Changing the field set
    /// affects the parser and the "v4" cache version used for stored briefs.
    /// </summary>
    const string PhotographyBriefInstruction = """
        You are analysing one photography reference for a later fashion-photo shoot. Return compact Chinese JSON only; no prose, no markdown fence.
        The reference may have its face or head masked for privacy. Never infer identity or exact facial features from a masked area; you may still read body pose, camera, framing, clothing, environment and light.
        Do not invent details that are not visible. If a field cannot be observed, use null or an empty string/array instead of a generic guess.
        Fields:
        summary: 2–3 sentences describing the photographic direction and why it reads that way.
        reference_person_gender: one of "female", "male" or "unknown". Report only the apparent gender presentation of the single clearly visible adult foreground person; never identify the person. Judge it from the whole visible presentation — body silhouette, visible hair length/style, clothing cut, styling and posture — not only from the face. A grey/blank face mask, mosaic, sticker, phone, cropped head or privacy redaction is NOT a reason to return "unknown" when the body, hair and outfit clearly present as one gender. Use "unknown" only when there is no adult person, more than one foreground adult, a child, or the presentation is genuinely ambiguous.
        style_keywords: a JSON array of 3–6 short keyword strings.
        photography: main setting, framing/景别, light and tonal treatment, including differences between supplied views.
        selfie_photo_count: integer, 0 to the number of supplied photos. Count only photos where the subject is clearly taking the photo themselves (mirror selfie, front-facing arm's-length selfie, or a phone held toward the lens to shoot). A phone carried as a prop, or a photo clearly taken by someone else, is not a selfie. Count each supplied photo once; if unsure, 0.
        hair_makeup_and_mood: only clearly visible hair, makeup and mood direction.
        color_relationships: a JSON array of 2–4 observation strings covering dominant, supporting and accent colours and material colour relationships.
        silhouette_and_wearing: a JSON array of 3–5 observation strings covering fit, volume, length, waistline, layering, closures and wearing relationships.
        key_elements: a JSON array of 3–5 visible garments, materials, construction details or accessories that define the direction; include replaceable alternatives where useful.
        energy_level: one of low, moderate, high, or unknown.
        pose_and_expression: a JSON array of 4–8 concrete observation strings. For each, name body orientation, weight transfer, hand/arm use, leg line, head direction and gaze/expression as actually visible; never default every view to a neutral frontal stance.
        camera_signature: an object whose values are strings (handheld must be the string "true" or "false") with medium, camera_height, shooting_distance, depth_of_field, highlight_handling, handheld, flash and evidence. Describe only observable character: smartphone/compact_digital/interchangeable_lens/unknown, camera height relative to the subject, shooting distance, shallow/deep depth, highlight roll-off, handheld character, flash presence. Never invent a brand, focal length, aperture, ISO or EXIF.
        Return exactly one JSON object with those keys; use JSON arrays for the fields marked as arrays.
        """;

    // One compact, account-independent template recipe from blogger reference
    // photos. Identity is intentionally NEVER read; the client only extracts the
    // shooting method (scene, count, framing, light, styling). The user confirms
    // and edits the result before anything is saved.
    const string BuyerShowTemplateInstruction = """
        You analyze a set of buyer-show reference photos from a style blogger and turn them into one reusable template recipe. Return exactly one compact JSON object only; no prose, no markdown fence.
        The references show a real person and clothes. Never identify the person, face, brand, logo, text or exact product; you are extracting the shooting method only.
        Fields:
        - name: short Chinese template name, 4–12 characters, no brand.
        - scene: short Chinese scene type (试衣间/卧室/咖啡店/街拍/商场/电梯/校园/户外…).
        - scenePrompt: one or two English sentences describing an EMPTY version of the same type of place for generating a new scene plate. No people; include walls/floor/furniture/light direction; do not copy any person, text, logo or exact unique object from the references.
        - shots: integer 1–6, equal to the number of distinct shots in the references (usually the number of supplied images; collapse duplicates of the same moment).
        - framings: exactly `shots` entries in order, each one of FullBody, ThreeQuarter, HalfBody, CloseUp. Match the visible crop of the corresponding reference: full body with shoes = FullBody; knees/thigh = ThreeQuarter; waist/chest = HalfBody; face or fabric detail = CloseUp.
        - capture: one of phone_snapshot, phone_selfie, phone_influencer. Use phone_selfie only when a mirror/phone selfie relationship is clearly visible; phone_influencer for polished posed phone portraits; otherwise phone_snapshot.
        - stylingDirection: one of sweet, commute, minimal, street, casual, sport, outdoor.
        - gender: one of FEMALE, MALE, KIDS, or "" when unclear.
        - toneKey: one of neutral, warm, cool, golden, fluorescent, mixed. Read the white balance and practical light, not the clothes.
        - summary: one short Chinese sentence describing the shooting method and styling direction, for the template card.
        - tags: 3–5 short Chinese tags covering scene, style and mood.
        Do not return any other keys. Do not invent a shot count, crop or light that is not visible. Write scenePrompt in English only; write name/scene/summary/tags in Chinese.
        """;

    /// Analyze up to six local reference photos into one reusable template
    /// recipe. The result is a compact JSON object; nothing is saved here — the
    /// caller shows it for the user to confirm and edit first. Identity is
    /// never read: only the shooting method is extracted.
    public static async Task<string> AnalyzeBuyerShowTemplateAsync(
        IReadOnlyList<string> imagePaths, Action<string> log, CancellationToken ct)
    {
        // Keeps up to six existing, path-distinct files. A single request goes to the observation
        // author when there is one, and the raw response is returned unparsed.
        var files = imagePaths.Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(6).ToArray();
        if (files.Length == 0) throw new InvalidOperationException("请先选择至少 1 张参考图。");
        var runtime = CreateRuntime(log);
        var author = runtime.ObservationAuthor ?? runtime.Author;
        // Media indices are 1-based; Author uses them in the "@ImageN" label attached to each
        // image.
        var media = files.Select((path, index) => new StyleOutfitMediaBinding(
            index + 1, "template-ref-" + index, "buyer-show template reference; style evidence only",
            path, Hash(path))).ToArray();
        var request = new StyleOutfitAuthorRequest(BuyerShowTemplateInstruction,
            JsonSerializer.Serialize(new { task = "buyer-show-template-analyze", referenceCount = files.Length },
                StyleOutfitAuthoring.JsonOptions), media);
        log("买家秀模板：正在分析参考图…");
        // The author retries across routes internally. This data has none of AuthorKind's markers,
        // so the scene-route switch does not apply.
        var response = await author(request, 1, ct);
        log("买家秀模板：参考图分析完成。");
        return response.Raw;
    }

    /// Observes up to three verified pixels and returns a bounded English prompt
    /// contribution.
    public static async Task<StylePhotoBrief?> AnalyzePhotographyReferenceAsync(
        IReadOnlyList<string> paths, Action<string> log, CancellationToken ct)
    {
        // Keeps up to three existing, path-distinct files.
        var files = paths.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(3).ToArray();
        if (files.Length == 0) return null;
        // Hashes are computed once and reused for the cache key and the media bindings.
        var hashes = files.Select(path => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)))).ToArray();
        var cacheDirectory = Path.Combine(CacheRoot, "photo-reference-brief");
        // Versioned so older observations of the same pixels are not reused.
        var cacheKey = Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes("v4|" + string.Join("|", hashes)))).Substring(0, 24);
        var cachePath = Path.Combine(cacheDirectory, cacheKey + ".json");
        try
        {
            // A cached brief is used only when it has content; a missing photo count is filled
            // from the current file count. Read and parse errors of the listed types are logged
            // and fall through to a fresh analysis.
            if (File.Exists(cachePath))
            {
                var cached = JsonSerializer.Deserialize<StylePhotoBrief>(
                    File.ReadAllText(cachePath), StyleOutfitAuthoring.JsonOptions);
                if (cached?.HasContent == true)
                {
                    if (cached.ReferencePhotoCount <= 0)
                        cached = cached with { ReferencePhotoCount = files.Length };
                    log("摄影参考：复用已缓存的轻量分析。");
                    return cached;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            log("摄影参考：缓存读取失败，将重新分析（" + ex.GetType().Name + "）。");
        }

        // A new runtime is built here, so routing and credentials come from the current settings.
        var runtime = CreateRuntime(log);
        var author = runtime.ObservationAuthor ?? runtime.Author;
        var media = files.Select((path, index) => new StyleOutfitMediaBinding(
            index + 1, "style-" + index, "photography reference; style evidence only", path, hashes[index]))
            .ToArray();
        var request = new StyleOutfitAuthorRequest(PhotographyBriefInstruction,
            JsonSerializer.Serialize(new { task = "photography-reference-brief" },
                StyleOutfitAuthoring.JsonOptions), media);
        try
        {
            // An empty or unparseable answer returns null and is not cached.
            var response = await author(request, 1, ct);
            var brief = ParsePhotographyBrief(response.Raw);
            if (brief is null || !brief.HasContent)
            {
                log("摄影参考：轻量分析没有返回可用的风格要点，继续使用通用参考描述。");
                return null;
            }
            // The count of files actually sent is recorded; the brief is written to a unique
            // temporary file and then moved over any older cache file.
            brief = brief with { ReferencePhotoCount = files.Length };
            Directory.CreateDirectory(cacheDirectory);
            var temporary = cachePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                await File.WriteAllTextAsync(temporary,
                    JsonSerializer.Serialize(brief, StyleOutfitAuthoring.JsonOptions), ct);
                File.Move(temporary, cachePath, true);
            }
            finally { try { if (File.Exists(temporary)) File.Delete(temporary); } catch { } }
            log("摄影参考：轻量分析完成并已缓存（下次同图直接复用）。");
            return brief;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            // This is only photography inspiration; the visual product/person
            // authors remain the hard gate for generation safety.
            log("摄影参考：轻量分析失败，继续使用通用参考描述（" + ex.GetType().Name + "）。");
            // Any failure other than cancellation returns null, so callers continue with the
            // generic reference description.
            return null;
        }
    }

    /// <summary>
    /// Removes an optional markdown fence, keeps the text from the first '{' to the last '}', and
    /// maps the parsed object into a brief.
    /// </summary>
    static StylePhotoBrief? ParsePhotographyBrief(string raw)
    {
        // Accepts a JSON number or a numeric string, clamps negatives to 0, and returns 0 for
        // anything else. Example: "2" gives 2 and -1 gives 0.
        static int Int(JsonObject source, string key) =>
            source[key] is JsonValue value
                ? (value.TryGetValue<int>(out var number) ? Math.Max(0, number)
                   : int.TryParse(value.ToJsonString().Trim('"'), out var parsed)
                        ? Math.Max(0, parsed) : 0)
                : 0;
        try
        {
            var clean = raw.Trim();
            // A fenced answer loses its first line and everything from the last fence onward.
            if (clean.StartsWith("```", StringComparison.Ordinal))
            {
                var newline = clean.IndexOf('\n');
                if (newline >= 0) clean = clean[(newline + 1)..];
                var end = clean.LastIndexOf("```", StringComparison.Ordinal);
                if (end >= 0) clean = clean[..end];
            }
            // Surrounding prose is tolerated; without a brace pair in the right order the result
            // is null.
            var start = clean.IndexOf('{');
            var finish = clean.LastIndexOf('}');
            if (start < 0 || finish <= start) return null;
            if (JsonNode.Parse(clean[start..(finish + 1)]) is not JsonObject value) return null;
            var cameraSignature = value["camera_signature"] is JsonObject cameraJson
                ? new StyleCameraSignature(JsonText(cameraJson, "medium"), JsonText(cameraJson, "camera_height"),
                    JsonText(cameraJson, "shooting_distance"), JsonText(cameraJson, "depth_of_field"),
                    JsonText(cameraJson, "highlight_handling"), JsonText(cameraJson, "handheld"),
                    JsonText(cameraJson, "flash"), JsonText(cameraJson, "evidence"))
                : null;
            // A signature with no content becomes null rather than an empty object.
            if (cameraSignature is not null && !cameraSignature.HasContent) cameraSignature = null;
            // The reference photo count is 0 here; AnalyzePhotographyReferenceAsync fills it with
            // the number of files sent.
            return new StylePhotoBrief(JsonText(value, "summary"), null,
                JsonTextList(value, "style_keywords"), JsonText(value, "photography"), JsonText(value, "hair_makeup_and_mood"),
                JsonTextList(value, "color_relationships"), JsonTextList(value, "silhouette_and_wearing"),
                JsonTextList(value, "key_elements"), JsonText(value, "energy_level"), JsonTextList(value, "pose_and_expression"),
                cameraSignature, JsonText(value, "reference_person_gender"),
                Int(value, "selfie_photo_count"), 0);
        }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Copies the relevant settings into a new AppSettings, resolving BaseUrl now, so the clients
    /// and authors built here keep these values for the runtime's lifetime. Two authors are
    /// created: a general one and the fast-observation one.
    /// </summary>
    static ClientStyleOutfitRuntime CreateRuntime(Action<string> log)
    {
        var live = Services.Settings;
        var settings = new AppSettings
        {
            CloudBaseUrl = BaseUrl,
            CloudAccountToken = live.CloudAccountToken,
            CloudSubaccountToken = live.CloudSubaccountToken,
            CloudMainAccountId = live.CloudMainAccountId,
            CloudSubaccountId = live.CloudSubaccountId,
            CloudAccountEmail = live.CloudAccountEmail,
            CloudSubaccountEmail = live.CloudSubaccountEmail,
            RequireCloudBilling = live.RequireCloudBilling,
            AnalysisOptionId = live.AnalysisOptionId
        };
        return new ClientStyleOutfitRuntime(
            CacheRoot, AccountScope,
            new CloudGarmentClient(Services.HttpClient, settings.CloudBaseUrl,
                settings.CloudAccountToken ?? "", Path.Combine(CacheRoot, "cloud"), null),
            new CloudStyleLibraryClient(Services.HttpClient, settings.CloudBaseUrl,
                settings.CloudAccountToken ?? "",
                Path.Combine(AppPaths.RootDirectory, "style-library-cache")),
            Author(log, settings), Author(log, settings, FastObservationPurpose));
    }

    /// <summary>
    /// Three cases under the lock: return a fresh cached value for the same key, join an in-flight
    /// fetch for the same key, or start a new fetch that replaces the key.
    /// </summary>
    static async Task<AnalysisOptionSet> AnalysisOptionsSharedAsync(
        CloudBillingClient billing, AppSettings settings, CancellationToken cancellationToken)
    {
        var key = settings.CloudBaseUrl + "\n" + settings.CloudSubaccountToken;
        Task<AnalysisOptionSet> flight;
        lock (AnalysisConfigGate)
        {
            var cached = AnalysisConfigValue;
            if (cached != null && string.Equals(AnalysisConfigKey, key, StringComparison.Ordinal) &&
                DateTimeOffset.UtcNow - AnalysisConfigAt < AnalysisConfigTtl)
                return cached;
            if (AnalysisConfigFlight != null && string.Equals(AnalysisConfigKey, key, StringComparison.Ordinal))
                flight = AnalysisConfigFlight;
            else
            {
                // The fetch runs without a token, so one caller's cancellation cannot fail the
                // other waiters.
                flight = billing.GetAnalysisOptionsAsync(CancellationToken.None);
                AnalysisConfigFlight = flight;
                AnalysisConfigKey = key;
                // The continuation runs synchronously on completion to clear the flight and store
                // a successful result.
                _ = flight.ContinueWith(
                    completed => FinishAnalysisConfigFlight(flight, completed),
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
            }
        }
        // Each caller's own token applies only to its waiting; a fetch failure reaches every
        // waiter of that flight.
        return await flight.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Ignores a completion whose flight has already been replaced, so a stale result for another
    /// key is not stored.
    /// </summary>
    static void FinishAnalysisConfigFlight(Task<AnalysisOptionSet> flight, Task<AnalysisOptionSet> completed)
    {
        lock (AnalysisConfigGate)
        {
            if (!ReferenceEquals(AnalysisConfigFlight, flight)) return;
            AnalysisConfigFlight = null;
            if (completed.Status != TaskStatus.RanToCompletion) return;
            AnalysisConfigValue = completed.Result;
            AnalysisConfigAt = DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// Returns a closure. It is assigned to a variable first so that it can call itself to
    /// re-observe a blank scene answer.
    /// </summary>
    static Func<StyleOutfitAuthorRequest, int, CancellationToken, Task<StyleOutfitAuthorResponse>> Author(
        Action<string> log, AppSettings settings, string? purpose = null)
    {
        Func<StyleOutfitAuthorRequest, int, CancellationToken, Task<StyleOutfitAuthorResponse>>? observe = null;
        observe = async (request, attempt, ct) =>
        {
            var callStarted = Stopwatch.GetTimestamp();
            long mediaMs = 0, configMs = 0, usageId = 0;
            string phase = "预处理";
            var authorKind = AuthorKind(request);
            // Whole-photo observations are the fast path for product, person
            // and pose evidence. Scene colour/light selection uses the scene
            // route on selected attempts while the rest stay on observation.
            var effectivePurpose = purpose;
            // Only scene observations made by the fast-observation author change purpose, and only
            // on attempts 1 and 4.
            if (purpose == FastObservationPurpose && authorKind == "场景观测")
            {
                // Attempts 1 and 4 use the scene route; the others stay on
                // the observation route.
                if (attempt == 1 || attempt == 4) effectivePurpose = FastScenePurpose;
            }
            log($"搭配方案分析：{authorKind} 开始，图片={request.Media.Count}，指令={request.Instructions.Length}字。");
            // Images are prepared one after another; each is labelled with its 1-based index and
            // its authority text.
            var media = new List<AnalysisMedia>();
            var analysisRoot = Path.Combine(CacheRoot, "analysis-media");
            var mediaStarted = Stopwatch.GetTimestamp();
            foreach (var binding in request.Media)
            {
                var preview = await PrepareAnalysisImageAsync(binding, analysisRoot, ct).ConfigureAwait(false);
                media.Add(AnalysisMedia.Image(preview, $"@Image{binding.Index} {binding.Authority}"));
            }
            mediaMs = Elapsed(mediaStarted);
            phase = "配置";
            // A billing client is created per call with the settings snapshot the author was built
            // with.
            var billing = new CloudBillingClient(Services.HttpClient, () => settings, log);
            var configStarted = Stopwatch.GetTimestamp();
            var options = await AnalysisOptionsSharedAsync(billing, settings, ct);
            configMs = Elapsed(configStarted);
            phase = "选择线路";
            // Route resolution order: the effective purpose; for the scene purpose, the
            // observation purpose; then the ordinary analysis route chosen by AnalysisOptionId.
            // Without a purpose, the ordinary route is used directly.
            var primaryRoute = !string.IsNullOrWhiteSpace(effectivePurpose)
                ? options.ResolveForPurpose(effectivePurpose) ??
                  // Without a dedicated scene route, fall back to the observation
                  // route, then to the ordinary analysis route.
                  (effectivePurpose == FastScenePurpose
                      ? options.ResolveForPurpose(FastObservationPurpose) : null) ??
                  options.ResolveForUsage(false, settings.AnalysisOptionId)
                : options.ResolveForUsage(false, settings.AnalysisOptionId);
            if (primaryRoute is null) throw new InvalidOperationException("未配置搭配分析线路。");
            if (!primaryRoute.HasApiKey) throw new InvalidOperationException("搭配分析线路不可用。");
            var routes = new List<AnalysisOption> { primaryRoute };
            // Skips null candidates, routes without a key or base URL, and a provider/model pair
            // already in the list, compared ignoring case.
            void AddRoute(AnalysisOption? candidate)
            {
                if (candidate is null || !candidate.HasApiKey || string.IsNullOrWhiteSpace(candidate.BaseUrl)) return;
                if (routes.Any(existing => existing.ProviderId.Equals(candidate.ProviderId, StringComparison.OrdinalIgnoreCase) &&
                        existing.ModelId.Equals(candidate.ModelId, StringComparison.OrdinalIgnoreCase))) return;
                routes.Add(candidate);
            }
            // The paid retry route becomes the second route only when it differs from the primary.
            AddRoute(AnalysisOptionSet.PaidRetryRoute(
                primaryRoute, options.ProviderHasApiKey, options.RelayBaseUrl));
            // A dense 24k output request can outlive the request ceiling, so keep
            // one committed timeout per call and move on to the next route.
            var client = new VisionModelClient(Services.HttpClient, log)
            {
                ReviewOutput = false,
                ConnectRetryCount = 0,
                MaxOutputTokens = 24000,
                RequestTimeout = TimeSpan.FromMinutes(3)
            };
            Exception? lastFailure = null;
            var calls = 0;
            // Three calls at most in total: up to two on the first route, then the next route.
            // Example: two transient failures on the primary leave one call for the paid route.
            for (var routeIndex = 0; routeIndex < routes.Count && calls < 3; routeIndex++)
            {
                var activeRoute = routes[routeIndex];
                for (var retry = 0; retry < 2 && calls < 3; retry++)
                {
                    calls++;
                    BillingAuthorization? authorization = null;
                    long authorizeMs = 0, modelMs = 0, voidMs = 0;
                    try
                    {
                        phase = "授权";
                        var authorizeStarted = Stopwatch.GetTimestamp();
                        // Authorizes one credit unit for this call under a fresh unique request
                        // id.
                        authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest(
                            activeRoute.ProviderId, activeRoute.ModelId, 1,
                            "outfit-author-" + Guid.NewGuid().ToString("N"), BillingMode.Credit,
                            "", null, 0, null, false, null, "outfit-author"), ct);
                        authorizeMs = Elapsed(authorizeStarted);
                        usageId = authorization.UsageId;
                        // Record the usage receipt before the call so a later
                        // session can account for this pre-authorization.
                        var receipt = JsonSerializer.Serialize(new
                        {
                            usageId = authorization.UsageId,
                            providerId = activeRoute.ProviderId,
                            modelId = activeRoute.ModelId,
                            freeOfCharge = true
                        });
                        var receiptDirectory = Path.Combine(CacheRoot, "author-usages");
                        Directory.CreateDirectory(receiptDirectory);
                        await File.WriteAllTextAsync(
                            Path.Combine(receiptDirectory, authorization.UsageId + ".json"),
                            receipt, CancellationToken.None);
                        log($"搭配方案分析：第 {attempt} 次，usage={authorization.UsageId}，线路={activeRoute.ProviderId}/{activeRoute.ModelId}。");
                        // The route's extra body is copied, so setting temperature to 0.2 does not
                        // change the shared options.
                        var extra = activeRoute.ExtraBody?.ToDictionary(p => p.Key, p => p.Value)
                            ?? new Dictionary<string, object>();
                        extra["temperature"] = 0.2;
                        var options2 = new VisionModelOptions(activeRoute.BaseUrl, activeRoute.ModelId,
                            authorization.ProviderApiKey, extra)
                        { JsonObject = true };
                        phase = "模型";
                        var modelStarted = Stopwatch.GetTimestamp();
                        var raw = await client.WritePromptAsync(options2,
                            request.Instructions, request.DataJson, media, "video_url", ct, false);
                        modelMs = Elapsed(modelStarted);
                        phase = "作废";
                        var voidStarted = Stopwatch.GetTimestamp();
                        // A failed void is only logged; the model answer is still returned.
                        try { await billing.VoidAsync(authorization.UsageId, CancellationToken.None); }
                        catch (Exception cleanup)
                        {
                            log("搭配分析已返回，平台预授权待核对：usage=" + authorization.UsageId +
                                "，" + cleanup.GetType().Name);
                        }
                        voidMs = Elapsed(voidStarted);
                        phase = "完成";
                        var usage = client.LastUsage;
                        var tokens = usage is null ? "-" : $"{usage.PromptTokens}+{usage.CompletionTokens}={usage.TotalTokens}";
                        log($"搭配方案分析耗时：{AuthorKind(request)}，第 {attempt} 次，usage={usageId}，线路={activeRoute.ProviderId}/{activeRoute.ModelId}，图片={request.Media.Count}，预处理={mediaMs}ms，配置={configMs}ms，授权={authorizeMs}ms，模型={modelMs}ms，作废={voidMs}ms，tokens={tokens}，响应={raw.Length}字，总计={Elapsed(callStarted)}ms。");
                        // A blank scene answer on attempt 1 or 4 is re-observed
                        // once as the following attempt.
                        if ((attempt == 1 || attempt == 4) && effectivePurpose == FastScenePurpose &&
                            (string.IsNullOrWhiteSpace(raw) || !raw.Contains('{')))
                        {
                            log($"搭配方案分析：{authorKind} 第 {attempt} 次返回空回答（{raw.Length} 字），换 max 重新观测一次…");
                            return await observe!(
                                request, attempt == 1 ? 2 : 3, ct).ConfigureAwait(false);
                        }
                        return new StyleOutfitAuthorResponse(raw, receipt);
                    }
                    catch (OperationCanceledException) when (ct.IsCancellationRequested)
                    {
                        // On caller cancellation the authorization is voided without the token
                        // before rethrowing.
                        if (authorization is not null)
                        {
                            try { await billing.VoidAsync(authorization.UsageId, CancellationToken.None); }
                            catch (Exception cleanup)
                            {
                                log("搭配分析取消后作废预授权需核对：usage=" + authorization.UsageId +
                                    "，" + cleanup.GetType().Name);
                            }
                        }
                        log($"搭配方案分析耗时：{AuthorKind(request)}，第 {attempt} 次，图片={request.Media.Count}，阶段={phase}，已用={Elapsed(callStarted)}ms，已取消。");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Other failures also void the authorization before the retry decision is
                        // made.
                        if (authorization is not null)
                        {
                            try { await billing.VoidAsync(authorization.UsageId, CancellationToken.None); }
                            catch (Exception cleanup)
                            {
                                log("搭配分析失败后作废预授权需核对：usage=" + authorization.UsageId +
                                    "，" + cleanup.GetType().Name);
                            }
                        }
                        log($"搭配方案分析耗时：{AuthorKind(request)}，第 {attempt} 次，usage={usageId}，线路={activeRoute.ProviderId}/{activeRoute.ModelId}，图片={request.Media.Count}，阶段={phase}，预处理={mediaMs}ms，配置={configMs}ms，授权={authorizeMs}ms，模型={modelMs}ms，作废={voidMs}ms，已用={Elapsed(callStarted)}ms，失败={ex.GetType().Name}：{ex.Message}");
                        lastFailure = ex;
                        if (ct.IsCancellationRequested) throw;
                        // A used-up platform quota moves straight to the next route without using
                        // the retry on this route.
                        if (IsPlatformQuotaExhausted(ex))
                        {
                            log("搭配方案分析：" + activeRoute.ProviderId + " 平台分析额度已用完，尝试下一条线路。");
                            break;
                        }
                        // Non-transient errors propagate at once. A second transient failure on
                        // the same route moves on, and a first one waits 2 seconds on the primary
                        // route or 6 on later routes.
                        if (!IsTransientAnalysisFailure(ex)) throw;
                        if (retry > 0) break;
                        var delay = TimeSpan.FromSeconds(routeIndex == 0 ? 2 : 6);
                        log($"搭配方案分析：线路暂时不可用（{ex.Message.Split('：')[0]}），{delay.TotalSeconds:0} 秒后重试。");
                        await Task.Delay(delay, ct);
                    }
                }
            }
            // Raised after the three-call budget or every route is used up, with the most recent
            // failure.
            throw lastFailure ?? new InvalidOperationException("搭配分析线路暂时不可用。");
        };
        return observe;
    }

    /// <summary>
    /// Whole milliseconds since a Stopwatch timestamp, truncated.
    /// </summary>
    static long Elapsed(long started) => (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds;

    /// <summary>
    /// The first matching quoted property name wins, so the check order matters. The scene label
    /// returned here is what enables the scene-route switch in Author.
    /// </summary>
    static string AuthorKind(StyleOutfitAuthorRequest request)
    {
        var data = request.DataJson;
        if (data.Contains("\"CameraPlan\"", StringComparison.Ordinal)) return "批量镜头方案";
        if (data.Contains("\"Products\"", StringComparison.Ordinal)) return "商品观测";
        if (data.Contains("\"Frames\"", StringComparison.Ordinal)) return "场景观测";
        if (data.Contains("\"RequestedPieceCount\"", StringComparison.Ordinal)) return "目标拆分";
        if (data.Contains("\"RequestedSubjectCount\"", StringComparison.Ordinal)) return "人物档案";
        return "搭配观测";
    }

    // The fast observation path sends only the first style reference.
    internal static StyleOutfitImage[] FirstStyleReferenceOnly(StyleOutfitImage[] references, Action<string> log)
    {
        // An array of zero or one references is returned unchanged without logging.
        if (references.Length <= 1) return references;
        log($"参考图预算：{references.Length} 张风格参考只发送第一张。");
        return new[] { references[0] };
    }

    /// Invalidated or renewed long connections can surface only from the socket
    /// later, after SendAsync returns.  Retry every read of a safe observation.
    static bool IsTransientAnalysisFailure(Exception ex)
        => ex is VideoStudioException studio && VisionModelClient.IsTransientFailure(studio.ErrorCode);

    /// A used-up platform-funded analysis quota moves on to the next route.
    static bool IsPlatformQuotaExhausted(Exception ex) =>
        ex is VideoStudioException studio &&
        studio.Message.Contains("平台承担的分析", StringComparison.Ordinal) &&
        studio.Message.Contains("额度已用完", StringComparison.Ordinal);

    /// <summary>
    /// Returns "" for a missing or non-value node. Strings are trimmed, booleans become "true" or
    /// "false", and other values use their JSON text with quotes stripped; example: 3 gives "3".
    /// </summary>
    internal static string? JsonText(JsonObject source, string key)
    {
        if (source[key] is not JsonValue value) return "";
        if (value.TryGetValue<string>(out var text)) return text.Trim();
        if (value.TryGetValue<bool>(out var boolean)) return boolean ? "true" : "false";
        return value.ToJsonString().Trim('"');
    }

    /// The observation prompt asks for arrays, but this client-private enrichment
    /// must not drop every pose/scene note if a provider returns an equivalent
    /// sentence instead.  Arrays remain first-class; a readable string is treated
    /// as a conservative one-item (or line-separated) list.
    internal static IReadOnlyList<string>? JsonTextList(JsonObject source, string key)
    {
        // Array items are trimmed, blanks are dropped, and an empty result is null. A single
        // string is split on newlines and on full-width or ASCII semicolons; example: "a；b" gives
        // two items. Non-string items become their text form.
        if (source[key] is JsonArray array)
        {
            var values = array.Select(item => item?.ToString()?.Trim())
                .Where(item => !string.IsNullOrWhiteSpace(item)).Cast<string>().ToArray();
            return values.Length == 0 ? null : values;
        }
        var sentence = JsonText(source, key);
        if (string.IsNullOrWhiteSpace(sentence)) return null;
        var parts = sentence.Split(new[] { '\n', '；', ';' }, StringSplitOptions.RemoveEmptyEntries |
                StringSplitOptions.TrimEntries)
            .Where(part => !string.IsNullOrWhiteSpace(part)).ToArray();
        return parts.Length == 0 ? null : parts;
    }

    /// <summary>
    /// Keys removed before catalog retrieval, matched ignoring case, so camera and output settings
    /// do not change the retrieval request.
    /// </summary>
    static readonly HashSet<string> CameraOnlyConstraints = new(StringComparer.OrdinalIgnoreCase)
    {
        "Capture", "CaptureLook", "Framing", "FramingPlan", "BackgroundStartIndex", "FixedActions",
        "BoardPurpose", "NewOutfitVariant", "Camera", "CameraAngle", "AspectRatio", "Resolution",
        "ShotCount", "PhotoCount", "OutputSize"
    };
}
