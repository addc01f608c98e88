using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// One product colour of the catalog as an outfit candidate: the facts saved for the product and
/// the original photos of that colour (<see cref="Sources"/>), known by id and SHA-256.
/// </summary>
public sealed record StyleOutfitCatalogEntry(
    string ProductId,
    string ProductName,
    string Color,
    JsonElement? SavedAttributes,
    JsonElement? SavedReport,
    string[] ColorFacts,
    string[] Uncertainty,
    IReadOnlyList<StyleOutfitCatalogSource> Sources);

/// <summary>An original photo of a catalog product: its asset id, SHA-256 and the view it shows ("" when unknown).</summary>
public sealed record StyleOutfitCatalogSource(string AssetId, string Sha256, string View);
