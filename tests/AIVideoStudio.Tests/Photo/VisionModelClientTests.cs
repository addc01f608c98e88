using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Photo;

public sealed class VisionModelClientTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-vision-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Counts only requests whose path ends in /chat/completions, so the failure-setup posts sent
    /// through the same client are left out; Interlocked keeps the count right if requests overlap.
    /// </summary>
    private sealed class Counting() : DelegatingHandler(new HttpClientHandler())
    {
        public int Calls;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri!.AbsolutePath.EndsWith("/chat/completions")) Interlocked.Increment(ref Calls);
            return base.SendAsync(request, cancellationToken);
        }
    }

    private static Task Fail(HttpClient http, string baseUrl, int status, string message) =>
        http.PostAsJsonAsync(baseUrl + "stand-in/failures", new { status, message, times = 1 });

    [Fact]
    public async Task ATransientFailureIsRetriedAndARefusalIsNot()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var counting = new Counting();
        using var http = new HttpClient(counting);
        var baseUrl = standIn.BaseUrl + "api/vision/v1/";
        var client = new VisionModelClient(http, null) { ReviewOutput = false, ConnectRetryCount = 1 };
        var options = new VisionModelOptions(baseUrl, "vision-max", "key", new Dictionary<string, object> { ["temperature"] = 0.2 }) { JsonObject = true };
        var photo = Path.Combine(_folder, "look.png");
        using (var bitmap = new SKBitmap(8, 8))
        using (var file = File.Create(photo)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);

        await Fail(http, baseUrl, 503, "upstream busy");
        var answer = await client.WritePromptAsync(options, "Describe the look.", """{"sku":"A1"}""",
            [AnalysisMedia.Image(photo, "@Image1 造型")], "video_url", CancellationToken.None);
        using (var document = JsonDocument.Parse(answer))
        {
            Assert.Equal("@Image1 造型", document.RootElement.GetProperty("labels")[0].GetString());
            Assert.Equal("A1", document.RootElement.GetProperty("request").GetProperty("sku").GetString());
        }
        // The failed 503 attempt plus one retry make two requests.
        Assert.Equal(2, counting.Calls);
        Assert.True(client.LastUsage!.TotalTokens > 0);

        await Fail(http, baseUrl, 400, "content_filter: the request was refused by the content policy");
        var refused = await Assert.ThrowsAsync<VideoStudioException>(() => client.WritePromptAsync(options, "Describe.", "{}", [], "video_url", CancellationToken.None));
        Assert.Equal("VisionRefused", refused.ErrorCode);
        Assert.False(VisionModelClient.IsTransientFailure(refused.ErrorCode));
        // Only one more request was made, so the refusal was not retried.
        Assert.Equal(3, counting.Calls);
    }
}
