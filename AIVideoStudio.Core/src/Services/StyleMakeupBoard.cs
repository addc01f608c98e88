/*
 * Renders a makeup colour board to a PNG with SkiaSharp. Render decodes the face and an optional
 * head and sizes the board from them and the wrapped description. Fit then scales each image into
 * its 512-pixel panel, Palette samples the face for up to five averaged colours drawn as a
 * full-width strip, and the text goes beneath. Any failure is logged with the face's file name and
 * returns null.
 */
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Draws a style's makeup colour board: the made-up face, the head it was cut from beside it, the
/// face's main colours as swatches and the makeup description under them.
/// </summary>
public static class StyleMakeupBoard
{
    private const int Panel = 512, SwatchHeight = 96, LineHeight = 30, Swatches = 5;

    /// <summary>The board as a PNG at <paramref name="output"/>; null when the face cannot be read.</summary>
    public static string? Render(string face, string output, Action<string>? log, string? head = null, string? description = null)
    {
        try
        {
            using var faceBitmap = SKBitmap.Decode(face) ?? throw new InvalidOperationException("妆容裁图无法解码。");
            // A blank head, or one naming the face's own file, gives a single-panel board, as does
            // a head that fails to decode.
            using var headBitmap = string.IsNullOrWhiteSpace(head) || head == face ? null : SKBitmap.Decode(head);
            // Cut into fixed 36-character chunks, not at word breaks, and anything past four lines
            // is dropped.
            var lines = Wrap(description?.Trim() ?? "", 36).Take(4).ToArray();
            // With a head and two lines, the board is 1024 by 512+96+60 = 668 pixels.
            using var board = new SKBitmap((headBitmap is null ? 1 : 2) * Panel, Panel + SwatchHeight + lines.Length * LineHeight);
            using (var canvas = new SKCanvas(board))
            {
                canvas.Clear(SKColors.White);
                Fit(canvas, faceBitmap, 0);
                if (headBitmap is not null) Fit(canvas, headBitmap, Panel);
                var colors = Palette(faceBitmap);
                // The swatches share the whole board width, so five on a 1024-wide board are 204.8
                // pixels each.
                var width = (float)board.Width / Math.Max(1, colors.Count);
                for (var i = 0; i < colors.Count; i++)
                {
                    using var swatch = new SKPaint { Color = colors[i] };
                    canvas.DrawRect(i * width, Panel, width, SwatchHeight, swatch);
                }
                using var font = new SKFont(SKTypeface.Default, 22);
                using var ink = new SKPaint { Color = SKColors.Black, IsAntialias = true };
                // Each baseline sits 8 pixels above the bottom of its 30-pixel row, so the first
                // is at 512+96+30-8 = 630.
                for (var i = 0; i < lines.Length; i++)
                    canvas.DrawText(lines[i], 12, Panel + SwatchHeight + (i + 1) * LineHeight - 8, font, ink);
            }
            using var data = board.Encode(SKEncodedImageFormat.Png, 100);
            return ImageFiles.Save(data, output);
        }
        catch (Exception ex)
        {
            log?.Invoke($"妆发色板：{Path.GetFileName(face)} 生成失败：{ex.Message}");
            return null;
        }
    }

    private static void Fit(SKCanvas canvas, SKBitmap bitmap, int left)
    {
        // Fits the image inside the square and keeps its aspect: 1024x768 scales by 0.5 to 512x384
        // and is centred 64 pixels down.
        var scale = Math.Min((float)Panel / bitmap.Width, (float)Panel / bitmap.Height);
        float w = bitmap.Width * scale, h = bitmap.Height * scale;
        using var image = SKImage.FromBitmap(bitmap);
        canvas.DrawImage(image, SKRect.Create(left + (Panel - w) / 2, (Panel - h) / 2, w, h),
            new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
    }

    /// <summary>The most frequent colours, counted in coarse steps so near shades fall together.</summary>
    private static IReadOnlyList<SKColor> Palette(SKBitmap bitmap)
    {
        // Samples about 128 pixels along the longer side, so a 2000-pixel face is read every 15th
        // pixel.
        var step = Math.Max(1, Math.Max(bitmap.Width, bitmap.Height) / 128);
        var buckets = new Dictionary<int, (long R, long G, long B, int Count)>();
        for (var y = 0; y < bitmap.Height; y += step)
        for (var x = 0; x < bitmap.Width; x += step)
        {
            var c = bitmap.GetPixel(x, y);
            // The top three bits of each channel give 512 buckets. The channel sums make each
            // swatch the average of its real pixels.
            var key = (c.Red >> 5) << 6 | (c.Green >> 5) << 3 | c.Blue >> 5;
            var (r, g, b, n) = buckets.GetValueOrDefault(key);
            buckets[key] = (r + c.Red, g + c.Green, b + c.Blue, n + 1);
        }
        return buckets.Values.OrderByDescending(v => v.Count).Take(Swatches)
            .Select(v => new SKColor((byte)(v.R / v.Count), (byte)(v.G / v.Count), (byte)(v.B / v.Count))).ToArray();
    }

    private static IEnumerable<string> Wrap(string text, int width)
    {
        for (var i = 0; i < text.Length; i += width) yield return text.Substring(i, Math.Min(width, text.Length - i));
    }
}
