using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>The copy of a style photo that is uploaded beside the original: its decoded pixels only.</summary>
public static class StylePhotoOrigin
{
    /// <summary>Writes the PNG's pixels to <paramref name="target"/> again, without its metadata and extra chunks.</summary>
    public static void SanitizePng(string source, string target)
    {
        using var bitmap = SKBitmap.Decode(source) ?? throw new InvalidOperationException("PNG 图片无法解码：" + Path.GetFileName(source));
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100) ?? throw new InvalidOperationException("PNG 图片无法重新编码。");
        ImageFiles.Save(data, target);
    }
}
