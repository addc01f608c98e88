/*
 * Runs the bundled ffmpeg with only an input file and reads its stream lines with regular
 * expressions. Each mismatch with an MP4/MOV/M4V container, h264 video in yuv420p, or AAC LC audio
 * adds one readable reason. Any reason at all means the file needs normalization.
 */
using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>Whether a reference video has the H.264/AAC-LC MP4 form the video lines accept, read with ffmpeg.</summary>
public static class ReferenceVideoCompatibility
{
    public sealed record Report(IReadOnlyList<string> Reasons)
    {
        public bool NeedsNormalization => Reasons.Count > 0;
    }

    private static readonly string[] Containers = [".mp4", ".mov", ".m4v"];

    /// <summary>A file ffmpeg cannot describe is reported as needing normalization.</summary>
    public static Report Inspect(string path)
    {
        var ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("找不到随包 ffmpeg，无法检查视频封装。");
        // Blocks on the asynchronous run, which cannot be cancelled.
        var output = BundledFfmpeg.RunAsync(ffmpeg, ["-hide_banner", "-i", path], CancellationToken.None).GetAwaiter().GetResult().Output;
        var reasons = new List<string>();
        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (!Containers.Contains(extension)) reasons.Add("封装 " + (extension.Length > 0 ? extension : "未知"));
        // From "Video: h264 (High) (avc1 / …), yuv420p(tv, …)", group 1 is h264 and group 2 is
        // yuv420p, the first word after a comma.
        var video = Regex.Match(output, @"Stream #[^\n]*Video: (\w+)[^\n]*?, (\w+)[(,]");
        if (!video.Success) reasons.Add("读不到视频流");
        else
        {
            if (video.Groups[1].Value != "h264") reasons.Add("视频编码 " + video.Groups[1].Value);
            if (video.Groups[2].Value != "yuv420p") reasons.Add("像素格式 " + video.Groups[2].Value);
        }
        // A file without any audio stream adds no audio reason.
        var audio = Regex.Match(output, @"Stream #[^\n]*Audio: (\w+)(?: \((\w+)\))?");
        // AAC with no profile in parentheses is accepted; "aac (HE)" is not.
        if (audio.Success && (audio.Groups[1].Value != "aac" || audio.Groups[2].Success && audio.Groups[2].Value != "LC"))
            reasons.Add("音频编码 " + audio.Groups[1].Value + (audio.Groups[2].Success ? " " + audio.Groups[2].Value : ""));
        return new Report(reasons);
    }

    public static bool NeedsNormalization(string path) => Inspect(path).NeedsNormalization;
}
