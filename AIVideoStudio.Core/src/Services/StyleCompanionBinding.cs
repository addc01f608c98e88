using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// How a style's own companion items join a shoot: their wearing roles, the roles a target already
/// fills, and a choice of one item per free role that stays the same for the same seed.
/// </summary>
public static class StyleCompanionBinding
{
    // The order companions are offered in, most outfit-defining first.
    private static readonly string[] RoleOrder = ["lower", "upper", "outerwear", "footwear", "bag", "accessory"];

    /// <summary>The piece role of a category (upper, lower, outerwear, footwear, bag, accessory); null for a dress, a set or an unknown category.</summary>
    public static string? RoleForCategory(string? category) => StyleShootV2TargetRole.CompanionRoleForCategory(category);

    /// <summary>The companion roles a target of <paramref name="targetRole"/> (a target or a piece role) already fills.</summary>
    public static IEnumerable<string> BlockedRoles(string? targetRole) =>
        StyleShootV2TargetRole.Normalize(targetRole, null) switch
        {
            "TOP" => ["upper"],
            "LOWER" => ["lower"],
            "OUTERWEAR" => ["outerwear"],
            "DRESS" or "SET" => ["upper", "lower"],
            "FOOTWEAR" => ["footwear"],
            "BAG" => ["bag"],
            _ => [],
        };

    /// <summary>A non-negative seed from the parts, the same on every machine.</summary>
    public static int StableSeed(params string[] parts) =>
        BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n", parts)))) & int.MaxValue;

    public static bool HasCjk(string? text) =>
        !string.IsNullOrEmpty(text) && text.Any(c => c is >= '\u3400' and <= '\u9fff' or >= '\uf900' and <= '\ufaff' or >= '\u3000' and <= '\u303f');

    /// <summary>
    /// One item for each role the target leaves free, in <see cref="RoleOrder"/>. The target's role is
    /// <paramref name="lockedRole"/>, or the category of its facts (a dress leaves neither top nor
    /// bottom free). Among several items of a role the seed picks one.
    /// </summary>
    public static IEnumerable<(StyleLibraryItem Item, string Role)> SelectForShoot(IReadOnlyList<StyleLibraryItem> items,
        string? lockedRole, int seed, string targetFactsJson)
    {
        var blocked = BlockedRoles(lockedRole ?? TargetCategory(targetFactsJson)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var byRole = items.Select(item => (Item: item, Role: RoleForCategory(item.Category)))
            .Where(entry => entry.Role is not null && !blocked.Contains(entry.Role))
            .GroupBy(entry => entry.Role!).ToDictionary(group => group.Key, group => group.Select(entry => entry.Item).ToArray());
        foreach (var role in RoleOrder)
            if (byRole.TryGetValue(role, out var candidates))
                yield return (candidates[(int)((uint)seed % (uint)candidates.Length)], role);
    }

    /// <summary>The style's linked items less those of categories its item policy forbids.</summary>
    public static IReadOnlyList<StyleLibraryItem>? ItemsFromStyle(StyleLibraryStyle? style) =>
        style?.LinkedItems.Where(item => style.ItemPolicy?.GetValueOrDefault(item.Category ?? "") != "FORBIDDEN").ToArray();

    /// <summary>A public style's companions as library items; null when it has none listed.</summary>
    public static IReadOnlyList<StyleLibraryItem>? ItemsFromPublic(IReadOnlyList<PublicStyleCompanion>? companions) =>
        companions?.Select(companion => new StyleLibraryItem
        {
            ItemId = companion.ItemId, Name = companion.Name, NameEnglish = companion.NameEnglish, Category = companion.Category,
            Sha256 = companion.Sha256, Mime = companion.Mime, ImageUrl = companion.ImageUrl, Saved = true,
            ClothingPrompt = companion.GarmentLibraryPrompt ?? "",
        }).ToArray();

    private static string? TargetCategory(string factsJson)
    {
        try
        {
            using var facts = JsonDocument.Parse(string.IsNullOrWhiteSpace(factsJson) ? "{}" : factsJson);
            return facts.RootElement.ValueKind == JsonValueKind.Object &&
                   facts.RootElement.TryGetProperty("attributes", out var attributes) && attributes.ValueKind == JsonValueKind.Object &&
                   attributes.TryGetProperty("category", out var category) && category.ValueKind == JsonValueKind.String
                ? StyleShootV2TargetRole.Normalize(null, category.GetString()) : null;
        }
        catch (JsonException) { return null; }
    }
}
