/*
 * Plans one outfit session through an author callback and caches the result on disk. PrepareAsync
 * builds the request, returns a cached session for it if one exists, and otherwise asks the author
 * up to twice. Each answer is checked by Plan, given its outfit hash by Prepared, and saved.
 * Request fixes the image numbering and the data JSON. The cache file name is derived from the
 * scope, the instructions, the data and each image's source, authority and hash, so any change to
 * these selects another file. The fast path reuses Request, ReadCachedAsync, Plan, Prepared and
 * SaveAsync with a camera plan and its own failure codes.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Plans one outfit session with the author: which products are worn and how, grooming, the scene
/// and one pose and camera per photograph. The author sees every exact image of the inputs; its
/// answer is checked against them (the target is worn, only input products are worn, one entry per
/// requested photograph) and the prepared session is kept under the session folder, keyed by
/// everything that was asked, so the same request is never paid for twice.
/// </summary>
public sealed class StyleOutfitSessionPreparation
{
    /// <summary>
    /// These strings go into the request media and so into the cache key. Changing their wording
    /// changes every cache file name, and sessions saved earlier are no longer found.
    /// </summary>
    internal const string IdentityAuthority = "identity only: face, hair, skin and body of the person, never clothing";
    internal const string TargetAuthority = "target product: the exact garment to wear, unchanged";
    internal const string CompanionAuthority = "companion product: wear as planned";
    internal const string StyleAuthority = "style evidence, not identity or target product";

    /// <summary>
    /// Also part of the cache key. The field names here must match what Plan reads: summary, pieces
    /// with product_id, role, color and wearing, hair_makeup, person, context and shots.
    /// </summary>
    const string Instructions = """
        You plan one complete fashion outfit and its photographs. Return exactly one compact JSON object; no prose, no markdown fence.
        The images are numbered @Image1, @Image2… and each is labelled with what it is authoritative for. Never take clothing from an identity image or identity from a style image.
        The data names the products (each with its id and images), how many photographs are needed and their framings, and the capture constraints.
        Fields:
        summary: one English sentence describing the whole look.
        pieces: array of {product_id, role, color, wearing}: every product worn, by its id from the data. Every product marked target must be worn. role is one of upper, lower, outerwear, dress, footwear, bag, accessory. color keeps the product's own colour unless recolouring is allowed. wearing says how it is worn (tucked, open, sleeves rolled…).
        hair_makeup: English hair and makeup direction.
        person: English description of the person when the identity is generated; otherwise "".
        context: {environment, lighting, mood} in English, shared by all photographs.
        shots: exactly the requested number of {id, framing, pose, camera, expression}; framing is one of FullBody, KneeUp, HalfBody, UpperBody, CloseUp; vary the poses and cameras.
        When the data carries a frozen outfit, keep its pieces, grooming and person exactly and plan only context and shots.
        """;

    /// <summary>
    /// Plans the session. <paramref name="planOutfit"/> false means the outfit is frozen in the
    /// inputs (an archived look board) and only the scene and shots are planned.
    /// </summary>
    public async Task<StyleOutfitPreparedSession> PrepareAsync(StyleOutfitInputs inputs, string identityPath, string evidenceJson,
        string sessionDirectory, string scope,
        Func<StyleOutfitAuthorRequest, int, CancellationToken, Task<StyleOutfitAuthorResponse>> author,
        CancellationToken cancellationToken, bool planOutfit)
    {
        // planOutfit is only checked here. Plan uses inputs.Frozen whenever it is set, even when
        // planOutfit is true.
        if (!planOutfit && inputs.Frozen is null)
            throw new StyleOutfitPreparationException("outfit_not_frozen", "这张搭配图没有冻结的搭配方案，请重新搭配。", null);
        // No camera plan, so a request here never shares a cache file with a fast batch request
        // that carries one.
        var request = Request(inputs, identityPath, evidenceJson, null);
        var cached = await ReadCachedAsync(sessionDirectory, scope, request, cancellationToken);
        if (cached is not null) return cached;
        // Attempts are numbered from 1 and passed to the author. Only
        // StyleOutfitPreparationException is caught; errors of other types from Plan, Prepared or
        // SaveAsync end the call at once. Exceptions from the author call itself are outside the
        // try.
        for (var attempt = 1; ; attempt++)
        {
            var response = await author(request, attempt, cancellationToken);
            try
            {
                var prepared = Prepared(inputs, identityPath, request, Plan(inputs, response.Raw, null));
                await SaveAsync(sessionDirectory, scope, prepared, cancellationToken);
                return prepared;
            }
            // A second invalid answer is not asked for again: it is reported.
            catch (StyleOutfitPreparationException) when (attempt < 2) { }
        }
    }

    /// <summary>
    /// The request for the inputs: the person, the target and companion products, the style
    /// references and the auxiliary images, in that order, and the data the author plans from.
    /// </summary>
    internal static StyleOutfitAuthorRequest Request(StyleOutfitInputs inputs, string identityPath, string evidenceJson,
        JsonObject? cameraPlan)
    {
        // Index is media.Count + 1, so numbers run from 1 without gaps in the order added.
        // Example: the identity plus a target with two images gives @Image1 identity, @Image2 and
        // @Image3 target.
        var media = new List<StyleOutfitMediaBinding>();
        void Add(string id, string authority, string path, string sha) =>
            media.Add(new StyleOutfitMediaBinding(media.Count + 1, id, authority, path, sha));
        // The identity is left out when headless or when the path is blank. When no hash is given,
        // it is computed by reading the whole file.
        if (!inputs.Headless && !string.IsNullOrWhiteSpace(identityPath))
            Add("identity", IdentityAuthority, identityPath, inputs.IdentitySha256.Length > 0 ? inputs.IdentitySha256 : Sha256(identityPath));
        // Ordering by the bool descending puts targets first. LINQ ordering is stable, so input
        // order is kept within targets and within companions. A companion's authority includes its
        // product id.
        foreach (var product in inputs.Products.OrderByDescending(product => product.IsTarget))
            foreach (var image in product.Images)
                Add(image.Id, product.IsTarget ? TargetAuthority : CompanionAuthority + " " + product.Id, image.Path, image.Sha256);
        foreach (var reference in inputs.References) Add(reference.Id, StyleAuthority, reference.Path, reference.Sha256);
        foreach (var authority in inputs.Auxiliary ?? [])
            Add(authority.Id, authority.Role + " authority, not clothing", authority.Image.Path, authority.Image.Sha256);
        JsonNode? style;
        // A blank evidence string becomes an empty object. Text that is not valid JSON is sent as
        // a JSON string value.
        try { style = JsonNode.Parse(string.IsNullOrWhiteSpace(evidenceJson) ? "{}" : evidenceJson); }
        catch (JsonException) { style = evidenceJson; }
        // Everything here becomes DataJson, which is part of the cache key. Changing any of these
        // inputs plans the session again.
        var data = new JsonObject
        {
            ["Style"] = style,
            ["StyleId"] = inputs.StyleId,
            ["Products"] = JsonSerializer.SerializeToNode(inputs.Products.Select(product => new
            {
                product.Id, product.Name, Target = product.IsTarget, product.Origin,
                Images = product.Images.Select(image => new { image.Id, image.View }), Facts = product.FactsJson
            }), StyleOutfitAuthoring.JsonOptions),
            ["ShotCount"] = inputs.ShotCount,
            ["FramingPlan"] = JsonSerializer.SerializeToNode(inputs.FramingPlan, StyleOutfitAuthoring.JsonOptions),
            ["ShotStyleSourceIds"] = JsonSerializer.SerializeToNode(inputs.ShotStyleSourceIds, StyleOutfitAuthoring.JsonOptions),
            ["CaptureConstraints"] = JsonSerializer.SerializeToNode(inputs.CaptureConstraints, StyleOutfitAuthoring.JsonOptions),
            ["Headless"] = inputs.Headless,
            ["GeneratedIdentity"] = inputs.GeneratedIdentity,
            ["GeneratedIdentityProfile"] = inputs.GeneratedIdentityProfile,
            ["PersonGender"] = inputs.PersonGender,
            ["Occasion"] = inputs.Occasion,
            ["SharedScene"] = inputs.SharedScene,
            ["AllowRecolor"] = inputs.AllowRecolor,
            ["StatePermissions"] = JsonSerializer.SerializeToNode(inputs.StatePermissions, StyleOutfitAuthoring.JsonOptions),
            ["Plan"] = new JsonObject
            {
                ["Outfit"] = inputs.RequireOutfitPlan && inputs.Frozen is null,
                ["Grooming"] = inputs.RequireGroomingPlan && inputs.Frozen is null,
                ["Photography"] = inputs.RequirePhotographyPlan,
            },
            ["Frozen"] = inputs.Frozen is null ? null : JsonSerializer.SerializeToNode(inputs.Frozen with { Shots = [] },
                StyleOutfitAuthoring.JsonOptions),
        };
        // Only the fast batch path sets this. The shots taken by earlier units then enter the
        // cache key, so a different history plans anew.
        if (cameraPlan is not null) data["CameraPlan"] = cameraPlan;
        return new StyleOutfitAuthorRequest(Instructions, data.ToJsonString(StyleOutfitAuthoring.JsonOptions), media);
    }

    /// <summary>Reads the answer into a session and checks it against the inputs; <paramref name="fastCodes"/> picks the fast path's failure codes.</summary>
    internal static StyleOutfitSession Plan(StyleOutfitInputs inputs, string raw, bool? fastCodes)
    {
        // A null or false fastCodes gives the regular codes. Fail keeps one message for both paths
        // and switches only the code and the exception type.
        var fast = fastCodes == true;
        StyleOutfitPreparationException Fail(string code, string fastCode, string message) =>
            fast ? new StyleOutfitFastPlanException(fastCode, message) : new StyleOutfitPreparationException(code, message, null);
        var answer = StyleOutfitAuthoring.ParseObject(raw)
            ?? throw Fail("outfit_answer_invalid", "fast_observation_invalid", "搭配方案没有返回可读的结果。");
        var frozen = inputs.Frozen;
        // A frozen outfit's pieces are used whatever the answer says. A missing pieces array gives
        // no pieces, which is rejected below only when some target exists.
        var pieces = frozen?.Pieces ?? (answer["pieces"] as JsonArray ?? [])
            .Select(piece => new StyleOutfitPiece(StyleOutfitAuthoring.Text(piece, "product_id"), StyleOutfitAuthoring.Text(piece, "role"),
                StyleOutfitAuthoring.Text(piece, "color"), StyleOutfitAuthoring.Text(piece, "wearing")))
            .ToArray();
        if (frozen is null)
        {
            var known = inputs.Products.Select(product => product.Id).ToHashSet(StringComparer.Ordinal);
            // Every piece must name an input product, and no product may appear twice. Ids compare
            // ordinally, so case matters.
            if (pieces.Any(piece => !known.Contains(piece.ProductId)) ||
                pieces.Select(piece => piece.ProductId).Distinct(StringComparer.Ordinal).Count() != pieces.Count)
                throw Fail("outfit_pieces_invalid", "fast_plan_invalid", "搭配方案用了不在本次素材里的商品。");
            // Each target product must appear as at least one piece.
            if (inputs.Products.Where(product => product.IsTarget).Any(target => pieces.All(piece => piece.ProductId != target.Id)))
                throw Fail("outfit_target_missing", "fast_target_pieces_invalid", "搭配方案没有穿上目标商品。");
        }
        // A frozen person wins. A description is required only for a generated identity that has
        // no profile in the inputs.
        var person = frozen?.Person ?? StyleOutfitAuthoring.Text(answer, "person");
        if (inputs.GeneratedIdentity && string.IsNullOrWhiteSpace(inputs.GeneratedIdentityProfile) && person.Length == 0)
            throw Fail("outfit_person_missing", "fast_generated_person_invalid", "生成人物缺少人物描述。");
        var shots = (answer["shots"] as JsonArray ?? []).Select((shot, index) =>
        {
            // FramingPlan is matched to shots by position. Example: plan [FullBody, Auto] with
            // answer framings "HalfBody" and "closeup" gives FullBody, then CloseUp (case is
            // ignored). Text that does not parse stays Auto.
            var planned = index < inputs.FramingPlan.Count ? inputs.FramingPlan[index] : PhotoFraming.Auto;
            // A framing the user fixed wins over the author's; only an automatic one is taken from the answer.
            var framing = planned != PhotoFraming.Auto ? planned
                : Enum.TryParse<PhotoFraming>(StyleOutfitAuthoring.Text(shot, "framing"), true, out var parsed) ? parsed : PhotoFraming.Auto;
            // A missing id becomes "shot-" plus the 1-based position. An id filled in this way can
            // still collide with an id the author gave; such duplicates are rejected below.
            var id = StyleOutfitAuthoring.Text(shot, "id");
            return new StyleOutfitShot(id.Length > 0 ? id : "shot-" + (index + 1), framing, StyleOutfitAuthoring.Text(shot, "pose"),
                StyleOutfitAuthoring.Text(shot, "camera"), StyleOutfitAuthoring.Text(shot, "expression"));
        }).ToArray();
        // The count must equal ShotCount exactly and ids must be unique. Example: ShotCount 3 with
        // two shots fails.
        if (shots.Length != inputs.ShotCount || shots.Select(shot => shot.Id).Distinct(StringComparer.Ordinal).Count() != shots.Length)
            throw Fail("outfit_shots_invalid", "fast_plan_invalid", $"拍摄方案应有 {inputs.ShotCount} 个镜头，实际 {shots.Length} 个。");
        // The answer's context wins even for a frozen outfit. The frozen context is used only when
        // the answer has no context object.
        var context = answer["context"] is JsonObject scene
            ? new StyleOutfitContext(StyleOutfitAuthoring.Text(scene, "environment"), StyleOutfitAuthoring.Text(scene, "lighting"),
                StyleOutfitAuthoring.Text(scene, "mood"))
            : frozen?.Context;
        return new StyleOutfitSession(frozen?.Summary ?? StyleOutfitAuthoring.Text(answer, "summary"), pieces,
            frozen?.HairMakeup ?? StyleOutfitAuthoring.Text(answer, "hair_makeup"), person, context, shots);
    }

    /// <summary>The prepared session; its outfit hash names the worn pieces, their exact images and the person, so a board and its later photographs share it.</summary>
    internal static StyleOutfitPreparedSession Prepared(StyleOutfitInputs inputs, string identityPath, StyleOutfitAuthorRequest request,
        StyleOutfitSession session)
    {
        // Each worn piece carries the hashes of its product's images, so a change to an image's
        // bytes changes the outfit hash. A piece with an unknown product has null images.
        var worn = session.Pieces.Select(piece => new
        {
            piece.ProductId, piece.Role, piece.Color, piece.Wearing,
            Images = inputs.Products.FirstOrDefault(product => product.Id == piece.ProductId)?.Images.Select(image => image.Sha256)
        });
        // A frozen outfit keeps its given hash, so photographs of an archived board share the
        // board's hash. Otherwise the hash is the first 16 hex characters, lowercased, of a
        // SHA-256 over the worn pieces, grooming, person, identity hash and profile. Shots and
        // context are left out, so new scenes for the same outfit keep the same hash.
        var hash = inputs.FrozenOutfitHash ?? Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
        {
            worn, session.HairMakeup, session.Person, inputs.IdentitySha256, inputs.GeneratedIdentityProfile
        }, StyleOutfitAuthoring.JsonOptions))))[..16].ToLowerInvariant();
        return new StyleOutfitPreparedSession(inputs, identityPath, request, session, hash);
    }

    /// <summary>
    /// Reads the whole file into memory. The result is uppercase hex, so comparisons with it ignore
    /// case.
    /// </summary>
    static string Sha256(string path) => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));

    /// <summary>
    /// The name is the first 32 lowercase hex characters of a SHA-256 over the scope, instructions,
    /// data JSON and one "source|authority|hash" line per image, joined by newlines. File paths are
    /// not part of it, so the same bytes at another path hit the same file.
    /// </summary>
    static string CachePath(string directory, string scope, StyleOutfitAuthorRequest request) =>
        Path.Combine(directory, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n",
            new[] { scope, request.Instructions, request.DataJson }.Concat(request.Media.Select(binding =>
                binding.SourceId + "|" + binding.Authority + "|" + binding.Sha256)))))).ToLowerInvariant()[..32] + ".json");

    internal static async Task<StyleOutfitPreparedSession?> ReadCachedAsync(string directory, string scope,
        StyleOutfitAuthorRequest request, CancellationToken cancellationToken)
    {
        var path = CachePath(directory, scope, request);
        // No file means nothing was prepared for this exact request and scope, so the caller
        // plans.
        if (!File.Exists(path)) return null;
        try
        {
            // Only JsonException is caught; I/O errors propagate to the caller. Every bound file
            // is hashed again on each read.
            var cached = JsonSerializer.Deserialize<StyleOutfitPreparedSession>(
                await File.ReadAllTextAsync(path, cancellationToken), StyleOutfitAuthoring.JsonOptions);
            // A session whose images changed on disk since it was prepared is planned again.
            return cached is not null && cached.Request.Media.All(binding => File.Exists(binding.Path) &&
                Sha256(binding.Path).Equals(binding.Sha256, StringComparison.OrdinalIgnoreCase)) ? cached : null;
        }
        catch (JsonException) { return null; }
    }

    internal static async Task SaveAsync(string directory, string scope, StyleOutfitPreparedSession prepared,
        CancellationToken cancellationToken)
    {
        // Ensures the session folder exists before the temporary file is written into it.
        Directory.CreateDirectory(directory);
        var path = CachePath(directory, scope, prepared.Request);
        // The session is written to a temporary file and then moved over the cache path, instead
        // of writing the cache path in place. The GUID keeps concurrent saves of one request from
        // sharing a temporary file.
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(prepared, StyleOutfitAuthoring.JsonOptions), cancellationToken);
        File.Move(temporary, path, true);
    }
}
