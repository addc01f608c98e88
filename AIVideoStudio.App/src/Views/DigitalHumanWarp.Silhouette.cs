/*
 * Warps a BGRA mannequin preview by backward mapping. For each output row, InverseY finds the
 * source row by bisecting ForwardY. For each pixel, the offset from the center line is divided by
 * a scale built from WidthDelta and a falloff around the local body radius. Sample then reads the
 * source bilinearly. ForwardY shifts the legs vertically and scales the head around the neck, and
 * WidthDelta adds smooth bumps at shoulder, waist and hip. ControlPoint and ValueAtControl convert
 * between slider values and handle positions using the same per-key factors.
 */
using System;
using System.Buffers;
using System.Threading;

namespace AIVideoStudio.App.Views;

/// <summary>
/// CPU silhouette warp for the editable mannequin. The vertical transform is found by
/// inverting the forward body profile; horizontal widths are scaled around the center line.
/// </summary>
internal static class DigitalHumanWarp
{
    internal static MannequinFrame Render(MannequinPixels source, MannequinAnchors anchors,
        MannequinParameters parameters, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var p = parameters.Bounded();
        // With nothing to change, the frame wraps the source bytes as unpooled, so disposing it
        // leaves them alone.
        if (p.Neutral) return new(source.Width, source.Height, source.Bytes, false);
        var w = source.Width; var h = source.Height; var input = source.Bytes;
        // The rented array can be longer than w*h*4, and the frame exposes only its first Length
        // bytes.
        var output = ArrayPool<byte>.Shared.Rent(input.Length); var frame = new MannequinFrame(w, h, output, true);
        // On cancellation or any error, the catch disposes the frame so the rented buffer goes
        // back to the pool before rethrowing.
        try
        {
            for (var targetY = 0; targetY < h; targetY++)
            {
                ct.ThrowIfCancellationRequested();
                var yNorm = targetY / (double)(h - 1);
                var sourceY = InverseY(anchors, p, yNorm);
                // A source y of -1 from InverseY gives a negative row, which Sample turns into
                // transparent pixels.
                var sourceRow = sourceY * (h - 1);
                var delta = WidthDelta(anchors, p, sourceY);
                var radius = Radius(anchors, sourceY);
                var row = targetY * w * 4;
                // Rows that neither move nor change width are copied whole, which skips per-pixel
                // sampling.
                if (Math.Abs(sourceRow - targetY) < 1e-5 && delta == 0)
                {
                    input.AsSpan(row, w * 4).CopyTo(output.AsSpan(row, w * 4));
                    continue;
                }
                for (var targetX = 0; targetX < w; targetX++)
                {
                    var x = (targetX / (double)(w - 1)) - anchors.CenterX;
                    var mask = LocalMask(Math.Abs(x) / radius);
                    var scale = 1 + (delta * mask);
                    // Dividing by the scale widens the output. With delta 0.12 and mask 1 the
                    // scale is 1.12, so an output offset of 0.112 reads source offset 0.1.
                    var sourceX = (anchors.CenterX + (x / scale)) * (w - 1);
                    Sample(input, w, h, sourceX, sourceRow, output, row + (targetX * 4));
                }
            }
            return frame;
        }
        catch { frame.Dispose(); throw; }
    }

    /// <summary>
    /// A handle sits at the anchor's forward-mapped height, radius*(1+scale*value) to the right of
    /// center.
    /// </summary>
    internal static (double X, double Y) ControlPoint(MannequinAnchors a, MannequinParameters parameters, string key)
    {
        var p = parameters.Bounded();
        var (ay, ar, value, scale) = Control(a, p, key);
        var y = ForwardY(a, p, ay);
        var radius = ar * (1 + (scale * value));
        return (a.CenterX + radius, y);
    }

    internal static int ValueAtControl(MannequinAnchors a, string key, double normalizedX)
    {
        // Radius depends only on the anchors, so neutral parameters are enough here.
        var (_, radius, _, scale) = Control(a, new MannequinParameters(0, 0, 0, 0, 100), key);
        // This inverts ControlPoint's x. With center 0.5, waist radius 0.125 and x 0.645,
        // (1.16-1)/0.016 gives 10.
        var value = ((normalizedX - a.CenterX) / radius - 1) / scale;
        return Math.Clamp((int)Math.Round(value), -10, 10);
    }

    internal static double ForwardY(MannequinAnchors a, MannequinParameters p, double y)
    {
        // Leg weight is 0 above the shoulder, eases to .35 at the waist and 1 at the hip, and
        // holds through the crotch. It then falls to .55 at the knee and 0 at the foot.
        var legAmount = y <= a.Shoulder ? 0 : y < a.Waist ? Lerp(y, a.Shoulder, a.Waist, 0, .35) :
            y < a.Hip ? Lerp(y, a.Waist, a.Hip, .35, 1) :
            y <= a.Crotch ? 1 : y < a.Knee ? Lerp(y, a.Crotch, a.Knee, 1, .55) :
            y < a.Foot ? Lerp(y, a.Knee, a.Foot, .55, 0) : 0;
        var headAmount = y <= a.HeadBottom ? 1 : y < a.Neck ? 1 - Smooth((y - a.HeadBottom) / (a.Neck - a.HeadBottom)) : 0;
        // Positive Leg moves weighted rows up by as much as 0.025. The head term scales distance
        // from the neck, so HeadScale 110 maps a point 0.1 above the neck to 0.11 above it.
        return y - (p.Leg * .0025 * legAmount) + ((y - a.Neck) * ((p.HeadScale / 100.0) - 1) * headAmount);
    }

