using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>Re-encodes images for packs and templates, so every entry is a ".jpg" whatever its source.</summary>
public static class PackImageNormalizer
{
    /// <summary>Writes <paramref name="directory"/>/<paramref name="name"/>.jpg, upright, long side at most <paramref name="maxSide"/>.</summary>
    public static string ToJpeg(string sourcePath, string directory, string name, int maxSide = 2560, int quality = 90)
    {
        using var bitmap = ImageFiles.LoadUpright(sourcePath, maxSide);
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality);
        return ImageFiles.Save(data, Path.Combine(directory, name + ".jpg"));
    }
}
