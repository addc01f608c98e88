using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Makes images fit for upload or analysis. A file that already fits is returned as it is;
/// otherwise an upright JPEG is written to the target path plus ".jpg".
/// </summary>
public static class ImageCompressor
{
    public sealed record Result(string Path, long ResultBytes);

    private const int Quality = 90;
    private const int ModelLibraryMaxSide = 2048;
    // Below this long side a file over the byte limit is kept rather than shrunk further.
    private const int SmallestSide = 320;
    private static readonly int[] Qualities = [90, 80, 70, 60];

    public static string PrepareForAnalysis(string sourcePath, string targetBase, Action<string>? log = null, int maxSide = 1280) =>
        Prepare(sourcePath, targetBase, maxSide, log);

    public static string PrepareOotdInput(string sourcePath, string targetBase, Action<string>? log, int maxLongSide) =>
        Prepare(sourcePath, targetBase, maxLongSide, log);

    public static string PrepareForPrintCenter(string sourcePath, string targetBase, int maxSide) =>
        Prepare(sourcePath, targetBase, maxSide, null);

    public static string PrepareForModelLibrary(string sourcePath, string targetBase, Action<string>? log) =>
        Prepare(sourcePath, targetBase, ModelLibraryMaxSide, log);

    public static string PrepareBackgroundPlate(string sourcePath, string targetBase, int maxSide, Action<string>? log) =>
        Prepare(sourcePath, targetBase, maxSide, log);

    /// <summary>
    /// Keeps an upright JPEG that is within both limits; anything else is re-encoded, lowering the
    /// quality and then the size until the file is at most <paramref name="maxFileBytes"/>.
    /// </summary>
    public static Result CompressIfNeeded(string sourcePath, string targetBase, Action<string>? log, long maxFileBytes, int maxLongSideOverride)
    {
        var length = new FileInfo(sourcePath).Length;
        if (length <= maxFileBytes && ImageFiles.IsUsable(sourcePath, maxLongSideOverride, jpegOnly: true))
            return new Result(sourcePath, length);

        var bitmap = ImageFiles.LoadUpright(sourcePath, maxLongSideOverride);
        try
        {
            while (true)
            {
                var smallest = Math.Max(bitmap.Width, bitmap.Height) <= SmallestSide;
                foreach (var quality in Qualities)
                {
                    using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality);
                    if (data.Size > maxFileBytes && !(smallest && quality == Qualities[^1])) continue;
                    var target = ImageFiles.Save(data, targetBase + ".jpg");
                    log?.Invoke($"{Path.GetFileName(sourcePath)} 压缩为 {bitmap.Width}×{bitmap.Height} JPEG（质量 {quality}，{data.Size / 1024} KB）。");
                    return new Result(target, data.Size);
                }
                var smaller = ImageFiles.Resize(bitmap, 0.75);
                bitmap.Dispose();
                bitmap = smaller;
            }
        }
        finally
        {
            bitmap.Dispose();
        }
    }

    private static string Prepare(string sourcePath, string targetBase, int maxSide, Action<string>? log)
    {
        if (ImageFiles.IsUsable(sourcePath, maxSide)) return sourcePath;
        using var bitmap = ImageFiles.LoadUpright(sourcePath, maxSide);
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, Quality);
        var target = ImageFiles.Save(data, targetBase + ".jpg");
        log?.Invoke($"{Path.GetFileName(sourcePath)} 转为 {bitmap.Width}×{bitmap.Height} JPEG（{data.Size / 1024} KB）。");
        return target;
    }
}
