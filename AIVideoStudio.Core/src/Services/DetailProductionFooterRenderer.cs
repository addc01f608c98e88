/*
 * Wraps the slogan to the page width less 80 pixels at 28-pixel type and sizes a white slice to
 * fit it. The height is 80 pixels of margin, plus a 120-pixel band when the logo file exists, plus
 * 44 pixels per line. The logo is fitted centred into a 300 by 90 box 40 pixels from the top, and
 * the text lines are centred beneath it.
 */
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>The closing slice of a detail page: the brand logo over the brand's slogan.</summary>
public static class DetailProductionFooterRenderer
{
    /// <summary>Draws the footer into the work folder and returns its path.</summary>
    public static string Render(string footerText, string workDirectory, string? logoPath)
    {
        using var font = DetailProductionDrawing.Font(28);
        var lines = DetailProductionDrawing.Wrap(footerText.Trim(), font, DetailProductionRenderer.PageWidth - 80);
        using var logo = logoPath is not null && File.Exists(logoPath) ? DetailProductionDrawing.LoadWithAlpha(logoPath, 512) : null;
        var logoBand = logo is null ? 0 : 120;
        // A logo and two lines give 80 + 120 + 88 = 288 pixels.
        using var bitmap = new SKBitmap(DetailProductionRenderer.PageWidth, 80 + logoBand + lines.Count * 44, SKColorType.Rgba8888, SKAlphaType.Opaque);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            if (logo is not null) DetailProductionDrawing.DrawContained(canvas, logo, SKRect.Create(DetailProductionRenderer.PageWidth / 2f - 150, 40, 300, 90));
            using var ink = DetailProductionDrawing.Paint(new SKColor(0x44, 0x44, 0x44));
            for (var index = 0; index < lines.Count; index++)
                canvas.DrawText(lines[index], DetailProductionRenderer.PageWidth / 2f, 40 + logoBand + 30 + index * 44, SKTextAlign.Center, font, ink);
        }
        return DetailProductionDrawing.SavePng(bitmap, Path.Combine(workDirectory, "detail-footer.png"));
    }
}
