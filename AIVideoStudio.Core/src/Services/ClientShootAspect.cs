using System.Globalization;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>The aspect ratio a client shoot asks the image model for.</summary>
public static class ClientShootAspect
{
    public const string Default = "3:4";

    /// <summary>The ratios the image model accepts.</summary>
    private static readonly string[] Supported = ["1:1", "2:3", "3:2", "3:4", "4:3", "4:5", "5:4", "9:16", "16:9"];

    /// <summary>
    /// The job's chosen ratio wins over the shot's own; a value the model does not accept is
    /// skipped, and with neither the default is used.
    /// </summary>
    public static string ForShot(string? jobAspect, string? shotAspect) =>
        Normalize(jobAspect) ?? Normalize(shotAspect) ?? Default;

    /// <summary>The accepted ratio nearest to the picture's shape; null when the file is missing or unreadable.</summary>
    public static string? FromReference(string? path, Action<string>? log, string label)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
        using var codec = SKCodec.Create(path);
        if (codec is null || codec.Info.Width <= 0 || codec.Info.Height <= 0) return null;
        // Pictures turned by their EXIF tag are measured as they are shown.
        var turned = codec.EncodedOrigin >= SKEncodedOrigin.LeftTop;
        double width = turned ? codec.Info.Height : codec.Info.Width, height = turned ? codec.Info.Width : codec.Info.Height;
        var shape = Math.Log(width / height);
        var ratio = Supported.MinBy(value => Math.Abs(Math.Log(Value(value)) - shape))!;
        log?.Invoke($"{label}比例：{width}×{height} → {ratio}");
        return ratio;
    }

    private static string? Normalize(string? aspect)
    {
        if (string.IsNullOrWhiteSpace(aspect)) return null;
        var value = aspect.Trim().Replace('：', ':').Replace(" ", "");
        return Supported.Contains(value) ? value : null;
    }

    private static double Value(string ratio)
    {
        var parts = ratio.Split(':');
        return double.Parse(parts[0], CultureInfo.InvariantCulture) / double.Parse(parts[1], CultureInfo.InvariantCulture);
    }
}
