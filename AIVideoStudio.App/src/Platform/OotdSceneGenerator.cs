/*
 * Builds the image prompt for one look of a JSON outfit plan and submits it, together with the
 * identity photo and the product images, to a first-frame image service that produces a 3:4 PNG.
 * GenerateLookAsync validates the plan and the files, calls BuildLookPrompt, then sets up a
 * billing client and a FirstFrameGenerator and awaits the image. BuildLookPrompt reads the look's
 * pieces, scene, pose and camera fields through Text and DescribePiece, and resolves a capture
 * look with ResolveCapture. It then either assembles the full styling prompt or hands off to
 * BuildPreserveOutfitPrompt, which copies the whole outfit from the references. CameraText and
 * RemoveProps rewrite tripod, third-person or prop wording that would contradict the chosen
 * capture. The file also defines the exception raised when video generation for a look fails.
 */
using System.Linq;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// Generates the scene image for one look of an OOTD plan: the identity photo (@Image1)
/// plus the product images (@Image2..@ImageN) go to the first-frame service on the C photo
/// line at 2K (¥0.50/image). The result is a local PNG.
/// </summary>
public static class OotdSceneGenerator
{
    /// <summary>Scene image: one C line image at 2K.</summary>
    public const int PricePerImageCent = 50;

    /// <summary>
    /// lookIndex is 1-based. Each validation failure throws InvalidOperationException before
    /// anything is written or billed. preserveScene only has an effect together with
    /// preserveOutfit, because the normal prompt never reads it.
    /// </summary>
    public static async Task<OotdSceneResult> GenerateLookAsync(
        JsonObject recipe,
        int lookIndex,
        string identityPath,
        IReadOnlyList<string> skuPaths,
        string outputDirectory,
        Action<string> log,
        CancellationToken cancellationToken,
        bool preserveOutfit = false,
        bool preserveScene = false)
    {
        // The plan must hold a "looks" array and the index must fall in 1..Count. With three
        // looks, 1 to 3 pass, while 0 or 4 throw.
        if (recipe["looks"] is not JsonArray looks || lookIndex < 1 || lookIndex > looks.Count)
        {
            throw new InvalidOperationException("搭配方案里没有这一套。");
        }

        // A null or non-object entry at that position is rejected here, so later code can read the
        // look's fields without null checks.
        if (looks[lookIndex - 1] is not JsonObject look)
        {
            throw new InvalidOperationException("这套搭配的数据不完整。");
        }

        // A look that the planner marked as skipped is refused instead of being rendered.
        if (OotdPlanner.IsSkipped(look))
        {
            throw new InvalidOperationException("这套搭配方案未通过校验，已跳过。");
        }

        if (string.IsNullOrWhiteSpace(identityPath))
        {
            throw new InvalidOperationException("缺少身份照。");
        }

        // The blank check comes first, so File.Exists is only asked about a real path. A file
        // deleted since it was chosen is reported separately.
        if (!File.Exists(identityPath))
        {
            throw new InvalidOperationException("身份照片不在了，请重新选择出镜人物。");
        }

        // At least one product image is required, because the prompt refers to the product as
        // @Image2 onward. With zero images, the garment reference list in the prompt would be
        // empty.
        if (skuPaths.Count == 0)
        {
            throw new InvalidOperationException("缺少商品图。");
        }

        // The plan's "sku" object is optional. When it is missing, Text returns empty strings, and
        // the prompt falls back to the generic back-structure and no-brand-mark clauses.
        var prompt = BuildLookPrompt(look, skuPaths.Count, recipe["sku"] as JsonObject, preserveOutfit, preserveScene);

        // CreateDirectory does nothing when the folder already exists, so repeated runs into the
        // same folder are fine.
        Directory.CreateDirectory(outputDirectory);
        // The file name depends only on the look index, so generating the same look again into the
        // same folder targets the same path.
        var outputPath = Path.Combine(outputDirectory, $"look-{lookIndex}.png");
        // The "N" format gives 32 hex digits without hyphens, so every call submits under a fresh
        // key.
        var publicKey = $"ootd-look-{Guid.NewGuid():N}";

        // Settings are passed as a lambda, so the billing client reads the current settings when
        // it uses them, not a copy taken here.
        var billing = new CloudBillingClient(
            Services.HttpClient,
            () => Services.Settings,
            log);
        // The generator is pinned to one provider, model, photo line set "c" and 2K resolution. It
        // is configured with a 5-second poll interval and a 10-minute timeout.
        var finder = new FirstFrameGenerator(
            Services.HttpClient,
            billing,
            log)
        {
            ProviderId = "aiimage-shot",
            ModelId = "image-2.5-sunburst",
            PhotoLineSet = "c",
            Resolution = "2K",
            PollInterval = TimeSpan.FromSeconds(5),
            Timeout = TimeSpan.FromMinutes(10)
        };
        // The capture look is resolved again from the same scene_id the prompt uses, so the logged
        // capture medium matches the one written into the prompt. A missing video_plan logs the
        // capture for an empty scene id.
        log?.Invoke($"场景图 {lookIndex}：提交 C 线 2K（¥{0.5m:0.00}），拍摄介质={ResolveCapture(look, look["video_plan"] is JsonObject vp ? Text(vp, "scene_id") : "")}。");
        // The identity photo goes in as the single main reference, and the product images go in
        // the separate list. The returned path, not outputPath, is what gets logged and returned.
        var firstFramePath = await finder.GenerateAsync(
            prompt,
            new[] { identityPath! },
            outputPath,
            "3:4",
            publicKey,
            cancellationToken,
            skuPaths,
            true).ConfigureAwait(false);
        log?.Invoke($"场景图 {lookIndex}：完成 → {firstFramePath}");

        // Persona is copied from the look as trimmed text, or an empty string when the look has
        // none.
        return new OotdSceneResult(
            lookIndex,
            firstFramePath,
            Text(look, "persona"));
    }

