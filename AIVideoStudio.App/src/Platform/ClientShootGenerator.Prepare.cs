using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform;

public static partial class ClientShootGenerator
{
    /// <summary>
    /// Prepares the shots of a client shoot without generating them: the products, the person and
    /// the style go through one outfit session (<see cref="ClientStyleOutfitPreparation.PrepareAsync"/>),
    /// and each planned shot gets its prompt (saved beside the outputs) and its reference images.
    /// Everything else the caller chose travels to the planner as a capture constraint.
    /// </summary>
    public static async Task<ClientShootPrepared> PrepareAsync(
        CreativeDirection direction, IReadOnlyList<string> targetFiles, string targetScope, LibraryModel? model, string? modelPath,
        string? gender, IReadOnlyList<string> styleFiles, string outputDirectory, string fileNameStem, Action<string> log,
        CancellationToken cancellationToken, string? targetWearingRole, string? baseLayer, CaptureLook? captureOverride,
        bool targetIdentityMasked, bool styleReferenceIsBackgroundPlate, int count, IReadOnlyList<PhotoFraming>? framingPlan,
        string? backgroundPlatePath, string? fullBodyStylePath, string? bodyReferencePath, IReadOnlyList<string>? authorStyleFiles,
        bool headless, bool completeOutfitTarget, bool targetIsLookBoard, bool targetIsWhiteBoard, string? productAttributeEvidence,
        bool targetPersonIsIdentity, string? targetIdentitySourcePath, string? styleMakeupPath, string? styleMakeupDescription,
        string? groomingStyleId, string? groomingModelId, bool identityLook, string? identityLookDescription, bool identityOnly,
        bool originalIdentity, string? bodyOverride, ShootBodyMetrics? styleBodyMetrics, IReadOnlyList<string>? backgroundPlatePaths,
        int backgroundStartIndex, int companionSelectionSeed, bool varyCompanionRoles, string? productFitEvidence,
        string? targetFitLock, IReadOnlyList<PhotoFixedActionSource>? fixedActions, CatalogGenerationSource? catalogSource,
        bool shareSceneObservation, string? textCompanions, int shotScriptIndex = 0, string? shotMix = null,
        bool shotScriptWalk = false, string? shotHeight = null, IReadOnlyList<string>? shotInputPaths = null,
        string? originalStyleReferencePath = null, bool styleShoot = false, bool halfBodyHeroCrop = false,
        bool designedActions = false, StyleOutfitBatchShotContext? batchShotPlan = null, bool identityNeedsVisualAnalysis = false,
        bool strictIdentityContract = false, bool anchorReuse = false, string? stylingPlan = null,
        string? randomIdentityProfile = null, string? randomIdentitySeed = null, bool randomIdentityGenderLocked = false,
        bool buyerShowPhotoSet = false, bool buyerShowDesignAction = false, bool identityFromReference = true,
        bool manualStyling = true, string? autoStylePath = null, IReadOnlyList<(string, string)>? companionLabels = null)
    {
        var targets = targetFiles.Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if (targets.Length == 0) throw new InvalidOperationException("没有可用的商品原图。");
        var referenceDirectory = Path.Combine(outputDirectory, "references");
        Directory.CreateDirectory(referenceDirectory);
        var role = StyleShootV2TargetRole.Normalize(targetWearingRole, productAttributeEvidence);
        var scope = BoardStyleScope.Normalize(targetScope) is "AUTO" ? ScopeForRole(role) : BoardStyleScope.Normalize(targetScope);
        var identity = headless ? ""
            : targetPersonIsIdentity && File.Exists(targetIdentitySourcePath) ? targetIdentitySourcePath! : modelPath ?? "";

        // A random person follows the gender the style's reference shows unless the user fixed it;
        // the profile is made again from the same seed so the prompts and the job record agree.
        var profile = randomIdentityProfile;
        var profileGender = gender;
        if (profile is not null && !randomIdentityGenderLocked && randomIdentitySeed is not null &&
            RandomModelProfile.NormalizeReferenceGender(direction.Brief?.ReferencePersonGender) is { } referenceGender &&
            referenceGender != RandomModelProfile.NormalizeReferenceGender(gender))
        {
            var rebuilt = RandomModelProfile.Create(randomIdentitySeed, referenceGender);
            (profile, profileGender) = (rebuilt.English, rebuilt.Gender);
            log("随机人物：按风格参考的性别重建档案 → " + rebuilt.Summary);
        }

        // Style photos never bring their faces when a person is shot, and a style photo that is one
        // of the products is not a style reference.
        var styleSources = (authorStyleFiles ?? styleFiles)
            .Append(fullBodyStylePath).Append(autoStylePath)
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path) && !SameContentAsAnyTarget(path, targets))
            .Select(path => path!).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var styleReferences = headless || styleReferenceIsBackgroundPlate
            ? styleSources : MaskReferenceHeads(styleSources, referenceDirectory, log);

        var auxiliary = new List<StyleOutfitAuthority>();
        void Authority(string role, string? path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
            var id = role + "-" + auxiliary.Count(item => item.Role == role);
            auxiliary.Add(new StyleOutfitAuthority(id, role, ClientStyleOutfitPreparation.Image(id, path)));
        }
        var backgrounds = (backgroundPlatePaths is { Count: > 0 } ? backgroundPlatePaths : [backgroundPlatePath])
            .Concat(styleReferenceIsBackgroundPlate ? styleFiles : [])
            .Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.OrdinalIgnoreCase);
        foreach (var background in backgrounds) Authority("background", background);
        Authority("grooming", styleMakeupPath);
        if (!string.IsNullOrWhiteSpace(bodyReferencePath) && File.Exists(bodyReferencePath))
            Authority("body", BodyReferenceImage(bodyReferencePath, referenceDirectory));
        foreach (var action in fixedActions ?? [])
            Authority("pose", action.MaskFace ? StyleReferenceFaceBlur.PrepareHeadSafe(action.Path, referenceDirectory, log) : action.Path);

        var plan = framingPlan is { Count: > 0 } ? framingPlan : Enumerable.Repeat(PhotoFraming.Auto, count).ToArray();
        var constraints = new Dictionary<string, string>
        {
            ["FramingPlan"] = JsonSerializer.Serialize(plan, StyleOutfitAuthoring.JsonOptions),
            ["TargetScope"] = scope,
            ["TargetRole"] = role,
            ["BackgroundStartIndex"] = backgroundStartIndex.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["IdentityFromTarget"] = targetPersonIsIdentity.ToString(),
        };
        void Constraint(string key, object? value)
        {
            var text = value switch { null => "", bool flag => flag ? "true" : "", string s => s.Trim(), _ => value.ToString() ?? "" };
            if (text.Length > 0 && text != "0") constraints[key] = text;
        }
        Constraint("CaptureLook", captureOverride is { } capture ? CaptureLookPolicy.JsonValue(capture) : null);
        Constraint("BaseLayer", baseLayer);
        Constraint("TargetIdentityMasked", targetIdentityMasked);
        Constraint("CompleteOutfitTarget", completeOutfitTarget);
        Constraint("WhiteBoardTarget", targetIsWhiteBoard);
        Constraint("ProductFitEvidence", productFitEvidence);
        Constraint("TargetFitLock", targetFitLock);
        Constraint("GroomingFacts", styleMakeupDescription);
        Constraint("GroomingSource", string.Join("/", new[] { groomingStyleId, groomingModelId }.Where(id => !string.IsNullOrWhiteSpace(id))));
        Constraint("IdentityLook", identityLook ? identityLookDescription ?? "true" : null);
        Constraint("IdentityOnly", identityOnly);
        Constraint("OriginalIdentity", originalIdentity);
        Constraint("StrictIdentity", strictIdentityContract);
        Constraint("IdentityNeedsVisualAnalysis", identityNeedsVisualAnalysis);
        Constraint("IdentityFromReference", identityFromReference && (buyerShowPhotoSet || buyerShowDesignAction));
        Constraint("AnchorReuse", anchorReuse);
        Constraint("BodyOverride", bodyOverride);
        Constraint("BodyHeadsTall", styleBodyMetrics?.HeadsTall.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        Constraint("VaryCompanionRoles", varyCompanionRoles);
        Constraint("SharedScene", shareSceneObservation);
        Constraint("TextCompanions", textCompanions);
        Constraint("ShotScript", shotScriptIndex);
        Constraint("ShotMix", shotMix);
        Constraint("ShotWalk", shotScriptWalk);
        Constraint("CameraHeight", shotHeight);
        Constraint("HalfBodyHeroCrop", halfBodyHeroCrop);
        Constraint("FixedActions", fixedActions is { Count: > 0 }
            ? JsonSerializer.Serialize(fixedActions.Select(action => new { action.Shot, action.Name, action.Description }), StyleOutfitAuthoring.JsonOptions)
            : null);
        Constraint("DesignedActions", designedActions || buyerShowDesignAction);
        Constraint("BuyerShowPhotoSet", buyerShowPhotoSet);
        Constraint("StylingPlan", manualStyling ? stylingPlan : null);
        Constraint("Companions", companionLabels is { Count: > 0 }
            ? string.Join("；", companionLabels.Select(label => label.Item1 + ":" + label.Item2)) : null);

        // A style shoot with several references gives every shot its own reference in turn; the
        // ids follow the ones the outfit preparation gives the distinct existing references.
        IReadOnlyList<string>? shotStyleSourceIds = styleShoot && styleReferences.Length > 1
            ? Enumerable.Range(0, count).Select(index => "style-" + index % styleReferences.Length).ToArray()
            : null;
        var session = await ClientStyleOutfitPreparation.PrepareAsync(direction, targets, catalogSource, identity, headless, count,
            styleReferences, auxiliary, constraints, productAttributeEvidence ?? "", targetIsLookBoard,
            varyCompanionRoles || companionSelectionSeed != 0 ? companionSelectionSeed.ToString(System.Globalization.CultureInfo.InvariantCulture) : "",
            log, cancellationToken, accessoryFiles: shotInputPaths, batchShotPlan: batchShotPlan, generatedIdentityProfile: profile,
            shotStyleSourceIds: shotStyleSourceIds);

        var look = captureOverride ?? CaptureLookPolicy.Resolve(direction.Brief?.CameraSignature, null, direction.Brief?.Photography)
            ?? CaptureLook.Editorial;
        var shots = new List<ClientShootPreparedShot>();
        for (var index = 0; index < session.Session.Shots.Count; index++)
        {
            var shot = session.Session.Shots[index];
            var bound = shotStyleSourceIds is not null
                ? RenderGroupedShotWithOwnStyle(session, shot, index, index, shotStyleSourceIds, shot.Framing)
                : session.RenderPhoto(shot.Id, index);
            var promptPath = Path.Combine(outputDirectory, $"{fileNameStem}-{index + 1}.prompt.txt");
            await File.WriteAllTextAsync(promptPath, bound.Prompt, cancellationToken);
            // Phone pictures are tall; every other capture keeps the default portrait ratio.
            shots.Add(new ClientShootPreparedShot(bound.Prompt, promptPath, bound.Media.Select(media => media.Path).ToArray(),
                CaptureLookPolicy.IsPhoneCapture(look) ? "9:16" : ClientShootAspect.Default, shot.Camera));
        }
        log($"客户端拍摄：已编排 {shots.Count} 个镜头，整套搭配 {session.OutfitHash}。");
        return new ClientShootPrepared(shots, CaptureLookPolicy.JsonValue(look), role, baseLayer ?? "", completeOutfitTarget,
            MakeupPath: styleMakeupPath, IdentityLook: identityLook, LookBoardTarget: targetIsLookBoard,
            ToneTargetPath: styleShoot && File.Exists(originalStyleReferencePath) ? originalStyleReferencePath : null,
            OutfitSubmission: session.Manifest(), WhiteBoardTarget: targetIsWhiteBoard,
            RandomIdentityProfile: profile, RandomIdentityGender: profile is null ? null : profileGender);
    }
}
