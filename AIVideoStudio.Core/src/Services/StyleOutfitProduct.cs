namespace AIVideoStudio.Core.Services;

/// <summary>
/// A garment or accessory the outfit may wear: its images and the facts known about it (JSON).
/// The target is the product the photographs are made for; it is always worn.
/// </summary>
public sealed record StyleOutfitProduct(
    string Id,
    string Name,
    IReadOnlyList<StyleOutfitImage> Images,
    string FactsJson,
    bool IsTarget,
    string Origin = StyleOutfitProductOrigin.Catalog);
