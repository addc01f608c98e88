/*
 * Defines the inputs and output of the mannequin warp: clamped slider parameters, a size-checked
 * BGRA pixel buffer, a frame that owns and may return a pooled buffer, and normalized body
 * anchors. Anchors come either from fixed proportions or from Calibrate. Calibrate measures the
 * alpha bounding box and the half-width of opaque runs at chosen heights.
 */
using System;
using System.Buffers;
using System.Threading;

namespace AIVideoStudio.App.Views;

/// <summary>
/// Bounded -10..10 shoulder/waist/hip/leg and 90-110% head-scale parameters.
/// </summary>
internal sealed record MannequinParameters(
    int Shoulder = 0,
    int Waist = 0,
    int Hip = 0,
    int Leg = 0,
    int HeadScale = 100)
{
    /// <summary>
    /// Clamps each slider to -10..10 and head scale to 90..110. Neutral on the result tells whether
    /// any warp applies.
    /// </summary>
    internal MannequinParameters Bounded() => new(
        Math.Clamp(Shoulder, -10, 10), Math.Clamp(Waist, -10, 10), Math.Clamp(Hip, -10, 10),
        Math.Clamp(Leg, -10, 10), Math.Clamp(HeadScale, 90, 110));

    internal bool Neutral => Shoulder == 0 && Waist == 0 && Hip == 0 && Leg == 0 && HeadScale == 100;
}

/// <summary>Premultiplied BGRA preview pixels, bounded to 448x672.</summary>
internal sealed class MannequinPixels
{
    internal int Width { get; }
    internal int Height { get; }
    internal byte[] Bytes { get; }

    internal MannequinPixels(int width, int height, byte[] bytes)
    {
        // Each side needs at least 2 pixels because normalization divides by width-1 and height-1.
        // The checked product is reached only after the size bounds pass.
        if (width is < 2 or > 448 || height is < 2 or > 672 || bytes.Length != checked(width * height * 4))
            throw new ArgumentException("Mannequin preview must be bounded premultiplied BGRA pixels.");
        Width = width; Height = height; Bytes = bytes;
    }
}

internal sealed class MannequinFrame : IDisposable
{
    private byte[] _bytes;
    private readonly bool _pooled;

    internal int Width { get; }
    internal int Height { get; }
    /// <summary>
    /// A rented array can be longer than the image, so this length, not the array's, marks the
    /// pixels.
    /// </summary>
    internal int Length => Width * Height * 4;
    internal ReadOnlySpan<byte> Span => (_bytes ?? throw new ObjectDisposedException(nameof(MannequinFrame)))
        .AsSpan(0, Length);

    internal MannequinFrame(int width, int height, byte[] bytes, bool pooled)
    {
        Width = width; Height = height; _bytes = bytes; _pooled = pooled;
    }

    public void Dispose()
    {
        // Exchange means only the first Dispose call gets the buffer to return, even across
        // threads. Later Span access throws.
        var buffer = Interlocked.Exchange(ref _bytes, null);
        // Unpooled frames wrap caller bytes and are never returned to the pool.
        if (_pooled && buffer is not null) ArrayPool<byte>.Shared.Return(buffer);
    }
}

/// <summary>
/// Proportional silhouette anchors in normalized image space. Calibrate derives them from the
/// extents of the visible pixels of the asset.
/// </summary>
internal sealed record MannequinAnchors(
    double CenterX, double Top, double HeadBottom, double Neck, double Shoulder, double Waist,
    double Hip, double Crotch, double Knee, double Foot, double HeadRadius, double ShoulderRadius,
    double WaistRadius, double HipRadius)
{
    internal static MannequinAnchors Default(bool male) => new(0.5, 0.04, 0.135, 0.175, 0.225,
        0.385, 0.465, 0.535, 0.735, 0.955, 0.063, male ? 0.185 : 0.16, male ? 0.125 : 0.105,
        male ? 0.145 : 0.14);

    internal static MannequinAnchors Calibrate(MannequinPixels pixels, bool male, string angle)
    {
        var w = pixels.Width; var h = pixels.Height; var b = pixels.Bytes;
        int minX = w, maxX = -1, minY = h, maxY = -1;
        // Pixels with alpha of at least 32 count as silhouette.
        for (var y = 0; y < h; y++) for (var x = 0; x < w; x++)
            if (b[(((y * w) + x) * 4) + 3] >= 32) { minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minY = Math.Min(minY, y); maxY = Math.Max(maxY, y); }
        // Rejects an image with no visible pixels, and also a box only one pixel wide or tall.
        if (maxX <= minX || maxY <= minY) throw new System.IO.InvalidDataException("The mannequin asset has no visible silhouette.");
        var center = (minX + maxX) / 2.0 / (w - 1);
        var top = minY / (double)(h - 1); var span = (maxY - minY) / (double)(h - 1);
        // Maps a fraction of the silhouette height to normalized image y. With top 0.1 and span
        // 0.8, a fraction of .5 gives 0.5.
        double Y(double local) => top + (local * span);
        double Radius(double at)
        {
            var row = Math.Clamp((int)Math.Round(at * (h - 1)), 0, h - 1);
            var seed = Math.Clamp((int)Math.Round(center * (w - 1)), 0, w - 1);
            // If the center pixel is transparent, the search moves outward up to a fifth of the
            // width for the nearest opaque pixel, checking left before right. Failing that, it
            // returns a fixed radius by view angle.
            var x = seed; if (b[((row * w) + x) * 4 + 3] < 32)
            {
                var found = false;
                for (var d = 1; d < w / 5 && !found; d++) foreach (var next in new[] { seed - d, seed + d })
                {
                    if (next < 0 || next >= w || b[((row * w) + next) * 4 + 3] < 32) continue;
                    x = next; found = true; break;
                }
                if (!found) return angle == "side" ? 0.07 : 0.12;
            }
            int left = x, right = x;
            while (left > 0 && b[((row * w) + left - 1) * 4 + 3] >= 32) left--;
            while (right < w - 1 && b[((row * w) + right + 1) * 4 + 3] >= 32) right++;
            // Half-width is the farther edge of the opaque run from the center column, clamped to
            // 0.035..0.30 of the width.
            return Math.Clamp(Math.Max(seed - left, right - seed) / (double)(w - 1), 0.035, 0.30);
        }
        var shoulder = Y(male ? .207 : .197); var waist = Y(male ? .365 : .335); var hip = Y(male ? .51 : .46);
        var neck = Y(.15);
        // Foot is the lowest visible row, and the head radius is measured near the top of the
        // silhouette.
        return new(center, top, Y(.125), neck, shoulder, waist, hip, Y(male ? .55 : .505),
            Y(male ? .74 : .72), maxY / (double)(h - 1), Radius(Y(.065)), Radius(shoulder),
            Radius(waist), Radius(hip));
    }
}
