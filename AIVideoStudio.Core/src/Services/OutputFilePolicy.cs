using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>What a downloaded output image must be before the app decodes it for display.</summary>
public static class OutputFilePolicy
{
    public sealed record Inspection(string? Error);

    /// <summary>Larger images are refused: decoding one would take gigabytes of memory.</summary>
    public const int ReasonablePixelLimit = 8192 * 8192;

    /// <summary>Reads only the header: the format and the pixel count.</summary>
    public static Inspection InspectImage(string path)
    {
        using var codec = File.Exists(path) ? SKCodec.Create(path) : null;
        if (codec is null) return new Inspection("不是可识别的图片。");
        return (long)codec.Info.Width * codec.Info.Height > ReasonablePixelLimit
            ? new Inspection($"图片 {codec.Info.Width}×{codec.Info.Height} 超过像素上限。")
            : new Inspection(null);
    }

    public static bool IsServedPolicyDisplay(string? error) => error is null;
}
