namespace AIVideoStudio.Core.Services;

/// <summary>
/// The facts of one product that a detail page is laid out from: text fields with their evidence,
/// the size table, colours, the role of each image, what analysis could not find, conflicting
/// statements, the document and image ids the facts were made from, listing attributes, the sizes
/// on sale and the chosen main-image orders.
/// </summary>
public sealed record DetailProductionFacts(
    IReadOnlyDictionary<string, DetailProductionValue> Fields,
    IReadOnlyList<DetailProductionSizeRow> SizeTable,
    IReadOnlyList<DetailProductionColor> Colors,
    IReadOnlyList<DetailProductionImageRole> ImageRoles,
    IReadOnlyList<string> Missing,
    IReadOnlyList<DetailProductionConflict> Conflicts,
    IReadOnlyList<string> DocumentIds,
    IReadOnlyList<string> ImageIds,
    IReadOnlyDictionary<string, string>? Attributes,
    IReadOnlyList<string>? SaleSizes,
    IReadOnlyList<DetailProductionMainImageOrder>? MainImageOrders)
{
    /// <summary>The field's text; empty when the field is absent.</summary>
    public string Field(string key) => Fields.TryGetValue(key, out var value) ? value.Value : string.Empty;
}