    /// <summary>
    /// Concrete real-location description for the scenes that have one; empty for all other scenes.
    /// </summary>
    private static string SceneRealismClause(string sceneId) => sceneId switch
    {
        "S10" => "A real late-autumn city sidewalk in an old leafy quarter: thick plane-tree trunks and mottled bark on the left, a low wrought-iron fence with weathered stone pillars on the right, grey paving slabs with a tactile strip, scattered yellow fallen leaves, blurred pedestrians and parked cars in the mid/background, warm low side-back sunlight, long shadows, 35mm documentary photo, natural depth of field, subtle grain. Not an empty generic street; keep the subject in the midground with foreground and background layers.",
        "S11" => "A real city zebra crossing: asphalt with white stripes, buildings and street trees on both sides, moving traffic and pedestrians in the background, side-back sunlight, 35mm documentary photo, natural depth of field; not an empty clean street.",
        "S12" => "A real corner café exterior: wooden tables and rattan chairs, a glass window with reflections, plants and a chalkboard, blurred passers-by, warm afternoon side light, 35mm documentary photo, natural depth of field.",
        "S13" => "A real European-style stone facade: pale grey limestone with weathered texture, a wrought-iron gate, stone pillars and a doorway, plants and fallen leaves at the base, strong side light and long shadows, 35mm documentary photo, natural depth of field.",
        "S14" => "A real white industrial building exterior: painted concrete wall with visible texture, a metal bench, concrete ground, parked cars and distant tree shadows, clean geometry, natural side light, 35mm documentary photo.",
        "S15" => "A real lakeside or seaside promenade: water reflections, reeds and grass, tree shadows, natural wind, backlit rim light, 35mm documentary photo, natural depth of field; keep hair and hem moving in the wind.",
        "S23" => "A real outdoor white large-panel building facade: off-white composite panels with thin dark seams, one tall dark-framed window with grey mullions at the left edge, dark grey asphalt ground with subtle aggregate, overcast flat daylight, slight low camera angle, 35mm documentary photo, natural depth of field, subtle grain. No bench, no cabinet, no umbrella, no parked cars, no pedestrians; not an indoor white wall and not a warm-lit street.",
        _ => ""
    };

