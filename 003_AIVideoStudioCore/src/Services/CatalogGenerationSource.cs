namespace AIVideoStudio.Core.Services;

/// <summary>
/// The catalog product a photo job is made for: the garment, its main asset, the colour and the
/// account scope the catalog belongs to; <see cref="AssetIds"/> lists every asset used as the target.
/// </summary>
public sealed record CatalogGenerationSource(string GarmentId, string AssetId, string ColorName, string AccountScope)
{
    public string[] AssetIds { get; init; } = [];
}
