using System.Text;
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
        var init = await client.CreateUploadInitializationAsync(Guid.NewGuid().ToString(), file.Hash, file.SizeBytes, file.Hash, default);
        await client.UploadPreparedSessionAsync(init.Session!, photo, photo, file.SizeBytes, file.Hash, default);
        var style = (await client.FinalizeStyleUploadAsync(init.Session! with { Photo = init.Photo }, default))!.Style;
        var reference = Assert.Single(style.Photos);

        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(
            await client.OriginalPathAsync(style.StyleId, style.CardUploadedAt, null, reference.PhotoId, default)));
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(
            await client.CardPreviewPathAsync(style.StyleId, style.CardUploadedAt, reference.PhotoId, reference.Thumb, default)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.CardBackgroundPreviewPathAsync(style.StyleId, style.CardUploadedAt, default));

        var shoes = Image("shoes");
        var item = await client.CreateAccessoryAsync(shoes, "小白鞋", null, "SHOES", default);
        await client.AttachAccessoryAsync(style.StyleId, item.ItemId, default);
        Assert.Equal(File.ReadAllBytes(shoes), File.ReadAllBytes(
            await client.OutfitItemPathAsync(style.StyleId, item.OutfitJobId, item.PhotoId, "accessory", item.Uploaded, default)));
    }
}
