// Stand-in for the cloud's AI generation tasks (api/generation/tasks): each submitted task is taken
// from the balance (an image 10 as billing quotes a call, 5 more for its finish pass; a video at the
// video workflow quote's price for its seconds; 500 a LIVE clip; refused when short; the job list shows each job's charges as
// one completed usage), kept in memory and finishes when it is first read. An image task gives
// a blank PNG (and its finished copy) and a video or LIVE task a short blank MP4 (made with ffmpeg),
// both at the size the request's aspect ratio and resolution give; a request with an aspect ratio or
// resolution the service doesn't take fails with the reason. A task read gives back the request and
// the names of the files sent with it.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;

namespace CloudStandIn;

internal static class GenerationEndpoints
{
    private sealed record Request(string JobId, int Shot, string Kind, string Prompt, string AspectRatio, string Resolution, double Seconds, bool Finish);

    private sealed class GenerationTask(string id, Request request, JsonElement sent, string[] files)
    {
        public string Id { get; } = id;
        public Request Request { get; } = request;
        public JsonElement Sent { get; } = sent;
        public string[] Files { get; } = files;
        public string Status { get; set; } = "running";
        public string? Error { get; set; }
        public byte[]? Output { get; set; }
    }

    private static readonly ConcurrentDictionary<string, GenerationTask> Tasks = new();
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static void Map(WebApplication app)
    {
        app.MapPost("/api/generation/tasks", async (HttpRequest http) =>
        {
            var form = await http.ReadFormAsync();
            var sent = JsonSerializer.Deserialize<JsonElement>(form["request"].ToString());
            var request = sent.Deserialize<Request>(Json);
            if (request is null || request.Kind is not ("image" or "video" or "live"))
                return Results.Json(new { message = "请求无法识别。" }, statusCode: 400);
            var price = request.Kind switch
            {
                "live" => 500,
                "video" => VideoEndpoints.VideoCent(request.Seconds),
                _ => BillingEndpoints.PerCallCent + (request.Finish ? 5 : 0),
            };
            if (BillingEndpoints.Charge(http, price, request.JobId, request.Kind) is { } refused)
                return refused;
            var task = new GenerationTask(Guid.NewGuid().ToString("N"), request, sent, [.. form.Files.Select(file => file.Name + ":" + file.FileName)]);
            Tasks[task.Id] = task;
            return Results.Json(Describe(task));
        });
        app.MapGet("/api/generation/tasks/{id}", async (string id) =>
        {
            if (!Tasks.TryGetValue(id, out var task)) return Results.NotFound(new { message = "任务不存在。" });
            if (task.Status == "running") await FinishAsync(task);
            return Results.Json(Describe(task));
        });
        app.MapPost("/api/generation/tasks/{id}/cancel", (string id) =>
        {
            if (!Tasks.TryGetValue(id, out var task)) return Results.NotFound(new { message = "任务不存在。" });
            if (task.Status == "running") task.Status = "cancelled";
            return Results.Json(Describe(task));
        });
        app.MapGet("/api/generation/tasks/{id}/outputs/{index:int}", (string id, int index) =>
            Tasks.TryGetValue(id, out var task) && task.Output is { } output && (index == 0 || index == 1 && task.Request.Finish)
                ? Results.File(output, task.Request.Kind == "image" ? "image/png" : "video/mp4")
                : Results.NotFound(new { message = "结果不存在。" }));
    }

    private static object Describe(GenerationTask task) => new
    {
        id = task.Id,
        status = task.Status,
        error = task.Error,
        outputs = task.Output is null ? Array.Empty<string>()
            : Enumerable.Range(0, task.Request.Finish ? 2 : 1).Select(index => $"api/generation/tasks/{task.Id}/outputs/{index}").ToArray(),
        request = task.Sent,
        files = task.Files,
    };

    private static async Task FinishAsync(GenerationTask task)
    {
        var request = task.Request;
        var size = Size(request);
        if (size is not { } pixels)
        {
            task.Status = "failed";
            task.Error = $"不支持的画幅或清晰度：{request.AspectRatio} / {request.Resolution}";
            return;
        }
        task.Output = await BlankAsync(pixels.Width, pixels.Height, request.Kind == "image" ? null : Math.Clamp(request.Seconds, 1, 15));
        task.Status = "succeeded";
    }

    /// <summary>A white PNG, or with <paramref name="seconds"/> a white MP4, of the given size, made with ffmpeg.</summary>
    internal static async Task<byte[]> BlankAsync(int width, int height, double? seconds)
    {
        var file = Path.Combine(Path.GetTempPath(), $"standin-generation-{Guid.NewGuid():N}" + (seconds is null ? ".png" : ".mp4"));
        var output = seconds is { } length ? $"-t {length.ToString(CultureInfo.InvariantCulture)} -pix_fmt yuv420p" : "-frames:v 1";
        using var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
            $"-v error -y -f lavfi -i color=c=white:s={width}x{height} {output} \"{file}\"")
        { RedirectStandardError = true })!;
        var error = await ffmpeg.StandardError.ReadToEndAsync();
        await ffmpeg.WaitForExitAsync();
        if (ffmpeg.ExitCode != 0) throw new InvalidOperationException("ffmpeg: " + error);
        var bytes = await File.ReadAllBytesAsync(file);
        File.Delete(file);
        return bytes;
    }

    /// <summary>
    /// The pixel size: images take the long edge from 1K/2K/4K, videos the short edge from
    /// 480p/720p/1080p, the other edge from the aspect ratio (W:H), rounded to even.
    /// </summary>
    private static (int Width, int Height)? Size(Request request)
    {
        var parts = request.AspectRatio.Split(':');
        if (parts.Length != 2 || !int.TryParse(parts[0], out var w) || !int.TryParse(parts[1], out var h) || w <= 0 || h <= 0) return null;
        int? edge = request.Kind != "image"
            ? request.Resolution switch { "480p" => 480, "720p" => 720, "1080p" => 1080, _ => null }
            : request.Resolution switch { "1K" => 1024, "2K" => 2048, "4K" => 4096, _ => null };
        if (edge is not { } e) return null;
        var longEdge = request.Kind != "image" ? e * Math.Max(w, h) / Math.Min(w, h) : e;
        var other = longEdge * Math.Min(w, h) / Math.Max(w, h);
        longEdge -= longEdge % 2;
        other -= other % 2;
        return w >= h ? (longEdge, other) : (other, longEdge);
    }
}
