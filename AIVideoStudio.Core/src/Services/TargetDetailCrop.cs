using SkiaSharp;

namespace AIVideoStudio.Core.Services;

public static class TargetDetailCrop
{
    private const int MinSide = 600;

    /// <summary>
    /// A close-up of the middle of a product photo (half its width and height, where print,
    /// pattern and construction sit), saved beside the other prepared pictures in
    /// <paramref name="directory"/>. Null when the photo cannot be read or is too small to give a
    /// sharper view.
    /// </summary>
    public static string? Create(string path, string directory)
    {
        try
        {
            using var photo = ImageFiles.LoadUpright(path, 4096);
            if (Math.Min(photo.Width, photo.Height) < MinSide) return null;
            var area = SKRectI.Create(photo.Width / 4, photo.Height / 4, photo.Width / 2, photo.Height / 2);
            using var detail = new SKBitmap();
            if (!photo.ExtractSubset(detail, area)) return null;
            using var image = SKImage.FromBitmap(detail);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 92);
            var name = "target-detail-" + FileFingerprint.Sha256(path)[..12] + ".jpg";
            return ImageFiles.Save(data, Path.Combine(directory, name));
        }
        catch (Exception exception) when (exception is IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
