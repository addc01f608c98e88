/*
 * Makes a 2.5-second clip with the bundled ffmpeg, then checks that FfmpegService reads its
 * duration through the audio-format probe and writes a poster image from it. A missing input makes
 * the thumbnail call throw InvalidOperationException.
 */
using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.Tests.Media;

/// <summary>A subaccount's video task shows a poster and its length, both read by ffmpeg (SubaccountsPage).</summary>
public sealed class SubaccountTaskMediaTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-subaccount-media-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task AVideoGetsItsLengthAndAFirstFramePoster()
    {
        var clip = Path.Combine(_folder, "clip.mp4");
        // The lavfi testsrc source makes a 320×240, 25 fps, 2.5 s pattern with no input file; -y
        // overwrites, and -v error keeps the output to errors.
        var made = await BundledFfmpeg.RunAsync(BundledFfmpeg.Locate()!,
            ["-y", "-v", "error", "-f", "lavfi", "-i", "testsrc=s=320x240:r=25:d=2.5", "-pix_fmt", "yuv420p", clip], CancellationToken.None);
        // The output is passed as the message, so a failed encode shows ffmpeg's own error.
        Assert.True(made.ExitCode == 0, made.Output);

        var format = await FfmpegService.ProbeAudioFormatAsync(clip, CancellationToken.None);
        // The ±0.1 s window allows for rounding of the 2.5 s length in the container.
        Assert.InRange(format!.Duration!.Value.TotalSeconds, 2.4, 2.6);

        var poster = Path.Combine(_folder, "poster.jpg");
        await FfmpegService.CreateVideoThumbnailAsync(clip, poster, CancellationToken.None);
        // More than 512 bytes shows that real image data was written, not an empty file.
        Assert.True(new FileInfo(poster).Length > 512);
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            FfmpegService.CreateVideoThumbnailAsync(Path.Combine(_folder, "missing.mp4"), Path.Combine(_folder, "none.jpg"), CancellationToken.None));
    }
}
