/*
 * Maps a video file to a per-video poster folder and returns the first file found there,
 * extracting one frame at 0.5 s through WinRtVideoFrames when the folder is missing or empty. Any
 * exception in either lookup yields null rather than propagating.
 */
using System.Security.Cryptography;
using System.Text;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// 视频海报缓存：视频文件 → 16 位短哈希 → RootDirectory/video-thumbs/&lt;hash&gt;/ 下的第一张
/// 已提取海报，没有就解码 0.5 秒处一帧落盘。
/// </summary>
internal static class VideoThumbnailCache
{
    /// <summary>
    /// The key changes whenever the file's name, size or last-write time changes, so an edited file
    /// gets a different folder; only the first 16 hex characters of the SHA-256 digest are kept.
    /// </summary>
    public static string Key(string videoPath)
    {
        var info = new FileInfo(videoPath);
        var seed = $"{info.Name}|{info.Length}|{info.LastWriteTimeUtc.Ticks}";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)))[..16];
    }

    public static string DirectoryFor(string videoPath) => Path.Combine(AppPaths.RootDirectory, "video-thumbs", Key(videoPath));

    /// <summary>不解码视频：只看磁盘上有没有已经做好的海报文件。</summary>
    public static string? CachedPosterPath(string videoPath)
    {
        try
        {
            var directory = DirectoryFor(videoPath);
            return Directory.Exists(directory) ? Directory.EnumerateFiles(directory).FirstOrDefault() : null;
        }
        catch { return null; }
    }

    public static async Task<string?> GetOrExtractAsync(string videoPath, CancellationToken token = default)
    {
        try
        {
            var directory = DirectoryFor(videoPath);
            if (Directory.Exists(directory) && Directory.EnumerateFiles(directory).FirstOrDefault() is { } cached)
            {
                return cached;
            }

            var frames = await new WinRtVideoFrames().ExtractAsync(videoPath, directory, [0.5], token).ConfigureAwait(false);
            return frames.Count > 0 ? frames[0] : null;
        }
        catch { return null; }
    }
}
