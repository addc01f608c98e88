namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// Wearing roles. A target's role is upper case (TOP, LOWER, DRESS, OUTERWEAR, SET, FOOTWEAR, BAG,
/// ACCESSORY or UNKNOWN); an outfit piece's role is lower case (upper, lower, outerwear, footwear,
/// bag, accessory).
/// </summary>
public static class StyleShootV2TargetRole
{
    private static readonly string[] TargetRoles = ["TOP", "LOWER", "DRESS", "OUTERWEAR", "SET", "FOOTWEAR", "BAG", "ACCESSORY"];

    // The first matching entry wins, so "连衣裙" is a dress before "裙" makes it a lower piece.
    private static readonly (string Role, string[] Cues)[] CategoryCues =
    [
        ("SET", ["SET", "套装", "两件套", "co-ord"]),
        ("DRESS", ["DRESS", "连衣裙", "长裙", "礼服", "jumpsuit", "连体"]),
        ("OUTERWEAR", ["OUTERWEAR", "外套", "夹克", "大衣", "风衣", "羽绒", "西装", "coat", "jacket", "blazer", "parka"]),
        ("FOOTWEAR", ["SHOES", "FOOTWEAR", "鞋", "靴", "shoe", "boot", "sneaker", "sandal", "heel", "loafer"]),
        ("BAG", ["BAG", "包", "bag", "tote", "clutch", "backpack"]),
        ("LOWER", ["BOTTOM", "LOWER", "裤", "裙", "pants", "trousers", "jeans", "skirt", "shorts"]),
        ("ACCESSORY", ["ACCESSORY", "HAT", "JEWELRY", "SOCKS", "配饰", "帽", "首饰", "项链", "耳", "手链", "围巾", "眼镜", "腰带", "袜",
            "hat", "cap", "necklace", "earring", "bracelet", "scarf", "glasses", "belt", "sock", "jewel"]),
        ("TOP", ["TOP", "UPPER", "上衣", "上装", "衬衫", "T恤", "毛衣", "卫衣", "针织", "背心", "吊带", "shirt", "tee", "blouse",
            "sweater", "hoodie", "knit", "tank", "cardigan", "top"]),
    ];

    /// <summary>A known role as given, otherwise the role its category names; UNKNOWN when neither says.</summary>
    public static string Normalize(string? role, string? category)
    {
        var given = (role ?? "").Trim().ToUpperInvariant();
        if (given == "UPPER") given = "TOP";
        if (given is "BOTTOM" or "PANTS" or "SKIRT") given = "LOWER";
        if (TargetRoles.Contains(given)) return given;
        return RoleOf(category) ?? "UNKNOWN";
    }

    /// <summary>The piece role a category fills in an outfit; null for a dress, a set or an unknown category.</summary>
    public static string? CompanionRoleForCategory(string? category) => RoleOf(category) switch
    {
        "TOP" => "upper",
        "LOWER" => "lower",
        "OUTERWEAR" => "outerwear",
        "FOOTWEAR" => "footwear",
        "BAG" => "bag",
        "ACCESSORY" => "accessory",
        _ => null,
    };

    /// <summary>
    /// A lower-body or footwear target with nothing in the outfit that covers the upper body is
    /// framed on the lower half, so no top is invented.
    /// </summary>
    public static LowerHalfCrop LowerHalfCropFor(string targetRole, IReadOnlyList<StyleShootV2Companion> selected,
        IReadOnlyList<string> lookSuppliedRoles)
    {
        if (targetRole is not ("LOWER" or "FOOTWEAR")) return LowerHalfCrop.None;
        var upperCovered = selected.Any(piece => CompanionRoleForCategory(piece.Category) is "upper" or "outerwear")
                           || lookSuppliedRoles.Any(role => role is "upper" or "outerwear");
        return upperCovered ? LowerHalfCrop.None : LowerHalfCrop.LowerHalf;
    }

    private static string? RoleOf(string? category)
    {
        if (string.IsNullOrWhiteSpace(category)) return null;
        foreach (var (role, cues) in CategoryCues)
            if (cues.Any(cue => category.Contains(cue, StringComparison.OrdinalIgnoreCase))) return role;
        return null;
    }
}
