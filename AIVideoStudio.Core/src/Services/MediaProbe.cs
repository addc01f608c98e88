using System.Globalization;
using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>Reads a media file's length and picture size from ffmpeg's description of it.</summary>
public static class MediaProbe
{
    public sealed record Validation(bool IsValid, string? ErrorText);

    // A trimmed file can end a few frames past the cut, so half a second over still passes.
    private const double ToleranceSeconds = 0.5;

    /// <summary>Throws when the file or ffmpeg is missing.</summary>
    public static MediaInfo Probe(string path)
    {
        var ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("找不到随包 ffmpeg，无法读取媒体信息。");
        return Probe(ffmpeg, path);
    }

    internal static MediaInfo Probe(string ffmpeg, string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException("媒体文件不存在。", path);
        // With only an input, ffmpeg describes it and exits with an error for the missing output.
        var run = BundledFfmpeg.RunAsync(ffmpeg, ["-hide_banner", "-i", path], CancellationToken.None).GetAwaiter().GetResult();
        if (!run.Started) throw new InvalidOperationException("ffmpeg 无法启动：" + run.Output);
        var duration = Regex.Match(run.Output, @"Duration: (\d+):(\d{2}):(\d{2}(?:\.\d+)?)");
        var size = Regex.Match(run.Output, @"Stream #.*Video:.*?\b(\d{2,5})x(\d{2,5})\b");
        var seconds = duration.Success
            ? int.Parse(duration.Groups[1].Value) * 3600 + int.Parse(duration.Groups[2].Value) * 60
              + double.Parse(duration.Groups[3].Value, CultureInfo.InvariantCulture)
            : 0;
        return size.Success
            ? new MediaInfo(seconds, int.Parse(size.Groups[1].Value), int.Parse(size.Groups[2].Value), path)
            : new MediaInfo(seconds, 0, 0, path);
    }

    public static Validation ValidateAgainstLimits(MediaInfo media, MediaLimits limits)
    {
        if (media.DurationSeconds <= 0) return new Validation(false, "无法读取视频时长。");
        if (limits.MaxSeconds > 0 && media.DurationSeconds > limits.MaxSeconds + ToleranceSeconds)
            return new Validation(false, $"时长 {media.DurationSeconds:0.0} 秒，超过上限 {limits.MaxSeconds:0.#} 秒。");
        return new Validation(true, null);
    }
}
