/*
 * Decodes a local image file into a XAML bitmap, optionally scaled to a given width, and checks
 * for cancellation both before opening the file and after decoding.
 */
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// 本地图片/视频封面解码到 <see cref="BitmapImage"/>。
/// </summary>
internal static class LocalBitmap
{
    /// <param name="decodeWidth">大于 0 时限制解码宽度（略降内存，列表缩略图适用）；0 为原生大小。</param>
    public static async Task<BitmapImage> LoadAsync(string path, int decodeWidth = 0, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        using var stream = File.OpenRead(path);
        using var randomAccessStream = stream.AsRandomAccessStream();
        var bitmap = new BitmapImage();
        if (decodeWidth > 0)
        {
            bitmap.DecodePixelWidth = decodeWidth;
        }

        await bitmap.SetSourceAsync(randomAccessStream);
        // The token is not passed to SetSourceAsync, so a cancel that arrives during decoding is
        // only noticed here, and the decoded bitmap is thrown away.
        ct.ThrowIfCancellationRequested();
        return bitmap;
    }
}
