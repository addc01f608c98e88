using System.Text.Json;

namespace AIVideoStudio.App.Model;

/// <summary>The director's quality review of a planned look.</summary>
public static class QualityReview
{
    /// <summary>Flash economy reviews that total under this score are flagged for a retouch before publishing.</summary>
    public const int FlashEconomyThreshold = 80;

    /// <summary>The look's review ("quality_review"), or null when the look carries none.</summary>
    public static JsonElement? ReviewObject(JsonElement look) =>
        look.ValueKind == JsonValueKind.Object && look.TryGetProperty("quality_review", out var review) && review.ValueKind == JsonValueKind.Object
            ? review : null;

    /// <summary>
    /// The threshold when the review of this product came from the Flash economy reviewer and its
    /// total is under it; null otherwise (another reviewer, another product, no score).
    /// </summary>
    public static int? LowFlashEconomyThreshold(JsonElement? review, string garment)
    {
        if (review is not { ValueKind: JsonValueKind.Object } value) return null;
        if (value.TryGetProperty("garment_id", out var reviewed) && reviewed.GetString() is { Length: > 0 } id && id != garment) return null;
        var provider = value.TryGetProperty("score_provider", out var name) ? name.ToString() : "";
        if (!provider.Contains("flash", StringComparison.OrdinalIgnoreCase)) return null;
        return value.TryGetProperty("quality_score", out var score) && score.TryGetDouble(out var total) && total < FlashEconomyThreshold
            ? FlashEconomyThreshold : null;
    }
}
