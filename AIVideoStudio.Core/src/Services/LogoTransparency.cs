using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>Turns a logo on a white or light background into a PNG with a transparent background.</summary>
public static class LogoTransparency
{
    private const int Opaque = 200, Clear = 245;

    /// <summary>
    /// Pixels whose darkest channel is at least 245 become transparent and those between 200 and
    /// 245 fade, so anti-aliased edges stay smooth; the result is cropped to what is left.
    /// </summary>
    public static void RemoveLightBackground(string sourcePath, string targetPath)
    {
        using var source = ImageFiles.LoadUpright(sourcePath, 2048);
        using var result = new SKBitmap(source.Width, source.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        int left = source.Width, top = source.Height, right = -1, bottom = -1;
        for (var y = 0; y < source.Height; y++)
            for (var x = 0; x < source.Width; x++)
            {
                var pixel = source.GetPixel(x, y);
                var lightest = Math.Min(pixel.Red, Math.Min(pixel.Green, pixel.Blue));
                var keep = lightest <= Opaque ? 1.0 : lightest >= Clear ? 0.0 : (Clear - lightest) / (double)(Clear - Opaque);
                var alpha = (byte)Math.Round(pixel.Alpha * keep);
                result.SetPixel(x, y, pixel.WithAlpha(alpha));
                if (alpha == 0) continue;
                left = Math.Min(left, x); top = Math.Min(top, y); right = Math.Max(right, x); bottom = Math.Max(bottom, y);
            }
        if (right < 0) throw new InvalidDataException("Logo 去底后没有剩下内容，请换一张深色 Logo。");
        using var cropped = new SKBitmap();
        result.ExtractSubset(cropped, new SKRectI(left, top, right + 1, bottom + 1));
        using var image = SKImage.FromBitmap(cropped);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        ImageFiles.Save(data, targetPath);
    }
}
