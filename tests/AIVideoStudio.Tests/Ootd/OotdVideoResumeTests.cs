/*
 * Drives OotdVideoGenerator against the StandIn relay shared through OotdSite, steering each case
 * by setting the signed-in account's balance. Generation takes a prompt, the look picture, SKU
 * pictures, a 2 s duration and 720P, and writes an MP4. The server's public file route, keyed by a
 * SHA-256 hex digest, shows which bytes were uploaded. Billing is driven directly with BeginAsync
 * and VoidAsync, both to learn what one 2 s video holds and to stage a held usage that ResumeAsync
 * finishes from a relay task.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using SkiaSharp;

namespace AIVideoStudio.Tests.Ootd;

/// <summary>OOTD videos on the relay line the signed-in account's billing authorization names.</summary>
[Collection("DataFolder")]
public sealed class OotdVideoResumeTests(OotdSite site) : IClassFixture<OotdSite>, IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-ootd-resume-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Sets the owner account's balance to the given cents, and throws unless the server accepts.
    /// </summary>
    private async Task BalanceAsync(int cents) =>
        (await Services.HttpClient.PostAsJsonAsync(site.StandIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = cents }))
            .EnsureSuccessStatusCode();

    [Fact]
    public async Task AVideoIsMadeOnTheAuthorizedRelayFromUploadedReferencesAndRefusedWithoutBalance()
    {
        await BalanceAsync(1000);
        var look = Pictures.Png(_folder, "look.png", SKColors.Beige);
        var sku = Pictures.Png(_folder, "sku.png", SKColors.White);
        var output = Path.Combine(_folder, "look-1.mp4");

        var path = await OotdVideoGenerator.GenerateAsync("竖屏 9:16，2秒。", look, [sku], 2, "720P", output, null, CancellationToken.None);

        // ToHexString gives uppercase hex; a successful fetch of this digest from the public route
        // is taken as proof that the SKU's exact bytes were uploaded.
        Assert.True(new FileInfo(path).Length > 0);
        // The relay refuses a local path, so the clip came from uploaded references; the SKU is among the uploads.
        var sha = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(sku)));
        (await Services.HttpClient.GetAsync(site.StandIn.BaseUrl + "api/files/public/" + sha)).EnsureSuccessStatusCode();
        // With a zero balance the same request must fail with 402 Payment Required, surfaced as an
        // HttpRequestException.
        await BalanceAsync(0);
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() =>
            OotdVideoGenerator.GenerateAsync("竖屏 9:16，2秒。", look, [sku], 2, "720P", Path.Combine(_folder, "look-2.mp4"), null, CancellationToken.None));
        Assert.Equal(System.Net.HttpStatusCode.PaymentRequired, refused.StatusCode);
    }

    [Fact]
    public async Task ACancelDuringTheSubmitIsReportedAsCancelledAndItsChargeIsReleased()
    {
        // The balance covers one 2 s video, as much as such a generation holds.
        await BalanceAsync(1000);
        // A throwaway charge is begun and voided only to read AmountCent for a 2 s 720P video; the
        // balance is then set to exactly that amount, so the later BeginAsync succeeds only if the
        // cancelled generation's charge was released.
        var probe = await Services.Billing!.BeginAsync("ootd_video", "Studio OOTD 2s", "seedance", OotdVideoGenerator.ModelFor("720P"), 2,
            "ootd:probe", OotdVideoGenerator.ProviderId, "720P", CancellationToken.None);
        await Services.Billing.VoidAsync(probe.UsageId, CancellationToken.None);
        await BalanceAsync(probe.AmountCent);
        var look = Pictures.Png(_folder, "look.png", SKColors.Beige);
        var sku = Pictures.Png(_folder, "sku.png", SKColors.White);
        // The progress callback cancels as soon as a message starts with 视频：已提交, so cancellation
        // lands after the submit.
        using var cancel = new CancellationTokenSource();

        // The user cancels as the request is submitted.
        var failure = await Assert.ThrowsAsync<AIVideoStudio.Core.Services.OotdRenderFailure>(() =>
            OotdVideoGenerator.GenerateAsync("竖屏 9:16，2秒。", look, [sku], 2, "720P", Path.Combine(_folder, "look-1.mp4"),
                message => { if (message.StartsWith("视频：已提交", StringComparison.Ordinal)) cancel.Cancel(); }, cancel.Token));

        // The cancellation surfaces as an OotdRenderFailure whose Reason is "cancelled".
        Assert.Equal("cancelled", failure.Reason);
        // Its charge was voided, so the balance still holds the next video.
        var next = await Services.Billing.BeginAsync("ootd_video", "Studio OOTD 2s", "seedance", OotdVideoGenerator.ModelFor("720P"), 2,
            "ootd:after-cancel", OotdVideoGenerator.ProviderId, "720P", CancellationToken.None);
        await Services.Billing.VoidAsync(next.UsageId, CancellationToken.None);
    }

    [Fact]
    public async Task AReferenceOverTheCloudLimitIsCompressedBeforeItIsUploaded()
    {
        await BalanceAsync(1000);
        var look = Pictures.Png(_folder, "look.png", SKColors.Beige);
        // A camera JPEG within the long side the upload keeps, but over the cloud's 12 MB.
        var sku = Path.Combine(_folder, "sku.jpg");
        // Seeded random noise resists JPEG compression, so 2400 × 2400 pixels at quality 100 with
        // 4:4:4 sampling come out over 12 MB.
        using (var bitmap = new SKBitmap(2400, 2400, SKColorType.Rgba8888, SKAlphaType.Opaque))
        {
            var pixels = new byte[2400 * 2400 * 4];
            new Random(7).NextBytes(pixels);
            // In RGBA order every fourth byte from index 3 is alpha; setting it to 255 matches the
            // Opaque alpha type.
            for (var i = 3; i < pixels.Length; i += 4) pixels[i] = 255;
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
            using var data = bitmap.PeekPixels().Encode(new SKJpegEncoderOptions(100, SKJpegEncoderDownsample.Downsample444, SKJpegEncoderAlphaOption.Ignore));
            File.WriteAllBytes(sku, data.ToArray());
        }
        Assert.True(new FileInfo(sku).Length > 12 * 1024 * 1024);

        var path = await OotdVideoGenerator.GenerateAsync("竖屏 9:16，2秒。", look, [sku], 2, "720P", Path.Combine(_folder, "look-1.mp4"), null, CancellationToken.None);

        Assert.True(new FileInfo(path).Length > 0);
        // The SKU went up fitted to the limit, not as the file it was.
        var sha = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(sku)));
        // The original file's digest must be absent from the server, which shows the SKU was
        // re-encoded smaller before upload.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Services.HttpClient.GetAsync(site.StandIn.BaseUrl + "api/files/public/" + sha)).StatusCode);
    }

    [Fact]
    public async Task AResumedVideoIsFetchedFromItsRelayTaskAndChargedOnTheUsageItsGenerationHeld()
    {
        await BalanceAsync(1000);
        // What a generation handed back as still running leaves: its usage held under its job id, and the queued task.
        var held = await Services.Billing!.BeginAsync("ootd_video", "Studio OOTD 2s", "seedance", OotdVideoGenerator.ModelFor("720P"), 2,
            "ootd:job-1", OotdVideoGenerator.ProviderId, "720P", CancellationToken.None);
        await BalanceAsync(held.AmountCent);
        // Posts a 2 s task straight to the relay's videos route and reads its id from the JSON
        // reply.
        var queued = await Services.HttpClient.PostAsJsonAsync(site.StandIn.BaseUrl + "relay/v1/videos", new { duration = 2 });
        var taskId = (await queued.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString()!;
        var output = Path.Combine(_folder, "look-1.mp4");

        // ResumeAsync gets the relay task id, the held usage id and the same ootd:job-1 key the
        // usage was begun under, and must write the clip to the output path it returns.
        var path = await OotdVideoGenerator.ResumeAsync(taskId, held.UsageId, "ootd:job-1", 2, "720P", output, null, CancellationToken.None);

        Assert.Equal(output, path);
        Assert.True(new FileInfo(output).Length > 0);
    }
}
