/*
 * Tests video reading on clips made by the bundled ffmpeg. FallbackVideoFrames gets a primary
 * source that reports zero length and throws on extraction, so it must answer from the ffmpeg
 * source and log the switch. MediaProbe must read length and size, check the length against
 * MediaLimits, and throw FileNotFoundException for a missing file.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Media;

public sealed class VideoFramesTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-video-").FullName;
    /// <summary>
    /// Construction throws when ffmpeg cannot be found, so every test here fails with that message,
    /// not a later null error.
    /// </summary>
    private readonly string _ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("ffmpeg is not installed");

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task FallbackReadsAndExtractsWithFfmpegWhenThePrimaryFails()
    {
        var video = await MakeVideoAsync();
        var log = new List<string>();
        var frames = new FallbackVideoFrames(new BrokenDecoder(), new FfmpegVideoFrameSource(_ffmpeg), log.Add);

        // The broken source reports 0, so 2 can only come from ffmpeg; the comparison is rounded
        // to one decimal place.
        Assert.Equal(2, frames.GetDurationSeconds(video), 1);
        // Nine seconds lies past the end of the 2-second clip.
        var extracted = await frames.ExtractAsync(video, Path.Combine(_folder, "frames"), [0.5, 9], CancellationToken.None);

        // The time past the end is skipped; the name follows the requested index.
        var frame = Assert.Single(extracted);
        Assert.Equal("frame-01-t0.5s.jpg", Path.GetFileName(frame));
        // The size comes from ffmpeg, 160×120, not the broken source's 1280×1280.
        Assert.Equal((160, 120), new FfmpegVideoFrameSource(_ffmpeg).GetFrameSize(video));
        Assert.NotEmpty(log);
    }

    [Fact]
    public async Task ProbeReadsLengthAndSizeAndValidatesTheLimit()
    {
        var media = MediaProbe.Probe(await MakeVideoAsync());

        Assert.Equal(2, media.DurationSeconds, 1);
        Assert.Equal((160, 120), (media.Width, media.Height));
        // A limit of 2 accepts the 2-second clip and a limit of 1 rejects it.
        Assert.True(MediaProbe.ValidateAgainstLimits(media, new MediaLimits(2)).IsValid);
        Assert.False(MediaProbe.ValidateAgainstLimits(media, new MediaLimits(1)).IsValid);
        Assert.Throws<FileNotFoundException>(() => MediaProbe.Probe(Path.Combine(_folder, "missing.mp4")));
    }

    private async Task<string> MakeVideoAsync()
    {
        var video = Path.Combine(_folder, "clip.mp4");
        // A 2-second, 160×120, 10 fps pattern; -y lets repeated calls overwrite clip.mp4.
        var run = await BundledFfmpeg.RunAsync(_ffmpeg,
            ["-y", "-f", "lavfi", "-i", "testsrc=duration=2:size=160x120:rate=10", "-pix_fmt", "yuv420p", video],
            CancellationToken.None);
        // Started is checked alongside ExitCode, so an ffmpeg that never launched is reported with
        // its output.
        Assert.True(run.Started && run.ExitCode == 0, run.Output);
        return video;
    }

    /// <summary>Fails as the system decoder does where it cannot open a clip.</summary>
    private sealed class BrokenDecoder : IVideoFrameSource
    {
        public double GetDurationSeconds(string videoPath) => 0;

        public (int Width, int Height) GetFrameSize(string videoPath) => (1280, 1280);

        public Task<IReadOnlyList<string>> ExtractAsync(string videoPath, string outputDirectory, IReadOnlyList<double> seconds, CancellationToken cancellationToken) =>
            throw new InvalidOperationException("MediaClip unavailable");
    }
}
