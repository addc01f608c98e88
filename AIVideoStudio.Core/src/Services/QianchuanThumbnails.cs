using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Small JPEG thumbnails of product images, cached on disk by URL.</summary>
public static class QianchuanThumbnails
{
    private const int MaxSide = 360;

    /// <summary>The cached thumbnail of <paramref name="url"/>, made on first use; null when the image cannot be had.</summary>
    public static async Task<string?> GetAsync(HttpClient http, string url, string cacheDirectory, CancellationToken ct)
    {
        var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)))[..24].ToLowerInvariant();
        var path = Path.Combine(cacheDirectory, name + ".jpg");
        if (File.Exists(path)) return path;
        var work = Path.Combine(cacheDirectory, "tmp-" + Guid.NewGuid().ToString("N"));
        try
        {
            if (await QianchuanImages.DownloadAsync(http, work, url, 1, ct) is not { } original) return null;
            var thumbnail = PackImageNormalizer.ToJpeg(original.Path, work, name, MaxSide, 85);
            File.Move(thumbnail, path, overwrite: true);
            return path;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
        finally
        {
            try { Directory.Delete(work, true); } catch (IOException) { }
        }
    }
}
