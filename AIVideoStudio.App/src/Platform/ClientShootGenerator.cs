using System.Text.Json;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static partial class ClientShootGenerator
{
#if false // second copy: ModelIdentityLookPicker.IsSixViewImage is the six-view test
    private static bool IsWideIdentitySheet(string path)
    {
        try
        {
            using var codec = SkiaSharp.SKCodec.Create(path);
            // A sheet counts as wide at an aspect of 1.3 or more. For example, 1300×1000 qualifies
            // and 1200×1000 does not. A zero height, an undecodable file or any exception gives
            // false.
            return codec is not null && codec.Info.Height > 0
                && (double)codec.Info.Width / codec.Info.Height >= 1.3;
        }
        catch { return false; }
    }
#endif

    private static StyleOutfitBoundPrompt RenderGroupedShotWithOwnStyle(
        StyleOutfitPreparedSession session, StyleOutfitShot shot, int localIndex, int globalIndex,
        IReadOnlyList<string> styleSourceIds, PhotoFraming frame)
    {
        // A group with a single style source has no per-shot choice to make. Otherwise localIndex
        // picks this shot's source, so it must be below styleSourceIds.Count.
        if (styleSourceIds.Count <= 1) return session.RenderPhoto(shot.Id, globalIndex);
        var selectedId = styleSourceIds[localIndex];
        var selectedReference = session.Inputs.References.FirstOrDefault(reference => reference.Id == selectedId);
        // When the chosen id is not among the session references, the shared render is used rather
        // than compiling against a missing reference.
        if (selectedReference is null) return session.RenderPhoto(shot.Id, globalIndex);
        var selectedMedia = session.Request.GenerationMedia;
        // With one style-evidence binding or none, there is nothing to narrow down, so the shared
        // session render is used unchanged.
        if (selectedMedia.Count(binding => binding.Authority == "style evidence, not identity or target product") <= 1)
            return session.RenderPhoto(shot.Id, globalIndex);
        // Keeps every non-style binding but only the chosen style source, then renumbers indexes
        // from 1 and renames that style binding to "style-0" so it matches the single rendered
        // reference. For example, bindings [target, style A, style B, model] with B chosen become
        // [target 1, style-0 2, model 3].
        var media = selectedMedia
            .Where(binding => binding.Authority != "style evidence, not identity or target product" || binding.SourceId == selectedId)
            .Select((binding, index) => binding with
            {
                Index = index + 1,
                SourceId = binding.Authority == "style evidence, not identity or target product" ? "style-0" : binding.SourceId
            })
            .ToArray();
        // The reference takes the same "style-0" id given to its media binding above, so the
        // compiler pairs them.
        var renderedReference = selectedReference with { Id = "style-0" };
        // The inputs are narrowed to one shot with one framing and no per-shot style map, so the
        // compiled prompt covers only this shot.
        var renderInputs = session.Inputs with
        {
            References = new[] { renderedReference },
            ShotCount = 1,
            FramingPlan = new[] { frame },
            ShotStyleSourceIds = null
        };
        // TransportMedia is cleared so the narrowed Media list is the one this request carries.
        var request = session.Request with { Media = media, TransportMedia = null };
        var renderSession = session.Session with
        {
            Shots = new[] { shot },
            Context = session.Session.Context is { } context ? context with { Environment = "" } : null
        };
        var rendered = StyleOutfitPromptCompiler.Compile(
            renderInputs, renderSession, request, acceptNativeImageRole: false, requestContract: request).Shots.Single();
        // globalIndex, not localIndex, drives the background rotation, so shots in different
        // groups still rotate across the whole batch.
        return StyleOutfitBackgroundRotation.Render(
            renderInputs, request, rendered, globalIndex, session.OutfitHash);
    }

    private static async Task<ShootEnglishContent> AuthorOrPhotoSetFallbackAsync(
        Task<ShootEnglishContent> task, bool buyerShowPhotoSet, string targetFacts, Action<string> log)
    {
        // Only a FormatException during a buyer-show photo set is swallowed; any other failure, or
        // the same error outside a photo set, propagates.
        try { return await task; }
        catch (FormatException) when (buyerShowPhotoSet)
        {
            log("买家秀：author 返回中文说明，改用照片批次兜底英文继续。");
            return PhotoSetFallbackAuthor(targetFacts);
        }
    }

    private static ShootEnglishContent PhotoSetFallbackAuthor(string targetFacts)
    {
        // Chinese fact text and blank fact text both fall back to a fixed English product line, so
        // the brief stays English.
        var fact = PhotoEnglish.ContainsChinese(targetFacts) ? "The target product shown in the target images." : targetFacts;
        if (string.IsNullOrWhiteSpace(fact)) fact = "The target product shown in the target images.";
        return new ShootEnglishContent(
            "photo batch", fact, "", "", "editorial", CaptureLook.Editorial,
            Array.Empty<string>(), "", Array.Empty<string>(), "{}", "photo-set-fallback", 0, "UNKNOWN", "",
            null, "derived", null, false, "auto", "reference", "", "",
            null, null, null, "", "", "", "", null);
    }

    private static string[] MaskReferenceHeads(IReadOnlyList<string> paths, string directory, Action<string> log)
        => paths.Select(path => StyleReferenceFaceBlur.PrepareHeadSafe(
            StyleReferenceFaceBlur.TrimPresentationBorder(path, directory, log), directory, log)).ToArray();

    private static string BodyReferenceImage(string path, string directory)
    {
        var headMasked = StyleReferenceFaceBlur.PrepareHeadMask(path, directory, preserveFrame: true);
        // If the head mask changed nothing, the path comes back unchanged, and the plain face blur
        // is applied instead.
        if (!string.Equals(headMasked, path, StringComparison.OrdinalIgnoreCase)) return headMasked;
        return StyleReferenceFaceBlur.Prepare(path, directory);
    }

    private static bool SameContentAsAnyTarget(string path, IReadOnlyList<string> targets)
    {
        try
        {
            var sha = FileFingerprint.Sha256(path);
            // A file matches when its SHA-256 equals that of an existing target. Read failures
            // count as no match.
            return targets.Any(target => File.Exists(target) && FileFingerprint.Sha256(target) == sha);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// Roles not listed, including null-free unknown strings, map to "AUTO".
    /// </summary>
    private static string ScopeForRole(string role) => role switch
    {
        "TOP" or "OUTERWEAR" => "UPPER",
        "LOWER" => "LOWER",
        "DRESS" or "FULL_BODY" => "FULL_BODY",
        "SET" => "SET",
        _ => "AUTO",
    };

    public static async Task<string> GenerateLookCardAsync(
        ClientShootPreparedLookCard lookCard,
        string outputDirectory,
        string fileNameStem,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        if (Services.Billing is null) throw new InvalidOperationException("云端计费未启用，无法生成 look card。");
        var target = Path.Combine(outputDirectory, fileNameStem + "-look-card.jpg");
        var generator = new FirstFrameGenerator(Services.HttpClient, Services.Billing, log) { Resolution = "4K", ProviderId = "aiimage-shot", ModelId = "image-2.5-sunburst" };
        var path = await generator.GenerateAsync(
            lookCard.Prompt,
            lookCard.References,
            target,
            ClientShootAspect.ForShot(null, lookCard.AspectRatio ?? "3:4"),
            fileNameStem + "-lookcard",
            cancellationToken);
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            throw new InvalidOperationException("妆容 look card 已生成但没有找到本地文件。");
        log($"妆容 look card：已生成 {Path.GetFileName(path)}。");
        return path;
    }

    public static async Task<ClientShootResult> GenerateAsync(
        CreativeDirection direction,
        IReadOnlyList<string> targetFiles,
        string targetScope,
        LibraryModel? model,
        string? modelPath,
        string gender,
        IReadOnlyList<string> styleFiles,
        string outputDirectory,
        string fileNameStem,
        Action<string> log,
        CancellationToken cancellationToken,
        string? targetWearingRole = null,
        string? baseLayer = null,
        CaptureLook? captureOverride = null,
        bool targetIdentityMasked = false,
        bool styleReferenceIsBackgroundPlate = false,
        string? cloudJobId = null,
        bool prepareOnly = false,
        PhotoFraming framing = PhotoFraming.Auto,
        string? backgroundPlatePath = null,
        string? fullBodyStylePath = null,
        string? bodyReferencePath = null,
        IReadOnlyList<string>? authorStyleFiles = null,
        bool headless = false,
        string? randomIdentityProfile = null)
    {
        // Billing is checked before preparation so no work starts when generation cannot be paid
        // for.
        if (Services.Billing is null)
            throw new InvalidOperationException("云端计费未启用，无法拍摄。");

        var prepared = await PrepareAsync(
            direction,
            targetFiles,
            targetScope,
            model,
            modelPath,
            gender,
            styleFiles,
            outputDirectory,
            fileNameStem,
            log,
            cancellationToken,
            targetWearingRole,
            baseLayer,
            captureOverride,
            targetIdentityMasked,
            styleReferenceIsBackgroundPlate,
            count: 1,
            [framing],
            backgroundPlatePath,
            fullBodyStylePath,
            bodyReferencePath: bodyReferencePath,
            authorStyleFiles,
            headless,
            completeOutfitTarget: false,
            targetIsLookBoard: false,
            targetIsWhiteBoard: false,
            productAttributeEvidence: null,
            targetPersonIsIdentity: false,
            targetIdentitySourcePath: null, styleMakeupPath: null, styleMakeupDescription: null,
            groomingStyleId: null, groomingModelId: null,
            identityLook: false,
            identityLookDescription: null,
            identityOnly: false,
            originalIdentity: false,
            bodyOverride: null,
            styleBodyMetrics: null,
            backgroundPlatePaths: null,
            backgroundStartIndex: 0,
            companionSelectionSeed: 0,
            varyCompanionRoles: false,
            productFitEvidence: null,
            targetFitLock: null,
            fixedActions: null,
            catalogSource: null,
            shareSceneObservation: false,
            textCompanions: null,
            shotScriptWalk: false,
            shotHeight: null, randomIdentityProfile: randomIdentityProfile,
            randomIdentityGenderLocked: false);
        var shot = prepared.Shots[0];
        // prepareOnly writes the prompt and returns without calling the billed generator;
        // OutputPath is then empty.
        if (prepareOnly)
        {
            return new ClientShootResult(
                OutputPath: "",
                PromptPath: shot.PromptPath,
                Capture: prepared.Capture,
                WearingRole: prepared.WearingRole,
                BaseLayer: prepared.BaseLayer);
        }

        var releaseTarget = Path.Combine(outputDirectory, fileNameStem + ".jpg");
        var first = new FirstFrameGenerator(Services.HttpClient, Services.Billing, log) { Resolution = "4K", ProviderId = "aiimage-shot", ModelId = "image-2.5-sunburst" };
        var releasePath = await first.GenerateAsync(
            shot.Prompt,
            shot.References,
            releaseTarget,
            ClientShootAspect.ForShot(null, shot.AspectRatio),
            string.IsNullOrWhiteSpace(cloudJobId) ? "client-shoot-" + Guid.NewGuid().ToString("N") : cloudJobId,
            cancellationToken);
        // A reply with no path, or a path whose file is missing, is treated as failure even though
        // generation ran.
        if (string.IsNullOrWhiteSpace(releasePath) || !File.Exists(releasePath))
            throw new InvalidOperationException("拍摄已生成但没有找到本地文件。");
        log($"客户端拍摄：capture={prepared.Capture} role={prepared.WearingRole} " +
             $"aspect={ClientShootAspect.ForShot(null, shot.AspectRatio)} file={Path.GetFileName(releasePath)}");
        return new ClientShootResult(
            OutputPath: releasePath,
            PromptPath: shot.PromptPath,
            Capture: prepared.Capture,
            WearingRole: prepared.WearingRole,
            BaseLayer: prepared.BaseLayer);
    }

    static string[] RotateCompanionRoles(
        IReadOnlyList<StyleLibraryItem> items, IReadOnlyList<string> authoredRoles,
        string targetRole, int seed)
    {
        // Roles blocked for the target's role are left out of the pool. Comparisons ignore case
        // throughout.
        var blocked = new HashSet<string>(StyleCompanionBinding.BlockedRoles(targetRole), StringComparer.OrdinalIgnoreCase);
        var rotationPool = items.Select(item => StyleCompanionBinding.RoleForCategory(item.Category))
            .Where(role => !string.IsNullOrWhiteSpace(role) && !blocked.Contains(role)).Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var companionSlots = authoredRoles.Where(role => !string.IsNullOrWhiteSpace(role))
            .Distinct(StringComparer.OrdinalIgnoreCase).Count();
        // Rotation is skipped when nothing was authored or when the pool is no larger than the
        // number of slots, because the authored roles are then returned as they are.
        if (companionSlots == 0 || rotationPool.Count <= companionSlots)
            return authoredRoles.ToArray();
        // The seed is cast to uint before the modulo so a negative seed still gives an offset in
        // [0, Count). For example, a seed of -1 gives 4294967295 % 5 = 0.
        var offset = (int)((uint)seed % (uint)rotationPool.Count);
        var selected = new string[companionSlots];
        // This takes consecutive pool roles from the offset with wrap-around. The pool is
        // distinct, so no role repeats while slots are fewer than the pool.
        for (var i = 0; i < companionSlots; i++) selected[i] = rotationPool[(offset + i) % rotationPool.Count];
        return selected;
    }

    static string CompanionRoleText(string role) => role switch
    {
        "lower" => "the saved lower-body piece shown in the companion product sheet",
        "footwear" => "the saved footwear shown in the companion product sheet",
        "bag" => "the saved bag shown in the companion product sheet",
        "accessory" => "the saved accessory shown in the companion product sheet",
        "upper" => "the saved upper-body piece shown in the companion product sheet",
        _ => "the saved companion piece shown in the companion product sheet",
    };

    private static string DirectionText(CreativeDirection direction)
        => JsonSerializer.Serialize(new
        {
            direction.Name,
            kind = direction.Kind.ToString(),
            analysis = direction.Analysis,
            brief = direction.Brief
        }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    internal static string RawHash(string path)
    {
        try
        {
            // The first 16 hex characters are 64 bits of the hash. When the file cannot be read,
            // the file name stands in as the key.
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                File.ReadAllBytes(path))).Substring(0, 16);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Path.GetFileName(path);
        }
    }

    internal static bool IsFaceRichReference(string path)
    {
        try { return HeadCrop.Faces is { } faces && faces.Locate(path).Count > 0; }
        catch { return false; }
    }

    internal static bool IsFootwearCloseup(string path)
    {
        try { return HeadCrop.Faces is { } faces && faces.Locate(path).Count == 0; }
        catch { return false; }
    }
}
