/*
 * Infers a shoot's season from warm and cold cue words and flags companion pieces that belong to
 * the opposite season. Detect tries the product description before the style text. IsIncompatible
 * checks a piece's names and category against the piece-level cue lists. All matching is a
 * case-insensitive substring search.
 */
namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>Keeps warm-weather and cold-weather pieces out of outfits for the other season.</summary>
public static class StyleShootV2SeasonPolicy
{
    /// <summary>
    /// Scene cues that mark a text as warm or cold; the piece lists below are separate and
    /// narrower.
    /// </summary>
    private static readonly string[] WarmCues = ["summer", "夏", "短袖", "无袖", "吊带", "凉鞋", "沙滩", "beach", "linen", "亚麻",
        "sleeveless", "shorts", "短裤", "sandal", "swim", "泳"];
    private static readonly string[] ColdCues = ["winter", "冬", "羽绒", "down jacket", "大衣", "毛呢", "wool", "羊毛", "羊绒",
        "cashmere", "围巾", "scarf", "puffer", "fleece", "抓绒", "毛线帽", "beanie"];
    private static readonly string[] ColdPieceCues = ["boot", "靴", "围巾", "scarf", "毛线帽", "beanie", "羽绒", "毛呢", "wool",
        "羊毛", "手套", "glove", "earmuff"];
    private static readonly string[] WarmPieceCues = ["sandal", "凉鞋", "拖鞋", "slipper", "flip-flop", "草帽", "straw hat",
        "sun hat", "遮阳"];

    /// <summary>
    /// The product's own words decide first, then the style's; a text that names both seasons, or
    /// neither, gives Any.
    /// </summary>
    public static StyleShootV2Season Detect(StylePhotoBrief? brief, string? styleName, string? productDescription)
    {
        var product = Of(productDescription);
        // A season found in the product text decides; only Any falls through to the style.
        if (product != StyleShootV2Season.Any) return product;
        return Of(string.Join(" ", styleName, brief?.Summary, brief?.Photography,
            string.Join(" ", brief?.StyleKeywords ?? []), string.Join(" ", brief?.KeyElements ?? [])));
    }

    public static bool IsIncompatible(StyleShootV2Companion piece, StyleShootV2Season season)
    {
        var text = string.Join(" ", piece.Name, piece.NameEnglish, piece.Category);
        // Warm shoots reject pieces with cold cues and cold shoots reject warm ones; Any rejects
        // nothing.
        return season switch
        {
            StyleShootV2Season.Warm => ColdPieceCues.Any(cue => text.Contains(cue, StringComparison.OrdinalIgnoreCase)),
            StyleShootV2Season.Cold => WarmPieceCues.Any(cue => text.Contains(cue, StringComparison.OrdinalIgnoreCase)),
            _ => false,
        };
    }

    private static StyleShootV2Season Of(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return StyleShootV2Season.Any;
        var warm = WarmCues.Any(cue => text.Contains(cue, StringComparison.OrdinalIgnoreCase));
        var cold = ColdCues.Any(cue => text.Contains(cue, StringComparison.OrdinalIgnoreCase));
        // A text with cues of both seasons, such as "linen and wool", gives Any, as does a text
        // with none.
        return warm == cold ? StyleShootV2Season.Any : warm ? StyleShootV2Season.Warm : StyleShootV2Season.Cold;
    }
}
