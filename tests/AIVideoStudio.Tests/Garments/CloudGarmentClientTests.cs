using System.IO.Compression;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;

namespace AIVideoStudio.Tests.Garments;

public sealed class CloudGarmentClientTests : IAsyncLifetime
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "aivideo-garment-tests", Guid.NewGuid().ToString("N"));
    private readonly HttpClient _http = new();
    private CloudStandIn.StandIn _standIn = null!;
    private CloudGarmentClient _client = null!;
    private static readonly CancellationToken None = CancellationToken.None;

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(_folder);
        _standIn = await CloudStandIn.StandIn.StartAsync();
        // The client's list cache lives under the test folder.
        _client = Client(await Account.AccountTests.RegisterWithBalanceAsync(_standIn, "owner@example.com", 1000));
    }

    public async Task DisposeAsync()
    {
        await _standIn.DisposeAsync();
        _http.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Every client built here shares the same cache folder. That lets the cache test check that a
    /// cached list belongs to the account that listed it.
    /// </summary>
    private CloudGarmentClient Client(string token) =>
        new(_http, _standIn.BaseUrl, token, Path.Combine(_folder, "cache"), null);

    private string Photo(string name)
    {
        var path = Path.Combine(_folder, name);
        using var bitmap = new SKBitmap(40, 60);
        bitmap.Erase(SKColors.White);
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    private static string Text(JsonElement value, string name) => value.GetProperty(name).ToString();

    /// <summary>
    /// A new GUID session is used each time, because reusing a session returns the existing
    /// garment, as the first test asserts.
    /// </summary>
    private async Task<string> NewProductAsync(string name, string scope = "UPPER")
    {
        var product = await _client.CreateAsync(name, Guid.NewGuid().ToString(), scope, None);
        return Text(product, "garment_id");
    }

    /// <summary>A product with a source photo and one finished board (the owner's balance pays for it); returns the board's look.</summary>
    private async Task<(string Garment, string Look)> BoardedProductAsync(string name)
    {
        (await _http.PostAsJsonAsync(_standIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 10000 })).EnsureSuccessStatusCode();
        // Before this, the owner's balance is raised to 10000 cents so the board can be paid for.
        var garment = await NewProductAsync(name);
        var source = Text(await _client.UploadAssetAsync(garment, Photo("s.png"), "s", "PRODUCT_SOURCE", null, None), "record_id");
        // The board is submitted under key key-1, and the look id is then read from the operation
        // found by that key.
        await _client.BoardsAsync(garment, [new("style-1", "key-1", null, "BOARD", 0, 1, 1, [source], null, "FEMALE", null)], _ => Task.CompletedTask, None);
        return (garment, Text((await _client.FindOperationAsync(garment, "key-1", None))!.Value, "look_id"));
    }

    /// <summary>
    /// Reads the asset_type from a record's payload.
    /// </summary>
    private static string Type(JsonElement record) => Text(record.GetProperty("payload"), "asset_type");

    /// <summary>
    /// include_deleted=true keeps trashed records in the list with their deleted flag. Purged
    /// records are absent from it.
    /// </summary>
    private Task<List<JsonElement>> RecordsAsync(string garment) => _client.ListAsync($"garments/{garment}/records?include_deleted=true", None);

    [Fact]
    public async Task AGarmentIsCreatedWithItsPhotosRenamedArchivedAndRestoredInGalleryOrder()
    {
        var group = Text(await _client.CreateGroupAsync("春季", None), "group_id");
        var session = Guid.NewGuid().ToString();
        var shirt = Text(await _client.CreateAsync("衬衫", session, "UPPER", group, None), "garment_id");
        // Creating again with the same session returns the same garment id.
        Assert.Equal(shirt, Text(await _client.CreateAsync("衬衫", session, "UPPER", group, None), "garment_id"));
        var photo = Photo("front.png");
        var source = await _client.UploadAssetAsync(shirt, photo, "source:front", "PRODUCT_SOURCE", null, None);
        var trousers = Text(await _client.CreateAsync("长裤", Guid.NewGuid().ToString(), "LOWER", group, None), "garment_id");

        // The product edit (Edit) saves the name with the group and target scope.
        var other = Text(await _client.CreateGroupAsync("夏季", None), "group_id");
        // Moves the product to SET and the other group, then moves it back to UPPER and the first
        // group.
        var edited = await _client.UpdateProductAsync(shirt, "亚麻衬衫", "SET", other, None);
        Assert.Equal(("亚麻衬衫", "SET", other), (Text(edited, "name"), Text(edited, "target_scope"), Text(edited, "group_id")));
        await _client.UpdateProductAsync(shirt, "亚麻衬衫", "UPPER", group, None);
        await _client.SetArchivedAsync(shirt, true);
        // Position is 1-based here (1 of 1, 1 of 2), so 0 in the live view means the archived
        // shirt is not among the live products.
        var archived = GarmentProductNavigation.Select(await _client.ListPagesAsync("garments", 30), shirt, group, true, false);
        Assert.Equal((1, 1), (archived.Position, archived.Count));
        Assert.Equal(0, GarmentProductNavigation.Select(await _client.ListPagesAsync("garments", 30), shirt, group, false, false).Position);

        var restored = await _client.SetArchivedAsync(shirt, false, None);
        Assert.False(restored.GetProperty("archived").GetBoolean());
        // A page size of 1 makes ListPagesAsync span two pages, and the products still come back
        // as shirt then trousers.
        var products = await _client.ListPagesAsync("garments", 1);
        Assert.Equal([shirt, trousers], products.Select(p => Text(p, "garment_id")));
        var live = GarmentProductNavigation.Select(products, shirt, group, false, false);
        Assert.Equal((1, 2, trousers), (live.Position, live.Count, Text(live.Next!.Value, "garment_id")));

        var records = await _client.ListAsync($"garments/{shirt}/records", None);
        var stored = Assert.Single(records);
        Assert.Equal(Text(source, "record_id"), Text(stored, "record_id"));
        // The stored SHA-256 is hex and is compared case-insensitively with the local hash, and
        // the download returns the same bytes.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(photo))), Text(stored.GetProperty("payload"), "sha256"), ignoreCase: true);
        Assert.Equal(File.ReadAllBytes(photo), await _client.DownloadAsync(shirt, Text(stored, "record_id")));
    }

    [Fact]
    public async Task RecognisedAttributesAreSavedAndReadBack()
    {
        var garment = await NewProductAsync("针织开衫");
        var front = Text(await _client.UploadAssetAsync(garment, Photo("a.png"), "a", "PRODUCT_SOURCE", null, None), "record_id");
        var back = Text(await _client.UploadAssetAsync(garment, Photo("b.png"), "b", "PRODUCT_SOURCE", null, None), "record_id");
        // The attribute dialog's picture reviews, edited as its boxes edit them, are saved with the attributes.
        var reviews = (await _client.ListAsync($"garments/{garment}/records", None)).Select(r => new GarmentSourceReview(r, false) { ColorText = "米白" }).ToArray();
        reviews[0].View = "FRONT";
        reviews[1].View = "BACK";
        await _client.SaveSourceReviewsAsync(garment, reviews, None);

        // The report's single colour takes its name from the saved review's colour text.
        var report = await _client.RecognizeAsync(garment, 26, [front, back], None);
        var color = Assert.Single(report.GetProperty("colors").EnumerateArray());
        Assert.Equal("米白", Text(color, "name"));
        // The back source is shown as PRODUCT_BACK even though it was uploaded as PRODUCT_SOURCE.
        Assert.Equal("PRODUCT_BACK", GarmentMaterialPresentation.DisplayType("PRODUCT_SOURCE", back, "", "", report));

        await _client.SaveAsync(garment, new { category = Text(report, "category"), colors = new[] { color }, fit = "宽松" }, false, None);
        var saved = await _client.GetAttributesAsync(garment, None);
        var attributes = saved.GetProperty("attributes");
        Assert.Equal(("上装", "宽松"), (Text(attributes, "category"), Text(attributes, "fit")));
        Assert.Equal([front, back], attributes.GetProperty("colors")[0].GetProperty("source_ids").EnumerateArray().Select(x => x.GetString()));
        Assert.Equal(Text(report, "summary"), Text(saved.GetProperty("report"), "summary"));
        // Of the two sources, ColorCovers picks the FRONT one as the colour's cover.
        Assert.Equal([front], GarmentMaterialPresentation.ColorCovers(attributes, [front, back], id => id == front ? "FRONT" : "BACK"));
    }

    [Fact]
    public async Task AnUploadPastTheLimitIsRefusedBeforeItIsSent()
    {
        var garment = await NewProductAsync("大衣");
        var large = Path.Combine(_folder, "large.jpg");
        // SetLength makes a file one byte over MaxImageBytes without writing any content.
        using (var file = File.Create(large)) file.SetLength(GarmentUploadLimits.MaxImageBytes + 1);

        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            _client.UploadAssetAsync(garment, large, "large", "MODEL_PHOTO", null, None));
        // A GIF is refused as well. The records list stays empty, so neither file was uploaded.
        Assert.Contains("20 MB", refused.Message);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _client.UploadAssetAsync(garment, Photo("clip.gif"), "gif", "MODEL_PHOTO", null, None));
        Assert.Empty(await _client.ListAsync($"garments/{garment}/records", None));
    }

    [Fact]
    public async Task AStylingAnalysisIsSubmittedAndPolledToItsStyles()
    {
        var garment = await NewProductAsync("连衣裙", "SET");
        var started = await _client.StartStylingAnalysisAsync(garment, false);
        Assert.Equal("PENDING", started.State);

        var job = started;
        // Polls at most five times while the job is PENDING or RUNNING.
        for (var polls = 0; job.State is "PENDING" or "RUNNING" && polls < 5; polls++) job = await _client.PresentationAsync(started.Id!);
        Assert.Equal("SUCCEEDED", job.State);
        // The latest batch holds three styles, each carrying the product's SET scope and the job
        // id as its batch_id.
        var styles = CloudGarmentClient.LatestStyleBatch(await _client.ListAsync($"garments/{garment}/records", None));
        Assert.Equal(3, styles.Length);
        Assert.All(styles, style => Assert.Equal(("SET", started.Id), (Text(style.GetProperty("payload"), "target_scope"), Text(style.GetProperty("payload"), "batch_id"))));

        // Starting again with false returns the same job. Passing true starts a new one.
        Assert.Equal(started.Id, (await _client.StartStylingAnalysisAsync(garment, false)).Id);
        Assert.NotEqual(started.Id, (await _client.StartStylingAnalysisAsync(garment, true)).Id);
    }

    [Fact]
    public async Task ABoardIsQueriedByItsKeyAndFoundAmongTheRecords()
    {
        var garment = await NewProductAsync("卫衣");
        var source = Text(await _client.UploadAssetAsync(garment, Photo("s.png"), "s", "PRODUCT_SOURCE", null, None), "record_id");
        var request = new CloudGarmentClient.BoardRequest("style-1", "key-1", null, "BOARD", 0, 1, 1, [source], null, "FEMALE", null);

        // Before submission, no operation exists for key-1.
        Assert.Null(await _client.FindOperationAsync(garment, "key-1", None));
        // Submitting returns PENDING, and finding the operation later by its key shows SUCCEEDED
        // with the same operation id.
        var submitted = Assert.Single(await _client.BoardsAsync(garment, [request], _ => Task.CompletedTask, None));
        Assert.Equal("PENDING", Text(submitted.Response!.Value, "state"));
        var operation = Text(submitted.Response.Value, "operation_id");

        var found = await _client.FindOperationAsync(garment, "key-1", None);
        Assert.Equal(("SUCCEEDED", operation), (Text(found!.Value, "state"), Text(found.Value, "operation_id")));
        var records = await _client.ListAsync($"garments/{garment}/records", None);
        Assert.Equal(Text(found.Value, "look_id"), CloudGarmentClient.FindArchivedBoardLook(garment, operation, records));
        Assert.True(CloudGarmentClient.HasArchivedBoard(garment, found.Value, records));
        Assert.Contains("style-1", CloudGarmentClient.GeneratedStyleIds(records));
        // Resubmitting with the operation id set returns the finished SUCCEEDED state.
        Assert.Equal("SUCCEEDED", Text(Assert.Single(await _client.BoardsAsync(garment, [request with { Operation = operation }], _ => Task.CompletedTask, None)).Response!.Value, "state"));
    }

    [Fact]
    public async Task ACachedListBelongsToTheAccountThatListedIt()
    {
        await NewProductAsync("外套");
        // There is no cache before the first listing. Afterwards the cache matches the listing and
        // is fresh within a minute.
        Assert.Null(await _client.ReadCachedListAsync("garments", None));
        var listed = await _client.ListPagesAsync("garments", 30);

        var cached = await _client.ReadCachedListAsync("garments", None);
        Assert.Equal(listed.Select(p => Text(p, "garment_id")), cached!.Items.Select(p => Text(p, "garment_id")));
        Assert.True(cached.IsFresh(TimeSpan.FromMinutes(1)));
        // A second account's client shares the same cache folder, yet it reads no cache and lists
        // no products.
        var other = Client((await Account.AccountTests.RegisterAsync(_standIn, "other@example.com")).Token);
        Assert.Null(await other.ReadCachedListAsync("garments", None));
        Assert.Empty(await other.ListPagesAsync("garments", 30));
    }

    [Fact]
    public async Task TheGalleryFindsItsBoardsModelPhotosAndVideosByProductAndTypeAndEachBoardsLook()
    {
        var (garment, look) = await BoardedProductAsync("风衣");
        await _client.UploadAssetAsync(garment, Photo("m.png"), "m", "MODEL_PHOTO", null, None);
        var clip = Path.Combine(_folder, "clip.mp4");
        File.WriteAllBytes(clip, [0, 0, 0, 24]);
        await _client.UploadAssetAsync(garment, clip, "v", "VIDEO", null, None);

        var records = await RecordsAsync(garment);
        Assert.All(records, record => Assert.Equal(garment, Text(record, "garment_id")));
        // Apart from the sources, the asset types come back in upload order: board, model photo,
        // video.
        Assert.Equal(["LOOK_BOARD", "MODEL_PHOTO", "VIDEO"], records.Where(r => Text(r, "kind") == "ASSET").Select(Type).Where(t => t != "PRODUCT_SOURCE"));
        var board = records.Single(r => Type(r) == "LOOK_BOARD");
        // The board's parent record is the look, whose payload names style-1.
        Assert.Equal("style-1", Text(records.Single(r => Text(r, "record_id") == Text(board, "parent_id")).GetProperty("payload"), "style_id"));
        Assert.Equal(look, Text(board, "parent_id"));
        // The director feedback's latest event names the board's object file.
        var review = (await _client.GetDirectorFeedbackAsync(garment, look, None)).GetProperty("latest_event");
        Assert.Equal(Text(board.GetProperty("payload"), "object_name"), Text(review.GetProperty("file"), "name"));
    }

    [Fact]
    public async Task ABoardAndAModelPhotoGoToTheTrashComeBackAndArePurged()
    {
        var (garment, _) = await BoardedProductAsync("夹克");
        var photo = Text(await _client.UploadAssetAsync(garment, Photo("m.png"), "m", "MODEL_PHOTO", null, None), "record_id");
        var board = Text((await RecordsAsync(garment)).Single(r => Type(r) == "LOOK_BOARD"), "record_id");
        // Returns the deleted flag as "True" or "False", or "gone" once the record no longer
        // lists.
        async Task<string> DeletedAsync(string id) => (await RecordsAsync(garment)).Where(r => Text(r, "record_id") == id).Select(r => Text(r, "deleted")).SingleOrDefault() ?? "gone";
        Task Workbench(string action) => _client.PostAsync("/api/garment/director-workbench/" + action, JsonContent.Create(new { bundleRecordId = board }));

        await Workbench("delete");
        await _client.DeleteSourceAsync(garment, photo, None);
        Assert.Equal(("True", "True"), (await DeletedAsync(board), await DeletedAsync(photo)));
        await Workbench("restore");
        await _client.RestoreBoardAsync(garment, photo, None);
        Assert.Equal(("False", "False"), (await DeletedAsync(board), await DeletedAsync(photo)));
        // Purging is refused with HttpRequestException while the photo is not deleted.
        await Assert.ThrowsAsync<HttpRequestException>(() => _client.PurgeBoardAsync(garment, photo, None));
        await Workbench("delete");
        await _client.DeleteSourceAsync(garment, photo, None);
        await Workbench("permanent-delete");
        await _client.PurgeBoardAsync(garment, photo, None);
        Assert.Equal(("gone", "gone"), (await DeletedAsync(board), await DeletedAsync(photo)));
    }

    [Fact]
    public async Task TheChosenModelPhotoIsTheProductsDownloadAndEveryPhotoGoesIntoTheZip()
    {
        var garment = await NewProductAsync("针织衫");
        await _client.UploadAssetAsync(garment, Photo("a.png"), "a", "MODEL_PHOTO", null, None);
        var chosen = await _client.UploadAssetAsync(garment, Photo("b.png"), "b", "MODEL_PHOTO", null, None);
        // The second of three uploads is chosen, and after the third upload only the chosen photo
        // carries model_cover.
        await _client.SetModelCoverAsync(garment, Text(chosen, "record_id"), None);
        await _client.UploadAssetAsync(garment, Photo("c.png"), "c", "MODEL_PHOTO", null, None);

        var records = await RecordsAsync(garment);
        Assert.Equal([Text(chosen, "record_id")], records.Where(r => r.GetProperty("payload").TryGetProperty("model_cover", out var cover) && cover.GetBoolean()).Select(r => Text(r, "record_id")));
        var product = (await _client.ListPagesAsync("garments", 30)).Single();
        Assert.Equal(Text(chosen.GetProperty("payload"), "object_name"), Text(product, "model_asset_name"));
        // The product's model_asset_name is the chosen photo's object_name, and fetching it
        // through AccessUri returns the same bytes as a direct download.
        Assert.Equal(await _client.DownloadAsync(garment, Text(chosen, "record_id")), await _http.GetByteArrayAsync(_client.AccessUri(Text(product, "model_asset_name"))));

        var zip = Path.Combine(_folder, "photos.zip");
        // Each selected model photo is fetched through GarmentAssetCache, keyed by a local path
        // and its sha256. The zip entries are numbered 001 to 003.
        var count = await GarmentModelPhotoExport.WriteAsync(zip, GarmentModelPhotoExport.Select(records), (asset, ct) =>
            GarmentAssetCache.GetAsync(Path.Combine(_folder, Text(asset, "record_id") + ".png"), Text(asset.GetProperty("payload"), "sha256"),
                token => _client.DownloadAsync(garment, Text(asset, "record_id"), token), ct), None);
        using var archive = ZipFile.OpenRead(zip);
        Assert.Equal(3, count);
        Assert.Equal(["001.png", "002.png", "003.png"], archive.Entries.Select(e => e.Name));
    }

    [Fact]
    public async Task DeletingAGroupGathersOnlyTheProductsWithoutAnAddress()
    {
        var group = Text(await _client.CreateGroupAsync("夏季", None), "group_id");
        var dressed = Text(await _client.CreateAsync("连衣裙", Guid.NewGuid().ToString(), "SET", group, None), "garment_id");
        await _client.UploadAssetAsync(dressed, Photo("m.png"), "m", "MODEL_PHOTO", null, None);
        var bare = Text(await _client.CreateAsync("半身裙", Guid.NewGuid().ToString(), "LOWER", group, None), "garment_id");
        // The flow gets no-op callbacks and a confirmation that always returns true.
        var flow = new GarmentDeleteGroupFlow(_client, () => { }, _ => { }, () => { }, (_, _) => { }, (_, _, _) => Task.FromResult(true),
            _ => Task.CompletedTask, () => Task.CompletedTask, None);

        // The product with a model photo stays in the group. The bare one is moved into a group
        // named after the original with " · 待补网址" appended.
        Assert.True(await flow.GuideAsync(group));
        var products = await _client.ListPagesAsync("garments", 30);
        Assert.Equal(group, Text(products.Single(p => Text(p, "garment_id") == dressed), "group_id"));
        var gathered = Text(products.Single(p => Text(p, "garment_id") == bare), "group_id");
        Assert.Equal("夏季 · 待补网址", Text((await _client.ListAsync("garment-groups", None)).Single(g => Text(g, "group_id") == gathered), "name"));
    }

    [Fact]
    public async Task AnExtractedPackageIsReadyToHandOffOnceItsCellsAreSaved()
    {
        var (garment, look) = await BoardedProductAsync("卫衣");
        var board = Text((await RecordsAsync(garment)).Single(r => Type(r) == "LOOK_BOARD"), "record_id");
        // Preparing returns items with ids and categories. Extracting all of them gives
        // ATLAS_READY and an atlas that decodes as an image.
        var prepared = await _client.PrepareMaterialsAsync(garment, board, None);
        var items = prepared.GetProperty("items").EnumerateArray().Select(i => (Id: Text(i, "item_id"), Category: Text(i, "category"))).ToArray();

        var package = await _client.ExtractMaterialsAsync(garment, Text(prepared, "package_id"), [.. items.Select(i => i.Id)], "x", None);
        Assert.Equal("ATLAS_READY", Text(package, "state"));
        var atlas = Text(package, "atlas_asset_id");
        Assert.NotNull(SKBitmap.Decode(await _client.DownloadAsync(garment, atlas, None)));
        foreach (var (id, category) in items)
        {
            // Each cell is uploaded as MODEL_PHOTO for the MODEL category and as OUTFIT_ITEM
            // otherwise, linked to the look with the board and atlas as parents, and then patched
            // into its item.
            var cell = await _client.UploadLinkedAssetAsync(garment, Photo(id + ".png"), "atlas:" + atlas + ":" + id,
                category == "MODEL" ? "MODEL_PHOTO" : "OUTFIT_ITEM", look, [board, atlas], None);
            package = await _client.SendAsync(HttpMethod.Patch, $"garments/{garment}/material-packages/{Text(package, "package_id")}/items/{id}",
                JsonContent.Create(new { asset_id = Text(cell, "record_id") }), None);
        }
        // Once every item has its asset_id, the package state becomes SUCCEEDED.
        Assert.Equal("SUCCEEDED", Text(package, "state"));
        Assert.All(package.GetProperty("items").EnumerateArray(), i => Assert.NotEqual("", Text(i, "asset_id")));
    }
}
