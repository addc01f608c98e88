/*
 * Loads each picture the style detail view shows, through CloudStyleLibraryClient, and compares it
 * byte for byte with the file that was uploaded. A style with one reference photo is made through
 * the three-step upload. Its original and its card preview both come back as that photo, while
 * asking for a card background the style never received throws. Two accessories are then created
 * and attached, and the page's private static AccessoryPhotoLoader, reached by reflection, is run
 * for each linked item.
 */
using System.Reflection;
using System.Text;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.StyleLibrary;

// The pictures the style detail view (StyleLibraryPage.ShowDetail) loads through the client.
public class StyleDetailPicturesTests
{
    private static readonly string Folder = Path.Combine(AppPaths.TempDir, "style-detail-tests", Guid.NewGuid().ToString("N"));

    private static string Image(string name)
    {
        Directory.CreateDirectory(Folder);
        var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".png");
        File.WriteAllBytes(path, [137, 80, 78, 71, .. Encoding.UTF8.GetBytes(name + Guid.NewGuid())]);
        return path;
    }

    [Fact]
    public async Task TheDetailShowsTheReferencePhotoAndTheStylesUploadedAccessory()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = new CloudStyleLibraryClient(new HttpClient(), standIn.BaseUrl,
            (await Account.AccountTests.RegisterAsync(standIn, "owner@example.com")).Token, Path.Combine(Folder, "cache"));
        var photo = Image("photo");
        var file = NativeFile.InspectFile(photo, 20L * 1024 * 1024);
        // A new Guid serves as the style id, and finalising yields a style that holds this single
        // photo.
        var init = await client.CreateUploadInitializationAsync(Guid.NewGuid().ToString(), file.Hash, file.SizeBytes, file.Hash, default);
        await client.UploadPreparedSessionAsync(init.Session!, photo, photo, file.SizeBytes, file.Hash, default);
        var style = (await client.FinalizeStyleUploadAsync(init.Session! with { Photo = init.Photo }, default))!.Style;
        var reference = Assert.Single(style.Photos);

        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(
            await client.OriginalPathAsync(style.StyleId, style.CardUploadedAt, null, reference.PhotoId, default)));
        // No separate preview was uploaded, so the card preview path still yields the reference
        // photo's own bytes.
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(
            await client.CardPreviewPathAsync(style.StyleId, style.CardUploadedAt, reference.PhotoId, reference.Thumb, default)));
        // No background was ever uploaded for this style, and the client throws
        // InvalidOperationException instead of returning a path.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.CardBackgroundPreviewPathAsync(style.StyleId, style.CardUploadedAt, default));

        // Each accessory uploaded for the style shows its own picture, loaded as the detail loads it (AccessoryPhotoLoader).
        var pictures = new Dictionary<string, string>();
        foreach (var (name, category) in new[] { ("小白鞋", "SHOES"), ("托特包", "BAG") })
        {
            var path = Image(category);
            var item = await client.CreateAccessoryAsync(path, name, null, category, default);
            await client.AttachAccessoryAsync(style.StyleId, item.ItemId, default);
            // Each item id is mapped to its source file, so the check below does not depend on the
            // order LinkedItems comes back in.
            pictures[item.ItemId] = path;
        }
        // AccessoryPhotoLoader takes the client, the item and a token, and returns a function that
        // performs the load. The invocation is therefore cast to Func<Task<string>>, called, and
        // then awaited. Renaming the method or changing its parameters breaks this lookup at run
        // time.
        var loader = typeof(StyleLibraryPage).GetMethod("AccessoryPhotoLoader", BindingFlags.NonPublic | BindingFlags.Static)!;
        var linked = (await client.GetAsync(style.StyleId, default)).LinkedItems;
        Assert.Equal(2, linked.Count);
        foreach (var item in linked)
            Assert.Equal(File.ReadAllBytes(pictures[item.ItemId]), File.ReadAllBytes(
                await ((Func<Task<string>>)loader.Invoke(null, [client, item, CancellationToken.None])!)()));
    }
}
