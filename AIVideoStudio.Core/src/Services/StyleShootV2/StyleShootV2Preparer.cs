/*
 * Turns a V2 request, recipe and asset paths into a readiness verdict plus one prompt and
 * reference list per shot. Prepare picks the capture look and runs Check. It returns no shots when
 * any blocking reason exists. Otherwise it loops over Count, rotating background plates, framing,
 * pose and camera angle by shot index and seed. For each shot a local Add collects existing,
 * distinct reference files in a fixed order, and Prompt numbers them in that same order, so the
 * image positions sent and the "Image n" labels in the text stay aligned.
 */
using System.Text;
using System.Text.RegularExpressions;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>One prepared V2 shot: its prompt and the pictures sent with it, in the order the prompt numbers them.</summary>
public sealed record StyleShootV2Shot(string Prompt, IReadOnlyList<string> References, string? AspectRatio, string CameraAngle);

/// <summary>A prepared V2 shoot; Shots is empty when Readiness blocks it.</summary>
public sealed record StyleShootV2Prepared(StyleShootV2Readiness Readiness, IReadOnlyList<StyleShootV2Shot> Shots, CaptureLook Capture);

/// <summary>Checks that a V2 shoot has what it needs and writes the prompt of each shot.</summary>
public static class StyleShootV2Preparer
{
    /// <summary>
    /// Upper bound of request.Count that Check accepts; the lower bound is 1.
    /// </summary>
    public const int MaxCount = 10;
    /// <summary>
    /// Check accepts request.Line only when it equals one of these entries exactly; the request
    /// factory trims and upper-cases it first, so "a" arrives as "A".
    /// </summary>
    private static readonly string[] Lines = ["", "A", "B", "C"];
    /// <summary>
    /// Camera angles cycled by seed and shot index; the chosen one goes both into the prompt and
    /// into the shot record.
    /// </summary>
    private static readonly string[] Angles = ["front", "three-quarter front", "side", "three-quarter back"];

