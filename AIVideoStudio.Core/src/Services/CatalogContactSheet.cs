/*
 * Loads each photo upright on a background thread and lays the photos out in a near-square grid of
 * 768-pixel cells with 16-pixel gaps. It then writes the grid as a PNG into a fresh folder under
 * the app's temp directory. Unreadable photos are logged and skipped, and cancellation is checked
 * before each load. The finally block disposes every loaded bitmap, including when null is
 * returned.
 */
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>One picture showing every catalog photo side by side, for a generation that takes few references.</summary>
public static class CatalogContactSheet
{
    private const int Cell = 768;
    private const int Gap = 16;

    /// <summary>
    /// Writes catalog-contact.png (the readable photos on a white grid, near-square) into a new temporary
    /// folder and returns the folder; null when none of the photos can be read.
    /// </summary>
    public static Task<string?> CreateTemporaryDirectoryAsync(IReadOnlyList<string> paths, Action<string>? log, CancellationToken ct) => Task.Run<string?>(() =>
    {
        var bitmaps = new List<SKBitmap>();
        try
        {
            foreach (var path in paths)
            {
                ct.ThrowIfCancellationRequested();
                // Only InvalidOperationException and IOException skip a photo; any other failure
                // ends the whole sheet.
                try { bitmaps.Add(ImageFiles.LoadUpright(path, Cell)); }
                catch (Exception error) when (error is InvalidOperationException or IOException)
                {
                    log?.Invoke("联系表：跳过无法读取的图片 " + Path.GetFileName(path) + "：" + error.Message);
                }
            }
            if (bitmaps.Count == 0) return null;
            // For 5 photos: columns = ceil(√5) = 3, rows = (5+2)/3 = 2, so the sheet is 3·768+4·16
            // = 2368 by 2·768+3·16 = 1584 pixels.
            var columns = (int)Math.Ceiling(Math.Sqrt(bitmaps.Count));
            var rows = (bitmaps.Count + columns - 1) / columns;
            using var sheet = new SKBitmap(columns * Cell + (columns + 1) * Gap, rows * Cell + (rows + 1) * Gap);
            using (var canvas = new SKCanvas(sheet))
            {
                canvas.Clear(SKColors.White);
                using var paint = new SKPaint { IsAntialias = true };
                for (var i = 0; i < bitmaps.Count; i++)
                {
                    var bitmap = bitmaps[i];
                    // Fits the photo inside its cell, keeping its shape: a 1536×768 photo scales
                    // by 0.5 to 768×384, centred 192 pixels down.
                    var scale = Math.Min((float)Cell / bitmap.Width, (float)Cell / bitmap.Height);
                    float w = bitmap.Width * scale, h = bitmap.Height * scale;
                    // i % columns gives the column and i / columns the row, so cells fill left to
                    // right, then down.
                    float left = Gap + i % columns * (Cell + Gap) + (Cell - w) / 2, top = Gap + i / columns * (Cell + Gap) + (Cell - h) / 2;
                    using var image = SKImage.FromBitmap(bitmap);
                    canvas.DrawImage(image, SKRect.Create(left, top, w, h), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
                }
            }
            // A new GUID folder for each call keeps repeated or concurrent sheets from writing to
            // the same file.
            var folder = Path.Combine(AppPaths.TempDir, "catalog-contact", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using var data = sheet.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(Path.Combine(folder, "catalog-contact.png"), data.ToArray());
            log?.Invoke($"联系表：{bitmaps.Count} 张官方图合成一张参考图。");
            return folder;
        }
        finally
        {
            foreach (var bitmap in bitmaps) bitmap.Dispose();
        }
    }, ct);
}
