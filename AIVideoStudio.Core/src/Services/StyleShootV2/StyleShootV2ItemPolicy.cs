namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// A style's item policy: accessory category (TOP, BOTTOM, DRESS, OUTERWEAR, SHOES, BAG, HAT,
/// SOCKS, JEWELRY, ACCESSORY) → AUTO, REQUIRED or FORBIDDEN.
/// </summary>
public static class StyleShootV2ItemPolicy
{
    public static bool IsForbidden(IReadOnlyDictionary<string, string>? policy, StyleShootV2Companion piece) =>
        TargetCategoryKey(piece.Category) is { } key && ValueOf(policy, key) == "FORBIDDEN";

    /// <summary>The categories the style requires in every outfit.</summary>
    public static IReadOnlyList<string> Required(IReadOnlyDictionary<string, string>? policy) =>
        (policy ?? new Dictionary<string, string>())
        .Where(entry => string.Equals(entry.Value?.Trim(), "REQUIRED", StringComparison.OrdinalIgnoreCase))
        .Select(entry => entry.Key.Trim().ToUpperInvariant()).ToArray();

    /// <summary>The policy category of a product category; null when it names none.</summary>
    public static string? TargetCategoryKey(string? category)
    {
        if (string.IsNullOrWhiteSpace(category)) return null;
        var upper = category.Trim().ToUpperInvariant();
        if (upper is "HAT" or "SOCKS" or "JEWELRY") return upper;
        if (category.Contains('帽') || category.Contains("hat", StringComparison.OrdinalIgnoreCase)) return "HAT";
        if (category.Contains('袜') || category.Contains("sock", StringComparison.OrdinalIgnoreCase)) return "SOCKS";
        if (new[] { "首饰", "项链", "耳", "手链", "jewel", "necklace", "earring", "bracelet" }
            .Any(cue => category.Contains(cue, StringComparison.OrdinalIgnoreCase))) return "JEWELRY";
        return StyleShootV2TargetRole.Normalize(null, category) switch
        {
            "TOP" => "TOP",
            "LOWER" => "BOTTOM",
            "DRESS" => "DRESS",
            "OUTERWEAR" => "OUTERWEAR",
            "FOOTWEAR" => "SHOES",
            "BAG" => "BAG",
            "ACCESSORY" => "ACCESSORY",
            _ => null,
        };
    }

    private static string? ValueOf(IReadOnlyDictionary<string, string>? policy, string key) =>
        policy?.FirstOrDefault(entry => string.Equals(entry.Key.Trim(), key, StringComparison.OrdinalIgnoreCase))
            .Value?.Trim().ToUpperInvariant();
}
