// Stand-in for the Seedance video relay (relay/v1/videos) that OOTD videos are submitted to: each
// submitted task is kept in memory and finished when polled, its clip a white video as long as the
// request's duration (ffmpeg); a failed render answers the task as failed. A reference image_url that is
// not an http(s) address the relay can read is refused (400), as the provider fetches references itself.
using System.Collections.Concurrent;
using System.Text.Json;

namespace CloudStandIn;

internal static class OotdVideoEndpoints
{
    private sealed class VideoTask
    {
        public required int Seconds { get; init; }
        public byte[]? Clip { get; set; }
    }

    private static readonly ConcurrentDictionary<string, VideoTask> Tasks = new();
    private static readonly HttpClient Http = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/relay/v1/videos", async (JsonElement body) =>
        {
            if (body.TryGetProperty("content", out var content) && content.ValueKind == JsonValueKind.Array)
                foreach (var item in content.EnumerateArray())
                    if (item.TryGetProperty("image_url", out var image) && image.TryGetProperty("url", out var url)
                        && !await ReadableAsync(url.GetString()))
                        return Results.BadRequest(new { error = new { message = "image_url is not a readable http(s) address: " + url.GetString() } });
            var seconds = body.TryGetProperty("duration", out var duration) && duration.TryGetInt32(out var value) ? value : 5;
            var id = "vid-" + Guid.NewGuid().ToString("N");
            Tasks[id] = new VideoTask { Seconds = Math.Clamp(seconds, 1, 30) };
            return Results.Json(new { id, status = "queued" });
        });
        app.MapGet("/relay/v1/videos/{id}", (string id) =>
        {
            if (!Tasks.TryGetValue(id, out var task)) return Results.NotFound();
            task.Clip ??= GarmentEndpoints.BlankVideo(task.Seconds);
            return Results.Json(new { id, status = task.Clip is null ? "failed" : "completed", seconds = task.Seconds });
        });
        app.MapGet("/relay/v1/videos/{id}/content", (string id) =>
            Tasks.TryGetValue(id, out var task) && task.Clip is { } clip ? Results.Bytes(clip, "video/mp4") : Results.NotFound());
    }

    private static async Task<bool> ReadableAsync(string? url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return false;
        try
        {
            using var response = await Http.GetAsync(uri);
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException) { return false; }
    }
}
