namespace AIVideoStudio.Core.Services;

/// <summary>What the user is asked before a too-long reference video is cut to its first seconds.</summary>
public sealed record ReferenceVideoTrimPrompt(double DurationSeconds, double MaximumSeconds)
{
    public string SourceDurationText => MediaFileProbe.FormatDuration(TimeSpan.FromSeconds(DurationSeconds));
}
