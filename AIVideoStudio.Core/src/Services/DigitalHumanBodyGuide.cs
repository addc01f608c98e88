using System.Security.Cryptography;
using System.Text;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Draws the body a spec describes from the front, the side and the back at true proportions,
/// with a line at every head height, so the generated three views can be held to it.
/// </summary>
public static class DigitalHumanBodyGuide
{
    /// <summary>
    /// The figure is 620 px tall and stands on y 680, so 60 px stay free above the head and 40 px
    /// below the feet.
    /// </summary>
    private const int Width = 900, Height = 720, Ground = 680, FigureHeight = 620;

    /// <summary>The PNG's path; the same spec gives the same file.</summary>
    public static Task<string> RenderAsync(DigitalHumanSpec spec, CancellationToken cancellationToken) => Task.Run(() =>
    {
        spec.Validate();
        var sizes = DigitalHumanMeasurements.FromSpec(spec);
        var folder = Path.Combine(AppPaths.TempDir, "digital-human");
        Directory.CreateDirectory(folder);
        // The name depends only on the first 16 hex characters of the SHA-256 of spec.ToString(),
        // so specs that print alike share one PNG.
        var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(spec.ToString())))[..16].ToLowerInvariant();
        var target = Path.Combine(folder, "body-guide-" + key + ".png");
        // A cached file is returned as is and is never redrawn.
        if (File.Exists(target)) return target;

        using var surface = SKSurface.Create(new SKImageInfo(Width, Height));
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        // Pixels per centimetre, e.g. 620 / 170 cm ≈ 3.65.
        var scale = FigureHeight / sizes.HeightCm;
        using var guide = new SKPaint { Color = new SKColor(200, 200, 210), StrokeWidth = 1, IsAntialias = true };
        for (var unit = 0.0; unit <= sizes.HeadRatio + 0.01; unit++)
        {
            var y = (float)(Ground - unit * sizes.HeadCm * scale);
            canvas.DrawLine(20, y, Width - 20, y, guide);
        }
        using var body = new SKPaint { Color = new SKColor(120, 130, 150), IsAntialias = true, Style = SKPaintStyle.Fill };
        // Front, side and back at x 150, 450 and 750; front and back are drawn identically.
        foreach (var (center, side) in new[] { (150f, false), (450f, true), (750f, false) })
        {
            // Cancellation is checked only between figures; once the third is drawn, encoding and
            // writing go ahead.
            cancellationToken.ThrowIfCancellationRequested();
            DrawFigure(canvas, body, center, scale, sizes, side);
        }
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(target, data.ToArray());
        return target;
    }, cancellationToken);

    /// <summary>Front and back show widths (girth / 3), the side shows depths (girth / 3.5).</summary>
    private static void DrawFigure(SKCanvas canvas, SKPaint paint, float center, double scale, DigitalHumanMeasurements.Measurements sizes, bool side)
    {
        // Converts centimetres above the ground to canvas y, which grows downwards.
        float Y(double cm) => (float)(Ground - cm * scale);
        float Half(double cm) => (float)(cm * scale / 2);
        var head = sizes.HeadCm;
        var top = sizes.HeightCm;
        var shoulderY = top - head * 1.25;
        // In profile the shoulders keep 45% of their width.
        var shoulder = side ? sizes.ShoulderCm * 0.45 : sizes.ShoulderCm;
        var bust = sizes.BustCm / (side ? 3.5 : 3);
        var waist = sizes.WaistCm / (side ? 3.5 : 3);
        var hip = sizes.HipCm / (side ? 3.5 : 3);
        var crotch = sizes.InseamCm;
        // The head is an oval 0.75 as wide as it is tall, centred half a head below the top.
        canvas.DrawOval(center, Y(top - head / 2), Half(head * 0.75), Half(head), paint);
        using var torso = new SKPath();
        // Points run from neck to crotch; the left edge goes down and the right edge comes back
        // up, giving a closed, mirrored polygon.
        var outline = new (double Y, double Width)[]
        {
            (top - head * 1.05, head * 0.45), (shoulderY, shoulder), (top * 0.72, bust), (top * 0.62, waist), (crotch + head * 0.4, hip), (crotch, hip * 0.9),
        };
        torso.MoveTo(center - Half(outline[0].Width), Y(outline[0].Y));
        foreach (var (y, width) in outline) torso.LineTo(center - Half(width), Y(y));
        foreach (var (y, width) in outline.Reverse()) torso.LineTo(center + Half(width), Y(y));
        torso.Close();
        canvas.DrawPath(torso, paint);
        // Front and back get two legs, each 0.45 hip wide at ±hip/4; the side gets one leg 0.9 hip
        // wide. Each leg narrows to 35% at the ankle.
        var thigh = hip * (side ? 0.9 : 0.45);
        foreach (var offset in side ? new[] { 0.0 } : new[] { -hip / 4, hip / 4 })
        {
            using var leg = new SKPath();
            var x = center + (float)(offset * scale);
            leg.MoveTo(x - Half(thigh), Y(crotch));
            leg.LineTo(x + Half(thigh), Y(crotch));
            leg.LineTo(x + Half(thigh * 0.35), Y(0));
            leg.LineTo(x - Half(thigh * 0.35), Y(0));
            leg.Close();
            canvas.DrawPath(leg, paint);
        }
    }
}
