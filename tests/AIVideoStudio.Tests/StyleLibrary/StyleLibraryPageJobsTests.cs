/*
 * Replays the style library page's jobs against a service started fresh in each test, calling the
 * same client methods and page helpers the page calls. Reflection reaches the page's private
 * CardFilter for the list filters. AddPhotoAsync repeats the upload dialog's three steps, and
 * PayAsync funds an account and posts to an order's payment URL. Later tests put
 * CloudGarmentClient and CloudStyleMatchClient on the same token to build product groups whose
 * colours feed batch previews and match runs. The remaining tests cover accessories, boards, pool
 * policy, and publishing with a cover by an admin account.
 */
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.StyleLibrary;

// The style library page's jobs (StyleLibraryPage), through the client calls and page helpers as the page makes them.
public class StyleLibraryPageJobsTests
{
    /// <summary>
    /// The token passed to every call that accepts a cancellation token.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;
    /// <summary>
    /// One folder per run, shared by the class's images, caches and journals. Clients get
    /// Guid-named cache subfolders inside it.
    /// </summary>
    private static readonly string Folder = Path.Combine(AppPaths.TempDir, "style-page-tests", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Returns the token as well, so garment and match clients can act as the same account as the
    /// style library client.
    /// </summary>
    private static async Task<(CloudStyleLibraryClient Client, string Token)> ClientAsync(CloudStandIn.StandIn standIn, string email)
    {
        var token = (await Account.AccountTests.RegisterAsync(standIn, email)).Token;
        return (new CloudStyleLibraryClient(new HttpClient(), standIn.BaseUrl, token, Path.Combine(Folder, "cache", Guid.NewGuid().ToString("N"))), token);
    }

    /// <summary>
    /// Each call writes new bytes, so two calls never share a hash. Re-uploading one path, as the
    /// held-photo test does, is what makes the service see the same bytes twice.
    /// </summary>
    private static string Image(string name)
    {
        Directory.CreateDirectory(Folder);
        var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".png");
        File.WriteAllBytes(path, [137, 80, 78, 71, .. Encoding.UTF8.GetBytes(name + Guid.NewGuid())]);
        return path;
    }

    /// <summary>A photo added to the style as the upload dialog (Create) adds one: initialise, send, finalise.</summary>
    private static async Task<StyleLibraryStyle> AddPhotoAsync(CloudStyleLibraryClient client, string styleId, string path)
    {
        // The size bound is 20 × 1024 × 1024 bytes, or 20 MiB.
        var file = NativeFile.InspectFile(path, 20L * 1024 * 1024);
        var init = await client.CreateUploadInitializationAsync(styleId, file.Hash, file.SizeBytes, file.Hash, None);
        await client.UploadPreparedSessionAsync(init.Session!, path, path, file.SizeBytes, file.Hash, None);
        // The style returned is the one the finalise left, including its new revision, which later
        // patches must carry.
        return (await client.FinalizeStyleUploadAsync(init.Session! with { Photo = init.Photo }, None))!.Style;
    }

