/*
 * Checks how reference videos are prepared, using the ffmpeg that BundledFfmpeg locates. The field
 * throws at construction if none is found, which fails each test. One test encodes an AVI with the
 * mpeg4 codec and checks that compatibility inspection flags both its container and its video
 * codec. Preparing that file with a 5 second limit cuts and re-encodes it, while an accepted MP4
 * comes back at its own full path. The other test builds a live photo by appending a clip to a
 * JPEG and extracts the clip again.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

public sealed class ReferenceVideoTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-reference-").FullName;
    private readonly string _ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("ffmpeg is not installed");

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>A too-long clip in another form is cut and re-encoded once; an accepted one is used as it is.</summary>
    [Fact]
    public async Task PreparationCutsAndNormalizesOnlyWhatNeedsIt()
    {
        var avi = Path.Combine(_folder, "source.avi");
        // An 8 second AVI, so the 5 second limit below forces a cut as well as a re-encode.
        var run = await BundledFfmpeg.RunAsync(_ffmpeg, ["-y", "-f", "lavfi", "-i", "testsrc=duration=8:size=160x120:rate=10", "-c:v", "mpeg4", avi], CancellationToken.None);
        Assert.Equal(0, run.ExitCode);
        var report = ReferenceVideoCompatibility.Inspect(avi);
        Assert.Contains(report.Reasons, reason => reason.StartsWith("封装"));
        Assert.Contains(report.Reasons, reason => reason.StartsWith("视频编码"));

        var staging = Path.Combine(_folder, "staging");
        var prepared = await ReferenceVideoPreparation.PrepareAsync(avi, staging, 5, VideoTimestampRepairMode.Auto, null);
        Assert.Equal(5, prepared.DurationSeconds, 0);
        Assert.False(ReferenceVideoCompatibility.NeedsNormalization(prepared.Path));
        // A second preparation of the same source into the same staging folder, under another
        // repair mode, returns a result equal to the first.
        Assert.Equal(prepared, await ReferenceVideoPreparation.PrepareAsync(avi, staging, 5, VideoTimestampRepairMode.AutomaticRepair, null));

        var accepted = await TestMedia.VideoAsync(_folder, 3);
        // A 3 second clip under a 15 second limit needs neither a cut nor a new encoding. Both
        // preparation and NormalizeAsync return the input's full path rather than a copy.
        Assert.Equal(Path.GetFullPath(accepted), (await ReferenceVideoPreparation.PrepareAsync(accepted, staging, 15, VideoTimestampRepairMode.Off, null)).Path);
        Assert.Equal(Path.GetFullPath(accepted), await ReferenceVideoImporter.NormalizeAsync(accepted, CancellationToken.None));
    }

    [Fact]
    public async Task LivePhotoClipIsFoundAfterThePicture()
    {
        var picture = Path.Combine(_folder, "still.jpg");
        await BundledFfmpeg.RunAsync(_ffmpeg, ["-y", "-f", "lavfi", "-i", "color=c=gray:s=64x64", "-frames:v", "1", picture], CancellationToken.None);
        // A plain single-frame JPEG is not a live photo, and extraction returns null with a reason
        // set.
        Assert.False(LivePhotoVideo.IsLivePhoto(picture));
        Assert.Null(LivePhotoVideo.ExtractVideo(picture, out var reason));
        Assert.NotNull(reason);

        var clip = await TestMedia.VideoAsync(_folder, 2);
        var live = Path.Combine(_folder, "live.jpg");
        // The live photo is the JPEG's bytes followed by an MP4's bytes. The extracted file must
        // match the clip byte for byte.
        await File.WriteAllBytesAsync(live, [.. await File.ReadAllBytesAsync(picture), .. await File.ReadAllBytesAsync(clip)]);
        Assert.True(LivePhotoVideo.IsLivePhoto(live));
        var video = LivePhotoVideo.ExtractVideo(live, out _);
        Assert.Equal(await File.ReadAllBytesAsync(clip), await File.ReadAllBytesAsync(video!));
    }
}
