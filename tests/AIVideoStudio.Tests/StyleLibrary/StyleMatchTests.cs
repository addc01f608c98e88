/*
 * Exercises the style-matching client against the service started for each test. The first test
 * creates two garments, runs a dry run for a quote, and then runs a real match. It reads the
 * report back through a grade filter and a colour filter. It then shows that a repeated request
 * reuses the earlier batch. The second test posts a recipe batch directly. It approves the batch
 * after sampling, but only with the fingerprint from that sample. It then stops, resumes and
 * finishes the batch, and decodes each garment's generated image.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.StyleLibrary;

public class StyleMatchTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// JsonElement.ToString gives a string's value without quotes and a number's literal text, so
    /// ids and cent amounts compare as plain strings.
    /// </summary>
    private static string Text(JsonElement value, string name) => value.GetProperty(name).ToString();

    [Fact]
    public async Task ProductMatchingIsStartedAndReadBackRankedByGrade()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        // The account gets a balance of 100, and the first dry-run quote below comes to the same
        // 100.
        var token = await Account.AccountTests.RegisterWithBalanceAsync(standIn, "owner@example.com", 100);
        var client = new CloudStyleMatchClient(new HttpClient(), standIn.BaseUrl, token);
        var garments = new CloudGarmentClient(new HttpClient(), standIn.BaseUrl, token, Path.Combine(AppPaths.TempDir, "match-tests"), null);
        var style = await client.CreateAsync("法式碎花", "碎花连衣裙", None);
        var pants = Text(await garments.CreateAsync("工装裤", Guid.NewGuid().ToString(), "LOWER", None), "garment_id");
        var dress = Text(await garments.CreateAsync("碎花连衣裙", Guid.NewGuid().ToString(), "UPPER", None), "garment_id");
        // Only the dress gets colours, so the colour filter later has something to select from.
        await garments.SaveAsync(dress, new { colors = new[] { new { name = "碎花" }, new { name = "黑" } } }, false, None);
        var request = new StyleMatchStartRequest(style.StyleId, 0.78, 0, 0, DryRun: false);
        HashSet<string> both = [pants, dress];

        // A dry run returns the products and their pricing without starting anything; Quote sums
        // them for the garment ids in both.
        var preview = await client.StartMatchingAsync(request with { DryRun = true }, None);
        Assert.Equal(100, CloudStyleMatchClient.Quote(JsonSerializer.SerializeToElement(preview.Products), both));
        var started = await client.StartMatchingAsync(request, None);
        Assert.Equal("running", started.Status);
        // The batch reports running when started and has already succeeded by the next read.
        Assert.Equal("succeeded", (await client.GetMatchingAsync(started.BatchId, None)).Status);

        // Page 0 of the style's match history holds the one batch just run.
        var row = Assert.Single(await client.ListPageAsync(style.StyleId, 0, None));
        var report = await client.GetAsync(style.StyleId, Text(row, "batch_id"), None);
        var ranked = report.GetProperty("items").EnumerateArray()
            .Where(item => StyleMatchPresentation.Matches(item, "intrinsic_grade", "HIGH")).ToArray();
        Assert.Equal(dress, Text(Assert.Single(ranked), "garment_id"));
        // Of the dress's two colours, only one passes the HIGH colour grade.
        Assert.Equal("碎花", Text(Assert.Single(StyleMatchPresentation.FilteredColors(ranked[0], "color_intrinsic_grade", "HIGH")), "name"));

        // The same products are not analysed again: the earlier run comes back and a new quote is free.
        Assert.Equal(started.BatchId, (await client.StartMatchingAsync(request, None)).BatchId);
        Assert.Equal(0, CloudStyleMatchClient.Quote(
            JsonSerializer.SerializeToElement((await client.StartMatchingAsync(request with { DryRun = true }, None)).Products), both));
        // An unknown batch id surfaces as StyleLibraryRequestException carrying the HTTP 404.
        var missing = await Assert.ThrowsAsync<StyleLibraryRequestException>(() => client.GetAsync(style.StyleId, "unknown", None));
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task ARecipeBatchIsApprovedAfterItsSamplesThenStoppedAndResumedAndItsImagesDownloaded()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var token = (await Account.AccountTests.RegisterAsync(standIn, "owner@example.com")).Token;
        var client = new CloudStyleMatchClient(new HttpClient(), standIn.BaseUrl, token);
        // This garment client is given null for both of its last two arguments, unlike the one in
        // the first test.
        var garments = new CloudGarmentClient(new HttpClient(), standIn.BaseUrl, token, null, null);
        var ids = new List<string>();
        foreach (var name in new[] { "衬衫", "长裙", "外套" })
            ids.Add(Text(await garments.CreateAsync(name, Guid.NewGuid().ToString(), "UPPER", None), "garment_id"));
        // The recipe batch is created with a raw POST, so the bearer token is set on this
        // HttpClient by hand.
        using var http = new HttpClient { DefaultRequestHeaders = { Authorization = new("Bearer", token) } };
        var created = await (await http.PostAsJsonAsync(standIn.BaseUrl + "api/style-match/recipe-batches",
            new { style_id = "s1", garment_ids = ids, sample_count = 1 })).Content.ReadFromJsonAsync<JsonElement>();
        var batch = Text(created, "batch_id");
        string[] States(JsonElement snapshot) => snapshot.GetProperty("items").EnumerateArray().Select(item => Text(item, "state")).ToArray();

        // The first read finds the sample done, with the batch waiting for approval and 100 cents
        // still to spend.
        var sampled = await client.RecipeBatchAsync(batch, None);
        Assert.Equal(("AWAITING_APPROVAL", "100"), (Text(sampled, "status"), Text(sampled, "remaining_cost_cent")));
        var stale = await Assert.ThrowsAsync<StyleLibraryRequestException>(() =>
            client.ApproveRecipeBatchAsync(batch, Text(created, "sample_fingerprint"), None));
        Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
        await client.ApproveRecipeBatchAsync(batch, Text(sampled, "sample_fingerprint"), None);

        await client.StopRecipeBatchAsync(batch, None);
        var stopped = await client.RecipeBatchAsync(batch, None);
        // Stopping leaves the already-sampled first item succeeded and marks the two others
        // stopped.
        Assert.Equal(["SUCCEEDED", "STOPPED", "STOPPED"], States(stopped));
        Assert.Equal("RUNNING", Text(await client.ResumeRecipeBatchAsync(batch, None), "status"));
        // This read lets the resumed items progress, and the next read sees all three succeeded.
        await client.RecipeBatchAsync(batch, None);
        var done = await client.RecipeBatchAsync(batch, None);
        Assert.Equal(("SUCCEEDED", 3), (Text(done, "status"), States(done).Count(state => state == "SUCCEEDED")));

        // Each image is a record of its product, read as the workbench reads it.
        foreach (var item in done.GetProperty("items").EnumerateArray())
        {
            // The asset id from each batch item is downloaded through the garment client and
            // decoded with SkiaSharp.
            using var image = SkiaSharp.SKBitmap.Decode(await garments.DownloadAsync(Text(item, "garment_id"), Text(item, "asset_id"), None));
            // Every generated image is 720 wide by 1280 high.
            Assert.Equal((720, 1280), (image.Width, image.Height));
        }
    }
}