    /// <summary>
    /// Prompt for a commerce OOTD look: the person from @Image1 wears exactly the product
    /// shown in the following images, styled with the look's other pieces, scene, pose and
    /// capture look.
    /// </summary>
    public static string BuildLookPrompt(
        JsonObject look,
        int skuCount,
        JsonObject? sku,
        bool preserveOutfit = false,
        bool preserveScene = false)
    {
        // Each styling piece becomes "item (key: value; …)" through DescribePiece. A piece missing
        // from the look reads "none", so the prompt explicitly states that no such piece is worn.
        var bottom = DescribePiece(look["bottom"] as JsonObject, "color", "material", "fit");
        var shoes = DescribePiece(look["shoes"] as JsonObject, "color", "heel");
        var bag = DescribePiece(look["bag"] as JsonObject, "color", "material");
        var outerwear = DescribePiece(look["outerwear"] as JsonObject, "color", "material", "fit");
        var inner = DescribePiece(look["inner"] as JsonObject, "color", "material");
        // Null or empty accessory entries are dropped and the rest are joined with "、". A missing
        // or empty array reads "none", but an array whose entries are all empty yields an empty
        // string.
        var accessories = look["accessories"] is JsonArray accessoryList && accessoryList.Count > 0
            ? string.Join("、", accessoryList.Select(item => item?.GetValue<string>() ?? "").Where(text => text.Length > 0))
            : "none";
        // The product images follow the identity photo, so numbering starts at 2. With skuCount 3
        // this gives "@Image2 and @Image3 and @Image4".
        var skuReferences = string.Join(" and ", Enumerable.Range(2, skuCount).Select(index => $"@Image{index}"));

        // Without a video_plan, the scene id is empty. The scene library entry and realism clause
        // are then empty, and ResolveCapture decides from text alone.
        var video = look["video_plan"] as JsonObject;
        var sceneId = video is null ? "" : Text(video, "scene_id");
        var sceneEntry = sceneId.Length > 0 ? OotdPlanner.EntrySummary(sceneId) : "";
        var sceneRealism = SceneRealismClause(sceneId);
        // Each action id is looked up through the planner's library summary, and the summaries are
        // joined with "；". Blank ids are skipped before the lookup.
        var actions = video?["actions"] is JsonArray actionList
            ? string.Join("；", actionList.Select(item => item?.GetValue<string>() ?? "").Where(id => id.Length > 0).Select(OotdPlanner.EntrySummary))
            : "";
        // The capture look is resolved once and feeds both the capture clause and the tripod and
        // third-person filtering of the camera text.
        var capture = ResolveCapture(look, sceneId);
        var captureClause = BuildCaptureClause(capture, look, sceneId);
        var cameraText = CameraText(Text(look, "camera_en"), capture);

        // A front-phone mirror selfie overrides the look's own pose, actions and camera so the
        // phone in the subject's hand stays the camera.
        var mirrorText = Text(look, "camera_en") + " " + Text(look, "pose_en");
        // "mirror" is matched case-insensitively and "镜" exactly. BuildCaptureClause applies the
        // same test, so this override and its MIRROR SELFIE composition switch on together.
        var mirrorSelfie = capture == CaptureLook.FrontPhone
            && (sceneId == "S02"
                || mirrorText.Contains("mirror", StringComparison.OrdinalIgnoreCase)
                || mirrorText.Contains("镜", StringComparison.Ordinal));
        var poseText = mirrorSelfie
            ? "Stand three-quarter to the mirror and hold the phone at chest or face height with one hand; the other hand may rest on the hip or adjust the hem. The crouching / sitting / back-to-camera actions are cancelled for this mirror selfie."
            : Text(look, "pose_en");
        var actionsText = mirrorSelfie
            ? "Only the phone-holding hand and small weight shifts; never move the supporting hand away from the phone, and never place a second body in front of the mirror."
            : actions;
        if (mirrorSelfie)
        {
            cameraText = "Shot through the mirror by the model themself; the phone is the camera and the mirror reflection is the only view of their body.";
        }

        // When the SKU describes its back, the prompt quotes that description. Otherwise it only
        // asks to copy a back view if the product images happen to include one.
        var backStructure = Text(sku, "back_structure");
        var backClause = backStructure.Length > 0
            ? $"The back structure is: {backStructure}. Reproduce it exactly (back neckline, hood shape, pattern continuity, hem, zip/hardware) whenever the camera shows the back."
            : "If the product images include a back view, reproduce its back structure exactly whenever the camera shows the back.";
        var brandMarks = Text(sku, "brand_marks");
        // An empty value, "none" in any case, or exactly "无", "n/a" or "null" counts as no brand
        // marks, and the prompt then forbids adding any. The last three are compared
        // case-sensitively, so "N/A" would be quoted as a mark.
        var skuEvidence = brandMarks.Length > 0 && !brandMarks.Equals("none", StringComparison.OrdinalIgnoreCase) && brandMarks is not ("无" or "n/a" or "null")
            ? $"The product image shows these brand marks: {brandMarks}. Reproduce them exactly in the same position, size and colour; add no other mark."
            : "The product image shows no brand marks. Add none; never invent a Nike/Adidas/other mark on the garment.";

        // Outfit preservation returns before the main prompt is built. Its pose and action text
        // passes through RemoveProps, because the only props allowed there are the ones in the
        // outfit reference, plus the phone that takes a front-phone selfie.
        if (preserveOutfit)
        {
            return BuildPreserveOutfitPrompt(
                look,
                skuReferences,
                preserveScene,
                sceneEntry,
                sceneRealism,
                RemoveProps(poseText),
                RemoveProps(actionsText),
                cameraText,
                captureClause,
                capture);
        }

        // Absent look fields come through Text as empty strings, so their headings are still
        // emitted with nothing after the dash. An empty realism clause leaves a blank line. Phone
        // captures add the tripod and third-person items to the negative list.
        return $"""
            Photorealistic candid fashion photograph for a Chinese e-commerce outfit video, vertical 3:4.

            SUBJECT — the exact same person as @Image1. Same face, facial features, skin tone, hair colour, hair length and style, body proportions and apparent age. Do not beautify, slim, age, change their hairstyle, or substitute another person.

            GARMENT LOCK — they are wearing the exact garment shown in {skuReferences}. Reproduce it unchanged: same colour, same pattern scale and sequence, same neckline/closure, same buttons/zip/hardware, same cuffs and hem, same fabric texture and fit. Do not redesign, recolour, crop, tuck away, or cover its neckline, cuffs or hem with other pieces. The garment is the hero of the look.

            STRUCTURE EXCLUSIVITY LOCK — the product images are the only structural authority for the SKU. Do not add, invent, lengthen or thicken any seam, panel line, yoke, pocket, welt, band, trim, zipper or hardware that the product images do not show. Pockets must keep the exact count, type, opening angle, length and position of the product images: a slanted side welt stays slanted and short, never becomes a horizontal welt or a front-panel seam. Never invent a pocket the garment does not have.

            CLOSURE / WEARING STATE LOCK — keep the stated open/closed and buttoned/unbuttoned state exactly. Never add a belt, tuck, knot, roll-up or new fastening that the styling line does not state.

            BRAND MARK LOCK — brand marks are determined solely by the product image. {skuEvidence} For accessories that are not in the product images (cap, bag, shoes), keep the stated item in the look but render it plain and unbranded; do not drop the accessory just because it must have no logo.

            PRODUCT VIEWS — the product images may be the same garment's front, back and detail views; treat them as one garment, not multiple products. {backClause} Do not invent a plain back or drop the back print/structures.

            STYLING — the only other pieces are:
            - bottom: {bottom}
            - shoes: {shoes}
            - bag: {bag}
            - outerwear: {outerwear}
            - inner layer (worn under the SKU, visible at the neckline/cuffs/hem): {inner}
            - accessories: {accessories}
            Follow these colours, materials, fits and heel types exactly. Do not substitute black for a light colour, do not lengthen a cropped/ankle trouser, and do not change the stated wearing style.
            TREND / STYLING CONCEPT — {Text(look, "trend_anchor")}. This is the 2026 trend anchor of the look; it must be clearly readable in the photo.
            STATEMENT PIECE — {Text(look, "statement_piece")}. This is the non-SKU memory point and must be visible, not hidden.
            SHOE STORY — {Text(look, "shoe_story")}. Keep the stated shoe style, toe shape and sole; the shoe must create the intended contrast, not default to white canvas sneakers.
            COLOUR STORY — {Text(look, "color_story")}. Keep the palette exactly; no extra colours.
            LAYERING — {Text(look, "layering")}. Only the stated layers; neckline/cuff/hem reveals must be visible.
            PROPORTION / WEARING STYLE — {Text(look, "proportion")}
            MATERIAL CONTRAST — {Text(look, "material_contrast")}
            SHAPE LOCKS — keep every stated silhouette exactly:
            - bottom: {bottom}; do not add an A-line flare, do not widen a straight cut, do not change the stated length.
            - shoes: {shoes}; keep the stated toe shape and sole thickness.
            - wearing state: {Text(look, "proportion")}; keep the stated open/closed state and button count.
            TARGET VISIBILITY LOCK — the SKU must stay identifiable in every frame: its front panel, neckline, hem or cuffs must remain visible. An outer layer worn over it must be open or unbuttoned so the SKU is never hidden, and no reference-only garment may cover it.
            Everything else stays plain and secondary; no unstated extra layers, no extra patterns, no extra logos.

            SCENE LOCK (from learned library) — {sceneEntry}
            {(sceneRealism.Length > 0 ? $"SCENE REALISM — {sceneRealism}" : "")}
            SCENE (visual translation) — {Text(look, "scene_en")}
            POSE / ACTION — {poseText}
            LEARNED ACTIONS — {actionsText}
            LIGHT — {Text(look, "light_en")}
            CAMERA — {cameraText}

            {captureClause}

            {RealismLine(capture)}

            NEGATIVE — no text, no watermark, no logo, no screen UI, no plastic skin, no over-retouching, no extra fingers, no deformed hands, no floating accessories, no duplicate person, no invented seams or pockets, no runway pose, no seamless studio backdrop, no HDR glow{(CaptureLookPolicy.IsPhoneCapture(capture) ? ", no tripod portrait, no third-person photographer framing" : "")}.
            """;
    }

