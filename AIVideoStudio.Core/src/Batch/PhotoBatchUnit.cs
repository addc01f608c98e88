using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Core.Batch;

/// <summary>
/// One product of a photo batch: its name, its photos, the catalog product it comes from, whether
/// the photos are a complete look board, and for a buyer-show unit the batch and choices it uses.
/// </summary>
public sealed record PhotoBatchUnit(
    string Name,
    IReadOnlyList<string> Paths,
    CatalogGenerationSource? CatalogSource = null,
    bool LookBoard = false,
    bool BuyerShow = false,
    string? BuyerShowBatchId = null,
    bool BuyerShowAutoStyle = false,
    bool BuyerShowDesignAction = false)
{
    /// <summary>The account (its token) the unit was picked under; a batch only submits units of the signed-in one.</summary>
    public string? Account { get; init; }
}
