namespace AIVideoStudio.Core.Services;

/// <summary>A catalog pairing as it is stored with a product view.</summary>
public sealed record CatalogPairEnvelope<T>(T Pair);
