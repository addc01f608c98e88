/*
 * Lays the pictures out in a near-square grid on a white board, scales each to fit and centres it
 * in a 600-pixel cell, draws an optional caption strip under each cell, and saves the board as a
 * JPEG at quality 92.
 */
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>Lays item pictures out on one white board, in a grid, each fitted into its cell with a caption when one is given.</summary>
public static class StyleBoardComposer
{
    private const int Cell = 600, Gap = 24, CaptionHeight = 56;

    public static string Compose(IReadOnlyList<string> paths, string outputPath, IReadOnlyList<string>? captions = null)
    {
        if (paths.Count == 0) throw new InvalidOperationException("搭配板没有单品图片。");
        // With 5 pictures, columns = ceil(√5) = 3 and rows = (5 + 2) / 3 = 2, so the board is 3 ×
        // 624 + 24 = 1896 pixels wide.
        var columns = (int)Math.Ceiling(Math.Sqrt(paths.Count));
        var rows = (paths.Count + columns - 1) / columns;
        // Every cell gets a caption strip once a captions list is passed, even when its entry is
        // blank or missing.
        var cellHeight = Cell + (captions is null ? 0 : CaptionHeight);
        using var surface = SKSurface.Create(new SKImageInfo(columns * (Cell + Gap) + Gap, rows * (cellHeight + Gap) + Gap));
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        // The typeface is matched to a Chinese character so Chinese captions can render.
        using var font = new SKFont(SKFontManager.Default.MatchCharacter('中') ?? SKTypeface.Default, 32);
        using var ink = new SKPaint { Color = new SKColor(0x33, 0x33, 0x33), IsAntialias = true };
        for (var index = 0; index < paths.Count; index++)
        {
            using var bitmap = SKBitmap.Decode(paths[index]) ?? throw new InvalidOperationException("单品图片无法读取：" + Path.GetFileName(paths[index]));
            var left = Gap + index % columns * (Cell + Gap);
            var top = Gap + index / columns * (cellHeight + Gap);
            // The smaller ratio keeps the whole picture inside the cell and also enlarges small
            // ones. A 1200×800 picture gets scale 0.5 and is drawn at 600×400, with 100 pixels
            // above and below.
            var scale = Math.Min((float)Cell / bitmap.Width, (float)Cell / bitmap.Height);
            var width = bitmap.Width * scale;
            var height = bitmap.Height * scale;
            using var image = SKImage.FromBitmap(bitmap);
            canvas.DrawImage(image, SKRect.Create(left + (Cell - width) / 2, top + (Cell - height) / 2, width, height),
                new SKSamplingOptions(SKCubicResampler.Mitchell));
            if (captions is not null && index < captions.Count && !string.IsNullOrWhiteSpace(captions[index]))
                canvas.DrawText(captions[index].Trim(), left + Cell / 2f, top + Cell + CaptionHeight - 14, SKTextAlign.Center, font, ink);
        }
        using var snapshot = surface.Snapshot();
        using var data = snapshot.Encode(SKEncodedImageFormat.Jpeg, 92);
        // The output folder is created first, so a path into a new folder works.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
        using (var file = File.Create(outputPath)) data.SaveTo(file);
        return outputPath;
    }
}
