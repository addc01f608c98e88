/*
 * Drives the garment library's Qianchuan import against a StandIn server. An owner account is
 * registered and funded, and a sample garment with a white cover picture is created. A one-product
 * pool is then seeded whose coverUrl points at that picture's content endpoint. The test swaps the
 * app-wide settings to that server and account, then lists the pool and builds an import plan that
 * downloads the cover into the temp folder. It then analyses and imports the plan's single style
 * and checks the saved garment and its one record. The saved settings are restored in a finally
 * block. The "DataFolder" collection keeps this test from running in parallel with others in that
 * collection that change the same global settings.
 */
using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.Qianchuan;

[Collection("DataFolder")]
public sealed class QianchuanImportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own unique temp folder,
    /// deleted recursively in Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-qianchuan-import-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The garment library's Qianchuan dialog: the chosen pool products' pictures are downloaded into a plan, whose
    /// files the import dialog reads, analyses and saves as products.
    /// </summary>
    [Fact]
    public async Task ChosenPoolProductsAreDownloadedAnalysedAndImported()
    {
        await using var standIn = await StandIn.StartAsync();
        var owner = await Account.AccountTests.RegisterAsync(standIn, "owner@example.com");
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 10000 })).EnsureSuccessStatusCode();
        var garments = new CloudGarmentClient(Services.HttpClient, standIn.BaseUrl, owner.Token);
        // The shop's cover is a picture the stand-in serves.
        var sample = (await garments.CreateAsync("样图", Guid.NewGuid().ToString(), "UPPER", CancellationToken.None)).GetProperty("garment_id").GetString()!;
        // The record_id from this upload goes into the pool product's coverUrl, together with the
        // owner's token as access_token.
        var picture = (await garments.UploadAssetAsync(sample, Pictures.Png(_folder, "cover.png", SkiaSharp.SKColors.White), "cover", "PRODUCT_SOURCE", null,
            CancellationToken.None)).GetProperty("record_id").GetString();
        var userId = owner.Account.Id.ToString();
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/qianchuan/pool", new
        {
            userId, shop = new { id = "s1", name = "真丝店", accountId = "a1" },
            products = new[] { new { id = "p1", productId = "a10001", name = "真丝衬衫", styleNo = "QC01", title = "真丝衬衫", categoryName = "衬衫",
                coverUrl = $"{standIn.BaseUrl}api/v3/garments/{sample}/records/{picture}/content?access_token={owner.Token}" } },
        })).EnsureSuccessStatusCode();
        // Two clones are made: "before" stays untouched for the restore, while "settings" is
        // changed and saved.
        var before = Services.CloneCurrentSettings();
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = standIn.BaseUrl;
        CloudIdentity.ApplyMainAccount(settings, owner.Token, "owner@example.com");
        // The settings are saved globally because QianchuanPromotionClient is built with only an
        // HttpClient and takes no base URL or token of its own.
        Services.SaveSettings(settings);
        try
        {
            var chosen = (await new QianchuanPromotionClient(Services.HttpClient).GetAllProductsAsync(userId, "s1")).Products;
            // The plan downloads the chosen products' pictures into _folder under the supplier
            // name "真丝店".
            var plan = await QianchuanImportPlan.BuildAsync(Services.HttpClient, _folder, "真丝店", chosen, null, CancellationToken.None);

            // The import dialog (ShowImportDialogAsync) opens with the plan it is handed, not a scan of its files.
            var style = Assert.Single(plan.Styles);
            await SupplierImportRunner.AnalyzeWithProgressAsync(garments, style, _ => { }, () => { }, CancellationToken.None, 1, 1, false);
            await SupplierImportRunner.ImportAsync(garments, style, null, "", () => { }, CancellationToken.None);

            // Style number and category come from the pool product, and the supplier from the name
            // given to BuildAsync. Completed becomes true once the import has run.
            Assert.Equal(("QC01", "衬衫", "真丝店", true), (style.StyleNo, style.Category, plan.Supplier, style.Completed));
            Assert.Equal("真丝衬衫", (await garments.GetGarmentAsync(style.ProductId)).GetProperty("name").GetString());
            // Exactly one record is expected: the downloaded cover, saved as a PRODUCT_SOURCE
            // asset.
            var record = Assert.Single(await garments.ListAsync($"garments/{style.ProductId}/records", CancellationToken.None));
            Assert.Equal("PRODUCT_SOURCE", record.GetProperty("asset_type").GetString());
        }
        finally
        {
            // Restoring in finally means a failed assertion cannot leave later DataFolder tests
            // pointed at a server that has stopped.
            Services.SaveSettings(before);
        }
    }
}
