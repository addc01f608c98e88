using System.Globalization;
using System.Text.RegularExpressions;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>ffmpeg (<see cref="BundledFfmpeg"/>) on a local file or an address it reads itself.</summary>
    public static class FfmpegService
    {
        public sealed record MediaFormat(TimeSpan? Duration);

        /// <summary>The media's length as ffmpeg describes it; null when ffmpeg is missing or the source unreadable.</summary>
        public static async Task<MediaFormat?> ProbeAudioFormatAsync(string source, CancellationToken cancellationToken)
        {
            if (BundledFfmpeg.Locate() is not { } ffmpeg) return null;
            // With only an input, ffmpeg describes it and exits with an error for the missing output.
            var run = await BundledFfmpeg.RunAsync(ffmpeg, ["-hide_banner", "-i", source], cancellationToken);
            var duration = Regex.Match(run.Output, @"Duration: (\d+):(\d{2}):(\d{2}(?:\.\d+)?)");
            if (!duration.Success) return null;
            return new MediaFormat(TimeSpan.FromHours(int.Parse(duration.Groups[1].Value)) + TimeSpan.FromMinutes(int.Parse(duration.Groups[2].Value))
                + TimeSpan.FromSeconds(double.Parse(duration.Groups[3].Value, CultureInfo.InvariantCulture)));
        }

        /// <summary>Writes the video's first frame, 360 pixels wide, as a JPEG at <paramref name="path"/>.</summary>
        public static async Task CreateVideoThumbnailAsync(string source, string path, CancellationToken cancellationToken)
        {
            var ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("找不到随包 ffmpeg，无法生成视频封面。");
            var run = await BundledFfmpeg.RunAsync(ffmpeg,
                ["-hide_banner", "-y", "-i", source, "-frames:v", "1", "-vf", "scale=360:-2", "-q:v", "3", path], cancellationToken);
            if (run.ExitCode != 0 || !File.Exists(path))
                throw new InvalidOperationException("视频封面生成失败：" + run.Output.Trim().Split('\n').LastOrDefault());
        }
    }
}
