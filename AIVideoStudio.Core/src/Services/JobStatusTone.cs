namespace AIVideoStudio.Core.Services;

/// <summary>The colour family a job's status is shown in.</summary>
public enum JobStatusTone
{
    Neutral,
    Active,
    Busy,
    Success,
    Ok,
    Warning,
    Warn,
    Failure,
    Danger
}
