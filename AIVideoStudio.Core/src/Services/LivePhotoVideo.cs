using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// A live (motion) photo is a JPEG with its short MP4 clip appended after the picture; the clip
/// starts at the box header just before the first "ftyp" that follows the JPEG's end marker.
/// </summary>
public static class LivePhotoVideo
{
    public static bool IsLivePhoto(string path) => VideoOffset(path) >= 0;

    /// <summary>The clip written to a file of its own, or null with the reason.</summary>
    public static string? ExtractVideo(string jpgPath, out string? reason)
    {
        reason = null;
        var offset = VideoOffset(jpgPath);
        if (offset < 0)
        {
            reason = File.Exists(jpgPath) ? "这张图里没有实况视频。" : "图片文件不存在。";
            return null;
        }
        var bytes = File.ReadAllBytes(jpgPath);
        var folder = Path.Combine(AppPaths.TempDir, "live-photo");
        Directory.CreateDirectory(folder);
        var target = Path.Combine(folder, Convert.ToHexString(SHA256.HashData(bytes))[..16].ToLowerInvariant() + ".mp4");
        if (!File.Exists(target)) File.WriteAllBytes(target, bytes[(int)offset..]);
        return target;
    }

    private static long VideoOffset(string path)
    {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (extension is not (".jpg" or ".jpeg") || !File.Exists(path)) return -1;
        var bytes = File.ReadAllBytes(path);
        if (bytes.Length < 4 || bytes[0] != 0xFF || bytes[1] != 0xD8) return -1;
        var end = bytes.AsSpan().IndexOf([(byte)0xFF, (byte)0xD9]);
        if (end < 0) return -1;
        var ftyp = bytes.AsSpan(end).IndexOf("ftyp"u8);
        return ftyp >= 4 ? end + ftyp - 4 : -1;
    }
}
