/*
 * Turns one style-shoot selection and its input images into a buildable V2 job. It checks the
 * identity and product files, applies any background overrides, and gathers the product images
 * (blurring source faces on random-identity runs). It then resolves style assets and picks an
 * outfit: a per-run cache, a public companion filler and recent-use history feed that choice, and
 * an image-name check can re-pick up to three times. Caller overrides are laid over a request
 * built from the view model, and the request, recipe and assets go to the core preparer. Only when
 * that preparer reports the shoot as ready is a job built.
 */
using System.IO;
using System.Linq;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using AIVideoStudio.App.ViewModels;

namespace AIVideoStudio.App.Platform.StyleShootV2;

// Image-side adapter only. All assets, policies and model calls live in the V2 core.
public static class StyleShootV2AppPreparer
{
    /// <summary>
    /// Every optional parameter left null or blank falls back to the view model or the resolved
    /// reference. The result carries a null job when readiness fails, so callers must check
    /// readiness rather than assume a job exists.
    /// </summary>
    public static async Task<StyleShootV2AppPrepareResult> PrepareAsync(CloudStyleLibraryClient client,
        ComposerViewModel viewModel, StyleShootSelection selection, StyleShootReference resolved,
        string identityPath, string productPath, string targetRole, string targetCategory,
        string productDescription, string jobId, string title, string outputDirectory, string workDirectory,
        Action<string>? log = null, CancellationToken cancellationToken = default,
        bool useStyleActions = true, string? energyOverride = null,
        IReadOnlyList<StyleShootV2Companion>? userCompanions = null, bool? targetIsCompleteOverride = null,
        string? lookPath = null, IReadOnlyList<string>? lookSuppliedRoles = null,
        IReadOnlyList<string>? lookOverriddenRoles = null, string? lookAuthority = null,
        string? detailPath = null, StyleShootV2RunCache? runCache = null,
        string? makeupPath = null, string? makeupDescription = null,
        IReadOnlyList<string>? productPaths = null,
        IReadOnlyList<string>? backgroundPathsOverride = null, string? backgroundLabelOverride = null,
        StyleShootV2BackgroundKind? backgroundKindOverride = null,
        StyleShootV2BackgroundSource? backgroundSourceOverride = null,
        int? countOverride = null, IReadOnlyList<PhotoFraming>? framingPlanOverride = null,
        string? aspectOverride = null, string? resolutionOverride = null, string? lineOverride = null,
        bool? lookBoardOverride = null, bool? whiteBoardOverride = null, int backgroundStartIndex = 0,
        IReadOnlyList<string>? targetMissingRoles = null,
        string? randomIdentityProfile = null,
        string? randomIdentitySummary = null, string? randomIdentityGender = null, string? randomIdentitySeed = null,
        string? productFitLock = null)
    {
        // A non-blank random identity profile marks a random run, which needs no identity photo;
        // that is why the file check is skipped and the assets later get an empty identity path.
        var randomRun = !string.IsNullOrWhiteSpace(randomIdentityProfile);
        if (!randomRun && !File.Exists(identityPath))
            throw new FileNotFoundException("V2 身份图不存在。", identityPath);
        if (!File.Exists(productPath)) throw new FileNotFoundException("V2 目标商品图不存在。", productPath);

        // Only background overrides that exist on disk are kept, with case-insensitive duplicates
        // removed; the first survivor becomes the primary plate, and the whole list replaces the
        // reference's plates.
        var explicitBackgroundPaths = (backgroundPathsOverride ?? Array.Empty<string>())
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if (explicitBackgroundPaths.Length > 0)
        {
            resolved = resolved with
            {
                BackgroundPath = explicitBackgroundPaths[0],
                BackgroundPaths = explicitBackgroundPaths,
                BackgroundLabel = string.IsNullOrWhiteSpace(backgroundLabelOverride) ? resolved.BackgroundLabel : backgroundLabelOverride
            };
        }
        else if (!string.IsNullOrWhiteSpace(backgroundLabelOverride))
        {
            // A label override is honoured even when no override plate survived, so only the name
            // changes and the style's own plates stay.
            resolved = resolved with { BackgroundLabel = backgroundLabelOverride };
        }
        // The product pool defaults to the single product image; missing files are dropped and
        // duplicates are removed by raw string, ignoring case.
        var productPool = (productPaths ?? new[] { productPath })
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        // The main product image was checked to exist above, so it is put first here if filtering
        // or the caller's list left it out; later steps rely on it being in the pool.
        if (!productPool.Any(path => SamePath(path, productPath))) productPool = new[] { productPath }.Concat(productPool).ToArray();
        if (randomRun)
        {
            // On random runs the source person's head is masked in every target image, written
            // under random-target-face, so the real wearer's face cannot leak into the generated
            // identity.
            var protectedTargets = StyleReferenceFaceBlur.PrepareTargetReferences(
                productPool, Path.Combine(workDirectory, "random-target-face"), log: log);
            productPool = protectedTargets.Paths.ToArray();
            var protectedIndex = Array.FindIndex(productPool, path => SamePath(path, productPath));
            // The main product path is remapped to its masked counterpart by matching full paths;
            // when no match is found, the first returned path is used.
            productPath = protectedIndex >= 0 ? productPool[protectedIndex] : productPool[0];
            if (protectedTargets.MaskedCount > 0)
                log?.Invoke($"随机模特：已遮挡 {protectedTargets.MaskedCount} 张目标图的源人物头部。");
            if (!string.IsNullOrWhiteSpace(lookPath) && File.Exists(lookPath))
            {
                // The look reference gets the same head masking, but only when it was given and
                // exists.
                var protectedLook = StyleReferenceFaceBlur.PrepareTargetReferences(
                    new[] { lookPath }, Path.Combine(workDirectory, "random-look-face"), log: log);
                lookPath = protectedLook.Paths[0];
                if (protectedLook.MaskedCount > 0) log?.Invoke("随机模特：已遮挡完整造型参考的源人物头部。");
            }
        }
        // Extra product shots become companion source images; the main product, the look image and
        // the detail image are excluded so none of them is passed twice.
        var modelPool = productPool.Where(path => !SamePath(path, productPath))
            .Where(path => string.IsNullOrWhiteSpace(lookPath) || !SamePath(path, lookPath))
            .Where(path => string.IsNullOrWhiteSpace(detailPath) || !SamePath(path, detailPath)).ToArray();
        // Style assets are resolved into a style-assets subfolder, and the run cache is shared so
        // a batch can reuse downloads.
        var styleAssets = await StyleShootV2StyleAssetResolver.ResolveAsync(client, selection, resolved,
            Path.Combine(workDirectory, "style-assets"), log, cancellationToken, runCache).ConfigureAwait(false);
        var styleBrief = resolved.Reference.StyleBrief;
        log?.Invoke($"风格动作：energy={(string.IsNullOrWhiteSpace(styleBrief?.EnergyLevel) ? "未提供" : styleBrief!.EnergyLevel)}，" +
                    $"pose={string.Join(" / ", styleBrief?.PoseAndExpression ?? Array.Empty<string>())}");
        var season = StyleShootV2SeasonPolicy.Detect(styleBrief, selection.Name, productDescription);
        // These are the roles the style's own companions can already fill once forbidden and
        // off-season pieces are dropped; categories with no companion role are ignored, and later
        // filtering uses this set to avoid fetching public items for them.
        var styleCoveredRoles = styleAssets.Companions
            .Where(piece => !StyleShootV2ItemPolicy.IsForbidden(styleAssets.ItemPolicy, piece))
            .Where(piece => !StyleShootV2SeasonPolicy.IsIncompatible(piece, season))
            .Select(piece => StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category))
            .Where(role => role is not null).Select(role => role!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // An explicit override wins; otherwise any of the four view-model flags makes the target a
        // complete outfit.
        var isCompleteTarget = targetIsCompleteOverride
                               ?? (viewModel.IsCompleteOutfitTarget || viewModel.IsLookBoardTarget ||
                                   viewModel.IsWhiteBoardTarget || viewModel.HasImportedOutfit);
        var companions = userCompanions ?? Array.Empty<StyleShootV2Companion>();
        var (effectiveLookSupplied, skippedLookRoles) =
            StyleShootV2OutfitResolver.ResolveLookAuthority(lookSuppliedRoles, lookOverriddenRoles, companions);
        // The seed comes only from the job id, so re-preparing the same job gives the same
        // variation choices.
        var variationSeed = SeedFor(jobId);
        var outfitHistoryKey = StyleShootV2OutfitHistory.KeyFor(selection, targetRole, productDescription);
        StyleShootV2OutfitResolution outfitResolution;
        if (isCompleteTarget)
        {
            // A complete outfit only has footwear gaps filled; every other missing role is ignored
            // here.
            var lookGapRoles = (targetMissingRoles ?? Array.Empty<string>())
                .Where(role => string.Equals(role, "footwear", StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (lookGapRoles.Length > 0)
            {
                var gapHistory = StyleShootV2OutfitHistory.Recent(outfitHistoryKey);
                // Footwear is filled from style companions only, with an empty public pool.
                outfitResolution = StyleShootV2OutfitResolver.ResolveCompleteLookGaps(
                    lookGapRoles, styleAssets.Companions, Array.Empty<StyleShootV2Companion>(),
                    Path.Combine(workDirectory, "outfit-sheet.png"), log, styleBrief, productDescription,
                    styleAssets.ItemPolicy, variationSeed, gapHistory, selection.Name);
                if (!outfitResolution.Ready)
                {
                    log?.Invoke("整套目标补鞋失败，保留原整套构图：" + string.Join(",", outfitResolution.MissingRoles));
                    // If the footwear fill fails, a ready resolution with no companions is
                    // substituted, so the shoot goes ahead with the original outfit instead of
                    // being blocked.
                    outfitResolution = new StyleShootV2OutfitResolution(
                        true, targetRole, Array.Empty<StyleShootV2Companion>(), Array.Empty<string>());
                }
            }
            else outfitResolution = new StyleShootV2OutfitResolution(
                true, targetRole, Array.Empty<StyleShootV2Companion>(), Array.Empty<string>());
        }
        else
        {
        // Roles the target role needs that neither the user's companions nor the look image
        // supply.
        var suppliedByLook = effectiveLookSupplied.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var missingLookRoles = StyleShootV2OutfitResolver.RequiredRoles(targetRole)
            .Where(role => !companions.Any(piece => string.Equals(
                StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category), role, StringComparison.OrdinalIgnoreCase)))
            .Where(role => !suppliedByLook.Contains(role)).ToArray();
        var targetPolicyCategory = StyleShootV2ItemPolicy.TargetCategoryKey(targetCategory);
        // Policy-required categories other than the target's own; a category is kept when it has
        // no companion role, or when neither the look nor the style companions cover that role.
        var visibleRequiredRoles = StyleShootV2ItemPolicy.Required(styleAssets.ItemPolicy)
            .Where(category => !string.Equals(category, targetPolicyCategory, StringComparison.OrdinalIgnoreCase))
            .Where(category =>
            {
                var role = StyleShootV2TargetRole.CompanionRoleForCategory(category);
                return role is null || (!suppliedByLook.Contains(role) && !styleCoveredRoles.Contains(role));
            }).ToArray();
        // Both gap lists are merged as roles, minus anything the style covers, with duplicates
        // removed; an empty result means no public filler call is made.
        var fillerRoles = missingLookRoles.Concat(visibleRequiredRoles
                .Select(StyleShootV2TargetRole.CompanionRoleForCategory)
                .Where(role => role is not null)
                .Select(role => role!))
            .Where(role => !styleCoveredRoles.Contains(role))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var outfitSheetPath = Path.Combine(workDirectory, "outfit-sheet.png");

        // Recent history is read again on each call, so the re-picks in the image check below see
        // the same history as the first pick.
        StyleShootV2OutfitResolution ResolveOutfit(IReadOnlyList<StyleShootV2Companion> publicPool)
        {
            var recent = StyleShootV2OutfitHistory.Recent(outfitHistoryKey);
            if (recent.Count > 0) log?.Invoke($"搭配历史：最近用过 {recent.Count} 件，本次优先换一批。");
            return StyleShootV2OutfitResolver.Resolve(targetRole, false, companions, styleAssets.Companions,
                publicPool, outfitSheetPath, log, styleBrief, productDescription, targetCategory,
                styleAssets.ItemPolicy, effectiveLookSupplied, variationSeed, recent, selection.Name, false);
        }

        StyleShootV2OutfitResolution? outfitFromCache = null;
        var outfitPoolKey = "";
        if (runCache is not null)
        {
            var targetHash = await runCache.TargetHashAsync(productPool, cancellationToken);
            // The key combines style, role, season, a hash of the product images, the user
            // companion ids and the look-supplied roles; ids and roles are sorted so input order
            // does not change the key.
            outfitPoolKey = string.Join("|", selection.StyleId, targetRole, season.ToString(), targetHash,
                string.Join(",", companions.Select(piece => piece.ItemId).OrderBy(id => id, StringComparer.Ordinal)),
                string.Join(",", effectiveLookSupplied.OrderBy(role => role, StringComparer.OrdinalIgnoreCase)));
            if (runCache.TryGetOutfit(outfitPoolKey, out var cachedOutfit))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(cachedOutfit.SheetPath))
                    {
                        // The cached sheet is copied into this job's work folder, and the
                        // resolution is repointed at the copy, so this job does not depend on
                        // another job's files.
                        File.Copy(cachedOutfit.SheetPath, outfitSheetPath, overwrite: true);
                        cachedOutfit = cachedOutfit with { SheetPath = outfitSheetPath };
                    }
                    outfitFromCache = cachedOutfit;
                    log?.Invoke("搭配：相同商品图命中本批缓存，复用上一单的搭配。");
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    // A failed copy is not fatal; outfitFromCache stays null and selection runs
                    // fresh below.
                    log?.Invoke("搭配缓存复制失败，重新选择：" + exception.Message);
                }
            }
        }
        IReadOnlyList<StyleShootV2Companion> selectedCompanions = Array.Empty<StyleShootV2Companion>();
        if (outfitFromCache is not null)
        {
            outfitResolution = outfitFromCache;
        }
        else
        {
        // With no filler roles, the public pool is empty and the resolver works from user and
        // style companions only; at most five fetched items are written to the cache.
        selectedCompanions = fillerRoles.Length == 0
            ? Array.Empty<StyleShootV2Companion>()
            : await StyleShootV2PublicCompanionFiller.FillAsync(client, fillerRoles, styleBrief,
                productDescription, styleAssets.ItemPolicy, Path.Combine(workDirectory, "public-companions"),
                cacheWriteLimit: 5, visibleRequiredRoles, log, cancellationToken, runCache, selection.Name)
                .ConfigureAwait(false);
        outfitResolution = ResolveOutfit(selectedCompanions);
        }
        // Recheck selected companions whose image does not match their name; at most three re-picks.
        var rejectedItemIds = new HashSet<string>(StringComparer.Ordinal);
        // Each pass checks only resolved pieces not yet rejected, stops early when nothing is left
        // or nothing mismatches, and otherwise re-resolves without the rejected ids.
        for (var tries = 0; tries < 3; tries++)
        {
            var toCheck = outfitResolution.Selected
                .Where(piece => piece.Source != StyleShootV2CompanionSource.Unresolved &&
                                !rejectedItemIds.Contains(piece.ItemId)).ToArray();
            if (toCheck.Length == 0) break;
            var mismatched = await StyleShootV2CompanionImageCheck.MismatchedAsync(
                toCheck, log, cancellationToken).ConfigureAwait(false);
            if (mismatched.Count == 0) break;
            foreach (var id in mismatched) rejectedItemIds.Add(id);
            log?.Invoke($"搭配品图片核对：剔除 {mismatched.Count} 件图片和名称对不上的搭配品，重新选搭配。");
            // Rejected ids are filtered only from the public companions; user and style companions
            // are passed unchanged. After a cache hit this public list is empty.
            outfitResolution = ResolveOutfit(
                selectedCompanions.Where(piece => !rejectedItemIds.Contains(piece.ItemId)).ToArray());
            // A re-pick is no longer the cached outfit, so clearing this lets the new resolution
            // be cached and recorded in history below.
            outfitFromCache = null;
        }
        if (outfitFromCache is null)
        {
            // Only freshly chosen outfits are stored, under the key built above; the key is empty
            // when there is no run cache.
            if (runCache is not null && outfitPoolKey.Length > 0)
                runCache.RememberOutfit(outfitPoolKey, outfitResolution);
            // History records only ready, non-empty outfits, so a failed pick does not push good
            // items out of rotation.
            if (outfitResolution.Ready && outfitResolution.Selected.Count > 0)
                StyleShootV2OutfitHistory.Remember(
                    outfitHistoryKey, outfitResolution.Selected.Select(piece => piece.ItemId).ToArray());
        }
        }
        var preparedRequest = StyleShootV2RequestFactory.From(
            StyleShootV2UiAdapter.From(viewModel,
                backgroundSourceOverride ?? StyleShootV2BackgroundSource.Style, targetRole));
        // Overrides apply only when set: the count whenever it has a value, the framing plan only
        // when non-empty, and text values only when non-blank.
        if (countOverride is { } count) preparedRequest = preparedRequest with { Count = count };
        if (framingPlanOverride is { Count: > 0 }) preparedRequest = preparedRequest with { FramingPlan = framingPlanOverride };
        if (!string.IsNullOrWhiteSpace(aspectOverride))
            preparedRequest = preparedRequest with { AspectRatio = aspectOverride };
        if (!string.IsNullOrWhiteSpace(resolutionOverride))
            preparedRequest = preparedRequest with { Resolution = resolutionOverride };
        if (!string.IsNullOrWhiteSpace(lineOverride))
            preparedRequest = preparedRequest with { Line = lineOverride };
        // Random runs force the random-profile identity mode with a trimmed profile and blank
        // defaults; a view model that asks for random mode without a profile is rejected.
        if (randomRun)
            preparedRequest = preparedRequest with
            {
                IdentityMode = StyleShootV2IdentityMode.RandomProfile,
                RandomIdentityProfile = randomIdentityProfile!.Trim(),
                RandomIdentitySummary = randomIdentitySummary ?? "",
                RandomIdentityGender = randomIdentityGender ?? "",
                RandomIdentitySeed = randomIdentitySeed ?? ""
            };
        else if (preparedRequest.IdentityMode == StyleShootV2IdentityMode.RandomProfile)
            throw new InvalidOperationException("随机身份模式缺少人物档案。");
        var boardOverride = lookBoardOverride ?? viewModel.IsLookBoardTarget;
        var whiteOverride = whiteBoardOverride ?? viewModel.IsWhiteBoardTarget;
        // For complete targets the look-board flag takes precedence over the white-board flag;
        // partial targets ignore both.
        var preparedTargetMode = isCompleteTarget
            ? (boardOverride ? StyleShootV2TargetMode.CompleteLookBoard
                : (whiteOverride ? StyleShootV2TargetMode.CompleteWhiteBoard : StyleShootV2TargetMode.Complete))
            : StyleShootV2TargetMode.Partial;
        preparedRequest = preparedRequest with { TargetMode = preparedTargetMode };
        // Without a pinned aspect, derive it from the background plate, then the reference, then the product.
        if (string.IsNullOrWhiteSpace(preparedRequest.AspectRatio))
        {
            // The first image that yields an aspect wins; if all three give nothing, the ratio
            // stays blank.
            var derivedAspect = ClientShootAspect.FromReference(
                    styleAssets.BackgroundPath, log, "风格背景板")
                ?? ClientShootAspect.FromReference(resolved.ReferencePath, log, "风格参考")
                ?? ClientShootAspect.FromReference(productPath, log, "商品图");
            if (!string.IsNullOrWhiteSpace(derivedAspect))
                preparedRequest = preparedRequest with { AspectRatio = derivedAspect };
        }
        // Complete outfits are never cropped; for partial ones the crop depends on the role and on
        // which companions and look roles are present.
        var lowerHalfCrop = isCompleteTarget
            ? LowerHalfCrop.None
            : StyleShootV2TargetRole.LowerHalfCropFor(
                targetRole, outfitResolution.Selected, effectiveLookSupplied);
        // Companion names prefer the English name; the role list at the end follows the same
        // order, with an empty string for pieces that have no role.
        var preparedRecipe = new StyleShootV2Recipe(productDescription,
            outfitResolution.Selected.Select(piece => piece.NameEnglish ?? piece.Name).ToArray(),
            backgroundSourceOverride == StyleShootV2BackgroundSource.User
                ? "the user-selected background plate"
                : "the selected style background plate",
            backgroundKindOverride ?? (styleAssets.BackgroundLabel.Contains("棚", StringComparison.Ordinal) ||
                                       styleAssets.BackgroundLabel.Contains("studio", StringComparison.OrdinalIgnoreCase)
                ? StyleShootV2BackgroundKind.Studio
                : StyleShootV2BackgroundKind.Campaign),
            false,
            null,
            randomRun ? randomIdentityProfile!.Trim() : null,
            effectiveLookSupplied,
            skippedLookRoles,
            styleBrief,
            makeupDescription,
            targetRole,
            lowerHalfCrop,
            outfitResolution.Selected.Select(
                piece => StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category) ?? "").ToArray(),
            productFitLock);
        // Random runs pass an empty identity path; the outfit sheet path falls back to empty when
        // no sheet was made.
        var preparedAssets = new StyleShootV2Assets(randomRun ? "" : identityPath, productPath,
            outfitResolution.SheetPath ?? "",
            styleAssets.BackgroundPath,
            ActionEvidencePath: preparedRequest.ActionMode == StyleShootV2ActionMode.StyleReference
                ? resolved.ActionEvidencePaths?.FirstOrDefault(File.Exists)
                : null,
            DetailEvidencePath: detailPath,
            MakeupEvidencePath: makeupPath,
            CompanionSourcePaths: modelPool, BackgroundPlatePaths: styleAssets.BackgroundPaths,
            BackgroundStartIndex: backgroundStartIndex);
        var prepared = StyleShootV2Preparer.Prepare(preparedRequest, preparedRecipe, preparedAssets,
            outfitResolution, log, variationSeed, styleBrief, useStyleActions, energyOverride,
            lookPath, lookAuthority);
        // When the core preparer blocks the shoot, the readiness, style assets and outfit are
        // still returned so the caller can report why.
        if (!prepared.Readiness.CanShoot)
            return new StyleShootV2AppPrepareResult(null, prepared.Readiness, styleAssets, outfitResolution);

        // The job receives the whole product pool, including the masked copies on random runs.
        var job = await StyleShootV2JobBuilder.BuildAsync(jobId, title, preparedRequest, prepared,
            productPool, outputDirectory, workDirectory, resolved.Reference, cancellationToken).ConfigureAwait(false);
        return new StyleShootV2AppPrepareResult(job, prepared.Readiness, styleAssets, outfitResolution);
    }

    /// <summary>
    /// Both paths are expanded to full paths first, so relative and absolute forms of one file
    /// match; case is ignored.
    /// </summary>
    private static bool SamePath(string left, string right) =>
        string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An FNV-1a style string hash: each character is XORed in and then multiplied by the prime,
    /// with unchecked arithmetic letting the product wrap around. Masking with int.MaxValue clears
    /// the sign bit, so the seed is never negative.
    /// </summary>
    private static int SeedFor(string value)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (var character in value)
            {
                hash ^= character;
                hash *= 16777619;
            }
            return (int)(hash & int.MaxValue);
        }
    }
}
