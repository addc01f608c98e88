namespace AIVideoStudio.Core.Services;

/// <summary>What a probe read from a media file; 0 where the file does not say.</summary>
public sealed record MediaInfo(double DurationSeconds, int Width, int Height, string Path = "")
{
    public string FileName => System.IO.Path.GetFileName(Path);

    /// <summary>Minutes and seconds, e.g. 1:05.</summary>
    public string DurationDisplay => TimeSpan.FromSeconds(Math.Round(DurationSeconds)).ToString(DurationSeconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss");

    /// <summary>The picture size, e.g. 1080×1920; empty where the file does not say.</summary>
    public string SizeDisplay => Width > 0 && Height > 0 ? $"{Width}×{Height}" : "";
}
