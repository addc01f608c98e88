using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.BuyerShow;

public sealed class BuyerShowPhotoBatchTests : IAsyncLifetime
{
    private static readonly CancellationToken None = CancellationToken.None;
    /// <summary>
    /// A unique folder per test instance under the temp path, created in InitializeAsync and
    /// deleted with its contents in DisposeAsync.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "aivideo-buyer-show-tests", Guid.NewGuid().ToString("N"));
    private readonly HttpClient _http = new();
    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs before each test body.
    /// </summary>
    private StandIn _standIn = null!;

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(_folder);
        _standIn = await StandIn.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _standIn.DisposeAsync();
        _http.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Unlike the page tests, this sets only the main-account identity and leaves the main account
    /// id empty.
    /// </summary>
    private async Task<AppSettings> SignedInAsync(string email)
    {
        var settings = new AppSettings { CloudBaseUrl = _standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, (await Account.AccountTests.RegisterAsync(_standIn, email)).Token, email);
        return settings;
    }

    private string Photo(string name) => Pictures.Png(_folder, name, SKColors.SkyBlue);

    [Fact]
    public async Task ABatchIsStoredPublishedAndSyncedToAnotherAccountUntilItIsTurnedOff()
    {
        // Clears the store so that Assert.Single below sees only this batch.
        BuyerShowPhotoBatchStore.Save([]);
        var owner = await SignedInAsync("owner@example.com");
        var viewer = await SignedInAsync("viewer@example.com");
        var id = BuyerShowPhotoBatchStore.NewId();
        // The empty path in the middle is skipped, and the two real pictures are stored as 01.jpg
        // and 02.jpg (see the check on file names below), even though both sources are PNG.
        var photos = BuyerShowPhotoBatchStore.ImportPhotos(id, [Photo("a.png"), "", Photo("b.png")]);
        // The name is given with surrounding spaces, which are gone after the round trip through
        // Save and Load.
        var batch = new BuyerShowPhotoBatch(id, " 夏日街拍 ", photos, true, false, 1, DateTimeOffset.Now, "design",
            OwnerKey: BuyerShowPhotoBatchAccess.CurrentOwnerKey(owner));
        BuyerShowPhotoBatchStore.Save([batch]);
        var stored = Assert.Single(BuyerShowPhotoBatchStore.Load());
        Assert.Equal("夏日街拍", stored.Name);
        Assert.Equal(["01.jpg", "02.jpg"], stored.Photos.Select(Path.GetFileName));
        Assert.True(BuyerShowPhotoBatchAccess.CanManage(stored, owner));
        // Before anything is published, the owner can manage the batch and the other account
        // cannot see it.
        Assert.False(BuyerShowPhotoBatchAccess.CanSee(stored, viewer));

        // The first publish uses the batch id as the pack id at version 1. Publishing the returned
        // batch again raises it to version 2.
        var published = await BuyerShowPhotoBatchCloudSync.PublishAsync(_http, owner, stored, true, null, None);
        Assert.Equal((id, 1, true), (published.CloudPackId, published.CloudVersion, published.Public));
        published = await BuyerShowPhotoBatchCloudSync.PublishAsync(_http, owner, published, true, null, None);
        Assert.Equal(2, published.CloudVersion);

        // Empties the store, so whatever Load returns next can only have come from the viewer's
        // sync.
        BuyerShowPhotoBatchStore.Save([]);
        // Sync returns how many batches it installed: 1 now, and 0 on the repeat below because the
        // cloud version hasn't changed.
        Assert.Equal(1, await BuyerShowPhotoBatchCloudSync.SyncAsync(_http, viewer, null, None));
        var remote = Assert.Single(BuyerShowPhotoBatchStore.Load());
        Assert.Equal((id, "夏日街拍", 2, true, "design", true), (remote.Id, remote.Name, remote.CloudVersion, remote.Remote, remote.ActionMode, remote.AutoStyle));
        // Both photos were downloaded to files that exist.
        Assert.Equal(2, remote.Photos.Count(File.Exists));
        Assert.True(BuyerShowPhotoBatchAccess.CanSee(remote, viewer));
        // The synced copy is visible to the viewer but not manageable, since the viewer isn't its
        // owner.
        Assert.False(BuyerShowPhotoBatchAccess.CanManage(remote, viewer));
        Assert.Equal(0, await BuyerShowPhotoBatchCloudSync.SyncAsync(_http, viewer, null, None));

        // Turning the pack off makes the viewer's next sync remove the installed copy.
        await BuyerShowPhotoBatchCloudSync.SetEnabledAsync(_http, owner, id, false, null, None);
        await BuyerShowPhotoBatchCloudSync.SyncAsync(_http, viewer, null, None);
        Assert.Empty(BuyerShowPhotoBatchStore.Load());
    }

    [Fact]
    public async Task ALocalBatchWithThePublishedIdKeepsItsDraftAndOnlyTakesTheCloudVersion()
    {
        var owner = await SignedInAsync("owner@example.com");
        var photos = BuyerShowPhotoBatchStore.ImportPhotos("pb-local", [Photo("c.png")]);
        var draft = new BuyerShowPhotoBatch("pb-local", "本机草稿", photos, false, false, 0, DateTimeOffset.Now, "keep");
        // The published result is thrown away, and the draft saved locally carries no cloud
        // version.
        await BuyerShowPhotoBatchCloudSync.PublishAsync(_http, owner, draft, false, null, None);
        BuyerShowPhotoBatchStore.Save([draft]);

        // The sync counts the matched pack, but the merge keeps the local name and sets only the
        // pack id and version 1, without marking the batch remote.
        Assert.Equal(1, await BuyerShowPhotoBatchCloudSync.SyncAsync(_http, owner, null, None));
        var merged = Assert.Single(BuyerShowPhotoBatchStore.Load());
        Assert.Equal(("本机草稿", "pb-local", 1, false), (merged.Name, merged.CloudPackId, merged.CloudVersion, merged.Remote));
    }
}
