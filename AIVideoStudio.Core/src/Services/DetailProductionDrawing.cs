using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>The SkiaSharp drawing that detail pages, footers and main images share.</summary>
internal static class DetailProductionDrawing
{
    /// <summary>A typeface that has Chinese glyphs where the system has one.</summary>
    public static SKTypeface Typeface { get; } = SKFontManager.Default.MatchCharacter('中') ?? SKTypeface.Default;

    public static SKFont Font(float size) => new(Typeface, size);

    public static SKPaint Paint(SKColor color) => new() { Color = color, IsAntialias = true };

    /// <summary>Breaks <paramref name="text"/> into lines no wider than <paramref name="width"/>, character by character.</summary>
    public static IReadOnlyList<string> Wrap(string text, SKFont font, float width)
    {
        var lines = new List<string>();
        foreach (var paragraph in text.Split('\n'))
        {
            var line = "";
            foreach (var ch in paragraph)
            {
                if (line.Length > 0 && font.MeasureText(line + ch) > width) { lines.Add(line); line = ""; }
                line += ch;
            }
            lines.Add(line);
        }
        return lines;
    }

    /// <summary>Draws <paramref name="image"/> scaled to fit inside <paramref name="frame"/>, centred.</summary>
    public static void DrawContained(SKCanvas canvas, SKBitmap image, SKRect frame)
    {
        var scale = Math.Min(frame.Width / image.Width, frame.Height / image.Height);
        float w = image.Width * scale, h = image.Height * scale;
        var target = SKRect.Create(frame.MidX - w / 2, frame.MidY - h / 2, w, h);
        using var picture = SKImage.FromBitmap(image);
        canvas.DrawImage(picture, target, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
    }

    /// <summary>
    /// Draws <paramref name="image"/> scaled to fill <paramref name="frame"/>, cut to it: centred, or
    /// from its top when <paramref name="centre"/> is false.
    /// </summary>
    public static void DrawCovering(SKCanvas canvas, SKBitmap image, SKRect frame, bool centre)
    {
        var scale = Math.Max(frame.Width / image.Width, frame.Height / image.Height);
        float w = image.Width * scale, h = image.Height * scale;
        using var picture = SKImage.FromBitmap(image);
        canvas.Save();
        canvas.ClipRect(frame);
        canvas.DrawImage(picture, SKRect.Create(frame.MidX - w / 2, centre ? frame.MidY - h / 2 : frame.Top, w, h), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        canvas.Restore();
    }

    public static SKBitmap Load(string path, int maxSide = 2048) => ImageFiles.LoadUpright(path, maxSide);

    /// <summary>Loads a PNG keeping its transparency (logos), scaled so the long side is at most <paramref name="maxSide"/>.</summary>
    public static SKBitmap LoadWithAlpha(string path, int maxSide = 1024)
    {
        var bitmap = SKBitmap.Decode(path) ?? throw new InvalidDataException("图片解码失败：" + Path.GetFileName(path));
        var scale = Math.Min(1.0, (double)maxSide / Math.Max(bitmap.Width, bitmap.Height));
        if (scale >= 1) return bitmap;
        using (bitmap) return ImageFiles.Resize(bitmap, scale);
    }

    public static string SavePng(SKBitmap bitmap, string path)
    {
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return ImageFiles.Save(data, path);
    }

    public static SKColor Color(string hex) => SKColor.TryParse(hex, out var color) ? color : SKColors.White;
}
