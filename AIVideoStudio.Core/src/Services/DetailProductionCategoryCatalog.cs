namespace AIVideoStudio.Core.Services;

/// <summary>The product categories that automatic listing knows, with the other names analysis may give them.</summary>
public static class DetailProductionCategoryCatalog
{
    public sealed record Category(string Name, IReadOnlyList<string> Aliases);

    private static readonly Category[] Categories =
    [
        new("T恤", ["t恤", "tee", "短袖"]), new("衬衫", ["衬衣", "shirt"]), new("卫衣", ["连帽衫", "hoodie", "sweatshirt"]),
        new("毛衣", ["针织衫", "针织毛衣", "sweater"]), new("外套", ["夹克", "jacket", "coat"]), new("羽绒服", ["羽绒外套", "down jacket"]),
        new("棉服", ["棉衣", "棉袄"]), new("风衣", ["trench coat"]), new("西装", ["西服", "blazer"]), new("马甲", ["背心", "vest"]),
        new("连衣裙", ["裙子", "dress"]), new("半身裙", ["短裙", "长裙", "skirt"]), new("裤子", ["长裤", "休闲裤", "pants", "trousers"]),
        new("牛仔裤", ["jeans"]), new("短裤", ["shorts"]), new("套装", ["两件套", "set"]),
    ];

    /// <summary>The category whose name or alias equals <paramref name="candidate"/> (case and spaces ignored); null when none does.</summary>
    public static Category? Match(string? candidate)
    {
        var key = (candidate ?? string.Empty).Trim();
        if (key.Length == 0) return null;
        return Categories.FirstOrDefault(category =>
            string.Equals(category.Name, key, StringComparison.OrdinalIgnoreCase) ||
            category.Aliases.Any(alias => string.Equals(alias, key, StringComparison.OrdinalIgnoreCase)));
    }
}