    /// <summary>
    /// Prompt for outfit preservation: the complete outfit from the reference images is kept;
    /// with <paramref name="preserveScene"/> the reference's scene and pose are kept as well.
    /// </summary>
    private static string BuildPreserveOutfitPrompt(
        JsonObject look,
        string skuReferences,
        bool preserveScene,
        string sceneEntry,
        string sceneRealism,
        string poseText,
        string actionsText,
        string cameraText,
        string captureClause,
        CaptureLook capture)
    {
        // The context block either pins scene and pose to the first outfit reference or rebuilds
        // them from the look's own scene, pose, light and camera fields.
        string contextLock;
        if (preserveScene)
        {
            // @Image2 is the first product reference because the numbering in skuReferences starts
            // at 2. Only the face, hair and skin tone are taken from the identity photo.
            contextLock =
                "SCENE / POSE LOCK — the background, room, wall, floor, furniture, props, lighting, " +
                "camera position, framing, perspective and the subject's body pose are exactly as in " +
                "@Image2; do not move the subject, do not change the scene or the pose. Replace only " +
                "the face, hair and skin tone with @Image1; keep the body, outfit and pose from " +
                "@Image2.";
        }
        else
        {
            // Carries the same scene, pose, light, camera, capture and realism sections as the
            // normal prompt, here joined with CRLF. The pose and action texts have already had
            // their props stripped by the caller.
            contextLock =
                $"SCENE LOCK (from learned library) — {sceneEntry}\r\n" +
                $"{(sceneRealism.Length > 0 ? $"SCENE REALISM — {sceneRealism}" : string.Empty)}\r\n" +
                $"SCENE (visual translation) — {Text(look, "scene_en")}\r\n" +
                $"POSE / ACTION — {poseText}\r\n" +
                $"LEARNED ACTIONS — {actionsText}\r\n" +
                $"LIGHT — {Text(look, "light_en")}\r\n" +
                $"CAMERA — {cameraText}\r\n\r\n" +
                $"{captureClause}\r\n\r\n" +
                RealismLine(capture);
        }

        // The phone counts as the camera only for a front-phone capture with a rebuilt scene. With
        // preserveScene the pose comes from @Image2, so the phone stays on the banned-prop list.
        var phoneIsCamera = capture == CaptureLook.FrontPhone && !preserveScene;

        return $"""
            Photorealistic candid fashion photograph for a Chinese e-commerce outfit video, vertical 3:4.

            SUBJECT — the exact same person as @Image1. Same face, facial features, skin tone, hair colour, hair length and style, body proportions and apparent age. Do not beautify, slim, age, change their hairstyle, or substitute another person.

            OUTFIT LOCK — the subject is wearing exactly the complete outfit shown in {skuReferences}: every piece — top/outerwear, inner layer, bottom, shoes, bag and accessories — must match the reference image(s) exactly in colour, pattern scale, material, length, fit and wearing state. The reference may show the outfit worn by a model or laid out flat; either way, put exactly these pieces on the subject — do not add or omit any. Do not add, remove, replace, restyle, tuck, shorten, recolour or cover any piece; do not invent a different bottom, shoes or bag; no extra layers or accessories. Reproduce the print/pattern, fur/trim, seams, zip/hardware and brand marks exactly as shown. The outfit is final and must not be re-styled.

            PROP LOCK — do not add any prop that is not visible in the outfit reference: no coffee cup, umbrella, {(phoneIsCamera ? "" : "phone, ")}hat, extra bag or shopping bag. The bag in the reference is the only bag. The pose describes body movement only.{(phoneIsCamera ? " The phone in the subject's own hand is the camera for this selfie, not a prop; keep it." : "")}

            {contextLock}

            NEGATIVE — no text, no watermark, no logo, no extra person, no duplicate body, no deformed hands, no floating accessories, no changed outfit, no new garments, no extra bag or shoes, no different bottom, no added layers or accessories, no runway pose, no seamless studio backdrop, no HDR glow{(CaptureLookPolicy.IsPhoneCapture(capture) && !preserveScene ? ", no tripod portrait, no third-person photographer framing" : "")}.
            """;
    }

