using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.Core.Services;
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
        _client = Client(await Account.AccountTests.RegisterWithBalanceAsync(_standIn, "owner@example.com", 1000));
    }

    public async Task DisposeAsync()
    {
        await _standIn.DisposeAsync();
        _http.Dispose();
        Directory.Delete(_folder, true);
    }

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

    private async Task<string> NewProductAsync(string name, string scope = "UPPER")
    {
        var product = await _client.CreateAsync(name, Guid.NewGuid().ToString(), scope, None);
        return Text(product, "garment_id");
    }

    [Fact]
    public async Task AGarmentIsCreatedWithItsPhotosRenamedArchivedAndRestoredInGalleryOrder()
    {
        var group = Text(await _client.CreateGroupAsync("春季", None), "group_id");
        var session = Guid.NewGuid().ToString();
        var shirt = Text(await _client.CreateAsync("衬衫", session, "UPPER", group, None), "garment_id");
        Assert.Equal(shirt, Text(await _client.CreateAsync("衬衫", session, "UPPER", group, None), "garment_id"));
        var photo = Photo("front.png");
        var source = await _client.UploadAssetAsync(shirt, photo, "source:front", "PRODUCT_SOURCE", null, None);
        var trousers = Text(await _client.CreateAsync("长裤", Guid.NewGuid().ToString(), "LOWER", group, None), "garment_id");

        Assert.Equal("亚麻衬衫", Text(await _client.RenameAsync(shirt, "亚麻衬衫"), "name"));
        await _client.SetArchivedAsync(shirt, true);
        var archived = GarmentProductNavigation.Select(await _client.ListPagesAsync("garments", 30), shirt, group, true, false);
        Assert.Equal((1, 1), (archived.Position, archived.Count));
        Assert.Equal(0, GarmentProductNavigation.Select(await _client.ListPagesAsync("garments", 30), shirt, group, false, false).Position);

        var restored = await _client.SetArchivedAsync(shirt, false, None);
        Assert.False(restored.GetProperty("archived").GetBoolean());
        var products = await _client.ListPagesAsync("garments", 1);
        Assert.Equal([shirt, trousers], products.Select(p => Text(p, "garment_id")));
        var live = GarmentProductNavigation.Select(products, shirt, group, false, false);
        Assert.Equal((1, 2, trousers), (live.Position, live.Count, Text(live.Next!.Value, "garment_id")));

        var records = await _client.ListAsync($"garments/{shirt}/records", None);
        var stored = Assert.Single(records);
        Assert.Equal(Text(source, "record_id"), Text(stored, "record_id"));
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(photo))), Text(stored.GetProperty("payload"), "sha256"), ignoreCase: true);
        Assert.Equal(File.ReadAllBytes(photo), await _client.DownloadAsync(shirt, Text(stored, "record_id")));
    }

    [Fact]
    public async Task RecognisedAttributesAreSavedAndReadBack()
    {
        var garment = await NewProductAsync("针织开衫");
        var front = Text(await _client.UploadAssetAsync(garment, Photo("a.png"), "a", "PRODUCT_SOURCE", null, None), "record_id");
        var back = Text(await _client.UploadAssetAsync(garment, Photo("b.png"), "b", "PRODUCT_SOURCE", null, None), "record_id");
        await _client.SaveSourceReviewsAsync(garment,
            [new GarmentSourceReview(front, "PRODUCT_SOURCE", "FRONT", ["米白"]), new GarmentSourceReview(back, "PRODUCT_SOURCE", "BACK", ["米白"])], None);

        var report = await _client.RecognizeAsync(garment, GarmentRecognitionLimits.MaxSources, [front, back], None);
        var color = Assert.Single(report.GetProperty("colors").EnumerateArray());
        Assert.Equal("米白", Text(color, "name"));
        Assert.Equal("PRODUCT_BACK", GarmentMaterialPresentation.DisplayType("PRODUCT_SOURCE", back, "", "", report));

        await _client.SaveAsync(garment, new { category = Text(report, "category"), colors = new[] { color }, fit = "宽松" }, false, None);
        var saved = await _client.GetAttributesAsync(garment, None);
        var attributes = saved.GetProperty("attributes");
        Assert.Equal(("上装", "宽松"), (Text(attributes, "category"), Text(attributes, "fit")));
        Assert.Equal([front, back], attributes.GetProperty("colors")[0].GetProperty("source_ids").EnumerateArray().Select(x => x.GetString()));
        Assert.Equal(Text(report, "summary"), Text(saved.GetProperty("report"), "summary"));
        Assert.Equal([front], GarmentMaterialPresentation.ColorCovers(attributes, [front, back], id => id == front ? "FRONT" : "BACK"));
    }

    [Fact]
    public async Task AnUploadPastTheLimitIsRefusedBeforeItIsSent()
    {
        var garment = await NewProductAsync("大衣");
        var large = Path.Combine(_folder, "large.jpg");
        using (var file = File.Create(large)) file.SetLength(GarmentUploadLimits.MaxImageBytes + 1);

        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            _client.UploadAssetAsync(garment, large, "large", "MODEL_PHOTO", null, None));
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
        for (var polls = 0; job.State is "PENDING" or "RUNNING" && polls < 5; polls++) job = await _client.PresentationAsync(started.Id!);
        Assert.Equal("SUCCEEDED", job.State);
        var styles = CloudGarmentClient.LatestStyleBatch(await _client.ListAsync($"garments/{garment}/records", None));
        Assert.Equal(3, styles.Length);
        Assert.All(styles, style => Assert.Equal(("SET", started.Id), (Text(style.GetProperty("payload"), "target_scope"), Text(style.GetProperty("payload"), "batch_id"))));

        Assert.Equal(started.Id, (await _client.StartStylingAnalysisAsync(garment, false)).Id);
        Assert.NotEqual(started.Id, (await _client.StartStylingAnalysisAsync(garment, true)).Id);
    }

    [Fact]
    public async Task ABoardIsQueriedByItsKeyAndFoundAmongTheRecords()
    {
        var garment = await NewProductAsync("卫衣");
        var source = Text(await _client.UploadAssetAsync(garment, Photo("s.png"), "s", "PRODUCT_SOURCE", null, None), "record_id");
        var request = new CloudGarmentClient.BoardRequest("style-1", "key-1", null, "BOARD", 0, 1, 1, [source], null, "FEMALE", null);

        Assert.Null(await _client.FindOperationAsync(garment, "key-1", None));
        var submitted = Assert.Single(await _client.BoardsAsync(garment, [request], _ => Task.CompletedTask, None));
        Assert.Equal("PENDING", Text(submitted.Response!.Value, "state"));
        var operation = Text(submitted.Response.Value, "operation_id");

        var found = await _client.FindOperationAsync(garment, "key-1", None);
        Assert.Equal(("SUCCEEDED", operation), (Text(found!.Value, "state"), Text(found.Value, "operation_id")));
        var records = await _client.ListAsync($"garments/{garment}/records", None);
        Assert.Equal(Text(found.Value, "look_id"), CloudGarmentClient.FindArchivedBoardLook(garment, operation, records));
        Assert.True(CloudGarmentClient.HasArchivedBoard(garment, found.Value, records));
        Assert.Contains("style-1", CloudGarmentClient.GeneratedStyleIds(records));
        Assert.Equal("SUCCEEDED", Text(Assert.Single(await _client.BoardsAsync(garment, [request with { Operation = operation }], _ => Task.CompletedTask, None)).Response!.Value, "state"));
    }

    [Fact]
    public async Task ACachedListBelongsToTheAccountThatListedIt()
    {
        await NewProductAsync("外套");
        Assert.Null(await _client.ReadCachedListAsync("garments", None));
        var listed = await _client.ListPagesAsync("garments", 30);

        var cached = await _client.ReadCachedListAsync("garments", None);
        Assert.Equal(listed.Select(p => Text(p, "garment_id")), cached!.Items.Select(p => Text(p, "garment_id")));
        Assert.True(cached.IsFresh(TimeSpan.FromMinutes(1)));
        var other = Client((await Account.AccountTests.RegisterAsync(_standIn, "other@example.com")).Token);
        Assert.Null(await other.ReadCachedListAsync("garments", None));
        Assert.Empty(await other.ListPagesAsync("garments", 30));
    }
}
