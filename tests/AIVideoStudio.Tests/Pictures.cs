using SkiaSharp;

namespace AIVideoStudio.Tests;

/// <summary>Small single-colour PNGs for tests that need a photo file.</summary>
internal static class Pictures
{
    public static string Png(string folder, string name, SKColor color)
    {
        var path = Path.Combine(folder, name);
        using var bitmap = new SKBitmap(48, 64);
        bitmap.Erase(color);
        using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }
}
