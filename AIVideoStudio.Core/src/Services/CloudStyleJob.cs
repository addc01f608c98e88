namespace AIVideoStudio.Core.Services;

/// <summary>A generation job of the style-library service, as its status poll gives it.</summary>
public sealed record CloudStyleJob
{
    public string JobId { get; init; } = "";
    /// <summary>The style the job's result belongs to.</summary>
    public string StyleId { get; init; } = "";
    /// <summary>QUEUED, RUNNING, SUCCEEDED or FAILED.</summary>
    public string Status { get; init; } = "";
    public string? Error { get; init; }
    public int OutputCount { get; init; }
}
