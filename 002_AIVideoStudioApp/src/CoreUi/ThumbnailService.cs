using AIVideoStudio.App.Platform;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace AIVideoStudio.Core.Services;

/// <summary>Preview images for local media files.</summary>
public static class ThumbnailService
{
    private const uint ShellThumbnailSize = 320;

    /// <summary>
    /// With a size: the picture itself, or a video's poster frame, decoded at that width. Without
    /// one: the system's thumbnail of the file, which also covers videos the decoder cannot read.
    /// </summary>
    public static async Task<ImageSource> ThumbnailAsync(string path, CancellationToken token, int width = 0, int height = 0)
    {
        if (width > 0 && height > 0)
        {
            var picture = IsVideo(path)
                ? await VideoThumbnailCache.GetOrExtractAsync(path, token) ?? throw new InvalidOperationException("视频抽帧失败。")
                : path;
            return await LocalBitmap.LoadAsync(picture, width, token);
        }

        var file = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(path));
        using var thumbnail = await file.GetThumbnailAsync(ThumbnailMode.SingleItem, ShellThumbnailSize);
        token.ThrowIfCancellationRequested();
        var bitmap = new BitmapImage();
        await bitmap.SetSourceAsync(thumbnail);
        return bitmap;
    }

    private static bool IsVideo(string path) =>
        Path.GetExtension(path).ToLowerInvariant() is ".mp4" or ".mov" or ".m4v" or ".avi" or ".mkv" or ".webm" or ".wmv";
}
