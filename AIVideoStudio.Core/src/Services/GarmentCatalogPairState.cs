namespace AIVideoStudio.Core.Services;

/// <summary>The catalog pairing of a product view (the product worn with another catalog product); empty when none is chosen.</summary>
public sealed record GarmentCatalogPairState;
