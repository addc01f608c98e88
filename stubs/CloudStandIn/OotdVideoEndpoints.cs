// Stand-in for the Seedance video relay (relay/v1/videos) that OOTD videos are submitted to: each
// submitted task is kept in memory and finished when polled, its clip a white video as long as the
// request's duration (ffmpeg); a failed render answers the task as failed.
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

    public static void Map(WebApplication app)
    {
        app.MapPost("/relay/v1/videos", (JsonElement body) =>
        {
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
}
