/*
 * Exercises CloudStyleLibraryClient against a service started fresh in each test, with a newly
 * registered account and a distinct cache folder for every client. StyleWithPhotosAsync builds
 * styles through the three-step upload. The tests then cover hero and cover handling, trash and
 * restore, revision conflicts, boards and their publishing, paid extraction and analysis recorded
 * in StyleExtractionJournal, and the HTTP status codes carried by StyleLibraryRequestException.
 * Background work is observed by re-reading the style in polling loops capped at five reads.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.StyleLibrary;

public class CloudStyleLibraryClientTests
{
    /// <summary>
    /// One folder per run, shared by every test in the class. ClientAsync adds a new Guid subfolder
    /// for each client's cache, so no two clients share one.
    /// </summary>
    private static readonly string Folder = Path.Combine(AppPaths.TempDir, "style-library-tests", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Registers a new account on the given service and returns a client holding that account's
    /// token.
    /// </summary>
    private static async Task<CloudStyleLibraryClient> ClientAsync(CloudStandIn.StandIn standIn, string email) =>
        new(new HttpClient(), standIn.BaseUrl, (await Account.AccountTests.RegisterAsync(standIn, email)).Token,
            Path.Combine(Folder, "cache", Guid.NewGuid().ToString("N")));

    /// <summary>
    /// The name and the contents both include a fresh Guid, so each call yields a new path and
    /// different bytes, and therefore a different hash.
    /// </summary>
    private static string Image(string name)
    {
        var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + "-" + name + ".png");
        Directory.CreateDirectory(Folder);
        File.WriteAllBytes(path, [137, 80, 78, 71, .. Encoding.UTF8.GetBytes(name + Guid.NewGuid())]);
        return path;
    }

    /// <summary>A style made from photos the way the edit dialog uploads them: initialise, send, finalise.</summary>
    private static async Task<StyleLibraryStyle> StyleWithPhotosAsync(CloudStyleLibraryClient client, int count)
    {
        // All photos are uploaded under this one id and land in the same style, as the two-photo
        // count in the first test shows. The style returned by the last finalise is the one
        // returned.
        var id = Guid.NewGuid().ToString();
        StyleLibraryStyle? style = null;
        for (var i = 0; i < count; i++)
        {
            var path = Image("photo" + i);
            // The size bound passed is 20 × 1024 × 1024 bytes, or 20 MiB.
            var file = NativeFile.InspectFile(path, 20L * 1024 * 1024);
            var init = await client.CreateUploadInitializationAsync(id, file.Hash, file.SizeBytes, file.Hash, default);
            await client.UploadPreparedSessionAsync(init.Session!, path, path, file.SizeBytes, file.Hash, default);
            // The initialisation's photo is copied into its session with a with expression before
            // finalising. The null-forgiving operators rely on the service opening a session,
            // which it does not do for bytes it already holds.
            style = (await client.FinalizeStyleUploadAsync(init.Session! with { Photo = init.Photo }, default))!.Style;
        }
        // With a count of 0 the loop never runs and the null style is returned as it is.
        return style!;
    }

    [Fact]
    public async Task AStyleWithPhotosGetsItsHeroAndCoverAndGoesToTheTrashAndBack()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = await ClientAsync(standIn, "owner@example.com");
        var style = await StyleWithPhotosAsync(client, 2);
        // The patch carries the revision the last upload left, which the service checks, as
        // AChangeMadeAgainstAnOlderRevisionIsRefused shows.
        style = await client.PatchAsync(style.StyleId, new StyleLibraryPhotoChanges { Revision = style.Revision, Name = "通勤" });
        Assert.Equal(2, style.Photos.Count);

        // 设为全身 Hero / 取消全身 Hero, as SetHeroPhoto sends them.
        var hero = style.Photos[1];
        // Making the second photo the full hero adds full_body_hero to its effective roles.
        // Sending an empty photo id with the same kind clears the hero, and the roles fall back to
        // style_reference alone.
        style = await client.SetHeroAsync(style.StyleId, hero.PhotoId, "full", default);
        Assert.Equal(hero.PhotoId, style.HeroPhotoId);
        Assert.Equal(new[] { "style_reference", "full_body_hero" }, style.Photos[1].EffectiveReferenceRoles);
        style = await client.SetHeroAsync(style.StyleId, "", "full", default);
        Assert.Null(style.HeroPhotoId);
        Assert.Equal(new[] { "style_reference" }, style.Photos[1].EffectiveReferenceRoles);
        // After the hero changes, the downloaded original still hashes to the Sha256 the style
        // records for that photo.
        Assert.Equal(hero.Sha256, FileFingerprint.Sha256(await client.PhotoAsync(style.StyleId, hero, false, default)));

        var cover = Image("cover");
        style = await client.UploadCoverAsync(style.StyleId, cover, default);
        Assert.Equal(FileFingerprint.Sha256(cover), style.Cover!.Sha256);
        // The cover is checked twice: its recorded hash against the local file, and the downloaded
        // bytes against the uploaded bytes.
        Assert.Equal(File.ReadAllBytes(cover), File.ReadAllBytes(await client.CoverAsync(style.StyleId, style.Cover, default)));

        Assert.Equal("通勤", Assert.Single(await client.ListAsync(default)).Name);
        // Deleting moves the style out of the list and into the trash with a positive DeletedAt.
        // Restoring brings the same id back to the list and leaves the trash empty.
        await client.DeleteAsync(style.StyleId, default);
        Assert.Empty(await client.ListAsync(default));
        Assert.True(Assert.Single(await client.TrashAsync(default)).DeletedAt > 0);
        await client.RestoreAsync(style.StyleId, default);
        Assert.Equal(style.StyleId, Assert.Single(await client.ListAsync(default)).StyleId);
        Assert.Empty(await client.TrashAsync(default));
    }

    [Fact]
    public async Task AChangeMadeAgainstAnOlderRevisionIsRefused()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = await ClientAsync(standIn, "owner@example.com");
        var style = await StyleWithPhotosAsync(client, 1);
        // This first patch moves the style past the revision still held in style.Revision.
        await client.PatchAsync(style.StyleId, new StyleLibraryPhotoChanges { Revision = style.Revision, Name = "A" });

        // Reusing that older revision is refused with Conflict, and the stored name stays "A".
        var refused = await Assert.ThrowsAsync<StyleLibraryRequestException>(() =>
            client.PatchAsync(style.StyleId, new StyleLibraryPhotoChanges { Revision = style.Revision, Name = "B" }));
        Assert.Equal(HttpStatusCode.Conflict, refused.StatusCode);
        Assert.Equal("A", (await client.GetAsync(style.StyleId, default)).Name);
    }

    [Fact]
    public async Task ABoardIsCreatedRenamedPublishedAndRemoved()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var owner = await ClientAsync(standIn, "owner@example.com");
        var other = await ClientAsync(standIn, "other@example.com");
        var image = Image("board");
        // Two accounts share one service so that a board's visibility to another account can be
        // checked.
        var board = await owner.CreateBoardAsync(image, "搭配板 1", [new StyleLibraryBoardItem("i1", "小白鞋", "SHOES", "")], default);

        board = await owner.RenameBoardAsync(board.BoardId, "周末", default);
        Assert.Equal("周末", board.Name);
        // The other account sees no public board until SetBoardPublicAsync. It then sees the
        // renamed board and can download its image, but its attempt to delete the board is
        // refused.
        Assert.Empty(await other.PublicBoardsAsync(default));
        Assert.True((await owner.SetBoardPublicAsync(board.BoardId, true, default)).Public);
        var shared = Assert.Single(await other.PublicBoardsAsync(default));
        Assert.Equal("周末", shared.Name);
        Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(await other.BoardPhotoAsync(shared, false, default)));
        await Assert.ThrowsAsync<StyleLibraryRequestException>(() => other.DeleteBoardAsync(board.BoardId, default));

        // The owner's delete removes the board both from the owner's list and from the public
        // list.
        await owner.DeleteBoardAsync(board.BoardId, default);
        Assert.Empty(await owner.BoardsAsync(default));
        Assert.Empty(await other.PublicBoardsAsync(default));
    }

    [Fact]
    public async Task AnExtractionIsJournaledPaidSubmittedOnceAndCompleted()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = await ClientAsync(standIn, "owner@example.com");
        var style = await StyleWithPhotosAsync(client, 2);
        // A submission written to the journal is read back by its style id before anything has
        // been sent to the service.
        var journal = new StyleExtractionJournal(Path.Combine(Folder, "requests"), "session-7", 20);
        var photoIds = style.Photos.Select(p => p.PhotoId).ToArray();
        var pending = new StyleExtractionSubmission(style.StyleId, photoIds, Guid.NewGuid().ToString(), 3, null, null);
        await journal.WriteAsync(pending, default);
        Assert.Equal(pending.Key, (await journal.ReadAsync(style.StyleId, default))!.Key);

        // Extracting before the order is paid fails with PaymentRequired.
        var unpaid = await Assert.ThrowsAsync<StyleLibraryRequestException>(() =>
            client.ExtractAccessoriesAsync(style.StyleId, pending.PhotoIds, pending.Key, default));
        Assert.Equal(HttpStatusCode.PaymentRequired, unpaid.StatusCode);

        // Payment is prepared with pending.BatchId, while the paid list is checked for
        // pending.Key, so the submission's batch id is expected to equal its key.
        var paymentUrl = await client.PrepareAccessoryAssistPaymentAsync(style.StyleId, pending.BatchId, pending.PhotoIds, default);
        using (var http = new HttpClient())
        {
            // Paying takes the order's amount from the balance: refused at 0, taken once there is enough.
            var refused = await http.PostAsync(paymentUrl, null);
            // The first post runs against a zero balance and is refused with a message. After the
            // balance is set to 50 cents, the same URL succeeds.
            Assert.Equal((HttpStatusCode.PaymentRequired, "余额不足，请先充值。"),
                (refused.StatusCode, JsonDocument.Parse(await refused.Content.ReadAsStringAsync()).RootElement.GetProperty("message").GetString()));
            (await http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 50 })).EnsureSuccessStatusCode();
            (await http.PostAsync(paymentUrl, null)).EnsureSuccessStatusCode();
        }
        Assert.Contains(pending.Key, (await client.RefreshEntitlementAsync(default)).PaidBatchIds);

        // The accepted submission reports every chosen photo as QUEUED.
        var submitted = await client.ExtractAccessoriesAsync(style.StyleId, pending.PhotoIds, pending.Key, default);
        Assert.All(submitted.Photos, photo => Assert.Equal("QUEUED", photo.Status));
        // The answer may have been lost: the same request is confirmed again, not charged again.
        await client.ExtractAccessoriesAsync(style.StyleId, pending.PhotoIds, pending.Key, default);
        // The journal entry is cleared only after the service has taken the request, and reading
        // afterwards finds nothing for the style.
        await journal.ClearAsync(style.StyleId, pending.Key, default);
        Assert.Null(await journal.ReadAsync(style.StyleId, default));

        StyleLibraryStyle latest;
        var polls = 0;
        // Up to five reads, stopping early once every photo reports SUCCEEDED.
        do latest = await client.GetAsync(style.StyleId, default);
        while (latest.Photos.Any(photo => photo.Status != "SUCCEEDED") && ++polls < 5);
        // Each photo ends with exactly one item that points back at it. The account's accessories
        // match the photo ids one to one, and all of them stay unsaved because nothing calls
        // SaveAccessoriesAsync.
        Assert.All(latest.Photos, photo => Assert.Equal(photo.PhotoId, Assert.Single(photo.Items).PhotoId));
        var extracted = await client.AccessoriesAsync(default);
        Assert.Equal(photoIds.Order(), extracted.Select(item => item.PhotoId).Order());
        Assert.All(extracted, item => Assert.False(item.Saved));
    }

    [Fact]
    public async Task AnAnalysisStaysInTheJournalUntilTheServiceHasTakenIt()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = await ClientAsync(standIn, "owner@example.com");
        var style = await StyleWithPhotosAsync(client, 1);
        var journal = new StyleExtractionJournal(Path.Combine(Folder, "analyses"), "session-7", 20);
        var photoIds = style.Photos.Select(p => p.PhotoId).ToArray();

        // Depth version 5 with an expected price of 0 does not match the service's quote.
        // SubmitAnalysisAsync reports QuoteChanged, and the journal holds nothing for the style
        // afterwards.
        var stale = new StyleExtractionSubmission(style.StyleId, photoIds, Guid.NewGuid().ToString(), 5, 0, null);
        var changed = await client.SubmitAnalysisAsync(stale, journal, false, default);
        Assert.True(changed.QuoteChanged);
        Assert.Null(await journal.ReadAsync(style.StyleId, default));

        // A fresh key with an expected price of 50, but no payment has been made yet. Submitting
        // throws, and the entry is still in the journal.
        var pending = stale with { Key = Guid.NewGuid().ToString(), ExpectedPriceCent = 50 };
        await Assert.ThrowsAsync<StyleLibraryRequestException>(() => client.SubmitAnalysisAsync(pending, journal, false, default));
        Assert.Equal(pending.Key, (await journal.ReadAsync(style.StyleId, default))!.Key);

        var paymentUrl = await client.PrepareImageStyleAnalysisPaymentAsync(style.StyleId, pending.BatchId, pending.PhotoIds,
            pending.DepthVersion, 50, null, default);
        using (var http = new HttpClient())
        {
            (await http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 50 })).EnsureSuccessStatusCode();
            (await http.PostAsync(paymentUrl, null)).EnsureSuccessStatusCode();
        }
        // After payment, the entry read back from the journal is submitted. It is taken without a
        // quote change, and the journal entry is removed.
        var taken = await client.SubmitAnalysisAsync((await journal.ReadAsync(style.StyleId, default))!, journal, true, default);
        Assert.False(taken.QuoteChanged);
        Assert.Null(await journal.ReadAsync(style.StyleId, default));
        StyleLibraryStyle latest;
        var polls = 0;
        do latest = await client.GetAsync(style.StyleId, default);
        while (latest.Analysis.ValueKind != JsonValueKind.Object && ++polls < 5);
        Assert.Equal("SUCCEEDED", latest.Photos[0].AnalysisStatus);
    }

    [Fact]
    public async Task ARefusedRequestSurfacesAsAStyleLibraryRequestException()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = await ClientAsync(standIn, "owner@example.com");

        // An unknown batch gives NotFound, and this freshly registered account gets Forbidden from
        // PublicManageAsync.
        var missing = await Assert.ThrowsAsync<StyleLibraryRequestException>(() => client.BatchAsync("no-such-batch", default));
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        var forbidden = await Assert.ThrowsAsync<StyleLibraryRequestException>(() => client.PublicManageAsync(default));
        Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
    }
}