    private static double InverseY(MannequinAnchors a, MannequinParameters p, double y)
    {
        // Returns y unchanged when neither the leg term nor the head term can move this y.
        if (p.Leg == 0 || y <= a.Shoulder || y >= a.Foot)
            if (p.HeadScale == 100 || y >= a.Neck) return y;
        // Targets outside the image's mapped range have no source, and -1 marks them.
        if (y < ForwardY(a, p, 0) || y > ForwardY(a, p, 1)) return -1;
        double low = 0, high = 1;
        // Bisection assumes ForwardY rises with y, and 24 halvings narrow the answer to about
        // 6e-8.
        for (var i = 0; i < 24; i++)
        {
            var middle = (low + high) / 2;
            if (ForwardY(a, p, middle) < y) low = middle; else high = middle;
        }
        return (low + high) / 2;
    }

    /// <summary>
    /// These factors match WidthDelta, so handles sit on the warped outline. Unknown keys throw.
    /// </summary>
    private static (double AnchorY, double Radius, int Value, double Scale) Control(MannequinAnchors a,
        MannequinParameters p, string key) => key switch
    {
        "shoulder" => (a.Shoulder, a.ShoulderRadius, p.Shoulder, 0.012),
        "waist" => (a.Waist, a.WaistRadius, p.Waist, 0.016),
        "hip" => (a.Hip, a.HipRadius, p.Hip, 0.014),
        _ => throw new ArgumentOutOfRangeException(nameof(key))
    };

    private static double WidthDelta(MannequinAnchors a, MannequinParameters p, double y)
    {
        var headAmount = y <= a.HeadBottom ? 1 : y < a.Neck ? 1 - Smooth((y - a.HeadBottom) / (a.Neck - a.HeadBottom)) : 0;
        // Each bump is zero outside its neighboring anchors, and the hip bump ends 0.055 below the
        // crotch. At y equal to Waist only the waist term is nonzero, so Waist 10 gives 0.16.
        return (p.Shoulder * .012 * Peak(y, a.Neck, a.Shoulder, a.Waist)) +
            (p.Waist * .016 * Peak(y, a.Shoulder, a.Waist, a.Hip)) +
            (p.Hip * .014 * Peak(y, a.Waist, a.Hip, a.Crotch + .055)) +
            ((p.HeadScale / 100.0) - 1) * headAmount;
    }

    /// <summary>
    /// This local body half-width scales the horizontal falloff and is eased between anchors.
    /// </summary>
    private static double Radius(MannequinAnchors a, double y)
    {
        if (y < a.Neck) return a.HeadRadius;
        if (y < a.Shoulder) return Lerp(y, a.Neck, a.Shoulder, a.HeadRadius, a.ShoulderRadius);
        if (y < a.Waist) return Lerp(y, a.Shoulder, a.Waist, a.ShoulderRadius, a.WaistRadius);
        if (y < a.Hip) return Lerp(y, a.Waist, a.Hip, a.WaistRadius, a.HipRadius);
        return a.HipRadius;
    }
    /// <summary>
    /// Gives full effect within 1.2 radii of the center line, fading to none at 2 radii.
    /// </summary>
    private static double LocalMask(double distance) => distance <= 1.2 ? 1 : distance >= 2 ? 0 : 1 - Smooth((distance - 1.2) / .8);
    private static double Peak(double y, double start, double center, double end) =>
        y <= start || y >= end ? 0 : y <= center ? Smooth((y - start) / (center - start)) : 1 - Smooth((y - center) / (end - center));
    /// <summary>
    /// Smoothstep on a clamped input, so Lerp and Peak hold their end values outside the range.
    /// </summary>
    private static double Smooth(double x) { x = Math.Clamp(x, 0, 1); return x * x * (3 - (2 * x)); }
    private static double Lerp(double y, double start, double end, double from, double to) => from + ((to - from) * Smooth((y - start) / (end - start)));

    private static void Sample(byte[] source, int width, int height, double x, double y, byte[] destination, int target)
    {
        // Out-of-range samples become zeroed, fully transparent pixels.
        if (x < 0 || y < 0 || x > width - 1 || y > height - 1)
        {
            destination.AsSpan(target, 4).Clear(); return;
        }
        // Neighbors clamp at the last column and row, so edge pixels sample themselves.
        var x0 = (int)x; var y0 = (int)y; var x1 = Math.Min(x0 + 1, width - 1); var y1 = Math.Min(y0 + 1, height - 1);
        var fx = x - x0; var fy = y - y0;
        for (var channel = 0; channel < 4; channel++)
        {
            var top = source[((y0 * width + x0) * 4) + channel] + ((source[((y0 * width + x1) * 4) + channel] - source[((y0 * width + x0) * 4) + channel]) * fx);
            var bottom = source[((y1 * width + x0) * 4) + channel] + ((source[((y1 * width + x1) * 4) + channel] - source[((y1 * width + x0) * 4) + channel]) * fx);
            destination[target + channel] = (byte)Math.Clamp((int)Math.Round(top + ((bottom - top) * fy)), 0, 255);
        }
    }
}