    /// <summary>
    /// Strips prop wording so that the outfit-preserving prompt does not introduce items missing
    /// from the outfit reference. Null, empty or whitespace text is returned unchanged.
    /// </summary>
    private static string RemoveProps(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return text;
        }

        // Removes a Chinese holding or carrying verb together with its cup, coffee, umbrella,
        // phone or shopping-bag object, while leaving the rest of the sentence.
        var output = System.Text.RegularExpressions.Regex.Replace(
            text,
            "(手持|拿着|举着|撑着|提着|握着)\\s*(咖啡杯|咖啡|雨伞|伞|手机|购物袋|外带杯)",
            "",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // The English counterpart allows an optional "a" or "an". For example, "walking holding a
        // coffee cup" becomes "walking " before the final trim.
        output = System.Text.RegularExpressions.Regex.Replace(
            output,
            @"\b(holding|carrying|with)\s+(a\s+|an\s+)?(coffee\s*cup|coffee|cup|phone|smartphone|umbrella|shopping\s*bag)\b",
            "",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // Phrases about the phone covering the face are replaced rather than deleted, so the pose
        // keeps a hand-to-face gesture without the phone.
        output = System.Text.RegularExpressions.Regex.Replace(
            output,
            "手机挡脸|手机遮脸|phone\\s+covering\\s+(the\\s+)?(lower\\s+)?face",
            "手抬到脸侧",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // Selfie wording is replaced with "站定" because a selfie implies a phone prop; a front-phone
        // capture gets its phone from the camera and capture text instead.
        output = System.Text.RegularExpressions.Regex.Replace(
            output,
            @"对镜自拍|自拍|\bselfie\b",
            "站定",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // Trimming removes the spaces left where a phrase at either end was deleted.
        return output.Trim();
    }

    /// <summary>
    /// Resolves the capture look of a look: an explicit capture_look wins, the mirror scene
    /// S02 is a front-phone selfie, otherwise the look's scene, pose and camera texts decide,
    /// with a scene-based phone default when they name no capture look.
    /// </summary>
    public static CaptureLook ResolveCapture(JsonObject look, string sceneId)
    {
        // An explicit capture_look field wins over every inference from the scene or text.
        var declared = Text(look, "capture_look");
        if (declared.Length > 0)
        {
            return CaptureLookPolicy.Parse(declared, null);
        }

        // Without a declared capture look, the mirror scene is always treated as a front-phone
        // capture.
        if (sceneId == "S02")
        {
            return CaptureLook.FrontPhone;
        }

        // The Chinese and English scene and pose texts plus the camera text are combined into one
        // string, and the capture look is inferred from that text.
        var cameraLine = CaptureLookPolicy.Parse(
            null,
            string.Join(
                " ",
                Text(look, "scene"),
                Text(look, "scene_en"),
                Text(look, "pose"),
                Text(look, "pose_en"),
                Text(look, "camera_en")));
        // When the text names no capture, the scene id chooses a phone default. S20 gives
        // DocumentaryPhone, while S10 or an empty id gives BackPhone, so this branch never returns
        // Natural.
        if (cameraLine == CaptureLook.Natural)
        {
            return sceneId switch
            {
                "S01" or "S02" or "S22" or "S03" or "S04" or "S05" or "S06" or "S08" or "S09" or "S19" or "S17" or "S20" => CaptureLook.DocumentaryPhone,
                _ => CaptureLook.BackPhone
            };
        }

        return cameraLine;
    }

    /// <summary>
    /// The clause that keeps the capture look from choosing the location: the capture look
    /// expresses device, light and lens, while the plate owns the environment. A front-phone
    /// capture adds a mirror or arm's-length selfie composition.
    /// </summary>
    private static string BuildCaptureClause(CaptureLook captureStyle, JsonObject look, string sceneId)
    {
        // The clause always has four parts: the capture-specific wording, followed by three fixed
        // rules that give location to the plate and device, texture and pose to the capture.
        var lines = new List<string>
        {
            $"CAPTURE LOOK — {CaptureLookPolicy.Prompt(captureStyle).Trim()}",
            "The capture look controls only the device, camera height/perspective, lens character, depth of field, light quality/texture and pose. It never supplies a location. The location, background, floor, walls and environment always come from the style reference plate or the background plate. Keep exactly the environment the plate shows; if the plate is a plain white or seamless surface, keep that plain surface and do not add or substitute another environment.",
            "CAPTURE LIGHT PRECEDENCE — the style plate supplies the location, background and baseline light direction; the capture look supplies light quality/texture (softbox/strobe, direct flash, film grain/halation, phone HDR), lens character, focus/depth of field and pose. The capture's photographic signature must remain visible even when the plate is a plain studio or another environment; do not let the plate's even light erase it.",
            "CAPTURE DEVICE PRECEDENCE — the capture look decides whether this is a phone or camera photograph. If it says phone, the image must read as a handheld smartphone photograph (slight wide-angle, deep focus, conversational distance, handheld perspective) even when the style photography mentions film or editorial; do not render studio strobe, 85mm compression or a formal catalog pose. A phone capture must show a 2–4° camera roll, a subject 4–8% of the frame width off centre, phone sensor noise and real skin texture; a level, centred, noise-free, retouched result counts as a camera photograph and does not satisfy this capture. If it says camera, do not add phone distortion or a selfie look. The capture never decides the location or background; the plate owns them."
        };
        if (captureStyle == CaptureLook.FrontPhone)
        {
            // Lower-casing makes "Mirror" match, and "镜" is unaffected by case. The scene id
            // itself is included, although S02 is also tested directly.
            var mirrorScene = (sceneId + " " + Text(look, "camera_en") + " " + Text(look, "pose_en")).ToLowerInvariant();
            var wantsMirror = sceneId == "S02" || mirrorScene.Contains("mirror") || mirrorScene.Contains("镜");
            lines.Add(wantsMirror
                ? "MIRROR SELFIE COMPOSITION — this photograph is taken by the model themself through a mirror. The camera is the phone in their hand and the subject the viewer sees is their mirror reflection. Show exactly one person: their reflection holding the phone in one hand at chest or face level, the phone clearly visible in the mirror, their face turned toward the phone screen, and the room reflected behind them. Never place a separately posed model standing in front of the mirror photographed by a third person; never render a second full-body duplicate, a second person, a tripod, an external camera or a photographer. The phone and the mirror relationship override every contradictory pose or camera sentence above."
                : "ARM'S-LENGTH SELFIE COMPOSITION — the phone is in the model's own extended hand toward the lens; the phone edge or their forearm is visible at the lower corner of the frame, the phone's wide lens makes their head and shoulders slightly larger, and there is exactly one person. No tripod, no external camera, no third-person photographer.");
        }

        // The clause lines are joined with LF, while the outfit-preserving block that embeds this
        // clause uses CRLF between its own lines.
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Leaves the camera text untouched for non-phone captures or empty text. For phone captures,
    /// it removes tripod and third-person photographer wording that would contradict a handheld
    /// shot.
    /// </summary>
    private static string CameraText(string text, CaptureLook captureStyle)
    {
        if (!CaptureLookPolicy.IsPhoneCapture(captureStyle) || text.Length == 0)
        {
            return text;
        }

        var output = System.Text.RegularExpressions.Regex.Replace(
            text,
            @"\b(fixed\s+)?tripod(\s+shot)?\b|\btripod-mounted\b|三脚架",
            " ",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // Only "shot by" followed by friend, photographer, assistant or third person is removed,
        // optionally with "a" or "an" in between.
        output = System.Text.RegularExpressions.Regex.Replace(
            output,
            @"\bshot by (a |an )?(friend|photographer|assistant|third person)\b",
            " ",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // The removals leave gaps and stray separators, which are cleaned up here. For example,
        // "fixed tripod shot, eye level" becomes " , eye level" and then "eye level".
        output = System.Text.RegularExpressions.Regex.Replace(output, @"\s{2,}", " ").Trim(' ', ',', ';', '.');
        // If nothing remains, the original text is returned. Text that consisted only of "tripod"
        // therefore keeps its tripod wording.
        return output.Length == 0 ? text : output;
    }

    /// <summary>
    /// Front-phone captures get selfie realism, and back and documentary phone captures share a
    /// shot-by-a-friend line. Every other capture gets a line that explicitly rules out a phone
    /// snapshot.
    /// </summary>
    private static string RealismLine(CaptureLook captureStyle) => captureStyle switch
    {
        CaptureLook.FrontPhone =>
            "REALISM — a real smartphone selfie: phone-wide perspective at arm's length or mirror distance, handheld imperfection, available light, real skin texture with pores and tiny flaws, flyaway hair, believable hand actually gripping the phone, natural fabric folds and weight, ordinary real-world room behind. Not a studio advert, not a beauty filter, not a tripod portrait, not a third-person photograph of someone posing.",
        CaptureLook.BackPhone or CaptureLook.DocumentaryPhone =>
            "REALISM — shot on a phone by a friend, available light, slight handheld imperfection, off-centre framing, real skin texture with pores and tiny flaws, flyaway hair, natural fabric folds and weight, believable hands, ordinary real-world background. Not a studio advert, not a beauty filter, not a glossy campaign.",
        _ =>
            "REALISM — natural available light, real skin texture with pores and tiny flaws, flyaway hair, natural fabric folds and weight, believable hands, ordinary real-world background. Not a beauty filter, not a glossy campaign, not a phone snapshot."
    };

    /// <summary>
    /// Returns an empty string for a null node or a missing key, so callers can build prompt text
    /// without null checks. String values are trimmed.
    /// </summary>
    private static string Text(JsonObject? node, string key)
    {
        var value = node?[key];
        if (value is null)
        {
            return "";
        }

        try
        {
            // GetValue<string>() throws InvalidOperationException for a JSON object/array.
            return value.GetValue<string>().Trim();
        }
        catch (InvalidOperationException)
        {
            // A nested object flattens to its serialized form rather than failing the look.
            return value.ToJsonString().Trim('"');
        }
    }

    /// <summary>
    /// Builds "item (key: value; …)" from the listed detail keys, skipping empty details. For
    /// {"item":"jeans","color":"blue"} with keys color and fit, the result is "jeans (color:
    /// blue)".
    /// </summary>
    internal static string DescribePiece(JsonObject? value, params string[] detailKeys)
    {
        if (value is null)
        {
            return "none";
        }

        var item = Text(value, "item");
        // A missing item still produces "none" as the lead word, so a piece with only a colour
        // reads "none (color: …)".
        var parts = new List<string> { item.Length > 0 ? item : "none" };
        foreach (var key in detailKeys)
        {
            var text = Text(value, key);
            if (text.Length > 0)
            {
                parts.Add($"{key}: {text}");
            }
        }

        // The parentheses are added only when at least one detail was found. A bare item, or a
        // null piece, comes out as a single word.
        return parts.Count == 1 ? parts[0] : $"{parts[0]} ({string.Join("; ", parts.Skip(1))})";
    }
}


/// <summary>
/// A failed video generation for one look, with the line it ran on and, when known, the
/// upstream task that can be resumed.
/// </summary>
public sealed class OotdVideoGenerationException : InvalidOperationException
{
    /// <summary>
    /// Records the line that ran, whether to switch lines, and optional task, usage and job
    /// identifiers. usageId defaults to 0 when no usage was recorded.
    /// </summary>
    public OotdVideoGenerationException(
        string message,
        bool switchLine,
        string lineId,
        string? taskId = null,
        long usageId = 0,
        string? jobId = null,
        bool canResume = false)
        : base(message)
    {
        SwitchLine = switchLine;
        LineId = lineId;
        TaskId = taskId;
        UsageId = usageId;
        JobId = jobId;
        // Resuming is reported only when the caller asked for it and a non-blank upstream task id
        // is known, so CanResume true always comes with a TaskId.
        CanResume = canResume && !string.IsNullOrWhiteSpace(taskId);
    }

    public bool SwitchLine { get; }
    public string LineId { get; }
    public string? TaskId { get; }
    public long UsageId { get; }
    public string? JobId { get; }
    public bool CanResume { get; }
}
