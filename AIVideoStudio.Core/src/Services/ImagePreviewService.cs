using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Keeps downloaded originals in a cache folder, one file per key, so an original is fetched once.</summary>
public static class ImagePreviewService
{
    public static async Task<string> DownloadOriginalAsync(
        string cacheDirectory, string key, CancellationToken ct, Func<CancellationToken, Task<byte[]>> download)
    {
        // Keys may hold any characters, so the file is named by the key's hash.
        var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..32];
        Directory.CreateDirectory(cacheDirectory);
        if (Directory.EnumerateFiles(cacheDirectory, name + ".*").FirstOrDefault() is { } cached)
            return cached;

        var data = await download(ct).ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        var path = Path.Combine(cacheDirectory, name + Extension(data));
        var temp = Path.Combine(cacheDirectory, "~" + Guid.NewGuid().ToString("N") + ".part");
        try
        {
            await File.WriteAllBytesAsync(temp, data, ct).ConfigureAwait(false);
            File.Move(temp, path, overwrite: true);
        }
        finally
        {
            File.Delete(temp);
        }
        return path;
    }

    private static string Extension(byte[] data) => ImagePreviewFactory.Detect(data) switch
    {
        ImageFormatKind.Jpeg => ".jpg",
        ImageFormatKind.WebP => ".webp",
        ImageFormatKind.Gif => ".gif",
        ImageFormatKind.Bmp => ".bmp",
        ImageFormatKind.Png => ".png",
        _ => throw new InvalidDataException("下载的原图不是可识别的图片。"),
    };
}
