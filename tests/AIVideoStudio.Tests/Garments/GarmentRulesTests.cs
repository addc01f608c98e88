/*
 * Exercises five garment helpers through their public calls. The first is the gallery order file,
 * which must survive reopening and let a pending placeholder be bound to its finished look. The
 * others are the product name sort with its neighbour stepping, the hash-checked asset cache, the
 * per-customer styling gender, and the Flash economy quality threshold. The tests that touch files
 * write under a fresh GUID folder in the temp directory and delete it at the end, so runs share no
 * state.
 */
using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.App.Model;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Garments;

public class GarmentRulesTests
{
    [Fact]
    public void AFinishedBoardKeepsItsPlaceholdersPlaceAndSelectedSlot()
    {
        // A new GUID folder per run means the second GarmentGalleryOrder can only load what this
        // run wrote.
        var path = Path.Combine(Path.GetTempPath(), "aivideo-garment-tests", Guid.NewGuid().ToString("N"), "board-gallery-order.json");
        var order = new GarmentGalleryOrder(path);
        order.AddBatch(["pending-1", "pending-2"]);
        // Binding pending-1 to look-1 must keep pending-1's place ahead of pending-2 and keep
        // pending-1 as the slot, which the reopened instance checks below.
        order.BindResult("pending-1", "look-1");

        // Reading through a second instance on the same path proves the order and the binding were
        // written to disk, not only held in memory.
        var reopened = new GarmentGalleryOrder(path);
        Assert.True(reopened.TryGetValue("look-1", out var finished));
        Assert.True(reopened.TryGetValue("pending-2", out var waiting));
        Assert.True(finished.FirstSeen < waiting.FirstSeen);
        Assert.Equal("pending-1", reopened.Slot("look-1", true));

        // The third item has an empty style and its own id as slot, and the next assertion shows
        // it forms its own group, look-9, after style-a.
        var groups = GarmentStyleGallery.Group([new("look-1", "style-a", reopened.Slot("look-1", true), true),
            new("pending-2", "style-a", reopened.Slot("pending-2", false), false), new("look-9", "", "look-9", true)]);
        Assert.Equal(["style-a", "look-9"], groups.Select(g => g.Id));
        // With pending-1 named, the finished look-1 in slot pending-1 is chosen; the next call
        // shows that passing pending-2 as the last argument picks pending-2 even though look-1 is
        // named first.
        Assert.Equal("look-1", GarmentStyleGallery.Select(groups[0].Items, "pending-1", "pending-1", null).Id);
        Assert.Equal("pending-2", GarmentStyleGallery.Select(groups[0].Items, "look-1", "pending-1", "pending-2").Id);
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }

    [Fact]
    public void TheNameSortListsAndStepsThroughProductsByName()
    {
        // updated_at runs 3, 2, 1 for b, c, a, so the name order a, b, c differs from the update
        // order and the two sorts can be told apart.
        var products = JsonSerializer.Deserialize<JsonElement[]>("""
            [{"garment_id":"b","name":"Blazer","updated_at":"3"},{"garment_id":"c","name":"Coat","updated_at":"2"},{"garment_id":"a","name":"Anorak","updated_at":"1"}]
            """)!;
        // RenderProducts lists in this order, and the product arrows step through it (ProductNeighbours).
        Assert.Equal(["a", "b", "c"], GarmentProductNavigation.Order(products, true).Select(p => p.GetProperty("garment_id").GetString()));
        // Under the name sort b is second of three, with a before it and c after; with the last
        // argument false, the next assertion shows b comes first.
        var byName = GarmentProductNavigation.Select(products, "b", null, false, true);
        Assert.Equal((2, "a", "c"), (byName.Position, byName.Previous!.Value.GetProperty("garment_id").GetString(), byName.Next!.Value.GetProperty("garment_id").GetString()));
        Assert.Equal(1, GarmentProductNavigation.Select(products, "b", null, false, false).Position);
    }

