// Stand-in for the Douyin/TikTok share pages a download starts from, so that no run or test opens
// the real sites: DouyinLink sends a share link here when AIVIDEO_DOUYIN_BASE_URL points at
// <stand-in>/douyin/. The link redirects to a video page (its id drawn from the link), whose <video>
// plays a short blank clip made with ffmpeg from a play URL of the kind the media sniffer picks.
using System.Security.Cryptography;
using System.Text;

namespace CloudStandIn;

internal static class DouyinEndpoints
{
    public static void Map(WebApplication app)
    {
        var clips = new Dictionary<string, byte[]>();
        app.MapGet("/douyin/share", (string url) =>
        {
            var id = (BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(url))) % 9_000_000_000_000_000_000UL
                + 1_000_000_000_000_000_000UL).ToString();
            return Results.Redirect("/douyin/video/" + id);
        });
        app.MapGet("/douyin/video/{id}", (string id) => Results.Content(
            $"""<!doctype html><html><head><title>作品 {id} - 抖音</title></head><body><video src="/douyin/play/?video_id={id}&mime_type=video_mp4&ratio=720p" autoplay muted></video></body></html>""",
            "text/html; charset=utf-8"));
        app.MapGet("/douyin/play/", (string video_id) =>
        {
            byte[]? clip;
            lock (clips)
                if (!clips.TryGetValue(video_id, out clip) && GarmentEndpoints.BlankVideo(2) is { } made) clips[video_id] = clip = made;
            return clip is null ? Results.Json(new { message = "找不到 ffmpeg，做不出视频。" }, statusCode: 503) : Results.File(clip, "video/mp4");
        });
    }
}
