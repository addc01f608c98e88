using System.Globalization;

namespace AIVideoStudio.Core.Services;

/// <summary>Video length, size and frames read with the ffmpeg program at the given path.</summary>
public sealed class FfmpegVideoFrameSource : IVideoFrameSource
{
    private readonly string _ffmpeg;

    public FfmpegVideoFrameSource(string ffmpegPath)
    {
        _ffmpeg = ffmpegPath;
    }

    public double GetDurationSeconds(string videoPath)
    {
        try
        {
            return MediaProbe.Probe(_ffmpeg, videoPath).DurationSeconds;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public (int Width, int Height) GetFrameSize(string videoPath)
    {
        var media = MediaProbe.Probe(_ffmpeg, videoPath);
        return (media.Width, media.Height);
    }

    /// <summary>Names the frames as the system decoder does: "frame-02-t2.5s.jpg" for the second time.</summary>
    public async Task<IReadOnlyList<string>> ExtractAsync(
        string videoPath,
        string outputDirectory,
        IReadOnlyList<double> seconds,
        CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(outputDirectory);
        var duration = MediaProbe.Probe(_ffmpeg, videoPath).DurationSeconds;
        var results = new List<string>();
        for (var index = 0; index < seconds.Count; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (seconds[index] < 0 || seconds[index] >= duration) continue;
            var target = Path.Combine(outputDirectory, $"frame-{index + 1:00}-t{seconds[index]:0.0}s.jpg");
            var run = await BundledFfmpeg.RunAsync(_ffmpeg,
            [
                "-y", "-hide_banner", "-loglevel", "error",
                "-ss", seconds[index].ToString("0.###", CultureInfo.InvariantCulture), "-i", videoPath,
                "-frames:v", "1", "-q:v", "2", target
            ], cancellationToken).ConfigureAwait(false);
            if (!run.Started || run.ExitCode != 0)
                throw new InvalidOperationException($"ffmpeg 抽帧失败（{seconds[index]:0.0}s）：{run.Output.Trim()}");
            // Just before the end ffmpeg can find no frame; that time is skipped like one past it.
            if (File.Exists(target)) results.Add(target);
        }
        return results;
    }
}
