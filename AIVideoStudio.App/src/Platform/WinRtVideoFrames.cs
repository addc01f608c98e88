/*
 * Provides video frame extraction that tries the WinRT system decoder first, handing
 * FallbackVideoFrames that decoder, a bundled ffmpeg.exe source when one is found, and a logger.
 * SystemDecoderFrames opens the file as a StorageFile and MediaClip, places it in a
 * MediaComposition, and writes each requested timestamp as a JPEG, returning the written paths.
 * Its duration and size queries block on the WinRT calls and return 0 or a fixed size on failure.
 */
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using AIVideoStudio.Core.Services;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Storage;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// 视频抽帧：先用系统内置解码器(WinRT MediaClip)。
/// </summary>
/// <remarks>
/// 系统解码不可用时退回打包的 ffmpeg.exe。
/// </remarks>
internal sealed class WinRtVideoFrames : FallbackVideoFrames
{
    public WinRtVideoFrames()
        : base(new SystemDecoderFrames(), LocateBundled(), Log)
    {
    }

    /// <summary>
    /// Logger may be null, in which case nothing is written; logging exceptions are swallowed so
    /// they cannot break frame extraction.
    /// </summary>
    private static void Log(string message)
    {
        try { Services.Logger?.Write(message); } catch (Exception) { }
    }

    private static FfmpegVideoFrameSource? LocateBundled()
    {
        // When no ffmpeg.exe is located under the app base directory, null is passed to the base
        // as the second source.
        var ffmpeg = BundledFfmpeg.Locate(AppContext.BaseDirectory, "ffmpeg.exe");
        return ffmpeg is null ? null : new FfmpegVideoFrameSource(ffmpeg);
    }
}

/// <summary>WinRT 视频抽帧：用 MediaClip / MediaComposition 读时长、尺寸并抽帧。</summary>
internal sealed class SystemDecoderFrames : IVideoFrameSource
{
    public double GetDurationSeconds(string videoPath)
    {
        try
        {
            var file = StorageFile.GetFileFromPathAsync(Path.GetFullPath(videoPath)).AsTask().GetAwaiter().GetResult();
            var clip = MediaClip.CreateFromFileAsync(file).AsTask().GetAwaiter().GetResult();
            return clip.OriginalDuration.TotalSeconds;
        }
        catch (Exception) { return 0; }
    }

    public (int Width, int Height) GetFrameSize(string videoPath)
    {
        try
        {
            var file = StorageFile.GetFileFromPathAsync(Path.GetFullPath(videoPath)).AsTask().GetAwaiter().GetResult();
            var clip = MediaClip.CreateFromFileAsync(file).AsTask().GetAwaiter().GetResult();
            var properties = clip.GetVideoEncodingProperties();
            if (properties is { Width: > 0, Height: > 0 })
            {
                return ((int)properties.Width, (int)properties.Height);
            }
        }
        catch (Exception) { }

        // Reached when the clip cannot be opened or reports a zero width or height; thumbnails
        // then use this fixed size.
        return (1280, 1280);
    }

    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Each character invalid in a file name becomes an underscore, so "a:b" becomes "a_b".
        return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }

    public async Task<IReadOnlyList<string>> ExtractAsync(
        string videoPath,
        string outputDirectory,
        IReadOnlyList<double> seconds,
        CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(outputDirectory);
        var file = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(videoPath));
        var clip = await MediaClip.CreateFromFileAsync(file);
        var composition = new MediaComposition();
        composition.Clips.Add(clip);

        // GetFrameSize reopens the file synchronously, so thumbnails use the clip's native size or
        // the fixed fallback.
        var (width, height) = GetFrameSize(videoPath);
        var duration = composition.Duration.TotalSeconds;
        var folder = await StorageFolder.GetFolderFromPathAsync(Path.GetFullPath(outputDirectory));
        var baseName = SanitizeFileName(Path.GetFileNameWithoutExtension(videoPath));
        var results = new List<string>();

        for (var index = 0; index < seconds.Count; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Out-of-range timestamps are skipped, not clamped, so the result can be shorter than
            // seconds. Example: for a 0.4 s clip, the 0.5 s request from the thumbnail cache
            // yields an empty list.
            if (seconds[index] < 0 || seconds[index] >= duration)
            {
                continue;
            }

            var stream = await composition.GetThumbnailAsync(
                TimeSpan.FromSeconds(seconds[index]), width, height, VideoFramePrecision.NearestFrame);
            if (stream is null)
            {
                continue;
            }

            using (stream)
            {
                var decoder = await BitmapDecoder.CreateAsync(stream);
                using var bitmap = await decoder.GetSoftwareBitmapAsync();
                // Names combine the 1-based request index and the timestamp; index 0 at 0.5 s
                // gives frame-01-t0.5s.jpg. ReplaceExisting overwrites an earlier file with the
                // same name.
                var fileName = $"frame-{index + 1:00}-t{seconds[index]:0.0}s.jpg";
                var target = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                using var output = await target.OpenAsync(FileAccessMode.ReadWrite);
                var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, output);
                encoder.SetSoftwareBitmap(bitmap);
                await encoder.FlushAsync();
                results.Add(target.Path);
            }
        }

        return results;
    }
}
