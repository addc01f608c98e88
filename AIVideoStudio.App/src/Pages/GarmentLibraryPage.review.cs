/*
 * Gathers garment reference images for a cloud request, optionally pairing them with one catalog
 * companion garment. Unpaired, it prepares references with a limit of 8 and no companion. Paired,
 * it rebuilds catalog records from photos for both garments and prepares each side with a limit of
 * 3.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    private async Task<(string[], CloudGarmentClient.CatalogCompanion[]?)> SelectCatalogCompanionsAsync()
    {
        if (!CatalogPaired)
            return (await PrepareGarmentReferencesAsync(null, null, 8), null);
        // Pairing without a chosen companion throws instead of falling back to unpaired
        // references.
        if (!CatalogReady)
            throw new InvalidOperationException($"请先选择自有{ScopeLabel(CatalogOtherRole)}。");
        var companion = _catalogCompanion;
        var role = CatalogOtherRole;
        var sourceRecords = await CreateNewCatalogFromPhotosAsync(_records, Heading.Text, _garment);
        var sourceGarment = Text(companion, "garment_id");
        var companionRecords = await CatalogRecordsAsync(sourceGarment);
        var companionReferences = await CreateNewCatalogFromPhotosAsync(
            companionRecords,
            Text(companion, "name"),
            sourceGarment);
        var target = await PrepareGarmentReferencesAsync(_garment, sourceRecords, 3);
        var sourceCompanion = await PrepareGarmentReferencesAsync(sourceGarment, companionReferences, 3);
        // The companion list always holds exactly one entry, carrying the companion's references
        // and role.
        return (target, [new CloudGarmentClient.CatalogCompanion(
            sourceGarment,
            role,
            sourceCompanion)]);
    }
}