    public static StyleShootV2Prepared Prepare(StyleShootV2Request request, StyleShootV2Recipe recipe,
        StyleShootV2Assets assets, StyleShootV2OutfitResolution outfit, Action<string>? log, int variationSeed,
        StylePhotoBrief? styleBrief, bool useStyleActions, string? energyOverride, string? lookPath, string? lookAuthority)
    {
        // An explicit capture on the request wins; otherwise the brief's camera, pose and
        // photography text is resolved, with Natural as the last fallback. The capture is returned
        // even for a blocked shoot.
        var capture = request.Capture
                      ?? CaptureLookPolicy.Resolve(styleBrief?.CameraSignature, styleBrief?.PoseAndExpression, styleBrief?.Photography)
                      ?? CaptureLook.Natural;
        var readiness = Check(request, recipe, assets, outfit);
        if (!readiness.CanShoot)
        {
            log?.Invoke("V2 不可拍：" + string.Join("、", readiness.BlockingReasons));
            return new StyleShootV2Prepared(readiness, [], capture);
        }
        // Only plate files that exist on disk take part in the rotation.
        var plates = (assets.BackgroundPlatePaths ?? []).Where(File.Exists).ToArray();
        // The single background image is used only when no listed plate exists.
        if (plates.Length == 0 && File.Exists(assets.BackgroundPath)) plates = [assets.BackgroundPath];
        // Poses come from the brief only when style actions are on, and blank entries are dropped.
        // An empty list leaves each shot's pose null, so the prompt asks for a generic pose.
        var poses = useStyleActions ? styleBrief?.PoseAndExpression?.Where(pose => !string.IsNullOrWhiteSpace(pose)).ToArray() ?? [] : [];
        var energy = string.IsNullOrWhiteSpace(energyOverride) ? styleBrief?.EnergyLevel : energyOverride;
        var shots = new List<StyleShootV2Shot>();
        for (var index = 0; index < request.Count; index++)
        {
            // Plates rotate from BackgroundStartIndex: with start 2 and three plates, shots 0, 1
            // and 2 use plates 2, 0 and 1.
            var plate = plates.Length == 0 ? null : plates[(assets.BackgroundStartIndex + index) % plates.Length];
            // The framing plan repeats when it is shorter than Count; the request factory always
            // supplies at least one entry.
            var framing = request.FramingPlan[index % request.FramingPlan.Count];
            // Casting through uint keeps the index non-negative for a negative seed: seed -1 at
            // shot 0 gives 4294967295 % 4 = 3. Pose and angle share seed + index, so with four
            // poses each pose always pairs with the same angle.
            var pose = poses.Length == 0 ? null : poses[(int)((uint)(variationSeed + index) % (uint)poses.Length)];
            var angle = Angles[(int)((uint)(variationSeed + index) % (uint)Angles.Length)];
            var references = new List<(string Path, string Role)>();
            // Adds a reference only if the path is non-blank, the file exists and no earlier
            // reference has the same path ignoring case. A skipped entry shifts the later image
            // numbers down.
            void Add(string? path, string role)
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path)
                    && references.All(item => !string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase)))
                    references.Add((path, role));
            }
            // The identity image comes first only in image mode; a random profile is described in
            // text instead.
            if (request.IdentityMode == StyleShootV2IdentityMode.Image)
                Add(assets.IdentityPath, "identity: the model's face, hair and skin tone only; ignore the clothes and background");
            Add(assets.ProductPath, "target product: reproduce it exactly");
            foreach (var view in assets.CompanionSourcePaths ?? []) Add(view, "another view of the target product");
            Add(assets.DetailEvidencePath, "target detail: print, pattern and construction close-up");
            Add(assets.OutfitSheetPath, "companion product sheet: the pieces worn with the target");
            // The look's role text falls back to the OUTFIT LOCK instruction when no authority
            // text is given.
            Add(lookPath, "look reference: " + (string.IsNullOrWhiteSpace(lookAuthority)
                ? "only the outfit roles listed in OUTFIT LOCK" : lookAuthority));
            Add(assets.MakeupEvidencePath, "hair and makeup reference");
            Add(assets.ActionEvidencePath, "pose evidence only: body language, not clothes, face or place");
            // A plate is sent unless the background is generated; plate may be null here, and Add
            // skips it.
            if (request.BackgroundSource != StyleShootV2BackgroundSource.Generate)
                Add(plate, "background plate: keep this location, floor, walls and light");
            // Prompt receives the final reference list, so its Image numbers match the paths
            // stored in the shot.
            var prompt = Prompt(request, recipe, references, framing, pose, energy, angle, capture, index);
            shots.Add(new StyleShootV2Shot(prompt, references.Select(item => item.Path).ToArray(), request.AspectRatio, angle));
        }
        log?.Invoke($"V2 已准备 {shots.Count} 张：capture={CaptureLookPolicy.JsonValue(capture)} role={recipe.TargetRole}。");
        return new StyleShootV2Prepared(readiness, shots, capture);
    }

    /// <summary>
    /// Collects every blocking reason instead of stopping at the first, so the caller sees all
    /// problems at once; CanShoot is true only when the list is empty.
    /// </summary>
    private static StyleShootV2Readiness Check(StyleShootV2Request request, StyleShootV2Recipe recipe,
        StyleShootV2Assets assets, StyleShootV2OutfitResolution outfit)
    {
        var reasons = new List<string>();
        if (!File.Exists(assets.ProductPath)) reasons.Add("target_missing");
        // Each identity mode has its own requirement: an existing file in image mode, a non-blank
        // profile text in random mode.
        if (request.IdentityMode == StyleShootV2IdentityMode.Image && !File.Exists(assets.IdentityPath))
            reasons.Add("identity_missing");
        if (request.IdentityMode == StyleShootV2IdentityMode.RandomProfile && string.IsNullOrWhiteSpace(request.RandomIdentityProfile))
            reasons.Add("random_identity_profile_missing");
        // Either the single background file or any listed plate satisfies the plate requirement.
        var hasPlate = File.Exists(assets.BackgroundPath) || (assets.BackgroundPlatePaths ?? []).Any(File.Exists);
        if (request.BackgroundSource != StyleShootV2BackgroundSource.Generate && !hasPlate) reasons.Add("background_missing");
        if (recipe.TargetRole is "" or "UNKNOWN") reasons.Add("target_role_unknown");
        if (!Lines.Contains(request.Line)) reasons.Add("line_unsupported");
        if (request.Count is < 1 or > MaxCount) reasons.Add("count_out_of_range");
        // The missing roles follow the colon, comma-joined, e.g. "outfit_incomplete:footwear,bag".
        if (!outfit.Ready) reasons.Add("outfit_incomplete:" + string.Join(",", outfit.MissingRoles));
        return new StyleShootV2Readiness(reasons.Count == 0, reasons);
    }

    private static string Prompt(StyleShootV2Request request, StyleShootV2Recipe recipe,
        IReadOnlyList<(string Path, string Role)> references, PhotoFraming framing, string? pose, string? energy,
        string angle, CaptureLook capture, int index)
    {
        var text = new StringBuilder();
        // In random mode the profile text comes from the recipe. In either mode a non-blank
        // identity description is appended in brackets.
        var model = request.IdentityMode == StyleShootV2IdentityMode.RandomProfile
            ? "a model matching this profile: " + recipe.RandomIdentityProfile
            : "the person shown in the identity image";
        if (!string.IsNullOrWhiteSpace(recipe.IdentityDescription)) model += $" ({recipe.IdentityDescription})";
        // Shot numbers are shown 1-based: index 0 of a 3-shot request reads "shot 1 of 3".
        text.AppendLine($"STYLE SHOOT — shot {index + 1} of {request.Count}: a fashion photograph of {model}, wearing the target product in the selected style.");
        // Labels follow the reference order: with an identity image and a product, "Image 1:
        // identity…; Image 2: target product…".
        text.AppendLine("REFERENCES — " + string.Join("; ", references.Select((item, number) => $"Image {number + 1}: {item.Role}")) + ".");
        text.AppendLine($"TARGET PRODUCT — {recipe.ProductDescription}. Keep its colour, print, fabric, construction, length and proportions exactly as the target images show.");
        if (!string.IsNullOrWhiteSpace(recipe.ProductFitLock)) text.AppendLine("TARGET FIT LOCK — " + recipe.ProductFitLock);
        // Names and roles pair by position, and Zip stops at the shorter list; a piece with an
        // empty role is listed by name alone.
        var worn = recipe.CompanionNames.Zip(recipe.CompanionRoles, (name, role) => role.Length > 0 ? $"{name} ({role})" : name).ToList();
        if (recipe.LookSuppliedRoles.Count > 0) worn.Add("from the look reference: " + string.Join(", ", recipe.LookSuppliedRoles));
        // A Partial target is completed with the listed pieces, or with plain ones if none are
        // listed. Every complete mode treats the target as the whole outfit and only adds the
        // listed pieces.
        text.AppendLine(request.TargetMode == StyleShootV2TargetMode.Partial
            ? "OUTFIT LOCK — wear the target product with " + (worn.Count == 0 ? "simple plain pieces that do not compete with it" : string.Join("; ", worn)) + "; add nothing else."
            : "OUTFIT LOCK — the target is the complete outfit; wear every piece of it as shown" + (worn.Count == 0 ? "" : ", plus " + string.Join("; ", worn)) + "; add nothing else.");
        if (recipe.SkippedLookRoles.Count > 0)
            text.AppendLine("Do not take these roles from the look reference: " + string.Join(", ", recipe.SkippedLookRoles) + ".");
        // Joins the summary, photography, keywords, silhouette and colour notes, leaving out blank
        // parts and null lists.
        if (recipe.StyleBrief is { } brief)
            text.AppendLine("STYLE — " + string.Join(" ", new[] { brief.Summary, brief.Photography }
                .Concat(brief.StyleKeywords ?? []).Concat(brief.SilhouetteAndWearing ?? []).Concat(brief.ColorRelationships ?? [])
                .Where(part => !string.IsNullOrWhiteSpace(part))));
        // The recipe's makeup description wins over the brief's hair, makeup and mood text.
        var grooming = string.IsNullOrWhiteSpace(recipe.MakeupDescription) ? recipe.StyleBrief?.HairMakeupAndMood : recipe.MakeupDescription;
        if (!string.IsNullOrWhiteSpace(grooming)) text.AppendLine("HAIR AND MAKEUP — " + grooming);
        text.AppendLine("POSE — " + (pose ?? "a natural, relaxed pose that differs from the other shots")
                        + (string.IsNullOrWhiteSpace(energy) ? "" : $"; energy: {energy}") + $"; camera angle: {angle}.");
        // Auto asks for the framing that best shows the product; any other value is spelled out
        // from its name, e.g. HalfBody becomes "half body". Lower-half and headless crops are
        // appended as extra constraints.
        text.AppendLine("FRAMING — " + (framing == PhotoFraming.Auto ? "the framing that shows the target product best" : Words(framing.ToString()))
                        + (recipe.LowerHalfCrop == LowerHalfCrop.LowerHalf ? "; frame from the waist down so the upper body stays out of the picture" : "")
                        + (recipe.Headless ? "; crop at the chin so the head stays out of the picture" : "") + ".");
        // A generated background is only described by kind; a supplied plate must be kept as
        // shown.
        text.AppendLine(request.BackgroundSource == StyleShootV2BackgroundSource.Generate
            ? $"BACKGROUND — a {(recipe.BackgroundKind == StyleShootV2BackgroundKind.Studio ? "studio backdrop" : "real location")} that fits the style."
            : $"BACKGROUND — {recipe.BackgroundText}: keep exactly the location the plate shows; it is {(recipe.BackgroundKind == StyleShootV2BackgroundKind.Studio ? "a studio backdrop" : "a real location")}.");
        text.AppendLine("CAPTURE LOOK — " + CaptureLookPolicy.Prompt(capture));
        // The last section uses Append, so the prompt has no trailing line break.
        text.Append("NEGATIVE — no text, no watermark, no logo, no extra person, no changed or invented product details, no garments beyond the OUTFIT LOCK.");
        return text.ToString();
    }

    /// <summary>"HalfBody" → "half body".</summary>
    private static string Words(string name) => Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
}
