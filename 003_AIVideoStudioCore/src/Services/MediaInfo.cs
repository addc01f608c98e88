namespace AIVideoStudio.Core.Services;

/// <summary>What a probe read from a media file; 0 where the file does not say.</summary>
public sealed record MediaInfo(double DurationSeconds, int Width, int Height);
