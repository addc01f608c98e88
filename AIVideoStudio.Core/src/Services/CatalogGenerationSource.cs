namespace AIVideoStudio.Core.Services;

/// <summary>
/// The catalog product a photo job is made for: the garment, its main asset, the colour and the
/// account scope the catalog belongs to; <see cref="AssetIds"/> lists every asset used as the target,
/// <see cref="TargetScope"/> the product's target scope (UPPER, LOWER, FULL_BODY, SET; empty for automatic).
/// </summary>
public sealed record CatalogGenerationSource(string GarmentId, string AssetId, string ColorName, string AccountScope)
{
    public string[] AssetIds { get; init; } = [];
    public string TargetScope { get; init; } = "";
}