    [Fact]
    public async Task ACachedFileIsTrustedOnlyWhileItMatchesItsRecord()
    {
        var path = Path.Combine(Path.GetTempPath(), "aivideo-garment-tests", Guid.NewGuid().ToString("N"), "originals", "a.png");
        byte[] stored = [1, 2, 3], changed = [4, 5];
        // The record given to the cache for a.png is the lowercase hex SHA-256 of the stored
        // bytes.
        var sha = Convert.ToHexString(SHA256.HashData(stored)).ToLowerInvariant();
        var downloads = 0;
        // Counts each call GetAsync makes to the download delegate, so a cache hit can be told
        // from a refetch.
        Task<byte[]> Download(byte[] bytes) { downloads++; return Task.FromResult(bytes); }

        Assert.Equal(path, await GarmentAssetCache.GetAsync(path, sha, _ => Download(stored), CancellationToken.None));
        // The second call finds a file that still matches, so the download count stays at one.
        await GarmentAssetCache.GetAsync(path, sha, _ => Download(stored), CancellationToken.None);
        Assert.Equal(1, downloads);
        // Overwriting the file with other bytes breaks the match, so the next call downloads again
        // and puts the stored bytes back.
        File.WriteAllBytes(path, changed);
        await GarmentAssetCache.GetAsync(path, sha, _ => Download(stored), CancellationToken.None);
        Assert.Equal(2, downloads);
        Assert.Equal(stored, File.ReadAllBytes(path));
        var other = Path.Combine(Path.GetDirectoryName(path)!, "b.png");
        // Downloaded bytes that do not hash to the record throw InvalidOperationException and
        // leave no b.png behind.
        await Assert.ThrowsAsync<InvalidOperationException>(() => GarmentAssetCache.GetAsync(other, sha, _ => Download(changed), CancellationToken.None));
        Assert.False(File.Exists(other));
        // Two levels up from a.png is the GUID folder, so originals goes with it.
        Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(path))!, true);
    }

    [Fact]
    public void TheStylingGenderIsRememberedPerCustomerAndTheCatalogsOwnGenderWins()
    {
        var settings = new AppSettings { CloudBaseUrl = "http://127.0.0.1:1/", CloudAccountEmail = "a@example.com" };
        // With nothing saved for this customer the gender reads FEMALE.
        Assert.Equal("FEMALE", GarmentStylingPreferences.GetGender(settings));
        Assert.True(GarmentStylingPreferences.SetGender(settings, "MALE", null));
        // SetGender returned true on the change to MALE; setting MALE again under the base URL
        // written without its trailing slash returns false.
        Assert.False(GarmentStylingPreferences.SetGender(settings, "MALE", "http://127.0.0.1:1"));
        Assert.Equal("MALE", GarmentStylingPreferences.GetGender(settings, null));
        // A gender given by the catalog wins over the saved MALE, and the lower-case catalog value
        // comes back upper case.
        Assert.Equal("FEMALE", GarmentStylingPreferences.GetGender(settings, catalogInputGender: "female"));
        // Another port counts as another customer, with nothing saved.
        Assert.Equal("FEMALE", GarmentStylingPreferences.GetGender(settings, "http://127.0.0.1:2/"));
        // Changing the account email also falls back to FEMALE.
        settings.CloudAccountEmail = "b@example.com";
        Assert.Equal("FEMALE", GarmentStylingPreferences.GetGender(settings));
    }

    [Fact]
    public void OnlyALowFlashReviewOfThisProductAsksForARetouch()
    {
        // Wraps a review in a quality_review property, which ReviewObject reads, and asks for the
        // threshold for garment g1 unless another is given.
        int? Threshold(string review, string garment = "g1") =>
            QualityReview.LowFlashEconomyThreshold(QualityReview.ReviewObject(JsonDocument.Parse("{\"quality_review\":" + review + "}").RootElement), garment);

        // A Flash economy review scoring 62 for g1 yields FlashEconomyThreshold; the following
        // lines get null for a score of 91, for a Pro review at 40, and for a review of garment
        // g2.
        Assert.Equal(QualityReview.FlashEconomyThreshold, Threshold("""{"score_provider":"Flash 经济审查","quality_score":62,"garment_id":"g1"}"""));
        Assert.Null(Threshold("""{"score_provider":"Flash 经济审查","quality_score":91}"""));
        Assert.Null(Threshold("""{"score_provider":"Pro","quality_score":40}"""));
        Assert.Null(Threshold("""{"score_provider":"flash","quality_score":40,"garment_id":"g2"}"""));
        // Without a quality_review property there is no review object at all.
        Assert.Null(QualityReview.ReviewObject(JsonDocument.Parse("{}").RootElement));
    }
}
