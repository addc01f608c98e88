namespace AIVideoStudio.Core.Services;

/// <summary>
/// The catalog product a generation is made for: the product, the source photo (and all photos)
/// chosen, its colour, and the account scope the photos belong to.
/// </summary>
public sealed record CatalogGenerationSource(string GarmentId, string? AssetId, string? ColorName, string AccountScope)
{
    public string[]? AssetIds { get; init; }
}
