using System.Text;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Models;

public sealed class ModelLibraryTests : IDisposable
{
    /// <summary>
    /// A fresh temporary folder is made per test class instance, and xUnit creates one instance per
    /// test.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-models-").FullName;
    private readonly HttpClient _http = new();

    public void Dispose()
    {
        _http.Dispose();
        // The delete is recursive, so the caches and images written under the folder go with it.
        Directory.Delete(_folder, true);
    }

    /// <summary>A JWT-shaped account token for <paramref name="subject"/>.</summary>
    internal static string Token(string subject) =>
        "h." + Convert.ToBase64String(Encoding.UTF8.GetBytes($$"""{"sub":"{{subject}}","kind":"account"}""")).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".s";

    /// <summary>
    /// Writes a 64×96 PNG filled with one colour and returns its path. Each test picks a different
    /// colour for each image so the files differ.
    /// </summary>
    internal static string Png(string folder, string name, SKColor color)
    {
        var path = Path.Combine(folder, name);
        using var bitmap = new SKBitmap(64, 96);
        bitmap.Erase(color);
        // The using block closes the file before the path is returned, so callers can read it
        // straight away.
        using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }

    /// <summary>
    /// Each subject gets its own cache folder, so two accounts in one test never share cached
    /// files.
    /// </summary>
    private CloudModelLibraryClient Client(CloudStandIn.StandIn standIn, string subject) =>
        new(_http, standIn.BaseUrl, Token(subject), Path.Combine(_folder, "cache-" + subject));

    [Fact]
    public async Task AModelIsSavedWithItsPhotoAndLooksListedAndDeleted()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = Client(standIn, "anna");
        var photo = Png(_folder, "anna.png", SKColors.Red);

        var saved = await client.SaveAsync("m1", " Anna ".Trim(), "FEMALE", photo, true);
        await client.SaveLookAsync(saved, null, "s1", "通勤", "低马尾", Png(_folder, "look.png", SKColors.Blue));

        var listed = Assert.Single(await client.ListAsync());
        Assert.Equal(("m1", "Anna", "PRIVATE", 1), (listed.ModelId, listed.Name, listed.Scope, listed.LooksCount));
        // The downloaded photo must be byte-identical to the uploaded PNG.
        Assert.Equal(await File.ReadAllBytesAsync(photo), await File.ReadAllBytesAsync(await client.PhotoAsync(listed)));
        var look = Assert.Single(await client.ListLooksAsync(listed));
        Assert.Equal("通勤", look.StyleName);
        Assert.True(File.Exists(await client.LookImageAsync(listed, look)));
        // Another account sees none of it.
        Assert.Empty(await Client(standIn, "bob").ListAsync());

        await client.DeleteAsync("m1");
        Assert.Empty(await client.ListAsync());
        // After the delete, a direct get fails with 404, and the status is carried on the
        // HttpRequestException.
        var missing = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("m1"));
        Assert.Equal(System.Net.HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task GroomingIsSavedMadeDefaultAndItsBoardFetchedForAShoot()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = Client(standIn, "carla");
        var model = await client.SaveAsync("m2", "Carla", "FEMALE", Png(_folder, "carla.png", SKColors.Green), true);
        var first = await client.SaveGroomingAsync(model, "s1", "法式", "盘发", Png(_folder, "b1.png", SKColors.Yellow), true);
        var second = await client.SaveGroomingAsync(model, "s2", "街头", "高马尾", Png(_folder, "b2.png", SKColors.Purple), false);

        // The default is moved to the second board, and the sync then brings both boards into the
        // local store.
        await client.SetDefaultGroomingAsync(model, second.AssetId);
        await ModelGroomingStore.SyncAsync(client, model, null, CancellationToken.None);

        var assets = ModelGroomingStore.List("m2");
        Assert.Equal(2, assets.Count);
        Assert.Equal(second.AssetId, Assert.Single(assets, asset => asset.IsDefault).AssetId);
        // No style match: the default board is used, downloaded and checked against its hash.
        var board = await ModelGroomingStore.ResolveForShootAsync(client, model, "m2", "other-style", CancellationToken.None);
        Assert.Equal(second.AssetId, board!.AssetId);
        Assert.Equal(await File.ReadAllBytesAsync(Path.Combine(_folder, "b2.png")), await File.ReadAllBytesAsync(board.BoardPath));
        // A matching style ("s1") picks that style's board even though another board is the
        // default.
        Assert.Equal(first.AssetId, (await ModelGroomingStore.ResolveForShootAsync(client, model, "m2", "s1", CancellationToken.None))!.AssetId);
    }

    /// <summary>
    /// 选择妆发图 (PickGroomingPreviewAsync) lists the looks synced from the cloud and, for a picked look
    /// whose file is gone, downloads it again through the model it names, checked against its hash.
    /// </summary>
    [Fact]
    public async Task APickedLookWhoseFileIsGoneIsDownloadedAgain()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = Client(standIn, "gina");
        var model = await client.SaveAsync("m3", "Gina", "FEMALE", Png(_folder, "gina.png", SKColors.Red), true);
        var image = Png(_folder, "gina-look.png", SKColors.Teal);
        await client.SaveLookAsync(model, null, "s3", "度假", "编发", image);
        await ModelGroomingPreviewStore.SyncAsync(client, model, null);

        var look = Assert.Single(ModelGroomingPreviewStore.ListAll(), item => item.ModelId == "m3");
        // The sync lists the look without writing its file, which leaves EnsureImageAsync to
        // download it.
        Assert.False(File.Exists(look.Path));
        // The page names the look's model by the look's own fields.
        var named = new LibraryModel(look.ModelId, look.ModelName, "FEMALE", look.Sha256, "image/jpeg", false,
            look.ModelScope, null, null, 0L, null, null, null, null, 0, 0);
        // The model is rebuilt only from the look's fields, and the download must still match the
        // original image.
        var path = await ModelGroomingPreviewStore.EnsureImageAsync(client, named, look);
        Assert.Equal(await File.ReadAllBytesAsync(image), await File.ReadAllBytesAsync(path!));
    }

    [Fact]
    public void AGroomingSaveWhileTheStateFileIsLockedFailsAndKeepsTheSavedAssets()
    {
        var kept = ModelGroomingStore.Save("m4", "s4", "通勤", Png(_folder, "b4.png", SKColors.Orange), "低马尾", null, true);
        var state = Path.Combine(AppPaths.RootDirectory, "model-cache", "model-grooming", "model-grooming.json");

        // FileShare.None holds the state file exclusively, so the second save fails with an
        // IOException while the lock is held.
        using (new FileStream(state, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.ThrowsAny<IOException>(() => ModelGroomingStore.Save("m4", "s5", "度假", Png(_folder, "b5.png", SKColors.Pink), "编发", null, false));

        // After the lock is released, only the first board is listed, so the failed save left the
        // stored list unchanged.
        Assert.Equal(kept.AssetId, Assert.Single(ModelGroomingStore.List("m4")).AssetId);
    }
}
