using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

/// <summary>Short clips made with ffmpeg for the video tests.</summary>
internal static class TestMedia
{
    /// <summary>A 160x120 clip with a tone on its audio track.</summary>
    public static async Task<string> VideoAsync(string folder, double seconds, string name = "reference.mp4")
    {
        var ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("ffmpeg is not installed");
        var path = Path.Combine(folder, name);
        var run = await BundledFfmpeg.RunAsync(ffmpeg,
        [
            "-y", "-f", "lavfi", "-i", $"testsrc=duration={seconds}:size=160x120:rate=10",
            "-f", "lavfi", "-i", $"sine=frequency=440:duration={seconds}",
            "-pix_fmt", "yuv420p", "-c:v", "libx264", "-c:a", "aac", "-shortest", path
        ], CancellationToken.None);
        Assert.True(run.Started && run.ExitCode == 0, run.Output);
        return path;
    }
}
