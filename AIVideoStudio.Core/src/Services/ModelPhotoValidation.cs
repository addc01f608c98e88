using SkiaSharp;

namespace AIVideoStudio.Core.Services;

public static class ModelPhotoValidation
{
    /// <summary>A photo whose long edge is at least 1000 px; an unreadable file is not.</summary>
    public static bool IsLargeEnough(string path)
    {
        try
        {
            using var codec = SKCodec.Create(path);
            return codec is not null && Math.Max(codec.Info.Width, codec.Info.Height) >= 1000;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
