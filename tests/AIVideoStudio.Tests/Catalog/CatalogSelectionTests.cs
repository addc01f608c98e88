/*
 * Checks that a catalog SKU selection survives paging and reloading: a garment with two colours, a
 * detail picture and a board is read back one record per page, rows are filtered by colour and
 * category, and the picks are kept in a dictionary keyed by image key. The same rows then feed
 * detail trimming and building the selection's single source unit.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Catalog;

public sealed class CatalogSelectionTests : CatalogTestSite
{
    /// <summary>
    /// Every record carries its id under record_id.
    /// </summary>
    private static string Id(JsonElement record) => record.GetProperty("record_id").GetString()!;

    [Fact]
    public async Task ACatalogSkuSelectionIsKeptAcrossPagesAndReloads()
    {
        var garment = (await Client.CreateAsync("连衣裙", Guid.NewGuid().ToString(), "FULL_BODY", None)).GetProperty("garment_id").GetString()!;
        var white = Id(await Client.UploadAssetAsync(garment, File("white.png"), "white", "PRODUCT_SOURCE", null, None));
        var black = Id(await Client.UploadAssetAsync(garment, File("black.png"), "black", "PRODUCT_SOURCE", null, None));
        var detail = Id(await Client.UploadAssetAsync(garment, File("detail.png"), "detail", "DETAIL", null, None));
        // White is given its own photo plus the detail picture, and black only its photo.
        await Client.SaveAsync(garment, new { colors = new[] { new { name = "白色", sourceIds = new[] { white, detail } }, new { name = "黑色", sourceIds = new[] { black } } } }, false, None);
        // A board is made from the white photo, which adds another record to the garment.
        await Client.BoardAsync(garment, "style-1", "board-1", 1, 1, [white], null, None);
        await Client.FindOperationAsync(garment, "board-1", None);
        var product = await Client.GetAsync("garments/" + garment, None);
        // Records are read one per page, as the picker pages through a product.
        async Task<List<JsonElement>> RowsAsync() => [.. CatalogSkuSelection.Prepare(product,
            await Client.ListPagesAsync($"garments/{garment}/records", 1), await Client.GetAttributesAsync(garment, None), false)];

        var rows = await RowsAsync();
        // Choices counts three images for white and one for black.
        Assert.Equal([("白色", 3), ("黑色", 1)], CatalogSkuSelection.Choices(rows).Select(s => (s.Color, s.ImageCount)));
        HashSet<string> whiteSku = [CatalogSkuSelection.SkuKey(garment, "白色")];
        var selected = new Dictionary<string, JsonElement>();
        // Picks white's colour pictures and then its matching pictures into the same dictionary,
        // keyed by each row's ImageKey.
        CatalogSkuSelection.SelectCategory(selected, CatalogSkuSelection.Visible(rows, whiteSku, "颜色图"), true);
        CatalogSkuSelection.SelectCategory(selected, CatalogSkuSelection.Visible(rows, whiteSku, "搭配图"), true);

        // The reloaded rows are new JSON elements, yet every visible row still matches a pick,
        // because selection goes by ImageKey and not by the element itself.
        var reloaded = await RowsAsync();
        var shown = CatalogSkuSelection.Visible(reloaded, whiteSku, ["颜色图", "搭配图"]);
        Assert.Equal(2, shown.Count);
        Assert.All(shown, row => Assert.True(selected.ContainsKey(CatalogSkuSelection.ImageKey(row))));

        // An empty category shows white's rows in all categories.
        var all = CatalogSkuSelection.Visible(reloaded, whiteSku, "");
        // Trimming with 2 leaves no detail picture among white's rows.
        Assert.DoesNotContain(CatalogSkuSelection.TrimDetails(all, 2), row => CatalogProductSelection.Category(row) == "细节图");
        // Building from white's rows gives one unit whose source is the garment, the white photo,
        // the colour white and three asset ids.
        var unit = Assert.Single(CatalogProductSelection.Build(all, [.. all.Select(_ => "pending")], CatalogMediaSync.AccountScope(StandIn.BaseUrl, "token"), true, 6));
        Assert.Equal((garment, white, "白色", 3), (unit.Source.GarmentId, unit.Source.AssetId, unit.Source.ColorName, unit.Source.AssetIds.Length));
        // Building from the unfiltered rows, black's included, with a plain scope string is
        // refused with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => CatalogProductSelection.Build(reloaded, [.. reloaded.Select(_ => "pending")], "scope", true, 6));
    }
}
