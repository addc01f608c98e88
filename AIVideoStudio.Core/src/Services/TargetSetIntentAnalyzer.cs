/*
 * Asks the analysis model how a shoot's target images relate and turns its JSON answer into a
 * TargetSetIntent. AnalyzeAsync keeps only the target paths that exist and resolves an analysis
 * option. It then hands the images, the fixed instructions and Read to ShootAnalysisCall.AskAsync,
 * which makes the call. Read maps the model's fields onto the record and fills defaults for blank
 * answers. When there are no images or no option, it returns null without calling the cloud.
 */
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>Asks the analysis model how the target images of one shoot relate (one paid call).</summary>
public static class TargetSetIntentAnalyzer
{
    /// <summary>
    /// The instructions fix the field names and value sets that Read looks for. A mode outside the
    /// four listed makes Read throw, so both must change together.
    /// </summary>
    private const string Instructions = """
        You look at the numbered target images of one fashion photo shoot and decide what the seller wants photographed.
        Answer one JSON object:
        {"mode": "match_identities" | "outfit_from_look" | "separate_models" | "unsupported",
         "primary_image": 1-based number of the image that best shows the main product,
         "primary_role": "TOP" | "LOWER" | "DRESS" | "OUTERWEAR" | "SET" | "FOOTWEAR" | "BAG" | "ACCESSORY" | "UNKNOWN",
         "primary_description": short English description of the main product (colour, material, cut),
         "secondary_image": number of the image of the product on another person, or 0,
         "supplied_roles": outfit roles ("upper", "lower", "outerwear", "footwear", "bag", "accessory") a worn look supplies,
         "overridden_roles": roles of that look that the separate product images replace,
         "look_references": [{"image": n, "identity": true if this look is the outfit source, "supplied_roles": [...]}],
         "pieces": [{"image": n, "category": product category, "description": short English description}] for further products to wear with the main one}
        match_identities: every image shows the same product or outfit. outfit_from_look: one image is a worn look completing the
        outfit around the product. separate_models: the same product on different people. unsupported: the images cannot be shot as
        one outfit (unrelated products, different sizes of people, no clothing). Write descriptions in English only.
        """;

    public static async Task<TargetSetIntent?> AnalyzeAsync(HttpClient http, CloudBillingClient billing, AnalysisOptionSet options,
        string? analysisOptionId, IReadOnlyList<string> targets, Action<string> log, CancellationToken cancellationToken)
    {
        // Paths that are missing on disk are dropped before the call. When none are left, the call
        // is skipped and the result is null.
        var images = targets.Where(File.Exists).ToArray();
        if (images.Length == 0) return null;
        // When no option resolves, the reason is logged and null is returned, so the caller sees
        // the same result as for an empty set.
        if (options.ResolveForUsage(false, analysisOptionId) is not { } option)
        {
            log("目标套图意图：云端没有可用的分析模型。");
            return null;
        }
        // A fresh GUID makes the request key differ on every analysis. image_count tells the model
        // how many images it is given.
        var intent = await ShootAnalysisCall.AskAsync(http, billing, option, "target-set-" + Guid.NewGuid().ToString("N"),
            Instructions, new { image_count = images.Length }, images, Read, log, cancellationToken);
        log($"目标套图意图：mode={intent.Mode} primary={intent.PrimaryImage}/{intent.PrimaryRole}。");
        return intent;
    }

    private static TargetSetIntent Read(JsonObject json)
    {
        // The mode is matched case-insensitively. For example, "Outfit_From_Look" becomes
        // OutfitFromLook, while any other text, including an empty one, throws a FormatException
        // that names it.
        var mode = ShootAnalysisCall.Text(json, "mode").ToLowerInvariant() switch
        {
            "match_identities" => TargetSetMode.MatchIdentities,
            "outfit_from_look" => TargetSetMode.OutfitFromLook,
            "separate_models" => TargetSetMode.SeparateModels,
            "unsupported" => TargetSetMode.Unsupported,
            var other => throw new FormatException("目标套图意图无法识别：" + other),
        };
        // A missing or non-array field gives an empty list, and entries that are not objects are
        // skipped. Identity is true only for a JSON boolean true, so "true" as a string or a
        // missing field both give false.
        var looks = (json["look_references"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(look => new TargetSetIntent.LookReference(ShootAnalysisCall.Number(look, "image"),
                look["identity"] is JsonValue identity && identity.TryGetValue<bool>(out var value) && value,
                ShootAnalysisCall.List(look, "supplied_roles"))).ToArray();
        var pieces = (json["pieces"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(piece => new TargetSetIntent.Piece(ShootAnalysisCall.Number(piece, "image"),
                ShootAnalysisCall.Text(piece, "category"), ShootAnalysisCall.Text(piece, "description"))).ToArray();
        // The role is upper-cased and a blank one becomes "UNKNOWN". A blank description becomes
        // null rather than an empty string.
        var role = ShootAnalysisCall.Text(json, "primary_role").ToUpperInvariant();
        var description = ShootAnalysisCall.Text(json, "primary_description");
        return new TargetSetIntent(mode, ShootAnalysisCall.Number(json, "primary_image"), role.Length == 0 ? "UNKNOWN" : role,
            description.Length == 0 ? null : description, ShootAnalysisCall.Number(json, "secondary_image"),
            ShootAnalysisCall.List(json, "supplied_roles"), ShootAnalysisCall.List(json, "overridden_roles"), looks, pieces);
    }
}
