/*
 * SkiaSharp helpers shared by the image preparers: IsUsable tells whether a file can go on
 * unchanged, LoadUpright decodes, shrinks and turns it upright into an opaque bitmap, Resize
 * scales it, and Save writes encoded bytes, creating the folder.
 */
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>The SkiaSharp decoding and saving that the image preparers share.</summary>
internal static class ImageFiles
{
    /// <summary>A JPEG (or PNG, unless <paramref name="jpegOnly"/>) stored upright whose long side fits.</summary>
    public static bool IsUsable(string path, int maxSide, bool jpegOnly = false)
    {
        // No pixels are decoded here; an unrecognised file gives a null codec and so false.
        using var codec = SKCodec.Create(path);
        return codec is not null
            && (codec.EncodedFormat == SKEncodedImageFormat.Jpeg || !jpegOnly && codec.EncodedFormat == SKEncodedImageFormat.Png)
            && codec.EncodedOrigin == SKEncodedOrigin.TopLeft
            && Math.Max(codec.Info.Width, codec.Info.Height) <= maxSide;
    }

    /// <summary>
    /// Decodes with the EXIF orientation applied (a re-encoded file loses that tag) and any
    /// transparency on white, scaled down so the long side is at most <paramref name="maxSide"/>.
    /// </summary>
    public static SKBitmap LoadUpright(string path, int maxSide)
    {
        using var codec = SKCodec.Create(path) ?? throw new InvalidOperationException("无法识别的图片：" + Path.GetFileName(path));
        using var raw = SKBitmap.Decode(codec) ?? throw new InvalidOperationException("图片解码失败：" + Path.GetFileName(path));
        // Scaling happens before turning, on the stored size. For example, a 4000×3000 file with
        // maxSide 1280 gets scale 0.32 and becomes 1280×960, while a smaller image keeps scale 1
        // and is not resized.
        var scale = Math.Min(1.0, (double)maxSide / Math.Max(raw.Width, raw.Height));
        using var scaled = scale < 1 ? Resize(raw, scale) : null;
        var source = scaled ?? raw;
        float w = source.Width, h = source.Height;
        // Each matrix maps stored pixels onto the upright canvas for its EXIF origin; the
        // translations use the scaled w and h so the flipped or turned image lands inside the
        // result.
        var matrix = codec.EncodedOrigin switch
        {
            SKEncodedOrigin.TopRight => new SKMatrix(-1, 0, w, 0, 1, 0, 0, 0, 1),
            SKEncodedOrigin.BottomRight => new SKMatrix(-1, 0, w, 0, -1, h, 0, 0, 1),
            SKEncodedOrigin.BottomLeft => new SKMatrix(1, 0, 0, 0, -1, h, 0, 0, 1),
            SKEncodedOrigin.LeftTop => new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1),
            SKEncodedOrigin.RightTop => new SKMatrix(0, -1, h, 1, 0, 0, 0, 0, 1),
            SKEncodedOrigin.RightBottom => new SKMatrix(0, -1, h, -1, 0, w, 0, 0, 1),
            SKEncodedOrigin.LeftBottom => new SKMatrix(0, 1, 0, -1, 0, w, 0, 0, 1),
            _ => SKMatrix.Identity,
        };
        // The four origins from LeftTop onward swap axes, so the result's width and height are
        // exchanged.
        var turned = codec.EncodedOrigin >= SKEncodedOrigin.LeftTop;
        var result = new SKBitmap(turned ? source.Height : source.Width, turned ? source.Width : source.Height,
            SKColorType.Rgba8888, SKAlphaType.Opaque);
        using var canvas = new SKCanvas(result);
        // White is painted first so that any transparent pixels end up on white in the opaque
        // result.
        canvas.Clear(SKColors.White);
        canvas.SetMatrix(matrix);
        canvas.DrawBitmap(source, 0, 0);
        return result;
    }

    /// <summary>
    /// Each side is rounded and kept at least 1 pixel; a failed resize throws instead of returning
    /// null.
    /// </summary>
    public static SKBitmap Resize(SKBitmap bitmap, double scale) =>
        bitmap.Resize(
            new SKImageInfo(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale))),
            new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear))
        ?? throw new InvalidOperationException("图片缩放失败。");

    public static string Save(SKData data, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var stream = File.Create(path);
        data.SaveTo(stream);
        return path;
    }
}
