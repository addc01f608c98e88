using System.Net.Http.Json;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Account;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Photo;

public sealed class PhotoWhiteModelTests : IDisposable
{
    private static readonly HttpClient Http = new();
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-white-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task AWhiteModelIsMadeOnTheImageLinePaidAndListedAsTheUsersOwn()
    {
        await using var standIn = await StandIn.StartAsync();
        var signIn = await AccountTests.RegisterAsync(standIn, "white@example.com");
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, "white@example.com");
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "white@example.com", balanceCent = 100 }))
            .EnsureSuccessStatusCode();
        var photo = Pictures.Png(_folder, "pose.png", SKColors.Peru);

        // The billing client reads settings through a delegate, so the account applied above is
        // the one charged.
        var result = await new PhotoWhiteModelGenerator(Http, new CloudBillingClient(Http, () => settings, null), null)
            .GenerateAsync(photo, "grey-clay", "站姿", null, CancellationToken.None);

        Assert.True(File.Exists(result.Entry.Path));
        // The style key grey-clay is stored as its display category, and the given name is kept.
        Assert.Equal(("站姿", "灰色黏土"), (result.Entry.Name, result.Entry.Category));
        Assert.Contains(PhotoWhiteModelStore.ListLibrary("我的"), entry => entry.Id == result.Entry.Id);
        // The balance was set to 100 cents, so any charge leaves it below that.
        Assert.True((await new CloudAccountClient(Http).MeAsync(standIn.BaseUrl, settings.CloudAccountToken!)).Account.BalanceCent < 100);
    }

    [Fact]
    public async Task ACloudActionPackIsListedOnceAsBuiltInPosesThatCannotBeDeleted()
    {
        await using var standIn = await StandIn.StartAsync();
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, (await AccountTests.RegisterAsync(standIn, "pack@example.com")).Token, "pack@example.com");
        var zip = Path.Combine(_folder, "female.zip");
        await new CloudActionLibraryClient(Http, () => settings, null).DownloadAsync("female", zip, CancellationToken.None);

        // PhotoWhiteModelStore is not tied to the temporary folder, so a fresh label keeps this
        // run's import apart from entries made earlier.
        var label = "女装动作库-" + Guid.NewGuid().ToString("N");

        var added = PhotoWhiteModelStore.ImportPack(zip, label);
        var again = PhotoWhiteModelStore.ImportPack(zip, label);

        // The pack holds three poses, and a second import of the same zip under the same label
        // adds none.
        Assert.Equal((3, 0), (added, again));
        var pose = PhotoWhiteModelStore.ListLibrary("女装").First(entry => entry.SourceLabel == label);
        PhotoWhiteModelStore.Delete(pose.Id);
        // Deleting a built-in pose leaves it listed in the system library.
        Assert.Contains(PhotoWhiteModelStore.ListLibrary("系统"), entry => entry.Id == pose.Id);
    }
}
