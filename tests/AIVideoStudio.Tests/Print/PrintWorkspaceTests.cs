/*
 * Checks the AI print workspace end to end against a local cloud server started by StandIn. A
 * fresh account uploads a 64×64 red PNG as a reference. Analysing it is refused until a test
 * endpoint funds the account. After that, a two-brand batch is submitted, and the first job's art
 * is downloaded and checked for size and colour. The design is then turned into a style and
 * packaged, and the packaged front print must keep the generated colour. Calls run in a fixed
 * order, because each step reads ids from the JSON the step before it returned.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Account;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Print;

public class PrintWorkspaceTests
{
    /// <summary>
    /// One static HttpClient serves both the print client and the test-only balance endpoint.
    /// </summary>
    private static readonly HttpClient Http = new();

    /// <summary>The AI print workspace's calls, as GenerateDialogState makes them: analyse a reference, submit one job per brand, poll.</summary>
    [Fact]
    public async Task AnAnalysedReferenceGeneratesOnePrintPerBrandOncePaid()
    {
        await using var standIn = await StandIn.StartAsync();
        var signIn = await AccountTests.RegisterAsync(standIn, "ai-print@example.com");
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, signIn.Token);
        // The "N" GUID format gives 32 hex digits with no hyphens, so each run writes to its own
        // temp file name.
        var path = Path.Combine(Path.GetTempPath(), "print-ref-" + Guid.NewGuid().ToString("N") + ".png");
        using (var bitmap = new SKBitmap(64, 64))
        {
            bitmap.Erase(SKColors.Red);
            File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
        // The upload's "id" is the reference passed to both the analysis and the batch.
        var reference = (await client.UploadAsync(path, CancellationToken.None)).GetProperty("id").GetString();
        // A local function, so the identical analysis request can be sent before and after the
        // account is funded.
        Task<JsonElement> Analyze() => client.SendAsync("analyze", HttpMethod.Post, new { paths = new[] { reference } }, CancellationToken.None);

        // Before any balance is seeded, the analysis fails with 402 Payment Required, surfaced as
        // a CloudPrintRequestException that carries the status code.
        Assert.Equal(402, (await Assert.ThrowsAsync<CloudPrintRequestException>(Analyze)).StatusCode);
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "ai-print@example.com", balanceCent = 1000 })).EnsureSuccessStatusCode();
        var analysis = await Analyze();
        Assert.Equal("#C00000", analysis.GetProperty("analysis").GetProperty("palette")[0].GetProperty("hex").GetString());

        // The batch reuses the analysisId just returned and carries one item per brandId.
        // "512x256" is width by height, as the assertion below checks.
        var batch = await client.SendAsync("jobs/batch", HttpMethod.Post, new
        {
            analysisId = analysis.GetProperty("analysisId").GetString(), references = new[] { reference }, name = "红色印花", size = "512x256",
            items = new[] { new { brandId = "brand-a" }, new { brandId = "brand-b" } },
        }, CancellationToken.None);
        var ids = batch.GetProperty("items").EnumerateArray().Select(job => job.GetProperty("id").GetString()).ToArray();
        Assert.Equal(2, ids.Length);
        // Only the first job is read, and only once, so it must already report "succeeded" on that
        // first read.
        var job = await client.SendAsync("jobs/" + ids[0], HttpMethod.Get, null, CancellationToken.None);
        Assert.Equal("succeeded", job.GetProperty("status").GetString());
        var design = job.GetProperty("result");
        var file = design.GetProperty("payload").GetProperty("file_id").GetString()!;
        var art = SKBitmap.Decode(await client.FileAsync(file, CancellationToken.None));
        // One tuple assertion checks width 512, height 256, and that the centre pixel (256,128)
        // equals the palette's first colour.
        Assert.Equal((512, 256, new SKColor(0xC0, 0, 0)), (art.Width, art.Height, art.GetPixel(256, 128)));
        Assert.Equal("active", (await client.SendAsync("designs/" + design.GetProperty("id").GetString(), HttpMethod.Get, null, CancellationToken.None)).GetProperty("status").GetString());

        // 使用: the print is placed on a blank and its style packaged for production.
        var package = await client.ProductionPackageAsync((await PrintCenterTests.StyleAsync(client, file)).GetProperty("id").GetString()!, CancellationToken.None);
        // The production package arrives as zip bytes, and its "front.png" entry is copied out and
        // decoded.
        using var zip = new ZipArchive(new MemoryStream(package));
        using var copy = new MemoryStream();
        zip.GetEntry("front.png")!.Open().CopyTo(copy);
        using var print = SKBitmap.Decode(copy.ToArray());
        // The centre of the packaged front keeps the generated colour, so the print survived being
        // placed on the blank.
        Assert.Equal(new SKColor(0xC0, 0, 0), print.GetPixel(print.Width / 2, print.Height / 2));
    }
}
