namespace AIVideoStudio.Core.Services;

/// <summary>The input limits for one kind of media; 0 means no limit.</summary>
public sealed record MediaLimits(double MaxSeconds);