    /// <summary>Pays a style library order at its payment page, from a balance the test gives owner@example.com.</summary>
    private static async Task PayAsync(CloudStandIn.StandIn standIn, string paymentUrl)
    {
        // Sets a balance of 1000 cents for one fixed account before posting to the payment URL, so
        // only clients registered under that account can pay through this helper. The match test
        // funds its own account directly instead.
        using var http = new HttpClient();
        (await http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 1000 })).EnsureSuccessStatusCode();
        (await http.PostAsync(paymentUrl, null)).EnsureSuccessStatusCode();
    }

    [Fact]
    public void TheListFiltersKeepUnanalysedStylesAndSortAccessoriesByCategory()
    {
        // CardFilter is private and nested. The test builds one and sets its query and filter
        // fields by name, so renaming those members breaks the test at run time rather than at
        // compile time.
        var type = typeof(StyleLibraryPage).GetNestedType("CardFilter", BindingFlags.NonPublic)!;
        bool Passes(string filter, StyleLibraryCard card)
        {
            var cardFilter = Activator.CreateInstance(type)!;
            // An empty query leaves the filter label alone to decide.
            type.GetField("query")!.SetValue(cardFilter, "");
            type.GetField("filter")!.SetValue(cardFilter, filter);
            return (bool)type.GetMethod("Matches", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(cardFilter, [card])!;
        }
        // A style card with no analysis, and an item card in the SHOES category.
        var style = new StyleLibraryCard { Style = new StyleLibraryStyle { StyleId = "s1", Name = "通勤" } };
        var shoes = new StyleLibraryCard { Item = new StyleLibraryItem { ItemId = "i1", Name = "小白鞋", Category = "SHOES" } };

        // The unanalysed style passes the first two status labels and fails the third. The SHOES
        // item passes the first two category labels and fails the third.
        Assert.Equal([true, true, false], new[] { "全部状态", "提取未完成", "已分析" }.Select(filter => Passes(filter, style)));
        Assert.Equal([true, true, false], new[] { "全部分类", "鞋履", "包袋" }.Select(filter => Passes(filter, shoes)));
    }

    [Fact]
    public async Task ReferencePhotosAreAddedToAStyleAndItsMainPhotoIsTheLargePicture()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        var style = await client.CreateAsync("通勤", "利落的城市通勤", None);
        var first = Image("first");

        // The edit dialog adds each picked photo as it is picked, then 保存风格 patches the name at
        // the revision those uploads left the style in.
        await AddPhotoAsync(client, style.StyleId, first);
        var second = Image("second");
        // Each upload moves the revision, so the patch uses the revision of the last upload; an
        // older one would be refused with Conflict.
        var uploaded = await AddPhotoAsync(client, style.StyleId, second);
        style = await client.PatchAsync(style.StyleId, new StyleLibraryPhotoChanges { Revision = uploaded.Revision, Name = "通勤 · 春" });

        Assert.Equal(("通勤 · 春", 2), (style.Name, style.Photos.Count));
        // No preview photo is chosen, so the large picture falls back to Photos[0]. That is the
        // file uploaded first.
        Assert.Null(style.CardPreviewPhotoId);
        Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(
            await client.OriginalPathAsync(style.StyleId, style.CardUploadedAt, null, style.CardPreviewPhotoId ?? style.Photos[0].PhotoId, None)));
    }

    [Fact]
    public async Task AJpgReferencePhotoIsUploadedWithItsDecodedOrigin()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        var style = await client.CreateAsync("通勤", "", None);
        Directory.CreateDirectory(Folder);
        var jpg = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".jpg");
        // A real 48 × 64 JPEG filled with one colour and encoded at quality 90, so that
        // SanitizePng has an actual image to decode.
        using (var bitmap = new SKBitmap(48, 64))
        {
            bitmap.Erase(SKColors.Coral);
            using var file = File.Create(jpg);
            bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
        }

        // As Create does for every accepted file: the decoded origin is written, then both are sent.
        var origin = jpg + ".origin.tmp.png";
        // The hash and size sent are the JPEG's own. UploadPreparedSessionAsync receives the JPEG
        // path first and the decoded origin second.
        StylePhotoOrigin.SanitizePng(jpg, origin);
        var info = NativeFile.InspectFile(jpg, 20L * 1024 * 1024);
        var init = await client.CreateUploadInitializationAsync(style.StyleId, info.Hash, info.SizeBytes, info.Hash, None);
        await client.UploadPreparedSessionAsync(init.Session!, jpg, origin, info.SizeBytes, info.Hash, None);
        var finalized = (await client.FinalizeStyleUploadAsync(init.Session! with { Photo = init.Photo }, None))!;

        // Both the finalised photo and the style's photo record the JPEG's hash, not the hash of
        // the origin PNG.
        Assert.Equal(info.Hash, finalized.Photo!.Sha256);
        Assert.Equal(info.Hash, Assert.Single(finalized.Style.Photos).Sha256);
    }

    [Fact]
    public async Task APhotoTheServiceAlreadyHoldsIsSavedWithTheStyle()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        var held = Image("held");
        // Uploading the same file into a throwaway style first means the service already holds
        // those bytes.
        await AddPhotoAsync(client, Guid.NewGuid().ToString(), held);
        var style = await client.CreateAsync("通勤", "", None);

        // The upload init answers with the photo and no session: the dialog keeps it in chosen, and
        // 保存风格 saves chosen with the name.
        var info = NativeFile.InspectFile(held, 20L * 1024 * 1024);
        var init = await client.CreateUploadInitializationAsync(style.StyleId, info.Hash, info.SizeBytes, info.Hash, None);
        // Because the hash is already known, the initialisation opens no session, so there is
        // nothing to send.
        Assert.Null(init.Session);
        // SaveStyleUploadsAsync adds the held photo by its path and sets the name in one call.
        style = await client.SaveStyleUploadsAsync(style.StyleId, [held], "通勤 · 春", [], None);

        Assert.Equal(("通勤 · 春", info.Hash), (style.Name, Assert.Single(style.Photos).Sha256));
    }

    [Fact]
    public async Task AnEditDuringAnExtractionGetsTheStyleBackAndTheDescriptionIsSaved()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        var style = await AddPhotoAsync(client, Guid.NewGuid().ToString(), Image("photo"));
        var key = Guid.NewGuid().ToString();
        // Paying for an extraction and starting it leaves a run in progress on the style.
        var paymentUrl = await client.PrepareAccessoryAssistPaymentAsync(style.StyleId, key, [style.Photos[0].PhotoId], None);
        await PayAsync(standIn, paymentUrl);
        await client.ExtractAccessoriesAsync(style.StyleId, [style.Photos[0].PhotoId], key, None);

        var update = new StyleLibraryUpdate(style.StyleId, "改名", null, null, null, null, null, null, false, false, false, [], null);
        // While that run is going, AnalysisRunConflictHandler executes the rename. The outcome is
        // ReturnedLatest, and the style it returns does not carry the new name.
        var busy = await AnalysisRunConflictHandler.ExecuteAsync(c => c.UpdateStyleLibraryAsync(style.StyleId, update), client, style, None);
        Assert.Equal(AnalysisRunConflictOutcome.ReturnedLatest, busy.Outcome);
        Assert.NotEqual("改名", busy.Result!.Name);

        // The three-argument PatchAsync still saves the description, which comes back as both
        // Summary and BaseSummary.
        var edited = await client.PatchAsync(style.StyleId, null, "法式碎花，低饱和", None);
        Assert.Equal(("法式碎花，低饱和", "法式碎花，低饱和"), (edited.Summary, edited.BaseSummary));
    }

    [Fact]
    public async Task AnAnalysisIsJournaledPaidThenSubmittedAndAForcedReExtractionIsTakenAtItsPrice()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        var style = await AddPhotoAsync(client, Guid.NewGuid().ToString(), Image("photo"));
        var journal = new StyleExtractionJournal(Path.Combine(Folder, "analyses"), "session-1", 20);
        // As ExtractAsync does: the request is written, its order paid, then OnSubmitClick submits it.
        async Task<bool> QuoteChangedAsync(int priceCent)
        {
            // Each run uses a fresh key, depth version 5 and the given price. The request is
            // written to the journal before its order is prepared and paid.
            var pending = new StyleExtractionSubmission(style.StyleId, [style.Photos[0].PhotoId], Guid.NewGuid().ToString(), 5, priceCent, null);
            await journal.WriteAsync(pending, None);
            var paymentUrl = await client.PrepareImageStyleAnalysisPaymentAsync(style.StyleId, pending.BatchId, pending.PhotoIds, 5, priceCent, null, None);
            await PayAsync(standIn, paymentUrl);
            await client.RefreshEntitlementAsync(None);
            // What is submitted is the entry read back from the journal, not the in-memory pending
            // object.
            return (await client.SubmitAnalysisAsync((await journal.ReadAsync(style.StyleId, None))!, journal, true, None)).QuoteChanged;
        }

        // The first analysis at 50 cents keeps its quote. The first GetAsync result is discarded,
        // and the second read must report SUCCEEDED.
        Assert.False(await QuoteChangedAsync(50));
        await client.GetAsync(style.StyleId, None);
        Assert.Equal("SUCCEEDED", (await client.GetAsync(style.StyleId, None)).Photos[0].AnalysisStatus);
        // A second run on the already analysed photo is also taken at 50 with no quote change, and
        // the journal ends empty.
        Assert.False(await QuoteChangedAsync(50));
        Assert.Null(await journal.ReadAsync(style.StyleId, None));
    }

    [Fact]
    public async Task AccessoriesUploadedForAStyleOrReusedAreLinkedToItUntilRemoved()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        var style = await client.CreateAsync("通勤", "", None);
        var other = await client.CreateAsync("周末", "", None);

        // UploadAccessoryAsync creates the accessory and links it to the style in one call,
        // returning the updated style.
        style = await client.UploadAccessoryAsync(style.StyleId, Image("bag"), "托特包", null, "BAG", None);
        Assert.Equal("托特包", Assert.Single(style.LinkedItems).Name);
        // The accessory card's dialog: reuse in another style, rename, remove.
        var own = await client.CreateAccessoryAsync(Image("shoes"), "小白鞋", null, "SHOES", None);
        Assert.Contains(await client.AccessoriesAsync(None), item => item.ItemId == own.ItemId);
        // Attaching uses AccessoryId, while the link is checked by ItemId, which matches the
        // created item.
        other = await client.AttachAccessoryAsync(other.StyleId, own.AccessoryId, None);
        Assert.Equal(own.ItemId, Assert.Single(other.LinkedItems).ItemId);
        Assert.Equal("帆布鞋", (await client.UpdateAccessoryAsync(own.AccessoryId, new { name = "帆布鞋" }, None)).Name);
        // Deleting the accessory also removes it from the linked items of the style it was
        // attached to.
        await client.DeleteAccessoryAsync(own.AccessoryId, None);
        Assert.Empty((await client.GetAsync(other.StyleId, None)).LinkedItems);
    }

    [Fact]
    public async Task ThePoolSettingsComeBackWithTheStyle()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        var style = await client.CreateAsync("通勤", "", None);

        // The policy maps a category to a value. Both entries must come back on the returned
        // style's ItemPolicy.
        var updated = await client.UpdateStylePolicyAsync(style.StyleId, new Dictionary<string, string> { ["SHOES"] = "FORBIDDEN", ["BAG"] = "REQUIRED" }, None);

        Assert.Equal(("FORBIDDEN", "REQUIRED"), (updated.ItemPolicy!["SHOES"], updated.ItemPolicy["BAG"]));
    }

    /// <summary>A product of the group with one source photo, as the garment library's asset import adds it.</summary>
    private static async Task<(string Garment, string Source)> ProductAsync(CloudGarmentClient garments, string name, string group, string? color = null)
    {
        // Creates a garment with a random second argument and category UPPER in the group, then
        // uploads one image. The upload is then recorded through AppendJournalAsync as a
        // PRODUCT_SOURCE asset, with each field serialised to a JsonElement, and the returned
        // record id is the source id.
        var garment = (await garments.CreateAsync(name, Guid.NewGuid().ToString("N"), "UPPER", group, None)).GetProperty("garment_id").GetString()!;
        var (ids, _, upload) = await garments.UploadImportedAssetAsync(garment, Image(name), "image/png");
        var fields = new Dictionary<string, string> { ["garment_id"] = garment, ["object_name"] = upload.objectName, ["asset_type"] = "PRODUCT_SOURCE" };
        var source = (await garments.AppendJournalAsync("asset_import", ids[0], fields.ToDictionary(pair => pair.Key, pair => JsonSerializer.SerializeToElement(pair.Value))))
            .GetProperty("record_id").GetString()!;
        // When a colour is given, the garment is saved with that colour bound to the new source
        // id. Without one, no colour is saved.
        if (color is not null) await garments.SaveAsync(garment, new { colors = new[] { new { name = color, sourceIds = new[] { source } } } }, false, None);
        return (garment, source);
    }

    [Fact]
    public async Task TheFirstBatchPreviewsTheGroupsColoursAndSkipsOnesAlreadyMade()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, token) = await ClientAsync(standIn, "owner@example.com");
        var garments = new CloudGarmentClient(new HttpClient(), standIn.BaseUrl, token, Path.Combine(Folder, "garments"), null);
        var group = (await garments.CreateGroupAsync("春款", None)).GetProperty("group_id").GetString()!;
        var (shirt, source) = await ProductAsync(garments, "衬衫", group);
        var style = await client.CreateAsync("通勤", "", None);

        // The preview lists the single product with reason GENERATE and its source id.
        var preview = await client.PreviewBatchWithPersonAsync(style.StyleId, group, "SKIP", "FEMALE", null, None);
        var row = Assert.Single(preview.GetProperty("items").EnumerateArray());
        Assert.Equal(("GENERATE", source), (row.GetProperty("reason").GetString(), row.GetProperty("source_ids")[0].GetString()));
        // Selecting that row, keyed by GroupStyleSelection.Id, costs 50.
        Assert.Equal(50, StylingBatchReview.SelectionCost(preview, new HashSet<string> { GroupStyleSelection.Id(row) }));

        // The client batch imports the colour and makes its look under the record it gets back.
        var record = await client.ImportStyleAsync(style.StyleId, shirt, [source], GroupStyleSelection.Color(row), "key-1", "FEMALE", None);
        await garments.CreateLookAsync(shirt, record.GetProperty("record_id").GetString()!, "look-1", [source], 1, 1, None);
        // The same preview in SKIP mode now finds the look, reports EXISTING, and has a generate
        // count of 0.
        var again = await client.PreviewBatchWithPersonAsync(style.StyleId, group, "SKIP", "FEMALE", null, None);
        Assert.Equal(("EXISTING", 0), (again.GetProperty("items")[0].GetProperty("reason").GetString(), again.GetProperty("generate_count").GetInt32()));
    }

    [Fact]
    public async Task AQuotedMatchRunReportsItsGroupWhoseFilteredColoursAreApplied()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, token) = await ClientAsync(standIn, "match@example.com");
        (await new HttpClient().PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "match@example.com", balanceCent = 1000 })).EnsureSuccessStatusCode();
        var match = new CloudStyleMatchClient(new HttpClient(), standIn.BaseUrl, token);
        var garments = new CloudGarmentClient(new HttpClient(), standIn.BaseUrl, token, Path.Combine(Folder, "garments"), null);
        var group = (await garments.CreateGroupAsync("夏款", None)).GetProperty("group_id").GetString()!;
        var (dress, _) = await ProductAsync(garments, "碎花连衣裙", group, "碎花");
        var style = await client.CreateAsync("法式碎花", "碎花连衣裙", None);
        // The threshold and the zeros are passed as they stand. The first call is a dry run, whose
        // products are priced before a real run starts.
        var request = new StyleMatchStartRequest(style.StyleId, 0.78, 0, 0, DryRun: true);

        // The quote dialog prices the dry run's products, then the run starts.
        var products = JsonSerializer.SerializeToElement((await match.StartMatchingAsync(request, None)).Products);
        // Quoting the dry run's products with only the dress selected gives 50.
        Assert.Equal(50, CloudStyleMatchClient.Quote(products, new HashSet<string> { dress }));
        var run = await match.StartMatchingAsync(request with { DryRun = false }, None);
        // The run's report names the group its products came from.
        var report = await match.GetAsync(style.StyleId, run.BatchId, None);

        Assert.Equal(group, report.GetProperty("group_id").GetString());
        var preview = await client.PreviewBatchWithPersonAsync(style.StyleId, group, "SKIP", "FEMALE", null, None);
        // With the report and the grade filter applied, the preview still yields exactly the dress
        // row, carrying the colour ProductAsync saved.
        var row = Assert.Single(StyleMatchPresentation.GenerationItems(preview, report, "color_intrinsic_grade", "HIGH"));
        Assert.Equal((dress, "碎花"), (row.GetProperty("garment_id").GetString(), GroupStyleSelection.Color(row)));
    }

    [Fact]
    public async Task ABoardIsComposedFromThePickedAccessoriesAndSaved()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var (client, _) = await ClientAsync(standIn, "owner@example.com");
        Directory.CreateDirectory(Folder);
        var picks = new[] { await client.CreateAccessoryAsync(Pictures.Png(Folder, "shoes.png", SKColors.White), "小白鞋", null, "SHOES", None),
            await client.CreateAccessoryAsync(Pictures.Png(Folder, "bag.png", SKColors.Tan), "托特包", null, "BAG", None) };

        var paths = new List<string>();
        // Each pick's photo is fetched through the client, so the board is composed from the
        // downloaded copies.
        foreach (var pick in picks) paths.Add(await client.AccessoryPhotoAsync(pick, false, None));
        var preview = StyleBoardComposer.Compose(paths, Path.Combine(Folder, Guid.NewGuid().ToString("N"), "board.jpg"));
        // Each board item carries the pick's id, name, category and hash.
        var board = await client.CreateBoardAsync(preview, "周末", picks.Select(pick => new StyleLibraryBoardItem(pick.ItemId, pick.Name, pick.Category, pick.Sha256)).ToArray(), None);

        var saved = Assert.Single(await client.BoardsAsync(None));
        Assert.Equal((board.BoardId, "周末", 2), (saved.BoardId, saved.Name, saved.Items.Count));
    }

    [Fact]
    public async Task AnAdminsCoverIsPublishedWithTheStyleAndShownOnItsPublicDetailUntilWithdrawn()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        // The account is registered, granted the admin role, and logged in again. The client uses
        // the token from that later login, not the registration token.
        await Account.AccountTests.RegisterAsync(standIn, "admin@example.com");
        (await new HttpClient().PostAsJsonAsync(standIn.BaseUrl + "api/test/grants", new { email = "admin@example.com", role = "admin" })).EnsureSuccessStatusCode();
        var token = (await new CloudAccountClient(new HttpClient()).LoginAsync(standIn.BaseUrl, "admin@example.com", "password1", None)).Token;
        var client = new CloudStyleLibraryClient(new HttpClient(), standIn.BaseUrl, token, Path.Combine(Folder, "cache", Guid.NewGuid().ToString("N")));
        var style = await AddPhotoAsync(client, (await client.CreateAsync("通勤", "利落的城市通勤", None)).StyleId, Image("photo"));

        // The cover dialog's session (CoverDialogSession): 上传封面, then 发布为公共风格, found again by its source style.
        var cover = Image("cover");
        style = await client.UploadCoverAsync(style.StyleId, cover, None);
        await client.PublishAsync(style.StyleId, None);
        // PublicManageAsync lists published entries, and the one for this style is found by its
        // SourceStyleId.
        var published = Assert.Single(await client.PublicManageAsync(None), p => p.SourceStyleId == style.StyleId);
        // The public style's detail loads that cover (PublicStyleCoverState.LoadCoverAsync).
        Assert.Equal(File.ReadAllBytes(cover), File.ReadAllBytes(await client.PublicCoverAsync(published, false, None)));

        // 取消发布 takes it off the square; 清除封面 leaves the style without a cover.
        await client.UnpublishAsync(style.StyleId, None);
        // After unpublishing, the public list is empty, and clearing the cover returns a style
        // whose Cover is null.
        Assert.Empty(await client.PublicListAsync(None));
        Assert.Null((await client.ClearCoverAsync(style.StyleId, None)).Cover);
    }
}
