using System.Text.Json;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>Measures the grade of a buyer-show photo set once per shoot and keeps it in the shoot's folder.</summary>
public static class BuyerShowGradeWriter
{
    public const string FileName = "buyer-show-grade.json";

    /// <summary>The profile kept in <paramref name="workspaceDirectory"/>, measured and written first when it is not there; null when no photo can be read.</summary>
    public static BuyerShowGradeProfile? WriteIfMissing(string workspaceDirectory, BuyerShowProductFacts? facts, IReadOnlyList<string> photos)
    {
        var path = Path.Combine(workspaceDirectory, FileName);
        // An existing file always wins, so the photos are never measured again and a new photo set
        // needs this file removed first.
        if (File.Exists(path)) return JsonSerializer.Deserialize<BuyerShowGradeProfile>(File.ReadAllText(path), CloudHttp.Json);
        // Null facts mean no protected colours.
        var profile = Measure(photos, facts?.Colors ?? []);
        // Nothing is written when no pixel was read, so a later call measures again.
        if (profile is null) return null;
        Directory.CreateDirectory(workspaceDirectory);
        File.WriteAllText(path, profile.ToJson());
        return profile;
    }

    internal static BuyerShowGradeProfile? Measure(IReadOnlyList<string> photos, IReadOnlyList<string> protectedColors)
    {
        double luma = 0, lumaSquares = 0, saturation = 0, warmth = 0;
        long pixels = 0;
        var read = 0;
        foreach (var photo in photos.Where(File.Exists))
        {
            SKBitmap bitmap;
            // A photo that fails with one of these two exception types is skipped; any other
            // failure propagates.
            try { bitmap = ImageFiles.LoadUpright(photo, 256); }
            catch (Exception ex) when (ex is IOException or InvalidOperationException) { continue; }
            using (bitmap)
            {
                // Counts photos that loaded, even one that yields no pixels.
                read++;
                foreach (var color in bitmap.Pixels)
                {
                    double r = color.Red / 255.0, g = color.Green / 255.0, b = color.Blue / 255.0;
                    // BT.601 luma weights on 0..1 channels.
                    var y = 0.299 * r + 0.587 * g + 0.114 * b;
                    luma += y;
                    lumaSquares += y * y;
                    var max = Math.Max(r, Math.Max(g, b));
                    // HSV-style saturation, (max - min) / max. A black pixel counts as 0 rather
                    // than dividing by zero.
                    saturation += max == 0 ? 0 : (max - Math.Min(r, Math.Min(g, b))) / max;
                    // Red minus blue lies in -1..1; positive means warm.
                    warmth += r - b;
                    pixels++;
                }
            }
        }
        if (pixels == 0) return null;
        var mean = luma / pixels;
        // Standard deviation from E[y²] - mean², clamped so rounding can't make it negative. For y
        // = 0.2 and 0.6: mean 0.4, E[y²] 0.2, variance 0.04, deviation 0.2.
        return new(Math.Round(mean, 4), Math.Round(Math.Sqrt(Math.Max(0, lumaSquares / pixels - mean * mean)), 4),
            Math.Round(saturation / pixels, 4), Math.Round(warmth / pixels, 4), read, protectedColors);
    }
}
