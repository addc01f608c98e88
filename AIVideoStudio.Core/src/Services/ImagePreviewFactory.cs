using System.Collections.Concurrent;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Decodes image files into small previews with SkiaSharp, off the UI thread. Previews that were
/// loaded once are kept, so a page that loads a file ahead of time hands on an image ready to show.
/// </summary>
public static class ImagePreviewFactory
{
    /// <summary>The longest edge of a grid tile's preview.</summary>
    public const int GridLimit = 320;

    private const int ProductPreviewEdge = 1024;
    private const long CacheLimitBytes = 64L * 1024 * 1024;
    private static readonly string[] VideoExtensions = [".mp4", ".mov", ".m4v", ".avi", ".mkv", ".webm"];
    private static readonly ConcurrentDictionary<(string Path, int Edge), (DateTime Written, long Length, ImagePreview Preview)> Cache = new();
    private static long _cachedBytes;

    /// <summary>
    /// The form of a path that the file APIs open: a file: URI becomes its local path, and on
    /// Windows a path past MAX_PATH gets the \\?\ prefix.
    /// </summary>
    public static string NativePath(string path)
    {
        if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(path, UriKind.Absolute, out var uri))
            path = uri.LocalPath;
        if (!OperatingSystem.IsWindows() || path.Length < 260 || path.StartsWith(@"\\?\", StringComparison.Ordinal))
            return path;
        var full = Path.GetFullPath(path);
        return full.StartsWith(@"\\", StringComparison.Ordinal) ? @"\\?\UNC\" + full[2..] : @"\\?\" + full;
    }

    /// <summary>The format that the leading bytes tell, whatever the file name says.</summary>
    public static ImageFormatKind Detect(ReadOnlySpan<byte> data) => data switch
    {
        [0x89, (byte)'P', (byte)'N', (byte)'G', ..] => ImageFormatKind.Png,
        [0xFF, 0xD8, 0xFF, ..] => ImageFormatKind.Jpeg,
        [(byte)'G', (byte)'I', (byte)'F', (byte)'8', ..] => ImageFormatKind.Gif,
        [(byte)'B', (byte)'M', ..] => ImageFormatKind.Bmp,
        [(byte)'R', (byte)'I', (byte)'F', (byte)'F', _, _, _, _, (byte)'W', (byte)'E', (byte)'B', (byte)'P', ..] => ImageFormatKind.WebP,
        _ => ImageFormatKind.Unknown,
    };

    public static Task<ImagePreview> LoadAsync(string path, int maxEdge, CancellationToken ct = default) => LoadAsync(path, maxEdge, ct, null);

    /// <summary>The same, decoding into <paramref name="storage"/> (a <see cref="PreviewConcurrency"/> slot's buffer) when given.</summary>
    public static async Task<ImagePreview> LoadAsync(string path, int maxEdge, CancellationToken ct, PreviewConcurrency.Storage? storage)
    {
        ct.ThrowIfCancellationRequested();
        var native = NativePath(path);
        var key = (native, maxEdge);
        var file = new FileInfo(native);
        if (file.Exists && Cache.TryGetValue(key, out var hit) && hit.Written == file.LastWriteTimeUtc && hit.Length == file.Length)
            return hit.Preview;

        var preview = await Task.Run(() => Load(native, maxEdge, storage), ct).ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        if (preview.Succeeded)
            Remember(key, file, preview);
        return preview;
    }

    public static ImagePreview Load(string path, int maxEdge, PreviewConcurrency.Storage? storage = null)
    {
        try
        {
            var native = NativePath(path);
            if (!File.Exists(native))
                return ImagePreview.Failed("图片文件不存在或已被移动。", "missing: " + path);
            using var codec = SKCodec.Create(native);
            if (codec is null)
                return ImagePreview.Failed("无法识别的图片格式，请换一张 jpg/png。", "unrecognized: " + path);

            var source = codec.Info;
            var scale = Math.Min(1f, Math.Max(1, maxEdge) / (float)Math.Max(source.Width, source.Height));
            // The codec scales JPEG while decoding, so a large photo never has to be decoded whole.
            var decodeSize = codec.GetScaledDimensions(scale);
            var decodeInfo = new SKImageInfo(decodeSize.Width, decodeSize.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var decoded = storage?.Bitmap(decodeInfo) ?? new SKBitmap(decodeInfo);
            var result = codec.GetPixels(decodeInfo, decoded.GetPixels());
            if (result is not (SKCodecResult.Success or SKCodecResult.IncompleteInput))
                return ImagePreview.Failed("图片已损坏，无法预览。", $"decode {result}: " + path);

            var width = Math.Max(1, (int)Math.Round(source.Width * scale));
            var height = Math.Max(1, (int)Math.Round(source.Height * scale));
            using var sized = decoded.Width > width
                ? decoded.Resize(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear))
                : decoded.Copy();
            return new ImagePreview
            {
                Bgra8888 = sized.Bytes,
                Width = sized.Width,
                Height = sized.Height,
                SourceWidth = source.Width,
                SourceHeight = source.Height,
            };
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return ImagePreview.Failed("图片读取失败：" + error.Message, error.GetType().Name + ": " + error.Message);
        }
    }

    private static void Remember((string, int) key, FileInfo file, ImagePreview preview)
    {
        // Past the limit the whole cache is dropped: previews are cheap to decode again.
        if (Interlocked.Add(ref _cachedBytes, preview.Bgra8888!.Length) > CacheLimitBytes)
        {
            Cache.Clear();
            Interlocked.Exchange(ref _cachedBytes, preview.Bgra8888.Length);
        }
        if (Cache.TryRemove(key, out var replaced))
            Interlocked.Add(ref _cachedBytes, -replaced.Preview.Bgra8888!.Length);
        Cache[key] = (file.LastWriteTimeUtc, file.Length, preview);
    }
}
