/*
 * Publishes a template pack straight through the publisher, checks that another account sees it,
 * lets the page's sync install it, then turns the pack off and syncs again so the install
 * disappears. The test shares the buyer-show collection with the page tests because both read and
 * write the one local template store.
 */
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.BuyerShow;

[Collection("BuyerShowTemplates")]
public sealed class BuyerShowTemplatePackTests : IDisposable
{
    private static readonly HttpClient Http = new();
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-buyer-show-pack-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task APublishedTemplateIsInstalledByTheNextSyncAndRemovedOnceItIsTurnedOff()
    {
        await using var standIn = await StandIn.StartAsync();
        async Task<AppSettings> SignedIn(string email)
        {
            var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
            CloudIdentity.ApplyMainAccount(settings, (await Account.AccountTests.RegisterAsync(standIn, email)).Token, email);
            return settings;
        }
        var owner = await SignedIn("owner@example.com");
        var viewer = await SignedIn("viewer@example.com");
        // The id deliberately contains a space. The previews name one real picture and one file
        // that doesn't exist.
        var template = BuyerShowCatalog.BuiltIn[0] with
        {
            Id = "tpl " + Guid.NewGuid().ToString("N")[..6], Name = "咖啡店随拍",
            ScenePlateFile = Pictures.Png(_folder, "scene.png", SKColors.Tan), CoverFile = Pictures.Png(_folder, "cover.png", SKColors.Wheat),
            Previews = [Pictures.Png(_folder, "p1.png", SKColors.Gray), Path.Combine(_folder, "missing.png")],
        };

        // Spaces in the template id become underscores in the pack id: "tpl 1a2b3c" is published
        // as "tpl_1a2b3c", at version 1.
        var published = await BuyerShowCloudPackPublisher.PublishAsync(Http, owner, template, true, false, null, CancellationToken.None);
        Assert.Equal((template.Id.Replace(' ', '_'), 1), (published.PackId, published.Version));
        // The viewer's own pack client reports exactly one pack in total.
        Assert.Equal(1, (await new CloudBuyerShowTemplatePackClient(Http, () => viewer, null).PageAsync(10, 0, CancellationToken.None)).Total);

        // Sync reports at least this pack. The shared store may make it count others too, hence >=
        // 1 and not == 1.
        Assert.True(await BuyerShowPage.SyncAsync(Http, viewer, null, null, CancellationToken.None) >= 1);
        var installed = BuyerShowTemplateStore.Load().Single(t => t.CloudPackId == published.PackId);
        // The installed copy's local id is "cloud-" + the pack id, so it can't collide with the
        // template it was made from.
        Assert.Equal(("cloud-" + published.PackId, "咖啡店随拍", 1), (installed.Id, installed.Name, installed.CloudVersion));
        Assert.True(File.Exists(installed.ScenePlateFile) && File.Exists(installed.CoverFile));
        // Only the preview that existed was uploaded and installed. The missing one is dropped.
        Assert.Single(installed.Previews!);

        // Once the owner disables the pack, the viewer's next sync deletes the installed copy.
        await BuyerShowCloudPackPublisher.SetEnabledAsync(Http, owner, published.PackId, false, CancellationToken.None);
        await BuyerShowPage.SyncAsync(Http, viewer, null, null, CancellationToken.None);
        Assert.DoesNotContain(BuyerShowTemplateStore.Load(), t => t.CloudPackId == published.PackId);
    }
}
